/*
 * Uniform response envelope: Success wraps a payload with success=true and a fixed message; Fail
 * carries only a message.
 */
namespace Ralrolix.AppBase.Dtos.ResDtos
{
    /// <summary>
    /// 接口统一返回结果
    /// </summary>
    public class ResultData
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public object data { get; set; }

        public static ResultData Success(object data)
        {
            return new ResultData { success = true, msg = "成功", data = data };
        }

        public static ResultData Fail(string msg)
        {
            // data is left null on failure.
            return new ResultData { success = false, msg = msg };
        }
    }
}
