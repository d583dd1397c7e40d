/*
 * Reads a process's main window handle by id. GetProcessById throws ArgumentException when no
 * process has that id, and the Process object is disposed right after the read.
 */
using System;
using System.Diagnostics;

namespace FentaZa.Common
{
    /// <summary>
    /// 进程辅助类
    /// </summary>
    public class MyProcess
    {
        /// <summary>
        /// 获取进程的主窗口句柄，没有主窗口时返回IntPtr.Zero
        /// </summary>
        public IntPtr GetMainWindowHandle(int processId)
        {
            using (Process process = Process.GetProcessById(processId))
            {
                return process.MainWindowHandle;
            }
        }
    }
}
