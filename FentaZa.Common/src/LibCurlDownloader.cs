/*
 * Performs HTTP GET and POST requests through the LibCurlNet binding and shares one cookie
 * collection across calls as a session. Each call sets up a fresh Easy handle with the URL,
 * referer, a fixed user agent, redirect following, automatic decompression, cookies, an optional
 * proxy and a total timeout. Response headers are collected as text and the body as bytes. After a
 * successful transfer, cookies parsed from the headers are added back to the caller's collection,
 * and the body is decoded with the given encoding. Any failure is logged with the URL and returned
 * as false with an empty result instead of an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using LibCurlNet;

namespace FentaZa.Common
{
    public class LibCurlDownloader
    {
        /// <summary>
        /// Sent as the User-Agent header on every request from both methods.
        /// </summary>
        private static string _useragent = 
            "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/51.0.2704.103 Safari/537.36";

        /// <summary>
        /// Do http request
        /// </summary>
        /// <param name="url">http url</param>
        /// <param name="referer">http url referer</param>
        /// <param name="encoding">http encoding</param>
        /// <param name="cookies">session cookies</param>
        /// <param name="proxy">network proxy</param>
        /// <param name="maxWaitSeconds">max wait seconds</param>
        /// <param name="result">http result payload</param>
        /// <returns>if succeed return true otherwise false</returns>
        public static bool GET(string url, string referer, Encoding encoding, CookieCollection cookies, string proxy, 
            int maxWaitSeconds, out string result)
        {
            // The out parameter is assigned first because it must be set on every path, including
            // the catch.
            result = "";
            bool success = true;

            try
            {
                Easy easy = new Easy();
                easy.SetOpt(CURLoption.CURLOPT_URL, url);
                easy.SetOpt(CURLoption.CURLOPT_REFERER, referer);
                easy.SetOpt(CURLoption.CURLOPT_USERAGENT, _useragent);
                easy.SetOpt(CURLoption.CURLOPT_FOLLOWLOCATION, true);
                easy.SetOpt(CURLoption.CURLOPT_HTTPGET, true);
                // An empty string tells libcurl to offer every encoding it supports and to decode
                // the response itself.
                easy.SetOpt(CURLoption.CURLOPT_ENCODING, "");

                string cookieHeaderString = CookieHelper.GetHeaderString(cookies);
                // If cookies is null and the response sets any cookie, the cookies.Add loop below
                // throws and the call returns false.
                easy.SetOpt(CURLoption.CURLOPT_COOKIE, cookieHeaderString);

                if (!string.IsNullOrEmpty(proxy))
                {
                    easy.SetOpt(CURLoption.CURLOPT_PROXY, proxy);
                }

                // The total timeout is five seconds less than maxWaitSeconds, with a floor of ten:
                // 30 gives 25, and 12 gives 10.
                int connTimeout = maxWaitSeconds - 5;
                if (connTimeout < 10)
                    connTimeout = 10;
                easy.SetOpt(CURLoption.CURLOPT_TIMEOUT, connTimeout);

                Easy.SSLContextFunction onSSLContext = new Easy.SSLContextFunction(OnSSLContext);
                // OnSSLContext returns CURLE_OK without touching the context. The relative ca.crt
                // path resolves against the process's working directory.
                easy.SetOpt(CURLoption.CURLOPT_SSL_CTX_FUNCTION, onSSLContext);
                easy.SetOpt(CURLoption.CURLOPT_CAINFO, "ca.crt");

                StringBuilder headers = new StringBuilder();
                Easy.HeaderFunction hf = delegate(byte[] buf, int size, int nmemb, object extraData) {
                    var header = encoding.GetString(buf);
                    headers.Append(header);
                    // Returning size * nmemb tells libcurl that every byte was taken; any other
                    // count aborts the transfer.
                    return size * nmemb;
                };
                easy.SetOpt(CURLoption.CURLOPT_HEADERFUNCTION, hf);

                // The body is decoded once at the end, so a character split between two chunks
                // stays whole.
                MemoryStream body = new MemoryStream();
                Easy.WriteFunction wf = delegate(byte[] buf, int size, int nmemb, object extraData) {
                    body.Write(buf, 0, buf.Length);
                    return size * nmemb;
                };
                easy.SetOpt(CURLoption.CURLOPT_WRITEFUNCTION, wf);

                // A transfer that failed, such as a timeout or a refused connection, fails the call.
                CURLcode code = easy.Perform();
                // Cleanup runs before the result code is checked, so the handle is also released
                // after a failed transfer.
                easy.Cleanup();
                if (code != CURLcode.CURLE_OK)
                    throw new Exception(code.ToString());

                // Cookies are merged only after a successful transfer, so a failed call leaves the
                // caller's collection unchanged.
                var responseCookie = CookieHelper.ParseCookiesFromRawHeader(headers.ToString());
                foreach (var cookie in responseCookie)
                    cookies.Add(cookie);

                result = encoding.GetString(body.ToArray());
            }
            catch (Exception ex)
            {
                // The URL is kept as context on the logged exception.
                var exception = new WithContextException(url, ex, new string[] { ex.Message });
                Logger.LogException(exception);

                result = "";
                success = false;
            }

            return success;
        }

        public static bool POST(string url, string data, string referer, Encoding encoding, CookieCollection cookies, string proxy, 
            int maxWaitSeconds, out string result)
        {
            result = "";
            bool success = true;

            try
            {
                Easy easy = new Easy();
                easy.SetOpt(CURLoption.CURLOPT_URL, url);
                easy.SetOpt(CURLoption.CURLOPT_REFERER, referer);
                easy.SetOpt(CURLoption.CURLOPT_USERAGENT, _useragent);
                easy.SetOpt(CURLoption.CURLOPT_FOLLOWLOCATION, true);
                easy.SetOpt(CURLoption.CURLOPT_POST, true);
                easy.SetOpt(CURLoption.CURLOPT_ENCODING, "");

                // POST differs from GET only in this form Content-Type header and in the body. The
                // charset names the given encoding; UTF-8, for example, gives charset=utf-8. data
                // is sent as given, so it must already be URL-encoded form text.
                string contentTypeHeader = String.Format("Content-Type: application/x-www-form-urlencoded; charset={0}", encoding.HeaderName);
                Slist headers = new Slist();
                headers.Append(contentTypeHeader);
                easy.SetOpt(CURLoption.CURLOPT_HTTPHEADER, headers);

                easy.SetOpt(CURLoption.CURLOPT_POSTFIELDS, data);

                string cookieHeaderString = CookieHelper.GetHeaderString(cookies);
                easy.SetOpt(CURLoption.CURLOPT_COOKIE, cookieHeaderString);

                if (!string.IsNullOrEmpty(proxy))
                {
                    easy.SetOpt(CURLoption.CURLOPT_PROXY, proxy);
                }

                int connTimeout = maxWaitSeconds - 5;
                if (connTimeout < 10)
                    connTimeout = 10;
                easy.SetOpt(CURLoption.CURLOPT_TIMEOUT, connTimeout);

                Easy.SSLContextFunction onSSLContext = new Easy.SSLContextFunction(LibCurlDownloader.OnSSLContext);
                easy.SetOpt(CURLoption.CURLOPT_SSL_CTX_FUNCTION, onSSLContext);
                easy.SetOpt(CURLoption.CURLOPT_CAINFO, "ca.crt");

                StringBuilder responseHeaders = new StringBuilder();
                Easy.HeaderFunction hf = delegate(byte[] buf, int size, int nmemb, object extraData) {
                    var header = encoding.GetString(buf);
                    responseHeaders.Append(header);
                    return size * nmemb;
                };
                easy.SetOpt(CURLoption.CURLOPT_HEADERFUNCTION, hf);

                MemoryStream body = new MemoryStream();
                Easy.WriteFunction wf = delegate(byte[] buf, int size, int nmemb, object extraData) {
                    body.Write(buf, 0, buf.Length);
                    return size * nmemb;
                };
                easy.SetOpt(CURLoption.CURLOPT_WRITEFUNCTION, wf);

                CURLcode code = easy.Perform();
                easy.Cleanup();
                if (code != CURLcode.CURLE_OK)
                    throw new Exception(code.ToString());

                var responseCookie = CookieHelper.ParseCookiesFromRawHeader(responseHeaders.ToString());
                foreach (var cookie in responseCookie)
                    cookies.Add(cookie);

                result = encoding.GetString(body.ToArray());
            }
            catch (Exception ex)
            {
                var exception = new WithContextException(url, ex, new string[] { ex.Message });
                Logger.LogException(exception);

                result = "";
                success = false;
            }

            return success;
        }

        /// <summary>
        /// This is public so both methods can hand it to libcurl as the SSL context callback. It
        /// leaves the context unchanged.
        /// </summary>
        public static CURLcode OnSSLContext(SSLContext ctx, object extraData)
        {
            return CURLcode.CURLE_OK;
        }
    }
}
