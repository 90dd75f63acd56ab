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
	/// Unsichtbares Hauptfenster des Info Service: trägt das Tray-Symbol mit seinem Menü, empfängt die
	/// Kommandozeile weiterer Starts, verbindet die Ereignisse der Geschäftslogik mit den Hinweisen
	/// und startet die regelmäßige Prüfung. Es beendet die Nachrichtenschleife selbst, denn der
	/// ApplicationContext setzt kein MainForm.
	/// </summary>
	public class CoreForm : Form
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Sekunden, die der Hinweis auf neue Updates sichtbar bleibt.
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
			// Der Handle entsteht jetzt, damit Ereignisse aus anderen Threads hierher finden.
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
		/// Verbindet die Hinweise mit den Ereignissen der Geschäftslogik oder löst sie wieder.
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
		/// true, solange das Update-Fenster des Info Service aktiv (im Vordergrund) ist.
		/// </summary>
		public bool IsActivated => _activated;

		/// <summary>
		/// Das Tray-Menü, wie es ein Rechtsklick auf das Symbol öffnet.
		/// </summary>
		internal ContextMenuStrip TrayMenu => _trayMenu;

		/// <summary>
		/// Kommandozeile des eigenen Starts oder eines weiteren Starts: /exit und /stop beenden den
		/// Info Service, /autostart und /restart lassen ihn still im Tray; sonst öffnet sich das
		/// Update-Fenster. Beim eigenen Start durch den Autostart bleibt es ebenfalls zu.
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
		/// Zeigt einen Hinweis über dem Tray; ein Klick darauf öffnet das Update-Fenster. Ein offener
		/// Hinweis mit demselben Schlüssel wird ersetzt.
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
		/// Tray-Symbol und Tooltip zeigen, ob Updates bereitstehen.
		/// </summary>
		public void UpdateExclamationMode()
		{
			bool updates = DownloadManager.Instance.GetDownloadItemCount(DOWNLOAD_ITEM_STATE.STATE_AVAILABLE | DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED) > 0;
			_notifyIcon.Icon = updates ? _trayIconUpdate : _trayIcon;
			_notifyIcon.Text = updates ? "Neue Updates verfügbar" : PopupTitle;
		}

		/// <summary>
		/// Sucht sofort nach Updates und Feeds (Menüpunkt "Jetzt nach Updates suchen").
		/// </summary>
		public void CheckNow()
		{
			_netStateChecker.CheckNow(new ContextMode(this));
		}

		/// <summary>
		/// Räumt Tray-Symbol, Kanal und Prüfung ab und beendet die Nachrichtenschleife.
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
			// Über die Nachrichtenschleife, damit es auch vor Application.Run wirkt.
			BeginInvoke(new Action(Application.ExitThread));
		}

		/// <summary>
		/// Leeres Symbol in einer Farbe, solange die Tray-Bilder fehlen.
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
