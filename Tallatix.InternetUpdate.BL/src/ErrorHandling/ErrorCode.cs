namespace Tallatix.InternetUpdate.BL.ErrorHandling
{
	/// <summary>
	/// Error numbers of the error message (ErrorMessage shows them as #00E.....).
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
