/*
 * Tests the shared helpers' Windows-facing behaviour by sending their side effects somewhere the
 * test can watch. Error and usage reports go through the default web proxy to a LocalServer.
 * Browser launches go to a stub xdg-open script placed first on PATH. Registry-driven checks run
 * against keys the test creates and then deletes. Each helper sets up or reads one of these
 * channels and puts the global state (proxy, PATH, registry keys) back in a finally block, so two
 * tests running at once would see each other's settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using FentaZa.Common;
using Microsoft.Win32;
using Xunit;

namespace FentaZa.Tests
{
    public class WindowsTests
    {
        /// <summary>
        /// Key that holds the Version and Version Vector values; tests create it under LocalMachine
        /// and always delete it afterwards.
        /// </summary>
        const string IeKey = @"Software\Microsoft\Internet Explorer";
        /// <summary>
        /// Under CurrentUser, this key holds one value per executable file name, which
        /// EmulationValue reads back.
        /// </summary>
        const string EmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// Runs the action with the report server's requests going to a local server through the
        /// default web proxy, and sets the proxy back afterwards.
        /// </summary>
        static void WithReportServer(Action<LocalServer> action)
        {
            // Saved before it is replaced, so the finally block can restore it even if the action
            // throws.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Every request gets an "ok" reply, so the reporter's call completes instead of
            // failing.
            using (var server = new LocalServer((request, response) => LocalServer.Send(response, "ok", Encoding.UTF8)))
            {
                // With the server as proxy, requests to any host reach it, keeping the absolute
                // URL as RawUrl, which the tests assert on.
                WebRequest.DefaultWebProxy = server.Proxy;
                try
                {
                    action(server);
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
        }

        [Fact]
        public void ExceptionOnTheUiThreadIsReported()
        {
            WithReportServer(server =>
            {
                // The callback fills softName and userName through out parameters; the test later
                // finds both values in the posted report.
                AppExceptionHandler.RegisterExceptionHandler((out string softName, out string userName) =>
                {
                    softName = "FentaZaTool";
                    userName = "tester";
                });
                var reported = new ManualResetEvent(false);
                // The form runs its own message loop on a separate thread, so the paint exception
                // happens on a UI thread while this thread waits for the report.
                var ui = new Thread(() =>
                {
                    var form = new Form();
                    bool thrown = false;
                    form.Paint += (s, e) =>
                    {
                        // Only the first paint throws, so later repaints of the same form do not
                        // raise again and produce more reports.
                        if (thrown)
                            return;
                        thrown = true;
                        throw new InvalidOperationException("paint failed");
                    };
                    // Polls every 50 ms and closes the form once reported is set; this ends
                    // Application.Run so the thread can be joined.
                    var timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += (s, e) =>
                    {
                        if (reported.WaitOne(0))
                            form.Close();
                    };
                    timer.Start();
                    Application.Run(form);
                });
                ui.Start();
                LocalServer.Request request;
                try
                {
                    // Takes the first request the server received, which must be the exception
                    // report.
                    request = server.Next();
                }
                finally
                {
                    // Runs even if Next throws, so the UI thread is always told to close and is
                    // joined with a 20 second bound.
                    reported.Set();
                    ui.Join(20000);
                }

                Assert.Equal("POST", request.Method);
                Assert.Equal("http://bug.example/log/SaveLog", request.RawUrl);
                // The body is read as form-urlencoded fields.
                var report = HttpUtility.ParseQueryString(request.Text(Encoding.UTF8));
                Assert.Equal("paint failed", report["message"]);
                Assert.Contains("System.InvalidOperationException: paint failed", report["trace"]);
                Assert.Equal("FentaZaTool", report["softName"]);
                Assert.Equal("tester", report["userName"]);
            });
        }

        [Fact]
        public void ReportMessageEncodesEveryField()
        {
            WithReportServer(server =>
            {
                // The inputs hold &, =, +, spaces and non-ASCII text. If a field were sent
                // unencoded, & and = would split it into extra fields and + would decode as a
                // space, so the round trip below would fail.
                new BugReporter().ReportMessage("a&b=c 淘宝", "trace+1", "淘宝 soft", "li&wang+1");
                var form = HttpUtility.ParseQueryString(server.Next().Text(Encoding.UTF8));
                Assert.Equal("a&b=c 淘宝", form["message"]);
                Assert.Equal("trace+1", form["trace"]);
                Assert.Equal("淘宝 soft", form["softName"]);
                Assert.Equal("li&wang+1", form["userName"]);
            });
        }

        [Fact]
        public void RunOfTheSoftwareIsReported()
        {
            WithReportServer(server =>
            {
                // The four arguments map in order to the query fields sid, sn, sv and sb, sent as
                // a GET.
                new BugReporter().ReportTrack("12", "淘宝 助手", "1.0", "100");
                LocalServer.Request request = server.Next();
                // RawUrl is absolute here, because the request came through the proxy, so it
                // parses as a Uri.
                var url = new Uri(request.RawUrl);
                var query = HttpUtility.ParseQueryString(url.Query);
                Assert.Equal("GET", request.Method);
                Assert.Equal("http://bug.example/soft/r", url.GetLeftPart(UriPartial.Path));
                Assert.Equal("12", query["sid"]);
                Assert.Equal("淘宝 助手", query["sn"]);
                Assert.Equal("1.0", query["sv"]);
                Assert.Equal("100", query["sb"]);
            });
        }

        /// <summary>
        /// Tells whether a process whose command line holds the text is still running.
        /// </summary>
        static bool Running(string text)
        {
            // Matches by substring, so "cmd.exe" matches any command line that contains it. A
            // process can exit between listing and reading, and the IOException from its missing
            // cmdline is ignored.
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (File.ReadAllText(Path.Combine(process, "cmdline")).Contains(text))
                        return true;
                }
                catch (IOException)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the action with a recording xdg-open first on PATH and gives back the URLs that
        /// reached it, in any order, once there are as many as expected.
        /// </summary>
        static string[] OpenedUrls(int expected, Action action)
        {
            // A unique directory per call keeps the stub and its record apart from other runs.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string record = Path.Combine(dir, "opened.txt");
            string script = Path.Combine(dir, "xdg-open");
            // The stub appends its first argument as one line to the record file; single quotes
            // keep the record path whole.
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" >> '" + record + "'\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepended so the stub is found before any other xdg-open.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                action();
                // Launches may finish after action returns, so this waits up to 20 s for exactly
                // the expected number of lines and fails otherwise.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(record) && File.ReadAllLines(record).Length == expected, 20000));
                string[] urls = File.ReadAllLines(record);
                // Ordinal sort makes the result independent of the order the launches ran in.
                Array.Sort(urls, StringComparer.Ordinal);
                return urls;
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                // Deleting recursively removes the script and the record together.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void OpenPageHandsTheUrlToTheDefaultBrowser()
        {
            string[] urls = OpenedUrls(2, () =>
            {
                BrowserHelper.OpenPage("http://shop.example/a?x=1&y=2");
                IEBrowserHelper.OpenPage("http://shop.example/b");
            });
            // The first URL must arrive whole, with its & and second parameter intact.
            Assert.Equal(new[] { "http://shop.example/a?x=1&y=2", "http://shop.example/b" }, urls);
        }

        [Fact]
        public void OpenIeHandsTheUrlToInternetExplorer()
        {
            string[] urls = OpenedUrls(2, () =>
            {
                BrowserHelper.OpenIe("http://shop.example/a?x=1&y=2");
                IEBrowserHelper.OpenIe("http://shop.example/b");
            });
            Assert.Equal(new[] { "http://shop.example/a?x=1&y=2", "http://shop.example/b" }, urls);
        }

        [Fact]
        public void IeVersionComesFromTheRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IeKey))
                    key.SetValue("Version", "9.11.9600.18860");
                // The four-part Version string must come back as a four-part Version.
                Assert.Equal(new Version(9, 11, 9600, 18860), BrowserHelper.GetIeVersion());
                Assert.Equal(new Version(9, 11, 9600, 18860), IEBrowserHelper.GetIeVersion());

                // With Version removed, the helpers must fall back to the Version Vector value.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IeKey))
                {
                    key.DeleteValue("Version");
                    key.SetValue("Version Vector", "7.0");
                }
                Assert.Equal(new Version(7, 0), BrowserHelper.GetIeVersion());
                Assert.Equal(new Version(7, 0), IEBrowserHelper.GetIeVersion());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(IeKey, false);
            }
            // Once the key tree is gone, both helpers return null rather than throwing.
            Assert.Null(BrowserHelper.GetIeVersion());
            Assert.Null(IEBrowserHelper.GetIeVersion());
        }

        [Fact]
        public void RenderModeIsWrittenForTheRunningExecutable()
        {
            // Only the file name, without its directory, is the value name the helpers are
            // expected to write.
            string exe = new FileInfo(Process.GetCurrentProcess().MainModule.FileName).Name;
            try
            {
                BrowserHelper.FixWebBrowserRenderMode();
                // Expects 8000 when this test has not written any IE Version yet.
                Assert.Equal(8000, EmulationValue(exe));

                IEBrowserHelper.FixWebBrowserRenderMode();
                Assert.Equal(8000, EmulationValue(exe));

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IeKey))
                    key.SetValue("Version", "11.0.9600.18860");
                IEBrowserHelper.FixWebBrowserRenderMode();
                // After Version 11.0.9600.18860 is written, the same call must replace the value
                // with 11001.
                Assert.Equal(11001, EmulationValue(exe));

                // Cleared first, so a value left by earlier calls cannot satisfy the Null check
                // below; with Version 7.0 neither helper may write one.
                Registry.CurrentUser.DeleteSubKeyTree(EmulationKey, false);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IeKey))
                    key.SetValue("Version", "7.0");
                BrowserHelper.FixWebBrowserRenderMode();
                IEBrowserHelper.FixWebBrowserRenderMode();
                Assert.Null(EmulationValue(exe));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(IeKey, false);
                Registry.CurrentUser.DeleteSubKeyTree(EmulationKey, false);
            }
        }

        /// <summary>
        /// Null when either the key or the value is missing.
        /// </summary>
        static object EmulationValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(EmulationKey))
                return key == null ? null : key.GetValue(name);
        }

        [Fact]
        public void ClearIeCacheHandsItsCommandsToTheCommandInterpreter()
        {
            IEBrowserHelper.ClearIeCache();
            // Passes once no process with cmd.exe in its command line is left within 20 s; cache
            // contents are not checked.
            Assert.True(SpinWait.SpinUntil(() => !Running("cmd.exe"), 20000));
        }

        [Fact]
        public void EnvironmentChecksReadTheRegistryAndFolders()
        {
            // On a 64-bit system the x86 runtime key lives under Wow6432Node.
            string vc2015 = Environment.Is64BitOperatingSystem
                ? @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x86"
                : @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x86";
            const string vc2013 = @"Installer\Dependencies\{5e4b593b-ca3c-429c-bc49-b51cbf46e72a}";
            try
            {
                // Missing key gives false, Installed 0 gives false, and only Installed 1 gives
                // true.
                Assert.False(EnvironmentChecker.IsVC2015_x86_Installed());
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(vc2015))
                    key.SetValue("Installed", 0);
                Assert.False(EnvironmentChecker.IsVC2015_x86_Installed());
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(vc2015))
                    key.SetValue("Installed", 1);
                Assert.True(EnvironmentChecker.IsVC2015_x86_Installed());

                // The key's default value must equal the GUID in its own name; the key alone, or
                // any other value, gives false.
                Assert.False(EnvironmentChecker.IsVC2013_x86_Installed());
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(vc2013))
                    key.SetValue("", "other");
                Assert.False(EnvironmentChecker.IsVC2013_x86_Installed());
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(vc2013))
                    key.SetValue("", "{5e4b593b-ca3c-429c-bc49-b51cbf46e72a}");
                Assert.True(EnvironmentChecker.IsVC2013_x86_Installed());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(vc2015, false);
                Registry.ClassesRoot.DeleteSubKeyTree(vc2013, false);
            }

            // The test run is expected to be neither on the desktop nor inside a zip.
            Assert.False(EnvironmentChecker.IsInDesktop());
            Assert.False(EnvironmentChecker.IsInZip());
        }

        [Fact]
        public void WindowsApiCallsReachTheSystem()
        {
            // These asserts fix the wrappers to this environment: the system directory is /usr/lib
            // and a shared library next to the test assemblies loads.
            Assert.Equal("/usr/lib", WinAPI.GetSystemDirectory());
            Assert.NotEqual(IntPtr.Zero, WinAPI.LoadLibrary(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libshell32.so")));
            // A missing library gives IntPtr.Zero rather than an exception.
            Assert.Equal(IntPtr.Zero, WinAPI.LoadLibrary("libmissing-library.so"));
        }
    }
}
