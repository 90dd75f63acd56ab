namespace Tallatix.InternetUpdate.BL.INet
{
	/// <summary>
	/// Access to the internet for downloading files.
	/// </summary>
	public interface IInternetAccess
	{
		void DownloadFile(string url, string fileName, IContextMode manualMode);
	}
}
