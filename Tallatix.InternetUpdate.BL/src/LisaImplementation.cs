using System;
using System.IO;
using System.Linq;
using LxInfoService.General;
using NLog;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using Tallatix.InternetUpdate.BL.Properties;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Update search for a single installed product (LisaRunner "/LxInstalliert=...").
	/// The product is the registry entry under RegBaseEx whose LDC file is in the program's folder.
	/// </summary>
	public class LisaImplementation
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Searches the updates of the product installed at lxInstalliert and returns their count.
		/// </summary>
		/// <param name="lxInstalliert">Path of the product's program (lx.exe)</param>
		/// <param name="hWnd">Window for questions and messages</param>
		public int GetUpdatesCountIntern(string lxInstalliert, IntPtr hWnd)
		{
			Logger.Info("Update-Suche für '{0}'", lxInstalliert);
			ConfigManager.Instance.OpenConfigFile();
			ConfigManager.Instance.CreateWebAccess();

			string product = FindProduct(lxInstalliert);
			if (product == null)
			{
				throw new ArgumentException("Zu '" + lxInstalliert + "' ist kein Produkt installiert.");
			}

			IDownloadManager downloadManager = ConfigManager.Instance.DownloadManager;
			if (!downloadManager.ManualOrAutomatic.WaitOne(ConfigManager.Instance.MutexTimeout))
			{
				throw new LisaException("Die Update-Suche läuft bereits.", null);
			}
			try
			{
				downloadManager.CheckForUpdates(product, new ContextMode(hWnd, true));
			}
			finally
			{
				downloadManager.ManualOrAutomatic.ReleaseMutex();
			}
			Logger.Info("{0} Updates für {1}", downloadManager.UpdatesCount, product);
			return downloadManager.UpdatesCount;
		}

		/// <summary>
		/// Registry subkey of the product whose LDC file is in the folder of lxInstalliert, else null.
		/// </summary>
		private static string FindProduct(string lxInstalliert)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(lxInstalliert));
			return ResourcesEx.RegBaseEx.Split(';')
				.SelectMany(RegUtil.GetTallatixApplicationsFromRegistry)
				.Where(app => !string.IsNullOrWhiteSpace(app.AppLDCFile))
				.Where(app => string.Equals(Path.GetDirectoryName(Path.GetFullPath(app.AppLDCFile)), folder, StringComparison.OrdinalIgnoreCase))
				.Select(app => app.Subkey)
				.FirstOrDefault();
		}
	}
}
