using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Tallatix.InternetUpdate;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;
using Tests.UpdateBL;
using Xunit;

namespace Tests.InfoService
{
    [Collection("InfoService")]
    public class NotificationTests
    {
        [Fact]
        public void PopupCheckbox_SwitchesTheShutdownTheInstallationReads()
        {
            OnUiThread(() =>
            {
                using (var popup = new ButtonNotification(new ButtonNotification.ButtonDefinition("OK", (s, e) => { })))
                {
                    popup.Show();
                    var checkbox = popup.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<CheckBox>().Single();
                    checkbox.CheckState = CheckState.Checked; // as a click does
                    Assert.True(ConfigManager.Instance.ShutdownOnComplete);
                    checkbox.CheckState = CheckState.Unchecked;
                    Assert.False(ConfigManager.Instance.ShutdownOnComplete);
                    popup.Close();
                }
            }, TimeSpan.FromSeconds(30));
        }

        /// <summary>Runs the body on a UI thread of its own (STA), as the Info Service's windows run, and fails with its failure.</summary>
        internal static void OnUiThread(Action body, TimeSpan timeout)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    error = e;
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(timeout));
            Assert.Null(error);
        }

        [Fact]
        public void ProgressNotificationDisposed_StopsTheMarqueeTimerOfItsProgressBar()
        {
            // a notification of its own, since the Info Service's instance is kept for the whole run
            var notification = (Form)Activator.CreateInstance(typeof(InstallationProgressNotification), true);
            var bar = notification.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<ProgressBar>().Single();
            var timer = (System.Windows.Forms.Timer)bar.GetType().GetField("_marqueeTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
            Assert.True(timer.Enabled);

            notification.Dispose();

            Assert.False(timer.Enabled);
        }
    }
    /// <summary>The installation notifications of the Info Service, with the sample installation of the update search.</summary>
    [Collection("UpdateBL")]
    public class ProgressNotificationTests
    {
        private readonly SampleInstallation _sample;

        public ProgressNotificationTests(SampleInstallation sample)
        {
            _sample = sample;
        }

        [Fact]
        public void InstallationStartingWhileTheUpdateWindowIsClosed_ShowsTheProgress()
        {
            var manager = SampleInstallation.Manager;
            SampleInstallation.WaitFor(() => !manager.InstallationManager.IsInstallationInProgress());
            _sample.Reset();
            manager.CheckForUpdates("demo", SampleInstallation.Automatic);
            var service = _sample.Item("Demo_Dienst");
            manager.Download(new[] { service }, SampleInstallation.Automatic);
            SampleInstallation.WaitFor(() => service.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);

            var shown = new ManualResetEventSlim();
            string description = null;
            bool hidden = false;
            // the installation waits at its start until the notification is shown (10 s at most)
            InstallationStartedHandler hold = (s, e) => shown.Wait(10000);
            NotificationTests.OnUiThread(() =>
            {
                try
                {
                    using (new CoreForm(true))
                    {
                        var notification = InstallationProgressNotification.Instance;
                        notification.VisibleChanged += (s, e) =>
                        {
                            if (notification.Visible) { description = notification.Description; shown.Set(); }
                            else hidden = shown.IsSet;
                        };
                        manager.InstallationManager.InstallationStarted += hold;
                        // pushed by the installation service, no update window open
                        manager.InstallationService.InstallUpdate(manager.FindUpdateForDownloadItem(service).UpdateId);
                        SampleInstallation.WaitFor(() => hidden);
                        // its window belongs to this thread, which ends here; it must not stay among the open forms
                        notification.Dispose();
                    }
                }
                finally
                {
                    manager.InstallationManager.InstallationStarted -= hold;
                }
            }, TimeSpan.FromMinutes(1));
            Assert.Equal("Tallatix Demo Dienst 2.0", description);
            Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_INSTALLED, service.State);
        }

        [Fact]
        public void PopupShowNowButton_OpensTheUpdateWindow()
        {
            bool opened = false;
            NotificationTests.OnUiThread(() =>
            {
                ConfigManager.Instance.LastPopupDate = DateTime.Today.AddDays(-1);
                using (var coreForm = new CoreForm(true))
                {
                    new EventManager(coreForm).ShowPopup(coreForm.PopupTitle, "Bitte schließen Sie 'lx.exe'", "jetzt anzeigen", MainForm.Page.PageUpdate);
                    var popup = Application.OpenForms.OfType<ButtonNotification>().Single();
                    popup.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<Button>().Single(b => b.Text == "jetzt anzeigen").PerformClick();
                    opened = coreForm.IsUpdateFormVisible();
                    foreach (var form in Application.OpenForms.OfType<UpdateForm>().ToList())
                        form.Close();
                }
                // the progress notification made with this thread's window ends with it; a later window makes its own
                InstallationProgressNotification.Instance.Dispose();
                typeof(InstallationProgressNotification).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }, TimeSpan.FromMinutes(1));
            Assert.True(opened);
        }
    }
}
