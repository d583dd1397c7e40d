/*
 * Collects lines in order and renders them joined by CRLF with no trailing break, so an empty
 * package gives an empty string.
 */
using System.Collections.Generic;

namespace FentaZa.Common
{
    /// <summary>
    /// 日志包，多行日志一次写入一个日志文件
    /// </summary>
    public class LogPackage
    {
        private List<string> _lines = new List<string>();

        public void Add(string text)
        {
            _lines.Add(text);
        }

        public override string ToString()
        {
            return string.Join("\r\n", _lines);
        }
    }
}
