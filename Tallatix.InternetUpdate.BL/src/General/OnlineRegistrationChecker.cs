using System.IO;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using NLog;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Checks before downloading whether the product is registered online.
	/// </summary>
	public class OnlineRegistrationChecker
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Products without a registration file (OnlineRegFile empty) need no registration. Otherwise the download
		/// is only allowed if the registration file exists; if not, the user is told so.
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
