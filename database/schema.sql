SET NAMES utf8mb4;

-- 产品试用申请
CREATE TABLE IF NOT EXISTS `ABP_ProductTrial` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Applicant` VARCHAR(255) NULL,
  `ApplyDate` DATETIME NULL,
  `ApplySum` DECIMAL(18,4) NULL,
  `Customer` VARCHAR(255) NULL,
  `formInstanceId` VARCHAR(255) NULL,
  `IsRecycle` VARCHAR(255) NULL,
  `Reasons` TEXT NULL,
  `RecycleDate` DATETIME NULL,
  `ReportDate` DATETIME NULL,
  `serialNumber` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 产品试用申请明细
CREATE TABLE IF NOT EXISTS `ABP_ProductTrialDetail` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ApplyNum` DECIMAL(18,4) NULL,
  `formInstanceId` VARCHAR(255) NULL,
  `ProductBusiness` VARCHAR(255) NULL,
  `ProductName` VARCHAR(255) NULL,
  `ProductNumber` VARCHAR(255) NULL,
  `Remark` TEXT NULL,
  `SumAmount` DECIMAL(18,4) NULL,
  `UnitPrice` DECIMAL(18,4) NULL
) DEFAULT CHARSET=utf8mb4;

-- 角色
CREATE TABLE IF NOT EXISTS `AC_SysRoles` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `BelongBU` VARCHAR(255) NULL,
  `BuName` VARCHAR(255) NULL,
  `Code` VARCHAR(255) NULL,
  `Name` VARCHAR(255) NULL,
  `OrgId` VARCHAR(255) NULL,
  `RFlags` INT NULL,
  `RoleGroup` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 系统用户
CREATE TABLE IF NOT EXISTS `AC_SysUsers` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `UserName` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 角色功能权限
CREATE TABLE IF NOT EXISTS `AUTH_Role_Command` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `IdFunctionAuth` BIGINT NULL,
  `IdSysRoles` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 附件
CREATE TABLE IF NOT EXISTS `BA_Attachment` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `CodeBusinessType` VARCHAR(255) NULL,
  `FileHash` CHAR(36) NULL,
  `FileName` VARCHAR(255) NULL,
  `FilePath` TEXT NULL,
  `FileSize` BIGINT NULL,
  `FileSource` VARCHAR(255) NULL,
  `FileType` VARCHAR(255) NULL,
  `SourceId` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 功能权限
CREATE TABLE IF NOT EXISTS `BA_FunctionAuth` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Code` VARCHAR(255) NULL,
  `MenuCode` VARCHAR(255) NULL,
  `Name` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 行政区域
CREATE TABLE IF NOT EXISTS `BA_SysArea` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `AreaLevel` INT NULL,
  `cityName` VARCHAR(255) NULL,
  `Code` VARCHAR(255) NULL,
  `idSysArea` BIGINT NULL,
  `IsProvInCity` INT NULL,
  `LevelType` INT NULL,
  `Name` VARCHAR(255) NULL,
  `provName` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 系统枚举
CREATE TABLE IF NOT EXISTS `BA_SysEnType` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Describe` VARCHAR(255) NULL,
  `IdParent` BIGINT NULL,
  `Name` VARCHAR(255) NULL
) AUTO_INCREMENT=1000 DEFAULT CHARSET=utf8mb4;

-- 系统菜单
CREATE TABLE IF NOT EXISTS `BA_SysMenu` (
  `Code` VARCHAR(255) NOT NULL PRIMARY KEY,
  `CodeParent` VARCHAR(255) NULL,
  `Description` TEXT NULL,
  `Icon` VARCHAR(255) NULL,
  `IconType` TINYINT UNSIGNED NULL,
  `IsVisibled` TINYINT(1) NULL,
  `MenuType` INT NULL,
  `Name` VARCHAR(255) NULL,
  `Order` SMALLINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 客户联系人
CREATE TABLE IF NOT EXISTS `CUS_Contacts` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `DeptDescribe` VARCHAR(255) NULL,
  `IdCreater` BIGINT NULL,
  `IdCustomer` BIGINT NULL,
  `IdDeptType` BIGINT NULL,
  `IdDivision` BIGINT NULL,
  `IdPositionType` BIGINT NULL,
  `Landline` VARCHAR(255) NULL,
  `Mail` VARCHAR(255) NULL,
  `MobilePhone` VARCHAR(255) NULL,
  `Name` VARCHAR(255) NULL,
  `PositionDescribe` VARCHAR(255) NULL,
  `Project` VARCHAR(255) NULL,
  `PS` TINYINT(1) NULL,
  `SalesPersonId` BIGINT NULL,
  `SN` VARCHAR(255) NULL,
  `State` TINYINT(1) NULL,
  `UpdateTime` DATETIME NULL
) DEFAULT CHARSET=utf8mb4;

-- 客户
CREATE TABLE IF NOT EXISTS `CUS_Customer` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Address` VARCHAR(255) NULL,
  `AnnualPurchasingVolum` DECIMAL(18,4) NULL,
  `ApprovalStatus` INT NULL,
  `AreaId` BIGINT NULL,
  `BiddingForm` VARCHAR(255) NULL,
  `BiddingMonth` VARCHAR(255) NULL,
  `Brand` VARCHAR(255) NULL,
  `BusinessDivision` BIGINT NULL,
  `BusinessMemo` TEXT NULL,
  `BusinessOwner` VARCHAR(255) NULL,
  `BusinessType` VARCHAR(255) NULL,
  `BusinessTypeId` BIGINT NULL,
  `City` BIGINT NULL,
  `CompanyName` VARCHAR(255) NULL,
  `CompetingGoods` TEXT NULL,
  `CompetingGoodsJson` TEXT NULL,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `CusCode` VARCHAR(255) NULL,
  `CustomerAbility` TEXT NULL,
  `CustomerAbilityJson` TEXT NULL,
  `CustomerSize` BIGINT NULL,
  `CustomerType` TINYINT(1) NULL,
  `CustomerTypeId` BIGINT NULL,
  `DisplayRackNumber` VARCHAR(255) NULL,
  `Distributor` BIGINT NULL,
  `DistributorType` VARCHAR(255) NULL,
  `EndYearPurchaseAmount` DECIMAL(18,4) NULL,
  `FirstPurchaseAmount` DECIMAL(18,4) NULL,
  `FunnelStatus` BIGINT NULL,
  `GoodsAmount` DECIMAL(18,4) NULL,
  `GoodsTypeId` VARCHAR(255) NULL,
  `IdCreater` BIGINT NULL,
  `IdModifier` BIGINT NULL,
  `Industry` BIGINT NULL,
  `InfomationSource` VARCHAR(255) NULL,
  `Latitude` VARCHAR(255) NULL,
  `LegalPerson` VARCHAR(255) NULL,
  `Level` VARCHAR(255) NULL,
  `Longtiude` VARCHAR(255) NULL,
  `Memo` TEXT NULL,
  `MicrofilmId` VARCHAR(255) NULL,
  `Modifier` VARCHAR(255) NULL,
  `ModifyTime` DATETIME NULL,
  `Nature` BIGINT NULL,
  `OpenAccountData` DATETIME NULL,
  `PlatForm` VARCHAR(255) NULL,
  `PostCode` VARCHAR(255) NULL,
  `PriceDiscount` DECIMAL(18,4) NULL,
  `ProcessInstanceId` VARCHAR(255) NULL,
  `ProductDemand` TEXT NULL,
  `Province` BIGINT NULL,
  `Ps` TINYINT(1) NULL,
  `RegisteredCapital` DECIMAL(18,4) NULL,
  `SalesRepresentativer` BIGINT NULL,
  `SAPCode` VARCHAR(255) NULL,
  `Scale` DECIMAL(18,4) NULL,
  `SigningDate` DATETIME NULL,
  `Status` TINYINT(1) NULL,
  `Supplier` VARCHAR(255) NULL,
  `Tel` VARCHAR(255) NULL,
  `TeminalCompetingGoods` TEXT NULL,
  `TeminalLevel` VARCHAR(255) NULL,
  `Type` BIGINT NULL,
  `UpdateTime` DATETIME NULL,
  `visitStage` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 数据权限表单列
CREATE TABLE IF NOT EXISTS `DataPerm_FormColInfo` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ConColType` VARCHAR(255) NULL,
  `FormCol` VARCHAR(255) NULL,
  `FormColDescript` VARCHAR(255) NULL,
  `FormColFromTable` VARCHAR(255) NULL,
  `FormColInitData` TEXT NULL,
  `FormColType` VARCHAR(255) NULL,
  `FormId` BIGINT NULL,
  `initColNameList` TEXT NULL
) DEFAULT CHARSET=utf8mb4;

-- 数据权限表单编辑列
CREATE TABLE IF NOT EXISTS `DataPerm_FormEditColInfo` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `FormCol` VARCHAR(255) NULL,
  `FormColBack` VARCHAR(255) NULL,
  `FormColDescript` VARCHAR(255) NULL,
  `FormId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 数据权限表单
CREATE TABLE IF NOT EXISTS `DataPerm_FormInfo` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `CanBeSelect` TINYINT(1) NULL,
  `FormName` VARCHAR(255) NULL,
  `preId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 数据权限设置
CREATE TABLE IF NOT EXISTS `DataPerm_Setting` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `FormId` INT NULL,
  `IsShare` TINYINT(1) NULL,
  `PermDescribe` VARCHAR(255) NULL,
  `PermName` VARCHAR(255) NULL,
  `ShareID` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 日拜访审批
CREATE TABLE IF NOT EXISTS `DV_DailyVisitApproval` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ApprovalStatues` INT NULL,
  `DayVistId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 日拜访记录
CREATE TABLE IF NOT EXISTS `DV_DayVisitRecord` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `IdCreater` BIGINT NULL,
  `IdProject` BIGINT NULL,
  `IdVisitStage` BIGINT NULL,
  `IdVisitType` INT NULL,
  `InTime` DATETIME NULL,
  `Memo` TEXT NULL,
  `OrderAmount` DECIMAL(18,4) NULL,
  `OutTime` DATETIME NULL,
  `VisitCustomerId` BIGINT NULL,
  `VisitResult` VARCHAR(255) NULL,
  `VisitState` INT NULL,
  `VisitTime` DATETIME NULL
) DEFAULT CHARSET=utf8mb4;

-- 阶段任务
CREATE TABLE IF NOT EXISTS `DV_StageTask` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `BuId` BIGINT NULL,
  `IdStage` BIGINT NULL,
  `IdType` BIGINT NULL,
  `Task` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 拜访阶段
CREATE TABLE IF NOT EXISTS `DV_VisitStage` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Definition` VARCHAR(255) NULL,
  `IdType` BIGINT NULL,
  `Name` VARCHAR(255) NULL,
  `Sn` INT NULL,
  `StageName` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 列匹配方式
CREATE TABLE IF NOT EXISTS `Enum_ColMatchType` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Description` TEXT NULL
) DEFAULT CHARSET=utf8mb4;

-- 条件连接符
CREATE TABLE IF NOT EXISTS `Enum_ConnectionOpe` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY
) DEFAULT CHARSET=utf8mb4;

-- 共享内容
CREATE TABLE IF NOT EXISTS `Enum_ShareContent` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `TableName` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 值运算符
CREATE TABLE IF NOT EXISTS `Enum_ValueOpe` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Description` TEXT NULL,
  `Value` TEXT NULL
) DEFAULT CHARSET=utf8mb4;

-- 月度跟进录入
CREATE TABLE IF NOT EXISTS `FU_MonthInput` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `FinishTime` VARCHAR(255) NULL,
  `IdCreater` BIGINT NULL,
  `IdCustomer` BIGINT NULL,
  `IdPerson` BIGINT NULL,
  `Measure` TEXT NULL,
  `MonthPD` DECIMAL(18,4) NULL,
  `MonthReality` DECIMAL(18,4) NULL,
  `Question` TEXT NULL,
  `Stock` DECIMAL(18,4) NULL,
  `YearMonth` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 月度跟进导入日志
CREATE TABLE IF NOT EXISTS `FU_MonthInputLog` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `IdCreater` BIGINT NULL,
  `Type` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 年初PD
CREATE TABLE IF NOT EXISTS `FU_YearStartPD` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `AprPD` DECIMAL(18,4) NULL,
  `AugPD` DECIMAL(18,4) NULL,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `CustomerCode` VARCHAR(255) NULL,
  `CustomerName` VARCHAR(255) NULL,
  `CustomerTypeId` BIGINT NULL,
  `DecPD` DECIMAL(18,4) NULL,
  `FebPD` DECIMAL(18,4) NULL,
  `IdCreater` BIGINT NULL,
  `IdCustomer` BIGINT NULL,
  `JanPD` DECIMAL(18,4) NULL,
  `JulPD` DECIMAL(18,4) NULL,
  `JunPD` DECIMAL(18,4) NULL,
  `MarPD` DECIMAL(18,4) NULL,
  `MayPD` DECIMAL(18,4) NULL,
  `NovPD` DECIMAL(18,4) NULL,
  `OctPD` DECIMAL(18,4) NULL,
  `SeptPD` DECIMAL(18,4) NULL,
  `Year` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 年初PD导入日志
CREATE TABLE IF NOT EXISTS `FU_YearStartPDLog` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `IdCreater` BIGINT NULL,
  `Type` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 部门
CREATE TABLE IF NOT EXISTS `OR_Department` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Code` VARCHAR(255) NULL,
  `CodeDepartment` VARCHAR(255) NULL,
  `Name` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 人员
CREATE TABLE IF NOT EXISTS `OR_Person` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `BuId` VARCHAR(255) NULL,
  `CodeDepartment` VARCHAR(255) NULL,
  `HeadUrl` VARCHAR(255) NULL,
  `IdDingtalk` VARCHAR(255) NULL,
  `IdentityID` VARCHAR(255) NULL,
  `IdUserActive` BIGINT NULL,
  `LeaveDate` DATETIME NULL,
  `M_UserID` VARCHAR(255) NULL,
  `Name` VARCHAR(255) NULL,
  `Number` VARCHAR(255) NULL,
  `PsnMobilePhone` VARCHAR(255) NULL,
  `PsnNum` VARCHAR(255) NULL,
  `UserId` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 人员扩展信息
CREATE TABLE IF NOT EXISTS `OR_PersonExtension` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ManagerUserid` VARCHAR(255) NULL,
  `OfficeSpace` VARCHAR(255) NULL,
  `UserId` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 客户阶段必填项
CREATE TABLE IF NOT EXISTS `Order_Customer_Required` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `CustomerColid` BIGINT NULL,
  `CustomerId` BIGINT NULL,
  `personid` BIGINT NULL,
  `StageId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 项目
CREATE TABLE IF NOT EXISTS `PR_Project` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `BuId` BIGINT NULL,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `FailCause` TEXT NULL,
  `IdCooperateType` BIGINT NULL,
  `IdCreater` BIGINT NULL,
  `IdDealerStr` TEXT NULL,
  `IdModifier` BIGINT NULL,
  `IdProductTypeStr` TEXT NULL,
  `IdProjectLeader` BIGINT NULL,
  `IdProjectPersonStr` TEXT NULL,
  `IdProjectType` BIGINT NULL,
  `IdStage` BIGINT NULL,
  `IdTerminalCustomer` BIGINT NULL,
  `IdTerminalLevel` VARCHAR(255) NULL,
  `IdTerminalSales` BIGINT NULL,
  `KeyDemand` TEXT NULL,
  `KeyFactor` TEXT NULL,
  `Modifier` VARCHAR(255) NULL,
  `ModifyTime` DATETIME NULL,
  `PauseCause` TEXT NULL,
  `Possibility` DECIMAL(18,4) NULL,
  `ProjectName` VARCHAR(255) NULL,
  `SuccessCause` TEXT NULL,
  `TargetAmount` DECIMAL(18,4) NULL
) DEFAULT CHARSET=utf8mb4;

-- 项目联系人
CREATE TABLE IF NOT EXISTS `PR_ProjectContacts` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `IdContacts` BIGINT NULL,
  `IdContactsFunction` BIGINT NULL,
  `IdProject` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 项目联系人历史
CREATE TABLE IF NOT EXISTS `PR_ProjectContactsHistory` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `IdContacts` BIGINT NULL,
  `IdContactsFunction` BIGINT NULL,
  `IdProjectHistory` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 项目历史
CREATE TABLE IF NOT EXISTS `PR_ProjectHistory` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `BuId` BIGINT NULL,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `FailCause` TEXT NULL,
  `IdCooperateType` BIGINT NULL,
  `IdCreater` BIGINT NULL,
  `IdDealerStr` TEXT NULL,
  `IdProductTypeStr` TEXT NULL,
  `IdProject` BIGINT NULL,
  `IdProjectLeader` BIGINT NULL,
  `IdProjectPersonStr` TEXT NULL,
  `IdProjectType` BIGINT NULL,
  `IdStage` BIGINT NULL,
  `IdTerminalCustomer` BIGINT NULL,
  `IdTerminalLevel` VARCHAR(255) NULL,
  `IdTerminalSales` BIGINT NULL,
  `KeyDemand` TEXT NULL,
  `KeyFactor` TEXT NULL,
  `PauseCause` TEXT NULL,
  `Possibility` DECIMAL(18,4) NULL,
  `ProjectName` VARCHAR(255) NULL,
  `SuccessCause` TEXT NULL,
  `TargetAmount` DECIMAL(18,4) NULL
) DEFAULT CHARSET=utf8mb4;

-- 项目人员
CREATE TABLE IF NOT EXISTS `PR_ProjectPerson` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `IdPerson` BIGINT NULL,
  `IdProject` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 项目进度
CREATE TABLE IF NOT EXISTS `PR_ProjectProgressChart` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `Date` DATETIME NULL,
  `FinishNumber` DECIMAL(18,4) NULL,
  `IdCreater` BIGINT NULL,
  `IdPerson` BIGINT NULL,
  `IdProject` INT NULL,
  `Memo` TEXT NULL,
  `Task` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 项目进度历史
CREATE TABLE IF NOT EXISTS `PR_ProjectProgressChartHistory` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `Date` DATETIME NULL,
  `FinishNumber` DECIMAL(18,4) NULL,
  `IdCreater` BIGINT NULL,
  `IdPerson` BIGINT NULL,
  `IdProjectHistory` INT NULL,
  `Memo` TEXT NULL,
  `Task` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 项目任务
CREATE TABLE IF NOT EXISTS `PR_ProjectTask` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `IdProject` BIGINT NULL,
  `IdProjectHistory` BIGINT NULL,
  `IdStage` BIGINT NULL,
  `IdTask` BIGINT NULL,
  `IsFinish` TINYINT(1) NULL,
  `Memo` TEXT NULL
) DEFAULT CHARSET=utf8mb4;

-- 数据权限列权限
CREATE TABLE IF NOT EXISTS `Ref_DataPerm_ColPerm` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ColPerm` INT NULL,
  `DataPermId` BIGINT NULL,
  `EditColId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 数据权限成员
CREATE TABLE IF NOT EXISTS `Ref_DataPerm_Member` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `DataPermId` BIGINT NULL,
  `MemberCode` VARCHAR(255) NULL,
  `MemberIdType` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 数据权限范围
CREATE TABLE IF NOT EXISTS `Ref_DataPerm_Range` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `DataPermId` BIGINT NULL,
  `RangeType` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 表单列匹配方式
CREATE TABLE IF NOT EXISTS `Ref_FormCol_MatchType` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `FromColId` BIGINT NULL,
  `MatchTypeId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 表单列值运算符
CREATE TABLE IF NOT EXISTS `Ref_FormCol_ValueOpe` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `FromColId` BIGINT NULL,
  `ValueOpeId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 表单列变量
CREATE TABLE IF NOT EXISTS `Ref_FormCol_Variablecs` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `FromColId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 人员部门
CREATE TABLE IF NOT EXISTS `REF_Person_Department` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `CodeDepartment` VARCHAR(255) NULL,
  `IdPerson` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 数据权限范围内容
CREATE TABLE IF NOT EXISTS `Ref_RefRange_Content` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ColMatchId` INT NULL,
  `ColOpeId` INT NULL,
  `Connectid` INT NULL,
  `FormColId` INT NULL,
  `order` INT NULL,
  `RefDataPermRangeId` BIGINT NULL,
  `Value` TEXT NULL
) DEFAULT CHARSET=utf8mb4;

-- 销售经理管理人员
CREATE TABLE IF NOT EXISTS `Ref_SalesManger_Person` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `PersonId` BIGINT NULL,
  `SalesManagerId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 非拜访计划图片
CREATE TABLE IF NOT EXISTS `REF_Specialplanrecord_Img` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ImageId` BIGINT NULL,
  `SpecialplanrecordId` BIGINT NULL,
  `Type` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 阶段必填列
CREATE TABLE IF NOT EXISTS `Ref_Task_Column` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ColumnId` BIGINT NULL,
  `StageId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 用户角色
CREATE TABLE IF NOT EXISTS `REF_User_Roles` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `IdSysRoles` BIGINT NULL,
  `IdSysUsers` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 销售经理设置
CREATE TABLE IF NOT EXISTS `SalesManagerSet` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `Enable` TINYINT(1) NULL,
  `SalesAdviser` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 竞品
CREATE TABLE IF NOT EXISTS `SFA_CompetingGoods` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `BrandName` VARCHAR(255) NULL,
  `BUid` TEXT NULL,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `IdCreater` BIGINT NULL,
  `State` TINYINT(1) NULL
) DEFAULT CHARSET=utf8mb4;

-- 行业
CREATE TABLE IF NOT EXISTS `SFA_Industry` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `BUName` VARCHAR(255) NULL,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `FirstClass` VARCHAR(255) NULL,
  `IdCreater` BIGINT NULL,
  `IndustryCode` VARCHAR(255) NULL,
  `IndustryName` VARCHAR(255) NULL,
  `Memo` TEXT NULL,
  `Name` VARCHAR(255) NULL,
  `SecondClass` VARCHAR(255) NULL,
  `State` TINYINT(1) NULL,
  `ThirdClass` VARCHAR(255) NULL,
  `TypeId` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 产品
CREATE TABLE IF NOT EXISTS `SFA_Product` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `BuId` BIGINT NULL,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `DownDate` DATETIME NULL,
  `IdCreater` BIGINT NULL,
  `ListedDate` DATETIME NULL,
  `PlanlistedDate` DATETIME NULL,
  `ProductCode` VARCHAR(255) NULL,
  `ProductInfo` TEXT NULL,
  `ProductMangerId` BIGINT NULL,
  `ProductName` VARCHAR(255) NULL,
  `ProductPrice` DECIMAL(18,4) NULL,
  `Ps` TINYINT(1) NULL,
  `State` TINYINT(1) NULL
) DEFAULT CHARSET=utf8mb4;

-- 车辆
CREATE TABLE IF NOT EXISTS `SFA_Vehicle` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `CheckDate` DATETIME NULL,
  `Creater` VARCHAR(255) NULL,
  `CreateTime` DATETIME NULL,
  `DriverId` BIGINT NULL,
  `EngineStandardId` BIGINT NULL,
  `IdCreater` BIGINT NULL,
  `InsuranceDate` DATETIME NULL,
  `LicensePlateTypeId` BIGINT NULL,
  `Location` VARCHAR(255) NULL,
  `RegisterDate` DATETIME NULL,
  `State` TINYINT(1) NULL,
  `VehicleNumber` VARCHAR(255) NULL,
  `VehicleResidence` VARCHAR(255) NULL,
  `VehicleType` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 客户共享明细
CREATE TABLE IF NOT EXISTS `Share_DetailInfo` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `CreateTime` DATETIME NULL,
  `ShareCustomer` BIGINT NULL,
  `SharePerson` BIGINT NULL,
  `TargetPerson` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 客户共享模块
CREATE TABLE IF NOT EXISTS `Share_DetailInfo_Model` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `ShareDetailInfoId` BIGINT NULL,
  `ShareModelid` BIGINT NULL
) DEFAULT CHARSET=utf8mb4;

-- 订单上传
CREATE TABLE IF NOT EXISTS `SU_OrderUpload` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `approvalprocessstate` INT NULL,
  `auditstate` TINYINT(1) NULL,
  `createperson` VARCHAR(255) NULL,
  `createtime` DATETIME NULL,
  `ordermoney` DECIMAL(18,4) NULL,
  `refsalesmangerpersonid` BIGINT NULL,
  `salesmanagersetid` BIGINT NULL,
  `time` DATETIME NULL
) DEFAULT CHARSET=utf8mb4;

-- 请假记录
CREATE TABLE IF NOT EXISTS `WP_LeaveRecord` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `EndTime` DATETIME NULL,
  `IdPerson` BIGINT NULL,
  `StartTime` DATETIME NULL
) DEFAULT CHARSET=utf8mb4;

-- 回访计划
CREATE TABLE IF NOT EXISTS `WP_ReturnVisitPlanRecord` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `CreateTime` DATETIME NULL,
  `Date` VARCHAR(255) NULL,
  `IdCreater` BIGINT NULL,
  `IdCustomer` BIGINT NULL,
  `IdPlanType` INT NULL,
  `OrderForecast` VARCHAR(255) NULL,
  `Time` VARCHAR(255) NULL,
  `VisitingStage` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 非拜访计划
CREATE TABLE IF NOT EXISTS `WP_SpecialPlanRecord` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `address` VARCHAR(255) NULL,
  `CcIdStr` TEXT NULL,
  `IdPerson` BIGINT NULL,
  `IdPlanType` BIGINT NULL,
  `inaddress` VARCHAR(255) NULL,
  `inlatitude` VARCHAR(255) NULL,
  `inlongitude` VARCHAR(255) NULL,
  `insigndatetime` VARCHAR(255) NULL,
  `IntendedAmount` DECIMAL(18,4) NULL,
  `IntentionTime` VARCHAR(255) NULL,
  `latitude` VARCHAR(255) NULL,
  `longitude` VARCHAR(255) NULL,
  `Memo` TEXT NULL,
  `outaddress` VARCHAR(255) NULL,
  `outlatitude` VARCHAR(255) NULL,
  `outlongitude` VARCHAR(255) NULL,
  `outsigndatetime` VARCHAR(255) NULL,
  `PlanDate` VARCHAR(255) NULL,
  `plantitle` VARCHAR(255) NULL,
  `SupplierSelect` BIGINT NULL,
  `TerminalSelect` BIGINT NULL,
  `VisitState` INT NULL
) DEFAULT CHARSET=utf8mb4;

-- 拜访计划
CREATE TABLE IF NOT EXISTS `WP_VisitPlanRecord` (
  `Id` BIGINT AUTO_INCREMENT PRIMARY KEY,
  `CreateTime` DATETIME NULL,
  `Date` VARCHAR(255) NULL,
  `IdCreater` BIGINT NULL,
  `IdCustomer` BIGINT NULL,
  `IdPlanType` INT NULL,
  `OrderForecast` VARCHAR(255) NULL,
  `Time` VARCHAR(255) NULL,
  `VisitingStage` VARCHAR(255) NULL
) DEFAULT CHARSET=utf8mb4;

-- 共享内容：代码按 Id 1/2/3 与 TableName 区分联系人、拜访记录、产品试用
INSERT IGNORE INTO `Enum_ShareContent` (`Id`, `TableName`) VALUES (1, 'CUS_Contacts'), (2, 'DV_DayVisitRecord'), (3, 'ABP_ProductTrial');

-- 分享生成的权限按固定字段Id写入条件：3渠道客户、9终端客户、42产品试用、44联系人、45日拜访(各表单的Id字段)
INSERT IGNORE INTO `DataPerm_FormColInfo` (`Id`, `FormId`, `FormCol`, `FormColDescript`, `ConColType`) VALUES (3, 6, 'Id', '客户', 'selectvalue'), (9, 7, 'Id', '客户', 'selectvalue'), (42, 21, 'Id', '产品试用', 'selectvalue'), (44, 18, 'Id', '联系人', 'selectvalue'), (45, 15, 'Id', '日拜访', 'selectvalue');

-- 客户类型：代码按固定Id 86分销/直供、87渠道、88终端判断，父级为 Name = Describe = '客户类型' 的85(其余代码写死的枚举Id均小于1000，新增从1000起)
INSERT IGNORE INTO `BA_SysEnType` (`Id`, `Name`, `Describe`, `IdParent`) VALUES (85, '客户类型', '客户类型', NULL), (86, '分销/直供', '客户类型', 85), (87, '渠道', '客户类型', 85), (88, '终端', '客户类型', 85);
