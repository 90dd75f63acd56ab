/*
 * Keeps a single installation progress notification, created on first use of Instance.
 * Installation events set its Description and bar value inside Dispatch. Show displays it only
 * while InstallationManager reports an installation in progress and a Description is set. Closing
 * only hides it, so the one instance stays reusable. OnInstallationFinished clears the
 * Description, which blocks Show until the next start sets it again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;
using System.Security.Cryptography;

namespace Tallatix.InternetUpdate
{
    public class InstallationProgressNotification : Notification
    {
        #region MEMBERS

        private static InstallationProgressNotification _instance;

        private IContainer components;

        private CustomProgressBar progressBar;

        public static InstallationProgressNotification Instance
        {
            get
            {
                // Created lazily with no icon; the constructor is private, so this is the only
                // instance.
                return _instance ?? (_instance = new InstallationProgressNotification
                {
                    Icon = null
                });
            }
        }

        #endregion

        #region METHODS

        private InstallationProgressNotification()
        {
            InitializeComponent();
            // Widens the designer's 500 px bar to the panel width; its Left and Right anchors then
            // keep it stretched.
            progressBar.Width = extraContentPanel.Width;
            Title = "Tallatix-Update wird installiert";
        }

        public new void Show()
        {
            Logger.Debug("Enter:ShowNotification");

            if (IsAllowedToShowNotification())
            {
                Dispatch(() =>
                {
                    // Closes the notification registered as "update". The cast that follows calls
                    // Control.Show, because calling Show on Instance would select this hiding
                    // method again.
                    NotificationStack.Close("update");
                    ((Control)Instance).Show();
                });
            }
        }

        private bool IsAllowedToShowNotification()
        {
            var installationManager = ConfigManager.Instance.DownloadManager.InstallationManager;

            if (!installationManager.IsInstallationInProgress())
            {
                Logger.Debug("Progress notification will not be shown: No installation running");
                return false;
            }

            if (string.IsNullOrEmpty(Description))
            {
                Logger.Debug("Progress notification will not be shown: Description not set");
                return false;
            }

            return true;
        }

        public void OnInstallationStarted(object sender, InstallationStartedEventArgs e)
        {
            Logger.Debug("Enter:InstallationStarted");

            Dispatch(() =>
            {
                // Description is set before Show, since IsAllowedToShowNotification rejects an
                // empty one.
                Description = e.Item.Name;
                AddLineBreak();
                progressBar.Value = 0;

                if (ConfigManager.Instance.IsAlwaysShowProgressNotification)
                    Show();
            });
        }

        public void OnInstallationProgress(IDownloadItem downloadItem, int installationPercent, string action)
        {

            Dispatch(() =>
            {
                Description = downloadItem.Name;
                AddLineBreak();
                // ProgressBar accepts only values from Minimum to Maximum, here the default 0 to
                // 100; values outside that range throw ArgumentOutOfRangeException.
                progressBar.Value = installationPercent;
            });
        }

        public void OnInstallationFinished(object sender, InstallationFinishedEventArgs e)
        {
            Logger.Debug("Enter:InstallationFinished");
            Dispatch(() =>
            {
                this.Hide();
                Description = string.Empty;
                progressBar.Value = 0;
            });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            this.Hide();
            // Cancelling keeps the form from closing, so it is only hidden and Instance can show
            // it again.
            e.Cancel = true;
        }

        private void AddLineBreak()
        {
            // Returns early if a line break is already present, so repeated calls add at most one.
            int index = Description.IndexOf(Environment.NewLine, StringComparison.CurrentCultureIgnoreCase);

            if (index != -1)
            {
                return;
            }

            String description = Description;

            // Breaks before the first "Update", in any case; for example, "Foo Update 2" becomes
            // "Foo " with "Update 2" on the next line. Index 0 is skipped, so the text never
            // starts with an empty line.
            index = description.IndexOf("Update", StringComparison.CurrentCultureIgnoreCase);
            if (index > 0)
            {
                Description = description.Insert(index, Environment.NewLine);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.progressBar = new CustomProgressBar();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.Location = new Point(0, 0);
            this.progressBar.Margin = new Padding(0);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(500, 23);
            this.progressBar.Style = ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 0;
            // 
            // InstallationProgressNotification
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.ClientSize = new Size(500, 80);
            this.extraContentPanel.Controls.Add(this.progressBar);
            this.Name = "InstallationProgressNotification";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
