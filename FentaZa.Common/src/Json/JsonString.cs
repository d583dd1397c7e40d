/*
 * Holds a string value and writes it as a quoted JSON string literal. Enquote does the escaping
 * and can also be called from other types in the assembly.
 */
using System;
using System.Text;

namespace FentaZa.Common.Json
{
    /// <summary>
    /// Represents a string in JSON.
    /// </summary>
    [Serializable]
    public sealed class JsonString : JsonTypeSkeleton
    {
        public static readonly JsonString Empty = new JsonString("");

        private string _value;

        public JsonString(string value)
            : base(JsonTypeCode.String)
        {
            _value = value;
        }

        public override void Write(IJsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // The value must not be null here, because Enquote loops over it with foreach and that
            // throws on null.
            writer.WriteValue(Enquote(_value));
        }

        /// <summary>
        /// Gives the text as a quoted JSON string, with quotes, backslashes and control characters
        /// escaped.
        /// </summary>
        internal static string Enquote(string text)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        // Everything from space upward passes through unchanged, including
                        // non-ASCII characters and '/'.
                        if (c < ' ')
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
