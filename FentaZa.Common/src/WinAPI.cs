using System;
using System.Text;
using System.Runtime.InteropServices;

namespace FentaZa.Common
{
    /// <summary>
    /// 调用API函数
    /// </summary>
    public class WinAPI
    {
        #region 函数:Form,DLL,系统目录

        /// <summary>
        /// 执行操作的控件窗体
        /// </summary>
        /// <param name="hwnd">父窗口句柄</param>
        /// <param name="lpOperation">要执行的操作类型:
        ///  Edit ： 把文件（位置由第二个参数描述）装入编辑器打开
        ///  explorer ：打开浏览器
        ///  find ： 查找描述的文件（不建议使用）
        ///  open ：对描述的文件执行默认操作。</param>
        /// <param name="lpFile">要执行的操作程序,文件名或打开该打开的URL。</param>
        /// <param name="lpParameters">操作的参数。如果lpFile是文档，则此参数属于NULL。
        /// 如果lpFile是执行文件，这个参数是一个字符串给该应用程序的命令行参数。</param>
        /// <param name="lpDirectory">文件的目录。在终端用户确认路径时可以只设置默认值。</param>
        /// <param name="nShowCmd">SW_SHOWNOMAL标志执行后弹出的窗口大小</param>
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(
        IntPtr hwnd,
        string lpOperation,
        string lpFile,
        string lpParameters,
        string lpDirectory,
        ShowCommands nShowCmd);

        /// <summary>
        /// 将指定的文件映射到调用进程的地址空间。 文件由运行 Windows 的操作系统加载。
        /// </summary>
        /// <param name="InPath">
        /// 加载模块名称。该名称不一定是文件名；它还可以是对象文件链接库（.obj 文件）或动态链接库 (.dll) 的名称。如果模块尚未加载，Windows 将加载模块。
        /// 为向后兼容，LoadLibrary 函数搜索帮助器 DLL，即使还没有显式加载该 DLL。
        /// 如果 lpLibFileName 不包含目录路径，则搜索顺序包括父方和子方帮助器 DLL。
        ///
        /// 如果安装了 Manifest-based 帮助器 DLL，则在搜索常规帮助器 DLL 之前就会进行搜索。 
        /// 若要获取设为清单文件绝对路径的 %windir% 函数，请使用
        /// GetSystemWindowsDirectory 或 SHGetSpecialFolderPath。
        /// </param>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string InPath);

        /// <summary>
        /// The caller must pass a builder whose capacity already holds the whole path. The native
        /// call writes into that buffer and cannot grow it.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern bool SHGetSpecialFolderPath(
        IntPtr hwndOwner,
        [Out] StringBuilder lpszPath,
        int nFolder,
        bool fCreate
        );

        public static string GetSystemDirectory()
        {
            var path = new StringBuilder(260);
            // If the call fails, the builder stays empty and an empty string comes back. fCreate
            // is false, so the folder is never created.
            SHGetSpecialFolderPath(IntPtr.Zero, path, 0x0029, false);
            return path.ToString();
        }

        #endregion

        /// <summary>
        /// These values go to native code unchanged, so they must keep these exact numbers.
        /// SW_NORMAL, SW_MAXIMIZE and SW_MAX are aliases that share values with other members.
        /// </summary>
        public enum ShowCommands : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        }
    }
}
