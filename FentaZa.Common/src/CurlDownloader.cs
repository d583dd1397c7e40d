using System;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.IO;

namespace FentaZa.Common
{
    /// <summary>
    /// curl 下载。
    /// 执行性能不稳定，平均一百多毫秒，最高可达2秒；所以需要异步下载
    /// 
    /// 参考： http://curl.haxx.se/docs/manpage.html
    /// </summary>
    public class CurlDownloader
    {
        static string _useragent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)";
        static string _filename = "curl.exe";
        static CurlDownloader()
        {
            // curl.exe is looked for in the application's base directory, not on PATH. GET and
            // POST throw FileNotFoundException when it is missing.
            _filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "curl.exe");
        }
        #region GET
        /// <summary>
        /// 以GET请求获取Http数据包
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="referer">Http  Header Referer 属性，一定要有此属性</param>
        /// <param name="encoding">对结果进行编码的编码器</param>
        /// <param name="cookies">用于存储cookies的CookieCollection对象</param>
        /// <param name="proxy">代理服务器，格式：ip:port  ，比如 203.0.113.33:1234</param>
        /// <param name="maxWaitSeconds">下载数据包时的最长等待时间，以秒为单位.</param>
        /// <param name="result">获取的结果</param>
        /// <returns>操作是否成功,成功返回true，否则返回false</returns>
        public static bool GET(string url, string referer, Encoding encoding, CookieCollection cookies, string proxy, int maxWaitSeconds, out string result)
        {
            if (!File.Exists(_filename))
            {
                throw new FileNotFoundException("缺少下载执行文件 ", _filename);
            }
            result = "";
            bool ret = true;

            //information for starting the curl process
            ProcessStartInfo startinfo = new ProcessStartInfo();

            //the file name of the application to start
            startinfo.FileName = _filename; //"curl.exe";
                                            //set options for how the process starts
            startinfo.UseShellExecute = false;
            startinfo.RedirectStandardInput = true;
            startinfo.RedirectStandardOutput = true;
            // Standard error is redirected so the catch block can read curl's message for the log.
            // CreateNoWindow keeps a console window from appearing.
            startinfo.RedirectStandardError = true;
            startinfo.CreateNoWindow = true;
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;

            //拼接出 Header中的Cookie属性
            string cookieStr = CookieHelper.GetHeaderString(cookies);
            //curl 参数里面的超时时间比总等待时间少5秒，最少10秒
            int maxWaitSec1 = maxWaitSeconds - 5;
            // With 30 seconds, curl gets a 25-second limit. Any value up to 15, including 0 or a
            // negative, gives 10. Above 15, curl's own limit ends it before the outer wait kills
            // it.
            if (maxWaitSec1 < 10)
                maxWaitSec1 = 10;
            //结果是包含header 
            CurlParameterBuilder paraBuilder = new CurlParameterBuilder(url, null, true, proxy, null, _useragent, cookieStr, referer, null, maxWaitSec1);

            //构建curl命令行参数
            string args = paraBuilder.BuildCommandArs();
            //curl参数
            startinfo.Arguments = args;



            //the process component represents the native windows process component
            Process process = null;
            try
            {
                process = Process.Start(startinfo);

                // The read runs asynchronously so the wait below can give up on a stalled
                // download.
                CurlStreamReader strReader = new CurlStreamReader(process.StandardOutput.BaseStream, encoding);
                //异步读取数据
                var readResultHandle = strReader.BeginRead(null, null);

                //等待 /IO/ 返回； 时间为等待总时间，而不是等待超过了2秒中  !!!一定要判断 是否返回了true；
                var waitResult = readResultHandle.AsyncWaitHandle.WaitOne(maxWaitSeconds <= 0 ? System.Threading.Timeout.Infinite : 1000 * maxWaitSeconds, true);
                // False means the read did not finish within maxWaitSeconds. curl is killed so its
                // output pipe closes before EndRead.
                if (!waitResult)
                {
                    //杀掉进程
                    ProcessManager.TASKKILL(process.Id);
                }
                strReader.EndRead(readResultHandle);
                //读取正文
                result = strReader.Body;
                //cookies
                CookieCollection newCookies = CookieHelper.ParseCookiesFromRawHeader(strReader.RawHeaders);
                // The cookie collection can be shared by downloads running at the same time, so
                // additions to it are serialized.
                lock (cookies)
                {
                    cookies.Add(newCookies);
                }

                strReader.Close();
            }
            catch (Exception exc)
            {
                string errStr = null;
                // Standard error is read only when the process started; it adds curl's message to
                // the logged context.
                if (process != null)
                    errStr = process.StandardError.ReadToEnd();
                WithContextException contextExc = new WithContextException(url, exc, errStr);
                Logger.LogException(contextExc);
                result = "";
                ret = false;
            }

            // The read and this exit wait each allow up to maxWaitSeconds, so a call can block for
            // about twice that: 60 seconds for a 30-second limit. A limit of 0 or less waits in both
            // with no bound.
            if (process != null)
            {
                //无限期等待进程退出。
                if (maxWaitSeconds <= 0)
                {
                    process.WaitForExit();
                }
                else
                {
                    bool completeOk = process.WaitForExit(1000 * maxWaitSeconds);
                    // A process still running after the wait is killed, and the call fails even if
                    // a body was already read.
                    if (!completeOk)
                    {
                        ProcessManager.TASKKILL(process.Id);
                        result = "";
                        ret = false;
                    }

                }
                process.Close();
            }
            else
            {
                // This is reached when Process.Start threw, since the catch leaves process null.
                ret = false;
            }
            return ret;

        }

        #endregion

        #region POST
        /// <summary>
        /// 以POST请求获取Http数据包,适用于提交数据量比较小的场合
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="data">用来一起提交的数据</param>
        /// <param name="referer">Http  Header Referer 属性，一定要有此属性</param>
        /// <param name="encoding">对提交数据进行编码的编码器</param>
        /// <param name="cookies">用于存储cookies的CookieCollection对象</param>
        /// <param name="proxy">代理服务器，格式：ip:port  ，比如 203.0.113.33:1234</param>
        /// <param name="maxWaitSeconds">下载数据包时的最长等待时间，以秒为单位.</param>
        /// <param name="result">获取的结果</param>
        /// <returns>操作是否成功,成功返回true，否则返回false</returns>
        public static bool POST(string url, string data, string referer, Encoding encoding, CookieCollection cookies, string proxy, int maxWaitSeconds, out string result)
        {
            if (!File.Exists(_filename))
            {
                throw new FileNotFoundException("缺少下载执行文件 ", _filename);
            }
            result = "";
            bool ret = true;

            //information for starting the curl process
            ProcessStartInfo startinfo = new ProcessStartInfo();

            //the file name of the application to start
            startinfo.FileName = _filename; //"curl.exe";
            //set options for how the process starts
            startinfo.UseShellExecute = false;
            startinfo.RedirectStandardInput = true;
            startinfo.RedirectStandardOutput = true;
            startinfo.RedirectStandardError = true;
            startinfo.CreateNoWindow = true;
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;

            //拼接出 Header中的Cookie属性
            string cookieStr = CookieHelper.GetHeaderString(cookies);
            //配置POST的二进制编码
            string contentType = string.Format("Content-Type: application/x-www-form-urlencoded; charset={0}", encoding.HeaderName);
            //curl 参数里面的超时时间比总等待时间少5秒，最少10秒
            int maxWaitSec1 = maxWaitSeconds - 5;
            // The declared charset comes from encoding.HeaderName, for example "utf-8" for UTF-8.
            if (maxWaitSec1 < 10)
                maxWaitSec1 = 10;
            //结果是包含header 
            CurlParameterBuilder paraBuilder = new CurlParameterBuilder(url, data, true, proxy, "POST", _useragent, cookieStr, referer, contentType, maxWaitSec1);

            //构建curl命令行参数
            string args = paraBuilder.BuildCommandArs();
            string dataFileName = null;
            //大于2000， 那么就是大数据提交中。。
            int len = args.Length;
            // Argument strings over 2000 characters are rebuilt around a data file path instead.
            // The path is unique per call, and the file is deleted after the run whatever the
            // outcome.
            if (len > 2000)
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"FentaZa\subway\p4p");

                dataFileName = Path.Combine(folder, "data_" + Guid.NewGuid().ToString() + ".txt");
                args = paraBuilder.BuildCommandArs(dataFileName);
            }
            //curl参数
            startinfo.Arguments = args;

            //the process component represents the native windows process component
            Process process = null;
            try
            {
                process = Process.Start(startinfo);

                CurlStreamReader strReader = new CurlStreamReader(process.StandardOutput.BaseStream, encoding);
                //异步读取数据
                var readResultHandle = strReader.BeginRead(null, null);
                //等待 /IO/ 返回； 时间为等待总时间，而不是等待超过了2秒中  !!!一定要判断 是否返回了true；
                var waitResult = readResultHandle.AsyncWaitHandle.WaitOne(maxWaitSeconds <= 0 ? System.Threading.Timeout.Infinite : 1000 * maxWaitSeconds, true);
                if (!waitResult)
                {
                    //杀掉进程
                    ProcessManager.TASKKILL(process.Id);
                }
                strReader.EndRead(readResultHandle);
                //读取正文
                result = strReader.Body;
                //cookies
                CookieCollection newCookies = CookieHelper.ParseCookies(strReader.Headers);
                lock (cookies)
                {
                    cookies.Add(newCookies);
                }
                strReader.Close();

            }
            catch (Exception exc)
            {
                string errStr = null;
                if (process != null)
                    errStr = process.StandardError.ReadToEnd();
                WithContextException contextExc = new WithContextException(url, exc, errStr);
                Logger.LogException(contextExc);

                result = "";
                ret = false;
            }

            if (process != null)
            {

                //无限期等待进程退出。
                if (maxWaitSeconds <= 0)
                {
                    process.WaitForExit();
                }
                else
                {
                    bool completeOk = process.WaitForExit(1000 * maxWaitSeconds);
                    if (!completeOk)
                    {
                        ProcessManager.TASKKILL(process.Id);
                        result = "";
                        ret = false;
                    }

                }
                process.Close();
            }
            else
            {
                ret = false;
            }
            //删除文件
            FileHelper.TryDeleteFile(dataFileName);

            return ret;

        }
        #endregion
    }
}
