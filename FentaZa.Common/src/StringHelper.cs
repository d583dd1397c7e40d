/*
 * Filters a string down to printable ASCII, 0x20 through 0x7E, and drops tabs, line breaks, DEL
 * and every non-ASCII character; a null string throws NullReferenceException in the loop.
 */
using System.Text;

namespace FentaZa.Common
{
    /// <summary>
    /// 字符串辅助类
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// 去掉Http头中不允许的字符（控制字符及非ASCII字符）
        /// </summary>
        public static string TrimWebHeaderBadChars(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if (c >= 0x20 && c < 0x7F)
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
