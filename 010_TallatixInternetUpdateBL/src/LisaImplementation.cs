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
	/// Update-Suche für ein einzelnes installiertes Produkt (LisaRunner "/LxInstalliert=...").
	/// Das Produkt ist der Registry-Eintrag unter RegBaseEx, dessen LDC-Datei im Ordner des Programms liegt.
	/// </summary>
	public class LisaImplementation
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Sucht die Updates des unter lxInstalliert installierten Produkts und liefert ihre Anzahl.
		/// </summary>
		/// <param name="lxInstalliert">Pfad des Programms (lx.exe) des Produkts</param>
		/// <param name="hWnd">Fenster für Rückfragen und Meldungen</param>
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
		/// Registry-Unterschlüssel des Produkts, dessen LDC-Datei im Ordner von lxInstalliert liegt, sonst null.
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
