/*
 * Dumps an object's readable public instance properties as name: value lines for error reports.
 */
using System;
using System.Reflection;
using System.Text;

namespace FentaZa.Common
{
    /// <summary>
    /// 反射辅助类
    /// </summary>
    public class ReflectionHelper
    {
        /// <summary>
        /// 列出对象每个公共可读属性的值，一行一个，格式为“名称: 值”。
        /// 用在异常处理中，所以从不抛出异常：读取失败的属性以异常消息作为值，null得到空字符串。
        /// </summary>
        public static string GetPropertyValues(object obj)
        {
            if (obj == null)
                return "";

            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Called with no arguments, GetGetMethod returns only a public getter, so
                // write-only properties and those with a non-public getter are skipped; indexers
                // are skipped because they need arguments.
                if (prop.GetGetMethod() == null || prop.GetIndexParameters().Length > 0)
                    continue;

                string value;
                try
                {
                    // Convert.ToString turns a null property value into an empty string.
                    value = Convert.ToString(prop.GetValue(obj, null));
                }
                catch (Exception ex)
                {
                    // Reflection wraps an exception thrown by a getter in
                    // TargetInvocationException, so the inner exception's message is the one that
                    // explains the failure.
                    value = (ex.InnerException ?? ex).Message;
                }
                sb.AppendFormat("{0}: {1}\r\n", prop.Name, value);
            }
            return sb.ToString();
        }
    }
}
