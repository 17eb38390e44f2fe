/*
 * Groups the competitor brand shapes as nested classes of a static holder, so each is named as
 * CompetingGoodsDto plus the class name. It holds a paged list query and row, and add and edit
 * requests that tie one brand name to several business unit ids. It also holds a detail query and
 * row, and a state toggle.
 */
using System.Collections.Generic;

namespace Ralrolix.TorsaNex.Dtos
{
    /// <summary>
    /// 竞品
    /// </summary>
    public static class CompetingGoodsDto
    {
        /// <summary>
        /// 竞品列表 请求参数
        /// </summary>
        public class GetCompetingGoodsListParamModel
        {
            public string brandName { get; set; }
            /// <summary>
            /// buId is a non-nullable decimal, so an omitted value binds as 0, and paging ints
            /// likewise bind as 0.
            /// </summary>
            public decimal buId { get; set; }
            public int pageIndex { get; set; }
            public int pageSize { get; set; }
        }

        /// <summary>
        /// 竞品列表 返回数据
        /// </summary>
        public class GetCompetingGoodsListDataModel
        {
            public decimal id { get; set; }
            public string brandName { get; set; }
            public string buName { get; set; }
            public string stateName { get; set; }
        }

        /// <summary>
        /// 添加竞品 请求参数
        /// </summary>
        public class AddCompetingGoodsParamModel
        {
            public string brandName { get; set; }
            /// <summary>
            /// One brand name can carry several business unit ids; the list is null if omitted and
            /// keeps any duplicates.
            /// </summary>
            public List<decimal> buId { get; set; }
        }

        /// <summary>
        /// 竞品详情 请求参数
        /// </summary>
        public class CompetingGoodsDetailsParamModel
        {
            public decimal id { get; set; }
        }

        /// <summary>
        /// 竞品详情 返回数据
        /// </summary>
        public class CompetingGoodsDetailsDataModel
        {
            public string brandName { get; set; }
            public List<decimal> buId { get; set; }
        }

        /// <summary>
        /// 编辑竞品 请求参数
        /// </summary>
        public class UpdateCompetingGoodsParamModel
        {
            public decimal id { get; set; }
            public string brandName { get; set; }
            public List<decimal> buId { get; set; }
        }

        /// <summary>
        /// 更改状态 请求参数
        /// </summary>
        public class UpdateGoodsStateParamModel
        {
            public decimal Id { get; set; }
            /// <summary>
            /// A missing state binds as false, so it cannot be told apart from an explicit false.
            /// </summary>
            public bool state { get; set; }
        }
    }
}
