/*
 * Builds one text report of an exception and all its inner exceptions, outermost first, so a log
 * gets the whole chain as a single string.
 */
using System;
using System.Text;

namespace FentaZa.Common
{
    /// <summary>
    /// 通用辅助类
    /// </summary>
    public class CommonHelper
    {
        /// <summary>
        /// 获取异常的完整信息：类型、消息、上下文及调用堆栈，内部异常依次附后
        /// </summary>
        public static string GetExceptionMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            // The loop follows InnerException until it is null, so a null argument gives an empty
            // string.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                sb.AppendFormat("{0}: {1}\r\n", e.GetType().FullName, e.Message);
                WithContextException contextException = e as WithContextException;
                if (contextException != null)
                {
                    foreach (string context in contextException.Contexts)
                        sb.Append(context).Append("\r\n");
                }
                // An exception that was never thrown has a null StackTrace; appending it adds
                // nothing, so that block still ends with a line break.
                sb.Append(e.StackTrace).Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
