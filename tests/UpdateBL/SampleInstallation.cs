using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;
using Xunit;

namespace Tests.UpdateBL
{
    [CollectionDefinition("UpdateBL")]
    public class UpdateBLCollection : ICollectionFixture<SampleInstallation>
    {
    }

    /// <summary>
    /// The sample installation (sample/make-sample.sh) in the test root, served by a local update server
    /// (HttpListener on 127.0.0.1:17210, the port the sample LDCs and App.config name).
    /// </summary>
    public class SampleInstallation : IDisposable
    {
        public const int Port = 17210;
        public const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        public readonly string Root;
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");

        /// <summary>Requests for this path (e.g. "/demo/demo-dienst.zip") are answered after two seconds.</summary>
        public volatile string SlowPath;

        public SampleInstallation()
        {
            Root = Path.Combine(Environment.GetEnvironmentVariable("TALLATIX_TEST_ROOT"), "updatebl", "sample");
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateBL", "sample", "make-sample.sh");
            var make = Process.Start(new ProcessStartInfo("bash", $"\"{script}\" \"{Root}\" {Port}") { UseShellExecute = false, RedirectStandardError = true });
            string error = make.StandardError.ReadToEnd();
            make.WaitForExit();
            Assert.True(make.ExitCode == 0, error);
            CopyFolder(Path.Combine(Root, "install"), Path.Combine(Root, "install.orig"));

            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            ConfigManager.Instance.CreateWebAccess();

            // the stand-in shutdown (stubs/shutdown) comes first on PATH: ShutdownUtil must never reach the machine's own
            var shutdown = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateBL", "shutdown");
            Process.Start("chmod", $"+x \"{shutdown}/shutdown\"").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", shutdown + Path.PathSeparator + _path);
        }

        public static string ShutdownLog => Path.Combine(Environment.GetEnvironmentVariable("HOME"), "shutdown.log");

        public string Server => Path.Combine(Root, "server");

        public static IContextMode Automatic => new ContextMode(IntPtr.Zero, false);

        public static IDownloadManager Manager => DownloadManager.Instance;

        /// <summary>Back to the installed state of the sample: local LDCs, no downloads, versions 1.0.</summary>
        public void Reset()
        {
            foreach (var folder in new[] { "demo", "kasse" })
            {
                var target = Path.Combine(Root, "install", folder);
                Directory.Delete(target, true);
                CopyFolder(Path.Combine(Root, "install.orig", folder), target);
            }
            using (var demo = Registry.LocalMachine.CreateSubKey(@"Software\Tallatix\Installiert\Demo"))
            {
                demo.SetValue("VERSION", "1.0");
                demo.SetValue("ZUSATZ", "1.0");
            }
            foreach (var code in new[] { "{6f1d2a10-0000-4000-8000-000000000001}", "{6f1d2a10-0000-4000-8000-000000000002}" })
            {
                using (var product = Registry.LocalMachine.CreateSubKey(Uninstall + code))
                {
                    product.SetValue("DisplayVersion", "1.0.0.0");
                }
            }
            SlowPath = null;
        }

        /// <summary>Runs CheckForUpdates for all products and returns the items by section.</summary>
        public IDownloadItem Item(string section)
        {
            return Manager.GetDownloadItems().Single(i => i.Section == section);
        }

        /// <summary>
        /// Shows the update window on a UI thread of its own (STA) inside its message loop, as a program does,
        /// runs the test body from its Shown event and closes it; the test runner's thread never pumps WinForms
        /// messages (under Mono that spoils later message loops of other threads).
        /// </summary>
        public static void WithUpdateWindow(Action<UpdateForm> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                var form = new UpdateForm();
                form.Shown += (sender, e) =>
                {
                    try { body(form); }
                    catch (Exception ex) { error = ex; }
                    finally { form.Close(); }
                };
                form.Init();
                Application.Run(form);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "UI thread did not end");
            if (error != null)
            {
                throw new Exception(error.Message, error);
            }
        }

        /// <summary>Waits for the condition, pumping the WinForms message loop on a UI thread (OnUiThread).</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                {
                    Application.DoEvents();
                }
                Thread.Sleep(50);
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath;
                if (path == SlowPath)
                {
                    Thread.Sleep(2000);
                }
                var file = Path.Combine(Server, Uri.UnescapeDataString(path).TrimStart('/'));
                if (File.Exists(file))
                {
                    var data = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = data.Length;
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (var folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _path);
            _listener.Close();
        }
    }
}
