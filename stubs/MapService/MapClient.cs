// Stand-in for the map geocoding server (see README "Stand-ins"): the client sends nothing anywhere; it answers a geocoding request in the server's form and logs it.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MapService
{
    /// <summary>
    /// HTTP GET to the geocoding server: url?address=...&amp;key=... → JSON
    /// {"status":"1","info":"OK","count":"1","geocodes":[{"formatted_address":...,"location":"lng,lat"}]}
    /// </summary>
    public class MapClient
    {
        private static readonly object locker = new object();

        public string Get(string url)
        {
            var query = new Uri(url).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split('=', 2)).ToDictionary(s => Uri.UnescapeDataString(s[0]), s => s.Length > 1 ? Uri.UnescapeDataString(s[1].Replace('+', ' ')) : "");
            query.TryGetValue("address", out string address);
            query.TryGetValue("key", out string key);
            string answer;
            // Any non-empty key is accepted here, while a real geocoding service rejects a key it
            // does not recognise.
            if (string.IsNullOrEmpty(key))
                answer = Answer("0", "INVALID_USER_KEY", null);
            else if (string.IsNullOrWhiteSpace(address))
                answer = Answer("0", "INVALID_PARAMS", null);
            else
            {
                //同一地址得到同一坐标：由地址文字的MD5取经度73~135、纬度18~53
                byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(address));
                double lng = 73 + BitConverter.ToUInt32(hash, 0) / (double)uint.MaxValue * 62;
                double lat = 18 + BitConverter.ToUInt32(hash, 4) / (double)uint.MaxValue * 35;
                answer = Answer("1", "OK", new { formatted_address = address, location = $"{lng:F6},{lat:F6}" });
            }
            string folder = AppDomain.CurrentDomain.BaseDirectory + "Log/MapService/";
            lock (locker)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(folder + DateTime.Now.ToString("yyyy-MM-dd") + ".log", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} GET {url} response={answer}{Environment.NewLine}");
            }
            return answer;
        }

        private static string Answer(string status, string info, object geocode) =>
            JsonSerializer.Serialize(new { status, info, count = geocode == null ? "0" : "1", geocodes = geocode == null ? new object[0] : new[] { geocode } },
                new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }
}
