/*
 * Opens web pages through the Windows shell or Internet Explorer, reads the installed Internet
 * Explorer version, and writes a per-user browser emulation registry value for the running
 * executable. GetIeVersion tries the registry first and falls back to the version resource of
 * iexplore.exe under Program Files, and FixWebBrowserRenderMode calls it to decide whether to
 * write the value. Every method except FixWebBrowserRenderMode swallows its exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace FentaZa.Common
{
    /// <summary>
    /// 浏览器辅助
    /// </summary>
    public class BrowserHelper
    {
        /// <summary>
        /// 用系统默认浏览器打开网址，失败时用IE打开
        /// </summary>
        /// <param name="url"></param>
        public static void OpenPage(string url)
        {
            // The Internet Explorer fallback runs when this call throws or returns 32 or less, the
            // shell's sign of failure. Failures in both paths are swallowed, so callers get no
            // signal that nothing opened.
            try
            {
                if (WinAPI.ShellExecute(IntPtr.Zero, "open", url, "", "", WinAPI.ShowCommands.SW_SHOWNORMAL).ToInt64() <= 32)
                    throw new Exception("ShellExecute failed");
            }
            catch
            {
                try
                {
                    // Program Files is resolved for the process's bitness, so a 32-bit process on
                    // 64-bit Windows gets the x86 folder.
                    string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    string iepath = Path.Combine(programFilesPath, @"Internet Explorer\iexplore.exe");
                    Process.Start(iepath, url);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 使用某个Ie浏览器打开
        /// </summary>
        /// <param name="url"></param>
        public static void OpenIe(string url)
        {
            // Starts Internet Explorer directly and skips the default browser. A missing
            // iexplore.exe or a failed start is ignored.
            try
            {
                string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string iepath = Path.Combine(programFilesPath, @"Internet Explorer\iexplore.exe");
                Process.Start(iepath, url);
            }
            catch
            {
            }
        }

        /// <summary> 
        /// 获取Ie的版本 
        /// </summary> 
        /// <returns>指示Ie的版本，如果为null表示获取Ie版本失败。</returns> 
        public static Version GetIeVersion()
        {
            Version ieVersion = null;

            try
            {
                string tempVersion = null;

                using (Microsoft.Win32.RegistryKey theKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
                {
                    //读取版本 
                    object versionObj = theKey.GetValue("Version")
                        ??
                        theKey.GetValue("Version Vector"); //获取IE版本失败时，该节点中值为null，在使用之前需要判断

                    // If the key is absent or neither value exists, this dereference throws into
                    // the catch. ieVersion then stays null, and the file-version fallback below
                    // runs.
                    tempVersion = versionObj.ToString();
                }

                // Version parsing throws for strings not in major.minor[.build[.revision]] form,
                // which also leads to the fallback.
                ieVersion = new Version(tempVersion);
            }
            catch
            {

            }

            if (ieVersion == null)
            {
                //当首次运行IE时，注册表没有相关信息，只能通过查询文件版本信息获取 
                try
                {
                    string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    string iepath = Path.Combine(programFilesPath, @"Internet Explorer\iexplore.exe");

                    if (File.Exists(iepath))
                    {
                        FileVersionInfo vInfo = FileVersionInfo.GetVersionInfo(iepath);

                        // A null or non-numeric ProductVersion throws here and is swallowed, so
                        // the method returns null.
                        ieVersion = new Version(vInfo.ProductVersion);
                    }
                }
                catch
                {

                }
            }

            return ieVersion;
        }

        /// <summary>
        /// 修复WebBrowser的渲染模式到IE8。
        /// </summary>
        /// <remarks>
        /// 默认情况下自动化程序使用WebBrowser组件程序集为IE7内核，会导致应用程序和我们在IE下看到的效果不一致； 
        /// 修改注册表 调整WebBrowser版本号 让客户端内嵌浏览器以IE8模式运行 
        /// 如果读取版本失败的话，也写入该设置 
        /// </remarks>
        public static void FixWebBrowserRenderMode()
        {
            //必须获取IE的版本大于等于8，否则修改注册表是没有用的 
            Version ieVersion = GetIeVersion();
            // An unknown version counts as new enough. For example, 7.0 skips the write, while
            // 11.0 or null writes it.
            if(ieVersion == null || ieVersion.Major >= 8)
            {
                // Only the file name, such as App.exe, keys the value, so the setting applies to
                // any executable of that name run by the current user.
                FileInfo fileInfo = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);

                //修改WebBrowser的内核为IE8 
                string registStr = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
                // The key is opened writable and created when absent. Registry errors here are not
                // caught and reach the caller.
                Microsoft.Win32.RegistryKey emulationKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registStr, true);
                if (emulationKey == null)
                {
                    emulationKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registStr);
                }

                emulationKey.SetValue(fileInfo.Name, 8000, Microsoft.Win32.RegistryValueKind.DWord);
                emulationKey.Close();
            }
        }
    }
}
