using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace IntelligentPlanning.Utility
{
    public static class HttpHelper
    {
        // 登录后设置：每个请求带上 BetsTokenKey: BetsTokenValue
        public static string BetsTokenKey;
        public static string BetsTokenValue;
        public static string BetsToken;

        /// <summary>
        /// 发送请求，响应内容写入 pText（4xx/5xx 也写入），返回状态码；完全无响应时抛出异常
        /// </summary>
        public static HttpStatusCode GetResponse1(ref string pText, string pUrl, string pMethod, string pData, string pReferer, int pTimeout = 10000, string pEncoding = "UTF-8", bool pAutoRedirect = true, string pContentType = "", bool pKeepAlive = false, CookieContainer pCookie = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(pUrl);
            request.Method = pMethod;
            request.Timeout = pTimeout;
            request.ReadWriteTimeout = pTimeout;
            request.AllowAutoRedirect = pAutoRedirect;
            request.KeepAlive = pKeepAlive;
            request.CookieContainer = pCookie;
            if (!string.IsNullOrEmpty(pReferer)) request.Referer = pReferer;
            if (!string.IsNullOrEmpty(BetsTokenKey) && !string.IsNullOrEmpty(BetsTokenValue)) request.Headers[BetsTokenKey] = BetsTokenValue;
            if (pMethod != "GET")
            {
                request.ContentType = pContentType == "" ? "application/json" : pContentType;
                var body = Encoding.UTF8.GetBytes(pData ?? "");
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(pEncoding)))
            {
                pText = reader.ReadToEnd();
                return response.StatusCode;
            }
        }

        /// <summary>
        /// 同 GetResponse1，但超过 pDeadlineMs 即放弃并返回 RequestTimeout，不重试
        /// </summary>
        public static HttpStatusCode GetResponse1WithDeadline(ref string pText, string pUrl, string pMethod, string pData, string pReferer, int pTimeout, int pDeadlineMs, bool pAutoRedirect)
        {
            var task = Task.Run(() =>
            {
                var text = "";
                var code = GetResponse1(ref text, pUrl, pMethod, pData, pReferer, pTimeout, "UTF-8", pAutoRedirect);
                return Tuple.Create(code, text);
            });
            try
            {
                if (!task.Wait(pDeadlineMs)) return HttpStatusCode.RequestTimeout;
            }
            catch (AggregateException ex)
            {
                throw ex.InnerException;
            }
            pText = task.Result.Item2;
            return task.Result.Item1;
        }
    }
}
