namespace FentaZa.Common
{
    /// <summary>
    /// 获取软件名称及用户名称的回调函数
    /// </summary>
    public delegate void GetParaCallback2(out string softName, out string userName);

    /// <summary>
    /// 无参数的通知回调函数
    /// </summary>
    public delegate void NotifyCallback2();

    /// <summary>
    /// 传递对象的通知回调函数
    /// </summary>
    public delegate void NotifyCallback(object obj);

    /// <summary>
    /// 显示进度信息的回调函数
    /// </summary>
    public delegate void SetMessageCallback(string msg);
}
