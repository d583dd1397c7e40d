/*
 * Pulls shop details out of the HTML of a Taobao shop page with regular expressions. Each getter
 * scans the same text independently and falls back to an empty string, 0 or null when its pattern
 * is absent, so GetShopInfo returns a shop object even when some fields are missing. Only
 * GetShopIdByWangwang fetches a page itself, using the proxy given to the constructor, and then
 * reuses the same ID extraction.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Net;
using FentaZa.Common;
using Newtonsoft.Json.Linq;

namespace FentaZa.Taobao.Common
{
    public class TaobaoShopHelper
    {
        private IWebProxy _proxy=null;

        public TaobaoShopHelper(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// 获取店铺信息
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public TaobaoShop GetShopInfo(string text)
        {
            // ShopID and ShopNumID always receive the same value, since GetShopID simply delegates
            // to GetShopNumID.
            TaobaoShop shop = new TaobaoShop();
            shop.ShopID = GetShopID(text);
            shop.ShopNumID = GetShopNumID(text);
            shop.ShopName = GetShopName(text);
            shop.SellerName = GetSellerName(text);
            shop.SellerRate = GetSellerRate(text);
            return shop;
        }

        /// <summary>
        /// 获取shop_id
        /// </summary>
        /// <param name="text">TShopContants.ShopHomePageText</param>
        /// <returns></returns>
        public string GetShopID(string text)
        {
            return GetShopNumID(text);
        }

        /// <summary>
        /// 获取shop_NumId
        /// </summary>
        /// <param name="text">TShopContants.ShopHomePageText</param>
        /// <returns></returns>
        public string GetShopNumID(string text)
        {
            // The script form userId: '123', is tried first and needs at least one whitespace
            // after the colon; only when it is absent does the JSON form "shopId":"123", apply.
            // Either way just the digits are returned, for example "123", or an empty string if
            // neither appears.
            string result = "";

            // 获取shopid
            string pattern = @"userId:\s+'(\d+)',";
            Match match = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            if (match.Success)
                result = match.Groups[1].Value;
            else
            {
                pattern = @"""shopId"":""(\d+)"",";
                match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                    result = match.Groups[1].Value;
            }

            return result;
        }

        /// <summary>
        /// 获取店铺名称
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string GetShopName(string text)
        {
            string result = "";

            // 获取店铺名称
            string pattern = @"<title>([\s\S]+?)</title>";
            Match match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (match.Success)
            {
                // The title is reduced to the shop name by removing the site prefix and suffix
                // variants and all tabs and line breaks; for example "首页-Foo-淘宝网" becomes "Foo".
                result = match.Groups[1].Value.Replace("首页-", "").Replace("-淘宝网", "").Replace("- 淘宝网", "").Replace("\t", "").Replace("\r\n", "").Replace("\n", "").Trim();
            }
            return result;
        }

        /// <summary>
        /// 获取卖家旺旺
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string GetSellerName(string text)
        {
            string result = "";

            // 获取卖家旺旺
            StringCollection patternCollection = new StringCollection();
            // The patterns are tried in the order added and the first that matches wins, so the
            // hidden seller_nickname input takes priority over the later markup forms.
            patternCollection.Add("<input type=\"hidden\" name=\"seller_nickname\" value=\"([^\"]+)\"\\s?/>");
            patternCollection.Add("<a class=\"hCard fn\" href=\"[^'\"]*?\">(.*?)</a>");
            patternCollection.Add("\"shopId\":\"\\d+\", \"name\":\"([^\"]+)\"");
            patternCollection.Add("掌柜：([^<>]*?)</a><br>");
            foreach (string pattern in patternCollection)
            {
                Match match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                {
                    result = match.Groups[1].Value;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 获取卖家信用
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int GetSellerRate(string text)
        {
            int result = 0;

            // The captured number is the link text of a rate.taobao.com user-rate link whose id is
            // exactly 32 hex characters, following the 卖家信用 label.
            string pattern = @"<span>卖家信用：</span>\s*?<a href=""http://rate\.taobao\.com/user-rate-[0-9a-f]{32}.*?"">(\d+)</a>";
            Match match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            // The capture holds digits only, so conversion fails only for a value beyond int
            // range, and that exception reaches the caller.
            if (match.Success) result = Convert.ToInt32(match.Groups[1].Value);

            return result;
        }

        public string GetAllProductsUrl(string text)
        {
            // Unlike the other getters this one returns null, not an empty string, when no link is
            // found, so callers must check for null.
            string result = null;

            // Finds the link whose text is 按销量 and takes its href, which may be quoted with single
            // or double quotes.
            string pattern = @"<a.*? href=['""]([^'""]*?)['""][^<>]*>按销量</a>";
            Match match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success) result = match.Groups[1].Value;

            return result;
        }

        public string GetShopIdByWangwang(string wangwang)
        {
            string result = "";
            // The nickname is URL-encoded in TaobaoEncoding before being placed in the shop_nick
            // query parameter.
            string url = string.Format("http://store.taobao.com/shop/view_shop.htm?asker=wangwang&shop_nick={0}", UrlHelper.UrlEncode(wangwang, TaobaoDefine.TaobaoEncoding));
            if (!string.IsNullOrEmpty(url))
            {
                WebCrawler wc = new WebCrawler();
                string origin = wc.TryDownload(url, TaobaoDefine.TaobaoEncoding, _proxy);
                result = GetShopID(origin);
            }
            return result;
        }

        public string GetShopHomePage(string text)
        {
            string result = "";

            // Only single-quoted href values pointing at view_shop.htm are matched; the first one
            // found is returned trimmed, or an empty string if none.
            string pattern = @"href='(http://store\.taobao\.com/shop/view_shop\.htm[^']*?)'";
            Match match = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                result = match.Groups[1].Value.Trim();
            }

            return result;
        }

    }
}
