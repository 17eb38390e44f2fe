/*
 * Turns an address into longitude and latitude strings. It calls a geocoding service through
 * MapClient, using the URL and key from AllCore, and reads the first match from the JSON answer. A
 * status other than "1" or an empty geocodes list gives null.
 */
using System;
using HH.Dingtalk.Core;
using MapService;
using Newtonsoft.Json.Linq;

namespace HH.Project.Utils
{
    /// <summary>
    /// 地图：地址转经纬度
    /// </summary>
    public static class Distance
    {
        /// <summary>
        /// 经纬度
        /// </summary>
        public class GetLongLatByAddressDataModel
        {
            /// <summary>
            /// 经度
            /// </summary>
            public string longitude { get; set; }
            /// <summary>
            /// 纬度
            /// </summary>
            public string latitude { get; set; }
        }

        /// <summary>
        /// 地理编码：根据地址获取经纬度，失败时为null
        /// </summary>
        /// <param name="address">地址</param>
        public static GetLongLatByAddressDataModel GetLongLatByAddress(string address)
        {
            // Both values are escaped so spaces, & or = in them cannot split the query, and a null
            // address or key is sent as an empty value.
            string url = $"{AllCore.GeocodeUrl}?address={Uri.EscapeDataString(address ?? "")}&key={Uri.EscapeDataString(AllCore.GeocodeKey ?? "")}";
            JObject result = JObject.Parse(new MapClient().Get(url));
            if ((string)result["status"] != "1" || ((JArray)result["geocodes"]).Count == 0)
                return null;
            // The location reads "lng,lat", so "116.48,39.99" gives longitude "116.48" and
            // latitude "39.99".
            string[] location = ((string)result["geocodes"][0]["location"]).Split(',');
            return new GetLongLatByAddressDataModel { longitude = location[0], latitude = location[1] };
        }
    }
}
