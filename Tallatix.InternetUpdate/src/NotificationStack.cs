using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// The open notifications: those stored under a key (such as "update" for the notification of new
	/// updates) can be closed by that key; each new notification appears above those already open.
	/// </summary>
	internal static class NotificationStack
	{
		private static readonly Dictionary<string, Notification> _keyed = new Dictionary<string, Notification>();

		/// <summary>
		/// Stores the notification under key; an open notification with the same key is closed.
		/// </summary>
		internal static void Add(string key, Notification notification)
		{
			Close(key);
			_keyed[key] = notification;
			notification.FormClosed += (s, e) =>
			{
				if (_keyed.TryGetValue(key, out var current) && current == notification)
					_keyed.Remove(key);
			};
		}

		/// <summary>
		/// Closes the notification stored under key, if it is open.
		/// </summary>
		internal static void Close(string key)
		{
			if (_keyed.TryGetValue(key, out var notification))
			{
				_keyed.Remove(key);
				if (!notification.IsDisposed)
					notification.Close();
			}
		}

		/// <summary>
		/// Position at the bottom right of the working area, above all other visible notifications.
		/// </summary>
		internal static Point NextLocation(Notification notification)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			int bottom = area.Bottom;
			foreach (var other in Application.OpenForms.OfType<Notification>().Where(n => n != notification && n.Visible))
				bottom = System.Math.Min(bottom, other.Top);
			return new Point(area.Right - notification.Width - 8, bottom - notification.Height - 8);
		}
	}
}
