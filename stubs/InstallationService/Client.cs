// Stand-in for the client of the "Tallatix Update Service", the maker's Windows installation service
// (not available here). Called members only, doing the service's work in this process:
// - downloads over HTTP (HttpWebRequest) with progress, completion, cancel and proxy-authentication events;
// - keeps the updates added to it: an unpacked update folder holds "update.xml"
//   (<update name="" ldcsection="" setupcode="{guid}" setupcodetype="MsiProductCode|WixBundleCode"
//    file="setup.exe" installparameter="" version="" message="" emergency="false"/>);
// - installs an update by running its setup and waiting for it, with progress and completion events
//   (exit code 0: Success, 3010: ImmediateRestart, else Failed);
// - reads installed versions where Windows Installer keeps them
//   (HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{code}, value DisplayVersion);
// - the update guarantee (an expiry check) answers like a licence server that refuses: a product listed
//   under HKLM\SOFTWARE\Tallatix\Tallatix Update Service\UpdateGuarantee (value name {code}, value 1)
//   is under the guarantee model, and its guarantee has ended before any build.
// - HKLM\SYSTEM\CurrentControlSet\Services\Tallatix Update Service, Start=4 (disabled): the service
//   is not running and the client cannot be created.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using Hmg.InstallationService.Common;
using Microsoft.Win32;

namespace Hmg.InstallationService.Client
{
    public class InstallServiceClientException : Exception
    {
        public InstallServiceClientException(string message) : base(message)
        {
        }

        public string ErrorMessage => Message;
    }

    public interface IInstallationServiceClient
    {
        event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        event EventHandler<DownloadCompleteEventArgs> DownloadComplete;
        event EventHandler<DownloadCompleteEventArgs> DownloadFailed;
        event EventHandler<DownloadAuthenticationRequiredEventArgs> DownloadAuthenticationRequired;
        event EventHandler<NotificationConnectionLostEventArgs> NotificationConnectionLost;
        event EventHandler<InstallationProgressEventArgs> InstallationProgress;
        event EventHandler<InstallationCompleteEventArgs> InstallationComplete;
        event EventHandler<InstallationCompleteEventArgs> InstallationFailed;

        /// <summary>Starts the download and returns the request id that the events carry.</summary>
        Guid DownloadFileAsync(Uri source, string destination);
        void RestartDownloadFileAsync(Guid requestId);
        /// <summary>Cancels the download with the request id.</summary>
        void CancelDownload(Guid requestId);
        void AddUpdate(string updateFolder, bool emergencyUpdate, UpdateRight updateRight, UserInteraction userInteraction);
        void AddPotentialUpdate(Guid setupCode, string name);
        IList<IUpdate> GetAvailableUpdates();
        void InstallUpdate(Guid updateId);
        bool IsInstallationRunning();
        bool UpdateGuaranteeModel(Guid setupCode);
        DateTime? GetEndOfUpdateGuarantee(Guid setupCode);
        Version GetInstalledVersion(Guid msiProductCode);
        Version GetInstalledVersionWixBundle(Guid wixBundleCode);
        IList<string> GetFeedbackFileList();
    }

    public class InstallationServiceClient : IInstallationServiceClient
    {
        private const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\Tallatix Update Service";
        private const string GuaranteeKey = @"SOFTWARE\Tallatix\Tallatix Update Service\UpdateGuarantee";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const int ExitCodeRestartRequired = 3010;

        private readonly object _lock = new object();
        private readonly Dictionary<Guid, Download> _downloads = new Dictionary<Guid, Download>();
        private readonly List<Update> _updates = new List<Update>();
        private readonly List<KeyValuePair<Guid, string>> _potentialUpdates = new List<KeyValuePair<Guid, string>>();
        private readonly List<string> _logFiles = new List<string>();
        private int _installing;

        public InstallationServiceClient(bool subscribe)
        {
            using (var service = Registry.LocalMachine.OpenSubKey(ServiceKey))
            {
                if (service != null && Convert.ToInt32(service.GetValue("Start", 2)) == 4)
                {
                    throw new InstallServiceClientException("Der Dienst 'Tallatix Update Service' ist nicht gestartet.");
                }
            }
        }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<DownloadCompleteEventArgs> DownloadComplete;
        public event EventHandler<DownloadCompleteEventArgs> DownloadFailed;
        public event EventHandler<DownloadAuthenticationRequiredEventArgs> DownloadAuthenticationRequired;
        public event EventHandler<NotificationConnectionLostEventArgs> NotificationConnectionLost;
        public event EventHandler<InstallationProgressEventArgs> InstallationProgress;
        public event EventHandler<InstallationCompleteEventArgs> InstallationComplete;
        public event EventHandler<InstallationCompleteEventArgs> InstallationFailed;

        #region Download

        private class Download
        {
            public Guid Id;
            public Uri Source;
            public string Destination;
            public NetworkCredential ProxyCredentials;
            public volatile bool Canceled;
        }

        public Guid DownloadFileAsync(Uri source, string destination)
        {
            var download = new Download { Id = Guid.NewGuid(), Source = source, Destination = destination };
            lock (_lock) { _downloads[download.Id] = download; }
            StartDownload(download);
            return download.Id;
        }

        public void RestartDownloadFileAsync(Guid requestId)
        {
            Download download;
            lock (_lock)
            {
                if (!_downloads.TryGetValue(requestId, out download))
                {
                    throw new InstallServiceClientException("Unbekannter Download " + requestId);
                }
            }
            download.Canceled = false;
            StartDownload(download);
        }

        public void CancelDownload(Guid requestId)
        {
            lock (_lock)
            {
                if (!_downloads.TryGetValue(requestId, out var download))
                {
                    throw new InstallServiceClientException("Unbekannter Download " + requestId);
                }
                download.Canceled = true;
            }
        }

        private void StartDownload(Download download)
        {
            new Thread(() => RunDownload(download)) { IsBackground = true, Name = "ISC download " + download.Id }.Start();
        }

        private void RunDownload(Download download)
        {
            var tempFile = download.Destination + ".isc";
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(download.Source);
                if (request.Proxy != null && download.ProxyCredentials != null)
                {
                    request.Proxy.Credentials = download.ProxyCredentials;
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var file = new FileStream(tempFile, FileMode.Create))
                {
                    long total = response.ContentLength > 0 ? response.ContentLength : 0;
                    long done = 0;
                    var buffer = new byte[8192];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (download.Canceled)
                        {
                            break;
                        }
                        file.Write(buffer, 0, read);
                        done += read;
                        DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(download.Id, done, total));
                    }
                }
                if (download.Canceled)
                {
                    File.Delete(tempFile);
                    Finish(download, ActionResult.Canceled, null);
                    return;
                }
                if (File.Exists(download.Destination))
                {
                    File.Delete(download.Destination);
                }
                File.Move(tempFile, download.Destination);
                Finish(download, ActionResult.Success, null);
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                var args = new DownloadAuthenticationRequiredEventArgs(download.Id, download.Source);
                DownloadAuthenticationRequired?.Invoke(this, args);
                download.ProxyCredentials = args.ProxyCredentials;
            }
            catch (Exception e)
            {
                try { File.Delete(tempFile); } catch { }
                Finish(download, ActionResult.Failed, e);
            }
        }

        private void Finish(Download download, ActionResult result, Exception error)
        {
            lock (_lock) { _downloads.Remove(download.Id); }
            var args = new DownloadCompleteEventArgs(download.Id, result, error);
            if (result == ActionResult.Failed)
            {
                DownloadFailed?.Invoke(this, args);
            }
            else
            {
                DownloadComplete?.Invoke(this, args);
            }
        }

        #endregion

        #region Updates

        private class Update : IUpdate
        {
            public Guid UpdateId { get; set; }
            public bool IsEmergency { get; set; }
            public bool RunAtServer { get; set; }
            public UpdateRight UpdateRight { get; set; }
            public UserInteraction UserInteraction { get; set; }
            public string File { get; set; }
            public string Name { get; set; }
            public string InstallParameter { get; set; }
            public string ProductId { get; set; }
            public string MessageBeforeLongRunningUpdate { get; set; }
            public SetupType SetupType { get; set; }
            public SetupCodeType SetupCodeType { get; set; }
            public Guid SetupCode { get; set; }
            public string Version { get; set; }
            public string LdcSectionName { get; set; }
            public string Folder { get; set; }
            public Guid GetMsiProductCode() => SetupCodeType == SetupCodeType.MsiProductCode ? SetupCode : Guid.Empty;
            public override string ToString() => Name + " (" + UpdateId + ")";
        }

        public void AddUpdate(string updateFolder, bool emergencyUpdate, UpdateRight updateRight, UserInteraction userInteraction)
        {
            var description = Path.Combine(updateFolder ?? string.Empty, "update.xml");
            if (!File.Exists(description))
            {
                throw new InstallationServiceException("Im Ordner '" + updateFolder + "' fehlt die Update-Beschreibung update.xml.");
            }
            var doc = new XmlDocument();
            doc.Load(description);
            var e = doc.DocumentElement;
            var file = e.GetAttribute("file");
            var update = new Update
            {
                UpdateId = Guid.NewGuid(),
                Folder = updateFolder,
                Name = e.GetAttribute("name"),
                LdcSectionName = e.GetAttribute("ldcsection"),
                SetupCode = Guid.Parse(e.GetAttribute("setupcode")),
                SetupCodeType = (SetupCodeType)Enum.Parse(typeof(SetupCodeType), e.GetAttribute("setupcodetype"), true),
                SetupType = file.EndsWith(".msi", StringComparison.OrdinalIgnoreCase) ? SetupType.Msi : SetupType.Exe,
                File = file,
                InstallParameter = e.GetAttribute("installparameter"),
                Version = e.GetAttribute("version"),
                MessageBeforeLongRunningUpdate = e.GetAttribute("message"),
                ProductId = e.GetAttribute("setupcode"),
                IsEmergency = emergencyUpdate,
                UpdateRight = updateRight,
                UserInteraction = userInteraction
            };
            lock (_lock)
            {
                _updates.RemoveAll(u => u.LdcSectionName == update.LdcSectionName && u.SetupCode == update.SetupCode);
                _updates.Add(update);
            }
        }

        public void AddPotentialUpdate(Guid setupCode, string name)
        {
            lock (_lock) { _potentialUpdates.Add(new KeyValuePair<Guid, string>(setupCode, name)); }
        }

        public IList<IUpdate> GetAvailableUpdates()
        {
            lock (_lock) { return _updates.Cast<IUpdate>().ToList(); }
        }

        public bool IsInstallationRunning()
        {
            return Interlocked.CompareExchange(ref _installing, 0, 0) == 1;
        }

        public void InstallUpdate(Guid updateId)
        {
            Update update;
            lock (_lock) { update = _updates.FirstOrDefault(u => u.UpdateId == updateId); }
            if (update == null)
            {
                throw new InstallServiceClientException("Unbekanntes Update " + updateId);
            }
            if (Interlocked.Exchange(ref _installing, 1) == 1)
            {
                throw new InstallServiceClientException("Es läuft bereits eine Installation.");
            }
            new Thread(() => RunInstallation(update)) { IsBackground = true, Name = "ISC installation " + update.Name }.Start();
        }

        private void RunInstallation(Update update)
        {
            ActionResult result;
            Exception error = null;
            int? exitCode = null;
            try
            {
                InstallationProgress?.Invoke(this, new InstallationProgressEventArgs(update, 0, 100, "Installation wird gestartet"));
                var startInfo = new ProcessStartInfo(Path.Combine(update.Folder, update.File), update.InstallParameter)
                {
                    UseShellExecute = false,
                    WorkingDirectory = update.Folder
                };
                using (var process = Process.Start(startInfo))
                {
                    int ticks = 0;
                    while (!process.WaitForExit(200))
                    {
                        ticks = Math.Min(ticks + 5, 90);
                        InstallationProgress?.Invoke(this, new InstallationProgressEventArgs(update, ticks, 100, "Installation läuft"));
                    }
                    exitCode = process.ExitCode;
                }
                result = exitCode == 0 ? ActionResult.Success
                    : exitCode == ExitCodeRestartRequired ? ActionResult.ImmediateRestart
                    : ActionResult.Failed;
                if (result == ActionResult.Failed)
                {
                    error = new InstallationServiceException("Das Setup endete mit dem Code " + exitCode + ".");
                }
            }
            catch (Exception e)
            {
                result = ActionResult.Failed;
                error = e;
            }
            WriteLog(update, result, exitCode, error);
            if (result != ActionResult.Failed)
            {
                lock (_lock) { _updates.Remove(update); }
            }
            Interlocked.Exchange(ref _installing, 0);
            var args = new InstallationCompleteEventArgs(update, result, error, exitCode);
            if (result == ActionResult.Failed)
            {
                InstallationFailed?.Invoke(this, args);
            }
            else
            {
                InstallationComplete?.Invoke(this, args);
            }
        }

        private void WriteLog(Update update, ActionResult result, int? exitCode, Exception error)
        {
            try
            {
                var folder = Path.Combine(Path.GetTempPath(), "TallatixUpdateService");
                Directory.CreateDirectory(folder);
                var log = Path.Combine(folder, update.UpdateId + ".log");
                File.WriteAllText(log, DateTime.Now.ToString("s") + " " + update.Name + ": " + result + ", Exitcode " + exitCode + " " + error?.Message);
                lock (_lock) { _logFiles.Add(log); }
            }
            catch (IOException)
            {
            }
        }

        public IList<string> GetFeedbackFileList()
        {
            lock (_lock) { return _logFiles.ToList(); }
        }

        #endregion

        #region Products

        public bool UpdateGuaranteeModel(Guid setupCode)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(GuaranteeKey))
            {
                return key != null && Convert.ToString(key.GetValue(setupCode.ToString("B"))) == "1";
            }
        }

        /// <summary>Like a licence server that refuses: the guarantee ended before any build.</summary>
        public DateTime? GetEndOfUpdateGuarantee(Guid setupCode)
        {
            return DateTime.MinValue;
        }

        public Version GetInstalledVersion(Guid msiProductCode)
        {
            return ReadInstalledVersion(msiProductCode);
        }

        public Version GetInstalledVersionWixBundle(Guid wixBundleCode)
        {
            return ReadInstalledVersion(wixBundleCode);
        }

        private static Version ReadInstalledVersion(Guid code)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + code.ToString("B")))
            {
                var text = key?.GetValue("DisplayVersion") as string;
                return Version.TryParse(text, out var version) ? version : new Version();
            }
        }

        #endregion
    }
}
