/*
 * Shows the update items of a download manager in a grid, one page at a time (download, install,
 * report), and lets the user start downloads, start installations, or reset entries with the
 * Delete key. Init must be called before the control loads: it subscribes to the manager's
 * download, installation and availability events. Those events can arrive on other threads, so
 * each handler marshals onto the UI thread before it touches the grid. Progress percentages are
 * kept in a dictionary that cell formatting reads, while ReloadDataInGrid rebuilds the binding
 * source from the manager's items, keeping only those whose state maps to the active page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using Tallatix.InternetUpdate.BL.INet;
using Tallatix.InternetUpdate.BL.Properties;
using Lannetra.Common.Log;
using NLog;

namespace Tallatix.InternetUpdate.BL {
    [SuppressMessage("Microsoft.Usage","CA2213:DisposableFieldsShouldBeDisposed", MessageId= "System.Data.DataTable.Dispose()")]
    public class UpdateControl : UserControl
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The page whose items the grid shows. Only states that MapStateToPage maps to this page
        /// are bound, and InternalSetPage only accepts the values 0 to 2.
        /// </summary>
        private UpdatePage _activePage = UpdatePage.Download;

        /// <summary>
        /// Set by Init. Until then OnLoad, ReloadDataInGrid, FillGrid and GetPreferredPage return
        /// early or fall back to defaults.
        /// </summary>
        private IDownloadManager _downloadManager;

        /// <summary>
        /// These names must match the Name values set on the columns in InitializeComponent,
        /// because cell formatting and the selection lookup find columns by name.
        /// </summary>
        private readonly string _selectionColName = "_selectionCol";

        private readonly string _sizeColName = "_sizeCol";

        private readonly string _dateColName = "_dateCol";

        private readonly string _stateColName = "_stateCol";

        /// <summary>
        /// The last reported percentage for each item that is downloading or installing. An entry
        /// is removed when a report of -1 arrives. Cell formatting appends the stored value to the
        /// state text, so an item without an entry shows the bare state label.
        /// </summary>
        readonly Dictionary<IDownloadItem, int> _percentages = new Dictionary<IDownloadItem, int>();

        public UpdateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called once before the control is shown. It wires the manager's events to the
        /// handlers below and listens for the Delete key on the grid.
        /// </summary>
        public void Init(IDownloadManager downloadManager)
        {
            _downloadManager = downloadManager;

            _downloadManager.DownloadModified += DownloadModified;
            _downloadManager.DownloadAndUnzipCompleted += DownloadAndUnzipCompleted;
            _downloadManager.DownloadError += DownloadError;
            _downloadManager.InstallationManager.InstallationProgress += InstallationManager_InstallationProgress;
            _downloadManager.InstallationManager.InstallationFinished += InstallationFinished;
            _downloadManager.UpdatesAvailable += UpdatesAvailable;

            _updatesGrid.KeyDown += UpdatesGridOnKeyDown;
        }

        /// <summary>
        /// Runs the reset directly on the UI thread, or queues it with BeginInvoke when called from
        /// another thread. A failure to queue is only logged.
        /// </summary>
        private void UpdatesGridOnKeyDown(object sender, KeyEventArgs args)
        {
            if (IsDisposed) return;
            if (this.InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action(() => { InternalResetDownloads(sender, args); }));
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Exception while invoking action InternalResetDownloads");
                }
            }
            else
            {
                InternalResetDownloads(sender, args);
            }
        }


        /// <summary>
        /// Resets every selected row when the Delete key is pressed. The next step depends on the
        /// row's state: a queued or running download is cancelled and its files deleted, then the
        /// row goes back to available. A downloaded item only has its files deleted. A running
        /// installation is aborted and an installed item is returned to downloaded. Every other
        /// state is simply set to available.
        /// </summary>
        private void InternalResetDownloads(object sender, KeyEventArgs args)
        {
            Logger.Debug("Keypress = " + args.ToString());

            try
            {
                if (args.KeyData == Keys.Delete)
                {
                    if(sender is DataGridView grid)
                    {
                        DataGridViewSelectedRowCollection selection = grid.SelectedRows;
                        // The grid has MultiSelect turned off, so the selection holds at most one
                        // row. When it holds none, the user is told to pick an entry first.
                        if (selection.Count == 0)
                        {
                            InfoMessage("Bitte wählen Sie zum zurücksetzen einen Eintrag aus der Liste aus.");
                            return;
                        }
                        foreach (DataGridViewRow row in selection)
                        {
                            DownloadItem downloadItem = row.DataBoundItem as DownloadItem;
                            // Available is the default target, so states not listed below, such as
                            // download error, blocked, install error or restart required, are
                            // simply set back to available.
                            var newState = DOWNLOAD_ITEM_STATE.STATE_AVAILABLE;
                            switch (downloadItem.State)
                            {
                                case DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD:
                                case DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING:
                                    _downloadManager.CancelDownload(downloadItem);
                                    _downloadManager.DeleteDownloadedFiles(downloadItem);
                                    break;
                                case DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED:
                                    _downloadManager.DeleteDownloadedFiles(downloadItem);
                                    break;
                                case DOWNLOAD_ITEM_STATE.STATE_INSTALLING:
                                    _downloadManager.InstallationManager.AbortInstallation();
                                    newState = DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED;
                                    break;
                                case DOWNLOAD_ITEM_STATE.STATE_INSTALLED:
                                    newState = DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED;
                                    break;
                            }
                            _downloadManager.SetState(downloadItem, newState);
                        }
                        // After the reset, the current rows are checked again. If any row now maps
                        // to the Install page, the parent UpdateForm is switched to that page;
                        // otherwise it is switched to the Download page.
                        var anyItemOnInstallPage = false;
                        // walk thru all remaining items and check if any of them is on the install page (skip all others)
                        foreach (DataGridViewRow row in _updatesGrid.Rows)
                        {
                            DownloadItem downloadItem = row.DataBoundItem as DownloadItem;
                            if(UpdatePage.Install == MapStateToPage(downloadItem.State))
                            {
                                anyItemOnInstallPage = true;

                                UpdateForm updateForm = ParentForm as UpdateForm;
                                // When the control is not hosted in an UpdateForm, the page switch
                                // is skipped, but the loop still ends because an install-page item
                                // was found.
                                if (null == updateForm) { break; }
                                updateForm.SelectPage((int)UpdatePage.Install);
                                break;
                            }

                        }
                        if (false == anyItemOnInstallPage) { 
                            // we seem to have no more items to be installed - and possibly none to be downloaded, switch to first page
                            UpdateForm updateForm = ParentForm as UpdateForm;
                            updateForm?.SelectPage((int)UpdatePage.Download);
                        }
                        
                        // Rebuilds the rows from the manager so that items whose state now belongs
                        // to another page leave the current list.
                        ReloadDataInGrid();

                        // Marks the Delete key as handled so the grid does not process it further.
                        args.Handled = true;
                        grid.EndEdit();

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Event occurs, when the control is added to the form and is now to be initialized
        /// - method init should have been initialized before!
        /// fills the downloadManager-Items
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Without Init there is nothing to show, so the grid stays empty.
            if (null == _downloadManager) { return; }

            ReloadDataInGrid();
        }

        /// <summary>
        /// Queues InternalUpdateInstallationFinished on the UI thread with BeginInvoke when called
        /// from another thread. Otherwise it runs it directly.
        /// </summary>
        private void InstallationFinished(object sender, InstallationFinishedEventArgs e)
        {
            if (IsDisposed) return;
            if (this.InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action(() => { InternalUpdateInstallationFinished(e); }));
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Exception while invoking action _UpdateInstallationFinished");
                }
            }
            else
            {
                InternalUpdateInstallationFinished(e);
            }
        }

        /// <summary>
        /// Always queues the reload with BeginInvoke, and only once a window handle exists. Before
        /// that it does nothing, and OnLoad's own reload covers that case.
        /// </summary>
        private void UpdatesAvailable(object sender, UpdatesAvailableEventArgs e)
        {
            if (IsDisposed) return;
            try
            {
                if (IsHandleCreated) { BeginInvoke(new Action(InternalUpdatesAvailable)); }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in InternalUpdatesAvailable");
            }
        }

        private void InternalUpdatesAvailable()
        {
            ReloadDataInGrid();
        }

        /// <summary>
        /// Uses Invoke rather than BeginInvoke, so the raising thread waits until the UI thread has
        /// cleared the item's progress.
        /// </summary>
        private void DownloadError(object sender, DownloadErrorEventArgs e)
        {
            if (IsDisposed) return;
            if (this.InvokeRequired)
            {
                try
                {
                    Invoke(new Action(() => { InternalDownloadError(e); }));
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Exception while invoking action InternalDownloadError");
                }
            }
            else
            {
                InternalDownloadError(e);
            }
        }

        /// <summary>
        /// A percentage of -1 removes the item's stored progress, so its state cell shows the plain
        /// label again. An event without an item is ignored.
        /// </summary>
        private void InternalDownloadError(DownloadErrorEventArgs e)
        {
            try
            {
                IDownloadItem item = e.DownloadItem;
                if (null == item) { return; }
                InternalSetItemProgress(item, -1);
            }
            catch (Exception ex)
            {
                InfoMessage("Es trat ein Fehler bei InternalSetItemProgress auf. " + ex.Message);
                Logger.Error("Es trat ein Fehler bei InternalSetItemProgress auf. " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the item's progress and shows an error dialog only when the installation neither
        /// succeeded nor was cancelled.
        /// </summary>
        private void InternalUpdateInstallationFinished(InstallationFinishedEventArgs e)
        {
            if (IsDisposed) return;
            try
            {
                var item = e?.Item;
                if (null == item) { return; }
                InternalSetItemProgress(item, -1);
                if (!e.Succeeded && !e.Canceled) { Error.ShowError(this, e.ErrorMessage); }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Queues the progress update with BeginInvoke, and only once a window handle exists. The
        /// action text is not used.
        /// </summary>
        private void InstallationManager_InstallationProgress(IDownloadItem item, int installationPercentage, string action)
        {
            if (IsDisposed) return;

            try
            {
                if (IsHandleCreated) { BeginInvoke(new Action(() => { InternalSetItemProgress(item, installationPercentage); })); }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in InstallationProgress");
            }
        }

        /// <summary>
        /// Both public actions act on the rows whose checkbox is ticked, not on the highlighted
        /// row.
        /// </summary>
        public void DownloadSelectedItems()
        {
            var selectedItems = GetSelectedItems();
            DownloadList(selectedItems);
        }

        public void InstallSelectedItems()
        {
            var selectedItems = GetSelectedItems();
            Install(selectedItems);
        }

        /// <summary>
        /// Collects the bound item of each row whose selection checkbox is true. A null or non-bool
        /// cell value counts as unticked.
        /// </summary>
        private List<IDownloadItem> GetSelectedItems()
        {
            var selection = new List<IDownloadItem>();

            foreach (DataGridViewRow row in _updatesGrid.Rows)
            {
                var isChecked = (row.Cells[_selectionColName].Value as bool?) ?? false;

                if (isChecked)
                {
                    selection.Add(row.DataBoundItem as DownloadItem);
                }
            }

            return selection;
        }

        /// <summary>
        /// Picks the text shown below the grid, checked in this order: error text, then blocked
        /// update, blocked by admin, blocked by DB migration, and finally the item's own
        /// description. The first one that applies wins.
        /// </summary>
        private static string GetItemDescription(IDownloadItem item)
        {
            string description;
            if (!String.IsNullOrEmpty(item.ErrorText))
            {
                description = item.ErrorText;
            }
            else if (item.BlockedUpdate)
            {
                description = String.Format(CultureInfo.CurrentCulture, Resources.BlockedUpdatesMessage);
            }
            else if (item.BlockedByAdmin)
            {
                description = String.Format(CultureInfo.CurrentCulture, Resources.BlockedByAdminMessage);
            }
            else if (item.BlockedByDBMigration)
            {
                description = String.Format(CultureInfo.CurrentCulture, Resources.BlockedByDBMigration);
            }
            else
            {
                description = item.Description;
            }
            return description;
        }

        /// <summary>
        /// Checks, in order, that the selection is not empty, that no installation is running, and
        /// that an internet connection exists. The first check that fails shows a message and stops
        /// the download. A null selection passes the first check.
        /// </summary>
        private bool IsDownloadPossible(ICollection<IDownloadItem> selectedItems)
        {
            if (selectedItems != null && selectedItems.Count == 0)
            {
                InfoMessage("Bitte wählen Sie einen Eintrag aus der Liste aus, um diesen aus dem Internet herunter zu laden.");
                return false;
            }
            if (_downloadManager.InstallationManager.IsInstallationInProgress())
            {
                InfoMessage("Es wird ein Update installiert.\nBitte warten Sie, bis diese Installation beendet ist und wiederholen Sie diese Aktion erneut.");
                return false;
            }

            if (!INetStateChecker.CheckInternetConnection())
            {
                MessageBoxNoInternet.Show();

                return false;
            }
            return true;
        }
        /// <summary>
        /// Keeps only the items that may be downloaded and asks or informs the user about each of
        /// the others, one message per item. Blocked updates are skipped first. Available items
        /// must pass the online registration check. Downloaded items need a Yes to be downloaded
        /// again. Items that are downloading or installed are skipped. Marked and failed items pass
        /// through. Any other state, such as installing or restart required, is refused.
        /// </summary>
        private ICollection<IDownloadItem> FilterForDownloadableItems(ICollection<IDownloadItem> selectedItems)
        {
            var items = new List<IDownloadItem>();

            foreach (var item in selectedItems)
            {
                if (item.BlockedUpdate)
                {
                    InfoMessage(GetItemDescription(item));
                    continue;
                }

                var name = item.Name;

                switch (item.State)
                {
                    case DOWNLOAD_ITEM_STATE.STATE_AVAILABLE:
                        var registrationChecker = new OnlineRegistrationChecker();
                        if (!registrationChecker.CanProceed(item))
                        {
                            continue;
                        }

                        break;
                    case DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED:

                        var result = MessageBox.Show(
                            "Der Eintrag " + name + " wurde bereits heruntergeladen." + "\n" +
                            "Wollen Sie ihn nochmal herunter laden?",
                            ConfigManager.Instance.LISA,
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question);

                        if (result != DialogResult.Yes)
                        {
                            continue;
                        }

                        break;
                    case DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING:
                        InfoMessage("Der Eintrag " + name + " wird bereits heruntergeladen.");
                        continue;
                    case DOWNLOAD_ITEM_STATE.STATE_INSTALLED:
                        InfoMessage("Der Eintrag " + name + " ist bereits installiert.");
                        continue;
                    case DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD:
                    case DOWNLOAD_ITEM_STATE.STATE_DOWNLOAD_ERROR:
                        break;
                    default:
                        InfoMessage(string.Format("Der Eintrag {0} hat den Status {1} und kann nicht geladen werden.", name, item.State));
                        continue;
                }

                // Download takes only available items: a repeated or retried download starts
                // from there; marked items are already on their way.
                if (item.State != DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD)
                {
                    // For example, a failed download or a confirmed re-download is set back to
                    // available before it is added. A marked item keeps its state.
                    _downloadManager.SetState(item, DOWNLOAD_ITEM_STATE.STATE_AVAILABLE);
                }
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Validates the preconditions, filters the selection, and hands only the surviving items
        /// to the manager. When nothing survives, no download is started.
        /// </summary>
        private void DownloadList(ICollection<IDownloadItem> selectedItems)
        {
            if (!IsDownloadPossible(selectedItems))
            {
                return;
            }
            var items = FilterForDownloadableItems(selectedItems);

            if (items.Count > 0)
            {
                Logger.Debug("Download following Items: " + Util.PrintAllR(items));

                _downloadManager.Download(items, new ContextMode(this));

            }
        }

        /// <summary>
        /// Combines the states shown on a page into one bitwise-or value, which
        /// GetDownloadItemCount receives as a mask. This must stay consistent with MapStateToPage.
        /// An unknown page yields None.
        /// </summary>
        public static DOWNLOAD_ITEM_STATE MapPageToStates(UpdatePage page)
        {
            switch (page)
            {
                case UpdatePage.Download:
                    return DOWNLOAD_ITEM_STATE.STATE_AVAILABLE |
                           DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD |
                           DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING |
                           DOWNLOAD_ITEM_STATE.STATE_DOWNLOAD_ERROR |
                           DOWNLOAD_ITEM_STATE.STATE_BLOCKED;
                case UpdatePage.Install:
                    return DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED |
                           DOWNLOAD_ITEM_STATE.STATE_INSTALLING |
                           DOWNLOAD_ITEM_STATE.STATE_INSTALL_ERROR;
                case UpdatePage.Report:
                    return DOWNLOAD_ITEM_STATE.STATE_INSTALLED |
                           DOWNLOAD_ITEM_STATE.STATE_RESTART_REQUIRED;

                default:
                    return DOWNLOAD_ITEM_STATE.None;
            }
        }
        /// <summary>
        /// The reverse mapping for a single state. Installed, restart required and any other value,
        /// including combined or unknown ones, fall to the Report page.
        /// </summary>
        private static UpdatePage MapStateToPage(DOWNLOAD_ITEM_STATE state)
        {
            switch (state)
            {
                case DOWNLOAD_ITEM_STATE.STATE_AVAILABLE:
                case DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD:
                case DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING:
                case DOWNLOAD_ITEM_STATE.STATE_DOWNLOAD_ERROR:
                case DOWNLOAD_ITEM_STATE.STATE_BLOCKED:
                    return UpdatePage.Download;

                case DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED:
                case DOWNLOAD_ITEM_STATE.STATE_INSTALLING:
                case DOWNLOAD_ITEM_STATE.STATE_INSTALL_ERROR:
                    return UpdatePage.Install;

                default:
                    return UpdatePage.Report;
            }
        }

        /// <summary>
        /// Returns the first page, in ascending enum value order, that has at least one item. When
        /// there is no manager, when no page has items, or when the count throws, it falls back to
        /// the Download page.
        /// </summary>
        public UpdatePage GetPreferredPage()
        {
            try
            {
                if (_downloadManager != null)
                {
                    foreach (UpdatePage page in Enum.GetValues(typeof(UpdatePage)))
                    {
                        if (_downloadManager.GetDownloadItemCount(MapPageToStates(page)) != 0)
                        {
                            return page;
                        }
                    }
                }
                    
            }
            catch (Exception e)
            {
                Logger.Warn("Could not find preferred page: " + e.Message);
            }
            return UpdatePage.Download;
        }

        /// <summary>
        /// Installs the ticked items, but only while the manager's ManualOrAutomatic mutex can be
        /// taken without waiting. The mutex is released in the finally block on every path,
        /// including the early returns. If it is held elsewhere, the user is told that an update
        /// search is running.
        /// </summary>
        private void Install(ICollection<IDownloadItem> selectedDownloadsToInstall)
        {
            Logger.Debug("Enter: InstallList,  PARAM: " + Util.PrintAllR(selectedDownloadsToInstall));
            if (selectedDownloadsToInstall != null && selectedDownloadsToInstall.Count == 0)
            {
                InfoMessage("Es wurden keine Updates zur Installation ausgewählt.");
                return;
            }

            bool mutexAvailable;
            try
            {
                // WaitOne(0) returns at once instead of blocking the UI thread.
                mutexAvailable = _downloadManager.ManualOrAutomatic.WaitOne(0);
            }
            catch (AbandonedMutexException ex)
            {
                // An abandoned mutex still passes ownership to this thread, so installation
                // continues and the condition is only logged.
                mutexAvailable = true;
                Logger.Error(ex.ToString());
            }

            if (mutexAvailable)
            {
                try
                {
                    if (_downloadManager.IsDownloading)
                    {
                        InfoMessage("Es wird gerade ein Update heruntergeladen.\nBitte warten Sie, bis diese Aktion beendet ist.");
                        return;
                    }
                    if (_downloadManager.InstallationManager.IsInstallationInProgress())
                    {
                        InfoMessage("Es wird bereits ein Update installiert.\nBitte warten Sie, bis diese Installation beendet ist.");
                        return;
                    }

                    // filter only downloaded or failed installations that are not blocked
                    // (STATE_INSTALL_ERROR can happen if installer needs to rebooot first!)
                    var items = selectedDownloadsToInstall
                        .Where(x => (x.State == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED
                            || x.State == DOWNLOAD_ITEM_STATE.STATE_INSTALL_ERROR)
                        && (x.BlockedByAdmin == false && x.BlockedByDBMigration == false)
                        ).ToList();

                    // Before installing, each item's unpacked folder (for zip items) or file (for
                    // other items) must exist. A missing one stops the whole installation with a
                    // message asking for a new download.
                    foreach (var item in items)
                    {
                        try
                        {
                            if (item.IsZip)
                            {
                                if (!Directory.Exists(item.UnzipFolder))
                                {
                                    var msg = "Die Installation kann nicht ausgeführt werden, weil der entpackte Ordner '" + item.UnzipFolder + "'" +
                                              " nicht gefunden werden kann. Bitte laden Sie dieses Update erneut herunter.";
                                    Logger.Debug("Error.InfoMessage with this message: " + msg + " ");
                                    Error.InfoMessage(msg);
                                    return;
                                }
                            }
                            else if (!File.Exists(item.FullName))
                            {
                                var msg = "Die Datei " + item.FullName + " existiert nicht. " +
                                          "Bitte laden Sie dieses Update erneut herunter.";
                                Logger.Debug("Error.InfoMessage with this message: " + msg + " ");
                                Error.InfoMessage(msg);
                                return;
                            }

                            // The program to wait for is WaitForExit when it is set, otherwise
                            // CloseApp.
                            var waitText = string.IsNullOrEmpty(item.WaitForExit) ? item.CloseApp : item.WaitForExit;

                            // The result object is passed to the running-program check, and its
                            // display name and window title are read afterwards. A fresh object is
                            // created before each new check.
                            var runningProgram = new ProcessDisplayNameResult();
                            // The prompt repeats while the program is still running. OK checks
                            // again, and Cancel abandons the whole installation, not just this
                            // item.
                            while (_downloadManager.InstallationManager.IsProgramRunning(waitText, runningProgram))
                            {
                                var runningProcesses = new RunningProcessesResult(runningProgram.ProcessDisplayName, runningProgram.WindowTitleFound);
                                var message = runningProcesses.RunningProcessesMessage;

                                if (MessageBox.Show(this, message, ConfigManager.Instance.LISA,
                                        MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                                {
                                    return;
                                }
                                runningProgram = new ProcessDisplayNameResult();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception inside one item's checks is shown, and the loop moves
                            // on to the next item. The item stays in the list handed to
                            // InstallUpdates.
                            MessageBox.Show("Es trat ein Fehler beim Installieren von <" + item.Name + "> auf.\n" + ex.Message + "\n");
                        }
                    }
                    _downloadManager.InstallationManager.InstallUpdates(items, true);
                }
                finally
                {
                    _downloadManager.ManualOrAutomatic.ReleaseMutex();
                }
            }
            else
            {
                Error.InfoMessage(
                    ParentForm,
                    "Es wird gerade nach Updates gesucht.\nBitte warten Sie, bis diese Aktion beendet ist.");
            }
        }
        #region DownloadManagerEvents

        /// <summary>
        /// Uses Invoke, so the thread reporting download progress waits for the UI update. A failed
        /// invoke, for example during shutdown, is only logged.
        /// </summary>
        private void DownloadModified(object sender, DownloadModifiedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                try
                {
                    Invoke(new Action(() => { InternalSetItemProgress(e); }));
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Exception while invoking action InternalSetItemProgress");
                }
            }
            else
            {
                InternalSetItemProgress(e);
            }
        }

        /// <summary>
        /// The 100 percent report comes before the item is marked downloaded; dropping its
        /// percentage afterwards repaints the row with the new state.
        /// </summary>
        private void DownloadAndUnzipCompleted(object sender, DownloadCompleteEventArgs e)
        {
            if (IsDisposed) return;
            try
            {
                if (IsHandleCreated) { BeginInvoke(new Action(() => { InternalSetItemProgress(e.DownloadItem, -1); })); }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in DownloadAndUnzipCompleted");
            }
        }

        /// <summary>
        /// Reads the percentage from the event and forwards it. An event without an item is
        /// ignored, and any failure is reported through Error.ErrorException with its last argument
        /// false.
        /// </summary>
        private void InternalSetItemProgress(DownloadModifiedEventArgs e)
        {
            try
            {
                var percent = e.PercentTransferred;
                IDownloadItem downloadItem = e.DownloadItem;
                if (null == downloadItem) { return; }
                InternalSetItemProgress(downloadItem, percent);
            }
            catch (Exception ex)
            {
                Error.ErrorException(
                    "Es ist ein Fehler beim Bearbeiten des Download-Fortschritts aufgetreten:",
                    ex,
                    false);
            }
        }

        /// <summary>
        /// Stores a progress value and repaints the grid. For example, reports of 42 then 42
        /// repaint once, because the repeated value returns early and skips both Invalidate and
        /// Refresh. A following 43 repaints again. A value of -1 always removes the entry and
        /// repaints.
        /// </summary>
        private void InternalSetItemProgress(IDownloadItem item, int percent)
        {
            try
            {
                Logger.Debug(CultureInfo.InvariantCulture, "Item={0}, Percent={1}", item.Name, percent);
                if (percent == -1)
                {
                    _percentages.Remove(item);
                }
                else
                {
                    int oldPercent;
                    if (_percentages.TryGetValue(item, out oldPercent) && oldPercent == percent)
                    {
                        return;
                    }

                    _percentages[item] = percent;
                }


                _updatesGrid.Invalidate();
            }
            catch (Exception e)
            {
                Logger.Error("Error during setting the progress: " + e.Message);
            }
            // Refresh sits outside the try, so it also runs after a logged failure in the
            // bookkeeping above.
            _updatesGrid.Refresh();
        }
        #endregion

        /// <summary>
        /// Thread-safe entry point for switching pages. Calls from other threads wait on Invoke
        /// until the page has been switched.
        /// </summary>
        public void SetPage(int page)
        {
            if (IsDisposed)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                try
                {
                    Invoke(new Action(() => { InternalSetPage(page); }));
                }
                catch (Exception e)
                {
                    Logger.Error("Error during setting page: " + e.Message);
                }
            }
            else
            {
                InternalSetPage(page);
            }
        }

        /// <summary>
        /// A value outside 0 to 2, or equal to the current page, leaves both the page and the rows
        /// unchanged.
        /// </summary>
        private void InternalSetPage(int page)
        {
            if (page >= 0 && page <= 2 && page != (int)_activePage)
            {
                _activePage = (UpdatePage)page;
                ReloadDataInGrid();
            }
        }

        /// <summary>
        /// Clears all bound rows and refills them from the manager's full item list. On the Report
        /// page the checkbox column is hidden, because nothing can be selected for an action there.
        /// </summary>
        private void ReloadDataInGrid()
        {
            if (_downloadManager == null)
            {
                return;
            }
            var downloadItems = _downloadManager.GetDownloadItems();
            _updateSource.Clear();
            FillGrid(downloadItems);

            _selectionCol.Visible = !(_activePage == UpdatePage.Report);
        }

        /// <summary>
        /// The column bindings are set again here before the rows are added. Only items whose state
        /// maps to the active page are bound, and every reload ends by pre-ticking the rows.
        /// </summary>
        private void FillGrid(IEnumerable<IDownloadItem> downloadItems)
        {
            if (_downloadManager == null)
            {
                return;
            }

            _titleCol.DataPropertyName = "Name";
            _sizeCol.DataPropertyName = "Size";
            _dateCol.DataPropertyName = "DateVer";
            _stateCol.DataPropertyName = "State";

            foreach (var item in downloadItems)
            {
                if (MapStateToPage(item.State) == _activePage)
                {
                    _updateSource.Add(item);
                }
            }

            PreselectAllItems();
        }

        /// <summary>
        /// Ticks every row that is not blocked, not blocked by admin and not blocked by DB
        /// migration. It never unticks a row, and it clears each row's highlight, so the
        /// description falls back to the first row.
        /// </summary>
        public void PreselectAllItems()
        {
            foreach (DataGridViewRow row in _updatesGrid.Rows)
            {
                DownloadItem downloadItem = _updatesGrid.Rows[row.Index].DataBoundItem as DownloadItem;

                if (downloadItem.State != DOWNLOAD_ITEM_STATE.STATE_BLOCKED
                    && downloadItem.BlockedByAdmin == false
                    && downloadItem.BlockedByDBMigration == false)
                {
                    row.Cells[_selectionCol.Name].Value = true;
                }

                row.Selected = false;
            }
        }

        /// <summary>
        /// The labels for downloading and installing end in a colon, because cell formatting
        /// appends the percentage to them. An unlisted state shows an empty cell.
        /// </summary>
        private static string GetReadableState(DOWNLOAD_ITEM_STATE state)
        {
            switch (state)
            {
                case DOWNLOAD_ITEM_STATE.STATE_BLOCKED:
                    return "Gesperrt";
                case DOWNLOAD_ITEM_STATE.STATE_AVAILABLE:
                    return "Verfügbar";
                case DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD:
                    return "Zum Herunterladen markiert";
                case DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING:
                    return "Lade herunter:";
                case DOWNLOAD_ITEM_STATE.STATE_DOWNLOAD_ERROR:
                    return "Fehler beim Herunterladen";
                case DOWNLOAD_ITEM_STATE.STATE_INSTALL_ERROR:
                    return "Fehler bei der Installation";
                case DOWNLOAD_ITEM_STATE.STATE_DOWNLOADED:
                    return "Heruntergeladen";
                case DOWNLOAD_ITEM_STATE.STATE_INSTALLING:
                    return "Installiere:";
                case DOWNLOAD_ITEM_STATE.STATE_INSTALLED:
                    return "Installiert";
                case DOWNLOAD_ITEM_STATE.STATE_RESTART_REQUIRED:
                    return "Neustart erforderlich";
                default:
                    return string.Empty;
            }
        }

        #region Events

        /// <summary>
        /// Shows the message with the parent form as owner.
        /// </summary>
        private void InfoMessage(string message)
        {
            Error.InfoMessage(ParentForm, message);
        }

        /// <summary>
        /// Shows the description of the highlighted row, or of the first row when none is
        /// highlighted. The text is red when the item is blocked in any way or has error text. An
        /// empty grid clears the text.
        /// </summary>
        private void UpdatesGrid_SelectionChanged(object sender, EventArgs e)
        {
            if (_updatesGrid.Rows.Count > 0)
            {
                DownloadItem downloadItem = _updatesGrid.Rows[0].DataBoundItem as DownloadItem;
                if (_updatesGrid.SelectedRows.Count > 0)
                {
                    downloadItem = _updatesGrid.SelectedRows[0].DataBoundItem as DownloadItem;
                }
                bool messageRequiresRedColor = downloadItem != null && (downloadItem.BlockedUpdate || downloadItem.BlockedByAdmin || downloadItem.BlockedByDBMigration || !String.IsNullOrEmpty(downloadItem.ErrorText));
                _description.ForeColor = messageRequiresRedColor ? Color.Red : Color.Black;
                _description.Text = downloadItem != null ? GetItemDescription(downloadItem) : string.Empty;
            }
            else
            {
                _description.Text = string.Empty;
            }
        }

        /// <summary>
        /// Formats the displayed cell values by column name without changing the bound data.
        /// </summary>
        private void UpdatesGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (null == e)
            {
                return;
            }

            if (_updatesGrid.Columns[e.ColumnIndex].Name == _sizeColName)
            {
                var value = e.Value;
                if (value is int)
                {
                    var size = (int)value;
                    // The size is divided by 1024 and shown with one decimal, so 2048 is shown as
                    // 2.0 MB, using the current culture's decimal separator. Non-integer values
                    // are shown unchanged.
                    e.Value = string.Format("{0:0.0} MB", size / 1024.0);
                }
            }
            else if (_updatesGrid.Columns[e.ColumnIndex].Name == _dateColName)
            {
                string date = string.Empty;
                var value = e.Value;

                // Only an integer of exactly eight digits, read as yyyyMMdd, is shown as
                // dd.MM.yyyy. Any other value leaves the cell empty.
                if (value is int)
                {
                    int v = (int)value;
                    string s = v.ToString();
                    if (!string.IsNullOrEmpty(s) && new Regex(@"^\d{8}$").IsMatch(s))
                    {
                        DateTime dt;
                        DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out dt);
                        date = dt.ToString("dd.MM.yyyy");
                    }
                }

                e.Value = date;
            }
            else if (_updatesGrid.Columns[e.ColumnIndex].Name == _stateColName)
            {
                var value = e.Value;
                if (value is DOWNLOAD_ITEM_STATE)
                {
                    DOWNLOAD_ITEM_STATE state = (DOWNLOAD_ITEM_STATE)value;
                    DownloadItem downloadItem = _updatesGrid.Rows[e.RowIndex].DataBoundItem as DownloadItem;
                    string stateString = GetReadableState(state);

                    // On the Install page, rows blocked by admin or by DB migration get a
                    // read-only checkbox and gray colors, so they cannot be ticked for
                    // installation.
                    if (_activePage == UpdatePage.Install)
                    {
                        if (downloadItem.BlockedByAdmin || downloadItem.BlockedByDBMigration)
                        {
                            _updatesGrid.Rows[e.RowIndex].Cells[_selectionCol.Name].ReadOnly = true;
                            _updatesGrid.Rows[e.RowIndex].DefaultCellStyle = new DataGridViewCellStyle
                            {
                                ForeColor = Color.Gray,
                                BackColor = Color.LightGray
                            };
                        }
                    }

                    // Downloading and installing rows show the stored percentage when there is
                    // one. For example, a downloading item at 42 shows "Lade herunter: 42%".
                    if (state == DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING || state == DOWNLOAD_ITEM_STATE.STATE_INSTALLING)
                    {
                        int percent;
                        if (downloadItem != null && _percentages.TryGetValue(downloadItem, out percent))
                        {
                            e.Value = string.Format("{0} {1}%", stateString, percent);
                        }
                        else
                        {
                            e.Value = stateString;
                        }
                    }
                    else
                    {
                        e.Value = stateString;
                    }
                }
            }
        }
        #endregion

        #region Designer code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView _updatesGrid;
        /// <summary>
        /// The binding source the grid shows. It is typed to DownloadItem, which is why rows'
        /// DataBoundItem values are cast to DownloadItem throughout the class.
        /// </summary>
        private System.Windows.Forms.BindingSource _updateSource;
        private System.Data.DataSet _dsUpdateList;
        private System.Windows.Forms.DataGridViewCheckBoxColumn _selectionCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn _titleCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn _dateCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn _sizeCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn _stateCol;
        private System.Windows.Forms.TextBox _description;
        private System.Windows.Forms.Panel _descriptionPanel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Column auto-generation is off, so only the five declared columns appear. Single full-row
        /// selection means SelectedRows holds at most one row, and the CellFormatting and
        /// SelectionChanged handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._description = new System.Windows.Forms.TextBox();
            this._descriptionPanel = new System.Windows.Forms.Panel();
            this._updatesGrid = new System.Windows.Forms.DataGridView();
            this._selectionCol = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this._titleCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._dateCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._sizeCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._stateCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._updateSource = new System.Windows.Forms.BindingSource(this.components);
            this._dsUpdateList = new System.Data.DataSet();
            this._descriptionPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._updatesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._updateSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsUpdateList)).BeginInit();
            this.SuspendLayout();
            //
            // _description
            //
            this._description.BackColor = System.Drawing.Color.White;
            this._description.Dock = System.Windows.Forms.DockStyle.Fill;
            this._description.Location = new System.Drawing.Point(0, 0);
            this._description.Multiline = true;
            this._description.Name = "_description";
            this._description.ReadOnly = true;
            this._description.Size = new System.Drawing.Size(651, 150);
            this._description.TabIndex = 4;
            //
            // _descriptionPanel
            //
            this._descriptionPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._descriptionPanel.Controls.Add(this._description);
            this._descriptionPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._descriptionPanel.Location = new System.Drawing.Point(0, 227);
            this._descriptionPanel.Name = "_descriptionPanel";
            this._descriptionPanel.Size = new System.Drawing.Size(651, 150);
            this._descriptionPanel.TabIndex = 14;
            //
            // _updatesGrid
            //
            this._updatesGrid.AllowUserToAddRows = false;
            this._updatesGrid.AllowUserToDeleteRows = false;
            this._updatesGrid.AllowUserToResizeRows = false;
            this._updatesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._updatesGrid.AutoGenerateColumns = false;
            this._updatesGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._updatesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._updatesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                        this._selectionCol,
                        this._titleCol,
                        this._dateCol,
                        this._sizeCol,
                        this._stateCol});
            this._updateSource.DataSource = typeof(Tallatix.InternetUpdate.BL.DownloadItem);
            this._updatesGrid.DataSource = this._updateSource;
            this._updatesGrid.Location = new System.Drawing.Point(0, 0);
            this._updatesGrid.MultiSelect = false;
            this._updatesGrid.Name = "_updatesGrid";
            this._updatesGrid.RowHeadersVisible = false;
            this._updatesGrid.RowHeadersWidth = 51;
            this._updatesGrid.RowTemplate.Height = 28;
            this._updatesGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._updatesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._updatesGrid.Size = new System.Drawing.Size(651, 220);
            this._updatesGrid.TabIndex = 18;
            this._updatesGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.UpdatesGrid_CellFormatting);
            this._updatesGrid.SelectionChanged += new System.EventHandler(this.UpdatesGrid_SelectionChanged);
            //
            // _selectionCol
            //
            this._selectionCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._selectionCol.FillWeight = 20F;
            this._selectionCol.HeaderText = "";
            this._selectionCol.MinimumWidth = 30;
            this._selectionCol.Name = "_selectionCol";
            //
            // _titleCol
            //
            this._titleCol.FillWeight = 175F;
            this._titleCol.HeaderText = "Titel";
            this._titleCol.MinimumWidth = 6;
            this._titleCol.Name = "_titleCol";
            this._titleCol.DataPropertyName = "Name";
            this._titleCol.ReadOnly = true;
            //
            // _dateCol
            //
            this._dateCol.FillWeight = 33F;
            this._dateCol.HeaderText = "Datum";
            this._dateCol.MinimumWidth = 6;
            this._dateCol.Name = "_dateCol";
            this._dateCol.DataPropertyName = "DateVer";
            this._dateCol.ReadOnly = true;
            //
            // _sizeCol
            //
            this._sizeCol.FillWeight = 33F;
            this._sizeCol.HeaderText = "Größe";
            this._sizeCol.MinimumWidth = 6;
            this._sizeCol.Name = "_sizeCol";
            this._sizeCol.DataPropertyName = "Size";
            this._sizeCol.ReadOnly = true;
            //
            // _stateCol
            //
            this._stateCol.FillWeight = 68F;
            this._stateCol.HeaderText = "Status";
            this._stateCol.MinimumWidth = 6;
            this._stateCol.Name = "_stateCol";
            this._stateCol.DataPropertyName = "State";
            this._stateCol.ReadOnly = true;
            //
            // _dsUpdateList
            //
            this._dsUpdateList.DataSetName = "NewDataSet";
            //
            // UpdateControl
            //
            this.Controls.Add(this._updatesGrid);
            this.Controls.Add(this._descriptionPanel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "UpdateControl";
            this.Size = new System.Drawing.Size(651, 399);
            this._descriptionPanel.ResumeLayout(false);
            this._descriptionPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._updatesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._updateSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsUpdateList)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
