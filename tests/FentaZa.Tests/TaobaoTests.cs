/*
 * Exercises the marketplace helpers against canned pages. Network helpers get a LocalServer as
 * their proxy, so each request arrives with its full marketplace URL in RawUrl, and the handler
 * picks a page by matching that URL or its query. Parsing helpers are given HTML text directly,
 * including fallback patterns used when the main markup is absent. Pages, bodies and query strings
 * are GBK, so handlers send with Gbk and decode with it too. Besides parsed values, the tests
 * check the progress messages, cookies, request counts and retries the helpers produce.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using FentaZa.Common;
using FentaZa.Taobao.Common;
using Xunit;

namespace FentaZa.Tests
{
    public class TaobaoTests
    {
        static readonly Encoding Gbk = LocalServer.Gbk;
        /// <summary>
        /// Fixed 32-character ids; IdGone gets no edit page and IdOdd's edit page has a non-numeric
        /// price, so neither is expected among the downloaded products.
        /// </summary>
        const string IdA = "0123456789abcdef0123456789abcdef";
        const string IdB = "fedcba9876543210fedcba9876543210";
        const string IdGone = "00000000000000000000000000000000";
        const string IdOdd = "11111111111111111111111111111111";

        /// <summary>
        /// Builds a listing page with one selectedIds checkbox per id, followed by a script
        /// declaring current_page and max_page; max_page is always 2, so every listing has two
        /// pages.
        /// </summary>
        static string ListingPage(int page, params string[] ids)
        {
            var sb = new StringBuilder();
            foreach (string id in ids)
                sb.AppendFormat("<input type=\"checkbox\" class=\"selector\" name=\"selectedIds\" value=\"{0}\" />\n", id);
            return sb.AppendFormat("<script>var current_page = {0};\nvar max_page  = 2;</script>", page).ToString();
        }

        /// <summary>
        /// Builds an edit page with code, name, price and amount inputs; the name's value sits on
        /// its own line after a break and its maxLength is unquoted, so parsing is tested against
        /// loose attribute formatting.
        /// </summary>
        static string EditPage(string code, string name, string price, string amount)
        {
            return "<h5>1. 宝贝基本信息</h5>\n"
                + "<input type=\"text\" class=\"text text-short\" maxLength=\"30\" name=\"_fma.pu._0.o\" value=\"" + code + "\"/>\n"
                + "<input type=\"text\" name=\"_fma.pu._0.t\" maxLength=60 size=30  value=\n  \"" + name + "\"\n  />\n"
                + "<input type=\"text\" class=\"text text-short\" id=\"buynow\" onblur=\"fillSkuPrice();\" maxLength=\"12\" size=\"12\" name=\"t\" value=\"" + price + "\" />\n"
                + "<input type=\"text\" class=\"text text-short\" name=\"_fma.pu._0.q\" value=\"" + amount + "\"  id=\"quantityId\"/>";
        }

        [Fact]
        public void DownloadsTheSellersProductsOnSaleAndInStock()
        {
            const string listing = "http://sell.taobao.com/auction/goods/goods_on_sale.htm?type=1";
            var cookieHeaders = new List<string>();
            // Serve runs on pool threads, so the Cookie header of each request is recorded under a
            // lock.
            using (var server = new LocalServer((request, response) =>
            {
                lock (cookieHeaders)
                    cookieHeaders.Add(request.Headers["Cookie"]);
                string url = request.RawUrl;
                string page;
                // Matches the whole proxied URL: page 1 lists IdOdd, IdA and IdGone, page 2 lists
                // IdB, and edit pages are matched by id with auto=false.
                if (url == listing)
                    page = ListingPage(1, IdOdd, IdA, IdGone);
                else if (url == listing + "&page=2")
                    page = ListingPage(2, IdB);
                else if (url.Contains("edit.htm?id=" + IdA + "&auto=false"))
                    page = EditPage("V134-狸花雨伞", "狸花雨伞 折叠", "39.90", "15");
                else if (url.Contains("edit.htm?id=" + IdB + "&auto=false"))
                    page = EditPage("V135", "晴雨伞", "12", "0");
                else if (url.Contains("edit.htm?id=" + IdOdd + "&auto=false"))
                    page = EditPage("V133", "旧伞", "面议", "1");
                else
                    page = "<p>no such item</p>";
                LocalServer.Send(response, page, Gbk);
            }))
            {
                var cookies = new CookieContainer();
                cookies.Add(new Cookie("_tb_token_", "t1", "/", "sell.taobao.com"));
                var products = new List<InnerProduct>();
                var messages = new List<string>();
                // Arguments: the product and message callbacks, a container holding only the
                // seller host's _tb_token_ cookie, an empty eshop collection, and the local proxy.
                var helper = new InnerProductHelper(p => products.Add((InnerProduct)p), messages.Add, cookies, new CookieCollection(), server.Proxy);

                helper.DownloadProducts(listing);
                // Four ids are listed across two pages, but only IdA and IdB come back, in listing
                // order: IdGone gets the no-such-item page and IdOdd's price is not a number.
                Assert.Equal(new[] { IdA, IdB }, products.Select(p => p.ProductID));
                InnerProduct first = products[0];
                Assert.Equal("V134-狸花雨伞", first.Code);
                Assert.Equal("狸花雨伞 折叠", first.ProductName);
                // The edit page's price text 39.90 becomes the decimal 39.90 and the amount text
                // 15 the integer 15.
                Assert.Equal(39.90m, first.Price);
                Assert.Equal(15, first.Amount);
                Assert.All(products, p => Assert.Equal("出售中", p.State));
                // One message for the first page, one for page 2 of 2, then one per listed id,
                // counting all four, so the total is taken before unusable items are dropped.
                Assert.Equal(new[] { "正在下载出售中的宝贝", "正在下载出售中的宝贝，第2页，共2页", "正在获取商品参数，第1个，共4个", "正在获取商品参数，第2个，共4个", "正在获取商品参数，第3个，共4个", "正在获取商品参数，第4个，共4个" }, messages);
                // Every request, listing and edit pages alike, carried exactly the one seller
                // cookie.
                Assert.All(cookieHeaders, c => Assert.Equal("_tb_token_=t1", c));

                products.Clear();
                messages.Clear();
                // The same listing with DownloadProductsInStock yields the same two products, but
                // marks them with the warehouse state and uses its own page message.
                helper.DownloadProductsInStock(listing);
                Assert.Equal(2, products.Count);
                Assert.All(products, p => Assert.Equal("仓库", p.State));
                Assert.Equal("正在下载仓库里的宝贝，第2页，共2页", messages[1]);
            }
        }

        [Fact]
        public void StockUpdateIsPostedAndRetriedOnce()
        {
            using (var server = new LocalServer((request, response) =>
            {
                // A body naming singleId=bad gets a 500; any other body gets ok.
                if (request.Text(Gbk).Contains("singleId=bad"))
                    response.StatusCode = 500;
                else
                    LocalServer.Send(response, "ok", Gbk);
            }))
            {
                // No product or message callback is passed, since the stock update uses neither.
                var helper = new InnerProductHelper(null, null, new CookieContainer(), new CookieCollection(), server.Proxy);
                Assert.True(helper.UpdateSingleNum("abc", 5));
                LocalServer.Request request = server.Next();
                Assert.Equal("POST", request.Method);
                // The update is a POST to the on-sale page itself, as RawUrl shows through the
                // proxy.
                Assert.Equal("http://sell.taobao.com/auction/goods/goods_on_sale.htm", request.RawUrl);
                // The body is decoded as GBK, and its tail repeats the id and number in three
                // fields before the save button's value.
                Assert.Contains("&singleId=abc&singleIdNum=5&goods_num:abc=5&event_submit_do_add_quantity=保存", request.Text(Gbk));

                // A failing post makes UpdateSingleNum return false instead of throwing.
                Assert.False(helper.UpdateSingleNum("bad", 1));
                // Next already removed the first request, so a Count of 2 means the failing update
                // was posted twice: one try and one retry.
                Assert.Equal(2, server.Count);
            }
        }

        [Fact]
        public void TitlesAndPricesArePostedWithTheEshopCookies()
        {
            using (var server = new LocalServer((request, response) => LocalServer.Send(response, "ok", Gbk)))
            {
                var eshopCookies = new CookieCollection();
                eshopCookies.Add(new Cookie("eshop", "e1", "/", "eshop.alisoft.com"));
                // The cookie container is empty here, so any cookie on the request must come from
                // the eshop collection.
                var helper = new InnerProductHelper(null, null, new CookieContainer(), eshopCookies, server.Proxy);
                // The second title contains & and the first a space and Chinese text, so both must
                // arrive URL-encoded in GBK.
                Assert.True(helper.UpdateGoodsInfo(new List<string> { "g1", "g2" }, new List<string> { "雨伞 新款", "b&c" }, new List<decimal> { 9.5m, 10m }));

                LocalServer.Request request = server.Next();
                // The request goes to the eshop host, and its Cookie header holds only the eshop
                // cookie.
                Assert.Equal("http://eshop.alisoft.com/qbuilder/general/home/c2cBatchUpdateSample!batchUpdateSample.jspa", request.RawUrl);
                Assert.Equal("eshop=e1", request.Headers["Cookie"]);
                // Per id, the body has selectIds, a title, a skuId that names the value field, and
                // the price without trailing zeros (9.5m gives 9.5, 10m gives 10); every pair ends
                // in &, including the last.
                Assert.Equal("selectedSampleCatalogId=isOnSale&selectIds=g1&g1title=" + HttpUtility.UrlEncode("雨伞 新款", Gbk)
                    + "&g1skuId=g1value&g1value=9.5&selectIds=g2&g2title=b%26c&g2skuId=g2value&g2value=10&", request.Text(Gbk));
            }
        }

        [Fact]
        public void OemSettingsRoundTripThroughXml()
        {
            // OEMInfo.Current returns the same instance on each read.
            Assert.Same(OEMInfo.Current, OEMInfo.Current);
            var info = new OEMInfo { Id = "7", SoftName = "助手", HomePage = "http://a.example/", UpdateUrl = "u", HelpUrl = "h", ShopUrl = "s", Company = "c", Wangwang = "w" };
            var serializer = new XmlSerializer(typeof(OEMInfo));
            var text = new StringWriter();
            // Serializes to XML text and reads it back; all eight string fields must survive
            // unchanged.
            serializer.Serialize(text, info);
            var back = (OEMInfo)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(new[] { "7", "助手", "http://a.example/", "u", "h", "s", "c", "w" },
                new[] { back.Id, back.SoftName, back.HomePage, back.UpdateUrl, back.HelpUrl, back.ShopUrl, back.Company, back.Wangwang });
        }

        [Fact]
        public void SearchCountsComeFromTheSearchPages()
        {
            // Hit-count texts per keyword; 1.5万 is expected to come back as 15000 (1.5 × 10000)
            // and 321 as 321.
            var counts = new Dictionary<string, string> { { "雨伞", "1.5万" }, { "伞", "321" } };
            using (var server = new LocalServer((request, response) =>
            {
                // The keyword is decoded with GBK; a keyword missing from the table gets a 500.
                var query = HttpUtility.ParseQueryString(new Uri(request.RawUrl).Query, Gbk);
                string count;
                if (!counts.TryGetValue(query["q"], out count))
                    response.StatusCode = 500;
                else if (query["style"] == "list")
                    LocalServer.Send(response, "<div class=\"b2c-icon\"><a class=\"mall-icon\" href=\"1\"></a></div><div class=\"b2c-icon\"><a class=\"mall-icon\" href=\"2\"></a></div>", Gbk);
                else
                    LocalServer.Send(response, "<script>g_page_config = {\"mods\":{\"nav\":{\"data\":{\"breadcrumbs\":{\"baobeiTotalHit\":\"" + count + "\"}}}}};\n</script>", Gbk);
            }))
            {
                Assert.Equal(15000, SearchHelper.GetSearchResultCount("雨伞", server.Proxy));
                Assert.Equal(321, SearchHelper.GetSearchResultCount("伞", server.Proxy));
                Assert.Equal(2, SearchHelper.GetSearchMallResultCount("雨伞", server.Proxy));
                // The URL builders are checked by prefix and by fragment only, without the server.
                Assert.StartsWith("http://s.taobao.com/search?q=%d3%ea%c9%a1&commend=all", SearchHelper.GetSearchUrl("雨伞"));
                Assert.Contains("&style=list&s=0", SearchHelper.GetSearchUrlByList("雨伞"));
                Assert.StartsWith("http://s.taobao.com/search?q=%d3%ea%c9%a1&keyword=", SearchHelper.GetRelWordsUrl("雨伞"));
            }
        }

        [Fact]
        public void FailedSearchGivesZeroAndIsLogged()
        {
            using (var server = new LocalServer((request, response) => response.StatusCode = 500))
            {
                // The handler always answers 500, so the count is 0; NewLogs is expected to yield
                // one log file, whose text, read with the default encoding, names the keyword.
                string[] logs = CommonTests.NewLogs("log", () => Assert.Equal(0, SearchHelper.GetSearchResultCount("鞋", server.Proxy)));
                Assert.Contains("关键词=鞋", File.ReadAllText(logs.Single(), Encoding.Default));
                Assert.Equal(0, SearchHelper.GetSearchMallResultCount("鞋", server.Proxy));
                // Two failing calls produced four requests in all.
                Assert.Equal(4, server.Count);
            }
        }

        [Fact]
        public void ReadsAnItemPage()
        {
            // The sample page lives in the example project, five directory levels above the test
            // output folder.
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "example", "FentaZa.Example", "sample-item.html"));
            // Parsing text needs no network, so no proxy is given.
            TaobaoProductDetail product = new TaobaoProductDetailHelper(null).GetProduct(text);
            Assert.Equal("520012345678", product.ProductID);
            Assert.Equal("520012345678", product.ItemNumID);
            Assert.Equal("1234567", product.SellerID);
            Assert.Equal("狸花小铺", product.SellerName);
            Assert.Equal("浙江 杭州", product.Location);
            Assert.Equal("http://img.example/bao/uploaded/umbrella_400x400.jpg", product.ImgUrl);
            Assert.Equal(1536, product.SellerRate);
            Assert.Equal("折叠晴雨伞 狸花猫图案", product.ProductName);
            Assert.Equal(39.90m, product.Price);
            Assert.Equal(86, product.SoldCount);
            Assert.Equal(86, product.TotalSoldCount);
            Assert.Equal(1203, product.Favorite);
            // Start and end times are read from the page down to the second, one week apart.
            Assert.Equal(new DateTime(2014, 3, 1, 10, 20, 30), product.StartTime);
            Assert.Equal(new DateTime(2014, 3, 8, 10, 20, 30), product.EndTime);
            Assert.Equal(new[] { 4.9m, 4.8m, 4.7m }, new[] { product.Mark1, product.Mark2, product.Mark3 });
            // The good rate is a percentage such as 99.87, not a fraction.
            Assert.Equal(99.87m, product.GoodRate);
            Assert.Equal("消保", product.Service);
            Assert.Equal("http://detailskip.taobao.com/json/show_buyer_list.htm?item_id=520012345678&seller_num_id=1234567", product.BuyerListUrl);
        }

        [Fact]
        public void ItemPageFallbackPatterns()
        {
            // Text without the main markup, so each field must come from a fallback pattern: the
            // JSON itemId, sellerId, a URL-encoded data-nick, a price range, the 累积售出 total, the
            // fav-num count, a score and a 服务 entry.
            string text = "{\"itemId\":\"777\",\"title\":\" 雨伞 \"} <a>sellerId=42</a>"
                + "<span class=\"J_WangWang wangwang\" data-nick=\"%E7%8B%B8%E8%8A%B1\" />"
                + "<em class=\"tb-rmb-num\">12.50 - 30.00</em><span>累积售出：</span><em>9</em>件"
                + "<span class=\"fav-num\">(15人收藏)</span><em>4.9分</em></span>"
                + "<dt>服务：</dt><dd>七天退换</dd>"
                + "<a href=\"http://tbskip.taobao.com/json/show_buyer_list.htm?id=1,showBuyerList\">";
            TaobaoProductDetail product = new TaobaoProductDetailHelper(null).GetProduct(text);
            Assert.Equal("777", product.ProductID);
            Assert.Equal("777", product.ItemNumID);
            Assert.Equal("42", product.SellerID);
            // The data-nick attribute is URL-decoded to give the seller name.
            Assert.Equal("狸花", product.SellerName);
            // The JSON title is trimmed.
            Assert.Equal("雨伞", product.ProductName);
            // A price range gives its low end, 12.50.
            Assert.Equal(12.50m, product.Price);
            // Only the cumulative total is present, so SoldCount stays 0 while TotalSoldCount
            // reads 9.
            Assert.Equal(0, product.SoldCount);
            Assert.Equal(9, product.TotalSoldCount);
            Assert.Equal(15, product.Favorite);
            // Missing times give MinValue for the start and MaxValue for the end.
            Assert.Equal(DateTime.MinValue, product.StartTime);
            Assert.Equal(DateTime.MaxValue, product.EndTime);
            // A lone 4.9分 score does not fill Mark1, and the 服务 entry in this text still leaves
            // Service empty.
            Assert.Equal(0m, product.Mark1);
            Assert.Equal("", product.Service);
            // The ,showBuyerList suffix is cut off the buyer-list URL.
            Assert.Equal("http://tbskip.taobao.com/json/show_buyer_list.htm?id=1", product.BuyerListUrl);
            Assert.Equal("", product.Location);

            var helper = new TaobaoProductDetailHelper(null);
            // The getters take no text, so they are called after GetProduct on the same instance;
            // when both itemId forms appear, the first match, 5, is expected rather than the later
            // quoted 6.
            helper.GetProduct("itemId:\"5\" \"itemId\":\"6\" userNumId=8 掌柜：小铺</a> <input type=\"hidden\" name=\"title\" value=\"伞\" />");
            Assert.Equal("5", helper.GetItemNumID());
            // userNumId, 掌柜： and a hidden title input are further fallbacks for seller id, seller
            // name and product name.
            Assert.Equal("8", helper.GetSellerID());
            Assert.Equal("小铺", helper.GetSellerName());
            Assert.Equal("伞", helper.GetProductName());
        }

        [Fact]
        public void VisitsAreReadFromTheCountPage()
        {
            using (var server = new LocalServer((request, response) =>
                LocalServer.Send(response, request.RawUrl.StartsWith("http://count.taobao.com/counter3?keys=ICVT_7_1") ? "var c={'ICVT_7_1':'3456'};" : "none", Gbk)))
            {
                var helper = new TaobaoProductDetailHelper(server.Proxy);
                // The value is read from the counter's reply and parsed as an integer.
                Assert.Equal(3456, helper.GetVisits("<script src=\"http://count.taobao.com/counter3?keys=ICVT_7_1\"></script>"));
                // An answer without the requested key gives 0.
                Assert.Equal(0, helper.GetVisits("<script src=\"http://count.taobao.com/counter3?keys=other\"></script>"));
                Assert.Equal(0, helper.GetVisits("<p>no counter</p>"));
                // Only two requests: text with no counter script gives 0 without contacting the
                // server.
                Assert.Equal(2, server.Count);
            }
        }

        [Fact]
        public void ShopCrawlerFollowsNextPageLinks()
        {
            using (var server = new LocalServer((request, response) =>
            {
                string page;
                // RawUrl is a path here because the crawler talks to the server directly, not
                // through a proxy.
                if (request.RawUrl == "/shop/list.htm")
                    page = "<a class=\"item-name\" href=\"http://item.example/?id=1&amp;s=1\"> 雨伞 </a><a class=\"item-name\" href=\"http://item.example/?id=2\">伞架</a>"
                        + "<a class=\"page\" href=\"/shop/list.htm?page=2&amp;x=1\">下一页</a>";
                else if (request.RawUrl == "/shop/list.htm?page=2&x=1")
                    page = "<a class=\"item-name\" href=\"http://item.example/?id=2\">伞架</a><a class=\"item-name\" href=\"http://item.example/?id=3\">雨衣</a>"
                        + "<a class=\"J_SearchAsync next\" href='list.htm?page=3'>下一页&gt;&gt;</a>";
                else if (request.RawUrl == "/shop/last.htm")
                    page = "<a class=\"item-name\" href=\"http://item.example/?id=4\">雨靴</a><a class=\"next\" href=\"#\">下一页</a>";
                else
                    page = "<p>没有更多</p>";
                LocalServer.Send(response, page, Gbk);
            }))
            {
                var messages = new List<string>();
                var crawler = new TaobaoShopCrawler(messages.Add, new CookieContainer());
                // last.htm's next link is #, pointing back to the same page; the walk runs in a
                // task with a 20-second limit so an endless loop fails the test instead of hanging
                // it.
                var walk = Task.Run(() => crawler.GetProducts(server.Url + "shop/last.htm", null));
                Assert.True(walk.Wait(20000), "a link back to the same page was followed without end");
                Assert.Equal(new[] { "雨靴" }, walk.Result.Select(p => p.Value));

                messages.Clear();
                // list.htm's next link contains &amp;, which must be unescaped to match page 2;
                // page 2's relative next link resolves against /shop/ to list.htm?page=3, which
                // falls through to a page with no items.
                List<KeyValuePair<string, string>> products = crawler.GetProducts(server.Url + "shop/list.htm", null);

                // id=2 appears on both pages but is kept once, &amp; in item links is unescaped,
                // and names are trimmed.
                Assert.Equal(new[] { "http://item.example/?id=1&s=1", "http://item.example/?id=2", "http://item.example/?id=3" }, products.Select(p => p.Key));
                Assert.Equal(new[] { "雨伞", "伞架", "雨衣" }, products.Select(p => p.Value));
                // Three pages are fetched, so a message is posted for the empty third page as
                // well.
                Assert.Equal(new[] { "正在获取店铺的在售商品，第1页", "正在获取店铺的在售商品，第2页", "正在获取店铺的在售商品，第3页" }, messages);
            }
        }

        [Fact]
        public void ReadsAShopPage()
        {
            // The shop name is expected from the title, with surrounding whitespace and the other
            // title parts removed; userId fills both shop ids, and the number after 卖家信用： gives
            // the seller rate.
            string text = "<title>\n\t首页-狸花小铺-淘宝网\n</title><script>var shop = { userId: '556677', };</script>"
                + "<input type=\"hidden\" name=\"seller_nickname\" value=\"狸花\" />"
                + "<span>卖家信用：</span> <a href=\"http://rate.taobao.com/user-rate-0123456789abcdef0123456789abcdef.htm\">321</a>"
                + "<a class=\"sort\" href='http://shop.example/search.htm?orderType=hotsell_desc'>按销量</a>"
                + "<a href='http://store.taobao.com/shop/view_shop.htm?user_number_id=556677'>店铺</a>";
            var helper = new TaobaoShopHelper(null);
            TaobaoShop shop = helper.GetShopInfo(text);
            Assert.Equal("556677", shop.ShopID);
            Assert.Equal("556677", shop.ShopNumID);
            Assert.Equal("狸花小铺", shop.ShopName);
            Assert.Equal("狸花", shop.SellerName);
            Assert.Equal(321, shop.SellerRate);
            Assert.Equal("http://shop.example/search.htm?orderType=hotsell_desc", helper.GetAllProductsUrl(text));
            Assert.Equal("http://store.taobao.com/shop/view_shop.htm?user_number_id=556677", helper.GetShopHomePage(text));

            // JSON fallback: shopId gives ShopNumID and name gives SellerName, while absent fields
            // give 0 or empty.
            TaobaoShop other = helper.GetShopInfo("{\"shopId\":\"889\", \"name\":\"小铺\"}");
            Assert.Equal("889", other.ShopNumID);
            Assert.Equal("小铺", other.SellerName);
            Assert.Equal(0, other.SellerRate);
            Assert.Equal("", other.ShopName);
            // With no match, GetAllProductsUrl gives null but GetShopHomePage gives an empty
            // string.
            Assert.Null(helper.GetAllProductsUrl(""));
            Assert.Equal("", helper.GetShopHomePage(""));
        }

        [Fact]
        public void FindsTheShopIdOfAChatName()
        {
            using (var server = new LocalServer((request, response) =>
                LocalServer.Send(response, HttpUtility.ParseQueryString(new Uri(request.RawUrl).Query, Gbk)["shop_nick"] == "狸花" ? "userId: '5566'," : "none", Gbk)))
            {
                var helper = new TaobaoShopHelper(server.Proxy);
                Assert.Equal("5566", helper.GetShopIdByWangwang("狸花"));
                // Next takes the first lookup's request; the second lookup gets text without
                // userId and yields an empty id.
                Assert.StartsWith("http://store.taobao.com/shop/view_shop.htm?asker=wangwang&shop_nick=", server.Next().RawUrl);
                Assert.Equal("", helper.GetShopIdByWangwang("别人"));
            }
        }

        /// <summary>
        /// The header row has only th cells; the first data row has five cells, the second six, and
        /// a two-cell row is expected to be skipped.
        /// </summary>
        const string TradeRows = "<table><tr><th>买家</th><th>价格</th></tr>"
            + "<tr><td>张 三</td><td>&yen;12.50</td><td>2</td><td>2014-03-01 10:20:30</td><td>颜色 红</td></tr>"
            + "<tr><td><span>李四</span></td><td>unused</td><td>手机专享</td><td>1</td><td>2014-03-02 08:00:00</td><td>蓝</td></tr>"
            + "<tr><td>only</td><td>two</td></tr></table>";

        [Fact]
        public void TaobaoTradeRowsOfFiveAndSixCells()
        {
            // Parsing is pure text work, so no server is involved.
            List<TaobaoTrade> trades = new TaobaoTradeHelper().ParseTrades(TradeRows);
            Assert.Equal(2, trades.Count);
            // Spaces inside the buyer name are removed and &yen; is stripped before the price is
            // parsed.
            Assert.Equal("张三", trades[0].Buyer);
            Assert.Equal(12.5, trades[0].Price);
            Assert.Equal(2, trades[0].Amount);
            Assert.Equal(new DateTime(2014, 3, 1, 10, 20, 30), trades[0].TradeTime);
            Assert.Equal("颜色 红", trades[0].Model);
            // Markup inside a cell is dropped, leaving the bare buyer name.
            Assert.Equal("李四", trades[1].Buyer);
            // In the six-cell row the price is expected to be 0, with amount, time and model taken
            // from the last three cells.
            Assert.Equal(0, trades[1].Price);
            Assert.Equal(1, trades[1].Amount);
            Assert.Equal("蓝", trades[1].Model);
        }

        [Fact]
        public void TmallTradeRowsOfFiveAndSixCells()
        {
            // Rewrites the first data row into the Tmall order (buyer, model, amount, a tag cell,
            // time) while keeping the six-cell second row.
            string rows = TradeRows.Replace("<td>&yen;12.50</td><td>2</td><td>2014-03-01 10:20:30</td><td>颜色 红</td>", "<td>颜色 红</td><td>2</td><td>手机专享</td><td>2014-03-01 10:20:30</td>");
            List<TmallTrade> trades = new TmallTradeHelper().ParseTrades(rows);
            Assert.Equal(2, trades.Count);
            Assert.Equal("颜色 红", trades[0].Model);
            // Tmall rows carry no price, so Price stays 0.
            Assert.Equal(0, trades[0].Price);
            Assert.Equal(2, trades[0].Amount);
            Assert.Equal(new DateTime(2014, 3, 1, 10, 20, 30), trades[0].TradeTime);
            Assert.Equal("李四", trades[1].Buyer);
            Assert.Equal("蓝", trades[1].Model);
            // The Taobao parser meets the model text where it expects a price, so these rows
            // throw.
            Assert.Throws<FormatException>(() => new TaobaoTradeHelper().ParseTrades(rows));
        }

        [Fact]
        public void TradePagingUrlsAndCounts()
        {
            var taobao = new TaobaoTradeHelper();
            var tmall = new TmallTradeHelper();
            // The total comes from the number after 共 in the page-info span; without one, 0.
            Assert.Equal(86, taobao.GetTotalCount("<span class=\"page-info\">共86条"));
            Assert.Equal(0, tmall.GetTotalCount("<p></p>"));

            var start = new DateTime(2014, 3, 1);
            // Both helpers must build URLs with the same query fields, with page_size fixed at 25.
            foreach (string url in new[] { taobao.GetTradeUrl("p1", "s1", 2, true, start, start.AddDays(1), "n1"), tmall.GetTradeUrl("p1", "s1", 2, true, start, start.AddDays(1), "n1") })
            {
                var query = HttpUtility.ParseQueryString(new Uri(url).Query);
                Assert.Equal(new[] { "p1", "s1", "2", "25", "true", "n1" }, new[] { query["item_id_str"], query["seller_id"], query["bid_page"], query["page_size"], query["is_start"], query["item_id"] });
                // starts is start.ToUnixTimeStamp() times 1000, and ends is one day later: 24 ×
                // 3600 × 1000 = 86,400,000.
                Assert.Equal((long)start.ToUnixTimeStamp() * 1000, long.Parse(query["starts"]));
                Assert.Equal(86400000, long.Parse(query["ends"]) - long.Parse(query["starts"]));
            }

            // A next link inside a JSON string has backslash-escaped quotes and &amp;; the result
            // unescapes both and appends the records_reload callback.
            string escaped = "<a href=\\\"http://detailskip.taobao.com/json/show_buyer_list.htm?bid_page=2&amp;x=1\\\" detail:params=\\\"a,showBuyerList\\\" class=\\\"J_Page page-next\\\"><span>下一页</span></a>";
            Assert.Equal("http://detailskip.taobao.com/json/show_buyer_list.htm?bid_page=2&x=1&callback=Hub.data.records_reload", taobao.GetNextPageUrl(escaped));
            // Plain form: the ,showBuyerList suffix is cut before the callback is appended.
            string plain = "<a href=\"http://tbskip.taobao.com/json/show_buyer_list.htm?bid_page=3,showBuyerList\" class=\"page-next\"><span>下一页</span></a>";
            Assert.Equal("http://tbskip.taobao.com/json/show_buyer_list.htm?bid_page=3&callback=Hub.data.records_reload", tmall.GetNextPageUrl(plain));
            // With no next link both helpers give an empty string.
            Assert.Equal("", taobao.GetNextPageUrl("<p>last page</p>"));
            Assert.Equal("", tmall.GetNextPageUrl("<p>last page</p>"));

            // Applying AddCallbackPara twice adds the callback only once, and a URL that already
            // has a callback parameter is left as it is.
            Assert.Equal("u?a=1&callback=Hub.data.records_reload", tmall.AddCallbackPara(tmall.AddCallbackPara("u?a=1")));
            Assert.Equal("u?a=1&callback=x", taobao.AddCallbackPara("u?a=1&callback=x"));
        }
    }
}
