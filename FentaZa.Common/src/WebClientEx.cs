/*
 * Extends WebClient so every request it creates gets a timeout in milliseconds, read from TimeOut
 * when the request is made. The timeout is 30 seconds unless another value is given.
 */
using System;
using System.Net;

namespace FentaZa.Common
{
    /// <summary>
    /// WebClient超时请求处理
    /// </summary>
    public class WebClientEx : WebClient
    {
        public int TimeOut { get; set; }//时间：毫秒

        public WebClientEx(int timeOut = 30000)
        {
            this.TimeOut = timeOut;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)base.GetWebRequest(address);
            httpWebRequest.Timeout = TimeOut;
            return httpWebRequest;
        }
    }
}
