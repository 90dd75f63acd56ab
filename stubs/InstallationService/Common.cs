// Stand-in for the common types of the "Tallatix Update Service" client library (Windows service of
// the maker, not available here). Called members only.
using System;
using System.Net;

namespace Hmg.InstallationService.Common
{
    /// <summary>Result of an action of the service; the files name some values under two names.</summary>
    public enum ActionResult
    {
        Success,
        Successful = Success,
        Failed,
        Canceled,
        Cancelled = Canceled,
        Cancel = Canceled,
        ImmediateRestart,
        SuccessfulReboot = ImmediateRestart,
        FailedWithReport,
        ProcessesRunning,
        AdminLock,
        Aborted
    }

    public enum UpdateRight
    {
        UpdateAllowed,
        UpdateNotAllowed
    }

    public enum UserInteraction
    {
        AutomaticInstallation,
        ManualInstallation
    }

    public enum SetupType
    {
        Exe,
        Msi
    }

    public enum SetupCodeType
    {
        MsiProductCode,
        WixBundleCode
    }

    public interface IUpdate
    {
        Guid UpdateId { get; }
        bool IsEmergency { get; }
        bool RunAtServer { get; }
        UpdateRight UpdateRight { get; }
        UserInteraction UserInteraction { get; }
        string File { get; }
        string Name { get; }
        string InstallParameter { get; }
        string ProductId { get; }
        string MessageBeforeLongRunningUpdate { get; }
        SetupType SetupType { get; }
        SetupCodeType SetupCodeType { get; }
        Guid SetupCode { get; }
        string Version { get; }
        string LdcSectionName { get; }
        Guid GetMsiProductCode();
    }

    public class InstallationServiceException : Exception
    {
        public InstallationServiceException(string message) : base(message)
        {
        }
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(Guid id, long downloadedBytes, long totalBytes)
        {
            Id = id;
            DownloadedBytes = downloadedBytes;
            TotalBytes = totalBytes;
        }

        public Guid Id { get; }
        public long DownloadedBytes { get; }
        public long TotalBytes { get; }
    }

    public class DownloadCompleteEventArgs : EventArgs
    {
        public DownloadCompleteEventArgs(Guid id, ActionResult result, Exception error)
        {
            Id = id;
            Result = result;
            Error = error;
        }

        public Guid Id { get; }
        public ActionResult Result { get; }
        public Exception Error { get; }
    }

    public class DownloadAuthenticationRequiredEventArgs : EventArgs
    {
        public DownloadAuthenticationRequiredEventArgs(Guid id, Uri url)
        {
            Id = id;
            Url = url;
        }

        public Guid Id { get; }
        public Uri Url { get; }
        /// <summary>Set by the receiver; the service uses them when it restarts the download.</summary>
        public NetworkCredential ProxyCredentials { get; set; }
    }

    public class NotificationConnectionLostEventArgs : EventArgs
    {
    }

    public class InstallationProgressEventArgs : EventArgs
    {
        public InstallationProgressEventArgs(IUpdate update, long currentTicks, long totalTicks, string action)
        {
            Update = update;
            CurrentTicks = currentTicks;
            TotalTicks = totalTicks;
            Action = action;
        }

        public IUpdate Update { get; }
        public long CurrentTicks { get; }
        public long TotalTicks { get; }
        public string Action { get; }
    }

    public class InstallationCompleteEventArgs : EventArgs
    {
        public InstallationCompleteEventArgs(IUpdate update, ActionResult result, Exception error, int? exitcode)
        {
            Update = update;
            Result = result;
            Error = error;
            Exitcode = exitcode;
        }

        public IUpdate Update { get; }
        public ActionResult Result { get; }
        public Exception Error { get; }
        public int? Exitcode { get; }
    }
}
