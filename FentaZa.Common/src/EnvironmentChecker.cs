/*
 * Probes the machine through the registry and the start-up path. Two checks look for installed x86
 * runtimes, and two check where the running program was started from. Registry errors are
 * swallowed and read as not installed.
 */
using System;
using System.Windows.Forms;

using Microsoft.Win32;

namespace FentaZa.Common
{
    public class EnvironmentChecker
    {
        /// <summary>
        /// 检测vc2015 x86是否安装
        /// </summary>
        public static bool IsVC2015_x86_Installed()
        {
            string regPath = null;
            // On 64-bit Windows, 32-bit entries appear under Wow6432Node in the 64-bit view, so
            // the path is chosen by OS bitness.
            if (Environment.Is64BitOperatingSystem)
                regPath = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x86";
            else
                regPath = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x86";

            bool installed = false;
            try
            {
                RegistryKey local = Registry.LocalMachine;
                RegistryKey subKey = local.OpenSubKey(regPath);
                if (subKey != null)
                {
                    object installedObj = subKey.GetValue("Installed");
                    // Only a value whose text is exactly "1" counts; a missing key or value gives
                    // false.
                    if (installedObj != null && installedObj.ToString() == "1")
                        installed = true;
                    subKey.Close();
                }
            }
            catch { }

            return installed;
        }

        /// <summary>
        /// 检测Vc2013是否安装
        /// </summary>
        public static bool IsVC2013_x86_Installed()
        {
            // The check succeeds when any one of these keys has a default value equal to its own
            // name.
            string[] clsids = 
            {
                "{f65db027-aff3-4070-886a-0d87064aabb1}",
                "{5e4b593b-ca3c-429c-bc49-b51cbf46e72a}",
                "{48e8f45a-c463-4b50-9c55-e7e638ec02ca}",
                "{61087a79-ac85-455c-934d-1fa22cc64f36}"
            };

            foreach (var guid in clsids)
            {
                string registryName = string.Format(@"Installer\Dependencies\{0}", guid);
                object obj = GetRegistryValue(registryName);
                if (obj != null && obj.ToString() == guid)
                    return true;
            }
            return false;
        }

        private static object GetRegistryValue(string registryName)
        {
            object obj = null;
            try
            {
                RegistryKey classesRoot = Registry.ClassesRoot;
                RegistryKey subKey = classesRoot.OpenSubKey(registryName);
                if (subKey != null)
                {
                    // GetValue with an empty name reads the default value of the key.
                    obj = subKey.GetValue("");
                    subKey.Close();
                }
            }
            catch { }
            return obj;
        }

        public static bool IsInDesktop()
        {
            // Trailing backslashes are trimmed on both sides so that a path with and without one
            // compares equal, and case is ignored.
            string appStartPath = Application.StartupPath.TrimEnd('\\');
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory).TrimEnd('\\');
            if (appStartPath.Equals(desktopPath, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsInZip()
        {
            string tempPath = System.IO.Path.GetTempPath().TrimEnd('\\');
            string currentJfcDir = Application.StartupPath;
            // This is a prefix match, so any folder below the temp path counts as well.
            if (currentJfcDir.StartsWith(tempPath, StringComparison.CurrentCultureIgnoreCase))
            {
                //从临时目录启动，认为是直接从压缩包启动运行
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
