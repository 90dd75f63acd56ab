namespace Tallatix.InternetUpdate.BL.INet
{
	/// <summary>
	/// Zugriff auf das Internet zum Laden von Dateien.
	/// </summary>
	public interface IInternetAccess
	{
		void DownloadFile(string url, string fileName, IContextMode manualMode);
	}
}
