using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace taldevo
{
    /// <summary>
    /// 旧版翻译/标点接口的请求签名
    /// </summary>
    public static class SignUtil
    {
        /// <summary>
        /// 应用密钥(占位)；请求头 md5 传的是它的摘要
        /// </summary>
        private const string APP_KEY = "YOUR_APP_KEY";

        /// <summary>
        /// Authorization = appId + ":" + Base64(HMAC-SHA256(应用密钥, date + "\n" + 按名排序的参数))，
        /// date 须与请求头 Bratelix-Date 相同
        /// </summary>
        public static string GetAuth(string appId, string param, string date)
        {
            string sorted = string.Join("&", param.Split('&').OrderBy(p => p, StringComparer.Ordinal));
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(APP_KEY)))
            {
                return appId + ":" + Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(date + "\n" + sorted)));
            }
        }

        /// <summary>
        /// 请求编号：32 位十六进制
        /// </summary>
        public static string GetUUID()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
