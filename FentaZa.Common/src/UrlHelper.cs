/*
 * Wraps HttpUtility's URL encoding and lets the caller choose the encoding for non-ASCII bytes, so
 * text encoded with GBK must also be decoded with GBK.
 */
using System.Text;
using System.Web;

namespace FentaZa.Common
{
    /// <summary>
    /// Url编码辅助类
    /// </summary>
    public class UrlHelper
    {
        public static string UrlEncode(string str, Encoding encoding)
        {
            return HttpUtility.UrlEncode(str, encoding);
        }

        public static string UrlDecode(string str, Encoding encoding)
        {
            return HttpUtility.UrlDecode(str, encoding);
        }
    }
}
