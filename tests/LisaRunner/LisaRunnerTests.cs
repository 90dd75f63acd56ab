using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;
using Tests.UpdateBL;
using Xunit;

namespace Tests.LisaRunner
{
    /// <summary>LisaRunner (009) with the sample installation of the update business layer.</summary>
    [Collection("UpdateBL")]
    public class LisaRunnerTests : IDisposable
    {
        private readonly SampleInstallation _sample;

        public LisaRunnerTests(SampleInstallation sample)
        {
            _sample = sample;
            _sample.Reset();
        }

        public void Dispose()
        {
            // Program.Main switches the business layer to product mode; the other tests search in push mode.
            ConfigManager.Instance.ProductUpdateMode = false;
            ConfigManager.Instance.BrandLess = false;
        }

        private string Program(string product) => Path.Combine(_sample.Root, "install", product, "lx.exe");

        /// <summary>
        /// Runs LisaRunner's Main, closes the first window it opens and returns its title and its text
        /// (message box) or the titles of its update list (update window).
        /// </summary>
        private static (string Title, string Text) RunMain(params string[] args)
        {
            string title = null, text = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (form == null)
                {
                    return;
                }
                timer.Stop();
                title = form.Text;
                var grid = Controls(form).OfType<DataGridView>().FirstOrDefault();
                text = grid != null
                    ? string.Join("|", grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells["_titleCol"].Value))
                    : (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                form.Close();
            };
            timer.Start();
            try
            {
                Assembly.Load("LisaRunner").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                timer.Dispose();
            }
            return (title, text);
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        [Fact]
        public void StartedWithTheSampleProductOpensTheUpdateWindowWithItsUpdates()
        {
            var (title, text) = RunMain("/LxInstalliert=" + Program("demo"), "/Brandless");

            Assert.EndsWith(" - Updates", title);
            Assert.Equal("Tallatix Demo 1.1 Übersicht|Tallatix Demo Zusatz|Tallatix Demo Dienst 2.0|Tallatix Demo Plus 2.0", text);
            Assert.True(ConfigManager.Instance.BrandLess);
        }

        [Fact]
        public void StartedWithOnlyTheInstallSwitchOpensTheUpdateWindowWithBranding()
        {
            var (title, _) = RunMain("/LxInstalliert=" + Program("demo"));

            Assert.EndsWith(" - Updates", title);
            Assert.False(ConfigManager.Instance.BrandLess);
        }

        [Fact]
        public void MissingInstallSwitchOrUnknownProgramEndInTheErrorMessage()
        {
            Assert.Equal(("Info Service - Fehler", "lxInstalliert invalid"), RunMain("/Brandless", "/Unbekannt"));

            var unknown = Path.Combine(_sample.Root, "install", "lx.exe");
            Assert.Equal(("Info Service - Fehler", "Zu '" + unknown + "' ist kein Produkt installiert."), RunMain("/lxinstalliert=" + unknown, "/Brandless"));
        }

        [Fact]
        public void GetUpdatesCountInternSearchesOnlyTheProductAtThatPath()
        {
            ConfigManager.Instance.ProductUpdateMode = true;
            var lisa = new LisaImplementation();

            Assert.Equal(4, lisa.GetUpdatesCountIntern(Program("demo"), IntPtr.Zero));
            Assert.All(DownloadManager.Instance.GetDownloadItems(), item => Assert.Equal("Tallatix Demo", item.Product));

            Assert.Equal(0, lisa.GetUpdatesCountIntern(Program("kasse"), IntPtr.Zero));
        }
    }
}
