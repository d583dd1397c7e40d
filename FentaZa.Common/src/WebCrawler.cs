/*
 * Adds crawling entry points on top of Downloader. Every method forwards to a base download call,
 * so all request behaviour comes from Downloader.
 */
using System.Net;
using System.Text;

namespace FentaZa.Common
{
    /// <summary>
    /// 网页抓取器：即Downloader，加上抓取页面的调用形式
    /// </summary>
    public class WebCrawler : Downloader
    {
        /// <summary>
        /// 下载页面，失败时抛出异常
        /// </summary>
        public string CrawlUrl(string url, Encoding encoding, IWebProxy proxy)
        {
            return DownloadUrl(url, encoding, proxy);
        }

        /// <summary>
        /// 带cookie下载页面，失败时抛出异常
        /// </summary>
        public string CrawlUrl(string url, Encoding encoding, IWebProxy proxy, CookieContainer cookies)
        {
            // The base overload takes the cookies before the proxy, so the arguments are passed in
            // a different order here.
            return DownloadUrl(url, encoding, cookies, proxy);
        }

        /// <summary>
        /// 下载页面，失败时重试一次；两次都失败时返回空字符串
        /// </summary>
        public string TryDownload(string url, Encoding encoding, IWebProxy proxy)
        {
            string text;
            // A new empty CookieContainer is made for every call, so cookies set by the page are
            // not kept from one call to the next.
            TryDownload(url, encoding, new CookieContainer(), proxy, out text);
            return text;
        }
    }
}
