using System.IO;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using NLog;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Prüft vor dem Herunterladen, ob das Produkt online registriert ist.
	/// </summary>
	public class OnlineRegistrationChecker
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Produkte ohne Registrierungsdatei (OnlineRegFile leer) brauchen keine Registrierung. Sonst darf nur geladen
		/// werden, wenn die Registrierungsdatei vorhanden ist; andernfalls wird der Benutzer darauf hingewiesen.
		/// </summary>
		public bool CanProceed(IDownloadItem item)
		{
			if (string.IsNullOrEmpty(item.OnlineRegFile))
			{
				return true;
			}

			if (File.Exists(item.OnlineRegFile))
			{
				return true;
			}

			Logger.Info("Registrierungsdatei '{0}' für '{1}' fehlt", item.OnlineRegFile, item.Name);
			Error.InfoMessage("Das Update '" + item.Name + "' kann erst geladen werden, wenn das Produkt online registriert ist. Bitte registrieren Sie das Produkt und versuchen Sie es erneut.");
			return false;
		}
	}
}
