/*
 * Installs process-wide handlers for unhandled exceptions on any thread and for exceptions on the
 * Windows Forms UI thread. Each handler sends the exception to BugReporter along with a software
 * name and user name fetched from the callback stored at registration. RegisterExceptionHandler
 * must run before the errors it should catch, and calling it twice subscribes both handlers twice.
 */
using System;
using System.Windows.Forms;

namespace FentaZa.Common
{
    public class AppExceptionHandler
    {
        /// <summary>
        /// Stays null until registration, and while it is null both names are sent empty.
        /// </summary>
        private static GetParaCallback2 _callback = null;

        static AppExceptionHandler()
        {
        }
        
        /// <summary>
        /// 注册全局异常处理器
        /// </summary>
        /// <param name="callback">获取要报告异常的参数的回调函数，参数需要带出 softName(软件名称)及 userName(用户名称)</param>
        public static void RegisterExceptionHandler(GetParaCallback2 callback)
        {
            _callback = callback;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject != null)
            {
                Exception ex = (Exception)e.ExceptionObject;
                if (ex != null)
                {
                    string softName = String.Empty;
                    string userName = String.Empty;
                    if (_callback != null) _callback(out softName, out userName);

                    var reporter = new BugReporter();
                    // Join blocks until the report thread finishes, because the process may end
                    // once this handler returns and the post would be lost.
                    reporter.ReportException(ex, softName, userName).Join();
                }
            }
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                string softName = String.Empty;
                string userName = String.Empty;
                if (_callback != null) _callback(out softName, out userName);

                var reporter = new BugReporter();
                // The thread is not joined, so the UI-thread handler returns at once and the
                // report finishes in the background.
                reporter.ReportException(e.Exception, softName, userName);
            }
        }
    }
}
