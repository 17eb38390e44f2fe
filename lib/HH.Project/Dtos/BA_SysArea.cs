/*
 * SqlSugar entity whose properties, including the lower-case cityName, idSysArea and provName, map
 * to columns of exactly that spelling.
 */
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>行政区域</summary>
    public class BA_SysArea
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public int AreaLevel { get; set; }
        public string cityName { get; set; }
        public string Code { get; set; }
        public decimal idSysArea { get; set; }
        /// <summary>
        /// An int rather than a bool, so any integer can be stored here.
        /// </summary>
        public int IsProvInCity { get; set; }
        public int LevelType { get; set; }
        public string Name { get; set; }
        public string provName { get; set; }
    }
}
