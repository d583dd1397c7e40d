/*
 * Looks up the public IP address that remote sites see, fetching pages through the proxy passed to
 * the constructor. GetMyIp asks the first page and turns to the second only when the first gives
 * an empty result. Each method downloads HTML with WebCrawler.TryDownload, takes the first regex
 * match made of digits and dots, and returns "" when the download is empty or nothing matches.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

namespace FentaZa.Common
{
    public class IPHelper
    {
        IWebProxy _proxy;
        WebCrawler _crawler = new WebCrawler();

        public IPHelper(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        public String GetMyIp()
        {
            var ip = GetMyIPFromTaobao();
            if (string.IsNullOrEmpty(ip))
            {
                ip = GetMyIpFromIPDOTCN();
            }
            return ip;
        }

        public String GetMyIPFromTaobao()
        {
            var myip = "";
            var html = _crawler.TryDownload("http://s.taobao.com/search?q=%D0%C2%BF%EE&commend=all", Encoding.GetEncoding("gbk"), _proxy);
            if (!String.IsNullOrEmpty(html))
            {
                var pattern = @"ip=([0-9\.]+)&";
                var m = Regex.Match(html, pattern, RegexOptions.IgnoreCase);
                if (m.Success)
                    myip = m.Groups[1].Value;
            }
            return myip;
        }

        public String GetMyIpFromIPDOTCN()
        {
            var myip = "";
            var html = _crawler.TryDownload("http://www.ip.cn", Encoding.UTF8, _proxy);
            if (!String.IsNullOrEmpty(html))
            {
                var pattern = "当前\\s*?IP[：:]\\s*?<code>\\s*?([0-9\\.]+)\\s*?</code>";
                var m = Regex.Match(html, pattern, RegexOptions.IgnoreCase);
                if (m.Success)
                    myip = m.Groups[1].Value;
            }
            return myip;
        }
    }
}
