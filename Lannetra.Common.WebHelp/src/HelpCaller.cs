using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Lannetra.Common.WebHelp;

/// <summary>
/// Shows a help page from the local help file when the file exists and holds the page, else from the product's
/// online help (StaticConfiguration.ProductInfoProvider); a target that is no help page opens in the browser.
/// </summary>
internal class HelpCaller : ProductHelpCallerFactory
{
	private const int HH_DISPLAY_TOPIC = 0x0000;
	private const int HH_DISPLAY_TOC = 0x0001;
	private const int HH_DISPLAY_INDEX = 0x0002;
	private const int HH_DISPLAY_SEARCH = 0x0003;
	private const int HH_HELP_CONTEXT = 0x000F;
	private const int SW_SHOWNORMAL = 1;

	private static HelpCaller _instance;

	[DllImport("hhctrl.ocx", CharSet = CharSet.Unicode, EntryPoint = "HtmlHelpW")]
	private static extern IntPtr HtmlHelp(IntPtr hwndCaller, string file, int command, IntPtr data);

	[DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ShellExecuteW")]
	private static extern IntPtr ShellExecute(IntPtr hwnd, string operation, string file, string parameters, string directory, int showCommand);

	public static HelpCaller Instance
	{
		get { return _instance ?? (_instance = new HelpCaller()); }
	}

	public HelpTargetLocation ShowHelp(string chmFilePath, string target, bool isTargetHelpPage, out HelpTargetLocationType locationType)
	{
		return ShowHelp(IntPtr.Zero, chmFilePath, target, isTargetHelpPage, out locationType);
	}

	/// <summary>
	/// Stands in for the HtmlHelp API: the display commands show the page named in "file.chm::/page.htm" (or the
	/// help file's start page) like ShowHelp; every other command does nothing. Returns non-zero when something was shown.
	/// </summary>
	public int HtmlHelpEmulation(IntPtr hWndCaller, string chmFilePath, int hhCommand, int data)
	{
		switch (hhCommand)
		{
			case HH_DISPLAY_TOPIC:
			case HH_DISPLAY_TOC:
			case HH_DISPLAY_INDEX:
			case HH_DISPLAY_SEARCH:
			case HH_HELP_CONTEXT:
				string[] parts = (chmFilePath ?? "").Split(new[] { "::" }, 2, StringSplitOptions.None);
				return ShowHelp(hWndCaller, parts[0], parts.Length > 1 ? parts[1] : "", true, out _) == HelpTargetLocation.HelpFile ? 1 : 0;
			default:
				return 0;
		}
	}

	private HelpTargetLocation ShowHelp(IntPtr hwnd, string chmFilePath, string target, bool isTargetHelpPage, out HelpTargetLocationType locationType)
	{
		locationType = HelpTargetLocationType.Online;
		if (!isTargetHelpPage)
		{
			ShellExecute(hwnd, "open", target, null, null, SW_SHOWNORMAL);
			return HelpTargetLocation.WebPage;
		}

		if (IsInLocalHelpFile(chmFilePath, target))
		{
			string file = string.IsNullOrEmpty(target) ? chmFilePath : chmFilePath + "::/" + target.TrimStart('/');
			if (HtmlHelp(hwnd, file, HH_DISPLAY_TOPIC, IntPtr.Zero) != IntPtr.Zero)
			{
				locationType = HelpTargetLocationType.LocalData;
				return HelpTargetLocation.HelpFile;
			}
		}

		ShellExecute(hwnd, "open", StaticConfiguration.ProductInfoProvider.GetOnlineHelpAddress(target), null, null, SW_SHOWNORMAL);
		return HelpTargetLocation.HelpFile;
	}

	private static bool IsInLocalHelpFile(string chmFilePath, string target)
	{
		try
		{
			return !string.IsNullOrEmpty(chmFilePath) && File.Exists(chmFilePath)
				&& (string.IsNullOrEmpty(target) || ChmFile.ContainsTopic(chmFilePath, target));
		}
		catch (Exception)
		{
			// An unreadable help file counts as not holding the page.
			return false;
		}
	}
}
