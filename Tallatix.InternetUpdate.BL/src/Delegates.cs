using System;

namespace Tallatix.InternetUpdate.BL
{
    public delegate void UpdatesAvailableHandler(Object sender, UpdatesAvailableEventArgs e);

    public delegate void NotificationISCConnectionHandler(Object sender, NotificationISCConnectionEventArgs e);

    public delegate void SearchProgressHandler(Object sender, SearchProgressEventArgs e);

    public delegate void InstallationStartedHandler(Object sender, InstallationStartedEventArgs e);

    public delegate void InstallationProgressHandler(IDownloadItem item, int percent, string action);

    public delegate void InstallationFinishedHandler(Object sender, InstallationFinishedEventArgs e);

    public delegate void InstallationConfirmationHandler(IDownloadItem item, string message);

    public delegate void ShutdownRequestHandler(Object sender);

    public delegate void InstallationRebootPossibleHandler(Object sender, InstallationRebootPossibleEventArgs e);

    /// <summary>
    /// Progress (0..100) of unzipping a download.
    /// </summary>
    public delegate void UnzipProgressHandler(IDownloadItem item, int percent);
}
