/*
 * SqlSugar entity that carries three class-level strings plus code, name, memo and a State flag.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos.世达
{
    /// <summary>行业</summary>
    public class SFA_Industry
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string BUName { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// FirstClass, SecondClass and ThirdClass are independent string columns; nothing here
        /// requires one to be set before the next.
        /// </summary>
        public string FirstClass { get; set; }
        public decimal IdCreater { get; set; }
        public string IndustryCode { get; set; }
        public string IndustryName { get; set; }
        public string Memo { get; set; }
        public string Name { get; set; }
        public string SecondClass { get; set; }
        public bool State { get; set; }
        public string ThirdClass { get; set; }
        public decimal TypeId { get; set; }
    }
}
