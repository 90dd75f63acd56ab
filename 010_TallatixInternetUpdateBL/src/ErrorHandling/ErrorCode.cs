namespace Tallatix.InternetUpdate.BL.ErrorHandling
{
	/// <summary>
	/// Fehlernummern der Fehlermeldung (ErrorMessage zeigt sie als #00E.....).
	/// </summary>
	public enum ErrorCode
	{
		Unexpected = 1,
		WebAccessNotLoaded,
		ConditionalGet,
		CoundNotFindUpdates,
		CoundNotLoadLDCList,
		GeneralCouldNotLoadLDCList,
		ErrorInternetThread,
		FeedManagerException,
		FilteringDownloads,
		InstallListError,
		InstallationConfirmed_InstallSingleDownload,
		LDCProcessingError,
		PiaDownloadThreadError,
		StartInstallationAfterProcessesTerminated
	}
}
