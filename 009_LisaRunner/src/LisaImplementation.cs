using System;
using System.Configuration;
using System.IO;
using System.Linq;
using LxInfoService.General;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Update-Suche für ein installiertes Produkt, aufgerufen mit dem Pfad seines Programms (lx.exe).
	/// Das Produkt ist der Registry-Eintrag unter Installiert, dessen LDC-Datei im Ordner des Programms liegt;
	/// gesucht wird mit seinem Schlüsselnamen wie bei der Suche des Info Service.
	/// </summary>
	public class LisaImplementation
	{
		/// <summary>
		/// Sucht die Updates des unter lxInstalliert installierten Produkts und liefert ihre Anzahl. Ein Pfad,
		/// zu dem kein Produkt gehört, wirft ArgumentException.
		/// </summary>
		public int GetUpdatesCountIntern(string lxInstalliert, IntPtr hWnd)
		{
			ConfigManager.Instance.OpenConfigFile();
			ConfigManager.Instance.CreateWebAccess();

			string product = FindProduct(lxInstalliert);
			if (product == null)
			{
				throw new ArgumentException("Unter '" + lxInstalliert + "' ist kein Produkt installiert.");
			}
			IDownloadManager downloadManager = ConfigManager.Instance.DownloadManager;
			downloadManager.CheckForUpdates(product, new ContextMode(hWnd, true));
			return downloadManager.UpdatesCount;
		}

		/// <summary>
		/// Schlüsselname des Produkts, dessen LDC-Datei im Ordner von lxInstalliert liegt, sonst null.
		/// </summary>
		private static string FindProduct(string lxInstalliert)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(lxInstalliert));
			// dieselben Registry-Zweige wie die Update-Suche (regbaseex)
			string regBase = ConfigurationManager.AppSettings["regbaseex"] ?? @"Software\Tallatix\Installiert;Software\Tallatix\Updates";
			foreach (string baseRegPath in regBase.Split(';'))
			{
				var app = RegUtil.GetTallatixApplicationsFromRegistry(baseRegPath).FirstOrDefault(a =>
					!string.IsNullOrEmpty(a.AppLDCFile)
					&& string.Equals(Path.GetDirectoryName(Path.GetFullPath(a.AppLDCFile)), folder, StringComparison.OrdinalIgnoreCase));
				if (app.Subkey != null)
				{
					return app.Subkey;
				}
			}
			return null;
		}
	}
}
