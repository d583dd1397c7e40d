/*
 * Builds Taobao search URLs from a keyword and scrapes the result page to count matches. Both
 * counting methods download through WebCrawler with the given proxy, retry once on failure and log
 * only the second failure. One then reads the total hit count from the page's embedded
 * g_page_config JSON, the other counts mall-icon markers in the list view. A failed download or
 * parse yields 0 rather than an exception.
 */
using System;
using System.Text.RegularExpressions;
using FentaZa.Common;
using System.Net;
using Newtonsoft.Json.Linq;

namespace FentaZa.Taobao.Common
{
    public class SearchHelper
    {
        public static int GetSearchResultCount(string keyword,IWebProxy proxy)
        {
            string url = GetSearchUrl(keyword);
            string origin = "";
            WebCrawler wc = new WebCrawler();
            // A failed download is retried once with the same arguments; if that also throws, the
            // error is logged and origin stays empty, which later leads to a count of 0.
            try
            {
                origin = wc.CrawlUrl(url, TaobaoDefine.TaobaoEncoding,proxy);
            }
            catch
            {
                try
                {
                    origin = wc.CrawlUrl(url, TaobaoDefine.TaobaoEncoding,proxy);
                }
                catch (Exception err)
                {
                    string msg = string.Format("关键词={0}\r\n网址={1}\r\n{2}", keyword, url, CommonHelper.GetExceptionMessage(err));
                    Logger.LogMessage(msg);
                }
            }

            int resultCount = 0;
            // Any failure while parsing, such as a missing JSON key or a count that is not
            // numeric, is swallowed, so a result of 0 cannot be told apart from a search with no
            // hits.
            try
            {
                // The lazy match with Singleline captures from the first brace after
                // "g_page_config = " up to the first following "};", spanning line breaks.
                string pattern = @"g_page_config = ({.*?});";
                Match match = Regex.Match(origin, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                origin = match.Groups[1].Value;
                if (!string.IsNullOrEmpty(origin))
                {
                    JObject jObject = JObject.Parse(origin);
                    JObject mods = (JObject)jObject["mods"];
                    JObject nav = (JObject)mods["nav"];
                    JObject data = (JObject)nav["data"];
                    JObject breadcrumbs = (JObject)data["breadcrumbs"];
                    string sResultCount = breadcrumbs.Value<string>("baobeiTotalHit");
                    // Large totals carry the 万 suffix for ten thousand: "1.5万" becomes 1.5 * 10000
                    // = 15000, while a plain "2345" converts directly to 2345.
                    if (sResultCount.IndexOf("万") > -1)
                    {
                        double dResultCount = Convert.ToDouble(sResultCount.Replace("万", ""));
                        resultCount = Convert.ToInt32(dResultCount * 10000);
                    }
                    else
                    {
                        resultCount = Convert.ToInt32(sResultCount);
                    }
                }
            }
            catch
            {
            }

            return resultCount;
        }

        public static int GetSearchMallResultCount(string keyword, IWebProxy proxy)
        {
            int cnt = 0;
            string url = GetSearchUrlByList(keyword);
            string origin = "";
            WebCrawler wc = new WebCrawler();
            try
            {
                origin = wc.CrawlUrl(url, TaobaoDefine.TaobaoEncoding, proxy);
            }
            catch
            {
                try
                {
                    origin = wc.CrawlUrl(url, TaobaoDefine.TaobaoEncoding, proxy);
                }
                catch (Exception err)
                {
                    string msg = string.Format("GetSearchMallResultCount失败，关键词={0}\r\n网址={1}\r\n{2}", keyword, url, CommonHelper.GetExceptionMessage(err));
                    Logger.LogMessage(msg);
                }
            }
            string strMatch = "<div class=\"b2c-icon\"><a class=\"mall-icon\"";
            // Each IndexOf restarts one character past the previous hit, so every occurrence of
            // the marker is counted once; three mall-icon divs give 3, and an empty page gives 0.
            int startIndex = 0;
            int preIndex = origin.IndexOf(strMatch, startIndex);
            while (preIndex >= 0)
            {
                cnt++;
                startIndex = preIndex + 1;
                preIndex = origin.IndexOf(strMatch, startIndex);
            }

            return cnt;
        }

        public static string GetSearchUrl(string keyword)
        {
            // The keyword is URL-encoded with TaobaoEncoding rather than the UTF-8 default, so
            // non-ASCII keywords reach the site in that encoding.
            return string.Format("http://s.taobao.com/search?q={0}&commend=all&ssid=s5-e&search_type=item&sourceId=tb.index", System.Web.HttpUtility.UrlEncode(keyword, TaobaoDefine.TaobaoEncoding));
        }

        public static string GetSearchUrlByList(string keyword)
        {
            return string.Format("http://s.taobao.com/search?q={0}&commend=all&ssid=s5-e&bcoffset=1&style=list&s=0", System.Web.HttpUtility.UrlEncode(keyword, TaobaoDefine.TaobaoEncoding));
        }

        public static string GetRelWordsUrl(string keyword)
        {
            return string.Format("http://s.taobao.com/search?q={0}&keyword=&commend=all&ssid=s5-e&search_type=item&atype=&tracelog=&sourceId=tb.index&", System.Web.HttpUtility.UrlEncode(keyword, TaobaoDefine.TaobaoEncoding));
        }
    }
}
