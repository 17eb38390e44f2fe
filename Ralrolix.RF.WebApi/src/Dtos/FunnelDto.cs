namespace Ralrolix.RF.Dtos.FunnelDto
{
    /// <summary>
    /// 渠道状态漏斗 查询条件
    /// </summary>
    public class FunnelStateParamModel
    {
        public decimal buId { get; set; }
    }

    /// <summary>
    /// 渠道状态漏斗
    /// </summary>
    public class FunnelStateDataModel
    {
        public decimal sn { get; set; }
        public string buName { get; set; }
        public string visitResult { get; set; }
        public int customerNum { get; set; }
        public string idCustomerList { get; set; }
    }

    /// <summary>
    /// 终端状态漏斗 查询条件
    /// </summary>
    public class TerminalStateParamModel : FunnelStateParamModel
    {
    }

    /// <summary>
    /// 终端状态漏斗
    /// </summary>
    public class TerminalStateDataModel : FunnelStateDataModel
    {
    }

    /// <summary>
    /// 渠道访问漏斗 查询条件
    /// </summary>
    public class FunnelVisitParamModel
    {
        public int pageSize { get; set; }
        public int pageIndex { get; set; }
    }

    /// <summary>
    /// 渠道访问漏斗
    /// </summary>
    public class FunnelVisitDataModel
    {
        public string department { get; set; }
        public string visitResult { get; set; }
        public int customerNum { get; set; }
    }

    /// <summary>
    /// 终端访问漏斗 查询条件
    /// </summary>
    public class TerminalVisitParamModel : FunnelVisitParamModel
    {
    }

    /// <summary>
    /// 终端访问漏斗
    /// </summary>
    public class TerminalVisitDataModel : FunnelVisitDataModel
    {
    }

    /// <summary>
    /// 项目阶段漏斗 查询条件
    /// </summary>
    public class ProjectVisitParamModel : FunnelStateParamModel
    {
    }

    /// <summary>
    /// 项目阶段漏斗
    /// </summary>
    public class ProjectVisitDataModel
    {
        public string buName { get; set; }
        public string visitResult { get; set; }
        public int customerNum { get; set; }
        public string idCustomerList { get; set; }
    }
}
