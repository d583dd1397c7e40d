/*
 * Sends error reports and usage pings to a fixed HTTP server, each on a new thread so the caller
 * is never held up by the network. ReportException turns an exception into message and trace text
 * and passes it to ReportMessage, which form-encodes the fields and POSTs them. ReportTrack sends
 * a GET with its fields in the query string. Network failures are swallowed inside the threads, so
 * callers never learn the outcome.
 */
using System;
using System.Web;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;

using System.Security;
using System.Security.Cryptography;

namespace FentaZa.Common
{
    public class BugReporter
    {
        /// <summary>
        /// Holds only the host name; each request adds the scheme and path.
        /// </summary>
        private string _server = "bug.example";

        public BugReporter()
        {
        }

        private string GetUrl(string url)
        {
            HttpWebRequest hRequest = (HttpWebRequest)WebRequest.Create(url);
            hRequest.Method = "GET";
            hRequest.KeepAlive = true;
            // Timeout is in milliseconds, so 60000 is one minute.
            hRequest.Timeout = 60000;
            HttpWebResponse hResponse = (HttpWebResponse)hRequest.GetResponse();

            StreamReader sr = new StreamReader(hResponse.GetResponseStream(), System.Text.Encoding.UTF8);
            string result = sr.ReadToEnd();
            sr.Close();

            hResponse.Close();
            hRequest.Abort();
            return result;
        }

        private string PostData(string url, string data)
        {
            HttpWebRequest hRequest = (HttpWebRequest)WebRequest.Create(url);
            hRequest.Method = "POST";
            hRequest.KeepAlive = true;
            hRequest.ContentType = "application/x-www-form-urlencoded";
            hRequest.Timeout = 60000;
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            // ContentLength must be the byte count of the UTF-8 body rather than its character
            // count, and it is set before the request stream is opened.
            hRequest.ContentLength = bytes.Length;
            Stream stream = hRequest.GetRequestStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();

            HttpWebResponse hResponse = (HttpWebResponse)hRequest.GetResponse();

            StreamReader sr = new StreamReader(hResponse.GetResponseStream(), System.Text.Encoding.UTF8);
            string result = sr.ReadToEnd();
            sr.Close();

            hResponse.Close();
            hRequest.Abort();
            return result;
        }

        public Thread ReportException(Exception ex, string softName, string userName)
        {
            string message = ex.Message;
            string trace = CommonHelper.GetExceptionMessage(ex);

            // Returning the thread lets a caller wait for delivery, as the unhandled-exception
            // path does.
            return ReportMessage(message, trace, softName, userName);
        }

        public Thread ReportMessage(string message, string trace, string softName, string userName)
        {
            Thread thread = new Thread(() =>
            {
                string url = string.Format("http://{0}/log/SaveLog", _server);
                // Each value is URL-encoded so that '&' or '=' inside a message or trace cannot
                // break the form fields.
                string data = string.Format("message={0}&trace={1}&softName={2}&userName={3}", 
                    UrlHelper.UrlEncode(message, Encoding.UTF8),
                    UrlHelper.UrlEncode(trace, Encoding.UTF8),
                    UrlHelper.UrlEncode(softName, Encoding.UTF8),
                    UrlHelper.UrlEncode(userName, Encoding.UTF8));

                try
                {
                    // The response body is read but not used.
                    string result = PostData(url, data);
                }
                catch { }
            });
            thread.Start();
            return thread;
        }

        /// <summary>
        /// 上报软件运行信息
        /// <param name="sid">软件ID</param>
        /// <param name="sn">软件名称</param>
        /// <param name="sv">软件版本</param>
        /// <param name="sb">软件Build</param>
        /// </summary>
        public void ReportTrack(string sid, string sn, string sv, string sb)
        {
            Thread thread = new Thread(() =>
            {
                // Only sn is encoded; sid, sv and sb go into the query exactly as given.
                string url = string.Format("http://{0}/soft/r?sid={1}&sn={2}&sv={3}&sb={4}",
                    _server, sid, UrlHelper.UrlEncode(sn, Encoding.UTF8), sv, sb);

                try
                {
                    string result = GetUrl(url);
                }
                catch { }
            });
            // The thread is not returned, so no caller can wait for it.
            thread.Start();
        }
    }
}
