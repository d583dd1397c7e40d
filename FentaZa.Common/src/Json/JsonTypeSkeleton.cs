/*
 * Supplies the type code that every JSON value reports. Each subclass passes its code once through
 * the constructor and only has to implement Write.
 */
using System;

namespace FentaZa.Common.Json
{
    /// <summary>
    /// Base of the JSON value types.
    /// </summary>
    [Serializable]
    public abstract class JsonTypeSkeleton : IJsonType
    {
        private JsonTypeCode _jsonTypeCode;

        protected JsonTypeSkeleton(JsonTypeCode jsonTypeCode)
        {
            _jsonTypeCode = jsonTypeCode;
        }

        public JsonTypeCode JsonTypeCode
        {
            get { return _jsonTypeCode; }
        }

        public abstract void Write(IJsonWriter writer);
    }
}
