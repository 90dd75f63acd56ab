using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Installs downloaded updates (see InstallationManager).
    /// </summary>
    public interface IInstallationManager
    {
        event InstallationFinishedHandler InstallationFinished;
        event InstallationStartedHandler InstallationStarted;
        event InstallationProgressHandler InstallationProgress;
        event InstallationConfirmationHandler InstallationConfirmation;
        event ShutdownRequestHandler ShutdownRequest;
        event AfterLastInstallationHandler AfterLastInstallation;
        event InstallationRebootPossibleHandler InstallationRestartPossible;

        bool RestartRequired { get; }

        void SubscribeToInstallationEvents();
        void InstallUpdates(IEnumerable<IDownloadItem> installItems, bool e);
        void InstallAll();
        bool QueueInstallationIfProcessIsRunnning(IDownloadItem item);
        List<WaitHandle> GetWaitHandlesForProcess(IList<Process> processList);
        bool IsProgramRunning(string ldcCloseAppsString, ProcessDisplayNameResult processDisplayNameResult);
        void InstallationConfirmed(IDownloadItem item);
        void InstallSingleDownload(IDownloadItem item);
        bool IsItemInstallable(IDownloadItem downloadItem);
        bool IsInstallationInProgress();
        void AbortInstallation();
    }
}
