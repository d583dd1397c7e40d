namespace FentaZa.Common
{
    /// <summary>
    /// 图片尺寸
    /// </summary>
    public enum ImageSize
    {
        Small,
        Medium,
        Large
    }
}
