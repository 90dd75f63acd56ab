using System;
using System.Drawing;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Darstellung der Benachrichtigungen: flach im Windows-10-Stil ab Windows 10, sonst mit den
	/// Standard-Steuerelementen.
	/// </summary>
	internal static class OsStyle
	{
		internal static bool IsWin10Style =>
			Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 10;

		internal static Color BorderColor => Color.FromArgb(230, 230, 230);

		internal static Color ProgressBarColor => Color.FromArgb(0, 120, 215);
	}
}
