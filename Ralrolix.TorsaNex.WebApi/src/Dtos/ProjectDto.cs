/*
 * Defines the request and response shapes for the project endpoints. These cover dropdown searches
 * for terminal customers, industries, products, people and contacts, and project add, details and
 * edit. They also cover stage display and advance, history details, an operate-permission flag,
 * and cover attachment upload and delete. The types only hold data, and several are reused across
 * payloads: ContactsModel and ProgressChartModel appear in the add, edit and details models, and
 * ProjectTaskModel in edit and details. Id lists change type between those payloads, so code that
 * copies one model into another must convert them.
 */
using System;
using System.Collections.Generic;

namespace Ralrolix.TorsaNex.Dtos.ProjectDto
{
    /// <summary>
    /// 项目下拉
    /// </summary>
    public static class ProjectDto
    {
        /// <summary>
        /// 下拉列表
        /// </summary>
        public class GetDropDownListDataModel
        {
            /// <summary>
            /// This nested class has the same name and fields as the top-level
            /// GetDropDownListDataModel below. Code outside ProjectDto reaches it only as
            /// ProjectDto.GetDropDownListDataModel, and an unqualified name in this namespace
            /// resolves to the top-level class.
            /// </summary>
            public decimal id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// 终端等级与销售
        /// </summary>
        public class GetTerminalLevelAndSalesDataModel
        {
            public string levelStr { get; set; }
            public string salesName { get; set; }
        }
    }

    /// <summary>
    /// 终端客户下拉 请求参数
    /// </summary>
    public class TerminalCustomerListParamModel
    {
        public decimal buid { get; set; }
        public string searchValue { get; set; }
        public int pageIndex { get; set; }
        /// <summary>
        /// If a request leaves these out, buid and the paging values stay 0 and searchValue stays
        /// null. Nothing here bounds the page size.
        /// </summary>
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 终端等级与销售 请求参数
    /// </summary>
    public class GetTerminalLevelAndSalesParamModel
    {
        public decimal idTerminal { get; set; }
    }

    /// <summary>
    /// 人员下拉 请求参数
    /// </summary>
    public class GetPersonListParamModel
    {
        public string searchValue { get; set; }
    }

    /// <summary>
    /// 行业下拉 请求参数
    /// </summary>
    public class GetIndustryListSearchParamModel
    {
        /// <summary>
        /// ProductListSearchParamModel inherits these four fields without adding any, so a change
        /// here alters both the industry and the product search requests.
        /// </summary>
        public decimal buid { get; set; }
        public string searchValue { get; set; }
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    /// <summary>
    /// 产品下拉 请求参数
    /// </summary>
    public class ProductListSearchParamModel : GetIndustryListSearchParamModel
    {
    }

    /// <summary>
    /// 下拉列表
    /// </summary>
    public class GetDropDownListDataModel
    {
        public decimal id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// 客户联系人 请求参数
    /// </summary>
    public class ContactsListParamModel
    {
        public decimal idTerminalCustomer { get; set; }
    }

    /// <summary>
    /// 新增项目 请求参数
    /// </summary>
    public class AddProjectParamModel
    {
        public string projectName { get; set; }
        public decimal idTerminalCustomer { get; set; }
        public decimal buId { get; set; }
        /// <summary>
        /// A list of decimal person ids, despite the Str suffix on the name.
        /// </summary>
        public List<decimal> idProjectPersonStr { get; set; }
        public decimal? targetAmount { get; set; }
        /// <summary>
        /// Amount and possibility are nullable, so a project can be created without them, and
        /// nothing here limits possibility to a range.
        /// </summary>
        public decimal? possibility { get; set; }
        public decimal idStage { get; set; }
        public decimal idProjectType { get; set; }
        public decimal idCooperateType { get; set; }
        /// <summary>
        /// 经销商Id，逗号分隔
        /// </summary>
        public string idDealerStr { get; set; }
        public string keyDemand { get; set; }
        public string keyFactor { get; set; }
        public string successCause { get; set; }
        public string pauseCause { get; set; }
        public string failCause { get; set; }
        /// <summary>
        /// These child lists stay null rather than empty when the request omits them, because
        /// nothing here initialises them.
        /// </summary>
        public List<ProgressChartModel> progressChartList { get; set; }
        public List<ContactsModel> contactsList { get; set; }
        /// <summary>
        /// 封面附件Id
        /// </summary>
        public decimal idAtta { get; set; }
    }

    /// <summary>
    /// 当前人员
    /// </summary>
    public class GetStatModel
    {
        public decimal idPerson { get; set; }
    }

    /// <summary>
    /// 项目详情 请求参数
    /// </summary>
    public class ProjectDetailsParamModel
    {
        public decimal id { get; set; }
    }

    /// <summary>
    /// 项目详情 返回数据
    /// </summary>
    public class ProjectDetailsDataModel
    {
        public string projectName { get; set; }
        public decimal idTerminalCustomer { get; set; }
        public string terminalCustomerName { get; set; }
        public string customerCity { get; set; }
        public string levelStr { get; set; }
        public string salesName { get; set; }
        public decimal buId { get; set; }
        public string buname { get; set; }
        public decimal idProjectLeader { get; set; }
        /// <summary>
        /// Person and dealer ids come back as int[] here, while the add and edit requests take
        /// decimal ids, so converting between them narrows each value to int.
        /// </summary>
        public int[] idProjectPersonStr { get; set; }
        public decimal? targetAmount { get; set; }
        public decimal? possibility { get; set; }
        public decimal idStage { get; set; }
        public string Stagename { get; set; }
        public decimal idProjectType { get; set; }
        public string projectTypeName { get; set; }
        public decimal idCooperateType { get; set; }
        public string cooperateTypename { get; set; }
        public int[] idDealerStr { get; set; }
        public string channelSales { get; set; }
        public string keyDemand { get; set; }
        public string keyFactor { get; set; }
        public string successCause { get; set; }
        public string pauseCause { get; set; }
        public string failCause { get; set; }
        public List<ContactsModel> contactsList { get; set; }
        public List<ProgressChartModel> progressChartList { get; set; }
        /// <summary>
        /// visitList is returned only here, and projectTaskList appears in this response and the
        /// edit request but not in the add request.
        /// </summary>
        public List<visitListModel> visitList { get; set; }
        public List<ProjectTaskModel> projectTaskList { get; set; }
        /// <summary>
        /// A single attachment object rather than a list, matching the one cover idAtta that the
        /// add request takes.
        /// </summary>
        public attaDataModel attaData { get; set; }
    }

    /// <summary>
    /// 项目联系人
    /// </summary>
    public class ContactsModel
    {
        /// <summary>
        /// id and idContacts are separate keys, and the model carries both the ids and the display
        /// names, so one type serves the requests and the details response.
        /// </summary>
        public decimal id { get; set; }
        public decimal idContacts { get; set; }
        public string contactsname { get; set; }
        public string contactphone { get; set; }
        public decimal idContactsFunction { get; set; }
        public string contactsFunctionname { get; set; }
    }

    /// <summary>
    /// 项目进度表
    /// </summary>
    public class ProgressChartModel
    {
        /// <summary>
        /// 为0时新增
        /// </summary>
        public decimal id { get; set; }
        /// <summary>
        /// The nullable date and finishNumber let a row be sent without them, while idPerson is
        /// non-nullable and becomes 0 when omitted.
        /// </summary>
        public DateTime? date { get; set; }
        public decimal idPerson { get; set; }
        public string task { get; set; }
        public decimal? finishNumber { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 拜访记录
    /// </summary>
    public class visitListModel
    {
        public decimal id { get; set; }
        public DateTime? date { get; set; }
        public string personName { get; set; }
        public string customerName { get; set; }
        public string visitSummary { get; set; }
    }

    /// <summary>
    /// 阶段任务
    /// </summary>
    public class ProjectTaskModel
    {
        public decimal idTask { get; set; }
        public string taskName { get; set; }
        /// <summary>
        /// Completion travels as a bool, both in the details response and back in the edit request.
        /// </summary>
        public bool isFinish { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 附件
    /// </summary>
    public class attaDataModel
    {
        public decimal idAtta { get; set; }
        public string name { get; set; }
        public string attaAddress { get; set; }
    }

    /// <summary>
    /// 编辑项目 请求参数
    /// </summary>
    public class UpdateProjectParamModel
    {
        /// <summary>
        /// The key is an int here, while ProjectDetailsParamModel and the other project request
        /// models use decimal ids.
        /// </summary>
        public int id { get; set; }
        public string projectName { get; set; }
        public decimal idTerminalCustomer { get; set; }
        /// <summary>
        /// Unlike the add request, edit carries idProjectLeader and has no idStage or idAtta, so
        /// stage and cover cannot be set through this model.
        /// </summary>
        public decimal idProjectLeader { get; set; }
        public List<decimal> idProjectPersonStr { get; set; }
        public decimal buId { get; set; }
        public decimal? targetAmount { get; set; }
        public decimal? possibility { get; set; }
        public decimal idProjectType { get; set; }
        public decimal idCooperateType { get; set; }
        /// <summary>
        /// Dealers arrive here as a list, while the add request sends them as one comma-separated
        /// string and the details response returns int[].
        /// </summary>
        public List<decimal> idDealerStr { get; set; }
        public string keyDemand { get; set; }
        public string keyFactor { get; set; }
        public string successCause { get; set; }
        public string pauseCause { get; set; }
        public string failCause { get; set; }
        public List<ContactsModel> contactsList { get; set; }
        /// <summary>
        /// This property is named ProgressChartList with a capital P, unlike progressChartList on
        /// the add and details models.
        /// </summary>
        public List<ProgressChartModel> ProgressChartList { get; set; }
        public List<ProjectTaskModel> projectTaskList { get; set; }
    }

    /// <summary>
    /// 阶段展示 请求参数
    /// </summary>
    public class VisitStageShowParamModel
    {
        public decimal idProject { get; set; }
    }

    /// <summary>
    /// 阶段
    /// </summary>
    public class VisitStageModel
    {
        public decimal idStage { get; set; }
        /// <summary>
        /// sn is a decimal here and also in VisitStageShowDataModel and EnterNextStageParamModel,
        /// so values carry between these models without conversion.
        /// </summary>
        public decimal sn { get; set; }
        public string stageName { get; set; }
        public string stageDescribe { get; set; }
        /// <summary>
        /// 是否已到达
        /// </summary>
        public bool isNowStage { get; set; }
    }

    /// <summary>
    /// 阶段展示 返回数据
    /// </summary>
    public class VisitStageShowDataModel
    {
        public decimal sn { get; set; }
        public List<VisitStageModel> visitStageList { get; set; }
    }

    /// <summary>
    /// 项目历史详情 请求参数
    /// </summary>
    public class ProjectHistoryDetailsParamModel
    {
        public decimal id { get; set; }
        /// <summary>
        /// Takes two decimal keys, the project id and a stage id, and each is 0 if the request
        /// omits it.
        /// </summary>
        public decimal idStage { get; set; }
    }

    /// <summary>
    /// 进入下一阶段 请求参数
    /// </summary>
    public class EnterNextStageParamModel
    {
        public decimal id { get; set; }
        /// <summary>
        /// Sends sn alongside the project id, using the same decimal type as the sn values in the
        /// stage list.
        /// </summary>
        public decimal sn { get; set; }
    }

    /// <summary>
    /// 是否可操作项目
    /// </summary>
    public class IsCanOperateProjectDataModel
    {
        public bool isCan { get; set; }
    }

    /// <summary>
    /// 上传项目封面 请求参数
    /// </summary>
    public class ProjectUploadAttaParamModel
    {
        public decimal idProject { get; set; }
    }

    /// <summary>
    /// 上传项目封面 返回数据
    /// </summary>
    public class ProjectUploadAttaDataModel
    {
        /// <summary>
        /// The idAtta returned here has the same decimal type as the idAtta taken by
        /// AddProjectParamModel and DeleteProjectAttaParamModel.
        /// </summary>
        public decimal idAtta { get; set; }
    }

    /// <summary>
    /// 删除项目封面 请求参数
    /// </summary>
    public class DeleteProjectAttaParamModel
    {
        public decimal idAtta { get; set; }
    }
}
