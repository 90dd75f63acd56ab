using System;
using System.Drawing;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.INet;
using Tallatix.InternetUpdate.BL.Marketing;
using Tallatix.InternetUpdate.Communication;
using Tallatix.InternetUpdate.Properties;
using NLog;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Invisible main window of the Info Service: holds the tray icon with its menu, receives the
	/// command line of further starts, joins the business layer's events to the notifications and
	/// starts the periodic check. It ends the message loop itself, since the ApplicationContext sets
	/// no MainForm.
	/// </summary>
	public class CoreForm : Form
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Seconds the notification about new updates stays visible.
		/// </summary>
		private const int BalloonSeconds = 30;

		private readonly bool _autoStart;
		private bool _firstArgs = true;
		private bool _activated;
		private bool _exiting;

		private readonly NotifyIcon _notifyIcon;
		private readonly ContextMenuStrip _trayMenu;
		private readonly Icon _trayIcon;
		private readonly Icon _trayIconUpdate;
		private readonly CommunicationForm _communicationForm;
		private readonly EventManager _eventManager;
		private readonly INetStateChecker _netStateChecker;
		private UpdateForm _updateForm;
		private readonly UpdatesAvailableHandler _updatesAvailable;
		private readonly AfterLastDownloadHandler _lastDownloadComplete;
		private readonly AfterLastInstallationHandler _afterLastInstallation;
		private readonly InstallationStartedHandler _installationStarted;

		public CoreForm(bool autoStart)
		{
			_autoStart = autoStart;
			Text = PopupTitle;
			ShowInTaskbar = false;
			// The handle is created now, so events from other threads can be posted here.
			CreateHandle();

			_trayIcon = CreatePlaceholderIcon(Color.SteelBlue);
			_trayIconUpdate = CreatePlaceholderIcon(Color.DarkOrange);
			_trayMenu = new ContextMenuStrip();
			_trayMenu.Items.Add("Updates anzeigen", null, (s, e) => ShowPage(MainForm.Page.PageUpdate));
			_trayMenu.Items.Add("Jetzt nach Updates suchen", null, (s, e) => CheckNow());
			_trayMenu.Items.Add(new ToolStripSeparator());
			_trayMenu.Items.Add("Beenden", null, (s, e) => ExitInfoService());
			_notifyIcon = new NotifyIcon
			{
				Icon = _trayIcon,
				Text = PopupTitle,
				ContextMenuStrip = _trayMenu,
				Visible = true
			};
			_notifyIcon.DoubleClick += (s, e) => ShowPage(MainForm.Page.PageUpdate);

			_communicationForm = new CommunicationForm();
			_communicationForm.CommandLineReceived += ParseArgs;

			_eventManager = new EventManager(this);
			_updatesAvailable = (s, e) => BeginInvoke(new Action(() => _eventManager.UpdatesAvailableEvent(e.UpdateCount)));
			_lastDownloadComplete = s => _eventManager.DownloadsComplete();
			_afterLastInstallation = (s, e) => _eventManager.AfterLastInstallation(e);
			// queued after the notification's own handler, so its description is set when it is shown
			_installationStarted = (s, e) => BeginInvoke(new Action(() => { if (!IsUpdateFormVisible()) InstallationProgressNotification.Instance.Show(); }));
			Subscribe(true);

			_netStateChecker = new INetStateChecker(FeedManager.Instance, DownloadManager.Instance);
			_netStateChecker.StartChecking();
			_logger.Info("CoreForm gestartet (autostart: {0})", autoStart);
		}

		/// <summary>
		/// Joins the notifications to the business layer's events, or detaches them again.
		/// </summary>
		private void Subscribe(bool subscribe)
		{
			var downloadManager = DownloadManager.Instance;
			var installationManager = downloadManager.InstallationManager;
			var progressNotification = InstallationProgressNotification.Instance;
			if (subscribe)
			{
				downloadManager.UpdatesAvailable += _updatesAvailable;
				downloadManager.LastDownloadComplete += _lastDownloadComplete;
				installationManager.AfterLastInstallation += _afterLastInstallation;
				installationManager.InstallationStarted += progressNotification.OnInstallationStarted;
				installationManager.InstallationProgress += progressNotification.OnInstallationProgress;
				installationManager.InstallationFinished += progressNotification.OnInstallationFinished;
				installationManager.InstallationStarted += _installationStarted;
			}
			else
			{
				downloadManager.UpdatesAvailable -= _updatesAvailable;
				downloadManager.LastDownloadComplete -= _lastDownloadComplete;
				installationManager.AfterLastInstallation -= _afterLastInstallation;
				installationManager.InstallationStarted -= progressNotification.OnInstallationStarted;
				installationManager.InstallationProgress -= progressNotification.OnInstallationProgress;
				installationManager.InstallationFinished -= progressNotification.OnInstallationFinished;
				installationManager.InstallationStarted -= _installationStarted;
			}
		}

		public string PopupTitle => ResourcesEx.ProgramTitle;

		/// <summary>
		/// true while the Info Service's update window is active (in the foreground).
		/// </summary>
		public bool IsActivated => _activated;

		/// <summary>
		/// Command line of this start or of a further start: /exit and /stop end the Info Service,
		/// /autostart and /restart keep it quietly in the tray; otherwise the update window opens. It
		/// also stays closed on this process's own start by the autostart.
		/// </summary>
		public void ParseArgs(string[] args)
		{
			_logger.Info("ParseArgs: " + String.Join("---", args));
			bool showUpdates = !(_firstArgs && _autoStart);
			_firstArgs = false;
			foreach (var arg in args)
			{
				switch (arg)
				{
					case "/exit":
					case "/stop":
						ExitInfoService();
						return;
					case "/autostart":
					case "/restart":
						showUpdates = false;
						break;
				}
			}
			if (showUpdates)
				ShowPage(MainForm.Page.PageUpdate);
		}

		public void ShowPage(MainForm.Page page)
		{
			if (page != MainForm.Page.PageUpdate)
			{
				_logger.Warn("Seite {0} gibt es nicht, das Update-Fenster wird angezeigt", page);
			}
			NotificationStack.Close("update");
			if (_updateForm == null || _updateForm.IsDisposed)
			{
				_updateForm = new UpdateForm();
				_updateForm.Init();
				_updateForm.Activated += (s, e) => _activated = true;
				_updateForm.Deactivate += (s, e) => _activated = false;
				_updateForm.FormClosed += (s, e) =>
				{
					_activated = false;
					UpdateExclamationMode();
					// an installation still running goes on in the progress notification
					InstallationProgressNotification.Instance.Show();
				};
				_updateForm.Show();
			}
			if (_updateForm.WindowState == FormWindowState.Minimized)
				_updateForm.WindowState = FormWindowState.Normal;
			_updateForm.Activate();
		}

		public bool IsUpdateFormVisible()
		{
			return _updateForm != null && !_updateForm.IsDisposed && _updateForm.Visible;
		}

		/// <summary>
		/// Shows a notification above the tray; a click on it opens the update window. An open
		/// notification with the same key is replaced.
		/// </summary>
		public void ShowBalloonText(string text, string key)
		{
			var notification = new Notification { Title = PopupTitle, Description = text };
			notification.ContentClicked += (s, e) =>
			{
				notification.Close();
				ShowPage(MainForm.Page.PageUpdate);
			};
			NotificationStack.Add(key, notification);
			notification.Show(BalloonSeconds);
		}

		/// <summary>
		/// Tray icon and tooltip show whether updates are ready.
		/// </summary>
		public void UpdateExclamationMode()
		{
			bool updates = DownloadManager.Instance.GetDownloadItemCount(DOWNLOAD_ITEM_STATE.STATE_AVAILABLE | DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED) > 0;
			_notifyIcon.Icon = updates ? _trayIconUpdate : _trayIcon;
			_notifyIcon.Text = updates ? "Neue Updates verfügbar" : PopupTitle;
		}

		/// <summary>
		/// Checks for updates and feeds at once (menu item "Jetzt nach Updates suchen").
		/// </summary>
		public void CheckNow()
		{
			_netStateChecker.CheckNow(new ContextMode(this));
		}

		/// <summary>
		/// Removes the tray icon, the channel and the check, and ends the message loop.
		/// </summary>
		public void ExitInfoService()
		{
			if (_exiting)
				return;
			_exiting = true;
			_logger.Info("Info Service wird beendet");
			Subscribe(false);
			_netStateChecker.Terminate();
			_notifyIcon.Visible = false;
			_communicationForm.Dispose();
			if (_updateForm != null && !_updateForm.IsDisposed)
				_updateForm.Close();
			// Through the message loop, so that it also works before Application.Run.
			BeginInvoke(new Action(Application.ExitThread));
		}

		/// <summary>
		/// Blank icon in one colour, while the tray images are missing.
		/// </summary>
		private static Icon CreatePlaceholderIcon(Color color)
		{
			using (var bitmap = new Bitmap(16, 16))
			{
				using (var g = Graphics.FromImage(bitmap))
					g.Clear(color);
				return Icon.FromHandle(bitmap.GetHicon());
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!_exiting)
				{
					Subscribe(false);
					_netStateChecker.Terminate();
				}
				_notifyIcon.Dispose();
				_trayMenu.Dispose();
				_communicationForm.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
