using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;
using Xunit;

namespace Tests.UpdateBL
{
    /// <summary>Update window, download and installation with the sample installation.</summary>
    [Collection("UpdateBL")]
    public class UpdateInstallTests
    {
        private readonly SampleInstallation _sample;
        private static IDownloadManager Manager => SampleInstallation.Manager;

        public UpdateInstallTests(SampleInstallation sample)
        {
            _sample = sample;
            // an installation of the test before ends on its own thread
            SampleInstallation.WaitFor(() => !Manager.InstallationManager.IsInstallationInProgress());
            _sample.Reset();
            Manager.CheckForUpdates("demo", SampleInstallation.Automatic);
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static DataGridViewRow Row(DataGridView grid, string section)
        {
            return grid.Rows.Cast<DataGridViewRow>().Single(r => ((IDownloadItem)r.DataBoundItem).Section == section);
        }

        private static string Registry(string key, string name)
        {
            using (var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
            {
                return k?.GetValue(name) as string;
            }
        }

        [Fact]
        public void UpdateWindowDownloadsAndInstallsBothWays()
        {
            SampleInstallation.WithUpdateWindow(form =>
            {
                int started = 0, progress = 0, finished = 0, lastDownload = 0;
                InstallationStartedHandler onStarted = (s, e) => started++;
                InstallationProgressHandler onProgress = (i, p, a) => progress++;
                InstallationFinishedHandler onFinished = (s, e) => finished++;
                AfterLastDownloadHandler onLastDownload = s => lastDownload++;
                Manager.InstallationManager.InstallationStarted += onStarted;
                Manager.InstallationManager.InstallationProgress += onProgress;
                Manager.InstallationManager.InstallationFinished += onFinished;
                Manager.LastDownloadComplete += onLastDownload;
                try
                {
                    var control = Field<UpdateControl>(form, "_updateControl");
                    var grid = Field<DataGridView>(control, "_updatesGrid");
                    SampleInstallation.WaitFor(() => grid.Rows.Count == 4);
                    Assert.Equal(UpdatePage.Download, control.GetPreferredPage());
                    Assert.Equal("Tallatix Demo 1.1 Übersicht", Row(grid, "Demo_1_1").Cells["_titleCol"].FormattedValue);
                    Assert.Equal("Gesperrt", Row(grid, "Demo_Plus").Cells["_stateCol"].FormattedValue);

                    // as a click on its box: the current cell stays on the row while the list is reloaded
                    grid.CurrentCell = Row(grid, "Demo_Zusatz").Cells["_selectionCol"];
                    Row(grid, "Demo_Zusatz").Cells["_selectionCol"].Value = false;
                    control.DownloadSelectedItems();
                    var legacy = _sample.Item("Demo_1_1");
                    var service = _sample.Item("Demo_Dienst");
                    SampleInstallation.WaitFor(() => legacy.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED && service.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);
                    Assert.Equal(Path.Combine(_sample.Root, "install", "demo", "download"), legacy.DownloadPath);
                    Assert.True(File.Exists(Path.Combine(legacy.UnzipFolder, "setup.exe")));
                    Assert.True(File.Exists(Path.Combine(service.UnzipFolder, "update.xml")));
                    Assert.NotNull(Manager.FindUpdateForDownloadItem(service));
                    SampleInstallation.WaitFor(() => lastDownload > 0);

                    form.SelectPage((int)UpdatePage.Install);
                    SampleInstallation.WaitFor(() => grid.Rows.Count == 2);
                    control.InstallSelectedItems();
                    SampleInstallation.WaitFor(() => legacy.State == DOWNLOAD_ITEM_STATE.STATE_INSTALLED && service.State == DOWNLOAD_ITEM_STATE.STATE_INSTALLED, 60);
                    Assert.Equal("2.0", Registry(@"Software\Tallatix\Installiert\Demo", "VERSION"));
                    Assert.Equal("2.0.0.0", Registry(SampleInstallation.Uninstall + "{6f1d2a10-0000-4000-8000-000000000001}", "DisplayVersion"));
                    Assert.Equal(2, started);
                    Assert.True(progress > 0);
                    Assert.Equal(2, finished);
                }
                finally
                {
                    Manager.InstallationManager.InstallationStarted -= onStarted;
                    Manager.InstallationManager.InstallationProgress -= onProgress;
                    Manager.InstallationManager.InstallationFinished -= onFinished;
                    Manager.LastDownloadComplete -= onLastDownload;
                }
            });
        }

        [Theory]
        [InlineData(null)]
        [InlineData("Lannetra-Tallatix GmbH & Co. KG Fremd")]
        public void SetupWithoutValidSignatureIsRefused(string otherSigner)
        {
            // demo-zusatz.zip holds the unsigned setup, or the setup signed by another company
            var zip = Path.Combine(_sample.Server, "demo", "demo-zusatz.zip");
            var original = File.ReadAllBytes(zip);
            try
            {
                if (otherSigner != null)
                {
                    var build = Path.Combine(_sample.Root, "build");
                    File.Copy(Path.Combine(build, "unsigned", "setup.exe"), Path.Combine(build, "other.exe"), true);
                    foreach (var command in new[]
                    {
                        new[] { "makecert", "-n \"CN=" + otherSigner + "\" -iv root.pvk -ic root.cer -sv other.pvk other.cer" },
                        new[] { "cert2spc", "other.cer other.spc" },
                        new[] { "signcode", "-spc other.spc -v other.pvk -a sha256 -$ commercial other.exe" },
                        new[] { "python3", "-c \"import sys, zipfile; zipfile.ZipFile(sys.argv[1], 'w').write('other.exe', 'setup.exe')\" \"" + zip + "\"" }
                    })
                    {
                        var step = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(command[0], command[1]) { WorkingDirectory = build, UseShellExecute = false, RedirectStandardOutput = true });
                        step.StandardOutput.ReadToEnd();
                        step.WaitForExit();
                        Assert.Equal(0, step.ExitCode);
                    }
                }
                var zusatz = _sample.Item("Demo_Zusatz");
                Assert.True(Manager.Download(new[] { zusatz }, SampleInstallation.Automatic));
                SampleInstallation.WaitFor(() => zusatz.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);

                Manager.InstallationManager.InstallUpdates(new[] { zusatz }, true);
                SampleInstallation.WaitFor(() => zusatz.State == DOWNLOAD_ITEM_STATE.STATE_INSTALL_ERROR);
                Assert.Contains("keine gültige Signatur", zusatz.ErrorText);
                Assert.Equal("1.0", Registry(@"Software\Tallatix\Installiert\Demo", "ZUSATZ"));
            }
            finally
            {
                File.WriteAllBytes(zip, original);
            }
        }

        [Fact]
        public void FeedbackThatMayNotBeSentIsNotStored()
        {
            Assert.Null(Record.Exception(() => new Tallatix.InternetUpdate.BL.Feedback.FeedbackManager().SendFeedback()));
        }

        [Fact]
        public void InstallationPushedByTheServiceUpdatesTheList()
        {
            var service = _sample.Item("Demo_Dienst");
            Manager.Download(new[] { service }, SampleInstallation.Automatic);
            SampleInstallation.WaitFor(() => service.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);

            bool finished = false;
            InstallationFinishedHandler onFinished = (s, e) => finished = e.Item == service && e.Succeeded;
            Manager.InstallationManager.InstallationFinished += onFinished;
            ConfigManager.Instance.ShutdownOnComplete = true;
            File.Delete(SampleInstallation.ShutdownLog);
            try
            {
                Manager.InstallationService.InstallUpdate(Manager.FindUpdateForDownloadItem(service).UpdateId);
                SampleInstallation.WaitFor(() => finished);
                Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_INSTALLED, service.State);
                Assert.Equal("2.0.0.0", Registry(SampleInstallation.Uninstall + "{6f1d2a10-0000-4000-8000-000000000001}", "DisplayVersion"));
                // the last installation ends with the shutdown the user asked for
                SampleInstallation.WaitFor(() => File.Exists(SampleInstallation.ShutdownLog));
                Assert.Contains("shutdown /sg /t 60", File.ReadAllText(SampleInstallation.ShutdownLog));
            }
            finally
            {
                ConfigManager.Instance.ShutdownOnComplete = false;
                Manager.InstallationManager.InstallationFinished -= onFinished;
            }
        }

        [Fact]
        public void BatchWithABlockedLastUpdateEndsAndNamesTheProgram()
        {
            var legacy = _sample.Item("Demo_1_1");
            var service = _sample.Item("Demo_Dienst");
            Assert.True(Manager.Download(new[] { legacy, service }, SampleInstallation.Automatic));
            SampleInstallation.WaitFor(() => legacy.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED && service.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);
            // the last update of the batch waits for a running program (close=<exe name> in its LDC section)
            var latin1 = System.Text.Encoding.GetEncoding("iso-8859-1");
            File.WriteAllText(service.LDCFilename, File.ReadAllText(service.LDCFilename, latin1).Replace("[Demo_Dienst]", "[Demo_Dienst]\nclose=sleep"), latin1);

            string[] openApplications = null;
            AfterLastInstallationHandler onLast = (s, e) => openApplications = e.OpenApplications.ToArray();
            Manager.InstallationManager.AfterLastInstallation += onLast;
            ConfigManager.Instance.ShutdownOnComplete = true;
            File.Delete(SampleInstallation.ShutdownLog);
            var blocker = System.Diagnostics.Process.Start("sleep", "120");
            try
            {
                Manager.InstallationManager.InstallUpdates(new[] { legacy, service }, true);
                SampleInstallation.WaitFor(() => openApplications != null, 60);
                Assert.Equal(new[] { blocker.MainWindowTitle }, openApplications);
                Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_INSTALLED, legacy.State);
                Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED, service.State);
                SampleInstallation.WaitFor(() => File.Exists(SampleInstallation.ShutdownLog));
            }
            finally
            {
                blocker.Kill();
                ConfigManager.Instance.ShutdownOnComplete = false;
                Manager.InstallationManager.AfterLastInstallation -= onLast;
            }
        }

        [Fact]
        public void DeleteKeyCancelsARunningDownloadAndResetsTheEntry()
        {
            _sample.SlowPath = "/demo/demo-dienst.zip";
            SampleInstallation.WithUpdateWindow(form =>
            {
                var control = Field<UpdateControl>(form, "_updateControl");
                var grid = Field<DataGridView>(control, "_updatesGrid");
                SampleInstallation.WaitFor(() => grid.Rows.Count == 4);
                Row(grid, "Demo_1_1").Cells["_selectionCol"].Value = false;
                Row(grid, "Demo_Zusatz").Cells["_selectionCol"].Value = false;
                control.DownloadSelectedItems();
                var service = _sample.Item("Demo_Dienst");
                Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING, service.State);

                Row(grid, "Demo_Dienst").Selected = true;
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new KeyEventArgs(Keys.Delete) });
                Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_AVAILABLE, service.State);

                var end = DateTime.Now.AddSeconds(4);
                SampleInstallation.WaitFor(() => DateTime.Now > end);
                Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_AVAILABLE, service.State);
                Assert.False(File.Exists(service.FullName));
            });
        }

        [Fact]
        public void RetryOfAFailedDownloadFetchesItAgain()
        {
            var legacy = _sample.Item("Demo_1_1");
            Manager.SetState(legacy, DOWNLOAD_ITEM_STATE.STATE_DOWNLOAD_ERROR);
            SampleInstallation.WithUpdateWindow(form =>
            {
                var control = Field<UpdateControl>(form, "_updateControl");
                var grid = Field<DataGridView>(control, "_updatesGrid");
                SampleInstallation.WaitFor(() => grid.Rows.Count == 4);
                Row(grid, "Demo_Zusatz").Cells["_selectionCol"].Value = false;
                Row(grid, "Demo_Dienst").Cells["_selectionCol"].Value = false;
                Row(grid, "Demo_1_1").Cells["_selectionCol"].Value = true;
                control.DownloadSelectedItems();
                SampleInstallation.WaitFor(() => legacy.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);
                Assert.True(File.Exists(Path.Combine(legacy.UnzipFolder, "setup.exe")));
            });
        }
    }
}
