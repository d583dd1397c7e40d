/*
 * Parses buyer-list pages of two store types into trade records and builds the URLs used to page
 * through them. TmallTradeHelper and TaobaoTradeHelper run the same steps: GetTradeUrl builds the
 * first request from ids and a time window, ParseTrades turns table rows into records,
 * GetTotalCount reads the total, and GetNextPageUrl extracts the next link and passes it through
 * AddCallbackPara. The two helpers differ only in how they read five-cell rows. TaobaoShop and
 * RateItem are plain data holders.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FentaZa.Taobao.Common;
using FentaZa.Common;
namespace FentaZa.Taobao.Common
{
    public class TmallTradeHelper
    {
        #region 下载交易列表

        /// <summary>
        /// 解析交易记录
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public List<TmallTrade> ParseTrades(string text)
        {
            List<TmallTrade> list = new List<TmallTrade>();
            // Lazy patterns with Singleline let rows and cells span lines. Each row ends at the
            // first </tr> after its start, and each cell at the first </td>.
            string p = "<tr.*?</tr>";
            MatchCollection ms = Regex.Matches(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match lineMatch in ms)
            {
                p = "<td.*?</td>";

                MatchCollection tds = Regex.Matches(lineMatch.Value, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // Only rows with exactly five or six td cells become trades. Rows made of th
                // cells, or with any other cell count, are skipped.
                if (tds.Count == 5)
                {
                    // 如果没有sku属性，单个商品
                    TmallTrade trade = new TmallTrade();
                    // Five-cell order here is buyer, model, amount, price, time. The buyer cell
                    // loses all tags and all whitespace; the other cells lose only tags.
                    trade.Buyer = Regex.Replace(tds[0].Value, "<.*?>|\\s+", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    trade.Price = Convert.ToDouble(Regex.Replace(tds[3].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline).Replace("&yen;", "").Replace("手机专享","0").Trim());
                    trade.Amount = Convert.ToInt32(Regex.Replace(tds[2].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                    // Convert.ToDateTime parses with the current culture and throws on text it
                    // can't read.
                    trade.TradeTime = Convert.ToDateTime( Regex.Replace(tds[4].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                    trade.Model = Regex.Replace(tds[1].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    list.Add(trade);
                }
                else if (tds.Count == 6)
                {
                    // Six-cell order, the same in both helpers: buyer, an unused second cell,
                    // price, amount, time, model.
                    TmallTrade trade = new TmallTrade();
                    // 2011-02-05 去掉空格，兼容有套餐名或合并时间的情况
                    trade.Buyer = Regex.Replace(tds[0].Value, "<.*?>|\\s+", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    // 有可能取到手机专享文本
                    string price = Regex.Replace(tds[2].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline).Replace("&yen;", "").Trim();
                    // TryParse leaves 0 for any price text that is not a number, so a label in the
                    // price cell yields a price of 0 instead of an exception.
                    double dPrice = 0;
                    double.TryParse(price, out dPrice);
                    trade.Price = dPrice;
                    trade.Amount = Convert.ToInt32(Regex.Replace(tds[3].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline));

                    trade.TradeTime = Convert.ToDateTime(Regex.Replace(tds[4].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                    //2011-04-29 信用评价列不再末尾，此时model是第6个
                    trade.Model = Regex.Replace(tds[5].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    list.Add(trade);
                }

            }
            return list;
        }
        /// <summary>
        /// 获取总的交易记录数
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int GetTotalCount(string text)
        {
            // Returns 0 when the page-info span is missing.
            int count = 0;
            string p = "<span class=\"page-info\">共(\\d+)条";
            Match countMatch = Regex.Match(text, p, RegexOptions.IgnoreCase);
            if (countMatch.Success)
                count = Convert.ToInt32(countMatch.Groups[1].Value);
            return count;
        }

        public string GetTradeUrl(string productid,string sellerid, int page,bool ninetydays,DateTime start, DateTime end,string itemnumid)
        {
            // Start and end become whole Unix seconds. Example: 1300000000 becomes the string
            // 1300000000000. Convert.ToInt32 throws OverflowException for times outside the 32-bit
            // range.
            int iStart = Convert.ToInt32(start.ToUnixTimeStamp());
            int iEnd = Convert.ToInt32(end.ToUnixTimeStamp());
            // 时间为Unix时间戳后面加3个0
            string sStart = iStart.ToString() + "000";
            string sEnd = iEnd.ToString() + "000";

            string sPara = @"http://tbskip.taobao.com/json/show_buyer_list.htm?item_id_str={0}&seller_id={1}&bid_page={2}&page_size=25&is_start={3}&item_type=b&ends={5}&starts={4}&item_id={6}&user_tag=&x_id=null&old_quantity=";
            // Placeholders {4} and {5} fill starts and ends even though ends comes first in the
            // template. ninetydays is written to is_start as "true" or "false", and the page size
            // is fixed at 25.
            sPara = string.Format(sPara, productid, sellerid, page, ninetydays.ToString().ToLower(), sStart, sEnd, itemnumid);
            return sPara;
        }


        /// <summary>
        /// 分析交易下一页的URL
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string GetNextPageUrl(string text)
        {
            string ret = "";
            // First tries a next link whose quotes are backslash-escaped, as inside a script
            // string. The href is captured up to the escaped closing quote.
            string p = "<a href=\\\\\"([^\"']+)\\\\\" detail:params=\\\\\"[^\"']+\\\\\" class=\\\\\"[^\"']+ page-next\\\\\"><span>下一页</span></a>";
            Match match = Regex.Match(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
            {
                ret = match.Groups[1].Value;
                // &amp; entities are turned back into & so the link can be requested.
                ret = ret.Replace("&amp;", "&");
            }
            else
            {
                // Next it tries plain links to the detailskip host, then to the tbskip host. If
                // neither matches, the unmatched group's Value is empty and the method returns an
                // empty string.
                p = "<a href=.*?\"(http://detailskip\\.taobao\\.com/json/show_buyer_list\\.htm\\?[^\"]+)\"[^<>]+><span>下一页</span></a>";
                match = Regex.Match(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                {
                    ret = match.Groups[1].Value;
                    ret = ret.Replace("&amp;", "&");
                }
                else
                {
                    p = "<a href=.*?\"(http://tbskip\\.taobao\\.com/json/show_buyer_list\\.htm\\?[^\"]+)\"[^<>]+><span>下一页</span></a>";
                    match = Regex.Match(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    ret = match.Groups[1].Value;
                    ret = ret.Replace("&amp;", "&");
                }
            }
            
            // Strips a trailing ",showBuyerList", then a trailing backslash left by an escaped
            // quote. Example: …&bid_page=2,showBuyerList becomes …&bid_page=2 before the callback
            // is added.
            if(ret.EndsWith(",showBuyerList",StringComparison.CurrentCultureIgnoreCase))
            {
                ret = ret.Substring(0, ret.LastIndexOf(",showBuyerList", StringComparison.CurrentCultureIgnoreCase));
            }
            if (ret.EndsWith("\\", StringComparison.CurrentCultureIgnoreCase))
            {
                ret = ret.Substring(0, ret.LastIndexOf("\\", StringComparison.CurrentCultureIgnoreCase));
            }
            ret = AddCallbackPara(ret);
            return ret;
        }

        

        /// <summary>
        /// Appends the callback parameter unless url is null, empty or already has one. Example:
        /// a?x=1 becomes a?x=1&amp;callback=Hub.data.records_reload, while "" comes back unchanged,
        /// so an empty next link stays empty.
        /// </summary>
        public string AddCallbackPara(string url)
        {
            if (!(string.IsNullOrEmpty(url) || url.Contains("&callback=")))
            {
                url += "&callback=Hub.data.records_reload";
            }
            return url;
        }
        #endregion


    }

    
    /// <summary>
    /// Plain field holder. Strings default to empty and the rate to 0, so unread fields are never
    /// null.
    /// </summary>
    public class TaobaoShop
    {
        public string ShopID = "";
        public string ShopNumID = "";
        public string ShopName = "";
        public string SellerName = "";
        public int SellerRate = 0;

    }
    
    /// <summary>
    /// Plain holder for one rating entry. The price and date are kept as text, and unset properties
    /// are null.
    /// </summary>
    public class RateItem
    {
        /// <summary>
        /// 交易ID
        /// </summary>
        string _tradeId;

        /// <summary>
        /// 买家
        /// </summary>
        string _displayUserNick;

        /// <summary>
        /// 商品标题
        /// </summary>
        string _auctionTitle;


        string _auctionLink;

        string _rateDate;

        string _auctionPrice;

        public string tradeId
        {
            get { return _tradeId; }
            set { _tradeId = value; }
        }

        public string displayUserNick
        {
            get { return _displayUserNick; }
            set { _displayUserNick = value; }
        }

        public string auctionTitle
        {
            get { return _auctionTitle; }
            set { _auctionTitle = value; }
        }

        public string auctionLink
        {
            get { return _auctionLink; }
            set { _auctionLink = value; }
        }


        public string rateDate
        {
            get { return _rateDate; }
            set { _rateDate = value; }
        }

        public string auctionPrice
        {
            get { return _auctionPrice; }
            set { _auctionPrice = value; }
        }
    }
    /// <summary>
    /// 淘宝交易记录辅助类
    /// </summary>
    public class TaobaoTradeHelper
    {

        /// <summary>
        /// 解析交易记录
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public List<TaobaoTrade> ParseTrades(string text)
        {
            List<TaobaoTrade> list = new List<TaobaoTrade>();
            string p = "<tr.*?</tr>";
            MatchCollection ms = Regex.Matches(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match lineMatch in ms)
            {
                p = "<td.*?</td>";

                MatchCollection tds = Regex.Matches(lineMatch.Value, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                
                if (tds.Count == 5)
                {
                    // 如果没有sku属性，单个商品
                    TaobaoTrade trade = new TaobaoTrade();
                    trade.Buyer = Regex.Replace(tds[0].Value, "<.*?>|\\s+", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    trade.Price = Convert.ToDouble(Regex.Replace(tds[1].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline).Replace("&yen;","").Trim());
                    trade.Amount = Convert.ToInt32(Regex.Replace(tds[2].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                    trade.TradeTime = Convert.ToDateTime(Regex.Replace(tds[3].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                    trade.Model = Regex.Replace(tds[4].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    list.Add(trade);
                }
                else if (tds.Count == 6)
                {
                    // Same six-cell handling as TmallTradeHelper.ParseTrades.
                    TaobaoTrade trade = new TaobaoTrade();
                    // 2011-02-05 去掉空格，兼容有套餐名或合并时间的情况
                    trade.Buyer = Regex.Replace(tds[0].Value, "<.*?>|\\s+", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    // 有可能取到手机专享文本
                    string price = Regex.Replace(tds[2].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline).Replace("&yen;", "").Trim();
                    double dPrice = 0;
                    double.TryParse(price, out dPrice);
                    trade.Price = dPrice;
                    trade.Amount = Convert.ToInt32(Regex.Replace(tds[3].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline));

                    trade.TradeTime = Convert.ToDateTime(Regex.Replace(tds[4].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                    //2011-04-29 信用评价列不再末尾，此时model是第6个
                    trade.Model = Regex.Replace(tds[5].Value, "<.*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    list.Add(trade);
                }

            }
            return list;
        }
        /// <summary>
        /// 获取总的交易记录数
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int GetTotalCount(string text)
        {
            // Same counter lookup as TmallTradeHelper.GetTotalCount, with 0 when the span is
            // missing.
            int count = 0;
            string p = "<span class=\"page-info\">共(\\d+)条";
            Match countMatch = Regex.Match(text, p, RegexOptions.IgnoreCase);
            if (countMatch.Success)
                count = Convert.ToInt32(countMatch.Groups[1].Value);
            return count;
        }

        public string GetTradeUrl(string productid,string sellerid, int page,bool ninetydays,DateTime start, DateTime end,string itemnumid)
        {
            // Builds the same URL as TmallTradeHelper.GetTradeUrl, with the same overflow limit on
            // the two times.
            int iStart = Convert.ToInt32(start.ToUnixTimeStamp());
            int iEnd = Convert.ToInt32(end.ToUnixTimeStamp());
            // 时间为Unix时间戳后面加3个0
            string sStart = iStart.ToString()+"000";
            string sEnd = iEnd.ToString()+"000";

            string sPara = @"http://tbskip.taobao.com/json/show_buyer_list.htm?item_id_str={0}&seller_id={1}&bid_page={2}&page_size=25&is_start={3}&item_type=b&ends={5}&starts={4}&item_id={6}&user_tag=&x_id=null&old_quantity=";
            sPara = string.Format(sPara, productid, sellerid, page, ninetydays.ToString().ToLower(), sStart, sEnd,itemnumid);
            return sPara;
        }


        /// <summary>
        /// 分析交易下一页的URL
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string GetNextPageUrl(string text)
        {
            // Same three-pattern search and suffix trimming as TmallTradeHelper.GetNextPageUrl; it
            // returns "" when no next link is found.
            string ret = "";
            string p = "<a href=\\\\\"([^\"']+)\\\\\" detail:params=\\\\\"[^\"']+\\\\\" class=\\\\\"[^\"']+ page-next\\\\\"><span>下一页</span></a>";
            Match match = Regex.Match(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
            {
                ret = match.Groups[1].Value;
                ret = ret.Replace("&amp;", "&");
            }
            else
            {
                p = "<a href=.*?\"(http://detailskip\\.taobao\\.com/json/show_buyer_list\\.htm\\?[^\"]+)\"[^<>]+><span>下一页</span></a>";
                match = Regex.Match(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                {
                    ret = match.Groups[1].Value;
                    ret = ret.Replace("&amp;", "&");
                }
                else
                {
                    p = "<a href=.*?\"(http://tbskip\\.taobao\\.com/json/show_buyer_list\\.htm\\?[^\"]+)\"[^<>]+><span>下一页</span></a>";
                    match = Regex.Match(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    ret = match.Groups[1].Value;
                    ret = ret.Replace("&amp;", "&");
                }
            }

            if (ret.EndsWith(",showBuyerList", StringComparison.CurrentCultureIgnoreCase))
            {
                ret = ret.Substring(0, ret.LastIndexOf(",showBuyerList", StringComparison.CurrentCultureIgnoreCase));
            }
            if (ret.EndsWith("\\", StringComparison.CurrentCultureIgnoreCase))
            {
                ret = ret.Substring(0, ret.LastIndexOf("\\", StringComparison.CurrentCultureIgnoreCase));
            }
            ret = AddCallbackPara(ret);
            return ret;
        }



        /// <summary>
        /// Same rule as TmallTradeHelper.AddCallbackPara.
        /// </summary>
        public string AddCallbackPara(string url)
        {
            if (!(string.IsNullOrEmpty(url) || url.Contains("&callback=")))
            {
                url += "&callback=Hub.data.records_reload";
            }
            return url;
        }


    }


    
}
