/*
 * Opens web pages and tunes the Internet Explorer engine for the running program. OpenPage goes
 * through the shell's default handler and falls back to starting iexplore.exe from Program Files.
 * GetIeVersion reads that file's version, or registry values when that fails.
 * FixWebBrowserRenderMode uses the major version to write a per-executable emulation value in the
 * current user's registry. Failures are swallowed throughout, so none of these calls reports
 * errors.
 */
using System;
using System.DirectoryServices;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;

using Microsoft.Win32;
using System.Diagnostics;

namespace FentaZa.Common
{
    public class IEBrowserHelper
    {
        public static void OpenPage(string url)
        {
            try
            {
                // A value of 32 or less is the shell's sign of failure, which turns to Internet Explorer.
                if (WinAPI.ShellExecute(IntPtr.Zero, "open", url, String.Empty, String.Empty, WinAPI.ShowCommands.SW_SHOWNORMAL).ToInt64() <= 32)
                    throw new Exception("ShellExecute failed");
            }
            catch
            {
                try
                {
                    string programFileDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    string iePath = Path.Combine(programFileDir, "Internet Explorer\\iexplore.exe");
                    // Errors from this fallback are swallowed too, so failing to open the page is
                    // silent.
                    Process.Start(iePath, url);
                }
                catch { }
            }
        }

        public static void OpenIe(string url)
        {
            try
            {
                string programFileDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string iePath = Path.Combine(programFileDir, "Internet Explorer\\iexplore.exe");
                Process.Start(iePath, url);
            }
            catch { }
        }

        /// <summary>
        /// 获取Ie浏览器版本
        /// </summary>
        public static Version GetIeVersion()
        {
            Version version = null;
            try
            {
                string programFileDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // ProgramFiles resolves to the folder that matches the process bitness, so a
                // 32-bit process on 64-bit Windows looks in the x86 Program Files.
                string iePath = Path.Combine(programFileDir, "Internet Explorer\\iexplore.exe");
                if (File.Exists(iePath))
                {
                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(iePath);
                    // Version text that cannot be parsed throws, and control then falls through to
                    // the registry lookup.
                    version = new Version(fileVersion.ProductVersion);
                }
            }
            catch { }

            if(version == null)
            {
                try
                {
                    string bVersion = "";
                    using (var ieKeys = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
                    {
                        // "Version" is tried first and "Version Vector" second. A missing key or
                        // both values missing throws inside the try, and the method returns null.
                        var verObj = ieKeys.GetValue("Version");
                        if(verObj == null)
                            verObj = ieKeys.GetValue("Version Vector");

                        bVersion = verObj.ToString();
                    }

                    version = new Version(bVersion);
                }
                catch {}
            }

            return version;
        }

        /// <summary>
        /// 设置Ie浏览器的渲染模式，以保障新的Ie浏览器特性支持
        /// </summary>
        public static void FixWebBrowserRenderMode()
        {
            var ieVersion = GetIeVersion();
            // Nothing is written when no version is found or the major version is below 8.
            if (ieVersion != null && ieVersion.Major >= 8)
            {
                // 8000 remains only for majors above 11, which no branch matches; for example,
                // major 11 gives 11001.
                int renderMode = 8000;
                if (ieVersion.Major == 8)
                    renderMode = 8888;
                else if (ieVersion.Major == 9)
                    renderMode = 9999;
                else if (ieVersion.Major == 10)
                    renderMode = 10001;
                else if (ieVersion.Major == 11)
                    renderMode = 11001;

                // 将渲染模式加入注册表
                FileInfo fi = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
                // The value name is the bare executable file name, so the setting applies to any
                // program with that file name.
                string exeName = fi.Name;
                try
                {
                    var keyControl = @"Software\Microsoft\Internet Explorer\Main\FeatureControl";
                    var keyBrowserEmu = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
                    var root = Registry.CurrentUser;
                    var rkControl = root.OpenSubKey(keyControl, true);
                    if (rkControl == null) rkControl = root.CreateSubKey(keyControl);
                    if (rkControl != null) rkControl.Close();
                    // Passing true requests write access. A null result means the key is absent,
                    // and CreateSubKey is used instead.
                    var rkBrowserEmu = root.OpenSubKey(keyBrowserEmu, true);
                    if (rkBrowserEmu == null) rkBrowserEmu = root.CreateSubKey(keyBrowserEmu);

                    if (rkBrowserEmu != null)
                    {
                        // The value is stored as a DWORD under HKEY_CURRENT_USER, so it needs no
                        // administrator rights and applies only to this user.
                        rkBrowserEmu.SetValue(exeName, renderMode, RegistryValueKind.DWord);
                        rkBrowserEmu.Close();
                    }
                }
                catch { }   
            }
        }

        /// <summary>
        /// 清除Ie浏览器的缓存
        /// </summary>
        public static void ClearIeCache()
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            // Commands are piped to a hidden command shell, and the method returns once they are
            // written without waiting for them to run.
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();

            p.StandardInput.WriteLine("RunDll32.exe InetCpl.cpl,ClearMyTracksByProcess 8");
            p.StandardInput.WriteLine("RunDll32.exe InetCpl.cpl,ClearMyTracksByProcess 2");
            p.StandardInput.WriteLine("exit");
        }
    }
}
