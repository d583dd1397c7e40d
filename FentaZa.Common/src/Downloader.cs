/*
 * Fetches web pages over HTTP GET or POST with HttpWebRequest and returns the response body as
 * text decoded with the encoding the caller passes. The overloads differ mainly in how cookies
 * travel: a CookieContainer attached to the request, or a CookieCollection turned into a raw
 * Cookie header and then refilled from the response headers. Every request gets the same options:
 * the instance timeout, up to 10 redirects, no keep-alive, a Referer equal to the URL, and
 * gzip/deflate requested and decompressed by hand. The User-Agent comes from GetUserAgent, which
 * caches a browser-reported string in a static field and otherwise uses a fixed one. Failures are
 * logged with property snapshots of the service point, request and response, then rethrown;
 * TryDownload wraps this with one retry and a bool result.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace FentaZa.Common
{
    public class Downloader
    {
        /// <summary>
        /// Fixed User-Agent that GetUserAgent returns whenever no browser-derived value has been
        /// obtained.
        /// </summary>
        static string _useragent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)";
        /// <summary>
        /// Static, so one value serves every Downloader instance; while it stays empty, each
        /// GetUserAgent call tries the browser lookup again, including its 200 ms pause when a
        /// main-window control is found.
        /// </summary>
        static String _SysIeUserAgent = "";

        /// <summary>
        /// Milliseconds given to HttpWebRequest.Timeout on every request: 10 * 1000 = 10,000 ms, so
        /// getting the response or the request stream may take up to 10 seconds.
        /// </summary>
        int _timeout = 10 * 1000;

        #region build

        /// <summary>
        /// 构建下载器
        /// </summary>
        public Downloader() { }

        /// <summary>
        /// Makes at most two calls to the CookieContainer overload of DownloadUrl. A first failure
        /// of any kind, a timeout included, is dropped here without logging, because DownloadUrl
        /// has already logged it with context, and the same request is repeated. Only when the
        /// second attempt also throws is its exception logged again and false returned, with text
        /// left as "".
        /// </summary>
        public bool TryDownload(string url, Encoding encoding, CookieContainer cookies, IWebProxy proxy, out string text)
        {
            var result = true;
            text = "";
            try
            {
                text = DownloadUrl(url, encoding, cookies, proxy);
            }
            catch
            {
                // The second attempt uses identical arguments; the container may already hold
                // cookies the framework stored from the first attempt's response.
                try
                {
                    text = DownloadUrl(url, encoding, cookies, proxy);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same two-attempt pattern with the CookieCollection overload. That overload
        /// adds response cookies into the passed collection before it reads the body, so a retry
        /// after a read failure sends the cookies the first attempt added.
        /// </summary>
        public bool TryDownload(string url, Encoding encoding, CookieCollection cookies, IWebProxy proxy, out string text)
        {
            var result = true;
            text = "";
            try
            {
                text = DownloadUrl(url, encoding, cookies, proxy);
            }
            catch
            {
                try
                {
                    text = DownloadUrl(url, encoding, cookies, proxy);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 从IE获取User-Agent
        /// </summary>
        public void GetIeUserAgent()
        {
            // Loads about:blank in an unparented WinForms WebBrowser, reads
            // window.navigator.userAgent through late-bound calls, and stores the result in the
            // static _SysIeUserAgent. WebBrowser is an ActiveX control that needs an STA thread
            // with a message loop, which is why GetUserAgent runs this through Control.Invoke on
            // the main window's thread. Any exception is swallowed and the field keeps its earlier
            // value, so callers fall back to the fixed string.
            try
            {
                var wb = new WebBrowser();
                wb.Navigate("about:blank");
                // Navigation is completed through window messages, so messages are pumped until
                // IsBusy clears; there is no time limit on this wait.
                while (wb.IsBusy)
                    Application.DoEvents();
                // The DOM window is a COM object with no managed interface used here, so navigator
                // and userAgent are read by name with Type.InvokeMember and
                // BindingFlags.GetProperty.
                var window = wb.Document.Window.DomWindow;
                var windowType = window.GetType();
                var navigator = windowType.InvokeMember("navigator", BindingFlags.GetProperty, null, window, new object[] { });
                var navigatorType = navigator.GetType();
                var uaObj = navigatorType.InvokeMember("userAgent", BindingFlags.GetProperty, null, navigator, new object[] { });
                var useragent = uaObj.ToString();
                useragent = StringHelper.TrimWebHeaderBadChars(useragent);//去掉会引起ProtocolViolationException的字符,不管怎样先去了
                // The cleaned string is cached, so every later request uses it directly and the
                // lookup is not repeated.
                _SysIeUserAgent = useragent;
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Resolves the User-Agent in this order: the cached browser string, then a fresh lookup on
        /// the UI thread, then the fixed _useragent. When MyProcess.GetMainWindowHandle gives
        /// IntPtr.Zero, or Control.FromHandle finds no WinForms control for the handle, no lookup
        /// takes place and the fixed string is returned.
        /// </summary>
        private string GetUserAgent()
        {
            if (!string.IsNullOrEmpty(_SysIeUserAgent))
                return _SysIeUserAgent;
            var myprocessid = Process.GetCurrentProcess().Id;
            MyProcess mp = new MyProcess();
            IntPtr hwnd = mp.GetMainWindowHandle(myprocessid);
            if (hwnd != IntPtr.Zero)
            {
                var mc = Control.FromHandle(hwnd);
                if (mc != null)
                {
                    // Control.Invoke runs GetIeUserAgent on the thread that owns the window and
                    // blocks the caller until it returns; when the caller is already on that
                    // thread, it runs inline.
                    var notifyFunction = new NotifyCallback2(GetIeUserAgent);
                    mc.Invoke(notifyFunction);

                    // Pauses 200 ms before the static field is read again below.
                    Thread.Sleep(200);
                }
            }
            // Empty here means the lookup failed or was skipped, so the fixed string is used for
            // this request.
            if (string.IsNullOrEmpty(_SysIeUserAgent))
                return _useragent;
            else
                return _SysIeUserAgent;
        }

        #endregion

        #region 获取页面源

        /// <summary>
        /// 下载页面
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="encoding">页面编码</param>
        /// <param name="proxy">代理</param>
        /// <returns>页面源</returns>
        public string DownloadUrl(string url, Encoding encoding, IWebProxy proxy)
        {
            // Sends a GET request without cookie handling and returns the whole body decoded with
            // the given encoding. Any failure is logged with request and response context and
            // rethrown, so the caller must catch it; no TryDownload wrapper calls this overload.
            string text = null;

            // 声明请求网页的WebRequest
            HttpWebRequest request = null;
            // 声明由下载网页产生的WebResponse 
            HttpWebResponse response = null;

            // Declared outside the try so the finally block can close it wherever a failure
            // happens.
            Stream responseStream = null;

            try
            {
                //Create a new request to the above Url
                request = (HttpWebRequest)HttpWebRequest.Create(url);

                // Turns off the Expect: 100-continue handshake. The setting is made on the
                // ServicePoint, which requests to the same host share, so it also holds for later
                // requests there.
                request.ServicePoint.Expect100Continue = false;

                // Redirects are followed automatically for up to 10 hops; one more raises a
                // WebException, which the catch below logs and rethrows.
                request.AllowAutoRedirect = true;
                request.MaximumAutomaticRedirections = 10;
                // Sends Connection: close, so each call opens a fresh connection.
                request.KeepAlive = false;

                request.Timeout = this._timeout;
                request.Referer = url;
                // A null proxy makes the request connect directly instead of through the system
                // default proxy.
                request.Proxy = proxy;

                //设置User-Agent
                request.UserAgent = GetUserAgent();

                request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US, en, zh-CN, zh");
                // Compression is requested by hand rather than through AutomaticDecompression, so
                // the body is decompressed below after checking Content-Encoding.
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");

                using (response = (HttpWebResponse)request.GetResponse())
                {
                    responseStream = response.GetResponseStream();
                    // The header is lowercased, and a null becomes "", so the Contains checks
                    // below never see null and ignore case; for example "GZIP" becomes "gzip" and
                    // selects GZipStream.
                    string encodingString = response.ContentEncoding;
                    if (encodingString != null)
                        encodingString = encodingString.ToLower();
                    else
                        encodingString = "";

                    Stream stream = null;
                    // gzip is checked first and wins when both words appear; any other or empty
                    // encoding passes the bytes through a BufferedStream unchanged.
                    if (encodingString.Contains("gzip"))
                        stream = new GZipStream(responseStream, CompressionMode.Decompress);
                    else if (encodingString.Contains("deflate"))
                        stream = new DeflateStream(responseStream, CompressionMode.Decompress);
                    else
                        stream = new BufferedStream(responseStream);

                    // Create a IO stream reader for the above stream.
                    //当使用utf-8编码打开一个shift-jis的编码页面时，会错误，当前"はてな" 会变成：ã??ã?ï¼?
                    StreamReader readStream = new StreamReader(stream, encoding);

                    // Read the web page from the stream
                    text = readStream.ReadToEnd();

                    // Closing the reader closes the stream it wraps, and that in turn closes the
                    // response stream; the finally block then closes streams that are already
                    // closed.
                    readStream.Close();
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                // request is null if HttpWebRequest.Create threw, and response is null if
                // GetResponse threw. The ternary avoids dereferencing a null request, and
                // ReflectionHelper receives the nulls as they are.
                var hsp = ReflectionHelper.GetPropertyValues(request == null ? null : request.ServicePoint);
                var hreq = ReflectionHelper.GetPropertyValues(request);
                var hresp = ReflectionHelper.GetPropertyValues(response);
                Logger.LogException(new WithContextException(url, ex, hsp, hreq, hresp));
                // Rethrowing with throw; keeps the original exception and its stack trace for the
                // caller, after it has been logged here.
                throw;
            }
            finally
            {
                // Runs on success and on failure alike.
                if (responseStream != null)
                    responseStream.Close();
                if (response != null)
                    response.Close();
            }
            // Return the html source of above web page.
            return text;
        }

        /// <summary>
        /// 下载页面
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="encoding">页面编码</param>
        /// <param name="cookieContainer">cookie容器</param>
        /// <param name="proxy">代理</param>
        /// <returns>页面</returns>
        public string DownloadUrl(string url, Encoding encoding, CookieContainer cookieContainer, IWebProxy proxy)
        {
            // Does the same GET as the plain overload, but cookies live in cookieContainer: the
            // framework sends the cookies it holds for each URL and stores Set-Cookie headers from
            // every response, redirect hops included, back into that container. A null container
            // lets the request go out without cookies, then GetCookies below throws
            // NullReferenceException, which is logged and rethrown.
            string text = null;

            // 声明请求网页的WebRequest
            HttpWebRequest request = null;
            // 声明由下载网页产生的WebResponse 
            HttpWebResponse response = null;

            Stream responseStream = null;

            try
            {
                //Create a new request to the above Url
                request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.ServicePoint.Expect100Continue = false;

                request.AllowAutoRedirect = true;
                request.MaximumAutomaticRedirections = 10;
                request.KeepAlive = false;

                request.Timeout = this._timeout;
                request.Referer = url;
                request.Proxy = proxy;
                //设置User-Agent
                request.UserAgent = GetUserAgent();

                request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US, en, zh-CN, zh");
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                // Must be set before GetResponse for the framework to send and store cookies.
                request.CookieContainer = cookieContainer;

                using (response = (HttpWebResponse)request.GetResponse())
                {
                    // Replaces response.Cookies with every container cookie that matches
                    // request.RequestUri; RequestUri stays the URI first requested even after
                    // redirects, so matching uses that address.
                    response.Cookies = cookieContainer.GetCookies(request.RequestUri);

                    responseStream = response.GetResponseStream();
                    string encodingString = response.ContentEncoding;
                    if (encodingString != null)
                        encodingString = encodingString.ToLower();
                    else
                        encodingString = "";

                    Stream stream = null;
                    if (encodingString.Contains("gzip"))
                        stream = new GZipStream(responseStream, CompressionMode.Decompress);
                    else if (encodingString.Contains("deflate"))
                        stream = new DeflateStream(responseStream, CompressionMode.Decompress);
                    else
                        stream = new BufferedStream(responseStream);

                    // Create a IO stream reader for the above stream.
                    //当使用utf-8编码打开一个shift-jis的编码页面时，会错误，当前"はてな" 会变成：ã??ã?ï¼?
                    StreamReader readStream = new StreamReader(stream, encoding);

                    // Read the web page from the stream
                    text = readStream.ReadToEnd();

                    readStream.Close();
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                var hsp = ReflectionHelper.GetPropertyValues(request == null ? null : request.ServicePoint);
                var hreq = ReflectionHelper.GetPropertyValues(request);
                var hresp = ReflectionHelper.GetPropertyValues(response);
                Logger.LogException(new WithContextException(url, ex, hsp, hreq, hresp));
                throw;
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
                if (response != null)
                    response.Close();
            }

            // Return the html source of above web page.
            return text;
        }
        
        /// <summary>
        /// 下载页面
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="encoding">页面编码</param>
        /// <param name="cookies">cookie容器</param>
        /// <param name="proxy">代理</param>
        /// <returns>页面</returns>
        public string DownloadUrl(string url, Encoding encoding, CookieCollection cookies, IWebProxy proxy)
        {
            // Does the same GET as the plain overload, but cookies are sent as a header built by
            // CookieHelper.GetHeaderString, and the cookies CookieHelper.ParseCookies finds in the
            // response headers are added to the same collection, which the caller sees updated.
            // Because redirects are followed automatically, only the headers of the last response
            // are parsed.
            string text = null;

            // 声明请求网页的WebRequest
            HttpWebRequest request = null;
            // 声明由下载网页产生的WebResponse 
            HttpWebResponse response = null;

            Stream responseStream = null;

            try
            {
                //Create a new request to the above Url
                request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.ServicePoint.Expect100Continue = false;

                request.AllowAutoRedirect = true;
                request.MaximumAutomaticRedirections = 10;
                request.KeepAlive = false;

                request.Timeout = this._timeout;
                request.Referer = url;
                request.Proxy = proxy;

                //设置User-Agent
                request.UserAgent = GetUserAgent();

                request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US, en, zh-CN, zh");
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                var strCookie = CookieHelper.GetHeaderString(cookies);
                // A raw Cookie header is used because request.CookieContainer stays null, which
                // leaves the framework's own cookie handling off.
                request.Headers.Add("Cookie", strCookie);

                using (response = (HttpWebResponse)request.GetResponse())
                {
                    // CookieCollection.Add replaces a cookie with the same name, domain and path,
                    // so a refreshed value overwrites the old one instead of being stored twice.
                    // This runs before the body is read, so the cookies are kept even if reading
                    // fails.
                    foreach (Cookie cookie in CookieHelper.ParseCookies(response.Headers))
                        cookies.Add(cookie);

                    responseStream = response.GetResponseStream();
                    string encodingString = response.ContentEncoding;
                    if (encodingString != null)
                        encodingString = encodingString.ToLower();
                    else
                        encodingString = "";

                    Stream stream = null;
                    if (encodingString.Contains("gzip"))
                        stream = new GZipStream(responseStream, CompressionMode.Decompress);
                    else if (encodingString.Contains("deflate"))
                        stream = new DeflateStream(responseStream, CompressionMode.Decompress);
                    else
                        stream = new BufferedStream(responseStream);

                    // Create a IO stream reader for the above stream.
                    //当使用utf-8编码打开一个shift-jis的编码页面时，会错误，当前"はてな" 会变成：ã??ã?ï¼?
                    StreamReader readStream = new StreamReader(stream, encoding);

                    // Read the web page from the stream
                    text = readStream.ReadToEnd();

                    readStream.Close();
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                var hsp = ReflectionHelper.GetPropertyValues(request == null ? null : request.ServicePoint);
                var hreq = ReflectionHelper.GetPropertyValues(request);
                var hresp = ReflectionHelper.GetPropertyValues(response);
                Logger.LogException(new WithContextException(url, ex, hsp, hreq, hresp));
                throw;
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
                if (response != null)
                    response.Close();
            }
            // Return the html source of above web page.
            return text;
        }

        /// <summary>
        /// 发送POST请求并下载返回页面
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="encoding">页面编码</param>
        /// <param name="cookies">cookie容器</param>
        /// <param name="data">POST的数据</param>
        /// <param name="proxy">代理</param>
        /// <returns>页面</returns>
        public string PostData(string url, Encoding encoding, CookieCollection cookies, string data, IWebProxy proxy)
        {
            // Sends a POST with the same CookieCollection handling as the matching DownloadUrl
            // overload. data is not URL-encoded here, so it must already be form-encoded; it is
            // turned into bytes with the encoding named in the Content-Type charset, for example
            // Encoding.UTF8 gives "application/x-www-form-urlencoded; charset=utf-8". A null data
            // makes GetBytes throw, and that is logged and rethrown.
            string text = null;

            // 声明请求网页的WebRequest
            HttpWebRequest request = null;
            // 声明由下载网页产生的WebResponse 
            HttpWebResponse response = null;

            // Both streams are declared outside the try so the finally block can close whichever
            // one was opened.
            Stream requestStream = null;
            Stream responseStream = null;

            try
            {
                //Create a new request to the above Url
                request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.ServicePoint.Expect100Continue = false;

                request.AllowAutoRedirect = true;
                request.MaximumAutomaticRedirections = 10;
                request.KeepAlive = false;

                request.Timeout = this._timeout;
                request.Referer = url;
                request.Proxy = proxy;
                // Method, ContentType and headers must all be set before GetRequestStream, because
                // headers cannot be changed after it.
                request.Method = "POST";
                string contentType = string.Format("application/x-www-form-urlencoded; charset={0}", encoding.HeaderName);
                request.ContentType = contentType;

                request.UserAgent = GetUserAgent();
                request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US,en,zh-CN,zh");
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                var strCookie = CookieHelper.GetHeaderString(cookies);
                request.Headers.Add("Cookie", strCookie);

                // Opening the request stream connects to the server, so connection errors and
                // timeouts can surface here, before any response exists.
                requestStream = request.GetRequestStream();
                byte[] bytes = encoding.GetBytes(data);
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                // This response is not in a using block, unlike in the GET overloads; the finally
                // block is what closes it.
                response = (HttpWebResponse)request.GetResponse();
                // Response cookies are merged into the caller's collection before the body is
                // read.
                foreach (Cookie cookie in CookieHelper.ParseCookies(response.Headers))
                    cookies.Add(cookie);

                responseStream = response.GetResponseStream();

                string encodingString = response.ContentEncoding;
                if (encodingString != null)
                    encodingString = encodingString.ToLower();
                else
                    encodingString = "";

                Stream stream = null;
                if (encodingString.Contains("gzip"))
                    stream = new GZipStream(responseStream, CompressionMode.Decompress);
                else if (encodingString.Contains("deflate"))
                    stream = new DeflateStream(responseStream, CompressionMode.Decompress);
                else
                    stream = new BufferedStream(responseStream);

                // Create a IO stream reader for the above stream.
                //当使用utf-8编码打开一个shift-jis的编码页面时，会错误，当前"はてな" 会变成：ã??ã?ï¼?
                StreamReader readStream = new StreamReader(stream, encoding);

                // Read the web page from the stream
                text = readStream.ReadToEnd();

                stream.Close();
            }
            catch (Exception ex)
            {
                var hsp = ReflectionHelper.GetPropertyValues(request == null ? null : request.ServicePoint);
                var hreq = ReflectionHelper.GetPropertyValues(request);
                var hresp = ReflectionHelper.GetPropertyValues(response);
                Logger.LogException(new WithContextException(url, ex, hsp, hreq, hresp));
                throw;
            }
            finally
            {
                if (requestStream != null)
                    requestStream.Close();
                if (responseStream != null)
                    responseStream.Close();
                if (response != null)
                    response.Close();
            }
            // Return the html source of above web page.
            return text;
        }

        /// <summary>
        /// 发送POST请求并下载返回页面
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="encoding">页面编码</param>
        /// <param name="cookies">cookie容器</param>
        /// <param name="data">POST的数据</param>
        /// <param name="proxy">代理</param>
        /// <returns>页面</returns>
        public string PostData(string url, Encoding encoding, CookieContainer cookies, string data, IWebProxy proxy)
        {
            // Sends a POST whose cookies are sent and stored by the framework, as in the
            // CookieContainer GET overload; body, charset and headers are handled as in the
            // CookieCollection POST overload.
            string text = null;

            // 声明请求网页的WebRequest
            HttpWebRequest request = null;
            // 声明由下载网页产生的WebResponse 
            HttpWebResponse response = null;

            Stream requestStream = null;
            Stream responseStream = null;

            try
            {
                //Create a new request to the above Url
                request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.ServicePoint.Expect100Continue = false;

                request.AllowAutoRedirect = true;
                request.MaximumAutomaticRedirections = 10;
                request.KeepAlive = false;

                request.Timeout = this._timeout;
                request.Referer = url;
                request.Proxy = proxy;

                //设置User-Agent
                request.UserAgent = GetUserAgent();

                request.Method = "POST";
                string contentType = string.Format("application/x-www-form-urlencoded; charset={0}", encoding.HeaderName);
                request.ContentType = contentType;

                request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US, en, zh-CN, zh");
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                // Assigned before GetRequestStream so the framework attaches the container's
                // cookies to this POST and stores cookies from its response.
                request.CookieContainer = cookies;

                #region send data

                requestStream = request.GetRequestStream();
                byte[] bytes = encoding.GetBytes(data);
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                #endregion

                response = (HttpWebResponse)request.GetResponse();
                // Does the same replacement as in the CookieContainer GET overload; a null
                // container throws here after the request has been sent.
                response.Cookies = cookies.GetCookies(request.RequestUri);
                responseStream = response.GetResponseStream();

                string encodingString = response.ContentEncoding;
                if (encodingString != null)
                    encodingString = encodingString.ToLower();
                else
                    encodingString = "";

                Stream stream = null;
                if (encodingString.Contains("gzip"))
                    stream = new GZipStream(responseStream, CompressionMode.Decompress);
                else if (encodingString.Contains("deflate"))
                    stream = new DeflateStream(responseStream, CompressionMode.Decompress);
                else
                    stream = new BufferedStream(responseStream);

                // Create a IO stream reader for the above stream.
                //当使用utf-8编码打开一个shift-jis的编码页面时，会错误，当前"はてな" 会变成：ã??ã?ï¼?
                StreamReader readStream = new StreamReader(stream, encoding, true, 4096);

                // Read the web page from the stream
                text = readStream.ReadToEnd();

                // This reader is built with BOM detection and a 4096-character buffer. As with
                // StreamReader(stream, encoding) in the other overloads, a byte-order mark at the
                // start of the body overrides the given encoding.
                readStream.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                var hsp = ReflectionHelper.GetPropertyValues(request == null ? null : request.ServicePoint);
                var hreq = ReflectionHelper.GetPropertyValues(request);
                var hresp = ReflectionHelper.GetPropertyValues(response);
                Logger.LogException(new WithContextException(url, ex, hsp, hreq, hresp));
                throw;
            }
            finally
            {
                if (requestStream != null)
                    requestStream.Close();
                if (responseStream != null)
                    responseStream.Close();
                if (response != null)
                    response.Close();
            }

            // Return the html source of above web page.
            return text;
        }
        #endregion
    }
}
