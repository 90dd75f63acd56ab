using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Tallatix.InternetUpdate;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;
using Tests.UpdateBL;
using Xunit;

namespace Tests.LisaRunner
{
    /// <summary>
    /// LisaRunner against the sample installation of the update search (products Demo and Kasse, whose LDC
    /// files lie in the products' folders) and its local update server.
    /// </summary>
    [Collection("UpdateBL")]
    public class LisaRunnerTests : IDisposable
    {
        private readonly SampleInstallation _sample;

        public LisaRunnerTests(SampleInstallation sample)
        {
            _sample = sample;
            _sample.Reset();
        }

        private string Program(string product) => Path.Combine(_sample.Root, "install", product, "lx.exe");

        /// <summary>
        /// Runs LisaRunner's Main on a thread of its own; the first window it shows is noted and closed:
        /// "UpdateForm", or the message box as "caption: text".
        /// </summary>
        private static string RunMain(params string[] args)
        {
            string shown = null;
            var thread = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !f.InvokeRequired && f.Visible);
                    if (form == null)
                        return;
                    timer.Stop();
                    // Mono's message box keeps its text in the field msgbox_text
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                    shown = form is UpdateForm ? "UpdateForm" : form.Text + ": " + text;
                    form.Close();
                };
                timer.Start();
                var main = typeof(LisaImplementation).Assembly.GetType("LisaRunner.Program").GetMethod("Main");
                main.Invoke(null, new object[] { args });
                timer.Dispose();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(120)), "LisaRunner did not end");
            return shown;
        }

        [Fact]
        public void Main_SearchesTheProductOfThePath_AndOpensTheUpdateWindow()
        {
            Assert.Equal("UpdateForm", RunMain("/LxInstalliert=" + Program("demo"), "/Brandless"));
            Assert.True(ConfigManager.Instance.BrandLess);
            var sections = DownloadManager.Instance.GetDownloadItems().Select(i => i.Section).OrderBy(s => s);
            Assert.Equal(new[] { "Demo_1_1", "Demo_Dienst", "Demo_Plus", "Demo_Zusatz" }, sections);

            Assert.Equal("Info Service - Fehler: Unter '/opt/nirgends/lx.exe' ist kein Produkt installiert.",
                RunMain("/LxInstalliert=/opt/nirgends/lx.exe", "/Brandless"));
            Assert.Equal("Info Service - Fehler: lxInstalliert invalid", RunMain("/Brandless", "/andere"));
            Assert.Equal("Info Service - Fehler: some Parameters are missing", RunMain("/LxInstalliert=" + Program("demo")));
        }

        [Fact]
        public void GetUpdatesCountIntern_CountsTheUpdatesOfThatProductOnly()
        {
            ConfigManager.Instance.ProductUpdateMode = true;
            var lisa = new LisaImplementation();
            Assert.Equal(4, lisa.GetUpdatesCountIntern(Program("demo"), IntPtr.Zero));
            Assert.Equal(0, lisa.GetUpdatesCountIntern(Program("kasse"), IntPtr.Zero));
            Assert.Empty(DownloadManager.Instance.GetDownloadItems());
        }

        public void Dispose()
        {
            ConfigManager.Instance.ProductUpdateMode = false;
            ConfigManager.Instance.BrandLess = false;
        }
    }
}
