using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Die offenen Hinweise: unter einem Schlüssel gemerkte (etwa "update" für den Hinweis auf neue
	/// Updates) lassen sich gezielt schließen; jeder neue Hinweis erscheint über den schon offenen.
	/// </summary>
	internal static class NotificationStack
	{
		private static readonly Dictionary<string, Notification> _keyed = new Dictionary<string, Notification>();

		/// <summary>
		/// Merkt den Hinweis unter key; ein offener Hinweis mit demselben Schlüssel wird geschlossen.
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
		/// Schließt den unter key gemerkten Hinweis, falls er offen ist.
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
		/// Position unten rechts im Arbeitsbereich, über allen anderen sichtbaren Hinweisen.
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
