using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System;
using System.Windows.Forms;
using NLog;
using Hmg.InstallationService.Client;
using Hmg.InstallationService.Common;
using Lannetra.Common.Log;
using Tallatix.InternetUpdate.BL.Enumerations;
using ActionResult = Hmg.InstallationService.Common.ActionResult;
using Tallatix.Components.LxWebAccess;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using Tallatix.InternetUpdate.BL.Feedback;
using Tallatix.InternetUpdate.BL.General;
using System.Globalization;
using Lannetra.Components.Telemetry;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Handles one batch at a time, because the _isInstalling flag admits only one installation
    /// thread. The public events let a caller follow each item's start, progress, confirmation
    /// request and finish, as well as the end of a batch.
    /// </summary>
    public class InstallationManager : IInstallationManager
    {
        #region Member Variables and Constants

        /// <summary>
        /// Shared NLog logger. At trace level, many methods dump the whole item with PrintR instead
        /// of logging only its id or file name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Thread that runs InstallAllItemsInInstallationList. It is assigned and cleared under
        /// lock(this) and is null when no batch thread exists. IsInstallationInProgress reads its
        /// IsAlive, and AbortInstallation aborts it.
        /// </summary>
        private Thread _InstallationThread;
        /// <summary>
        /// Holds only 0 or 1 and is changed only through Interlocked.Exchange. A 1 means a batch
        /// thread has been claimed. EndOldMechanismInstallation and AbortInstallation put it back
        /// to 0.
        /// </summary>
        private int _isInstalling;

        /// <summary>
        /// Supplies item lookup, state changes, the installation service client and the
        /// ManualOrAutomatic mutex. The constructor accepts null, so several paths check it before
        /// use.
        /// </summary>
        private readonly IDownloadManager _downloadManager;
        /// <summary>
        /// Items of the current batch that have not finished yet, guarded by locking the list
        /// itself. An item leaves when OnInstallationFinished runs for it or when the batch loop
        /// skips it. An empty list is what tells the manager that the batch is over.
        /// </summary>
        private readonly List<IDownloadItem> _installationList = new List<IDownloadItem>();
        /// <summary>
        /// Display names of applications that blocked an item in the current batch. They are handed
        /// to AfterLastInstallation and then cleared. The list itself is not locked.
        /// </summary>
        private readonly IList<string> _openApplications = new List<string>();
        /// <summary>
        /// Auto-reset and initially signaled, so the first InstallSingleDownload passes straight
        /// through. Each WaitOne consumes the signal and the matching finally block sets it again,
        /// so only one installation start runs at a time across all threads that call
        /// InstallSingleDownload.
        /// </summary>
        private AutoResetEvent _installationCanBeStarted = new AutoResetEvent(true);
        /// <summary>
        /// Auto-reset: set by the service's complete or failed handler for the update that
        /// InstallSingleDownloadNewMethod waits for (_awaitedUpdateId), and consumed by that waiter.
        /// Completions of installs nobody waits for (pushed by the service) do not set it.
        /// </summary>
        private AutoResetEvent _WaitForEndOfNewInstallation = new AutoResetEvent(false);
        /// <summary>
        /// Guid.Empty whenever nobody is waiting. The completion handler compares the finished
        /// update's id against this value to decide whether to wake the waiter.
        /// </summary>
        private Guid _awaitedUpdateId;
        private readonly object _progressLock = new object();  // synchronization for progress event of ISC
        private readonly object _subscribeLock = new object(); // Synchronization for subscribing to ISC events

        /// <summary>
        /// Maps exit codes that arrive with a Failed service result to a message for the user,
        /// replacing the generic fallback text. Codes not in the map keep the fallback. The
        /// unchecked cast stores a value above int.MaxValue as a negative int key, which matches an
        /// int Exitcode carrying the same bits.
        /// </summary>
        private readonly Dictionary<int, string> _exitCodeErrorMessagesForUser = 
            new Dictionary<int, string>
            {
                // ERROR_INSTALL_ALREADY_RUNNING
                { unchecked((int)0x80070652), "Ihr Tallatix Update konnte nicht erfolgreich abgeschlossen werden, da bereits eine andere Installation ausgeführt wird. Bitte beenden Sie diese, bevor Sie das Update erneut starten." }
            };

        #endregion

        #region Construction-Destruction

        /// <summary>
        /// Passing false for subscribeToInstallationEvents defers the service subscription to a
        /// later explicit call of SubscribeToInstallationEvents.
        /// </summary>
        public InstallationManager(IDownloadManager downloadManager, bool subscribeToInstallationEvents = true)
        {
            _downloadManager = downloadManager;
            if (subscribeToInstallationEvents)
            {
                SubscribeToInstallationEvents();
            }
        }

        /// <summary>
        /// Can be called repeatedly: each handler is removed before it is added, so a successful
        /// call leaves exactly one subscription of this object per service event. If the service
        /// client throws, the failure is only logged and no handler is attached.
        /// </summary>
        public void SubscribeToInstallationEvents()
        {
            logger.Debug("Enter: SubscribeToInstallationEvents");
            if (_downloadManager != null)
            {
                // This lock has no braces, so it covers the whole try statement below; two
                // concurrent callers therefore cannot interleave their remove/add pairs.
                lock (_subscribeLock)
                try
                {
                    logger.Info("Subscribing to InstallationEvents of InstallationServiceClient");
                    // Sometimes the ISC is in a state where it keeps the subscriptions (observer pattern) after HitMatrix crashes.
                    // So it is ensured that this GUI receives only one event (Mail 13.4. 11:38).
                    _downloadManager.InstallationService.InstallationProgress -= IscInstallationProgress;
                    _downloadManager.InstallationService.InstallationComplete -= IscInstallationFailedOrCompleted;
                    _downloadManager.InstallationService.InstallationFailed -= IscInstallationFailedOrCompleted;

                    _downloadManager.InstallationService.InstallationProgress += IscInstallationProgress;
                    _downloadManager.InstallationService.InstallationComplete += IscInstallationFailedOrCompleted;
                    _downloadManager.InstallationService.InstallationFailed += IscInstallationFailedOrCompleted;
                }
                catch (InstallServiceClientException e)
                {
                    // Subscribed later, when the download manager reaches the service.
                    logger.Warn("Subscribing to InstallationEvents failed: " + e.ErrorMessage);
                }
            }

            logger.Debug("Leave: SubscribeToInstallationEvents");
        }

        #endregion

        #region IInstallationManager Implementierung

        /// <summary>
        /// Raised from OnInstallationFinished after the item's state has been set, on whichever
        /// thread reported the finish: the batch thread, a process-wait thread, a confirmation
        /// thread or a service callback.
        /// </summary>
        public event InstallationFinishedHandler InstallationFinished;

        public event InstallationStartedHandler InstallationStarted;

        public event InstallationProgressHandler InstallationProgress;

        /// <summary>
        /// ConfirmationRequired raises this with the item and the long-running message and then
        /// skips the start. InstallationConfirmed is the way to try that item again.
        /// </summary>
        public event InstallationConfirmationHandler InstallationConfirmation;

        public event ShutdownRequestHandler ShutdownRequest;

        public event AfterLastInstallationHandler AfterLastInstallation;

        /// <summary>
        /// A handler allows the reboot by setting IsConfirmed on the event arguments;
        /// EndBatchIfNoInstallationIsRunningOrPending reboots only in that case.
        /// </summary>
        public event InstallationRebootPossibleHandler InstallationRestartPossible;

        /// <summary>
        /// Set to true by any successful install that reports a restart, and never reset in this
        /// class, so every later batch end also offers a reboot.
        /// </summary>
        public bool RestartRequired { get; private set; }

        /// <summary>
        /// Both installation mechanisms finish through this method. States are mapped as follows:
        /// success with restart gives RESTART_REQUIRED, plain success gives INSTALLED, cancel gives
        /// DOWNLOADED so the item can be installed again, and any other failure gives
        /// INSTALL_ERROR.
        /// </summary>
        private void OnInstallationFinished(InstallationFinishedEventArgs e)
        {
            IDownloadItem item = e.Item;
            if (logger.IsTraceEnabled)
            {
                logger.Trace("Enter, PARAM: '" + item.PrintR() + "'");
            }
            else
            {
                logger.Debug("Enter, item: '" + item.UniqID + "'");
            }

            lock (_installationList)
            {
                // Removal comes before the event and the batch check so that the end-of-batch test
                // no longer counts this item. For an item that is not in the list, such as an
                // install pushed by the service, removal does nothing.
                _installationList.Remove(item);
            }

            if (_downloadManager != null)
            {
                try
                {
                    logger.Info("Installation beendet: {0}", e.Succeeded);
                    if (e.Succeeded)
                    {
                        if (e.RestartRequired)
                        {
                            RestartRequired = true;
                            _downloadManager.SetState(item, DOWNLOAD_ITEM_STATE.STATE_RESTART_REQUIRED);
                        }
                        else
                        {
                            _downloadManager.SetState(item, DOWNLOAD_ITEM_STATE.STATE_INSTALLED);
                        }
                    }
                    else
                    {
                        // An empty message leaves the previous ErrorText in place;
                        // OnInstallationStarted is what clears it at the start of each attempt.
                        if (!string.IsNullOrEmpty(e.ErrorMessage))
                        {
                            item.ErrorText = e.ErrorMessage;
                        }

                        if (e.Canceled)
                        {
                            _downloadManager.SetState(item, DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);
                        }
                        else
                        {
                            _downloadManager.SetState(item, DOWNLOAD_ITEM_STATE.STATE_INSTALL_ERROR);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("An error " + ex.Message + " occurred after completion of installation for " + item.Name);
                    // Non-critical exceptions from the state update are logged and swallowed, so
                    // the finished event and the batch check below still run.
                    if (Error.IsCriticalException(ex)) { throw; }
                }
            }

            logger.Info(CultureInfo.InvariantCulture, "Installation finished received, item state = {0}", item.State);
            InstallationFinished?.Invoke(this, e);
            // Runs after InstallationFinished, so subscribers see this item's finish before
            // AfterLastInstallation or any shutdown request.
            EndBatchIfNoInstallationIsRunningOrPending();
        }

        /// <summary>
        /// When _installationList is empty, a configured ShutdownOnComplete raises ShutdownRequest
        /// and shuts down at once, skipping the reboot prompt. Otherwise, if RestartRequired is
        /// set, InstallationRestartPossible is raised and the machine reboots only when IsConfirmed
        /// comes back true.
        /// </summary>
        private void EndBatchIfNoInstallationIsRunningOrPending()
        {
            if (!CheckAndInformIfNoInstallationAreRunningOrPending())
            {
                return;
            }

            logger.Info("There are no more installations running or pending");
            if (ConfigManager.Instance.ShutdownOnComplete)
            {
                ShutdownRequest?.Invoke(this);
                logger.Info("All installations complete. Shutdown requsted by user");
                ShutdownUtil.Shutdown();
                return;
            }

            if (RestartRequired)
            {
                var rebootArgs = new InstallationRebootPossibleEventArgs();
                InstallationRestartPossible?.Invoke(this, rebootArgs);
                if (rebootArgs.IsConfirmed)
                {
                    logger.Info("Restart required");
                    ShutdownUtil.Reboot();
                }
            }
        }

        /// <summary>
        /// Runs on every finish, including service-pushed finishes outside a batch, so
        /// AfterLastInstallation fires each time the list is found empty. The blocked application
        /// names are passed along with that event and then cleared for the next batch.
        /// </summary>
        private bool CheckAndInformIfNoInstallationAreRunningOrPending()
        {
            // Check, if more installations for other updates are pending. If no further installations are required, the ShutdownRequested event is fired
            // and the installation manager can start the shutdown
            bool isNoInstallationRunningOrPending;
            lock (_installationList)
            {
                isNoInstallationRunningOrPending = (_installationList.Count == 0);
            }

            if (isNoInstallationRunningOrPending)
            {
                AfterLastInstallation?.Invoke(this, new AfterLastInstallationEventArgs(_openApplications));
                _openApplications.Clear();
            }

            logger.Debug(string.Format("CheckAndInformIfNoInstallationAreRunningOrPending -> Return: {0} ", isNoInstallationRunningOrPending));
            return isNoInstallationRunningOrPending;
        }

        #endregion

        #region Update

        /// <summary>
        /// An empty enumerable returns before anything is logged. The items are copied into a new
        /// list, so the caller's later changes do not reach the batch. While a batch is running the
        /// call returns without queuing anything.
        /// </summary>
        public void InstallUpdates(IEnumerable<IDownloadItem> installItems, bool e)
        {
            if (!installItems.Any())
            {
                return;
            }

            logger.Debug("Enter: InstallUpdates  PARAM: " + installItems.PrintAllR());
            // Exchange returns the previous value; only the call that sees 0 claims the batch and
            // starts the thread.
            if (Interlocked.Exchange(ref _isInstalling, 1) == 0)
            {
                List<IDownloadItem> itemList = new List<IDownloadItem>(installItems);
                StartInstallationThread(itemList);
            }
        }

        /// <summary>
        /// Takes every item that is currently DOWNLOADED. Items in INSTALL_ERROR are not picked up
        /// here, although the batch loop would accept them.
        /// </summary>
        public void InstallAll()
        {
            logger.Debug("Enter: InstallAll");
            IEnumerable<IDownloadItem> downloadedItems = _downloadManager.GetDownloadItemsWithState(DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED);
            InstallUpdates(downloadedItems, false);
        }

        private void StartInstallationThread(List<IDownloadItem> installItems)
        {
            logger.Debug("Enter: StartInstallationThread");
            // CompareByDate puts the smallest DateVer first, so older updates install first.
            installItems.Sort(CompareByDate);

            lock (_installationList)
            {
                // Replaces whatever the list still held, so leftovers from an earlier batch are
                // dropped.
                _installationList.Clear();
                _installationList.AddRange(installItems);
            }

            lock (this)
            {
                // Assigned under lock(this), the same lock that IsInstallationInProgress,
                // EndOldMechanismInstallation and AbortInstallation take.
                _InstallationThread = new Thread(InstallAllItemsInInstallationList);
            }

            _InstallationThread.Name = "InstallationThread";
            // A background thread does not keep the process alive once the foreground threads end.
            _InstallationThread.IsBackground = true;
            _InstallationThread.Start();
        }
        
        /// <summary>
        /// Wraps the process handle in a ManualResetEvent so WaitHandle.WaitAll can wait for
        /// process exit, since a Windows process handle becomes signaled when the process ends. The
        /// initial state passed to the constructor is replaced by the assigned SafeWaitHandle. With
        /// ownsHandle set to false, the handle stays owned by the Process object. Reading p.Handle
        /// can throw a Win32Exception when access is denied.
        /// </summary>
        private static ManualResetEvent CreateWaitHandle(Process p)
        {
            var handle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(p.Handle, false);
            return new ManualResetEvent(true) { SafeWaitHandle = handle };
        }

        /// <summary>
        /// WaitForExit holds a semicolon-separated list of process names. When none of them is
        /// running, the method returns false and the caller installs right away. Otherwise a
        /// background thread takes over the item and the method returns true. Meanwhile the item
        /// stays in _installationList, so the batch does not count as finished.
        /// </summary>
        public bool QueueInstallationIfProcessIsRunnning(IDownloadItem item)
        {
            logger.Info("QueueInstallationIfProcessIsRunnning() was called...");
            string strProcessesWaitForExit = item.WaitForExit;
            IList<Process> processList = GetProcesses(strProcessesWaitForExit);
            if (!processList.Any())
            {
                logger.Debug("QueueInstallationIfProcessIsRunnning -> Return: false ");
                return false;
            }
            // The thread receives the Process objects found here and disposes them when it ends.
            Thread startInstallationAfterProcessesTerminated = new Thread(() => StartInstallationAfterProcessesTerminatedThreadProc(item, processList))
            {
                Name = "StartInstallationAfterProcessesTerminatedThread",
                IsBackground = true
            };
            startInstallationAfterProcessesTerminated.Start();
            logger.Debug("QueueInstallationIfProcessIsRunnning -> Return: true ");
            return true;
        }

        /// <summary>
        /// This method has three outcomes. If wait handles cannot be created because access is
        /// denied, the item finishes as canceled. If all processes exit within WaitForExitSeconds,
        /// it waits three minutes and then calls InstallSingleDownload, which checks the processes
        /// again and may queue the item anew. On timeout, it finishes as canceled and lists the
        /// processes still running.
        /// </summary>
        private void StartInstallationAfterProcessesTerminatedThreadProc(IDownloadItem item, IList<Process> processList)
        {
            try
            {
                if (logger.IsTraceEnabled)
                {
                    logger.Trace("Enter, item: '" + item.PrintR() + "', processList: " + processList.PrintAllR());
                }
                else
                {
                    logger.Debug("Enter, : item: '" + item.UniqID + "', processList: " + processList.PrintAllR());
                }
                double waitForExitSeconds = ConfigManager.Instance.WaitForExitSeconds;
                List<WaitHandle> waitHandles;
                try
                {
                    // Get wait handles of running processes and subscribe to their exited event
                    waitHandles = GetWaitHandlesForProcess(processList);
                }
                catch (UnauthorizedAccessException uae)
                {
                    // Installation failed, only at least medium level is able to create processes
                    string blockMessageToUser = "Beim Start der Installation ist ein Fehler während dem Warten auf laufende Prozesse aufgetreten: " + uae.Message;
                    // In the order success, canceled, message, technical text, item: not
                    // successful but canceled, so OnInstallationFinished puts the item back to
                    // DOWNLOADED.
                    var eventArgs = new InstallationFinishedEventArgs(false, true, blockMessageToUser, string.Empty, item);
                    OnInstallationFinished(eventArgs);
                    return;
                }

                // Wait for installation of all these processes to exit or timeout
                bool noTimeout = true;
                WaitHandle[] waitHandleArray = waitHandles.ToArray();
                // With no handles, noTimeout stays true and installation goes ahead.
                if (waitHandleArray.Length > 0)
                {
                    // For example, a WaitForExitSeconds of 600 waits up to ten minutes, and
                    // WaitAll returns false if any process is still running then. A newly created
                    // thread is MTA by default, which WaitAll on several handles requires.
                    noTimeout = WaitHandle.WaitAll(waitHandleArray, TimeSpan.FromSeconds(waitForExitSeconds));
                }

                if (noTimeout)
                {
                    // All processes  exited successfully within the specified time 
                    //start installation via "old" installation mecanism

                    logger.Info("Starting installation of " + item.Filename + " in 3 minutes");
                    // 180000 ms is three minutes.
                    Thread.Sleep(180000); // wait 3 min
                    logger.Info("Starting installation of " + item.Filename);
                    InstallSingleDownload(item);
                }
                else
                {
                    // At least one process didn't exit within the specified time 
                    RunningProcessesResult runningProcessesResult = GetRunningProcessesText(item);
                    // On timeout the item is reported as canceled, so it leaves _installationList
                    // and returns to DOWNLOADED.
                    logger.Info("Installation could not be started because of running process(es): " + runningProcessesResult.RunningProcessesNames);
                    OnInstallationFinished(new InstallationFinishedEventArgs(false, true, runningProcessesResult.RunningProcessesMessage, string.Empty, item));
                }
            }
            catch (Exception ex)
            {
                // Any other failure is shown to the user, and no finished event is raised for the
                // item on this path.
                string blockMessageToUser = "Es ist ein Fehler beim Warten auf laufende Prozesse aufgetreten: " + ex.Message;
                string protocollMessage = "Update Name:'" + item.Name + "' Prozesse: " + "WaitForExit='" + item.WaitForExit + "' ";
                Error.ShowErrorMessage(ErrorCode.StartInstallationAfterProcessesTerminated, blockMessageToUser, protocollMessage);
            }
            finally
            {
                // Runs on every path, including the early return after an access error.
                foreach (Process process in processList)
                {
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds one line per running process, using its window title or else its process name.
        /// windowTitleFoundForAll is true only when at least one process runs and every one of them
        /// has a main window title. For example, a process titled "Editor" plus a windowless "svc"
        /// gives "Editor", newline, "svc", newline, and false. With no processes running, the text
        /// is empty and the flag is false.
        /// </summary>
        private static RunningProcessesResult GetRunningProcessesText(IDownloadItem item)
        {
            bool windowTitleFoundForAll = false;
            IEnumerable<Process> processes = GetProcesses(item.WaitForExit);
            string runningProcessesMessage = "";

            if (processes.Any())
            {
                windowTitleFoundForAll = true;
                foreach (Process process in processes)
                {
                    ProcessDisplayNameResult processDisplayNameResult = GetProcessDisplayName(process);
                    if (!processDisplayNameResult.WindowTitleFound) { windowTitleFoundForAll = false; }
                    runningProcessesMessage += processDisplayNameResult.ProcessDisplayName + Environment.NewLine;
                }
            }

            logger.Debug("GetRunningProcessesText -> Return: " + runningProcessesMessage + " ");
            return new RunningProcessesResult(runningProcessesMessage, windowTitleFoundForAll);
        }

        /// <summary>
        /// Returns one handle per process, in list order. A Win32Exception with the E_FAIL HResult
        /// becomes an UnauthorizedAccessException naming the process and propagates, and critical
        /// exceptions propagate too. Any other exception is logged and the handles collected so far
        /// are returned, so processes after the failing one are not waited for.
        /// </summary>
        public List<WaitHandle> GetWaitHandlesForProcess(IList<Process> processList)
        {
            var waitHandles = new List<WaitHandle>();

            try
            {
                foreach (Process process in processList)
                {
                    try
                    {
                        // Get the event of this process signaling its shutdown
                        WaitHandle waitHandle = CreateWaitHandle(process);

                        // Add it to the list of wait handles we already collected
                        waitHandles.Add(waitHandle);
                    }
                    catch (System.ComponentModel.Win32Exception ex) when (ex.HResult == -2147467259) // E_FAIL
                    {
                        // Only processes running with administrative rights are accessible
                        throw new UnauthorizedAccessException(ex.Message + " (Prozess: " + process.ProcessName + ")");  
                    }
                }
            }
            catch (Exception e)
            {
                if (Error.IsCriticalException(e)) { throw; }

                logger.Error("Fehler beim GetWaitHandlesForProcess: ");
                logger.Error(e.Message);

                if (e is UnauthorizedAccessException) { throw; }
            }

            return waitHandles;
        }

        /// <summary>
        /// Splits on ';', removes a ".exe" suffix in any letter case and gathers every running
        /// instance of each name. For example, "Word.EXE;excel" looks up "Word" and "excel". Names
        /// are not trimmed, and a failed lookup for one name is logged and that name skipped.
        /// </summary>
        private static IList<Process> GetProcesses(string waitForProcess)
        {
            IList<Process> processes = new List<Process>();

            string[] processesToWaitFor = waitForProcess.Split(';');
            foreach (string strProcessToWaitFor in processesToWaitFor)
            {
                // Since Process.GetProcessesByName() does not allow strings ending with .exe, this ending is removed
                string processName = strProcessToWaitFor;              
                if (processName.ToLower().EndsWith(".exe"))
                {
                    processName = processName.Substring(0, processName.Length - ".exe".Length);
                }

                try
                {
                    Process[] processList = Process.GetProcessesByName(processName);
                    foreach (Process p in processList)
                    {
                        processes.Add(p);
                    }
                }
                catch(Exception e)
                {
                    logger.Error("Fehler beim Ermitteln der laufenden Prozesse für Prozess {0} : {1}", strProcessToWaitFor, e.Message);
                }
            }

            return processes;
        }

        /// <summary>
        /// Each entry is either /F'text' (or /f), which matches any window whose title contains the
        /// text regardless of case, or a process name made of word characters and dots. The first
        /// entry that matches fills processDisplayNameResult and returns true. Entries matching
        /// neither form leave both groups empty and are skipped.
        /// </summary>
        public bool IsProgramRunning(string ldcCloseAppsString, ProcessDisplayNameResult processDisplayNameResult)
        {
            try
            {
                // Null or empty means no application needs to be closed for this item.
                if (ldcCloseAppsString == null | ldcCloseAppsString == "")
                    return false;

                //Liste der zu prüfenden Apps kann aus VBA (Funktion OpenApps) und auch
                //per LDC gesetzt werden. Syntax in LDC s. u.
                //Trenner: ;
                //Window-Titel:        /F'app-name'
                //EXE-Dateiname:    exe-name        (NICHT: exe-name.exe)
                foreach (string appToSearch in ldcCloseAppsString.Split(';'))
                {
                    // For example, "/F'Outlook'" sets s to "Outlook", "winword.exe" sets process,
                    // and "my app" matches neither alternative because of the space. An optional
                    // number between F and the quote is matched into sec but is not read below.
                    Match mTheApps = Regex.Match(appToSearch, "^(/(F|f)(?<sec>\\d*)'(?<s>[^\']+)'|(?<process>[\\w.]+))$");
                    string s = mTheApps.Groups["s"].Value;
                    string proc = mTheApps.Groups["process"].Value;

                    if (s.Length > 0)
                    {
                        //Search for Windows
                        s = s.ToLower();
                        var ew = new EnumWindows();
                        ew.GetWindows();
                        foreach (EnumWindowsItem w in ew.Items)
                        {
                            string t = w.Text;
                            // Compares lowercased titles by substring, so "outlook" matches a
                            // window titled "Inbox - Outlook". That title then becomes the display
                            // name.
                            if (t.Length > 0 && (t.ToLower().IndexOf(s) != -1))
                            {
                                processDisplayNameResult.WindowTitleFound = true;
                                processDisplayNameResult.ProcessDisplayName = t;
                                return true;
                            }
                        }
                    }
                    else if (proc.Length > 0)
                    {
                        //Search for EXE files

                        // Since Process.GetProcessesByName() does not allow strings ending with .exe, this ending is removed
                        if (proc.ToLower().EndsWith(".exe"))
                        {
                            proc = proc.Substring(0, proc.Length - ".exe".Length);
                        }

                        // Only the first instance's display name is reported, even if several
                        // instances are running.
                        Process[] aProcesses = Process.GetProcessesByName(proc);
                        if (aProcesses.Length > 0)
                        {
                            ProcessDisplayNameResult result = GetProcessDisplayName(aProcesses[0]);
                            processDisplayNameResult.WindowTitleFound = result.WindowTitleFound;
                            processDisplayNameResult.ProcessDisplayName = result.ProcessDisplayName;
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Critical exceptions propagate. Any other exception is logged and the method
                // returns false, so a failing check does not block the installation.
                if (Error.IsCriticalException(e)) { throw; }

                logger.Error("Fehler beim Ermitteln der geöffneten Windows-Fenster: ");
                logger.Error(e.Message);
            }

            return false;
        }

        /// <summary>
        /// MainWindowTitle can throw, for instance after the process has exited, and is empty for
        /// processes without a main window. In both cases the process name is used and the flag
        /// becomes false; a windowless background process, for example, yields its name and false.
        /// </summary>
        private static ProcessDisplayNameResult GetProcessDisplayName(Process process)
        {
            bool mainWindowTitleFound = true;
            string processDisplayName;
            try
            {
                //Das Erfassen des MainWindowTitles kann fehlschlagen. 
                //Dann soll der ProcessName verwendet werden und das Flag mainWindowTitleFound auf false gesetzt werden
                processDisplayName = process.MainWindowTitle;
            }
            catch (Exception)
            {
                processDisplayName = string.Empty;
            }

            if (string.IsNullOrEmpty(processDisplayName))
            {
                processDisplayName = process.ProcessName;
                mainWindowTitleFound = false;
            }

            return new ProcessDisplayNameResult(processDisplayName, mainWindowTitleFound);
        }

        /// <summary>
        /// Ascending order by DateVer: the result is negative when item1 has the smaller value, so
        /// item1 is installed first.
        /// </summary>
        private static int CompareByDate(IDownloadItem item1, IDownloadItem item2)
        {
            return item1.DateVer - item2.DateVer;
        }

        /// <summary>
        /// Body of the batch thread. It iterates a snapshot of _installationList and installs the
        /// DOWNLOADED or INSTALL_ERROR items one after another, since InstallSingleDownload blocks
        /// until a direct or service installation ends. Items queued behind running processes
        /// return at once and finish later on their own thread. When setup is running, the method
        /// returns early, the items stay in the list and the finally block still releases the batch
        /// flag.
        /// </summary>
        private void InstallAllItemsInInstallationList()
        {
            try
            {
                logger.Debug("Enter: InstallAllItemsInInstallationList");

                if (ConfigManager.Instance.IsTallatixSetupRunning)
                {
                    return;
                }

                // Cleared at the start so that only this batch's blocked applications are
                // reported.
                _openApplications.Clear();

                // Copy the download items to be installed as the list may be modified by the remote installation
                List<IDownloadItem> itemList;
                lock (_installationList)
                {
                    itemList = new List<IDownloadItem>(_installationList);
                }

                foreach (IDownloadItem item in itemList)
                {
                    // INSTALL_ERROR is accepted so a failed item is retried; every other state is
                    // dropped from the batch.
                    if ((item.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED) ||
                        (item.State == DOWNLOAD_ITEM_STATE.STATE_INSTALL_ERROR))
                    {
                        ProcessDisplayNameResult processDisplayNameResult = new ProcessDisplayNameResult();

                        //If there are processes specified to wait for there is no need to check for applications
                        if (string.IsNullOrEmpty(item.WaitForExit) && IsProgramRunning(item.CloseApp, processDisplayNameResult))
                        {
                            _openApplications.Add(processDisplayNameResult.ProcessDisplayName);
                            logger.Warn("Not starting update since process '" + processDisplayNameResult.ProcessDisplayName + "' needs to be stopped before");
                            lock (_installationList)
                            {
                                _installationList.Remove(item);
                            }
                            continue;
                        }

                        // Blocks while the item installs, except when it is queued behind running
                        // processes.
                        InstallSingleDownload(item);
                    }
                    else
                    {
                        // The download had an error while installing or the download was canceled 
                        // remove it from installation list and continue with next download
                        lock (_installationList)
                        {
                            _installationList.Remove(item);
                        }
                    }
                }

                // A blocked update raises no finished event: when it was the last of the batch,
                // the batch ends here.
                if (_openApplications.Count > 0)
                {
                    EndBatchIfNoInstallationIsRunningOrPending();
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger.Warn("Error:");
                logger.Warn(e.Message);
                logger.Warn(e.StackTrace);
                Error.ShowErrorMessage(ErrorCode.InstallListError, 
                                       "Beim Installieren ist ein Fehler aufgetreten:" + e.Message,
                                       "Thread:" + Thread.CurrentThread.Name + "\n" + e.StackTrace);
            }
            finally
            {
                // Runs on every exit, so the next InstallUpdates can claim the batch flag.
                EndOldMechanismInstallation();
            }
        }

        /// <summary>
        /// Clears the thread reference and the batch flag together under lock(this), so
        /// IsInstallationInProgress never sees one reset without the other.
        /// </summary>
        private void EndOldMechanismInstallation()
        {
            lock (this)
            {
                logger.Debug("Enter: EndOldMechanismInstallation");
                _InstallationThread = null;
                Interlocked.Exchange(ref _isInstalling, 0);
            }
        }

        #endregion

        #region InstallSingleDownload

        /// <summary>
        /// Entry point once the user has confirmed a long-running update. The caller's thread is
        /// held in a message box loop until no process named in WaitForExit is running any more,
        /// and each OK checks again. After that, the installation runs on a background thread so
        /// the caller is not blocked.
        /// </summary>
        public void InstallationConfirmed(IDownloadItem item)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace("Enter, PARAM: '" + item.PrintR() + "'");
            }
            else
            {
                logger.Debug("Enter, downloadItem: '" + item.UniqID + "'");
            }

            // Check if there are any processes running in Windows waiting to exit
            while (true)
            {
                RunningProcessesResult runningProcessesResult = GetRunningProcessesText(item);
                if (string.IsNullOrEmpty(runningProcessesResult.RunningProcessesNames))
                {
                    break;
                }

                MessageBox.Show(runningProcessesResult.RunningProcessesMessage,
                                ConfigManager.Instance.LISA, MessageBoxButtons.OK);
            }

            if (item != null)
            {
                // Exceptions from the installation on this thread are shown to the user instead of
                // ending the process.
                Thread thread = new Thread(() => {
                    try
                    {
                        InstallSingleDownload(item);
                    }
                    catch(Exception ex)
                    {
                        Error.ShowErrorMessage(ErrorCode.InstallationConfirmed_InstallSingleDownload, "Es ist ein Fehler beim Starten der Update aufgetreten:", ex.Message);
                    }
                })
                {
                    Name = "InstallationConfirmedThread",
                    IsBackground = true
                };
                thread.Start();
            }
        }

        /// <summary>
        /// Processes named in WaitForExit send the item to a waiting thread first. Otherwise the
        /// method waits at the start gate and picks a mechanism: no MSIProductCode (Guid.Empty) or
        /// StartupMode NonSilent runs the file directly, and anything else goes to the installation
        /// service. For example, an item with a product code and StartupMode Default uses the
        /// service. The gate is released in finally even when the installation throws.
        /// </summary>
        public void InstallSingleDownload(IDownloadItem item)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace("Enter, PARAM: '" + item.PrintR() + "'");
            }
            else
            {
                logger.Debug("Enter, item to install: '" + item.Filename + "'");
            }

            if (QueueInstallationIfProcessIsRunnning(item))
            {
                logger.Info("Item '" + item.Filename + "' queued because processes are running.");
                return;
            }

            //WPA update can start only after the Setup Wizard is finished
            logger.Info("Waiting for '_installationCanBeStarted' event for installation of '" + item.Filename + "' to start");
            // There is no timeout, so an installation that hangs on another thread keeps this one
            // waiting.
            _installationCanBeStarted.WaitOne();
            try
            {
                logger.Info("'_installationCanBeStarted' event to start installation of '" + item.Filename + "' received");
                // Depending on the configuration in the ldc, choose one of the possible installation mechanisms
                StartupMode startupMode;
                try
                {
                    // Reading StartupMode can throw; the fallback Default then selects the service
                    // path whenever a product code is set.
                    startupMode = item.StartupMode;
                }
                catch (Exception e)
                {
                    logger.Error(e, "Failed to detect StartupMode, using default");
                    startupMode = StartupMode.Default;
                }

                bool useNonSilent = (item.MSIProductCode == Guid.Empty || startupMode == StartupMode.NonSilent);
                logger.Info(string.Format("FileName='{0}' MSIProductCode='{1}', StartupMode='{2}', use nonSilent='{3}'", 
                    item.Filename, item.MSIProductCode, startupMode, useNonSilent));

                if (useNonSilent)
                {
                    InstallSingleDownloadDirect(item);
                }
                else
                {
                    InstallSingleDownloadNewMethod(item);
                }
            }
            finally
            {
                logger.Info("Resetting event installationCanBeStarted in 1 sec");
                // The one-second pause before releasing the gate spaces out consecutive starts.
                Thread.Sleep(1000);
                logger.Info("Resetting event installationCanBeStarted");
                _installationCanBeStarted.Set();
            }
        }

        /// <summary>
        /// Clears the previous error, marks the item INSTALLING and raises InstallationStarted. It
        /// is called by the direct path once the process has been started, and by the service
        /// progress handler on the first progress of an item.
        /// </summary>
        private void OnInstallationStarted(InstallationStartedEventArgs eventArgs)
        {
            IDownloadItem item = eventArgs.Item;
            logger.Info("Installation started for " + item.Name);

            item.ErrorText = string.Empty;
            item.SetState(DOWNLOAD_ITEM_STATE.STATE_INSTALLING);
            InstallationStartedHandler handler = InstallationStarted;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Takes the "run" value, removes a leading "/w" and splits at the first '#' into file and
        /// arguments. For example, "/wsetup.exe#/quiet" gives "setup.exe" and "/quiet". A zip item
        /// runs that file from UnzipFolder; any other item runs FullName with only the arguments.
        /// Success is not taken from an exit code but from IsItemInstallable returning false
        /// afterwards.
        /// </summary>
        private void InstallSingleDownloadDirect(IDownloadItem item)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace("Enter, PARAM: '" + item.PrintR() + "'");
            }
            else
            {
                logger.Debug("Enter, item to install: '" + item.Filename + "'");
            }

            bool wasCanceled = false;
            string errorMessage = "";
            string technicalErrorDescription = "";

            try
            {
                // This first check is only logged; its result does not stop the start.
                bool isInstallable = IsItemInstallable(item);
                logger.Info(string.Format("Is item '{0}' installable: '{1}'", item.Name, isInstallable));
            }
            catch(Exception e)
            {
                logger.Error("Can't determine if item '" + item.Name +
                    "' is installable: '" + e.Message + "'");
            }

            try
            {
                string runParams = item.GetStringValue("run");
                if (runParams.StartsWith("/w"))
                {
                    runParams = runParams.Substring(2);
                }

                string commandArguments = string.Empty;
                int hashPos = runParams.IndexOf('#');
                if (hashPos >= 0)
                {
                    commandArguments = runParams.Substring(hashPos + 1);
                    runParams = runParams.Substring(0, hashPos);
                }

                string fullCommand;
                if (item.IsZip)
                {
                    fullCommand = Path.Combine(item.UnzipFolder, runParams);
                }
                else
                {
                    fullCommand = item.FullName;
                }

                logger.Info("Full command for item '" + item.Name + "': '" + fullCommand + "', args: '" + commandArguments + "'");

                try
                {
                    // Check if the signature on the file is valid if we want to execute it
                    if (SignatureCheck.IsSignatureValid(fullCommand))
                    {
                        string confirmationRequiredText = String.Empty;
                        try
                        {
                            confirmationRequiredText = Ldc.Read(item.Section,
                                                                "LongrunningUpdateMessage",
                                                                item.LDCFilename, "");
                            if (string.IsNullOrEmpty(confirmationRequiredText))
                            {
                                logger.Debug("No LongrunningUpdateMessage found in section: " + item.Section + " in ldc: " + item.LDCFilename);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Error($"Read LongrunningUpdateMessage from section: {item.Section} in ldc: {item.LDCFilename} failed: {e}");
                        }

                        // When a confirmation is requested, nothing is started. The item is then
                        // usually still installable with no message set, so the end of this method
                        // reports it as canceled and it returns to DOWNLOADED.
                        if (!ConfirmationRequired(confirmationRequiredText, item))
                        {
                            // Process.Start returns null when no new process was started;
                            // InstallationStarted is raised in either case, and only a real
                            // process is waited for.
                            using (Process update = Process.Start(fullCommand, commandArguments))
                            {
                                OnInstallationStarted(new InstallationStartedEventArgs(item));

                                if (update != null)
                                {
                                    // since Process.Exited is not implemented on Win64, we call WaitForExit()
                                    update.WaitForExit();
                                    update.Close();
                                }
                            }

                            logger.Info("Starting process for '" + fullCommand + "' finished");
                        }
                    }
                    else
                    {
                        errorMessage = "Für '" + fullCommand + "' wurde keine gültige Signatur gefunden.";
                    }
                }
                catch (UnauthorizedAccessException uae)
                {
                    logger.Error(uae);
                    wasCanceled = true;
                }
                catch (Exception eu)
                {
                    logger.Error(eu);
                    
                    errorMessage = "Der Prozess '" + fullCommand + "' konnte nicht gestartet werden.";
                    technicalErrorDescription = eu.Message;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                
                errorMessage = "Es ist ein Fehler beim Starten der Installation aufgetreten:";
                technicalErrorDescription = e.Message;
            }
            
            // asking again, whether the file is now installable and signal that the installation is finished
            bool isDownloadInstallable = IsItemInstallable(item);
            logger.Info(string.Format("Is item '{0}' installable: '{1}'", item.Name, isDownloadInstallable));
            bool installationSucceeded = !isDownloadInstallable;

            if (!installationSucceeded && string.IsNullOrEmpty(errorMessage))
            {
                //Last fallback if there is no error detected but installation failed
                wasCanceled = true;
            }
            logger.Info(string.Format("Installations canceled? '{0}', succeeded: '{1}'", wasCanceled, installationSucceeded));
            OnInstallationFinished(new InstallationFinishedEventArgs(installationSucceeded, wasCanceled, errorMessage, technicalErrorDescription, item));
        }

        /// <summary>
        /// Returns without starting when the service reports a running installation. Otherwise it
        /// registers the item with TryAddUpdate and looks up its IUpdate. If none is found, it
        /// reports failure. If one is found, it asks for confirmation if needed, requests the
        /// install and blocks on _WaitForEndOfNewInstallation. The finish itself arrives through
        /// IscInstallationFailedOrCompleted on a service thread, which raises the finished event
        /// and then releases this wait.
        /// </summary>
        private void InstallSingleDownloadNewMethod(IDownloadItem item)
        {
            try
            {
                if (logger.IsTraceEnabled)
                {
                    logger.Trace("Enter, PARAM: '" + item.PrintR() + "'");
                }
                else
                {
                    logger.Debug("Enter, downloadItem: '" + item.UniqID + "'");
                }
                logger.Info("I.S.REQUEST: InstallationService.IsInstallationRunning");
                bool isRunning = _downloadManager.InstallationService.IsInstallationRunning();
                logger.Info($"I.S.RESPONSE: {isRunning}");
                // Returning here raises no finished event, so the item stays in _installationList
                // with its current state.
                if (isRunning)
                {
                    logger.Error($"Can't install single download since there is a installatiion running");
                    return;
                }

                string errorMessage = string.Empty;

                IUpdate update = null;
                // Throws exception which will be handled below with errorMessage
                try
                {
                    // downloadItem.Section is the SectionName !!! for InstallationServiceClient 
                    _downloadManager.TryAddUpdate(item);
                    update = _downloadManager.FindUpdateForDownloadItem(item);
                    if (update == null)
                    {
                        errorMessage = "Der Tallatix Update Service hat kein Update für die Section " + item.Section;
                    }
                }
                catch (InstallServiceClientException e)
                {
                    logger.Error(e.ToString());
                    errorMessage = "Der Tallatix Update Service meldete einen Fehler: " + e.Message;
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString());
                    errorMessage = "Es ist ein Fehler beim Ermitteln der Liste der Update aufgetreten: " + e.Message;
                }

                if (update != null)
                {
                    // When a confirmation is requested, the method ends without a finished event
                    // and the item stays in _installationList.
                    if (!ConfirmationRequired(update.MessageBeforeLongRunningUpdate, item))
                    {
                        logger.Info($"I.S.REQUEST: InstallationService.InstallUpdate, PARAMS: updateId: {update.UpdateId}");

                        // Set before the request, so a completion that arrives before
                        // InstallUpdate returns still matches and sets the signal.
                        _awaitedUpdateId = update.UpdateId;
                        _downloadManager.InstallationService.InstallUpdate(update.UpdateId);

                        // Start waiting for event signaling the end of the installation.
                        logger.Info($"Start waiting for installation of update '{update.UpdateId}' be completed.");
                        // The wait is TimeSpan.FromHours(1), while the log text says 4h. On
                        // timeout the method just continues without a finished event; a late
                        // completion of that update then no longer sets the signal.
                        if (!_WaitForEndOfNewInstallation.WaitOne(TimeSpan.FromHours(1)))
                        {
                            _awaitedUpdateId = Guid.Empty;
                            logger.Error($"Timeout (4h) waiting for update '{update.UpdateId}' completed event.");
                        }
                        logger.Info($"End waiting for installation of update '{update.UpdateId}' to be completed.");
                    }
                }
                else
                {
                    logger.Error("InstallSingleDownloadNewMethod: " + errorMessage);
                    OnInstallationFinished(new InstallationFinishedEventArgs(
                        false,
                        false,
                        "Die Installation von Updates kann nicht gestartet werden.",
                        errorMessage,
                        item));
                }
            }
            catch (Exception e)
            {
                logger.Error("Es ist ein Fehler bei der Installation aufgetreten: {0}, {1}", e.Message, e.StackTrace);
                var technicalErrorDescription = e.Message;
                OnInstallationFinished(new InstallationFinishedEventArgs(
                        false,
                        false,
                        "Die Installation kann nicht gestartet werden. ",
                        technicalErrorDescription,
                        item));
            }
        }

        /// <summary>
        /// Returns true only when a message exists, the item is not yet confirmed and a handler is
        /// attached. The handler receives the item as its first argument. Without a handler the
        /// method returns false and installation goes on without asking.
        /// </summary>
        private bool ConfirmationRequired(string messageBeforeLongRunningUpdate, IDownloadItem item)
        {
            logger.Info("Confirmation required for Update: " + item.Name);

            if (String.IsNullOrEmpty(messageBeforeLongRunningUpdate) || item.LongRunningInstallationConfirmed)
            {
                logger.Info("No LongrunningUpdateMessage found or installation already confirmed.");
                return false;
            }

            logger.Info("MessageBeforeLongRunningUpdate: " + messageBeforeLongRunningUpdate + " found for this update");
            InstallationConfirmationHandler handler = InstallationConfirmation;
            if (handler != null)
            {
                handler(item, messageBeforeLongRunningUpdate);
                return true;
            }

            return false;
        }

        #endregion

        #region Installationspruefung

        /// <summary>
        /// Combines the download manager's allowance check with the installed condition read from
        /// the item's ldc section; both must hold. The condition is evaluated a second time, and a
        /// telemetry record states whether the two evaluations agreed. An exception in that part is
        /// only logged and does not change the result.
        /// </summary>
        public bool IsItemInstallable(IDownloadItem downloadItem)
        {
            bool checkItemVersion;

            try
            {
                checkItemVersion = _downloadManager.CheckIfItemIsAllowedToBeInstalled(downloadItem);
            }
            catch (Exception e)
            {
                // A failing allowance check counts as allowed, leaving the installed condition to
                // decide.
                checkItemVersion = true;
                logger.Error("CheckIfItemIsAllowedToBeInstalled failed: {0}", e.Message);
            }

            logger.Info("IsItemInstallable, checkItemVersion = " + checkItemVersion);

            // installiertConditionMatched comes from this first evaluation alone; the comparison
            // below only feeds telemetry.
            bool installiertConditionMatched = UpdatePreperation.CheckInstalledCondition(downloadItem.LDCFilename,
                                                                                         downloadItem.Section);

            try
            {
                bool checkInstalledConditionMatched = true;

                bool newInstalledConditionResult = UpdatePreperation.CheckInstalledCondition(downloadItem.LDCFilename, downloadItem.Section);

                if (newInstalledConditionResult != installiertConditionMatched)
                {
                    checkInstalledConditionMatched = false;
                    logger.Fatal("installiert condition evaluation differs between new and old version");
                }

                Telemetry.GetInstance("99999", Assembly.GetEntryAssembly().GetName().Version.ToString())
                    .AddRecord(new Record("CheckInstalledConditionMatched",
                        new Field("CheckInstalledConditionMatched", checkInstalledConditionMatched)), true);
            }
            catch (Exception e)
            {
                logger.Warn($"LXIUUM: New Lxiuum caused an error. {e}");
            }

            logger.Info("IsItemInstallable, installiertCondition = " + installiertConditionMatched);
            bool result = checkItemVersion && installiertConditionMatched;
            logger.Info("IsItemInstallable, result =" + result);

            return result;
        }

        /// <summary>
        /// Reports true when the batch flag is set, when the service reports a running
        /// installation, or when the batch thread is still alive. An InstallServiceClientException
        /// is logged and treated as not running, while other exceptions propagate. lock(this) stays
        /// held during the service call.
        /// </summary>
        public bool IsInstallationInProgress()
        {
            lock (this)
            {
                if (_isInstalling == 1)
                {
                    return true;
                }

                try
                {
                    logger.Info("I.S.REQUEST: InstallationService.IsInstallationRunning");                    
                    var result = _downloadManager.InstallationService.IsInstallationRunning();
                    logger.Info("I.S.RESPONSE: " + result);
                    if (result)
                    {
                        return true;
                    }
                }
                catch (InstallServiceClientException e)
                {
                    logger.Warn("IsInstallationRunning check failed due to following error : " + e.ErrorMessage);
                }
                finally
                {
                    logger.Info("After InstallationService.IsInstallationRunning");
                }

                if (_InstallationThread == null)
                {
                    return false;
                }

                return _InstallationThread.IsAlive;
            }
        }

        /// <summary>
        /// lock(this) is re-entered inside IsInstallationInProgress, which works because Monitor is
        /// re-entrant. When only the service reports a running installation and no batch thread
        /// exists, nothing is aborted. The abort raises ThreadAbortException in the batch thread,
        /// whose finally block also resets the flag.
        /// </summary>
        public void AbortInstallation()
        {
            logger.Debug("Enter: AbortInstallation");
            lock (this)
            {
                if (!IsInstallationInProgress())
                {
                    _InstallationThread = null;
                    return;
                }

                if (_InstallationThread != null)
                {
                    _InstallationThread.Abort();
                    _InstallationThread = null;
                    Interlocked.Exchange(ref _isInstalling, 0);
                }
            }
        }

        #endregion

        #region Installation using ISC

        /// <summary>
        /// TryEnter does not wait. Progress that arrives while another progress event or a
        /// completion holds _progressLock is logged and dropped, not queued. Exceptions are logged
        /// and not passed back to the service client.
        /// </summary>
        internal void IscInstallationProgress(object sender, InstallationProgressEventArgs e)
        {
            if (Monitor.TryEnter(_progressLock))
            {
                try
                {
                    IscInstallationProgressInternal(e);
                }
                catch (Exception ex)
                {
                    logger.Error("IscInstallationProgress: {0}", ex.Message);
                }
                finally
                {
                    Monitor.Exit(_progressLock);
                }
            }
            else
            {
                logger.Error($"Method IscInstallationProgress called twice before leaving with thread ManagedThreadId '{Thread.CurrentThread.ManagedThreadId}', Progress ignored");
            }
        }

        /// <summary>
        /// Computes a percentage clamped to 0..100 and truncated toward zero. For example, 450 of
        /// 1200 ticks is 37.5, which gives 37. When TotalTicks is zero or negative, the percentage
        /// is 0.
        /// </summary>
        private void IscInstallationProgressInternal(InstallationProgressEventArgs e)
        {
            int percent;
            if (e.TotalTicks > 0)
            {
                percent = Math.Min(Math.Max((int)(100d * e.CurrentTicks / e.TotalTicks), 0), 100);
            }
            else
            {
                percent = 0;
            }

            logger.Debug($"Progress received for updateId'{e.Update.UpdateId}': " +  $"Percent={percent}, CurrentTicks = {e.CurrentTicks}, TotalTicks = {e.TotalTicks}, Action={e.Action}");

            // Can block while the item list is reloaded, when the update's section is not known
            // yet.
            IDownloadItem downloadItem = GetDownloadItemWithRetry(e.Update);

            if (downloadItem != null)
            {
                // See the states set in GUI class in method DoStartInstallationOfDownloadItems()
                // Chacking for any of the following states seems to be a good replacement for the checking of
                // _downloadItemThatWasInstalling != null
                if (downloadItem.State == DOWNLOAD_ITEM_STATE.STATE_AVAILABLE ||
                    downloadItem.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED ||
                    downloadItem.State == DOWNLOAD_ITEM_STATE.STATE_INSTALL_ERROR)
                {
                    var eventArgs = new InstallationStartedEventArgs(downloadItem);
                    OnInstallationStarted(eventArgs);
                }              

                // Trigger also event progress, here
                InstallationProgress?.Invoke(downloadItem, percent, e.Action);
            }
            else
            {
                logger.Warn("No IDownloadItem found for item with updateId {0}", e.Update.UpdateId);
            }
        }

        /// <summary>
        /// Looks up the item by the update's ldc section name. On a miss, it waits up to
        /// MutexTimeout for the ManualOrAutomatic mutex, reloads the item list and looks again. An
        /// abandoned mutex counts as acquired. After a timed-out wait no reload happens, but the
        /// second lookup still runs. The result is null when the section is still unknown.
        /// </summary>
        private IDownloadItem GetDownloadItemWithRetry(IUpdate update)
        {
            if (logger.IsTraceEnabled)
            {
                logger.Trace("Enter, PARAM: " + update.PrintR());
            }
            else
            {
                logger.Debug($"Enter, Update: {update.UpdateId}");
            }

            // Get the DownloadItem if the installation was started from ISC
            IDownloadItem downloadItem = _downloadManager.FindDownloadItemBySectionName(update.LdcSectionName);

            // If no download item was found, read the ldc files again since the network push of ISC could take maybe a little bit longer due to long
            // running events (WinPaterner, Anwalt, etc) so that the progress event was received before the ldc file network push
            if (downloadItem == null)
            {
                logger.Info("Item not found, try to load ldc files again since it could be a network push from ISC.");

                bool waitret;
                try
                {
                    waitret = _downloadManager.ManualOrAutomatic.WaitOne(ConfigManager.Instance.MutexTimeout);
                }
                catch (AbandonedMutexException e)
                {
                    waitret = true;
                    logger.Error(e.ToString());
                }

                if (waitret)
                {
                    try
                    {
                        _downloadManager.LoadUpdateItemList(String.Empty, false, new ContextMode(null));
                    }
                    finally
                    {
                        // Released in finally so a failing reload does not keep the mutex held;
                        // the exception itself still reaches the caller.
                        _downloadManager.ManualOrAutomatic.ReleaseMutex();
                    }
                }

                downloadItem = _downloadManager.FindDownloadItemBySectionName(update.LdcSectionName);
            }

            if (downloadItem != null)
            {
                logger.Debug($"DownloadItem found '{downloadItem.Name}' for update item '{update.UpdateId}'");
            }
            else
            {
                logger.Warn($"No DownloadItem found for '{update.UpdateId}'");
            }

            return downloadItem;
        }

        /// <summary>
        /// Unlike the progress handler, this waits for _progressLock, so a completion is never
        /// dropped and never runs alongside progress processing. The waiter is signaled after the
        /// lock is released, even when processing throws, but only for the update it is waiting on.
        /// </summary>
        internal void IscInstallationFailedOrCompleted(object sender, InstallationCompleteEventArgs e)
        {
            logger.Info("Failed or Completed called: {0}", e.Update);
            Monitor.Enter(_progressLock);
            try
            {
                IscInstallationFailedOrCompletedInternal(sender, e);
            }
            finally
            {
                Monitor.Exit(_progressLock);
                // Clearing the id before Set means a second completion event for the same update
                // does not set the signal again.
                if (e.Update != null && e.Update.UpdateId == _awaitedUpdateId)
                {
                    _awaitedUpdateId = Guid.Empty;
                    _WaitForEndOfNewInstallation.Set();
                }
            }
        }

        /// <summary>
        /// Maps the service result to success, cancel and the messages, raises the finish through
        /// OnInstallationFinished and then sends feedback unless closeWizard was cleared. A result
        /// not listed in the switch leaves success and cancel false with empty messages, which
        /// gives INSTALL_ERROR.
        /// </summary>
        private void IscInstallationFailedOrCompletedInternal(object sender, InstallationCompleteEventArgs e)
        {
            IDownloadItem downloadItemCompleted = null;
            logger.Info("IscInstallationFailedOrCompletedInternal called: {0}", e.Update);
            if (_downloadManager != null)
            {
                // Get the DownloadItem if the installation was started from ISC
                downloadItemCompleted = GetDownloadItemWithRetry(e.Update);
            }

            if (downloadItemCompleted != null)
            {
                string errorMessage = "";
                string technicalErrorDescription = "";
                bool success = false;
                bool cancelled = false;
                bool closeWizard = true; // The WPA (Modus-Update) passes False so that this event is NOT passed

                var handler = InstallationProgress;
                switch (e.Result)
                {
                    case ActionResult.Success:
                    // ImmediateRestart counts as success and additionally sets RestartRequired on
                    // the finish arguments below.
                    case ActionResult.ImmediateRestart:
                        // Update the installation progress bar on success, sometimes the indicated progress is 99 after installation
                        // of some updates.
                        if (handler != null)
                        {
                            // Forces 100 percent so the display does not end below complete.
                            handler(downloadItemCompleted, 100, string.Empty);
                        }

                        logger.Info("Installation completed for " + downloadItemCompleted.Name + " using mechanism provided by IInstallationServiceClient interface.");
                        success = true;
                        break;

                    case ActionResult.Failed:
                        logger.Debug($"e.Error: {e.Error}");
                        logger.Debug("e.Error?.Message: " + e.Error?.Message);
                        logger.Debug($"e.Result: {e.Result}");
                        logger.Debug($"e.Exitcode: {e.Exitcode}");

                        errorMessage = "Die Installation konnte nicht erfolgreich abgeschlossen werden."; // fallback text
                        // If the exit code equals the mapped ERROR_INSTALL_ALREADY_RUNNING value,
                        // the user sees the message about another installation running; any other
                        // code keeps the fallback text.
                        if (e.Exitcode.HasValue)
                        {
                            if (_exitCodeErrorMessagesForUser.TryGetValue(e.Exitcode.Value, out string blockMessageToUser))
                            {
                                logger.Debug($"Set errorMessage to: {blockMessageToUser}");
                                errorMessage = blockMessageToUser;
                            }
                        }

                        if (e.Error != null)
                        {
                            technicalErrorDescription = e.Error.Message;
                        }
                        logger.Error("Installation failed for " + downloadItemCompleted.Name + " using mechanism provided by IInstallationServiceClient interface");
                        break;
                    // Canceled, so the item returns to DOWNLOADED. The message lists the processes
                    // named in WaitForExit that are running right now, and no feedback is sent.
                    case ActionResult.ProcessesRunning:
                        RunningProcessesResult runningProcessesResult = GetRunningProcessesText(downloadItemCompleted);
                        errorMessage = runningProcessesResult.RunningProcessesMessage;
                        technicalErrorDescription = runningProcessesResult.RunningProcessesNames;
                        cancelled = true;
                        closeWizard = false;
                        break;

                    // Counted as success with no restart, so the item becomes INSTALLED and no
                    // feedback is sent from here.
                    case ActionResult.FailedWithReport:
                        closeWizard = false;
                        success = true;
                        break;
                    // A failure without cancel, so the item becomes INSTALL_ERROR and feedback is
                    // still sent.
                    case ActionResult.AdminLock:
                        errorMessage = "Der Administrator hat dieses Update noch nicht freigegeben.";
                        if (e.Error != null)
                        {
                            technicalErrorDescription = e.Error.Message;
                        }
                        logger.Error("Installation failed for " + downloadItemCompleted.Name + " because admin mode is active.");
                        break;
                    // Canceled with no message, so the item returns to DOWNLOADED.
                    case ActionResult.Cancelled:
                        cancelled = true;
                        break;
                }

                InstallationFinishedEventArgs installationFinishedEventArgs = new InstallationFinishedEventArgs(success, cancelled, errorMessage, technicalErrorDescription, downloadItemCompleted);
                // Only ImmediateRestart requests a restart, and OnInstallationFinished looks at
                // this value only on success.
                installationFinishedEventArgs.RestartRequired = (e.Result == ActionResult.ImmediateRestart);
                OnInstallationFinished(installationFinishedEventArgs);
                // Feedback goes out for every result except ProcessesRunning and FailedWithReport.
                // Any exception while sending it is only logged.
                if (closeWizard) // The WPA passes False so that this event is NOT passed (maybe!)
                {
                    try
                    {
                        FeedbackManager feedbackManager = new FeedbackManager();
                        if (feedbackManager.IsFeedBackAllowedToSend)
                        {
                            feedbackManager.CreateFeedback(e);
                            if (_downloadManager != null)
                            {
                                logger.Info("I.S.REQUEST: InstallationService.GetFeedbackFileList");
                                IList<string> feedbackFiles = _downloadManager.InstallationService.GetFeedbackFileList();
                                logger.Info("I.S.RESPONSE: " + feedbackFiles.PrintAll());
                                feedbackManager.AddFilesToUpload(feedbackFiles);
                            }
                            feedbackManager.SendFeedback();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("Exception sending feedback in InstallationCompleted: {0}", ex.Message);
                    }
                }
            }
            else
            {
                // Reached when no item matches the update's section even after a reload. No
                // finished event is raised, but the caller still signals a waiter for this update.
                logger.Warn("Installation Complete event received an unexpected/invalid Guid " + e.Update.UpdateId.ToString() + "value !");
            }
        }

        #endregion
    }
}
