/*
 * Turns update-process events into tray feedback on the core form. When updates are found or
 * downloads finish, it shows a balloon tip and exclamation mode. When installation leaves
 * applications open, it shows a button notification. Calls arriving from other threads are moved
 * to the form's thread with Invoke. Only one notification is shown at a time: the _popupOpen flag
 * blocks others until the Closed handler resets it, and none appears on a day already recorded in
 * ConfigManager's LastPopupDate.
 */
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.Marketing;
using NLog;
using System;
using System.Text;
using System.Threading;

namespace Tallatix.InternetUpdate
{
	public class EventManager
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Holds 1 while a notification is showing and 0 otherwise; it is set and cleared only
		/// through Interlocked.Exchange.
		/// </summary>
		private int _popupOpen;
		private CoreForm _coreForm;
		private IFeedManager _feedManager;

		public EventManager(CoreForm coreForm)
		{
			_coreForm = coreForm;
			_feedManager = FeedManager.Instance;
		}

		private void StartExclamationMode()
		{
			_coreForm.ShowBalloonText("Neue Updates: Bitte hier klicken.", "update");
			_coreForm.UpdateExclamationMode();
		}

		public void UpdatesAvailableEvent(int updateCount)
		{
			if (updateCount == 0)
				return;

			var updateMode = ConfigManager.Instance.UpdateMode;
			// Every mode listed here leads to the same exclamation display; any other mode shows
			// nothing.
			if (updateMode == UpdateMode.Automatic || updateMode == UpdateMode.Semiautomatic || updateMode == UpdateMode.Manual)
			{
				StartExclamationMode();
			}
		}

		public void DownloadsComplete()
		{
			if (_coreForm.IsDisposed)
				return;

			try
			{
				// Exceptions from Invoke are ignored, for example when the form is disposed after
				// the check above.
				_coreForm.Invoke(new Action(_DownloadsComplete));
			}
			catch (Exception)
			{
			}
		}

		public void AfterLastInstallation(AfterLastInstallationEventArgs e)
		{
			if (_coreForm.IsDisposed)
				return;
			try
			{
				_coreForm.Invoke(new Action(() => _AfterLastInstallation(this, e)));
			}
			catch (Exception)
			{
			}
		}

		private void _AfterLastInstallation(object sender, AfterLastInstallationEventArgs after)
		{
			if (_coreForm.IsDisposed)
				return;
			// Shows the popup only when applications stayed open and the update form is hidden;
			// with OpenApplications {"A","B"} the message ends in 'A', 'B'.
			if (after != null && !_coreForm.IsUpdateFormVisible() && after.OpenApplications.Length > 0)
			{
				var strBuilder = new StringBuilder();
				strBuilder.Append($"Der {_coreForm.PopupTitle} konnte nicht alle Anwendungen installieren. Bitte schließen Sie die folgenden Anwendungen:\r\n");
				strBuilder.Append("'");
				strBuilder.Append(String.Join("', '", after.OpenApplications));
				strBuilder.Append("'");

				this._ShowPopup(_coreForm.PopupTitle, strBuilder.ToString(), "jetzt anzeigen", MainForm.Page.PageUpdate);
			}
		}

		private void _DownloadsComplete()
		{
			StartExclamationMode();
		}

		public void ShowPopup(string titleText, string contentText, string buttonText, MainForm.Page pageToShow)
		{
			if (_coreForm != null && !_coreForm.IsDisposed)
			{
				if (_coreForm.InvokeRequired)
				{
					_coreForm.Invoke(new Action(() => _ShowPopup(titleText, contentText, buttonText, pageToShow)));
				}
				else
				{
					_ShowPopup(titleText, contentText, buttonText, pageToShow);
				}
			}
		}

		private void _ShowPopup(string titleText, string contentText, string buttonText, MainForm.Page pageToShow)
		{
			if (ConfigManager.Instance.IsTallatixSetupRunning)
			{
				return;
			}
			if (_coreForm.IsActivated)
				return;

			var now = DateTime.Now;
			var lastPopupDate = ConfigManager.Instance.LastPopupDate;
			// Shows only on a later calendar day than LastPopupDate; Remind later stores the
			// current time, which blocks further popups until the date changes.
			if (now.Date <= lastPopupDate.Date)
				return;

			// Exchange returns the earlier value, so a second caller sees 1 and leaves while a
			// notification is open.
			if (Interlocked.Exchange(ref _popupOpen, 1) != 0)
				return;

			var okButton = new ButtonNotification.ButtonDefinition(
				buttonText,
				(sender, args) => {
					if (_coreForm != null)
					{
						_coreForm.ShowPage(pageToShow);
					}
				});

			var remindLaterButton = new ButtonNotification.ButtonDefinition("Später erinnern", (sender, args) => {
				taskbarNotifier_RemindLaterClicked(sender, args);
				if (_coreForm != null)
					_coreForm.UpdateExclamationMode();
			});

			var notification = new ButtonNotification(okButton, remindLaterButton)
			{
				Title = titleText,
				Description = contentText
			};
			notification.Closed += taskbarNotifier_Closed;

			// 86,400, one day counted in seconds.
			var visibleTime = (int)TimeSpan.FromDays(1).TotalSeconds;
			notification.Show(visibleTime);
		}

		private void taskbarNotifier_RemindLaterClicked(object sender, EventArgs e)
		{
			try
			{
				ConfigManager.Instance.LastPopupDate = DateTime.Now;
			}
			catch (Exception)
			{
			}
		}

		private void taskbarNotifier_Closed(object sender, EventArgs e)
		{
			Interlocked.Exchange(ref _popupOpen, 0);
		}
	}
}
