/*
 * Shared static GBK text encodings, one per source name; the private constructor keeps the class
 * from being instantiated.
 */
using System.Text;

namespace FentaZa.Taobao.Common
{
    public class TaobaoDefine
    {
        private TaobaoDefine() { }

        public static Encoding TaobaoEncoding = System.Text.Encoding.GetEncoding("gbk");

        public static Encoding InnerEncoding = System.Text.Encoding.GetEncoding("gbk");

        public static Encoding EshopEncoding = System.Text.Encoding.GetEncoding("gbk");
    }
}
