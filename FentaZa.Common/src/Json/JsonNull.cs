using System;

namespace FentaZa.Common.Json
{
    /// <summary>
    /// Represents null in JSON; there is one shared instance.
    /// </summary>
    [Serializable]
    public sealed class JsonNull : JsonTypeSkeleton
    {
        public static readonly JsonNull Value = new JsonNull();

        private JsonNull()
            : base(JsonTypeCode.Null)
        {
        }

        public override void Write(IJsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteValue("null");
        }
    }
}
