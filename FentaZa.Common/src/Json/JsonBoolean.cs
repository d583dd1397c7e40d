/*
 * Models a JSON boolean as one of two shared instances handed out by Get, so callers reuse them
 * instead of allocating new ones.
 */
using System;

namespace FentaZa.Common.Json
{
    /// <summary>
    /// Represents true or false in JSON; the two values are shared.
    /// </summary>
    [Serializable]
    public sealed class JsonBoolean : JsonTypeSkeleton
    {
        private static readonly JsonBoolean True = new JsonBoolean(true);
        private static readonly JsonBoolean False = new JsonBoolean(false);

        private bool _value;

        private JsonBoolean(bool value)
            : base(JsonTypeCode.Boolean)
        {
            _value = value;
        }

        public static JsonBoolean Get(bool value)
        {
            return value ? True : False;
        }

        public override void Write(IJsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Writes the bare tokens true and false without quotes, since JSON literals are not
            // strings.
            writer.WriteValue(_value ? "true" : "false");
        }
    }
}
