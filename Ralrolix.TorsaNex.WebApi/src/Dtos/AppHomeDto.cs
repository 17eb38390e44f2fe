/*
 * Request and response shapes for the app home page. They cover one person's visits for the day,
 * and a visit overview with month, year and day switches, counts and amounts. A channel-only
 * overview returns separate name and value lists. A visit summary export request filters by role
 * ids, a yyyy-MM range, sales ids and visit type. Helper rows hold a year-month pair and per-visit
 * statistics.
 */
using System.Collections.Generic;

namespace Ralrolix.TorsaNex.Dtos
{
    /// <summary>
    /// 我的今日 请求参数
    /// </summary>
    public class AppSelect
    {
        /// <summary>
        /// 工号，为空时取当前登录人
        /// </summary>
        public string code { get; set; }
    }

    /// <summary>
    /// 我的今日 返回数据
    /// </summary>
    public class GetCurrentVisitRes
    {
        public string Customer { get; set; }
        public string customerlevel { get; set; }
        public string status { get; set; }
        /// <summary>
        /// TargetMoney and Time are strings, so the client receives them as text rather than as
        /// numbers or dates.
        /// </summary>
        public string TargetMoney { get; set; }
        public string Time { get; set; }
        public string visitstate { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// 导出拜访信息汇总 请求参数
    /// </summary>
    public class GetVisitInfolistReq
    {
        /// <summary>
        /// 类型角色Id
        /// </summary>
        public decimal? TypeId { get; set; }
        /// <summary>
        /// 事业部角色Id
        /// </summary>
        public decimal? BuId { get; set; }
        /// <summary>
        /// 开始年月 yyyy-MM
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 结束年月 yyyy-MM
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// Sales person ids to filter by; the list is null when omitted.
        /// </summary>
        public List<decimal> SaleIdList { get; set; }
        /// <summary>
        /// 终端/渠道
        /// </summary>
        public string visittype { get; set; }
    }

    /// <summary>
    /// 年月
    /// </summary>
    public class YearMouth
    {
        public int year { get; set; }
        public int mouth { get; set; }
    }

    /// <summary>
    /// 拜访记录统计行
    /// </summary>
    public class dataresult
    {
        public decimal Id { get; set; }
        public int IdVisitType { get; set; }
        /// <summary>
        /// IdCreater and OrderAmount are nullable, so a row without a creator or amount keeps null
        /// instead of 0.
        /// </summary>
        public decimal? IdCreater { get; set; }
        public decimal? OrderAmount { get; set; }
        public string VisitResult { get; set; }
        public decimal customer { get; set; }
    }

    /// <summary>
    /// 拜访信息总览 请求参数
    /// </summary>
    public class GetCurrentVisitPlanReq
    {
        /// <summary>
        /// These are three independent flags, and nothing here stops several from being true or all
        /// from being false.
        /// </summary>
        public bool Mouth { get; set; }
        public bool Year { get; set; }
        public bool Day { get; set; }
        /// <summary>
        /// 工号，为空时取当前登录人
        /// </summary>
        public string code { get; set; }
    }

    /// <summary>
    /// 拜访信息总览 返回数据
    /// </summary>
    public class GetCurrentVisitPlanRes
    {
        public bool isTeam { get; set; }
        public int Plan { get; set; }
        public int terminalplan { get; set; }
        public int channelplan { get; set; }
        public int VisitZD { get; set; }
        public int VisitQD { get; set; }
        /// <summary>
        /// Counts are ints and amounts are decimals, and each defaults to 0 when not set.
        /// </summary>
        public int VisitUnapproved { get; set; }
        public int VisitReviewed { get; set; }
        public decimal Money { get; set; }
        public decimal ApprovalMoney { get; set; }
    }

    /// <summary>
    /// 渠道拜访信息总览 返回数据
    /// </summary>
    public class GetCurrentQuDaoVisitPlanRes
    {
        public bool isTeam { get; set; }
        public int Plan { get; set; }
        public int VisitQD { get; set; }
        /// <summary>
        /// ColValue and ColName are two separate lists with no link in this type, so a consumer
        /// that pairs them by index relies on both having the same length.
        /// </summary>
        public List<string> ColValue { get; set; }
        public List<string> ColName { get; set; }
    }
}
