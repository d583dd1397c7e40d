using System;
using System.Collections.Generic;
using System.IO;

namespace FentaZa.Common.Json
{
    /// <summary>
    /// Writes JSON text to a TextWriter.
    /// </summary>
    public class JsonWriter : IJsonWriter
    {
        private TextWriter _writer;

        /// <summary>
        /// The number of members written so far in each open object, innermost on top.
        /// </summary>
        private Stack<int> _memberCounts = new Stack<int>();

        public JsonWriter(TextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            _writer = writer;
        }

        public void WriteBeginObject()
        {
            _writer.Write('{');
            _memberCounts.Push(0);
        }

        public void WriteName(string name)
        {
            int count = _memberCounts.Pop();
            if (count > 0)
                _writer.Write(',');
            _memberCounts.Push(count + 1);

            _writer.Write(JsonString.Enquote(name));
            _writer.Write(':');
        }

        public void WriteValue(string value)
        {
            _writer.Write(value);
        }

        public void WriteEndObject()
        {
            _memberCounts.Pop();
            _writer.Write('}');
        }
    }
}
