/*
 * Collects the products on a shop's paged listing as URL-title pairs. GetProducts fetches each
 * page through WebCrawler with the shared cookie container and the given proxy, passes the HTML to
 * Parse for item links, then asks GetNextPageUrl for the following page. The walk stops when no
 * next link is found or a page repeats, and links already seen on earlier pages are skipped.
 * Progress messages go to the callback when one was given.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using FentaZa.Common;

namespace FentaZa.Taobao.Common
{
    public class TaobaoShopCrawler
    {
        private SetMessageCallback _callback = null;

        private CookieContainer _cookies = null;

        /// <summary>
        /// Both arguments are stored as given; a null callback only silences progress messages, and
        /// the cookie container goes to every page fetch.
        /// </summary>
        public TaobaoShopCrawler(SetMessageCallback callback, CookieContainer cookies)
        {
            _callback = callback;
            _cookies = cookies;
        }

        public List<KeyValuePair<string, string>> GetProducts(string url, IWebProxy proxy)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            StringCollection urlList = new StringCollection();
            StringCollection pageList = new StringCollection();

            // At most two passes: an exception leaves url on the page that failed, so the second
            // pass resumes there with the products and visited pages already gathered, and a
            // second failure returns the partial list.
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    int index = 0;
                    while (!string.IsNullOrEmpty(url))
                    {
                        index++;
                        if (_callback != null)
                        {
                            string message = string.Format("正在获取店铺的在售商品，第{0}页", index);
                            _callback(message);
                        }
                        string text = "";
                        WebCrawler crawler = new WebCrawler();

                        // Each fetch is tried twice; if both fail, text stays empty, Parse finds
                        // nothing and no next link matches, so the walk ends at this page.
                        try
                        {
                            text = crawler.CrawlUrl(url, TaobaoDefine.TaobaoEncoding, proxy, _cookies);
                        }
                        catch
                        {
                            try
                            {
                                text = crawler.CrawlUrl(url, TaobaoDefine.TaobaoEncoding, proxy, _cookies);
                            }
                            catch
                            { }
                        }

                        List<KeyValuePair<string, string>> products = Parse(text);
                        foreach (KeyValuePair<string, string> kvp in products)
                        {
                            // Deduplication compares exact URL strings, so one product linked with
                            // different query strings is kept more than once.
                            if (!urlList.Contains(kvp.Key))
                            {
                                list.Add(kvp);
                                urlList.Add(kvp.Key);
                            }
                        }

                        // A null result ends the while loop, and so does a link back to a page
                        // already walked, whatever fragment it carries.
                        pageList.Add(url.Split('#')[0]);
                        url = GetNextPageUrl(url, text);
                        if (url != null && pageList.Contains(url.Split('#')[0]))
                            url = null;
                    }
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }

            return list;
        }

        /// <summary>
        /// Only anchors whose class attribute equals item-name exactly are read; a missing href
        /// yields an empty key, and HTML-escaped ampersands are restored.
        /// </summary>
        private List<KeyValuePair<string, string>> Parse(string text)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(text);

            HtmlNodeCollection itemNodes = doc.DocumentNode.SelectNodes("//a[@class=\"item-name\"]");
            if (itemNodes != null)
            {
                foreach (HtmlNode node in itemNodes)
                {
                    string title = node.InnerText.Trim();
                    string url = node.GetAttributeValue("href", "");
                    url = url.Replace("&amp;", "&");

                    KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(url, title);
                    list.Add(kvp);
                }
            }

            return list;
        }

        /// <summary>
        /// Patterns are tried in order and the first match wins; its href is resolved against the
        /// current page, so a relative search.htm?page=2 under a page in /shop/ becomes an absolute
        /// /shop/search.htm?page=2 address. A non-absolute baseUrl makes the Uri constructor throw,
        /// which GetProducts catches.
        /// </summary>
        private string GetNextPageUrl(string baseUrl, string text)
        {
            StringCollection patternCollection = new StringCollection();
            patternCollection.Add("<a [^<>]*?href=\"([^\"]*?)\"\\s*>下一页</a>");
            patternCollection.Add("<a[^<>]*? href=['\"]([^'\"]*?)['\"]( class=\"next\")?>下一页</a>");
            patternCollection.Add("<a[^<>]*? href=['\"]([^'\"]*?)['\"]( class=\"next\")?>下一页[^<>]*?</a>");
            patternCollection.Add("<a class=\"J_SearchAsync next\" href=\"([^\"]*?)\">下一页</a>");

            string href = "";
            foreach (string pattern in patternCollection)
            {
                Match match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                {
                    href = match.Groups[1].Value.Replace("&amp;", "&");
                    Uri uri = new Uri(new Uri(baseUrl), href);
                    return uri.AbsoluteUri;
                }
            }
            return null;
        }
    }
}
