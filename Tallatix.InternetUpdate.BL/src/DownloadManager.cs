/*
 * Finds, fetches and installs product updates. Descriptor files (LDCs) listed under registry keys
 * are loaded, refreshed from their URLs or file paths with retries and corruption checks, and
 * parsed into download items. The items are then filtered per MSI product code or WiX bundle code
 * and checked against installed versions, the update-guarantee model, admin settings and DB
 * migration. Chosen items are downloaded either by a legacy thread or through the installation
 * service client. That client's progress, completion and failure events are routed by request id
 * through a concurrent map, then unzipped, registered with AddUpdate and reported through events.
 * The LDC list and the update list are shared state, each guarded by its own ReaderWriterLock with
 * the configured timeout; the usual order is CheckForUpdates, then Download, then the service
 * callbacks.
 */
using Hmg.InstallationService.Client;
using Hmg.InstallationService.Common;
using Lannetra.Common.Log;
using Tallatix.InternetUpdate.BL.Enumerations;
using Tallatix.Components.LxWebAccess;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using Tallatix.InternetUpdate.BL.Feedback;
using Tallatix.InternetUpdate.BL.General;
using Tallatix.InternetUpdate.BL.PropertyStore;
using Tallatix.InternetUpdate.BL.ProxyHandling;
using LxInfoService.General;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Security.Principal;
namespace Tallatix.InternetUpdate.BL;

/// <summary>
/// Singelton, manages downloads of updates
/// </summary>
public class DownloadManager : IDownloadManager
{
	/// <summary>
	/// Class-named NLog logger; most methods log their service requests and responses with an
	/// "I.S.REQUEST"/"I.S.RESPONSE" prefix.
	/// </summary>
	private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Lazy creates the single instance on the first Instance access; with the default
	/// thread-safety mode the constructor runs once even if several threads ask at the same time.
	/// </summary>
	private static readonly Lazy<DownloadManager> lazy = new Lazy<DownloadManager>(() => new DownloadManager());

	/// <summary>
	/// One-shot timer that throttles logging in NotificationConnectionLost. While it is enabled,
	/// further connection-lost notices are raised but not logged. Because AutoReset is false, the
	/// timer disables itself after the 60000 ms (one minute) interval, so the next notice is logged
	/// again.
	/// </summary>
	private System.Timers.Timer _logTimer = new System.Timers.Timer
	{
		AutoReset = false,
		Interval = 60000.0
	};

	/// <summary>
	/// Maps each request id returned by DownloadFileAsync to its item. SubscribeToIscDownloadEvents
	/// fills it; the progress and complete handlers read it; success and cancel remove the entry,
	/// while a failure leaves it in place. It is a concurrent dictionary, so the service handlers
	/// and CancelDownload use it without the reader-writer locks.
	/// </summary>
	private readonly ConcurrentDictionary<Guid, IDownloadItem> _itemsInDownloadByIsc = new ConcurrentDictionary<Guid, IDownloadItem>();

	/// <summary>
	/// Counter used by OnDownloadModified to give unnamed threads the names "Thread: 1", "Thread:
	/// 2" and so on, for log output.
	/// </summary>
	private static int _threadCount;

	/// <summary>
	/// Download progress is scaled into 0..80 percent and unzip progress into the range above it.
	/// The final 100 is reported only once unzipping has finished.
	/// </summary>
	private const int ProgressDownloadSplitPercent = 80;

	/// <summary>
	/// Current update items. CheckForAssiToUpdate and LoadUpdateItemList clear and refill it; the
	/// query methods and RemoveDuplicatesFromUpdateItems read it under UpdateItemsLock.
	/// </summary>
	private readonly List<IDownloadItem> _updateItems = new List<IDownloadItem>();

	/// <summary>
	/// LDC descriptor items built from registry data by LoadLdcList. DownloadLDCs and
	/// LoadUpdateItemList iterate them under LdcItemsLock.
	/// </summary>
	private readonly List<LDCDownloadItem> _ldcItems = new List<LDCDownloadItem>();

	/// <summary>
	/// Stays null when the client could not be created; the InstallationService property then
	/// retries on each access.
	/// </summary>
	private IInstallationServiceClient _installationService;

	/// <summary>
	/// Named operating-system mutex, created without initial ownership. Any process that opens the
	/// same name shares the same mutex.
	/// </summary>
	public Mutex ManualOrAutomatic { get; } = new Mutex(initiallyOwned: false, "Tallatix.Lisa.DownloadOrLoadLDCs");

	/// <summary>
	/// On a timeout, AcquireReaderLock and AcquireWriterLock throw ApplicationException. That is
	/// why several callers here catch ApplicationException and return false or -1.
	/// </summary>
	private ReaderWriterLock UpdateItemsLock { get; } = new ReaderWriterLock();

	/// <summary>
	/// Guards _ldcItems, with the same timeout behaviour as UpdateItemsLock.
	/// </summary>
	private ReaderWriterLock LdcItemsLock { get; } = new ReaderWriterLock();

	/// <summary>
	/// Counts every item whatever its state, so blocked or already downloaded items count too.
	/// </summary>
	public int UpdatesCount
	{
		get
		{
			// A lock timeout is not caught here; the ApplicationException reaches the caller.
			UpdateItemsLock.AcquireReaderLock(ConfigManager.Instance.MutexTimeout);
			try
			{
				return _updateItems.Count;
			}
			finally
			{
				UpdateItemsLock.ReleaseReaderLock();
			}
		}
	}

	/// <summary>
	/// Created in the constructor with this manager as its argument. The InstallationService getter
	/// resubscribes it after a late reconnection.
	/// </summary>
	public IInstallationManager InstallationManager { get; }

	/// <summary>
	/// If the client could not be created at start (service not reachable), each access tries again and
	/// raises the connection notice; while it still fails, InstallServiceClientException is thrown.
	/// </summary>
	public IInstallationServiceClient InstallationService
	{
		// The first successful access after a failed start creates the client and then subscribes
		// InstallationManager to installation events.
		get
		{
			if (_installationService == null)
			{
				InitializeInstallationService();
				if (_installationService == null)
				{
					throw new InstallServiceClientException("Der Tallatix Update Service ist nicht erreichbar.");
				}
				// The null-conditional covers an access made before the constructor has assigned
				// InstallationManager.
				InstallationManager?.SubscribeToInstallationEvents();
			}
			return _installationService;
		}
	}

    /// <summary>
    /// Instance is typed as the interface, so callers outside the assembly see only
    /// IDownloadManager members.
    /// </summary>
    public static IDownloadManager Instance => lazy.Value;
    /// <summary>
    /// Raised synchronously by OnDownloadModified with a 0..100 percent: 0..80 while downloading,
    /// 80..99 while unzipping, 100 when finished, and 0 after a cancel.
    /// </summary>
    public event DownloadModifiedHandler DownloadModified;

    /// <summary>
    /// Raised after an item has been unzipped, registered and set to STATE_DOWNLOADED.
    /// </summary>
    public event DownloadCompleteHandler DownloadAndUnzipCompleted;

    /// <summary>
    /// Raised with the item's error text; the item may be null when the service reports an unknown
    /// request id.
    /// </summary>
    public event DownloadErrorHandler DownloadError;

    /// <summary>
    /// Raised by LoadUpdateItemList with the count of available plus downloaded items.
    /// </summary>
    public event UpdatesAvailableHandler UpdatesAvailable;

    /// <summary>
    /// Raised on connection problems with the installation service, from start-up, from
    /// lost-connection notices and from failed item checks.
    /// </summary>
    public event NotificationISCConnectionHandler ISCConnectionNotification;

    /// <summary>
    /// Raised by Download after the items have been marked and before any download is started.
    /// </summary>
    public event BeforeDownloadsStartedHandler BeforeDownloadsStarted;

    /// <summary>
    /// Raised by ReportResult once no item remains marked for download or downloading.
    /// </summary>
    public event AfterLastDownloadHandler LastDownloadComplete;

    /// <summary>
    /// Raised by Download when the folder of an item's LocalUrl cannot be created.
    /// </summary>
    public event EventHandler<NoTallatixCustomerServerConnectionArgs> NoTallatixCustomerServerConnection;

    /// <summary>
    /// Raised with the total LDC count, the current index and the LDC name while the LDC files are
    /// being fetched.
    /// </summary>
    public event SearchProgressHandler SearchProgress;

    /// <summary>
    /// The private constructor is reached only through Instance.
    /// </summary>
    private DownloadManager()
    {
        // The client is created before InstallationManager. A failure here leaves
        // _installationService null without aborting the construction.
        InitializeInstallationService();
        InstallationManager = new InstallationManager(this, true);
    }

    /// <summary>
    /// Creates the service client and attaches the five service event handlers. It is called from
    /// the constructor and from the InstallationService getter while the field is still null.
    /// </summary>
    private void InitializeInstallationService()
    {
        Logger.Info("Start InitializeInstallationService");
        try
        {
            // If the client cannot be created, _installationService stays null and the
            // connection-lost notification reports it. InstallationService tries again on its
            // next access.
            _installationService = new InstallationServiceClient(true);
            // The progress, complete and failed handlers find their item by the event's request id
            // in _itemsInDownloadByIsc.
            _installationService.DownloadProgress += IscDownloadProgress;
            _installationService.DownloadComplete += IscDownloadComplete;
            _installationService.DownloadFailed += IscDownloadFailed;
            _installationService.DownloadAuthenticationRequired += DownloadAuthenticationRequired;
            _installationService.NotificationConnectionLost += NotificationConnectionLost;
        }
        catch (InstallServiceClientException ex)
        {
            Logger.Error(ex, "InitializeInstallationService failed");
            // Only InstallServiceClientException is handled here; any other exception type
            // propagates, from the constructor out of Instance.
            NotifyConnectionEvent(connectionLost: true, ex.ErrorMessage);
        }
        Logger.Info("End InitializeInstallationService");
    }

    /// <summary>
    /// Looks up the "exe" value under the company-specific Update Manager key and falls back to the
    /// fixed Tallatix key. Every failure path returns the bare executableName, so callers always
    /// get a usable string, either a full path or just a file name.
    /// </summary>
    internal static string GetExecutablePathFromLisaFolder(string executableName)
    {            
        // Builds the company-specific subkey from a resource string. OpenSubKey with a single
        // argument opens the key read-only and returns null when it does not exist.
        var strRegPath = "SOFTWARE\\" + Properties.ResourcesEx.CompanyName + "\\Installiert\\Update Manager";
        var lisaRegistry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegPath);
        if (lisaRegistry is null)
        {
            var msg = string.Format(CultureInfo.CurrentCulture, "Der Registry-Key 'HKLM\\{0}' existiert nicht", strRegPath);
            Logger.Error(msg);
            strRegPath = "SOFTWARE\\Tallatix\\Installiert\\Update Manager";
            lisaRegistry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegPath);
            if (lisaRegistry is null)
            {
                msg = string.Format(CultureInfo.CurrentCulture, "Der Registry-Key 'HKLM\\{0}' existiert nicht", strRegPath);
                Logger.Error(msg);
                return executableName;
            }
        }
            
        // GetValue returns null for a missing value, which the IsNullOrEmpty check below turns
        // into the fallback.
        var exePath = (string) lisaRegistry.GetValue("exe");
        // The key is released before the path checks, because only the value string is needed
        // after this point.
        lisaRegistry.Dispose();
        if (string.IsNullOrEmpty(exePath))
        {
            var msg = string.Format(CultureInfo.CurrentCulture, "Der Registry-Key 'HKLM\\{0}' hat keinen Wert '{1}'", strRegPath, "exe");
            Logger.Error(msg);
            return executableName;
        }
            
        // Only the directory of the registered exe is used. For example, an exe value of
        // "C:\App\Upd.exe" and the name "Helper.exe" give "C:\App\Helper.exe".
        var finalExePath = Path.Combine(Path.GetDirectoryName(exePath), executableName);
        if (!File.Exists(finalExePath))
        {
            // The path is anonymized before it is logged.
            Logger.Error(TallatixPathAnonymizer.Anonymize(finalExePath) + " was NOT found.");
            return executableName;
        }
        return finalExePath;
    }
    /// <summary>
    /// Raises the connection notice every time, but logs only while the throttle timer is idle; it
    /// then starts the timer, so at most one error is logged per minute.
    /// </summary>
    internal void NotificationConnectionLost(
        object sender,
        NotificationConnectionLostEventArgs eventInfo)
    {
        string errorMessage = "Connection to Installation Service lost. Progress notification of Lisa may not work any more.";
        NotifyConnectionEvent(true, errorMessage);
        // Enabled is false both before the first notice and after the timer has elapsed, because
        // the timer is one-shot.
        if (_logTimer.Enabled == false)
        {
            // With AutoReset true, Enabled would stay true after the first interval, and every
            // later notice would go unlogged.
            Debug.Assert(_logTimer.AutoReset == false);

            _logTimer.Enabled = true;
            Logger.Error(errorMessage);
        }
    }

    /// <summary>
    /// Sollte die Benutzerkonstelation wieder einen Download möglich
    /// machen so fahre mit dem Download fort.
    /// </summary>
    internal void DownloadAuthenticationRequired(object sender, DownloadAuthenticationRequiredEventArgs e)
    {
        // Handles a proxy-authentication request from the service in two stages. First it sends
        // feedback on a best-effort basis. Then it asks the user for proxy credentials and
        // restarts the same request id with them.
        Logger.Debug("Enter: DownloadAuthenticationRequired");

        try
        {
            // The inner try keeps a feedback failure from stopping the credential prompt below.
            try
            {
                FeedbackManager feedbackManager = new FeedbackManager();
                // Feedback is created, given the service's feedback files and sent only when
                // sending is allowed.
                if (feedbackManager.IsFeedBackAllowedToSend)
                {
                    var feedbackItem = new LisaFeedback() {
                                                        Result = Feedback.ActionResult.Failed,
                                                        Operation = Operation.Download,
                                                        Method = "DownloadAuthenticationRequired",
                                                        ErrorType = "DownloadAuthenticationRequired",
                                                        ErrorDescription = string.Format("Id={0}, Url = {1}, Error code: DownloadAuthenticationRequired", e.Id, e.Url.OriginalString)
                    };
                    
                    feedbackManager.CreateFeedback(feedbackItem);

                    string logMessage = "I.S.REQUEST: InstallationService.GetFeedbackFileList";
                    Logger.Info(logMessage);
                    // The field is used directly: this handler is attached only after the field
                    // was assigned, and no code here sets it back to null.
                    var feedbackFileList = _installationService.GetFeedbackFileList();
                    logMessage = "I.S.RESPONSE: " + Util.PrintAll(feedbackFileList);
                    Logger.Info(logMessage);
                    
                    feedbackManager.AddFilesToUpload(feedbackFileList);
                    feedbackManager.SendFeedback();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Exception sending feedback in DownloadAuthenticationRequired: {0}", ex.Message);
            }

            // Reads the system proxy so that the credentials are attached to the proxy this URL
            // actually uses.
            var proxy = WebRequest.GetSystemWebProxy();

            // A URL that bypasses the proxy is shown in the prompt with a fixed label; otherwise
            // the prompt shows the proxy's address.
            string strProxy = proxy.IsBypassed(e.Url) ? "InfoService Proxy" : proxy.GetProxy(e.Url).AbsoluteUri;

            // The SecureString is disposed at the end of the block. Each NetworkCredential
            // therefore gets its own Copy(), which stays valid after the original is disposed.
            using (var password = new SecureString())
            {
                StringBuilder userName;

                if (AquireProxyCredentials.GetCredentials("InfoService", "Bitte geben Sie den Benutzernamen und das Passwort für Ihren Proxy ein.", strProxy, out userName, true, password))
                {
                    // The credentials go both to the process-wide default proxy, for later
                    // WebRequests in this process, and back to the service through
                    // e.ProxyCredentials.
                    proxy.Credentials = new NetworkCredential(userName.ToString(), password.Copy());
                    WebRequest.DefaultWebProxy = proxy;
                    e.ProxyCredentials = new NetworkCredential(userName.ToString(), password.Copy());

                    string logMessage = "I.S.REQUEST: " + "InstallationService.RestartDownloadFileAsync" + " PARAMS: id:" + e.Id;
                    Logger.Info(logMessage);
                    // The same request id is restarted, so its entry in _itemsInDownloadByIsc
                    // remains valid for the coming events.
                    _installationService.RestartDownloadFileAsync(e.Id);
                }
                else
                {
                    Logger.Info("User didd't provide credentials for proxy authentication ");
                }
            }
        }
        catch (InstallServiceClientException ex)
        {
            // Catch order matters: service-client failures are only a warning, while anything else
            // is logged as fatal. Neither is rethrown to the service's event source.
            Logger.Warn("RestartDownloadFileAsync operation failed due to following error " + ex.ErrorMessage);
        }
        catch (Exception ex)
        {
            Logger.Fatal(string.Format(CultureInfo.CurrentCulture, "{0}: {1}", ex.GetType(), ex.Message));
        }
    }

    /// <summary>
    /// For zip items, removes any old unzip folder and unpacks the archive with progress reports. A
    /// failure in unpacking shows an error through Error.ErrorException and returns false. Non-zip
    /// items skip straight to the final 100 percent.
    /// </summary>
    private bool UnzipInstallationFile(IDownloadItem item)
    {
        if (item.IsZip)
        {
            // A folder that cannot be deleted is only logged; the unzip below then writes into the
            // existing folder.
            try
            {
                //Wen es den zu entpackenden Ordner bereits gibt z.B. von einem vorherigen Lisa-Durchlauf, dann löschen
                if (Directory.Exists(item.UnzipFolder))
                {
                    Directory.Delete(item.UnzipFolder, true);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not delete UnzipFolder {0}", e.Message);
            }

            // Anonymized copies of the paths are used in the log lines and in the user message.
            string fullname = TallatixPathAnonymizer.Anonymize(item.FullName);
            string unzipFolder = TallatixPathAnonymizer.Anonymize(item.UnzipFolder);
            try
            {
                Logger.Info("Entpacken von {0} wird vorbereitet", fullname);

                var unzip = new FileUnzipper(item);
                // Progress from FileUnzipper is mapped into the 80..99 range by UnzipProgress.
                unzip.Progress += UnzipProgress;

                Logger.Info("Unzip-step started for " + item.Name + ", at tempting to unzip to " + unzipFolder + " location");
                unzip.UnzipFile(item.FullName, item.UnzipFolder);
                unzip.Progress -= UnzipProgress;
                Logger.Info("Unzip step completed for " + item.Name + ", now will proceed to next step ...");
            }
            catch (Exception e)
            {
                Logger.Error("Fehler beim Entpacken: {0}, {1}", e.Message, e.StackTrace);
                Error.ErrorException("Die Datei " + fullname + " konnte nicht entpackt werden. Bitte beenden Sie alle Programme und versuchen es erneut.", e);
                return false;
            }
        }
        // UnzipProgress stops at 99, so this call is the one that reports 100 for both zip and
        // non-zip items.
        OnDownloadModified(new DownloadModifiedEventArgs(item, 100));
        return true;
    }

    /// <summary>
    /// Maps downloaded bytes onto 0..80. For example, 500 of 1000 bytes gives 500*80/1000 = 40. A
    /// totalBytes of 0 gives 0, avoiding a division by zero.
    /// </summary>
    internal static int GetModifiedPercent(long bytesDownloaded, long totalBytes)
    {
        int percent = 0;

        if (totalBytes != 0)
        {
            // Multiplying before dividing, in long, keeps precision; dividing first would round
            // every partial download down to 0.
            percent = (int)((bytesDownloaded * ProgressDownloadSplitPercent) / totalBytes);
        }
        return percent;
    }

    /// <summary>
    /// Maps unzip percent 0..100 onto 80..99. For example, 50 gives 50*0.19999999 = 9.9999995,
    /// truncated to 9, so 89; and 100 gives 19.999999, truncated to 19, so 99.
    /// </summary>
    private void UnzipProgress(IDownloadItem item, int percent)
    {
        if (item != null)
        {
            // The factor just below 0.2 keeps the result under 100 after truncation, leaving 100
            // to UnzipInstallationFile.
            float modPercent = percent * 0.19999999f;
            int adjProgress = ProgressDownloadSplitPercent + (int)modPercent;
            OnDownloadModified(new DownloadModifiedEventArgs(item, adjProgress));
        }
    }

    /// <summary>
    /// Names the calling thread if it has no name yet, then raises DownloadModified synchronously
    /// on that same thread. This may be a service event thread or an unzip thread.
    /// </summary>
    internal void OnDownloadModified(DownloadModifiedEventArgs e)
    {
        try
        {
            // Thread.Name can be set only once; the IsNullOrEmpty check makes sure a name is never
            // assigned twice.
            Thread currentThread = Thread.CurrentThread;
            if (string.IsNullOrEmpty(currentThread.Name))
            {
                _threadCount++;
                currentThread.Name = "Thread: " + _threadCount;
            }
        }
        catch (Exception ex)
        {
            // Critical exceptions are rethrown; others are only logged, and the event below is
            // still raised.
            if (Error.IsCriticalException(ex))
            {
                throw;
            }

            Logger.Warn("DownloadModified Nachricht konnte nicht verarbeitet werden {0}", ex.Message);
        }
        // A null-conditional invoke: with no subscriber, nothing happens.
        DownloadModified?.Invoke(this, e);
    }
        
    /// <summary>
    /// Called after each completion and each error. The event can therefore fire more than once if
    /// further results arrive after the count has reached zero.
    /// </summary>
    protected void ReportResult()
    {
        // The two state flags are ORed, so the count covers items in either state.
        if (GetDownloadItemCount(DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD | DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING) <= 0)
        {
            LastDownloadComplete?.Invoke(this);
        }
    }

    /// <summary>
    /// Runs the steps after a successful service download: unzip, then TryAddUpdate, then the
    /// completion event. The order means AddUpdate sees the unzip folder already filled.
    /// </summary>
    internal bool UnzipDownloadedFile(IDownloadItem item)
    {
        try
        {
            Logger.Debug("Enter: UnzipDownloadedFile");
            // On an unzip failure it returns false without raising DownloadError; the user was
            // already told by Error.ErrorException inside UnzipInstallationFile.
            if (!UnzipInstallationFile(item))
            {
                return false;
            }

            // Service errors inside TryAddUpdate are stored in ErrorText and do not stop the
            // completion below.
            TryAddUpdate(item);

            // Exceptions thrown by completion subscribers are logged and do not turn a finished
            // download into a false result, unless they are critical.
            try
            {
                OnDownloadAndUnzipCompleted(new DownloadCompleteEventArgs(item));
            }
            catch (Exception ex)
            {
                if(Error.IsCriticalException(ex))
                {
                    throw;
                }

                Logger.Warn("DownloadCompleted Nachricht konnte nicht verarbeitet werden {0}", ex.Message);
            }
        }
        catch (Exception exc)
        {
            // Non-critical exceptions from the unzip or registration steps give false; critical
            // ones are logged and rethrown.
            if (Error.IsCriticalException(exc))
            {
                Logger.Error("Unzip operation raised an error {0}", exc.Message);
                throw;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Registers an unzipped IsAthosUpdate item with the service as an automatic installation;
    /// other items are left alone. Service and client errors end up in item.ErrorText instead of
    /// being thrown.
    /// </summary>
    public void TryAddUpdate(IDownloadItem item)
    {
        if (Logger.IsTraceEnabled)
        {
            Logger.Trace("Enter, PARAM: " + item.PrintR());
        }
        else
        {
            Logger.Debug("Enter, item uniqID: " + item.UniqID);
        }
            
        // The InstallationService property can itself throw InstallServiceClientException while
        // the service is unreachable, and the second catch handles that.
        if (item.IsAthosUpdate)
        {
            try
            {
                string logMessage =
                    $"I.S.REQUEST: InstallationService.AddUpdate PARAMS: UnzipFolder:{item.UnzipFolder}, EmergencyUpdate:{item.EmergencyUpdate}, UpdateRight.UpdateAllowed, UserInteraction.AutomaticInstallation ";
                Logger.Info(logMessage);

                InstallationService.AddUpdate(item.UnzipFolder, item.EmergencyUpdate, UpdateRight.UpdateAllowed, UserInteraction.AutomaticInstallation);
            }
            catch (InstallationServiceException ex)
            {
                // ErrorText holds the German message shown to the user, while the log line gets
                // the item name.
                item.ErrorText = "Es ist ein Fehler bei AddUpdate aufgetreten: " + ex.Message;
                Logger.Warn("AddUpdate call failed " + item.Name + " due to following error :" + ex.Message);
            }
            catch (InstallServiceClientException ex)
            {
                item.ErrorText = "Es ist ein Fehler bei AddUpdate aufgetreten: " + ex.Message;
                Logger.Warn("AddUpdate call failed " + item.Name + " due to following error :" + ex.Message);
            }
        }
    }
        
    /// <summary>
    /// The state is set first, so subscribers see STATE_DOWNLOADED and ReportResult no longer
    /// counts this item as downloading.
    /// </summary>
    internal void OnDownloadAndUnzipCompleted(DownloadCompleteEventArgs e)
    {
        SetState(e.DownloadItem, DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);
        DownloadAndUnzipCompleted?.Invoke(this, e);
        ReportResult();
    }

    /// <summary>
    /// Records the error text and sets STATE_DOWNLOAD_ERROR, which replaces the STATE_DOWNLOADING
    /// that Download set before the request.
    /// </summary>
    internal void OnDownloadError(DownloadErrorEventArgs e)
    {
        Logger.Debug("Enter: OnDownloadError");
        IDownloadItem item = e.DownloadItem;
        // A null item comes from an unknown request id; the event and ReportResult still run.
        if (item != null)
        {
            item.ErrorText = e.ErrorText;
            this.SetState(item, DOWNLOAD_ITEM_STATE.STATE_DOWNLOAD_ERROR);
        }

        DownloadError?.Invoke(this, e);
        ReportResult();
    }

    protected void OnUpdatesAvailable(UpdatesAvailableEventArgs e)
    {
        Logger.Debug("Enter: OnUpdatesAvailable");
        UpdatesAvailable?.Invoke(this, e);
    }

    /// <summary>
    /// Bitwise test: an item counts when it has any of the given flags. For example,
    /// STATE_AVAILABLE | STATE_DOWNLOADED counts items in either state, and a mask of 0 counts
    /// none.
    /// </summary>
    public int GetDownloadItemCount(DOWNLOAD_ITEM_STATE downloadState)
    {
        UpdateItemsLock.AcquireReaderLock(ConfigManager.Instance.MutexTimeout);
        try
        {
            // Count runs inside the read lock, so no writer can change the list during the count.
            return _updateItems.Count(item => (item.State & downloadState) != 0);
        }
        finally
        {
            UpdateItemsLock.ReleaseReaderLock();
        }
    }

    /// <summary>
    /// Returns a new list, so callers can iterate outside the lock; the items themselves are shared
    /// objects, not copies.
    /// </summary>
    public IList<IDownloadItem> GetDownloadItemsWithState(DOWNLOAD_ITEM_STATE downloadState)
    {
        UpdateItemsLock.AcquireReaderLock(ConfigManager.Instance.MutexTimeout);
        try
        {
            // Same flag test as GetDownloadItemCount.
            var items = new List<IDownloadItem>();
            items.AddRange(_updateItems.Where(item => (item.State & downloadState) != 0));
            return items;
        }
        finally
        {
            UpdateItemsLock.ReleaseReaderLock();
        }
    }

    /// <summary>
    /// A snapshot of the list taken under the read lock.
    /// </summary>
    public ICollection<IDownloadItem> GetDownloadItems()
    {
        UpdateItemsLock.AcquireReaderLock(ConfigManager.Instance.MutexTimeout);
        try
        {
            // Later additions or removals do not affect the returned copy.
            return new List<IDownloadItem>(_updateItems);
        }
        finally
        {
            UpdateItemsLock.ReleaseReaderLock();
        }
    }

    /// <summary>
    /// Unlike GetDownloadItemCount, this compares states for equality, so only items whose state is
    /// exactly one of the two values count.
    /// </summary>
    public bool IsDownloading
    {
        get
        {
            UpdateItemsLock.AcquireReaderLock(ConfigManager.Instance.MutexTimeout);
            bool retVal;
            try
            {
                // The lock is released before logging, so the log call does not run under the read
                // lock.
                retVal = _updateItems.Any(item => item.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING
                                                  || item.State == DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD);
            }
            finally
            {
                UpdateItemsLock.ReleaseReaderLock();
            }
            Logger.Debug(string.Format("Returning: {0}",retVal));
            return retVal;
        }
    }

    /// <summary>
    /// Loads the LDC list for the product, fetches fresh LDC files, then builds the update list,
    /// with update components checked first. It returns false when the LDC list fails; otherwise it
    /// returns whether the list holds any items.
    /// </summary>
    public bool CheckForUpdates(string strProduct, IContextMode manualMode)
    {
        Logger.Info(string.Format("Args: Product '{0}', manualMode '{1}' ", strProduct, manualMode.ManualMode));
            
        // LoadLdcList returns false only on a lock timeout or a load error; an empty list still
        // passes.
        if (LoadLdcList(strProduct) == false)
        {
            return false;
        }

        // The first progress report, with index 0, goes out before any LDC is fetched.
        if (SearchProgress != null && _ldcItems.Any())
        {
            SearchProgress.Invoke(this, new SearchProgressEventArgs(_ldcItems.Count, 0, this._ldcItems[0].Name));
        }

        // DownloadLDCs replaces the local LDC files, which the parsing below then reads.
        DownloadLDCs(manualMode);
        // This path reloads the LDC list through LoadUpdateItemList for each product string it
        // uses, so _ldcItems afterwards reflects the last load.
        LoadUpdateListLisaFirst(strProduct,manualMode);
            
        Logger.Info(string.Format("{0} updates are available", UpdatesCount));
        // Blocked and already downloaded items count here too, because UpdatesCount ignores state.
        return UpdatesCount > 0;
    }

    /// <summary>
    /// Component updates take priority: the product list is loaded only when the component check
    /// gives 0, or -1 on failure, since both are &lt;= 0.
    /// </summary>
    public void LoadUpdateListLisaFirst(string strProduct, IContextMode manualMode)
    {
        // Any positive count leaves the component items as the whole update list, so product
        // updates are offered only after those are dealt with.
        var countUpdatesForAssi = CheckForAssiToUpdate(manualMode);
        if (countUpdatesForAssi <= 0)
        {
            LoadUpdateItemList(strProduct, false, manualMode);
        }
    }
        
    /// <summary>
    /// Clears the update list, then loads it for the configured update-components string with
    /// checkAssi true. It returns -1 on a lock timeout or a load failure, and otherwise the number
    /// of items.
    /// </summary>
    public int CheckForAssiToUpdate(IContextMode manualMode)
    {
        string updateComponents = ConfigManager.Instance.GetUpdateComponents();

        try
        {
            // A lock timeout throws ApplicationException, which is caught below and turned into
            // -1.
            UpdateItemsLock.AcquireWriterLock(ConfigManager.Instance.MutexTimeout);
            try
            {
                _updateItems.Clear();
            }
            finally
            {
                UpdateItemsLock.ReleaseWriterLock();
            }
        }
        catch (ApplicationException ex)
        {
            Logger.Warn(ex, "CheckForAssiToUpdate");
            return -1;
        }

        // LoadUpdateItemList clears the list again and raises UpdatesAvailable only if it finds
        // available or downloaded items.
        if(LoadUpdateItemList(updateComponents, true, manualMode) == false)
        {
            return -1;
        }

        // A successful load with no matching LDC items returns 0 here.
        return UpdatesCount;
    }

    /// <summary>
    /// Makes sure the folder of an item's LocalUrl exists. An empty LocalUrl, or one without a
    /// directory part, passes unchecked; false is returned only when creating the folder throws.
    /// </summary>
    private bool BeforeDownloadCheck(string localUrl)
    {
        if (!string.IsNullOrEmpty(localUrl))
        {
            string directoryName = Path.GetDirectoryName(localUrl);
            // GetDirectoryName gives null or empty for a root or a bare file name, and such paths
            // need no folder.
            if (!string.IsNullOrEmpty(directoryName))
            {
                try
                {
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(directoryName);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error while trying to create the folder: {0}", TallatixPathAnonymizer.Anonymize(directoryName));
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Hier funktioniert "DownloadMethod = 0" (PIA download) & "DownloadMethod = 2" (InstallationService Client download)
    /// </summary>
    /// <param name="downloadItems"></param>
    /// <param name="manualMode"></param>
    /// <returns></returns>
    public bool Download(ICollection<IDownloadItem> downloadItems, IContextMode manualMode)
    {
        // Only STATE_AVAILABLE items are prepared. Those whose folder can be created are marked,
        // unless blocked, and split by DownloadMethod into the legacy thread and the service
        // client. The method returns false only when no item passes the folder check; the
        // downloads themselves finish asynchronously.
        Logger.Debug("Enter: Download, PARAM: " + downloadItems.PrintAllR());

        ICollection<IDownloadItem> results;
        try
        {
            // Items already downloaded, blocked or in progress are left out here.
            List<IDownloadItem> stateAvailable = downloadItems.Where(item => item.State == DOWNLOAD_ITEM_STATE.STATE_AVAILABLE).ToList();

            // Only the first failing item gets ErrorText and raises the server-connection event;
            // later failures are just left out of okItems.
            var failed = stateAvailable.FirstOrDefault(item => !BeforeDownloadCheck(item.LocalUrl));
            if (failed != null)
            {
                string result = "Der Pfad '" + Path.GetDirectoryName(failed.LocalUrl) + "' ist nicht erreichbar. Bitte stellen Sie sicher, dass Ihr Tallatix Server eingeschaltet und erreichbar ist.";
                failed.ErrorText = result;
                NoTallatixCustomerServerConnection?.Invoke(this, new NoTallatixCustomerServerConnectionArgs(result));
            }

            // The folder check runs again for each item, so a folder that has come back since the
            // first pass is accepted.
            var okItems = stateAvailable.Where(item => BeforeDownloadCheck(item.LocalUrl)).ToList();

            if (okItems.Any() == false)
            {
                return false;
            }

            // BlockedUpdate items stay in okItems but are not marked and keep their old ErrorText.
            foreach (var okItem in okItems)
            {
                if (!okItem.BlockedUpdate)
                {
                    okItem.ErrorText = string.Empty;
                    SetState(okItem, DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD);
                }
            }

            results = okItems;
        }
        catch (Exception ex)
        {
            Logger.Error(ex,"Exception while geting ready to start download.");
            throw;
        }

        // Subscribers see the marked states before any download thread or service request starts.
        BeforeDownloadsStarted?.Invoke(this);

        // Items are split by exact DownloadMethod value into the two lists below.
        var installationServiceItems = results.Where(item => item.DownloadMethod == DownloadItemMethod.MethodInstallationService).ToList();
        var legacyItems = results.Where(item => item.DownloadMethod == DownloadItemMethod.MethodLisaIntegrated).ToList();
        Logger.Info("Start download using method according to value of 'DownloadMethod'");

        //Trigger download for items using 'Method0' i.e. 'legacy method' 
        if (legacyItems.Count > 0)
        {
            Logger.Info("Use LisaIntegrated method ('old' method from Lisa 2.9) for {0} download-items",legacyItems.Count);
                
            // The legacy thread receives this manager, presumably to report back through its
            // events.
            var piaDownLoadThread = new PIADownloadThread(legacyItems, this, manualMode);
            piaDownLoadThread.Start();
        }
            
        //Trigger download for items using 'Method2'  
        if (installationServiceItems.Count > 0)
        {
            Logger.Info("Use InstallationServiceClient ('new' method from Lisa 3.0) for {0} download-items",installationServiceItems.Count);
            // Items whose Cancel is not CancelMode.none are skipped and keep their marked state.
            foreach (DownloadItem itemToDownload in installationServiceItems)
            {
                if(itemToDownload.Cancel == CancelMode.none)
                {
                    // The state is set before the request, so a start error reported through
                    // OnDownloadError or a quick completion sets the final state.
                    itemToDownload.SetState(DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING);
                    // Any failure inside StartAsyncDownload is turned into OnDownloadError rather
                    // than thrown.
                    StartAsyncDownload(itemToDownload);
                }
                    
            }
        }
            
        return true;
    }

    /// <summary>
    /// Copies each LDC file from the server share to the client where CheckCopyLdcToClient allows
    /// it; the per-item result is ignored.
    /// </summary>
    public void SynchronizeNetSetupLDCsToClient()
    {
        foreach (LDCDownloadItem ldcItem in _ldcItems)
        {
            CheckCopyLdcToClient(ldcItem);
        }
    }

    /// <summary>
    /// Copies the server's LDC file (LocalUrl) over the local LDCFilename, but only for pro items
    /// while ProUpdates reports another client updating and the server file exists. It returns true
    /// only when the copy succeeded.
    /// </summary>
    private static bool CheckCopyLdcToClient(LDCDownloadItem item)
    {
        if (Logger.IsTraceEnabled)
        {
            Logger.Trace("Enter, PARAM: '" + item.PrintR() + "'");
        }
        else
        {
            Logger.Debug("Enter, LDC: '" + item.Name + "'");
        }
            
        // Non-pro items have no server copy to take from.
        if (item.IsProItem) //Just for legacy items ...
        {
            if (ProUpdates.IsOtherClientUpdating(item.LocalUrl))
            {
                //Netzwerkserver-Datei vorhanden
                if (File.Exists(item.LocalUrl))
                {
                    try
                    {
                        // Overwrite is on, so an existing local LDC is replaced.
                        File.Copy(item.LocalUrl, item.LDCFilename, true);
                        Logger.Debug("Copied server file to local. Source: '" + item.LocalUrl + "', dest: '" + item.LDCFilename + "'");
                        return true;
                    }
                    catch (Exception ex) {
                        Logger.Error(CultureInfo.InvariantCulture,"Could not copy LDC to client: {0}",ex.Message);
                    }
                }
                Logger.Debug("Not copying because file '" + item.LocalUrl + "' does not exist");
            }
            else
            {
                Logger.Debug("Not copying because no other client is updating");
            }
        }
        else
        {
            Logger.Debug("No need to check because no pro item");
        }
            
        return false;
    }

    /// <summary>
    /// For each LDC: the file is fetched into "&lt;LDCFilename&gt;.download" and copied to the pro
    /// server share for pro items. The live file is then backed up to LDCBackupPath and replaced,
    /// the temp file deleted and an UpdateDate written. In ProductUpdateMode errors propagate;
    /// otherwise the failing LDC is skipped and the loop goes on.
    /// </summary>
    private void DownloadLDCs(IContextMode manualMode)
    {
        Logger.Info(string.Format("Start downloading ldc files ... manual mode: '{0}'", manualMode.ManualMode));
        try
        {
            // The read lock is held for the whole loop; a lock timeout lands in the outer catch.
            LdcItemsLock.AcquireReaderLock(ConfigManager.Instance.MutexTimeout);
            try
            {
                for (int index = 0; index < _ldcItems.Count; index++)
                {
                    LDCDownloadItem item = _ldcItems[index];

                    if (SearchProgress != null)
                    {
                        SearchProgress.Invoke(this, new SearchProgressEventArgs(_ldcItems.Count, index, item.Name));
                    }

                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("LDCDownloadItem: " + item.PrintR() + " ");
                    }
                    else
                    {
                        Logger.Debug("LDCDownloadItem: " + item.Name + " ");
                    }

                    try
                    {
                        // For example, "prod.ldc" is fetched as "prod.ldc.download". The live file
                        // is replaced only after the fetch and, for web downloads, the corruption
                        // check have succeeded.
                        string DownloadLDC = item.LDCFilename + ".download";

                        // This try only routes UnauthorizedAccessException; other exceptions reach
                        // the per-item catch further down.
                        try
                        {
                            string url = item.Url;
                            Logger.Info("Download from " + url + " nach " + DownloadLDC);
                            // A relative or malformed URL throws UriFormatException here, which
                            // the per-item catch handles.
                            Uri uri = new Uri(url);

                            // File URIs are copied as they are, without the retries or corruption
                            // check that TryDownload applies.
                            if (uri.Scheme == "file")
                            {
                                Logger.Debug(string.Format("Copying file from '{0}' to '{1}'", uri, DownloadLDC));
                                File.Copy(uri.LocalPath, DownloadLDC, true);
                            }
                            else
                            {
                                LdcFileHelper.GetValueByKey("Header", "Source", "", item.LDCFilename);
                                
                                try
                                {
                                    // A false result skips the rest of this item, so the existing
                                    // LDC and its backup stay unchanged.
                                    if (TryDownload(manualMode, DownloadLDC, url) == false)
                                    {
                                        Logger.Info("Download of '" + DownloadLDC + "' from '" + url + "' failed");
                                        continue;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // In ProductUpdateMode, the exception passes through the
                                    // per-item and outer catches to the caller, and the read lock
                                    // is released by the finally.
                                    if (ConfigManager.Instance.ProductUpdateMode)
                                    {
                                        throw;
                                    }

                                    Logger.Warn(e, "Exception while trying to download '" + DownloadLDC + "' from '" + url + "'");
                                    continue;
                                }
                            }

                            // For pro items the fresh download is also placed at LocalUrl on the
                            // server. A failed copy is only logged, and SetUpdateStatus is still
                            // called afterwards.
                            if (item.IsProItem)
                            {
                                //Try Copy File to Server
                                Logger.Info("Copy downloaded " + DownloadLDC + " file to pro server " + item.LocalUrl);
                                try
                                {
                                    // An empty directory part skips both the folder creation and
                                    // the copy.
                                    string directoryName = Path.GetDirectoryName(item.LocalUrl);
                                    if (!string.IsNullOrEmpty(directoryName))
                                    {
                                        if (!Directory.Exists(directoryName))
                                        {
                                            Directory.CreateDirectory(directoryName);
                                        }
                                        File.Copy(DownloadLDC, item.LocalUrl, true);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(e, "Could not copy file " + DownloadLDC + " to server " + item.LocalUrl + ".");
                                }
                                ProUpdates.SetUpdateStatus(item.LocalUrl);
                            }
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            // The access-denied message is shown only in manual mode; in every
                            // mode the item is logged and skipped.
                            if (manualMode.ManualMode)
                            {
                                string msg = "Der Zugriff auf " + DownloadLDC + " wurde verweigert. Bitte überprüfen Sie, ob Sie die notwendigen Rechte haben, diese Datei zu schreiben. Falls Sie Windows Vista verwenden, überprüfen Sie bitte, ob Ihre installierten Programme Vista-fähig sind. Falls nicht, bitte prüfen Sie ob es eine neuere Version des Programmes " + item.Name + " gibt.";
                                Error.ShowError(null, msg);
                            }

                            Logger.Error<System.UnauthorizedAccessException>(ex);
                            continue;
                        }

                        // The backup folder is created first, so the File.Copy into it cannot fail
                        // for a missing folder.
                        FileInfo ldcBackupFileInfo = new FileInfo(item.LDCBackupPath);
                        if (!ldcBackupFileInfo.Directory.Exists)
                        {
                            ldcBackupFileInfo.Directory.Create();
                        }
                                
                        // With no live file yet, no backup is made and the download simply becomes
                        // the live file.
                        if (File.Exists(item.LDCFilename))
                        {
                            System.IO.FileAttributes fileAttribute = System.IO.File.GetAttributes(item.LDCFilename);
                            // A read-only live file would make the overwrite below fail, so the
                            // flag is cleared first; the backup copy then carries the cleared
                            // attributes too.
                            if ((fileAttribute & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                            {
                                System.IO.File.SetAttributes(item.LDCFilename, fileAttribute & ~System.IO.FileAttributes.ReadOnly);
                            }

                            // The backup holds the previous LDC version, which
                            // GetFilteredDownloadItems later passes to UpdatePreperation.
                            File.Copy(item.LDCFilename, item.LDCBackupPath, true);
                        }
                        // If this copy throws, the temp file stays behind and the per-item catch
                        // handles the error.
                        File.Copy(DownloadLDC, item.LDCFilename, true);
                        File.Delete(DownloadLDC);

                        try
                        {
                            // The "s" format gives a sortable local time in the
                            // yyyy-MM-ddTHH:mm:ss pattern.
                            DateTime now = DateTime.Now;
                            string updateTime = now.ToString("s");

                            Logger.Trace("Writing update time to LCD file. Section: 'Header', key: 'UpdateDate', value: '" + updateTime + "', filename: '" + item.LDCFilename);

                            if(LdcFileHelper.WriteKeyValuePair("Header", "UpdateDate", updateTime, item.LDCFilename))
                            {
                                
                                Logger.Trace("Writing update time to LCD file succeed");
                            }
                            else
                            {
                                Logger.Warn("Writing update time to ldc file failed");
                            }

                        }
                        catch (Exception ex) { Logger.Warn(ex, "Could not set UpdateDate for " + item.LDCFilename); }

                    }
                    catch (Exception ex)
                    {
                        // Reached by any exception from the fetch, the backup or the replace steps
                        // of this item.
                        Logger.Warn(ex, "Errpr downloading ldc: " + item.Url);
                        if (ConfigManager.Instance.ProductUpdateMode)
                        {
                            throw;
                        }

                        // Outside ProductUpdateMode, manual runs get an error dialog and automatic
                        // runs only the log entry.
                        if (manualMode.ManualMode)
                        {
                            var message = "Es trat ein Fehler beim Bearbeiten der ldc-Datei " + item.Url + " auf.";
                            Error.ShowErrorMessage(ErrorCode.LDCProcessingError, message, ex.Message + "\n");
                        }
                    }
                }
            }
            finally
            {
                LdcItemsLock.ReleaseReaderLock();
            }
        }
        catch (Exception exception)
        {
            // Catches lock timeouts and exceptions rethrown in ProductUpdateMode; only the latter
            // are passed on.
            Logger.Warn(exception);
            if (ConfigManager.Instance.ProductUpdateMode)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Downloads one LDC file with up to three attempts and validates it. It returns true on the
    /// first good file; otherwise it logs, rethrows in ProductUpdateMode, shows a message box in
    /// manual mode and returns false.
    /// </summary>
    private bool TryDownload(IContextMode manualMode, string DownloadLDC, string url)
    {
        Logger.Debug("P:manualMode:{0} ; P:DownloadLDC:{1} ; P:url:{2}", manualMode.ManualMode, DownloadLDC, url);

        bool doDownload = true;
        // Attempts are numbered i = 0..2; a failure on i = 2 always ends the loop with an error.
        int downloadTryCount = 3;
        for (int i = 0; i < downloadTryCount; i++)
        {
            try
            {
                // The download goes through the configured internet access, with the manual-mode
                // context passed along.
                ConfigManager.Instance.InternetAccess.DownloadFile(url, DownloadLDC, manualMode);

                // LXDOWN-1323
                var item = new LDCFile(DownloadLDC);
                // A corrupted file is turned into an exception, so it runs through the same retry
                // logic as a failed download.
                if (LDCFileValidation.IsLdcCorrupted(item))
                {
                    string message = "Downloaded LDC is corrupted.";
                    Logger.Warn(message);
                    throw new LdcCorruptedException(message);
               }

                // Leaving the loop here means success, and the method returns true.
                break;
            }
            catch (Exception e)
            {
                // On the last attempt doDownload is cleared, so no retry rule can extend the loop.
                // For example, three corrupted files give "Versuch Nr. 3 von 3" and false.
                if (i == downloadTryCount - 1)
                {
                    doDownload = false;
                }

                if (doDownload)
                {
                    // Corruption is retried at once, without the delay that retriable web errors
                    // get.
                    if (e is LdcCorruptedException)
                    {
                        continue;
                    }

                    LxWebException lxWebException = e as LxWebException;
                    if (lxWebException != null)
                    {
                        // HTTP errors that RetryPolicy does not call retriable end the attempts
                        // immediately; retriable ones wait 1000 ms before the next try.
                        if (!RetryPolicy.IsRetriableError(lxWebException.HttpStatusCode))
                        {
                            doDownload = false;
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        // Errors that are not LxWebException are retried only if they wrap a
                        // COMException whose code is bad request, server error or forbidden; those
                        // retries have no delay.
                        COMException ex = e.InnerException as COMException;
                        if (ex != null)
                        {
                            var compErrorCode = (LxWebAccessError) ex.ErrorCode;
                            if (compErrorCode != LxWebAccessError.HTTPErrorClientBadRequest &&
                                compErrorCode != LxWebAccessError.HTTPErrorServerError &&
                                compErrorCode != LxWebAccessError.HTTPErrorServerForbidden)
                            {
                                doDownload = false;
                            }
                        }
                        else
                        {
                            // Any other exception without an inner COMException stops at once.
                            doDownload = false;
                        }
                    }
                }

                // Reached either when a rule stopped the attempts or after the third failure.
                if (!doDownload)
                {
                    string message = string.Format(Properties.Resources.ErrorWhenDownloadingLdc, DownloadLDC, Path.GetDirectoryName(DownloadLDC));
                    string trySuffix = string.Format(", (Versuch Nr. {0} von {1})", i + 1, downloadTryCount);
                    Logger.Error(message + trySuffix);

                    // throw; rethrows the caught exception with its original stack trace.
                    if (ConfigManager.Instance.ProductUpdateMode)
                    {
                        throw;
                    }

                    if (manualMode.ManualMode)
                    {
                        // The message box is owned by the caller's window, so it appears modal to
                        // that window.
                        MessageBox.Show(manualMode.Window, message);
                    }
                    return false;
                }
            }
        }
        return true;
    }
        
    /// <summary>
    /// Start async download using IInstallationServiceClient interface
    /// </summary>
    /// <param name="item"></param>
    internal void StartAsyncDownload(DownloadItem item)
    {
        // Creates the download folder, asks the service for an asynchronous download to FullName
        // and records the returned request id. An empty id or any exception becomes
        // OnDownloadError, which sets STATE_DOWNLOAD_ERROR.
        try
        {
            if (!Directory.Exists(item.DownloadPath))
            {
                Directory.CreateDirectory(item.DownloadPath);
            }

            Logger.Info("I.S.REQUEST: InstallationService.DownloadFileAsync PARAMS: url:" + item.Url + " destination:" + item.FullName);
            // A malformed Url makes new Uri throw, which the general catch reports as a download
            // error.
            var requestId = InstallationService.DownloadFileAsync(new Uri(item.Url),item.FullName);
            Logger.Info($"I.S.RESPONSE: {requestId}");

            // Guid.Empty is treated as the service refusing to start the download.
            if (requestId != Guid.Empty)
            {
                Logger.Info("Download started for" + item.Name + " to " + item.DownloadPath + " using mechanism provided by IInstallationServiceClient");
                SubscribeToIscDownloadEvents(requestId, item);
            }
            else
            {
                Logger.Error("IInstallationServiceClient method fails to start asynchronously the download for " + item.Name);
                // No map entry is created here, so no service events can be matched to this item.
                OnDownloadError(new DownloadErrorEventArgs(item, "Der Download von '" + item.Name + "' war nicht erfolgreich."));
            }
        }
        catch (InstallServiceClientException ex)
        {
            string result = "Der Download von '" + item.Name + "' war nicht erfolgreich.\n";
            Logger.Error(result + ":" + ex.ErrorMessage);
            OnDownloadError(new DownloadErrorEventArgs(item, ex.ErrorMessage));
        }
        catch (Exception ex)
        {
            string result = "Der Download von '" + item.Name + "' war nicht erfolgreich.\n";
            Logger.Error(result + ":" + ex.Message);
            OnDownloadError(new DownloadErrorEventArgs(item,ex.Message));
        }
    }

    private IEnumerable<IDownloadItem> GetFilteredDownloadItems(LDCDownloadItem ldcItem, bool checkAssi)
    {
        Logger.Info("ldcItem-Url = {0}", ldcItem.Url);
        // Builds the updates XML from the backup and the current LDC, turns it into items and
        // filters them. Errors while parsing propagate to LoadUpdateItemList, which skips this
        // LDC.
        var updatesString = new UpdatePreperation(ldcItem.LDCBackupPath, ldcItem.LDCFilename).GetUpdates(checkAssi);
        var allUpdateItems = GetAllDownloadItems(ldcItem, updatesString).ToList();

        try
        {
            bool matched = true;
            // A second, separately built UpdatePreperation is asked again. Its result is only
            // compared and recorded, never returned.
            UpdatePreperation up = new UpdatePreperation(ldcItem.LDCBackupPath, ldcItem.LDCFilename);
            string xmlupdate = up.GetUpdates(checkAssi);

            // A mismatch is logged at debug level with both XML strings and sent as a false
            // telemetry field.
            if (!XmlComparer.Compare(updatesString, xmlupdate))
            {
                matched = false;
                Logger.Debug("XML from lxiuum GetUpdates and new XML do NOT match");
                Logger.Debug("XML old: " + updatesString);
                Logger.Debug("XML new: " + xmlupdate);
            }

            // The telemetry record goes out under the entry assembly's version; any failure here
            // is caught and logged only.
            Lannetra.Components.Telemetry.Telemetry.GetInstance("99999", Assembly.GetEntryAssembly().GetName().Version.ToString())
                .AddRecord(new Lannetra.Components.Telemetry.Record("GetUpdatesMatched", new[] { new Lannetra.Components.Telemetry.Field("GetUpdatesMatched", matched) }), true);
        }
        catch (Exception e)
        {
            Logger.Warn(string.Format("LXIUUM: New Lxiuum caused an error. {0}", e));
        }

        return FilterUpdateItemsForUsage(allUpdateItems);
    }
        
    /// <summary>
    /// Keeps every item that is not an IsAthosUpdate item. Items are grouped by MSI product code,
    /// or by WiX bundle code when the MSI code is empty, and each group adds its newest build. If
    /// that newest build is blocked, the newest unblocked one is added too. On any exception the
    /// unfiltered list is returned.
    /// </summary>
    private static IEnumerable<IDownloadItem> FilterUpdateItemsForUsage(IList<IDownloadItem> allUpdateItems)
    {
        try
        {
            Logger.Debug("Enter: FilterUpdateItemsForUsage");

            List<IDownloadItem> results = new List<IDownloadItem>();

            // Non-Athos items pass through unfiltered.
            results.AddRange(allUpdateItems.Where(item => !item.IsAthosUpdate));

            // Grouping runs over the whole list, and items with an MSI code are grouped by that
            // code alone.
            var groupsByMsiProductCode = allUpdateItems.Where(item=>item.MSIProductCode != Guid.Empty).Select(item=> item.MSIProductCode);
            // Bundle grouping covers only items without an MSI code, so no item is grouped by both
            // codes.
            var groupsByWixBundleCode = allUpdateItems.Where(item => item.MSIProductCode == Guid.Empty && item.WixBundleCode != Guid.Empty).Select(item => item.WixBundleCode);
                
            // Distinct gives one loop pass per code.
            groupsByMsiProductCode = groupsByMsiProductCode.Distinct();
            groupsByWixBundleCode = groupsByWixBundleCode.Distinct();

            foreach (var msiProductCode in groupsByMsiProductCode)
            {
                var downloadItems = allUpdateItems.Where(item => item.MSIProductCode == msiProductCode).ToList();
                if (downloadItems.Count > 0)
                {
                    // For example, builds A < B < C with C blocked and A, B unblocked: C is added,
                    // then B as the newest unblocked build.
                    DateTime lastBuildDate = downloadItems.Max(item => item.BuildDate);
                    // On equal build dates, the item that comes first in list order wins.
                    var uptodateItem = downloadItems.First(item => item.BuildDate == lastBuildDate);
                    if (uptodateItem != null)
                    {
                        results.Add(uptodateItem);

                        Logger.Info("Select download item for display: MSIProductCode = {0}, Url = {1}", uptodateItem.MSIProductCode, uptodateItem.Url);

                        // This gives the user an installable alternative next to the blocked
                        // newest build.
                        if (uptodateItem.BlockedUpdate == true)
                        {
                            var notBlockedItem = downloadItems.Where(item=> item.BlockedUpdate == false).OrderByDescending(item=> item.BuildDate).FirstOrDefault();
                            if (notBlockedItem != null)
                            {
                                results.Add(notBlockedItem);
                                Logger.Info("Select download item for display: MSIProductCode = {0}, Url = {1}", notBlockedItem.MSIProductCode, notBlockedItem.Url);
                            }
                        }
                    }
                }
            }

            foreach (var wixBundleCode in groupsByWixBundleCode)
            {
                var downloadItems = allUpdateItems.Where(item => item.MSIProductCode == Guid.Empty && item.WixBundleCode == wixBundleCode).ToList();
                if (downloadItems.Count > 0)
                {
                    DateTime lastBuildDate = downloadItems.Max(item => item.BuildDate);
                    var uptodateItem = downloadItems.First(item => item.BuildDate == lastBuildDate);
                    if (uptodateItem != null)
                    {
                        results.Add(uptodateItem);
                        Logger.Info("Select download item for display: WixBundleCode = {0}, Url = {1}", uptodateItem.WixBundleCode, uptodateItem.Url);

                        if (uptodateItem.BlockedUpdate == true)
                        {
                            var notBlockedItem = downloadItems.Where(item => item.BlockedUpdate == false).OrderByDescending(item => item.BuildDate).FirstOrDefault();
                            if (notBlockedItem != null && results.Contains(notBlockedItem) == false)
                            {
                                results.Add(notBlockedItem);
                                Logger.Info("Select download item for display: WixBundleCode = {0}, Url = {1}", notBlockedItem.WixBundleCode, notBlockedItem.Url);
                            }
                        }
                    }
                }
            }

            Logger.Debug("FilterUpdateItemsForUsage -> Return: " + results.PrintAllR() + " ");
            return results;
        }
        catch (Exception exception)
        {
            // The filter error is shown to the user, and the caller then gets every item
            // unfiltered.
            Logger.Error(CultureInfo.InvariantCulture,"Fehler beim Ermittlen der Aktualitätsgarantie.{0}", exception.Message);
            Error.ShowErrorMessage(ErrorCode.FilteringDownloads, "Fehler beim Ermittlen der Aktualitätsgarantie.", exception.Message);
            return allUpdateItems;
        }
    }

    /// <summary>
    /// Parses the updates XML into DownloadItems, each starting as STATE_AVAILABLE. Items found on
    /// disk become STATE_DOWNLOADED; items that fail CheckIfItemIsAllowedToBeInstalled are left
    /// out; blocked items are reported to the service. A bad Update node is shown as an error and
    /// skipped.
    /// </summary>
    private IEnumerable<IDownloadItem> GetAllDownloadItems(LDCDownloadItem item, string strXmlUpdates)
    {
        if (Logger.IsTraceEnabled)
        {
            Logger.Trace("Enter, strXmlUpdates: '" + strXmlUpdates + "', ldc: '" + item.PrintR() + "'");
        }
        else
        {
            Logger.Debug("Enter, ldc: '" + item.Name + "', strXmlUpdates: " + strXmlUpdates);
        }

        XmlDocumentFragment doc = new XmlDocument().CreateDocumentFragment();
        // Malformed XML throws XmlException here, which propagates to the caller.
        doc.InnerXml = strXmlUpdates;

        string ldcName = item.Name;
        string ldcFilename = item.LDCFilename;
        string localUrl = item.LocalUrl;

        IList<IDownloadItem> list = new List<IDownloadItem>();

        XmlNodeList updates = doc.SelectNodes("Updates/Update");
        
        if (updates == null)
        {
            return list;
        }

        Logger.Info(CultureInfo.InvariantCulture,"GetAllDownloadItems: Processing LDCFilename='{0}'",item.LDCFilename);
        // Each node has its own try, so one bad node does not stop the others.
        foreach (XmlNode node in updates)
        {
            try
            {
                string section = node.SelectSingleNode("Section").InnerText;
                string url = node.SelectSingleNode("FileURL").InnerText;
                string file = node.SelectSingleNode("File").InnerText;
                string name = node.SelectSingleNode("Name").InnerText;
                string infotext = node.SelectSingleNode("InfoText").InnerText;
                // A missing required child node throws NullReferenceException on InnerText, and a
                // non-numeric Size throws FormatException; either way the outer catch drops this
                // node.
                int size = int.Parse(node.SelectSingleNode("Size").InnerText);

                string infoFile = "";
                XmlNode infoNode = node.SelectSingleNode("InfoFile");
                if (infoNode != null)
                {
                    infoFile = infoNode.InnerText;
                }

                const DOWNLOAD_ITEM_STATE state = DOWNLOAD_ITEM_STATE.STATE_AVAILABLE;
                // All LDC-level values (file, name, LocalUrl, online registration file) are copied
                // into every item from this LDC.
                IDownloadItem updateItem =
                    new DownloadItem(section, url, file, ldcFilename, name, ldcName,
                                      infotext, state, size, localUrl, infoFile,item.OnlineRegFile);
                    Logger.Info(CultureInfo.InvariantCulture,"GetAllDownloadItems: Processing DownloadItem Section={0}",updateItem.Section);

                //Vorhandensein des Updates auf der Platte prüfen
                if (updateItem.IsZip
                        ? Directory.Exists(updateItem.UnzipFolder)
                        : File.Exists(updateItem.FullName))
                {
                    // An item whose file or unzip folder is already on disk starts as downloaded.
                    // Download, which takes only STATE_AVAILABLE, therefore does not fetch it
                    // again.
                    SetState(updateItem, DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);
                }

                try
                {
                    // A missing DateVer node is caught as NullReferenceException and leaves the
                    // default; a non-numeric value is not caught here and drops the item.
                    updateItem.DateVer = int.Parse(node.SelectSingleNode("DateVer").InnerText);
                } catch (NullReferenceException e) {
                    Logger.Warn(e,"GetAllDownloadItemsForLdc - exception was thrown !");
                }

                //Prüfe ob updateItem Installierbar wird
                try
                {
                    // Items that are not allowed are not added to the list at all.
                    bool result = CheckIfItemIsAllowedToBeInstalled(updateItem);
                    Logger.Info($"CheckIfItemIsAllowedToBeInstalled returned {result}");
                    if (result)
                    {
                        // These flags are set on the item before CalculateBlockedState runs.
                        updateItem.BlockedByAdmin = CheckIfBlockedByAdmin(updateItem);
                        updateItem.BlockedByDBMigration = this.CheckIfBlockedByDBMigration(updateItem);

                        // The update-guarantee check alone decides STATE_BLOCKED here.
                        if (CalculateBlockedState(updateItem))
                        {
                            SetState(updateItem, DOWNLOAD_ITEM_STATE.STATE_BLOCKED);
                        }
                        
                        list.Add(updateItem);

                        // Items with BlockedUpdate are announced to the service by their bundle or
                        // MSI code and their name.
                        if (updateItem.BlockedUpdate)
                        {
                            string logMessage = $"I.S.REQUEST: InstallationService.AddPotentialUpdate; PARAMS: MSIProductCode:{updateItem.MSIProductCode}, wixBundleCode:{updateItem.WixBundleCode}, updateName:{updateItem.Name}";
                            Logger.Info(logMessage);
                            InstallationService.AddPotentialUpdate(updateItem.WixBundleOrMSIProductCode, updateItem.Name);
                        }
                    }
                }
                catch (InstallServiceClientException iSCException)
                {
                    Logger.Error("Error \"" + iSCException.ErrorMessage + "\" occurred during start-up handling of item " + updateItem.FullName + ", so this was marked with appropriate error-state.");
                    // On a service-client error the item is still listed, but as STATE_BLOCKED,
                    // with the service message in ErrorText.
                    updateItem.SetState(DOWNLOAD_ITEM_STATE.STATE_BLOCKED);
                    var displayMessage = "Der 'Tallatix Update Service' meldete einen Fehler: " + Environment.NewLine
                        + "Das Update wird geblockt. " + Environment.NewLine + iSCException.Message;
                    updateItem.ErrorText = displayMessage;
                    list.Add(updateItem);

                    // The connection notice and the feedback report are sent once for each item
                    // that fails this way.
                    NotifyConnectionEvent(true, iSCException.ErrorMessage);
                    TrySendFeedBack(iSCException, "GetAllDownloadItems(CheckIfItemIsAllowedToBeInstalled/CalculateBlockedState)");
                }
                catch (Exception exceptionForItem)
                {
                    // Other exceptions drop the item; they are only logged, not shown to the user.
                    Logger.Error(exceptionForItem, "Exception during LDC-load operation for item " + updateItem.Name);
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Exception during LDC-load operation for  " + item.LDCFilename);
                string message = "";
                Exception ex = e;
                // Collects the stack traces of the whole inner-exception chain as the details of
                // the error dialog.
                do
                {
                    message = message + ex.StackTrace + "\r\n";
                    ex = ex.InnerException;
                } while (ex != null);

                var msg = "Die Updates für das Produkt " + item.Name + " konnten nicht ermittelt werden: " + e.Message;
                // The error shown names the LDC's product and the message of the outermost
                // exception.
                Error.ShowErrorMessage(ErrorCode.CoundNotFindUpdates, msg, message);
            }
        }

        Logger.Debug("Return: " + list.PrintAllR());
        return list;
    }

    /// <summary>
    /// Sends a failure report for a client-server connection problem when feedback is allowed. All
    /// errors are logged and none are rethrown.
    /// </summary>
    internal void TrySendFeedBack(Exception ex, string method)
    {
        try
        {
            string more = string.Empty;
            // When the root cause differs, its message is appended, giving for example "Outer
            // message; Root message".
            Exception baseEx = ex.GetBaseException();
            if (baseEx != ex && baseEx != null)
            {
                more = "; " + baseEx.Message;
            }

            FeedbackManager feedbackManager = new FeedbackManager();
            // Without permission to send feedback, nothing is created or sent.
            if (feedbackManager.IsFeedBackAllowedToSend)
            {
                var feedbackItem = new LisaFeedback()
                {
                    Result = Feedback.ActionResult.Failed,
                    Operation = Operation.ClientServerConnection,
                    Method = method,
                    ErrorType = ex.GetType().Name,
                    ErrorDescription = ex.Message
                };
                feedbackItem.ErrorDescription += more;
                feedbackManager.CreateFeedback(feedbackItem);

                feedbackManager.SendFeedback();
            }
        }
        catch (Exception exception)
        {
            Logger.Error("Exception in SendFeedback: {0}, {1}{2}{3}", exception.Message, exception.GetType(), Environment.NewLine, exception.StackTrace);
        }
    }

    /// <summary>
    /// An item is blocked only when it has a bundle or MSI code, the product is under the
    /// update-guarantee model, the item is not an emergency update, and the guarantee end date is
    /// earlier than its BuildDate.
    /// </summary>
    private bool CalculateBlockedState(IDownloadItem downloadItem)
    {
        bool isBlockedUpdate = false;
        // Items with no code skip the service calls and are not blocked.
        if (downloadItem.WixBundleOrMSIProductCode != Guid.Empty)
        {
            string logRequestMessage = $"I.S.REQUEST: InstallationService.UpdateGuaranteeModel PARAMS: setupCode:{downloadItem.WixBundleOrMSIProductCode}";
            Logger.Info(logRequestMessage);
            var isCurrentUpdateGuaranteeModel = InstallationService.UpdateGuaranteeModel(downloadItem.WixBundleOrMSIProductCode);
            string logResponseMessage = $"I.S.RESPONSE: {isCurrentUpdateGuaranteeModel}";
            Logger.Info(logResponseMessage);

            Logger.Info("UpdateGuaranteeModel = {0}", isCurrentUpdateGuaranteeModel.ToString(CultureInfo.InvariantCulture));
            //Aktualitätsgarantie gilt, prüfe ob Änderung frischer ist
            if (isCurrentUpdateGuaranteeModel == true && downloadItem.EmergencyUpdate == false)
            {
                // Emergency updates skip the date check and stay unblocked even under the
                // guarantee model.
                logRequestMessage = $"I.S.REQUEST: InstallationService.GetEndOfUpdateGuarantee PARAMS: setupCode:{downloadItem.WixBundleOrMSIProductCode}";
                Logger.Info(logRequestMessage);
                DateTime? guaranteeLimitDate = InstallationService.GetEndOfUpdateGuarantee(downloadItem.WixBundleOrMSIProductCode);
                logResponseMessage = $"I.S.RESPONSE: {guaranteeLimitDate}";
                Logger.Info(logResponseMessage);
                // A null end date leaves the item unblocked.
                if (guaranteeLimitDate != null)
                {
                    // A build on the end date itself is not blocked; only a strictly later build
                    // is.
                    isBlockedUpdate = guaranteeLimitDate < downloadItem.BuildDate;
                    Logger.Info("EndOfGuaranteeDate = {0}", guaranteeLimitDate.Value.ToString(CultureInfo.InvariantCulture));
                }

                Logger.Info("BlockedUpdate = {0}", isBlockedUpdate);
            }
        }

        return isBlockedUpdate;
    }        
        
    /// <summary>
    /// Blocks an update while the property store says a DB migration is running. Only items whose
    /// DBMigrationEmergency is explicitly false are checked; read errors count as not blocked.
    /// </summary>
    private bool CheckIfBlockedByDBMigration(IDownloadItem downloadItem)
    {
        Logger.Info("Check if Update is blocked by DB Migration");

        // Null is treated like true here, so items without the setting are never blocked by this
        // check.
        if(downloadItem.DBMigrationEmergency.GetValueOrDefault(true))
        {
            return false;
        }

        try
        {
            var propertyStoreFolderPath = EnvironmentFolderService.GetPropertyStoreFolderPath();
            var dbMigrationId = "DBMigrationInstance";
            // The flag is read from the "DBMigrationInstance" entry in the property store folder.
            var isDBMigrationRunning = PropertyStoreHelper.GetProperty<bool>(propertyStoreFolderPath, dbMigrationId, "DBMigration");
            if (isDBMigrationRunning == true)
            {
                Logger.Info("DB Migration is running, block update");
                return true;
            }
        }
        catch (Exception e)
        {
            Logger.Error($"Error checking if blocked by DB Migration: {e}");
        }

        Logger.Info("Update is not blocked by DB Migration");
        return false;
    }
    /// <summary>
    /// Checks the admin's installability list. Only while admin mode is set but not allowed to
    /// start, the update entries in updates.xml under the net setup folder are searched for this
    /// item's bundle code. Any failure, including a missing file, counts as not blocked.
    /// </summary>
    private bool CheckIfBlockedByAdmin(IDownloadItem downloadItem)
    {
        try
        {
            Logger.Debug("Check if Update is blocked by Admin");
            var isAdminmodeAllowedToStart = AdminMode.IsAdminmodeAllowedToStart();
            bool isAdminmodeSet = AdminMode.IsAdminModeSet();

            Logger.Debug($"IsAdminmodeAllowedToStart: {isAdminmodeAllowedToStart} isAdminModeSet: {isAdminmodeSet}");
            
            // In every other combination of the two admin flags, the item is not blocked by this
            // check.
            if((isAdminmodeAllowedToStart == false) && (isAdminmodeSet == true))
            {
                string pathToUpdatesXml = Path.Combine(EnvironmentFolderService.GetNetSetupFolder(), "InstallationService", "updates", "updates.xml");

                XmlDocument doc = new XmlDocument();
                doc.Load(pathToUpdatesXml);
                // "//update" finds update elements at any depth of the document.
                XmlNodeList nlist= doc.SelectNodes("//update");

                foreach (XmlNode node in nlist)
                {
                    XmlAttribute setupCode = node.Attributes["setupcode"];
                    if (setupCode != null)
                    {
                        // A plain string comparison against Guid.ToString(), which gives the
                        // lowercase hyphenated form, so a differently formatted code in the file
                        // does not match.
                        if (setupCode.Value == downloadItem.WixBundleCode.ToString())
                        {
                            Logger.Debug($"Found setupcode: {downloadItem.WixBundleCode}");
                            XmlAttribute isInstallableAttribute = node.Attributes["isinstallable"];

                            if (isInstallableAttribute != null)
                            {
                                // A value that fails to parse leaves isInstallable false, so such
                                // an entry blocks the item just like "false".
                                Boolean.TryParse(isInstallableAttribute.Value, out bool isInstallable);
                                Logger.Debug($"IsInstallable: {isInstallable}");

                                // A matching entry without an isinstallable attribute blocks
                                // nothing, and the search goes on with the next node.
                                if(isInstallable == false)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                        
                }

                
            }
        }
        catch (Exception e)
        {
            Logger.Error($"Error checking if Admin blocked Update: {e}");
        }
        return false;
    }
        
    /// <summary>
    /// Checks the computer for installed version of appropriate component.
    /// If installed version less than downloaded method result will be false.
    /// </summary>
    /// <param name="downloadItem"></param>
    /// <returns></returns>
    public bool CheckIfItemIsAllowedToBeInstalled(IDownloadItem downloadItem)
    {
        // Items that are not IsAthosUpdate are always allowed. For others the installed version is
        // read by bundle code when one is set, otherwise by MSI code; an empty Version() means not
        // installed.
        if (!downloadItem.IsAthosUpdate)
            return true;

        var logRequestMessage = $"I.S.REQUEST: 'InstallationService.GetInstalledVersion', PARAMS: wixBundleCode:{downloadItem.WixBundleCode} setupCode:{downloadItem.MSIProductCode}";
        Logger.Debug(logRequestMessage);
        // The bundle code has priority whenever it is non-empty, even if an MSI code is set too.
        Version installedVersion = downloadItem.WixBundleCode != Guid.Empty
            ? InstallationService.GetInstalledVersionWixBundle(downloadItem.WixBundleCode)
            : InstallationService.GetInstalledVersion(downloadItem.MSIProductCode);
        var downloadItemVersion = new Version(downloadItem.Version);

        Logger.Info($"Installed version '{installedVersion}', item version: '{downloadItemVersion}', RunWhenNotInstalled: '{downloadItem.RunWhenNotInstalled}'");

        // A product that is not installed is allowed only when the item says it should run in that
        // case.
        if (installedVersion == new Version() && downloadItem.RunWhenNotInstalled)
        {
            return true;
        }

        // For example, installed 1.3 with item 1.3 or 1.2 is refused, and so is a product that is
        // not installed without RunWhenNotInstalled.
        if (installedVersion >= downloadItemVersion || installedVersion == new Version())
            return false;

        var targetGroup = downloadItem.TargetGroup;

        // From here the item is newer than the installed version; the target group decides the
        // rest.
        if (targetGroup != TargetGroupEnum.All)
        {
            Logger.Info(CultureInfo.InvariantCulture, "CheckIfItemIsAllowedToBeInstalled: TargetGroupd = {0}", targetGroup);
            var logMessage = $"I.S.REQUEST: 'InstallationService.UpdateGuaranteeModel', PARAMS: wixBundleCode:{downloadItem.WixBundleCode} setupCode:{downloadItem.MSIProductCode}";
            Logger.Debug(logMessage);
            bool isCurrentUpdateGuaranteeModel = InstallationService.UpdateGuaranteeModel(downloadItem.WixBundleOrMSIProductCode);
            bool requiredUpdateGuaranteeModel = targetGroup == TargetGroupEnum.UpdateGuaranteeModel;
            // Included when the product's guarantee status matches the target group. For example,
            // an UpdateGuaranteeModel target on a product not under the model gives false.
            bool include = isCurrentUpdateGuaranteeModel && requiredUpdateGuaranteeModel || !isCurrentUpdateGuaranteeModel && !requiredUpdateGuaranteeModel;

            Logger.Info($"IsCurrentUpdateGuaranteeModel: '{isCurrentUpdateGuaranteeModel}', requiredUpdateGuaranteeModel: '{requiredUpdateGuaranteeModel}', include: '{include}'" );
            return include;
        }
        Logger.Info("Target group is all so item is allowed to be installed");
        return true;
    }

    /// <summary>
    /// LoadLdcList
    /// </summary>
    /// <param name="strProduct"></param>
    /// <returns></returns>
    private bool LoadLdcList(string strProduct)
    {
        // Clears _ldcItems and refills it from each ';'-separated registry subkey in the RegBaseEx
        // resource. It returns false on a lock timeout, an empty resource or any load error; a
        // loop that completes returns true.
        Logger.Debug(" Loading LDC list for product: {0}", strProduct);

        bool ret = false;
        try
        {
            // Outside ProductUpdateMode only pushed LDCs are requested.
            bool pushOnly = !ConfigManager.Instance.ProductUpdateMode;

            // A timeout here is an ApplicationException and makes the method return false without
            // any dialog.
            LdcItemsLock.AcquireWriterLock(ConfigManager.Instance.MutexTimeout);
            try
            {
                _ldcItems.Clear();
            }
            finally
            {
                LdcItemsLock.ReleaseWriterLock();
            }

            string regBase = Properties.ResourcesEx.RegBaseEx;

            if (string.IsNullOrEmpty(regBase))
            {
                throw new InvalidOperationException("regBaseEx cannot be empty.");
            }

            // For example, "A;B" gives the subkeys "A" and "B", processed in that order.
            string[] allRegKeys = regBase.Split(';');
            foreach (string regSubKey in allRegKeys)
            {
                Logger.Info("Read registry key {0} for {1}", regSubKey, string.IsNullOrEmpty(strProduct) ? "\"\"" : strProduct);
                // Each subkey appends to the same list; a later subkey does not remove the items
                // of an earlier one.
                ret |= AppendLdcItemsFromRegistrySubKey(strProduct, pushOnly, regSubKey);
            }

            ret = true; // We should always return true, even if there was no LDC-Download possible: LXDOWN-640
        }
        catch (ApplicationException ex)
        {
            Logger.Warn(ex,"LoadLdcList - exception was thrown !");
            // Lock timeouts are logged only; XML and other errors also show a dialog, and ret
            // stays false in both cases.
            return false;
        }
        catch (XmlException ex)
        {
            Logger.Warn(ex, "zu ladende ldc-Liste ist kein gültiges xml-Dokument");
            var msg = "Fehler beim Laden der ldc Liste, XML Fehler";
            Error.ShowErrorMessage(ErrorCode.CoundNotLoadLDCList, msg, ex.Message);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "unbekannter Fehler beim Laden der LDC-Dateien");
            var msg = "Fehler beim Laden der ldc Liste";
            Error.ShowErrorMessage(ErrorCode.GeneralCouldNotLoadLDCList, msg, ex.Message);
        }

        return ret;
    }

    /// <summary>
    /// Asks UpdatePreperation which LDCs to fetch for one registry subkey and appends an
    /// LDCDownloadItem for each ldc node. A missing required child node throws, and LoadLdcList
    /// catches it. A lock timeout returns false and leaves the remaining nodes out.
    /// </summary>
    private bool AppendLdcItemsFromRegistrySubKey(string strProduct, bool pushOnly, string regBase)
    {
        Logger.Debug(string.Format("Enter; Args: strProduct:'{0}'; pushOnly:'{1}'; regBase:'{2}'",strProduct,pushOnly,regBase));

        // The result is serialized and reloaded into doc1, so doc1 is a separate copy of the
        // result.
        string ldcToDownload = UpdatePreperation.GetLdcToDowmload(strProduct, pushOnly, regBase).OuterXml;

        XmlDocument doc1 = new XmlDocument();
        doc1.LoadXml(ldcToDownload);

        try
        {
            bool matched = true;
            // A second call is compared with the first; the result only affects the log and
            // telemetry.
            var doc2 = UpdatePreperation.GetLdcToDowmload(strProduct, pushOnly, regBase);

            if (!XmlComparer.Compare(doc1, doc2))
            {
                matched = false;
                Logger.Fatal("XML from lxiuum and new XML do NOT match");
                Logger.Fatal("XML old: " + ldcToDownload);
                Logger.Fatal("XML new: " + doc2);
            }

            Lannetra.Components.Telemetry.Telemetry.GetInstance("99999", Assembly.GetEntryAssembly().GetName().Version.ToString())
                .AddRecord(new Lannetra.Components.Telemetry.Record("GetLdcToDownloadMatched", new[] { new Lannetra.Components.Telemetry.Field("getLdcToDownloadMatched", matched) }), true);
        }
        catch (Exception e)
        {
            Logger.Warn(string.Format("LXIUUM: New Lxiuum caused an error. {0}", e));
        }

        Logger.Debug("InternetUpdateAssistent.GetLdcToDownload3 returned:\n"+"'"+ldcToDownload);
        // Nodes are processed in document order and appended in that order.
        foreach (XmlNode node1 in doc1.SelectNodes("ldcs/ldc"))
        {
            Logger.Info("Processing Ldc-Item:\n" + node1.InnerXml);
            var name = node1.SelectSingleNode("LDCFilename").InnerText;
            FileInfo fileInfo = new FileInfo(name);
            var shortName = fileInfo.Name;
            // The backup lives in a "save" folder next to the LDC. For example, "D:\Ldc\prod.ldc"
            // backs up to "D:\Ldc\save\prod.ldc".
            var localLdcBackupPath = Path.Combine(new DirectoryInfo(Path.Combine(fileInfo.DirectoryName, "save")).FullName, shortName);
            var ldcName = node1.SelectSingleNode("Name").InnerText;
            // An empty or whitespace name falls back to AppTitle in the LDC's Konfiguration
            // section.
            if (string.IsNullOrWhiteSpace(ldcName))
            {
                ldcName = LdcFileHelper.GetValueByKey("Konfiguration", "AppTitle", "", name);
            }
            var redirUrl = node1.SelectSingleNode("RedirURL").InnerText;

            XmlNode regSubPathNode = node1.SelectSingleNode("regSubPath");
            var regSubPath = "";
            if (regSubPathNode != null)
            {
                string regsub = regSubPathNode.InnerText;
                // The optional regSubPath is read from the "reg" value path under regBase\regsub
                // in HKLM; without that node it stays empty.
                regSubPath = RegUtil.GetRegString(@"HKLM\" + Path.Combine(Path.Combine(regBase, regsub), "reg"));
            }

            // The trailing slash makes sure the file name is appended as a path segment. For
            // example, "base" and "prod.ldc" give "base/prod.ldc".
            if (!redirUrl.EndsWith("/"))
            {
                redirUrl += "/";
            }
            var url = redirUrl + shortName;
            var localUrl = node1.SelectSingleNode("LocalUrl").InnerText;
            // An empty LocalUrl stays empty; otherwise its registry-resolved folder is combined
            // with the LDC's file name.
            if (!string.IsNullOrEmpty(localUrl))
            {
                localUrl = Path.Combine(LxRegistry.GetLxPathFromRegistry(localUrl), shortName);
            }

            try
            {
                // The writer lock is taken for each item, so readers can get in between two
                // appends.
                LdcItemsLock.AcquireWriterLock(ConfigManager.Instance.MutexTimeout);
                try
                {
                    Logger.Info("Adding LDCDownloadItem '" + name + "' to LdcItems");
                    _ldcItems.Add(new LDCDownloadItem(url, name, localLdcBackupPath, ldcName, localUrl, regSubPath));
                }
                finally
                {
                    LdcItemsLock.ReleaseWriterLock();
                }
            }
            catch (ApplicationException ex)
            {
                Logger.Warn("AppendLdcItemsFromRegistrySubKey - exception " + ex.Message + " was thrown !");
                return false;
            }
        }
        return true;
    }

    public void SetState(IDownloadItem item, DOWNLOAD_ITEM_STATE state)
    {
        // Unchanged states are neither logged nor set again.
        if (item.State != state)
        {
            Logger.Debug(string.Format("SetState: {0} for item: {1}", state, item));
            item.SetState(state);
        }
    }

    public IDownloadItem FindDownloadItemBySectionName(string sectionName)
    {
        try
        {
            // Returns the first item whose Section matches, or null when there is none or when the
            // lock times out.
            UpdateItemsLock.AcquireReaderLock(ConfigManager.Instance.MutexTimeout);
            try
            {
                // find the IDownloadItem with a section name that equals to the given one
                foreach (IDownloadItem item in _updateItems)
                {
                    // Exact, case-sensitive string comparison.
                    if (item.Section == sectionName)
                    {
                        return item;
                    }
                }
                // in case no matching item has been found
                return null;
            }
            finally
            {
                UpdateItemsLock.ReleaseReaderLock();
            }
        }
        catch (Exception e)
        {
            Logger.Warn(e, "FindDownloadBySectionName failed");
            return null;
        }
    }

    public IUpdate FindUpdateForDownloadItem(IDownloadItem item)
    {
        if (Logger.IsTraceEnabled)
        {
            Logger.Trace("Enter, PARAM: '" + item.PrintR() + "'");
        }
        else
        {
            Logger.Debug("Enter, downloadItem: '" + item.UniqID + "'");
        }

        Logger.Debug("I.S.REQUEST: InstallationService.GetAvailableUpdates");
        // Each call asks the service again; service exceptions reach the caller.
        IList<IUpdate> updates = InstallationService.GetAvailableUpdates();
        Logger.Debug("I.S.RESPONSE: " + updates.PrintAllR() + " ");
        // When several updates share the section name, the last one in the service's list is
        // returned, or null if none match.
        return updates.LastOrDefault(x => x.LdcSectionName == item.Section);
    }

    /// <summary>
    /// Sets the cancel flag on every DownloadItem. The service is only asked to cancel for Athos
    /// items that use the installation service, and only the first tracked download of the item, by
    /// its request id. Always returns false.
    /// </summary>
    public virtual bool CancelDownload(IDownloadItem item)
    {
        // Items that are not DownloadItem are left untouched.
        DownloadItem activeItem = item as DownloadItem;
        if (activeItem != null)
        {
            // The flag is set before the service call; the Canceled event later resets it to none.
            activeItem.Cancel = CancelMode.Cancel;

            if (activeItem.DownloadMethod == DownloadItemMethod.MethodInstallationService)
            {
                if(activeItem.IsAthosUpdate)
                {
                    // The map is keyed by request id, so the item is found with a linear scan by
                    // UniqID.
                    foreach (var kvp in _itemsInDownloadByIsc)
                    {
                        if (kvp.Value.UniqID == item.UniqID)
                        {
                            try
                            {
                                string logMessage = $"I.S.REQUEST: InstallationService.CancelDownload PARAMS: downloadID:{kvp.Key}";
                                Logger.Info(logMessage);
                                InstallationService.CancelDownload(kvp.Key);
                            }
                            catch (InstallServiceClientException iscException)
                            {
                                Logger.Warn("CancelDownload-request for item " + item.Name + " failed due to a " + iscException.ErrorMessage);
                            }

                            // The loop stops at the first match, even after a failed cancel
                            // request.
                            break;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Deletes the downloaded file and, for zips, the unzip folder. Returns false after logging any
    /// exception.
    /// </summary>
    public virtual bool DeleteDownloadedFiles(IDownloadItem item)
    {
        try
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("Enter, PARAM: '" + item.PrintR() + "'");
            }
            else
            {
                Logger.Debug("Enter, downloadItem: '" + item.UniqID + "'");
            }

            // File.Delete does not throw for a missing file, but it does throw when the folder
            // itself is missing.
            File.Delete(item.FullName);

            // Only the top-level files of the unzip folder are deleted before the folder itself.
            if (item.IsZip)
            {
                foreach (string file in Directory.EnumerateFiles(item.UnzipFolder))
                {
                    File.Delete(file);
                }
                // Non-recursive delete: an unzip folder that still holds subfolders throws, and
                // the method returns false.
                Directory.Delete(item.UnzipFolder);
            }

            Logger.Debug("Successfully deleted file '" + item.FullName + "'");
        }
        catch (Exception exception)
        {
            Logger.Warn(exception, "Error during removal of download or unzipped file from downloaded archive!");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reloads the LDC list for strProduct and rebuilds the update list from each LDC. Errors per
    /// LDC are swallowed, duplicate URLs are merged, and UpdatesAvailable is raised unless this is
    /// a component load with nothing found. Returns false on a lock timeout.
    /// </summary>
    public bool LoadUpdateItemList(string strProduct, bool bCheckAssi, IContextMode manualMode)
    {
        Logger.Debug(string.Format("Enter, strProduct: '{0}', checkAssi: '{1}', manualMode: '{2}'",strProduct, bCheckAssi, manualMode.ManualMode));

        // LoadLdcList clears and refills _ldcItems, so the LDC list from any earlier call is
        // replaced.
        bool ok = LoadLdcList(strProduct);
        if (!ok || _ldcItems?.Count <=0)
        {
            Logger.Warn("LoadUpdateItemList: Die Liste _ldcItems muss hier initialisiert und gefüllt sein.");
            // With an empty LDC list this returns true, since ok is true, and the update list
            // keeps its old contents.
            return ok;
        }

        try
        {
            // The old items are cleared even if the rebuild below finds nothing.
            UpdateItemsLock.AcquireWriterLock(ConfigManager.Instance.MutexTimeout);
            try
            {
                _updateItems.Clear();
            }
            finally
            {
                UpdateItemsLock.ReleaseWriterLock();
            }
        }
        catch (ApplicationException ex)
        {
            Logger.Warn(ex,"LoadUpdateItemList - exception was thrown !");
            return false;
        }


        try
        {
            // The LDC list is read under its reader lock while the update list is written under
            // its own writer lock; the two locks are taken in this order.
            LdcItemsLock.AcquireReaderLock(ConfigManager.Instance.MutexTimeout);
            try
            {
                foreach (LDCDownloadItem item in _ldcItems)
                {
                    try
                    {
                        //Backup des LDC Files
                        FileInfo ldcBackupInfo = new FileInfo(item.LDCBackupPath);
                        // The first run creates the backup from the current LDC; later runs keep
                        // the backup that DownloadLDCs wrote.
                        if (!ldcBackupInfo.Exists)
                        {
                            if (!Directory.Exists(ldcBackupInfo.DirectoryName))
                            {
                                Directory.CreateDirectory(ldcBackupInfo.DirectoryName);
                            }
                            // An LDC without a local file is skipped, since there is nothing to
                            // parse.
                            if (File.Exists(item.LDCFilename))
                            {
                                File.Copy(item.LDCFilename, item.LDCBackupPath, true);
                            }
                            else
                            {
                                Logger.Warn("Die LDC-Datei " + item.LDCFilename + " existiert nicht.");
                                continue;
                            }
                        }

                        // Parsing happens outside the update-list lock; the lock is held only for
                        // the append.
                        IEnumerable<IDownloadItem> result = GetFilteredDownloadItems(item, bCheckAssi);

                        UpdateItemsLock.AcquireWriterLock(ConfigManager.Instance.MutexTimeout);
                        try
                        {
                            _updateItems.AddRange(result);
                        }
                        finally
                        {
                            UpdateItemsLock.ReleaseWriterLock();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fehler hier ignorieren, der Benutzer darf davon NICHT behelligt werden
                        Logger.Warn("Die Updates von " + item.Name + " können nicht ermittelt werden.");
                        // The user is deliberately not told; only the log records which LDC
                        // failed.
                        Logger.Warn(ex.Message);
                        Logger.Warn(ex.StackTrace);
                        continue;
                    }
                }

                // Runs while the LDC reader lock is still held; it takes the update-list writer
                // lock itself.
                RemoveDuplicatesFromUpdateItems();
            }
            finally
            {
                LdcItemsLock.ReleaseReaderLock();
            }
        }
        catch (ApplicationException ex)
        {
            Logger.Warn(ex, "LoadUpdateItemList - exception was thrown !");
            return false;
        }

        // only raise event if there are updates available
        int currentUpdatesCount = GetDownloadItemCount(DOWNLOAD_ITEM_STATE.STATE_AVAILABLE | DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);
        // CheckForAssiToUpdate passes exactly GetUpdateComponents(), so a component load with no
        // available or downloaded items raises no event. Product loads always raise it, even with
        // zero.
        if (strProduct != ConfigManager.Instance.GetUpdateComponents() || currentUpdatesCount > 0)
        {
            Logger.Info("Raise event UpdatesAvailable(UpdatesCount={0}, manualMode={1})", currentUpdatesCount, manualMode.ManualMode);
            OnUpdatesAvailable(new UpdatesAvailableEventArgs(currentUpdatesCount, manualMode));
        }
        return true;
    }

    /// <summary>
    /// Merges items that share a Url: the first item of each group stays, takes over the
    /// WaitForExit entries of the others, and the others are removed. A lock timeout is only
    /// logged.
    /// </summary>
    private void RemoveDuplicatesFromUpdateItems()
    {
        try
        {
            UpdateItemsLock.AcquireWriterLock(ConfigManager.Instance.MutexTimeout);
            try
            {
                // GroupBy builds every group when the foreach starts, so removing items from
                // _updateItems inside the loop does not disturb the iteration.
                IEnumerable<IGrouping<string, IDownloadItem>> results = _updateItems.GroupBy(item => item.Url);

                foreach(IGrouping<string, IDownloadItem> group in results)
                {
                    // The first item in list order is kept, so items from earlier LDCs win.
                    IDownloadItem downloadItem = group.First();
                    foreach (IDownloadItem additionalItem in group.Skip(1))
                    {
                        // WaitForExit is merged before the duplicate is removed, so none of its
                        // entries are lost.
                        downloadItem.WaitForExit = MergeWaitForExit(downloadItem.WaitForExit, additionalItem.WaitForExit);
                        _updateItems.Remove(additionalItem);
                    }
                }
            }
            finally
            {
                UpdateItemsLock.ReleaseWriterLock();
            }
        }
        catch (ApplicationException ex)
        {
            Logger.Warn(ex, "LoadUpdateItemList - exception was thrown !");
        }
    }

    private static string MergeWaitForExit(string waitForExit, string additionalWaitForExit)
    {
        // Empty entries are dropped, so ";a;;b;" becomes the list a, b.
        string[] waitForExitList = waitForExit.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        string[] additionalWaitForExitList = additionalWaitForExit.Split(new char[] { ';' },  StringSplitOptions.RemoveEmptyEntries);

        // Union keeps the first list's order and removes exact duplicates. For example, "a;b" and
        // "b;c" give "a;b;c".
        var unitedList = waitForExitList.Union(additionalWaitForExitList);
        return string.Join(";", unitedList);
    }

    private static string GetLocalUrlPath(string localurlkey)
    {
        return LxRegistry.GetLxPathFromRegistry(localurlkey);
    }

    /// <summary>
    /// Register event handling for inter sub-system messaging.
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="itemToDownload"></param>
    public void SubscribeToIscDownloadEvents(Guid requestId, DownloadItem itemToDownload)
    {
        // Only records the request-id-to-item mapping, overwriting any entry with the same id. The
        // service event handlers were attached once in InitializeInstallationService.
        _itemsInDownloadByIsc[requestId] = itemToDownload;
    }

    /// <summary>
    /// Handle 'Download progress' event from ISC 
    /// </summary>
    internal void IscDownloadProgress(object sender, DownloadProgressEventArgs e)
    {
        // An unknown request id is only logged; no progress is reported.
        if (_itemsInDownloadByIsc.TryGetValue(e.Id, out IDownloadItem item))
        {
            // Byte progress becomes 0..80 percent; the unzip step later covers the range above it.
            int percent = GetModifiedPercent(e.DownloadedBytes, e.TotalBytes);
            OnDownloadModified(new DownloadModifiedEventArgs(item, percent));
        }
        else
        {
            Logger.Warn("Download Progress event received an unexpected Guid " + e.Id + "value !");
        }
    }

    internal void IscDownloadFailed(object sender, Hmg.InstallationService.Common.DownloadCompleteEventArgs e)
    {
        // Failures reuse the completion handler, which branches on e.Result.
        IscDownloadComplete(sender, e);
    }

    /// <summary>
    /// eventhandling for intersystem messaging.
    /// </summary>
    internal void IscDownloadComplete(object sender, Hmg.InstallationService.Common.DownloadCompleteEventArgs e)
    {
        // Dispatches a service completion by its request id. Success removes the map entry and
        // unzips; failure reports an error and keeps the entry; cancel removes the entry, resets
        // the cancel flag and reports 0 percent. An unknown id raises DownloadError with a null
        // item.
        IDownloadItem item;

        if (_itemsInDownloadByIsc.TryGetValue(e.Id, out item))
        {
            item = _itemsInDownloadByIsc[e.Id];
        }
        else
        {
            OnDownloadError(new DownloadErrorEventArgs(null, "Unexpected Guid " + e.Id + "received"));
            return;
        }
        
        // Result values other than the three handled ones are ignored.
        switch (e.Result)
        {
            case Hmg.InstallationService.Common.ActionResult.Success:
            {
                // TryRemove's out parameter hands back the same item object that was stored.
                _itemsInDownloadByIsc.TryRemove(e.Id, out item);
                Logger.Info("Download completed for " + item.Name + " using mechanism provided by IInstallationServiceClient interface.");
                // Unzip, AddUpdate and the completion events all run on the thread that delivered
                // the service event.
                UnzipDownloadedFile(item);
            }
            break;
            case Hmg.InstallationService.Common.ActionResult.Failed:
            {
                // The service's error message is appended to a message that tells the user to
                // check the internet connection.
                var message = "Es ist ein Fehler beim Herunterladen aufgetreten. Bitte überprüfen Sie ihre Internetverbindung und versuchen Sie es erneut." + Environment.NewLine + "Details: " + e.Error.Message;
                // The map entry stays, so further events for this id still find the item.
                OnDownloadError(new DownloadErrorEventArgs(item, message));
            }
            break;
            case Hmg.InstallationService.Common.ActionResult.Canceled:
            {
                DownloadItem iscItem = item as DownloadItem;
                _itemsInDownloadByIsc.TryRemove(e.Id, out item);

                if (iscItem != null)
                {
                    // Resetting Cancel lets a later Download start this item again, since Download
                    // skips items whose Cancel is not none.
                    iscItem.Cancel = CancelMode.none;
                }
                Logger.Warn("Download canceled for " + item.Name + " - which used mechanism provided by IInstallationServiceClient interface.");

                DownloadModifiedEventArgs downloadCanceled = new DownloadModifiedEventArgs(item, 0);
                // Progress 0 is the only signal of the cancel; the item's state is not changed
                // here.
                OnDownloadModified(downloadCanceled);
            }
            break;
            default:
            break;
        }
    }

    /// <summary>
    /// Raise intersystem event depending on connection state towards ISC-Server
    /// </summary>
    /// <param name="connectionLost">Connectionstate towards ISC</param>
    public void NotifyConnectionEvent(bool connectionLost, string message)
    {
        // Raised synchronously on the calling thread, with a null-conditional invoke when there
        // are no subscribers.
        var args = new NotificationISCConnectionEventArgs(connectionLost, message);
        ISCConnectionNotification?.Invoke(this, args);
    }
}
