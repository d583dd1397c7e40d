/*
 * Converts cookies to and from raw HTTP header text. One direction builds the Cookie request
 * header as name=value pairs. The other reads the Set-Cookie response header back into cookies,
 * keeping only name, value, path and domain.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace FentaZa.Common
{
    /// <summary>
    /// Cookie辅助类
    /// </summary>
    public class CookieHelper
    {
        /// <summary>
        /// 拼接出请求头中的Cookie属性，如 a=1; b=2
        /// </summary>
        public static string GetHeaderString(CookieCollection cookies)
        {
            List<string> pairs = new List<string>();
            foreach (Cookie cookie in cookies)
                pairs.Add(cookie.Name + "=" + cookie.Value);
            // Values are joined as they are, with no quoting or escaping; an empty collection
            // gives an empty string.
            return string.Join("; ", pairs);
        }

        /// <summary>
        /// 解析应答头中Set-Cookie设置的所有cookie。
        /// 多个Set-Cookie以逗号连接，Expires日期中也有逗号，所以只在逗号后面是“名称=”时才分开。
        /// </summary>
        public static CookieCollection ParseCookies(WebHeaderCollection headers)
        {
            CookieCollection cookies = new CookieCollection();
            string header = headers[HttpResponseHeader.SetCookie];
            if (string.IsNullOrEmpty(header))
                return cookies;

            // The lookahead splits only at a comma followed by optional spaces and then a token
            // ending in '='. A comma after an Expires weekday is followed by a day number and a
            // space, so it stays inside its cookie.
            foreach (string setCookie in Regex.Split(header, ",(?=\\s*[^;,=\\s]+=)"))
            {
                string[] parts = setCookie.Split(';');
                // Splitting at the first '=' keeps any later ones in the value, so a=1=2 gives
                // name a and value 1=2; a part with no '=' or with an empty name is skipped.
                int index = parts[0].IndexOf('=');
                if (index <= 0)
                    continue;

                Cookie cookie = new Cookie(parts[0].Substring(0, index).Trim(), parts[0].Substring(index + 1).Trim());
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] attribute = parts[i].Split(new char[] { '=' }, 2);
                    string name = attribute[0].Trim();
                    // An attribute with no '=', such as HttpOnly, gets an empty value; Expires and
                    // every attribute other than path and domain are dropped.
                    string value = attribute.Length > 1 ? attribute[1].Trim() : "";
                    if (name.Equals("path", StringComparison.OrdinalIgnoreCase))
                        cookie.Path = value;
                    else if (name.Equals("domain", StringComparison.OrdinalIgnoreCase))
                        cookie.Domain = value;
                }
                cookies.Add(cookie);
            }
            return cookies;
        }
    }
}
