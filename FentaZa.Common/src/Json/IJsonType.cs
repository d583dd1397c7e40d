namespace FentaZa.Common.Json
{
    /// <summary>
    /// A JSON value that can write itself.
    /// </summary>
    public interface IJsonType
    {
        JsonTypeCode JsonTypeCode { get; }

        void Write(IJsonWriter writer);
    }

    /// <summary>
    /// A JSON number.
    /// </summary>
    public interface IJsonNumber : IJsonType
    {
        double Value { get; }
    }

    /// <summary>
    /// A JSON object.
    /// </summary>
    public interface IJsonObject : IJsonType
    {
    }

    /// <summary>
    /// Receives JSON text as the values write themselves.
    /// </summary>
    public interface IJsonWriter
    {
        void WriteBeginObject();

        void WriteName(string name);

        /// <summary>
        /// Writes a value's JSON text as it is given.
        /// </summary>
        void WriteValue(string value);

        void WriteEndObject();
    }
}
