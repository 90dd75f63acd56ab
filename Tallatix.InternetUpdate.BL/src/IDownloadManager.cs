using System;
using System.Collections.Generic;
using System.Threading;
using Hmg.InstallationService.Client;
using Hmg.InstallationService.Common;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Searches, downloads and manages the updates (see DownloadManager).
    /// </summary>
    public interface IDownloadManager
    {
        event DownloadModifiedHandler DownloadModified;
        event DownloadCompleteHandler DownloadAndUnzipCompleted;
        event DownloadErrorHandler DownloadError;
        event UpdatesAvailableHandler UpdatesAvailable;
        event NotificationISCConnectionHandler ISCConnectionNotification;
        event BeforeDownloadsStartedHandler BeforeDownloadsStarted;
        event AfterLastDownloadHandler LastDownloadComplete;
        event EventHandler<NoTallatixCustomerServerConnectionArgs> NoTallatixCustomerServerConnection;
        event SearchProgressHandler SearchProgress;

        Mutex ManualOrAutomatic { get; }
        int UpdatesCount { get; }
        IInstallationManager InstallationManager { get; }
        IInstallationServiceClient InstallationService { get; }
        bool IsDownloading { get; }

        void TryAddUpdate(IDownloadItem item);
        int GetDownloadItemCount(DOWNLOAD_ITEM_STATE downloadState);
        IList<IDownloadItem> GetDownloadItemsWithState(DOWNLOAD_ITEM_STATE downloadState);
        ICollection<IDownloadItem> GetDownloadItems();
        bool CheckForUpdates(string strProduct, IContextMode manualMode);
        void LoadUpdateListLisaFirst(string strProduct, IContextMode manualMode);
        int CheckForAssiToUpdate(IContextMode manualMode);
        bool Download(ICollection<IDownloadItem> downloadItems, IContextMode manualMode);
        void SynchronizeNetSetupLDCsToClient();
        bool CheckIfItemIsAllowedToBeInstalled(IDownloadItem downloadItem);
        void SetState(IDownloadItem item, DOWNLOAD_ITEM_STATE state);
        IDownloadItem FindDownloadItemBySectionName(string sectionName);
        IUpdate FindUpdateForDownloadItem(IDownloadItem item);
        bool CancelDownload(IDownloadItem item);
        bool DeleteDownloadedFiles(IDownloadItem item);
        bool LoadUpdateItemList(string strProduct, bool bCheckAssi, IContextMode manualMode);
        void NotifyConnectionEvent(bool connectionLost, string message);
    }
}
