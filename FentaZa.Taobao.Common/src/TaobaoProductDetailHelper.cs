/*
 * Pulls item fields such as IDs, seller, location, price, sales counts, dates, ratings and the
 * buyer-list link out of one item page's HTML using regular expressions. GetProduct stores the
 * page in _text and then calls each getter, and the getters all read that shared field. A getter
 * called on its own therefore sees whichever page was stored last, or the empty initial text.
 * Getters that parse numbers or dates let conversion exceptions propagate, which aborts
 * GetProduct. GetVisits stands apart: it takes its own text, downloads a counter URL through the
 * proxy given to the constructor and parses the reply.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using FentaZa.Common;

namespace FentaZa.Taobao.Common
{
    /// <summary>
    /// Extracts fields from the HTML of one item page. Each getter tries its patterns in order and
    /// returns an empty string, zero or a fixed default when none match.
    /// </summary>
    public class TaobaoProductDetailHelper
    {
        /// <summary>
        /// Used only by GetVisits for its download; it is stored as given, null included.
        /// </summary>
        private IWebProxy _proxy = null;

        /// <summary>
        /// Starts empty, so any getter called before GetProduct matches nothing and returns its
        /// default.
        /// </summary>
        private string _text = "";

        public TaobaoProductDetailHelper(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// The page text is stored first because every getter reads it. Setting it again replaces
        /// the text for all later single getter calls.
        /// </summary>
        public TaobaoProductDetail GetProduct(string text)
        {
            _text = text;

            // If any getter throws, nothing is returned, not even the fields already filled.
            TaobaoProductDetail td = new TaobaoProductDetail();
            td.ProductID = GetProductID();
            td.ItemNumID = GetItemNumID();

            td.SellerID = GetSellerID();
            td.SellerName = GetSellerName();

            td.Location = GetLocation();
            td.ImgUrl = GetImgUrl();

            td.SellerRate = GetSellerRate();

            td.ProductName = GetProductName();
            td.Price = GetPrice();

            td.SoldCount = GetSoldCount();
            td.TotalSoldCount = GetTotalSoldCount();
            td.Favorite = GetFavorite();

            td.StartTime = GetStartTime();
            td.EndTime = GetEndTime();

            // Passed td directly because it sets three fields at once instead of returning one
            // value.
            GetMarkPoint(td);
            td.GoodRate = GetGoodRate();

            td.Service = GetService();

            // GetVisits is not part of this sequence because it needs the page passed again and
            // makes a network request.
            td.BuyerListUrl = GetBuyerListUrl();

            return td;
        }

        public string GetProductID()
        {
            string productID = "";

            // Needs this exact markup, attribute order and " />" ending. Any other form falls
            // through to the JSON-style key below.
            string pattern = "<input type=\"hidden\" name=\"item_id\" value=\"(\\d+)\" />";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
            
            if (match.Success)
            {
                productID = match.Groups[1].Value;
            }
            else
            {
                // Matches only the quoted key form, e.g. "itemId":"123" gives "123". The unquoted
                // form that GetItemNumID also accepts is not tried here.
                pattern = "\"itemId\":\"(\\d+)\"";
                match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    productID = match.Groups[1].Value;
                }
            }

            return productID;
        }

        public string GetItemNumID()
        {
            string itemNumID = "";

            string pattern = "<input type=\"hidden\" name=\"item_id_num\" value=\"(\\d+)\" />";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
            
            if (match.Success)
            {
                itemNumID = match.Groups[1].Value;
            }
            else
            {
                // This unquoted pattern can find a different value from the quoted one that
                // follows, so their order decides which wins.
                pattern = "itemId:\"(\\d+)\"";
                match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    itemNumID = match.Groups[1].Value;
                }
                else
                {
                    // Same pattern as GetProductID's fallback, so on a page without either hidden
                    // input both IDs come out equal.
                    pattern = "\"itemId\":\"(\\d+)\"";
                    match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        itemNumID = match.Groups[1].Value;
                    }
                }
            }

            return itemNumID;
        }

        public string GetSellerID()
        {
            string sellerID = "";

            string pattern = "data-sellerid=\"(\\d+)\"";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            if (match.Success)
            {
                sellerID = match.Groups[1].Value;
            }
            else
            {
                // Not anchored to an attribute, so it also matches inside a URL query, e.g.
                // "...?sellerId=42&x=1" gives "42".
                pattern = "sellerId=(\\d+)";
                match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
                if (match.Success)
                {
                    sellerID = match.Groups[1].Value;
                }
                else
                {
                    pattern = "userNumId=(\\d+)";
                    match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
                    if (match.Success)
                    {
                        // Only the userNumId value is URL-decoded; the other seller ID patterns
                        // are taken as they stand.
                        sellerID = UrlHelper.UrlDecode(match.Groups[1].Value, Encoding.UTF8);
                    }
                }
            }

            return sellerID;
        }

        public string GetSellerName()
        {
            string sellerName = "";

            // The lazy group stops at the next double quote, and Singleline lets it cross line
            // breaks.
            string pattern = "sellerNick:\"(.*?)\"";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            if (match.Success)
            {
                sellerName = match.Groups[1].Value;
            }
            else
            {
                // Captures everything after the label up to the first closing anchor tag,
                // including any markup in between.
                pattern = "掌柜：(.*?)</a>";
                match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
                if (match.Success)
                {
                    sellerName = match.Groups[1].Value;
                }
                else
                {
                    pattern = "<span class=\"J_WangWang wangwang\" data-nick=\"(.*?)\"";
                    match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
                    if (match.Success)
                    {
                        // The data-nick attribute is URL-encoded in UTF-8, unlike the other name
                        // sources, which are used raw.
                        sellerName = UrlHelper.UrlDecode(match.Groups[1].Value, Encoding.UTF8);
                    }
                    else
                    {
                        // Last fallback, which needs the exact hidden-input markup with its " />"
                        // ending.
                        pattern = "<input type=\"hidden\" name=\"seller_nickname\" value=\"(.*?)\" />";
                        match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
                        if (match.Success)
                        {
                            sellerName = match.Groups[1].Value;
                        }
                    }
                }
            }

            return sellerName;
        }

        public string GetLocation()
        {
            string location = "";

            // [^<>] keeps tags out of the capture. An empty em gives "", the same as no match.
            string pattern = "<li><span>所在地区：</span><em>([^<>]*?)</em></li>";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            if (match.Success)
            {
                location = match.Groups[1].Value;
            }

            return location;
        }

        public string GetImgUrl()
        {
            string imgUrl = "";

            // Reads data-src, not src. The space required after the closing quote means another
            // attribute must follow.
            string pattern = "<img id=\"J_ImgBooth\" data-src=\"(.*?)\" ";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                imgUrl = match.Groups[1].Value;
            }

            return imgUrl;
        }

        public int GetSellerRate()
        {
            int sellerRate = 0;

            // Needs a rate link with a 32-character lowercase hex id before the number; a
            // different link form makes the rating 0.
            string pattern = "卖家信用：.*?<a href=\"http://rate\\.taobao\\.com/user-rate-[0-9a-f]{32}.*?\"><span[^<>]*?>(\\d+)</span></a>";
            // With Singleline the lazy gap after the label can span many lines, so a later link in
            // the required form can be matched if the first one is not.
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            if (match.Success)
            {
                // Convert.ToInt32 throws OverflowException for a digit run beyond int range, and
                // that exception escapes GetProduct.
                sellerRate = Convert.ToInt32(match.Groups[1].Value);
            }

            return sellerRate;
        }

        public string GetProductName()
        {
            string productName = "";

            // The first "title" key anywhere in the page wins. Trim removes only surrounding
            // whitespace; HTML entities and inner text are kept as found.
            string pattern = "\"title\":\"(.*?)\"";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
            {
                productName = match.Groups[1].Value.Trim();
            }
            else
            {
                // Any tags inside the heading stay in the returned name.
                pattern = "<h3 class=\"tb-item-title\">(.*?)</h3>";
                match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                {
                    productName = match.Groups[1].Value.Trim();
                }
                else
                {
                    pattern = "<input type=\"hidden\" name=\"title\" value=\"(.*?)\" />";
                    match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (match.Success)
                    {
                        productName = match.Groups[1].Value.Trim();
                    }
                }
            }

            return productName;
        }

        public decimal GetPrice()
        {
            decimal price = 0;

            StringCollection patternCollection = new StringCollection();
            // Only the first price with exactly two decimals is taken, so a range such as "12.50 -
            // 30.00" gives 12.50.
            patternCollection.Add("<strong id=\"J_StrPrice\"\\s?>\\s*?(\\d+\\.\\d{2})[\\d\\.\\s\\-]*?</strong>");
            patternCollection.Add("<del id=\"J_StrPrice\"\\s?>\\s*?(\\d+\\.\\d{2})[\\d\\.\\s\\-]*?</del>");
            patternCollection.Add("<em class=\"tb-rmb-num\"\\s?>\\s*?(\\d+\\.\\d{2})[\\d\\.\\s\\-]*?</em>");

            patternCollection.Add("<strong class=\"J_originalPrice\"\\s?>\\s*?(\\d+\\.\\d{2})[\\d\\.\\s\\-]*?</strong>");

            // Patterns run in the order added and the loop stops at the first match. For example,
            // <em class="tb-rmb-num">99.00</em> gives 99.00, while a bare "99" matches none and
            // leaves 0.
            foreach (string pattern in patternCollection)
            {
                Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                {
                    price = Math.Round(Convert.ToDecimal(match.Groups[1].Value), 2);
                    break;
                }
            }

            return price;
        }

        /// <summary>
        /// Unlike GetTotalSoldCount, no space is allowed before the bracket and there is no
        /// fallback, so the two can differ on the same page.
        /// </summary>
        public int GetSoldCount()
        {
            int soldCount = 0;

            // Example: 成交记录(<em>15</em>件) gives 15. A space before the bracket makes this miss.
            string pattern = "成交记录\\(<em>(\\d+)</em>件\\)";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            if (match.Success)
            {
                soldCount = Convert.ToInt32(match.Groups[1].Value);
            }

            return soldCount;
        }

        public int GetTotalSoldCount()
        {
            int soldCount = 0;

            // \s? allows one whitespace character before the bracket, so 成交记录 (<em>15</em>件) also
            // gives 15.
            string pattern = "成交记录\\s?\\(<em>(\\d+)</em>件\\)";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
            {
                soldCount = Convert.ToInt32(match.Groups[1].Value);
            }
            else
            {
                // <li><span>累积售出：</span><em>0</em>件</li>
                pattern = "<span>累积售出：</span><em>(\\d+)</em>件";
                // A cumulative-sold value of 0 cannot be told apart from a page where neither
                // pattern matched.
                match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    soldCount = Convert.ToInt32(match.Groups[1].Value);
                }
            }

            return soldCount;
        }

        public int GetFavorite()
        {
            int favorite = 0;

            // The digits must follow the closing span directly; leading whitespace makes this miss
            // and falls through to the fav-num form.
            string pattern = "<li><span>收藏人气：</span>(\\d+)";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            if (match.Success)
            {
                favorite = Convert.ToInt32(match.Groups[1].Value);
            }
            else
            {
                // Example: <span class="fav-num">(37人收藏)</span> gives 37.
                pattern = "<span class=\"fav-num\">\\((\\d+)人收藏\\)</span>";
                match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    favorite = Convert.ToInt32(match.Groups[1].Value);
                }
            }

            return favorite;
        }

        /// <summary>
        /// Turns text like "2010年5月1日 10点20分30秒" into "2010-5-1 10:20:30" for DateTime.Parse.
        /// Returns DateTime.MinValue when absent; a text it cannot parse throws FormatException.
        /// </summary>
        public DateTime GetStartTime()
        {
            DateTime dt = DateTime.MinValue;

            // The \s+ on both sides means the date must be padded by whitespace. A value written
            // right after the span is not matched, and dt stays MinValue.
            string pattern = "<li class=\"item-float-average\"><span>开始:</span>\\s+(.*?)\\s+</li>";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            if (match.Success)
            {
                string startDateTime = match.Groups[1].Value;
                startDateTime = startDateTime.Replace("年", "-");
                startDateTime = startDateTime.Replace("月", "-");
                startDateTime = startDateTime.Replace("日", "");
                startDateTime = startDateTime.Replace("点", ":");
                startDateTime = startDateTime.Replace("分", ":");
                startDateTime = startDateTime.Replace("秒", "");
                dt = DateTime.Parse(startDateTime);
            }

            return dt;
        }

        /// <summary>
        /// Same conversion as GetStartTime, but a missing end time gives DateTime.MaxValue, so an
        /// absent value reads as never ending.
        /// </summary>
        public DateTime GetEndTime()
        {
            DateTime dt = DateTime.MaxValue;

            // Same padded layout as the start-time pattern, with a different label.
            string pattern = "<li class=\"item-float-average\"><span>结束:</span>\\s+(.*?)\\s+</li>";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            if (match.Success)
            {
                string endDateTime = match.Groups[1].Value;
                endDateTime = endDateTime.Replace("年", "-");
                endDateTime = endDateTime.Replace("月", "-");
                endDateTime = endDateTime.Replace("日", "");
                endDateTime = endDateTime.Replace("点", ":");
                endDateTime = endDateTime.Replace("分", ":");
                endDateTime = endDateTime.Replace("秒", "");
                dt = DateTime.Parse(endDateTime);
            }

            return dt;
        }

        /// <summary>
        /// Takes the first three "x.x分" scores in page order as Mark1, Mark2 and Mark3. With fewer
        /// than three matches the marks are left as they were.
        /// </summary>
        public void GetMarkPoint(TaobaoProductDetail data)
        {
            // <span  class="tb-shopdsr-bar tb-shopdsr-more">较高<em>4.9分</em></span>
            string pattern = "<em>([\\d\\.]+)\\s?分</em></span>";
            // Allows one optional space before 分, e.g. <em>4.8 分</em></span> gives 4.8. Any
            // element ending this way counts, wherever it sits on the page.
            MatchCollection mc = Regex.Matches(_text, pattern, RegexOptions.IgnoreCase);
            // Matches beyond the third are ignored.
            if (mc.Count >= 3)
            {
                data.Mark1 = Convert.ToDecimal(mc[0].Groups[1].Value);
                data.Mark2 = Convert.ToDecimal(mc[1].Groups[1].Value);
                data.Mark3 = Convert.ToDecimal(mc[2].Groups[1].Value);
            }
        }

        public decimal GetGoodRate()
        {
            decimal goodRate = 0;

            // Requires this exact list-item markup with the percent sign directly after the
            // number.
            string pattern = "<li><span>卖家好评率：</span>([\\d\\.]+)%</li>";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // Rounded to two places, e.g. "99.876" gives 99.88 and "100" gives 100.
                goodRate = Math.Round(Convert.ToDecimal(match.Groups[1].Value), 2);
            }

            return goodRate;
        }

        public string GetService()
        {
            string service = "";

            // The lazy .*? stops at the first closing dd, so only the first definition after the
            // label is checked.
            string pattern = "<dt>服务：</dt>\\s*<dd>.*?</dd>";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
            {
                // Only the consumer-protection service is recognised, giving "消保"; any other
                // service text leaves the result empty.
                if (match.Value.Contains("消费者保障服务"))
                {
                    service = "消保";
                }
            }

            return service;
        }

        public string GetBuyerListUrl()
        {
            string buyerListUrl = "";

            // The detail:params attribute value is taken as the URL, and at least one character
            // must lie between the type attribute and it.
            string pattern = "<button id=\"J_listBuyerOnView\" type=\"button\" [^<>]+ detail:params=\"(.*?)\"\\s*?>";
            Match match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
            {
                buyerListUrl = match.Groups[1].Value;
            }
            else
            {
                // The fallbacks try three URL forms in a fixed order and capture up to the next
                // double quote. The first one found is used.
                pattern = "(http://detailskip\\.taobao\\.com/json/show_buyer_list\\.htm\\?.*?)\"";
                match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                {
                    buyerListUrl = match.Groups[1].Value;
                }
                else
                {
                    pattern = "(http://tbskip\\.taobao\\.com/json/show_buyer_list\\.htm\\?.*?)\"";
                    match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (match.Success)
                    {
                        buyerListUrl = match.Groups[1].Value;
                    }
                    else
                    {
                        pattern = "(http://ext\\.mdskip\\.taobao\\.com/extension/dealRecords\\.htm\\?.*?)\"";
                        match = Regex.Match(_text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        if (match.Success)
                        {
                            buyerListUrl = match.Groups[1].Value;
                        }
                    }
                }
            }

            // Drops a trailing ",showBuyerList", e.g. "…htm?id=1,showBuyerList" becomes
            // "…htm?id=1".
            if (buyerListUrl.EndsWith(",showBuyerList", StringComparison.CurrentCultureIgnoreCase))
            {
                // Case-insensitive, so ",ShowBuyerList" is removed as well.
                buyerListUrl = buyerListUrl.Substring(0, buyerListUrl.LastIndexOf(",showBuyerList", StringComparison.CurrentCultureIgnoreCase));
            }

            return buyerListUrl;
        }

        /// <summary>
        /// Reads the page passed in, not the stored text. Finds a count.taobao.com URL, downloads
        /// it and returns the first quoted number, or 0 when the URL or the number is absent.
        /// </summary>
        public int GetVisits(string text)
        {
            string pattern = "\"(http://count\\.taobao\\.com/.*?)\"";
            // An unsuccessful Match yields an empty group value rather than throwing, so the
            // emptiness check below covers the not-found case.
            string url = Regex.Match(text, pattern, RegexOptions.IgnoreCase).Groups[1].Value;
            if (string.IsNullOrEmpty(url))
                return 0;

            // A new crawler per call, using the proxy stored by the constructor.
            WebCrawler crawler = new WebCrawler();
            string innerText = crawler.TryDownload(url, TaobaoDefine.TaobaoEncoding, _proxy);

            // Takes the first run of digits inside single quotes in the reply, e.g. '1234' gives
            // 1234.
            pattern = "'(\\d+)'";
            Match match = Regex.Match(innerText, pattern, RegexOptions.IgnoreCase);
            if (match.Success)
                return Convert.ToInt32(match.Groups[1].Value);
            else
                return 0;
        }
    }
}
