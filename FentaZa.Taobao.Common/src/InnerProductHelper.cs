/*
 * Downloads a seller's product list page by page, opens each product's edit page to read its code,
 * name, price and amount, and hands each result to the caller through callbacks. It also posts
 * quantity changes for one item and batch title and value changes for many. Both public download
 * methods follow the same path: DownloadProductIds gathers ids across all pages, GetProductDetail
 * parses each id, and Notify passes on each parsed product with a state label. Every request uses
 * the same proxy. Listing, edit and quantity requests share one cookie container, while the batch
 * update uses a separate cookie collection.
 */
using System;
using System.Text.RegularExpressions;
using FentaZa.Common;
using System.Net;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;

namespace FentaZa.Taobao.Common
{
    public class InnerProductHelper
    {
        /// <summary>
        /// Either callback may be null; Notify and SetMessage then drop the call, so the downloads
        /// work without a listener.
        /// </summary>
        NotifyCallback _notify;
        SetMessageCallback _setMessage;
        /// <summary>
        /// Session cookies for the listing pages, the edit pages and UpdateSingleNum.
        /// </summary>
        CookieContainer _cookies;
        /// <summary>
        /// Used only by UpdateGoodsInfo, together with the e-shop encoding.
        /// </summary>
        CookieCollection _eshopCookies;
        IWebProxy _proxy;
        public InnerProductHelper( NotifyCallback notify, SetMessageCallback setMessage, CookieContainer cookies, CookieCollection eshopCookies, IWebProxy proxy)
        {
            _notify = notify;
            _setMessage = setMessage;
            _cookies = cookies;
            _proxy = proxy;
            _eshopCookies = eshopCookies;
        }
        #region Products

        /// <summary>
        /// Expects url to already contain a query string, because later pages are fetched by
        /// appending "&amp;page=N". All ids are collected before any detail page is fetched.
        /// Products whose page fails to parse are skipped and produce no notification.
        /// </summary>
        public void DownloadProducts(string url)
        {
            StringCollection sc = new StringCollection();
            int current_page = 1;
            int max_page = 1;

            this.SetMessage("正在下载出售中的宝贝");
            // The page counters come from the downloaded page itself, so each call overwrites
            // both. Example: if the first page reports max_page 3, pages 2 and 3 are fetched next.
            // A page without the counters resets both to 1, which ends the loop.
            DownloadProductIds(url, ref sc, out current_page, out max_page);
            while (current_page < max_page)
            {
                current_page++;
                string msg = string.Format("正在下载出售中的宝贝，第{0}页，共{1}页", current_page, max_page);
                this.SetMessage(msg);
                string pageUrl = url + "&page=" + current_page.ToString();
                DownloadProductIds(pageUrl, ref sc, out current_page, out max_page);
            }
            int n = 0;
            // StringCollection keeps duplicates, so an id listed on two pages is fetched and
            // notified twice.
            foreach (string id in sc)
            {
                n++;
                string msg = string.Format("正在获取商品参数，第{0}个，共{1}个", n, sc.Count);
                this.SetMessage(msg);
                InnerProduct product = GetProductDetail(id);
                if (product != null)
                {
                    product.State = "出售中";
                    this.Notify(product);
                }
            }
        }

        /// <summary>
        /// Same flow as DownloadProducts. Only the progress texts and the State label written to
        /// each product differ.
        /// </summary>
        public void DownloadProductsInStock(string url)
        {
            StringCollection sc = new StringCollection();
            int current_page = 1;
            int max_page = 1;
            this.SetMessage("正在下载仓库里的宝贝");
            DownloadProductIds(url, ref sc, out current_page, out max_page);
            while(current_page<max_page)
            {
                current_page++;
                string msg = string.Format("正在下载仓库里的宝贝，第{0}页，共{1}页", current_page,max_page);
                this.SetMessage(msg);
                string pageUrl = url + "&page=" + current_page.ToString();
                DownloadProductIds(pageUrl,ref sc,out current_page,out max_page);
            }
            int n = 0;
            foreach (string id in sc)
            {
                n++;
                string msg = string.Format("正在获取商品参数，第{0}个，共{1}个", n, sc.Count);
                this.SetMessage(msg);
                InnerProduct product = GetProductDetail(id);
                if (product != null)
                {
                    product.State = "仓库";
                    this.Notify(product);
                }
            }
        }
        
        /// <summary>
        /// Appends every checkbox value that is 32 hex digits long to sc, across calls, and reads
        /// the two page counters from inline script variables.
        /// </summary>
        void DownloadProductIds(string url, ref StringCollection sc, out int current_page, out int max_page)
        {
            // Both counters start at 1, so a page lacking the script values reports a single page
            // and stops the caller's loop.
            current_page = max_page = 1;
            string text = "";
            Downloader downloader = new Downloader();
            downloader.TryDownload(url, TaobaoDefine.InnerEncoding, _cookies, _proxy, out text);
            // IgnoreCase also accepts upper-case hex digits in an id.
            string p = "<input type=\"checkbox\" class=\"selector\" name=\"selectedIds\" value=\"([a-f0-9]{32})\" ";
            foreach (Match m in Regex.Matches(text,p,RegexOptions.IgnoreCase))
                sc.Add(m.Groups[1].Value);
            p = "var current_page = (\\d+);";
            Match match = Regex.Match(text, p,RegexOptions.IgnoreCase);
            if (match.Success)
                current_page =  Convert.ToInt32(match.Groups[1].Value);
            // max_page may have any amount of whitespace before '=', while current_page needs
            // exactly one space.
            p = "var max_page\\s+= (\\d+);";
            match = Regex.Match(text, p,RegexOptions.IgnoreCase);
            if (match.Success)
                max_page =  Convert.ToInt32(match.Groups[1].Value);
        }

        /// <summary>
        /// Returns null when the edit page lacks the basic-info heading. Otherwise all four fields
        /// are filled, subject to the price and amount checks below.
        /// </summary>
        InnerProduct GetProductDetail(string id)
        {
            string url = string.Format("http://sell.taobao.com/auction/publish/edit.htm?id={0}&auto=false", id);
            string text = "";
            Downloader downloader = new Downloader();
            downloader.TryDownload(url, TaobaoDefine.InnerEncoding, _cookies, _proxy, out text);
            InnerProduct ret = new InnerProduct();
            ret.ProductID = id;
            if (!text.Contains("<h5>1. 宝贝基本信息</h5>"))
                return null;
            string p = "<input type=\"text\" class=\"text text-short\" maxLength=\"30\" name=\"_fma.pu._0.o\" value=\"(.*?)\"/>";
            Match match = Regex.Match(text, p, RegexOptions.IgnoreCase);
            // Code and name are not checked: an unmatched group's Value is an empty string, so a
            // missing field becomes "" rather than null.
            ret.Code = match.Groups[1].Value;
            // Singleline together with \s+ lets the quoted value sit after line breaks in the
            // markup.
            p = "name=\"_fma.pu._0.t\" maxLength=60 size=30  value=\\s+\"(.*?)\"\\s+/>";
            match = Regex.Match(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            ret.ProductName = match.Groups[1].Value;
            // The price capture accepts only digits and dots, and is read with Convert.ToDecimal.
            p = "<input type=\"text\" class=\"text text-short\" id=\"buynow\" onblur=\"fillSkuPrice\\(\\);\" maxLength=\"12\" size=\"12\" name=\"t\" value=\"([\\d\\.]+)\"\\s*?/>";
            match = Regex.Match(text, p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Price and amount have no such fallback: a page where either does not match is
            // skipped like one without the heading, so the download goes on with the next product.
            if (!match.Success)
                return null;
            ret.Price = Convert.ToDecimal(match.Groups[1].Value);
            p = "<input type=\"text\" class=\"text text-short\" name=\"_fma.pu._0.q\" value=\"(\\d+)\"  id=\"quantityId\"/>";
            match = Regex.Match(text, p, RegexOptions.IgnoreCase);
            if (!match.Success)
                return null;
            ret.Amount = Convert.ToInt32(match.Groups[1].Value);
            return ret;

        }

        /// <summary>
        /// Posts the new quantity for one item. goodsid fills both singleId and the goods_num key:
        /// id 42 with num 5 gives singleId=42&amp;singleIdNum=5&amp;goods_num:42=5. Any exception
        /// triggers one retry; a second failure is logged and returns false. True only means
        /// neither post threw.
        /// </summary>
        public bool UpdateSingleNum(string goodsid,int num)
        {
            Downloader d = new Downloader();
            string post = string.Format("banner=&page=1&orderField=0&orderBy=1&action=ViewPersonalSaleItemAction&singleId={0}&singleIdNum={1}&goods_num:{0}={1}&event_submit_do_add_quantity=保存",
                               goodsid, num);
            try
            {
                d.PostData("http://sell.taobao.com/auction/goods/goods_on_sale.htm", TaobaoDefine.InnerEncoding, _cookies, post, _proxy);
            }
            catch
            {
                try
                {
                    d.PostData("http://sell.taobao.com/auction/goods/goods_on_sale.htm", TaobaoDefine.InnerEncoding, _cookies, post, _proxy);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region Goods
        /// <summary>
        /// Builds one batch form. For each index i it adds selectIds, then title, skuId and value
        /// fields whose names start with the goods id. Example, id 7 and value 9.5:
        /// selectIds=7&amp;7title=…&amp;7skuId=7value&amp;7value=9.5&amp;. The loop runs to
        /// titles.Count, so goods and values need at least that many entries or indexing throws.
        /// </summary>
        public bool UpdateGoodsInfo(List<string> goods, List<string> titles, List<decimal> values)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("selectedSampleCatalogId=isOnSale&");
            for (int i = 0; i < titles.Count; i++)
            {
                sb.Append("selectIds=").Append(goods[i]).Append("&");
                // Only titles are URL-encoded. Ids and values are appended as they are, and the
                // decimal is formatted with the current culture.
                sb.Append(goods[i]).Append("title=").Append(UrlHelper.UrlEncode(titles[i], TaobaoDefine.EshopEncoding)).Append("&");
                sb.Append(goods[i]).Append("skuId=").Append(goods[i]).Append("value&");
                sb.Append(goods[i]).Append("value=").Append(values[i]).Append("&");
            }
            string post = sb.ToString().TrimEnd(' ', ',');
            Downloader d = new Downloader();
            // Same single retry and logging as UpdateSingleNum, but with the e-shop cookies and
            // encoding.
            try
            {
                d.PostData("http://eshop.alisoft.com/qbuilder/general/home/c2cBatchUpdateSample!batchUpdateSample.jspa", TaobaoDefine.EshopEncoding, _eshopCookies, post, _proxy);
            }
            catch
            {
                try
                {
                    d.PostData("http://eshop.alisoft.com/qbuilder/general/home/c2cBatchUpdateSample!batchUpdateSample.jspa", TaobaoDefine.EshopEncoding, _eshopCookies, post, _proxy);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Null-safe forwarder, so the download code never checks the callbacks itself.
        /// </summary>
        void SetMessage(string msg)
        {
            if (_setMessage != null)
                _setMessage(msg);
        }

        void Notify(object obj)
        {
            if (_notify != null)
                _notify(obj);
        }


    }

}
