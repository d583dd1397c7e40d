namespace FentaZa.Common.Json
{
    /// <summary>
    /// The kinds of JSON value.
    /// </summary>
    public enum JsonTypeCode
    {
        Object,
        String,
        Number,
        Boolean,
        Null
    }
}
