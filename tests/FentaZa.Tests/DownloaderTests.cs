/*
 * Exercises Downloader, WebCrawler, CookieHelper, IPHelper and WebClientEx against an in-process
 * LocalServer. Each test gives the server a handler and then checks what the server received.
 * Pages are GBK-encoded, so decoding them with the wrong encoding would show. Requests to outside
 * host names go through server.Proxy, so every request stays local.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using FentaZa.Common;
using Xunit;

namespace FentaZa.Tests
{
    public class DownloaderTests
    {
        /// <summary>
        /// This is the User-Agent the tests expect on every request, including when no browser
        /// value can be read.
        /// </summary>
        const string FixedUserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)";
        static readonly Encoding Gbk = LocalServer.Gbk;

        /// <summary>
        /// /gzip and /deflate compress their page, /cookies sets two cookies, /fail answers 500, and
        /// every other path echoes the request's Cookie header, content type and body.
        /// </summary>
        static LocalServer StartServer()
        {
            return new LocalServer((request, response) =>
            {
                string path = request.RawUrl;
                if (path.StartsWith("/fail"))
                {
                    response.StatusCode = 500;
                }
                else if (path.StartsWith("/gzip") || path.StartsWith("/deflate"))
                {
                    bool gzip = path.StartsWith("/gzip");
                    var compressed = new MemoryStream();
                    // The compressing stream is disposed before ToArray so that it flushes its
                    // last block; reading the bytes earlier would give a truncated body.
                    using (Stream stream = gzip ? (Stream)new GZipStream(compressed, CompressionMode.Compress) : new DeflateStream(compressed, CompressionMode.Compress))
                    {
                        byte[] page = Gbk.GetBytes("压缩的页面");
                        stream.Write(page, 0, page.Length);
                    }
                    response.AddHeader("Content-Encoding", gzip ? "gzip" : "deflate");
                    byte[] bytes = compressed.ToArray();
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    if (path.StartsWith("/cookies"))
                    {
                        // The first cookie's expires value contains a comma, so two separate
                        // cookies must still come out of the response. path=/ makes the client
                        // send both back for any path.
                        response.Headers.Add("Set-Cookie", "sid=abc; path=/; expires=Wed, 09 Jun 2027 10:18:14 GMT");
                        response.Headers.Add("Set-Cookie", "theme=dark; path=/");
                    }
                    // Echoing the Cookie header, the content type and the body lets a test see
                    // what the client sent by reading the page it gets back.
                    LocalServer.Send(response, string.Format("cookie[{0}] type[{1}] body[{2}]", request.Headers["Cookie"], request.Headers["Content-Type"], request.Text(Gbk)), Gbk);
                }
            });
        }

        [Fact]
        public void DownloadsPagesDecompressedInTheCallersEncoding()
        {
            using (LocalServer server = StartServer())
            {
                var downloader = new Downloader();
                // One call checks decompression and GBK decoding. The recorded request then shows
                // the fixed User-Agent, the URL itself as Referer, and gzip, deflate as
                // Accept-Encoding.
                Assert.Equal("压缩的页面", downloader.DownloadUrl(server.Url + "gzip", Gbk, null));
                LocalServer.Request request = server.Next();
                Assert.Equal(FixedUserAgent, request.Headers["User-Agent"]);
                Assert.Equal(server.Url + "gzip", request.Headers["Referer"]);
                Assert.Equal("gzip, deflate", request.Headers["Accept-Encoding"]);

                Assert.Equal("压缩的页面", downloader.DownloadUrl(server.Url + "deflate", Gbk, new CookieContainer(), null));
                Assert.Equal("压缩的页面", downloader.DownloadUrl(server.Url + "deflate", Gbk, new CookieCollection(), null));
                Assert.Equal("压缩的页面", new WebCrawler().CrawlUrl(server.Url + "gzip", Gbk, null));
            }
        }

        [Fact]
        public void CookieContainerSendsAndTakesBackCookies()
        {
            using (LocalServer server = StartServer())
            {
                var cookies = new CookieContainer();
                var crawler = new WebCrawler();
                crawler.CrawlUrl(server.Url + "cookies", Gbk, null, cookies);
                // Cookies from the response are stored in the caller's container under the
                // server's URI, and are sent back with the next page request and with PostData.
                Assert.Equal("abc", cookies.GetCookies(new Uri(server.Url))["sid"].Value);

                string page = crawler.CrawlUrl(server.Url + "page", Gbk, null, cookies);
                Assert.Contains("sid=abc", page);
                Assert.Contains("theme=dark", page);

                // PostData sends the form body in the caller's encoding, and the content type
                // names that charset through Gbk.HeaderName.
                string posted = crawler.PostData(server.Url + "post", Gbk, cookies, "q=雨伞", null);
                Assert.Contains("body[q=雨伞]", posted);
                Assert.Contains("type[application/x-www-form-urlencoded; charset=" + Gbk.HeaderName + "]", posted);
                Assert.Contains("sid=abc", posted);
            }
        }

        [Fact]
        public void CookieCollectionSendsAndTakesBackCookies()
        {
            using (LocalServer server = StartServer())
            {
                var cookies = new CookieCollection();
                // A cookie added beforehand is sent with the request, and the response's cookies
                // are added to the same collection along with their path.
                cookies.Add(new Cookie("given", "1", "/", "127.0.0.1"));
                var downloader = new Downloader();
                string page = downloader.DownloadUrl(server.Url + "cookies", Gbk, cookies, null);
                Assert.Contains("cookie[given=1]", page);
                Assert.Equal("abc", cookies["sid"].Value);
                Assert.Equal("/", cookies["sid"].Path);
                Assert.Equal("dark", cookies["theme"].Value);

                string posted = downloader.PostData(server.Url + "cookies", Gbk, cookies, "a=1&b=淘宝", null);
                // Cookies are sent in the order they entered the collection. The count stays 3
                // after /cookies sets sid and theme again, so setting a cookie again does not add
                // a duplicate.
                Assert.Contains("cookie[given=1; sid=abc; theme=dark]", posted);
                Assert.Contains("body[a=1&b=淘宝]", posted);
                Assert.Equal(3, cookies.Count);
            }
        }

        [Fact]
        public void ParsesSetCookieHeadersWithDomainAndExpiresComma()
        {
            var headers = new WebHeaderCollection();
            // Two Set-Cookie values in one WebHeaderCollection read back joined by a comma, which
            // is the form ParseCookies splits.
            headers.Add("Set-Cookie", "a=1=2; Path=/x; Expires=Wed, 09 Jun 2027 10:18:14 GMT; HttpOnly");
            headers.Add("Set-Cookie", "b=; Domain=.shop.example");
            CookieCollection cookies = CookieHelper.ParseCookies(headers);

            Assert.Equal(2, cookies.Count);
            // The value is cut at the first '='; only Path and Domain are kept, an empty value is
            // allowed, and the domain keeps its leading dot.
            Assert.Equal("1=2", cookies["a"].Value);
            Assert.Equal("/x", cookies["a"].Path);
            Assert.Equal("", cookies["b"].Value);
            Assert.Equal(".shop.example", cookies["b"].Domain);
            Assert.Empty(CookieHelper.ParseCookies(new WebHeaderCollection()));
            Assert.Equal("", CookieHelper.GetHeaderString(new CookieCollection()));
        }

        [Fact]
        public void FailedDownloadIsLoggedWithItsContextThenRethrownOrFalse()
        {
            using (LocalServer server = StartServer())
            {
                string url = server.Url + "fail";
                var downloader = new Downloader();
                // A 500 answer makes DownloadUrl write one exception log, with the URL, Referer
                // and UserAgent context lines, and then rethrow the WebException; Next() takes
                // that request off the server's record.
                string[] logs = CommonTests.NewLogs("log/exception", () => Assert.Throws<WebException>(() => downloader.DownloadUrl(url, Gbk, null)));
                string log = File.ReadAllText(logs.Single(), Encoding.Default);
                Assert.Contains(url, log);
                Assert.Contains("Referer: " + url, log);
                Assert.Contains("UserAgent: " + FixedUserAgent, log);
                Assert.Contains("System.Net.WebException", log);
                server.Next();

                string text = null;
                // TryDownload returns false with empty text instead of throwing, and leaves three
                // new exception logs behind.
                logs = CommonTests.NewLogs("log/exception", () => Assert.False(downloader.TryDownload(url, Gbk, new CookieContainer(), null, out text)));
                Assert.Equal("", text);
                Assert.Equal(3, logs.Length);
                Assert.False(downloader.TryDownload(url, Gbk, new CookieCollection(), null, out text));
                Assert.Equal("", new WebCrawler().TryDownload(url, Gbk, null));
                Assert.Throws<WebException>(() => downloader.PostData(url, Gbk, new CookieCollection(), "a=1", null));
                // Two attempts for each of the three TryDownload calls, plus the DownloadUrl and
                // the PostData, make eight requests to /fail. One was already taken by Next(), so
                // 7 remain.
                Assert.Equal(7, server.Count);

                Assert.Throws<UriFormatException>(() => downloader.DownloadUrl("not a url", Gbk, null));
            }
        }

        [Fact]
        public void TryDownloadRetriesOnce()
        {
            int calls = 0;
            using (var server = new LocalServer((request, response) =>
            {
                // Only the first request gets 503; Interlocked keeps the count right if requests
                // arrive on different threads.
                if (Interlocked.Increment(ref calls) == 1)
                    response.StatusCode = 503;
                else
                    LocalServer.Send(response, "second try", Gbk);
            }))
            {
                string text;
                // A true result with the second page's text and exactly two requests means one
                // retry and no third attempt.
                Assert.True(new Downloader().TryDownload(server.Url, Gbk, new CookieContainer(), null, out text));
                Assert.Equal("second try", text);
                Assert.Equal(2, calls);
            }
        }

        [Fact]
        public void WithoutInternetExplorerTheFixedUserAgentIsSent()
        {
            // Mono's WebBrowser has no engine of IE's: asking for it makes the control fail, as
            // on a machine without Internet Explorer.
            string engine = Environment.GetEnvironmentVariable("MONO_BROWSER_ENGINE");
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "ie");
            try
            {
                var downloader = new Downloader();
                // GetIeUserAgent must not throw when the browser control fails, and later
                // downloads still send the fixed User-Agent.
                downloader.GetIeUserAgent();
                using (LocalServer server = StartServer())
                {
                    downloader.DownloadUrl(server.Url + "page", Gbk, null);
                    Assert.Equal(FixedUserAgent, server.Next().Headers["User-Agent"]);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", engine);
            }
        }

        [Fact]
        public void FindsThePublicIpWithTheSecondPageAsFallback()
        {
            string searchPage = "<script>var a = 'http://log.example/x?ip=203.0.113.7&t=1';</script>";
            using (var server = new LocalServer((request, response) =>
            {
                // Requests that come through the proxy carry absolute URLs, so RawUrl starts with
                // the scheme and the host.
                if (request.RawUrl.StartsWith("http://s.taobao.com/search?"))
                    LocalServer.Send(response, searchPage, Gbk);
                else if (request.RawUrl.StartsWith("http://www.ip.cn"))
                    LocalServer.Send(response, "<p>当前 IP：<code>198.51.100.2</code></p>", Encoding.UTF8);
                else
                    response.StatusCode = 404;
            }))
            {
                var helper = new IPHelper(server.Proxy);
                // The address is read from the ip= query parameter in the search page's script. A
                // count of 1 shows that the second page is not fetched when the first one works.
                Assert.Equal("203.0.113.7", helper.GetMyIp());
                Assert.Equal(1, server.Count);

                // Once the search page has no address, GetMyIp falls back to the second page, and
                // GetMyIPFromTaobao on its own returns an empty string.
                searchPage = "<p>no address</p>";
                Assert.Equal("198.51.100.2", helper.GetMyIp());
                Assert.Equal("198.51.100.2", helper.GetMyIpFromIPDOTCN());
                Assert.Equal("", helper.GetMyIPFromTaobao());
            }
        }

        [Fact]
        public void WebClientExGivesUpAfterItsTimeout()
        {
            var release = new ManualResetEvent(false);
            using (var server = new LocalServer((request, response) =>
            {
                if (request.RawUrl == "/slow")
                    release.WaitOne(20000);
                LocalServer.Send(response, "quick", Encoding.UTF8);
            }))
            {
                try
                {
                    // The default timeout lets the quick page through; with 300 ms, the slow
                    // route's wait ends in a WebException whose Status is Timeout.
                    Assert.Equal("quick", new WebClientEx().DownloadString(server.Url));
                    var error = Assert.Throws<WebException>(() => new WebClientEx(300).DownloadString(server.Url + "slow"));
                    Assert.Equal(WebExceptionStatus.Timeout, error.Status);
                }
                finally
                {
                    // Setting release in finally lets the blocked handler return at once instead
                    // of waiting out its 20 seconds.
                    release.Set();
                }
            }
        }
    }
}
