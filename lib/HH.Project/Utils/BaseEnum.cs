namespace HH.Project.Utils
{
    /// <summary>
    /// 基础枚举
    /// </summary>
    public class BaseEnum
    {
        /// <summary>
        /// 地区级别(BA_SysArea.AreaLevel)
        /// </summary>
        public enum Area_AreaLevel
        {
            /// <summary>
            /// 省
            /// </summary>
            PROVINCE = 1
        }
    }
}
