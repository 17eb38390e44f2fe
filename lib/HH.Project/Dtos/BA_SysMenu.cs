/*
 * SqlSugar entity keyed by the string Code.
 */
using System.Collections.Generic;
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>系统菜单</summary>
    public class BA_SysMenu
    {
        /// <summary>
        /// No IsIdentity, so callers supply Code themselves before insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string Code { get; set; }
        public string CodeParent { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// IsIgnore leaves Funcs out of SqlSugar reads and writes, so it stays null until code
        /// fills it.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public List<BA_FunctionAuth> Funcs { get; set; }
        public string Icon { get; set; }
        public byte? IconType { get; set; }
        public bool IsVisibled { get; set; }
        public int MenuType { get; set; }
        public string Name { get; set; }
        public short? Order { get; set; }
    }
}
