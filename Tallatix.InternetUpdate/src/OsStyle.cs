using System;
using System.Drawing;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Look of the notifications: flat in Windows 10 style from Windows 10 on, otherwise with the
	/// standard controls.
	/// </summary>
	internal static class OsStyle
	{
		internal static bool IsWin10Style =>
			Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 10;

		internal static Color BorderColor => Color.FromArgb(230, 230, 230);

		internal static Color ProgressBarColor => Color.FromArgb(0, 120, 215);
	}
}
