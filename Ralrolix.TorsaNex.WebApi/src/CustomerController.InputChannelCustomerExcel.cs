/*
 * Imports channel customers from an uploaded Excel workbook in one request: the upload is written
 * to a GUID-named file under ImportData, read back into memory, and rows from row 2 on of the
 * first worksheet are mapped column by column into InputChannelCustomerModel objects, keeping only
 * rows whose first column is not blank. Lookup tables for configuration types, areas, visit
 * stages, roles, persons and competing goods are loaded whole, and each row is checked against
 * them, returning a failure at the first invalid field. Duplicates against the database and inside
 * the file are gathered over all rows and reported together after the loop. Only when every check
 * passes are rows turned into CUS_Customer records, with names resolved to ids, and inserted in
 * one batch; any exception is logged and returned as a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using HH.Dingtalk.Core;
using HH.Project.Dtos;
using HH.Project.Dtos.世达;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Ralrolix.AppBase;
using Ralrolix.AppBase.Dtos;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.TorsaNex.Dtos;
using Ralrolix.TorsaNex.Dtos.CustomerDto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using Syncfusion.XlsIO;

namespace Ralrolix.TorsaNex.WebApi
{
    /// <summary>
    /// 客户管理API
    /// </summary>
    public partial class CustomerController : ControllerBase
    {
        /// <summary>
        /// 导入渠道客户表格
        /// </summary>
        /// <param name="file">文件</param>
        /// <returns>执行结果</returns>
        [HttpPost("InputChannelCustomerExcel")]
        public object InputChannelCustomerExcel(IFormFile file)
        {
            // Holds the ResultData object returned to the caller; every exit path assigns it,
            // either as a failure message or as the final success or failure of the insert.
            object resData;
            try
            {
                #region 字典/参数

                // An empty upload is rejected before anything is written to disk, so no temporary
                // file is created for it.
                if (file.Length <= 0)
                {
                    resData = ResultData.Fail("请选择要导入的Excel文件");
                    return resData;
                }
                // These parent ids start at 0 and are filled from BA_SysEnType once it is loaded;
                // each selects the group of child entries whose Name is matched against a cell
                // value for one business division or field.
                var idParentNature = 0M; //公司性质 父级Id
                var idParentHTPPE = 0M; //经销商类型HT/PPE 父级Id
                var idParentAUTO = 0M; //经销商类型AUTO 父级Id
                var idParentCWA = 0M; //经销商类型CWA 父级Id
                var idParentCustPowers = 0M; //客户能力AUTO 父级Id
                var idParentLevelPPECWA = 0M; //级别PPE/CWA 父级Id
                var idParentLevelHT = 0M; //级别HT 父级Id
                var idParentLevelAUTO = 0M; //级别AUTO 父级Id
                var idParentTypeHT = 0M; //业务分类HT 父级Id
                var typeIds = 0M; //客户类型为渠道的 Id
                var idParentAreaHT = 0M; //地区/组织HT 父级Id
                var idParentAreaPPE = 0M; //地区/组织PPE 父级Id
                var idParentAreaAE = 0M; //地区/组织AE 父级Id
                var idParentAreaC = 0M; //地区/组织Cleco 父级Id
                var idParentAreaW = 0M; //地区/组织Weller 父级Id 

                // Gets the customer codes of all imported rows, used later to look for codes
                // already in the database in one query.
                var listcode = new List<string>(); //客户编码 列表
                var fenTypeId = 0M; //客户类型为 分销/直供 的Id
                // These three lists gather duplicates over every row instead of failing at the
                // first one, so one error message can name all of them; they are reset again
                // before the validation loop.
                var repeatcustomModels = new List<RepeatCustomerModel>(); //公司和BU重复的集合
                var repeatcustomCodes = new List<string>(); //客户编码重复的集合
                var repeatcustomCompanys = new List<string>(); //公司名称已存在的集合

                #endregion 字典/参数

                #region 读取Excel

                // The upload is saved under the application base directory with a new GUID as its
                // name, so concurrent imports of files with the same name do not overwrite each
                // other; only the original extension is kept.
                var fileExt = Path.GetExtension(file.FileName);
                var fileName = Guid.NewGuid().ToString() + fileExt;
                var extend = "/ImportData";
                var path = AppDomain.CurrentDomain.BaseDirectory + extend;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // The file is written fully and its stream closed by the using block before it is
                // reopened for reading below.
                var Filesurl = path + "/" + fileName;
                using (FileStream fs = new FileStream(Filesurl, FileMode.Create))
                {
                    file.CopyTo(fs);
                }
                // The whole file is read into a byte array and the handle closed, so the workbook
                // is parsed from a MemoryStream and the file on disk can be deleted once the rows
                // are read.
                var fileStream = new FileStream(Filesurl, FileMode.Open, FileAccess.Read, FileShare.Read);
                //声明字节长数组用于存储读取到的文件内容
                byte[] bytes = new byte[fileStream.Length];
                //调用read方法读取文件，其中0表示从文件第几位开始读取，bytes.Length表示要读取多少位
                fileStream.Read(bytes, 0, bytes.Length);
                //因为Stream无法读取，所以关闭该文件流，从内存当中读取文件流进行后续的操作。
                fileStream.Close();

                //获取传入的Excel文件ByteStream流
                Stream stream = new MemoryStream(bytes);
                //RegisterProvider方法解决中文字符乱码问题
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                //创建ExcelEngine对象，用于对Excel进行导入导出操作
                ExcelEngine excelEngine = new ExcelEngine();
                //将stream流转成Workbook工作簿对象
                IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream);
                //通过工作簿得到你要操作的工作表
                IWorksheet workSheet = workbook.Worksheets[0];

                //初始化用于存导入数据的list集合
                var inputChannelCustomerModels = new List<InputChannelCustomerModel>();
                //开始循环读取Excel中的数据
                for (int row = 2; row <= workSheet.Rows.Length; row++)
                {
                    // Each row is read into 31 string fields by fixed column position (XlsIO
                    // indexes are 1-based), using the displayed text of each cell trimmed of
                    // spaces, so a cell's number or date formatting decides the text that gets
                    // validated and parsed later; row 1 is skipped by starting the loop at 2.
                    var obj = new InputChannelCustomerModel
                    {
                        SN = workSheet[row, 1].DisplayText.Trim(),
                        custCode = workSheet[row, 2].DisplayText.Trim(),
                        companyName = workSheet[row, 3].DisplayText.Trim(),
                        sales = workSheet[row, 4].DisplayText.Trim(),
                        salesUserId = workSheet[row, 5].DisplayText.Trim(),
                        BUName = workSheet[row, 6].DisplayText.Trim(),
                        area = workSheet[row, 7].DisplayText.Trim(),
                        companyPhone = workSheet[row, 8].DisplayText.Trim(),
                        province = workSheet[row, 9].DisplayText.Trim(),
                        city = workSheet[row, 10].DisplayText.Trim(),
                        address = workSheet[row, 11].DisplayText.Trim(),
                        zipCode = workSheet[row, 12].DisplayText.Trim(),
                        companyNature = workSheet[row, 13].DisplayText.Trim(),
                        distributor = workSheet[row, 14].DisplayText.Trim(),//上级编码
                        fundAmount = workSheet[row, 15].DisplayText.Trim(),
                        dealerType = workSheet[row, 16].DisplayText.Trim(),
                        legalPerson = workSheet[row, 17].DisplayText.Trim(),
                        businessLeader = workSheet[row, 18].DisplayText.Trim(),
                        cP_Channel = workSheet[row, 19].DisplayText.Trim(),
                        priceDiscount = workSheet[row, 20].DisplayText.Trim(),
                        purchaseAmount = workSheet[row, 21].DisplayText.Trim(),
                        mixPurchaseAmount = workSheet[row, 22].DisplayText.Trim(),
                        signContractTime = workSheet[row, 23].DisplayText.Trim(),
                        custPower = workSheet[row, 24].DisplayText.Trim(),
                        level = workSheet[row, 25].DisplayText.Trim(),
                        businessType = workSheet[row, 26].DisplayText.Trim(),
                        businessDescribe = workSheet[row, 27].DisplayText.Trim(),
                        custType = workSheet[row, 28].DisplayText.Trim(),
                        funnelState = workSheet[row, 29].DisplayText.Trim(),
                        visitStage = workSheet[row, 30].DisplayText.Trim(),
                        MicrofilmId = workSheet[row, 31].DisplayText.Trim(),//总缩微ID
                    };
                    //判断单元格第一个不为空时
                    if (obj.SN.Trim() != "")
                    {
                        // Only rows whose first column (SN) is non-blank are kept, so blank rows
                        // inside the used range are dropped and every kept row has a non-empty SN
                        // for the checks below.
                        inputChannelCustomerModels.Add(obj);
                    }
                }
                //删除刚保存的文件
                System.IO.File.Delete(Filesurl);

                #endregion 读取Excel

                #region 校验数据是否符合规范

                //获取全部的配置信息
                var allList = AllCore.sqlContext.Queryable<BA_SysEnType>().ToList();
                // Areas, visit stages, roles, persons and competing goods are loaded whole into
                // memory here, so the per-row checks and the later id lookups use these lists
                // instead of querying the database for each row.
                var zArea = AllCore.sqlContext.Queryable<BA_SysArea>().ToList();
                // Both the funnel state and the visit stage columns are matched by name against
                // this one DV_VisitStage list.
                var visitStage = AllCore.sqlContext.Queryable<DV_VisitStage>().ToList();
                //获取全部业务部门和系统用户角色的集合
                var sysRolelist = AllCore.sqlContext.Queryable<AC_SysRoles>().ToList();
                // Persons are used both to check the sales representative's UserID against a
                // business division and to find the login user's display name.
                var allOtherPersons = AllCore.sqlContext.Queryable<OR_Person>().ToList();
                // Competing goods are matched by BrandName when checking and converting the
                // comma-separated competing goods column.
                var allCompetingGoods = AllCore.sqlContext.Queryable<SFA_CompetingGoods>().ToList();
                // Departments are loaded here with the other lookup tables.
                var allDepartments = AllCore.sqlContext.Queryable<OR_Department>().ToList();
                //获取分销/直供客户类型的ID
                fenTypeId = allList.Where(w => w.Describe == "客户类型" && w.Name == "分销/直供").Select(s => s.Id).FirstOrDefault();

                //检测客户是否存在
                //检测客户是否重复
                repeatcustomModels = new List<RepeatCustomerModel>();
                // Each parent id below is the Id of a BA_SysEnType entry whose Describe and Name
                // are both the group's title; FirstOrDefault leaves 0 when no such entry exists,
                // and then no child can match that parent in the checks below.
                repeatcustomCodes = new List<string>();
                // Next to the company-name list, this and the two lists above are re-created empty
                // here, which drops anything gathered before validation starts.
                repeatcustomCompanys = new List<string>();

                //公司性质
                idParentNature = allList.Where(w => w.Describe == "公司性质" && w.Name == "公司性质").Select(s => s.Id).FirstOrDefault();
                //经销商类型在各个BU里面都不一样
                //PPE/HT
                idParentHTPPE = allList.Where(w => w.Describe == "经销商类型HT/PPE" && w.Name == "经销商类型HT/PPE").Select(s => s.Id).FirstOrDefault();
                //AUTO
                idParentAUTO = allList.Where(w => w.Describe == "经销商类型AUTO" && w.Name == "经销商类型AUTO").Select(s => s.Id).FirstOrDefault();
                //CWA
                idParentCWA = allList.Where(w => w.Describe == "经销商类型CWA" && w.Name == "经销商类型CWA").Select(s => s.Id).FirstOrDefault();
                //客户能力/级别在各个BU里面都不一样
                //客户能力AUTO 父级Id
                idParentCustPowers = allList.Where(w => w.Describe == "客户能力AUTO" && w.Name == "客户能力AUTO").Select(s => s.Id).FirstOrDefault();

                //级别PPE/CWA
                idParentLevelPPECWA = allList.Where(w => w.Describe == "级别PPE/CWA" && w.Name == "级别PPE/CWA").Select(s => s.Id).FirstOrDefault();
                //级别HT
                idParentLevelHT = allList.Where(w => w.Describe == "级别HT" && w.Name == "级别HT").Select(s => s.Id).FirstOrDefault();
                //级别AUTO
                idParentLevelAUTO = allList.Where(w => w.Describe == "级别AUTO" && w.Name == "级别AUTO").Select(s => s.Id).FirstOrDefault();
                //业务分类HT
                idParentTypeHT = allList.Where(w => w.Describe == "业务分类HT" && w.Name == "业务分类HT").Select(s => s.Id).FirstOrDefault();

                //客户类型为渠道的
                typeIds = allList.Where(w => w.Describe == "客户类型" && w.Name == "渠道").Select(s => s.Id).FirstOrDefault();

                //地区/组织 地区/组织需要在切换BU的时候需要重新调用接口
                //HT
                idParentAreaHT = allList.Where(w => w.Describe == "地区/组织HT" && w.Name == "地区/组织HT").Select(s => s.Id).FirstOrDefault();
                //PPE
                idParentAreaPPE = allList.Where(w => w.Describe == "地区/组织PPE" && w.Name == "地区/组织PPE").Select(s => s.Id).FirstOrDefault();
                //AE
                idParentAreaAE = allList.Where(w => w.Describe == "地区/组织AE" && w.Name == "地区/组织AE").Select(s => s.Id).FirstOrDefault();
                //Cleco
                idParentAreaC = allList.Where(w => w.Describe == "地区/组织Cleco" && w.Name == "地区/组织Cleco").Select(s => s.Id).FirstOrDefault();
                //Weller
                idParentAreaW = allList.Where(w => w.Describe == "地区/组织Weller" && w.Name == "地区/组织Weller").Select(s => s.Id).FirstOrDefault();


                // The customer codes of all rows are gathered first so that one query against
                // CUS_Customer can tell whether any of them is already stored.
                listcode = inputChannelCustomerModels.Select(s => s.custCode).ToList();

                // The query is deferred; Count runs it once to test for any match, and a second
                // query takes the first match only to name its code in the message, so at most one
                // existing code is reported per attempt.
                var cusT = AllCore.sqlContext.Queryable<CUS_Customer>()
                    .Where(w => listcode.Contains(w.CusCode));
                // Existing codes stop the import before any per-row validation, so rows with other
                // problems are not reported until these codes are removed from the file.
                if (cusT.Count() > 0)
                {
                    // Only the first existing code is fetched, which is enough to build the
                    // message; the import must be retried to learn of further existing codes.
                    var custCusCode2 = AllCore.sqlContext.Queryable<CUS_Customer>()
                        .Where(w => listcode.Contains(w.CusCode)).First().CusCode;
                    // Returns with nothing written to the database, since saving happens only
                    // after every check below passes.
                    resData = ResultData.Fail($"系统已存在公司编号：{custCusCode2}");
                    return resData;
                }
                else
                {
                    //效验数据
                    foreach (var item in inputChannelCustomerModels)
                    {
                        #region 效验文本是否存在
                        //效验公司编号不能为空
                        if (string.IsNullOrWhiteSpace(item.custCode) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            // Company code, company name, sales UserID and business division are
                            // required; since every kept row has a non-blank SN, these checks fail
                            // on the first row missing any of the four, in that order.
                            resData = ResultData.Fail("公司编号不可为空！");
                            return resData;
                        }
                        //效验公司名称不为空
                        if (string.IsNullOrWhiteSpace(item.companyName) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            // Same required-field rule as above, for the company name.
                            resData = ResultData.Fail("公司名称不可为空！");
                            return resData;
                        }
                        //效验销售代表UserID不为空
                        if (string.IsNullOrWhiteSpace(item.salesUserId) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            // Same required-field rule, for the sales representative's UserID.
                            resData = ResultData.Fail("销售代表UserID不可为空！");
                            return resData;
                        }
                        //效验事业部不为空
                        if (string.IsNullOrWhiteSpace(item.BUName) && !string.IsNullOrWhiteSpace(item.SN))
                        {
                            // Same required-field rule, for the business division name.
                            resData = ResultData.Fail("事业部不可为空！");
                            return resData;
                        }
                        #endregion 效验文本是否存在
                        #region 效验文本

                        //效验销售代表UserID
                        var countUserId = allOtherPersons.Where(w => w.UserId == item.salesUserId && w.BuId == item.BUName).Count();
                        // The sales representative must match a person whose UserId equals the
                        // cell and whose BuId equals the business division name given in the row;
                        // the check on the division name itself comes after this one, so a row
                        // with an unknown division fails here when no person carries that name as
                        // BuId.
                        if (countUserId == 0)
                        {
                            resData = ResultData.Fail($"销售代表UserID：{item.salesUserId}，系统无法识别！");
                            return resData;
                        }

                        //效验事业部
                        if (!string.IsNullOrWhiteSpace(item.BUName))
                        {
                            // The business division name must equal the BuName of at least one
                            // AC_SysRoles entry; that role's Id later becomes the customer's
                            // BusinessDivision.
                            var countBu = sysRolelist.Where(w => w.BuName == item.BUName).Count();
                            if (countBu == 0)
                            {
                                resData = ResultData.Fail($"事业部：{item.BUName}，系统不存在！");
                                return resData;
                            }
                        }
                        // 效验地区/组织
                        if (!string.IsNullOrWhiteSpace(item.area))
                        {
                            // Area is checked against a parent only for HT, PPE, AE, Cleco and
                            // Weller; a row for any other division passes this block without an
                            // area check.
                            if (item.BUName == "HT")
                            {
                                var countArea = allList.Where(w => w.ParentId == idParentAreaHT && w.Name == item.area).Count();
                                if (countArea == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                    return resData;
                                }
                            }
                            if (item.BUName == "PPE")
                            {
                                var countArea = allList.Where(w => w.ParentId == idParentAreaPPE && w.Name == item.area).Count();
                                if (countArea == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                    return resData;
                                }
                            }
                            if (item.BUName == "AE")
                            {
                                var countArea = allList.Where(w => w.ParentId == idParentAreaAE && w.Name == item.area).Count();
                                if (countArea == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                    return resData;
                                }
                            }
                            if (item.BUName == "Cleco")
                            {
                                var countArea = allList.Where(w => w.ParentId == idParentAreaC && w.Name == item.area).Count();
                                if (countArea == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                    return resData;
                                }
                            }
                            if (item.BUName == "Weller")
                            {
                                var countArea = allList.Where(w => w.ParentId == idParentAreaW && w.Name == item.area).Count();
                                if (countArea == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}，不存在地区/组织：{item.area}");
                                    return resData;
                                }
                            }
                        }
                        //公司性质
                        if (!string.IsNullOrWhiteSpace(item.companyNature))
                        {
                            // The company nature must be a child of the company nature group; the
                            // same name lookup later supplies the Nature id.
                            var countCPNature = allList.Where(w => w.Name == item.companyNature && w.ParentId == idParentNature).Count();
                            if (countCPNature == 0)
                            {
                                resData = ResultData.Fail($"公司性质：{item.companyNature}，系统不存在！");
                                return resData;
                            }
                        }
                        //省份
                        if (!string.IsNullOrWhiteSpace(item.province))
                        {
                            // Province and city are matched by name anywhere in BA_SysArea, with
                            // no check that the city lies in the given province.
                            var countPro = zArea.Where(w => w.Name == item.province).Count();
                            if (countPro == 0)
                            {
                                resData = ResultData.Fail($"省份：{item.province}，填写错误或填写不规范！");
                                return resData;
                            }
                        }
                        //城市
                        if (!string.IsNullOrWhiteSpace(item.city))
                        {
                            var countCity = zArea.Where(w => w.Name == item.city).Count();
                            if (countCity == 0)
                            {
                                resData = ResultData.Fail($"城市：{item.city}，填写错误或填写不规范！");
                                return resData;
                            }
                        }

                        //注册资金
                        decimal decimalValue = 0;
                        // decimalValue only receives the parse result for the test; the parsed
                        // number is discarded here and the text is converted again with
                        // Convert.ToDecimal when the record is built.
                        if (!string.IsNullOrWhiteSpace(item.fundAmount))
                        {
                            if (!decimal.TryParse(item.fundAmount, out decimalValue))
                            {
                                resData = ResultData.Fail($"注册资金：{item.fundAmount}，填写错误！");
                                return resData;
                            }
                        }
                        //签约时间
                        if (!string.IsNullOrWhiteSpace(item.signContractTime))
                        {
                            DateTime dateTime;
                            // DateTime.TryParse uses the current culture, and the save step uses
                            // Convert.ToDateTime with the same culture, so a value that passes
                            // here converts the same way later.
                            if (!DateTime.TryParse(item.signContractTime, out dateTime))
                            {
                                resData = ResultData.Fail($"签约时间：{item.signContractTime}，格式填写错误！");
                                return resData;
                            }
                        }


                        //经销商类型
                        if (!string.IsNullOrWhiteSpace(item.dealerType))
                        {
                            //事业部电气
                            if (item.BUName == "HT" || item.BUName == "PPE")
                            {
                                // HT and PPE share one dealer type group; AUTO and CWA have their
                                // own, and rows of other divisions skip the dealer type check.
                                var countBuHT = allList.Where(w => w.ParentId == idParentHTPPE && w.Name == item.dealerType).Count();
                                if (countBuHT == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}，不存在经销商类型：{item.dealerType}");
                                    return resData;
                                }
                            }
                            //事业部 AUTO
                            if (item.BUName == "AUTO")
                            {
                                // AUTO dealer types are looked up under the AUTO dealer type group
                                // only.
                                var countBuAUTO = allList.Where(w => w.ParentId == idParentAUTO && w.Name == item.dealerType).Count();
                                if (countBuAUTO == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}不存在经销商类型：{item.dealerType}");
                                    return resData;
                                }
                            }
                            //事业部 CWA
                            if (item.BUName == "CWA")
                            {
                                // CWA dealer types are looked up under the CWA dealer type group
                                // only.
                                var countBuCWA = allList.Where(w => w.ParentId == idParentCWA && w.Name == item.dealerType).Count();
                                if (countBuCWA == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}不存在经销商类型：{item.dealerType}");
                                    return resData;
                                }
                            }
                        }

                        //竞品
                        if (!string.IsNullOrWhiteSpace(item.cP_Channel))
                        {
                            // ASCII commas are turned into full-width commas before splitting, so
                            // either separator works; for example "A,B，C" becomes "A，B，C" and
                            // splits into A, B and C, each of which must equal an existing
                            // BrandName.
                            var channels = item.cP_Channel.Replace(",", "，").Split('，');
                            foreach (var Channel in channels)
                            {
                                // The first brand name that has no exact match ends the import
                                // with that name in the message.
                                var count = allCompetingGoods.Where(w => w.BrandName == Channel).Count();
                                if (count == 0)
                                {
                                    resData = ResultData.Fail($"竞品：{Channel}，系统不存在！");
                                    return resData;
                                }
                            }
                        }

                        //价格折扣
                        if (!string.IsNullOrWhiteSpace(item.priceDiscount))
                        {
                            // The discount is only checked to be a decimal here; no range such as
                            // 0 to 100 is enforced.
                            if (!decimal.TryParse(item.priceDiscount, out decimalValue))
                            {
                                resData = ResultData.Fail($"价格折扣（%）：{item.priceDiscount}，填写错误！");
                                return resData;
                            }
                        }
                        //首批进货额
                        if (!string.IsNullOrWhiteSpace(item.purchaseAmount))
                        {
                            // The first purchase amount must parse as a decimal when given; blank
                            // passes and is saved as 0.
                            if (!decimal.TryParse(item.purchaseAmount, out decimalValue))
                            {
                                resData = ResultData.Fail($"首批进货额：{item.purchaseAmount}，填写错误！");
                                return resData;
                            }
                        }
                        //承诺年最低进货额
                        if (!string.IsNullOrWhiteSpace(item.mixPurchaseAmount))
                        {
                            // The committed yearly minimum must parse as a decimal when given;
                            // blank passes and is saved as 0.
                            if (!decimal.TryParse(item.mixPurchaseAmount, out decimalValue))
                            {
                                resData = ResultData.Fail($"承诺年最低进货额：{item.mixPurchaseAmount}，填写错误！");
                                return resData;
                            }
                        }

                        //客户能力
                        if (!string.IsNullOrWhiteSpace(item.custPower) && item.BUName == "AUTO")
                        {
                            // Customer ability is validated only for AUTO rows, splitting on
                            // either comma and requiring each part to be a child of the AUTO
                            // ability group.
                            var custPowers = item.custPower.Replace(",", "，").Split('，');
                            foreach (var custPower in custPowers)
                            {
                                // The first part with no match under the AUTO ability group ends
                                // the import with that value in the message.
                                var countCustPower = allList.Where(w => w.Name == custPower && w.ParentId == idParentCustPowers).Count();
                                if (countCustPower == 0)
                                {
                                    resData = ResultData.Fail($"客户能力：{custPower}，系统不存在！");
                                    return resData;
                                }
                            }

                        }
                        //客户级别
                        if (!string.IsNullOrWhiteSpace(item.level))
                        {
                            //效验级
                            if (item.BUName == "PPE" || item.BUName == "CWA")
                            {
                                // PPE and CWA share one level group, while AUTO and HT each have
                                // their own; levels for other divisions are not checked.
                                var countLevelPPECWA = allList.Where(w => w.ParentId == idParentLevelPPECWA && w.Name == item.level).Count();
                                if (countLevelPPECWA == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}不存在客户级别：{item.level}");
                                    return resData;
                                }
                            }
                            if (item.BUName == "AUTO")
                            {
                                // AUTO levels are looked up under the AUTO level group only.
                                var countLevelAUTO = allList.Where(w => w.ParentId == idParentLevelAUTO && w.Name == item.level).Count();
                                if (countLevelAUTO == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}不存在客户级别：{item.level}");
                                    return resData;
                                }
                            }
                            if (item.BUName == "HT")
                            {
                                // HT levels are looked up under the HT level group only.
                                var countLevelHT = allList.Where(w => w.ParentId == idParentLevelHT && w.Name == item.level).Count();
                                if (countLevelHT == 0)
                                {
                                    resData = ResultData.Fail($"事业部{item.BUName}不存在客户级别：{item.level}");
                                    return resData;
                                }
                            }
                        }
                        //业务分类
                        if (!string.IsNullOrWhiteSpace(item.businessType) && item.BUName == "HT")
                        {
                            // Business type is validated only for HT rows, against the HT business
                            // type group.
                            var countBusinessType = allList.Where(w => w.ParentId == idParentTypeHT && w.Name == item.businessType).Count();
                            if (countBusinessType == 0)
                            {
                                resData = ResultData.Fail($"事业部{item.BUName}不存在业务分类：{item.businessType}");
                                return resData;
                            }
                        }
                        //客户类型
                        if (item.custType != "新" && item.custType != "老")
                        {
                            resData = ResultData.Fail("客户类型（新/老）只能为“新”或“老”！");
                            return resData;
                        }
                        
                        //漏斗状态
                        if (!string.IsNullOrWhiteSpace(item.funnelState))
                        {
                            // A funnel state, when given, must equal the Name of a DV_VisitStage
                            // entry.
                            var count = visitStage.Where(w => w.Name == item.funnelState).Count();
                            if (count == 0)
                            {
                                resData = ResultData.Fail($"漏斗状态：{item.funnelState}，系统不存在！");
                                return resData;
                            }
                        }
                        //拜访阶段
                        if (!string.IsNullOrWhiteSpace(item.visitStage))
                        {
                            // A visit stage, when given, must equal the Name of a DV_VisitStage
                            // entry, the same table used for the funnel state.
                            var count = visitStage.Where(w => w.Name == item.visitStage).Count();
                            if (count == 0)
                            {
                                resData = ResultData.Fail($"拜访阶段：{item.visitStage}，系统不存在！");
                                return resData;
                            }
                        }


                        #endregion 效验文本
                        #region 检测是否重复
                        // The division's role Id is needed because stored customers keep
                        // BusinessDivision as that Id, not the division name.
                        var buId = sysRolelist.Where(s => s.BuName == item.BUName).Select(s => s.Id).FirstOrDefault();
                        //检测客户是否存在
                        var countCust = AllCore.sqlContext.Queryable<CUS_Customer>()
                            .Where(w => w.BusinessDivision == buId && w.CompanyName == item.companyName).Count();
                        if (countCust > 0)
                        {
                            // Each existing company name is recorded once even if several rows
                            // carry it, so the message lists it only once.
                            var aisFirst = repeatcustomCompanys.Where(w => w == item.companyName).Count() == 0;
                            if (aisFirst)
                            {
                                repeatcustomCompanys.Add(item.companyName);
                            }
                        }

                        //检测客户是否重复
                        var countRepeatCust = inputChannelCustomerModels.Where(w => w.companyName == item.companyName && w.BUName == item.BUName).Count();
                        if (countRepeatCust > 1)
                        {


                            //客户在同一个BU存在多个
                            var bisFirst = repeatcustomModels
                                .Where(w => w.company == item.companyName && w.buName == item.BUName).Count() == 0;
                            // The pair is recorded only when it is not in the list yet, keeping
                            // one entry per company and division.
                            if (bisFirst)
                            {
                                repeatcustomModels.Add(new RepeatCustomerModel
                                {
                                    company = item.companyName,
                                    buName = item.BUName
                                });
                            }


                        }

                        //编码内部不存在重复
                        var countCodeRepeat = inputChannelCustomerModels.Where(w => w.custCode == item.custCode).Count();
                        // Codes are compared across the whole file, so a code used twice is
                        // reported once, even though the earlier database check found none of
                        // these codes stored.
                        if (countCodeRepeat > 1)
                        {
                            // Despite its name, cIsFirst is true when the code is already listed,
                            // so the code is added only when it is absent.
                            var cIsFirst = repeatcustomCodes.Contains(item.custCode);
                            if (!cIsFirst)
                            {
                                repeatcustomCodes.Add(item.custCode);
                            }
                        }
                        #endregion 检测是否重复
                    }
                    #region 错误检测集合
                    //检测是否有已存在的数据
                    if (repeatcustomCompanys.Count() != 0)
                    {
                        // The duplicate groups are reported in a fixed order after every row has
                        // passed the field checks: companies already stored, then company and
                        // division pairs repeated in the file, then repeated codes; only the first
                        // non-empty group is returned.
                        var repeatcustomCompanyString = string.Join("、", repeatcustomCompanys);
                        resData = ResultData.Fail($"客户：“{repeatcustomCompanyString}”，已存在，请勿重复添加！");
                        return resData;
                    }

                    //检测是否有客户在同一事业部内重复
                    var repeatcustomNames = new List<string>();
                    // One message part is built for each repeated company and division pair, and
                    // the parts are joined with full-width commas.
                    foreach (var item in repeatcustomModels)
                    {
                        repeatcustomNames.Add($"{item.buName}事业部的客户{item.company}存在多个");
                    }
                    // Repeated company and division pairs inside the file fail the import before
                    // any record is built.
                    if (repeatcustomNames.Count() != 0)
                    {
                        // The joined message names each repeated pair once.
                        var repeatcustomName = string.Join("，", repeatcustomNames);
                        resData = ResultData.Fail($"检测到：“{repeatcustomName}”，请检查后重新导入");
                        return resData;
                    }
                    //检测是否有客户编码重复
                    if (repeatcustomCodes.Count() != 0)
                    {
                        // Repeated codes inside the file are reported last, all in one message.
                        var repeatcustomCode = string.Join("，", repeatcustomCodes);
                        resData = ResultData.Fail($"检测到公司编号：“{repeatcustomCode}”重复存在，请检查后重新导入");
                        return resData;
                    }
                    #endregion 错误检测集合
                }

                #endregion 校验数据是否符合规范

                #region 数据处理和保存

                //经办人为当前登录用户：用户ID
                var idPerson = GetIdPerson();
                // The creator name is the name of the person whose Id equals GetIdPerson's result,
                // or null if no such person is in the loaded list.
                var loginUserName = allOtherPersons.Where(w => w.Id == idPerson).Select(s => s.Name)
                    .FirstOrDefault();

                // Customers of the 分销/直供 type are loaded once so that each row's superior code can
                // be resolved to a distributor record without another query.
                var custT = AllCore.sqlContext.Queryable<CUS_Customer>()
                    .Where(w => w.CustomerTypeId == fenTypeId).ToList();
                // Records are gathered first and inserted together after the loop, so a row that
                // throws while being built stops the whole import before anything is inserted.
                var cus = new List<CUS_Customer>();
                foreach (var item in inputChannelCustomerModels)
                {
                    // Validation has already confirmed a role with this BuName exists, so
                    // FirstOrDefault finds one here and its BuName is used for the lookups below.
                    var BUName = sysRolelist.FirstOrDefault(s => s.BuName == item.BUName).BuName;
                    // Resolves the sales representative with the same division and UserID match
                    // that validation required, so a person is found for each row.
                    var personId = allOtherPersons.Where(w => w.BuId == BUName && w.UserId == item.salesUserId)
                        .Select(s => s.Id).FirstOrDefault();
                    // The division's role Id is stored as BusinessDivision on the new customer.
                    var buId = sysRolelist.Where(w => w.BuName == BUName).Select(s => s.Id).FirstOrDefault();
                    // Resolves company nature to its id; a blank nature matches nothing and leaves
                    // 0.
                    var pId = allList.Where(w => w.ParentId == idParentNature && w.Name == item.companyNature).Select(s => s.Id).FirstOrDefault();
                    // Coordinates come from Distance.GetLongLatByAddress only when an address is
                    // given; otherwise loactionInfo stays null and both coordinates are saved as
                    // empty strings.
                    var loactionInfo = string.IsNullOrWhiteSpace(item.address) ? null : Distance.GetLongLatByAddress(item.address);
                    // Same lookup as typeIds above, so every imported customer gets the 渠道
                    // customer type.
                    var typeId = allList.Where(w => w.Describe == "客户类型" && w.Name == "渠道").Select(s => s.Id).FirstOrDefault();
                    // The superior code is matched only among 分销/直供 customers; with no match,
                    // SAPCode is empty, OpenAccountData null and Distributor 0.
                    var distributorCust = custT.Where(w => w.CusCode == item.distributor).FirstOrDefault();
                    // The group is chosen by division: AUTO uses the AUTO group, CWA the CWA
                    // group, and any other division, including HT and PPE, the shared HT/PPE
                    // group; an unmatched or blank value gives 0, saved as "0".
                    var dealerTypeId = allList.Where(s => s.ParentId == (BUName == "AUTO" ? idParentAUTO : BUName == "CWA" ? idParentCWA : idParentHTPPE) && s.Name == item.dealerType).Select(s => s.Id).FirstOrDefault();
                    // Level group follows the same pattern: AUTO and HT use their own groups and
                    // every other division the PPE/CWA group, with 0 when no child matches.
                    var levelId = allList.Where(s => s.ParentId == (BUName == "AUTO" ? idParentLevelAUTO : BUName == "HT" ? idParentLevelHT : idParentLevelPPECWA) && s.Name == item.level).Select(s => s.Id).FirstOrDefault();
                    // The HT business type group is used for every row, so rows of other divisions
                    // get an id only if their text happens to match an HT entry, and 0 otherwise.
                    var businessTypeId = allList.Where(s => s.ParentId == idParentTypeHT && s.Name == item.businessType).Select(s => s.Id).FirstOrDefault();

                    // Competing goods are stored as a comma-separated list of ids; for example
                    // "A，B" with ids 12 and 15 becomes "12,15", and it stays empty when no brand
                    // name matches.
                    var cpHT_PPE = "";
                    if (!string.IsNullOrWhiteSpace(item.cP_Channel))
                    {
                        var channels = item.cP_Channel.Replace(",", "，").Split('，');
                        var idsCP = new List<decimal>();
                        foreach (var Channel in channels)
                        {
                            var channelId = allCompetingGoods.Where(w => w.BrandName == Channel).Select(s => s.Id).FirstOrDefault();
                            // Only found ids are kept, since FirstOrDefault gives 0 for a name
                            // with no match.
                            if (channelId > 0)
                            {
                                idsCP.Add(channelId);
                            }

                        }
                        if (idsCP.Count() > 0)
                        {
                            // Joined with ASCII commas regardless of which comma the cell used.
                            cpHT_PPE = string.Join<decimal>(",", idsCP);
                        }
                    }

                    // Customer ability is converted for every division here, while validation
                    // checked it only for AUTO rows.
                    var cpAu = "";
                    if (!string.IsNullOrWhiteSpace(item.custPower))
                    {

                        var custPowers = item.custPower.Replace(",", "，").Split('，');
                        var idsCU = new List<decimal>();
                        foreach (var custPower in custPowers)
                        {
                            // The ability id is matched by Name across all BA_SysEnType entries,
                            // without the parent filter used in validation, so the first entry
                            // with that name anywhere supplies the id.
                            var custTypeId = allList.Where(w => w.Name == custPower).Select(s => s.Id).FirstOrDefault();
                            if (custTypeId > 0)
                            {
                                idsCU.Add(custTypeId);
                            }

                        }
                        if (idsCU.Count() > 0)
                        {
                            // Stored as comma-separated ids in the same form as the competing
                            // goods.
                            cpAu = string.Join<decimal>(",", idsCU);
                        }


                    }

                    // Province and city ids are the first area entries with a matching name, 0
                    // when blank or unmatched.
                    var provinceId = zArea.Where(s => s.Name == item.province)
                        .Select(s => s.Id).FirstOrDefault();
                    var cityId = zArea.Where(s => s.Name == item.city).Select(s => s.Id)
                        .FirstOrDefault();
                    // Blank or unmatched funnel states and visit stages are saved as 0 through the
                    // null-conditional fallback.
                    var visitStageId = visitStage.Where(w => w.Name == item.funnelState).FirstOrDefault()?.Id ?? 0;
                    var visitStageId2 = visitStage.Where(w => w.Name == item.visitStage).FirstOrDefault()?.Id ?? 0;
                    // Area group chosen by division: HT, PPE, AE and Cleco have their own groups
                    // and every other division falls through to the Weller group; no match gives
                    // 0.
                    var areaId = allList.Where(s => s.ParentId == (BUName == "HT" ? idParentAreaHT : BUName == "PPE" ? idParentAreaPPE : BUName == "AE" ? idParentAreaAE : BUName == "Cleco" ? idParentAreaC : idParentAreaW) && s.Name == item.area)
                        .Select(s => s.Id).FirstOrDefault();


                    // New customers are created with Ps false, Status true and ApprovalStatus 1,
                    // and the numeric texts, already checked by TryParse, are converted here with
                    // blanks saved as 0 and a blank signing date as null.
                    cus.Add(new CUS_Customer
                    {
                        IdCreater = idPerson,
                        Creater = loginUserName,
                        CreateTime = DateTime.Now,
                        Ps = false,
                        CusCode = item.custCode,
                        SalesRepresentativer = personId,
                        BusinessDivision = buId,
                        AreaId = areaId,
                        CompanyName = item.companyName,
                        Province = provinceId,
                        City = cityId,
                        Address = item.address,
                        Longtiude = loactionInfo?.longitude ?? "",
                        Latitude = loactionInfo?.latitude ?? "",
                        Tel = item.companyPhone,
                        PostCode = item.zipCode,
                        Nature = pId,
                        CustomerTypeId = typeId,
                        SAPCode = distributorCust?.SAPCode ?? "",
                        OpenAccountData = distributorCust?.OpenAccountData ?? null,
                        Distributor = distributorCust?.Id ?? 0,
                        RegisteredCapital = string.IsNullOrWhiteSpace(item.fundAmount) ? 0 : Convert.ToDecimal(item.fundAmount),
                        DistributorType = dealerTypeId.ToString(),
                        LegalPerson = item.legalPerson,
                        BusinessOwner = item.businessLeader,
                        CompetingGoods = cpHT_PPE,
                        PriceDiscount = string.IsNullOrWhiteSpace(item.priceDiscount) ? 0 : Convert.ToDecimal(item.priceDiscount),
                        FirstPurchaseAmount = string.IsNullOrWhiteSpace(item.purchaseAmount) ? 0 : Convert.ToDecimal(item.purchaseAmount),
                        EndYearPurchaseAmount = string.IsNullOrWhiteSpace(item.mixPurchaseAmount) ? 0 : Convert.ToDecimal(item.mixPurchaseAmount),
                        SigningDate = !string.IsNullOrWhiteSpace(item.signContractTime) ? Convert.ToDateTime(item.signContractTime) : (DateTime?)null,
                        CustomerAbility = cpAu,
                        Level = levelId.ToString(),
                        BusinessType = businessTypeId.ToString(),
                        BusinessMemo = item.businessDescribe,
                        CustomerType = item.custType == "新" ? true : false,
                        Status = true,
                        FunnelStatus = visitStageId,
                        visitStage = visitStageId2,
                        ApprovalStatus = 1,
                        MicrofilmId = item.MicrofilmId
                    });
                }

                // All records go in one batch insert; ExecuteCommand's result is treated as the
                // affected row count, and anything above zero is reported as success.
                var insertCount = AllCore.sqlContext.Insertable(cus).ExecuteCommand();
                // A positive count is taken as success, without comparing it to the number of rows
                // imported.
                if (insertCount > 0)
                {
                    // The success result carries only a message, not the inserted records or their
                    // ids.
                    resData = ResultData.Success("导入成功！");
                    return resData;

                }
                else
                {
                    // A zero count is reported as a failed import with a general message.
                    resData = ResultData.Fail("导入失败！");
                    return resData;

                }

                #endregion 数据处理和保存

            }
            catch (Exception ex)
            {
                // The full exception text goes to the log with an import error label, while the
                // caller only receives the exception message.
                LogHelper.WriteLog(ex.ToString(), "导入渠道客户档案 报错");
                // The failure result carries the exception message, and the method then falls
                // through to the final return.
                resData = ResultData.Fail(ex.Message);
            }
            // Reached only after the catch block, since every path inside the try returns
            // directly.
            return resData;
        }

    }
}
