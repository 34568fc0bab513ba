/*
 * Sends one GET request with a caller-set timeout, adding the user agent only when it is non-empty
 * and the cookies only when they are not null, then returns the server's response.
 */
using System.Net;

namespace ObteRix
{
    public static class HttpUtility
    {
        /// <summary>
        /// 创建GET方式的HTTP请求
        /// </summary>
        /// <param name="timeout">超时(毫秒)</param>
        /// <param name="userAgent">为null时不设置</param>
        /// <param name="cookies">为null时不设置</param>
        public static HttpWebResponse CreateGetHttpResponse(string url, int timeout, string userAgent, CookieCollection cookies)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = timeout;
            if (!string.IsNullOrEmpty(userAgent)) request.UserAgent = userAgent;
            if (cookies != null)
            {
                // A container is created only when cookies are passed, so a request without
                // cookies carries no cookie container.
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            // GetResponse blocks until the reply arrives and throws a WebException on a timeout or
            // an error status; the caller must dispose the returned response.
            return (HttpWebResponse)request.GetResponse();
        }
    }
}
