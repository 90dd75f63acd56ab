using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Tallatix.InternetUpdate.BL.ErrorHandling;

namespace Tallatix.InternetUpdate.BL
{
    using NLog;

    /// <summary>
    /// Base class for a LISA-integrated download background thread.
    /// </summary>
    public abstract class CancelableDownloadThread
    {
        /// <summary>
        /// Collection of DownloadItems that will be downloaded.
        /// </summary>
        private readonly ICollection<IDownloadItem> _updateItems;

        /// <summary>
        /// Instance of the Updatemanager
        /// </summary>
        protected DownloadManager _downloadManager;

        /// <summary>
        /// Manual mode is true if the dialog was opened by clicking on a menu/toolbar item, false if it was opened automatically at startup
        /// </summary>
        protected IContextMode _manualMode;

        /// <summary>
        /// Logger
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// List of currently downloading threads.
        /// </summary>
        private static readonly ICollection<Thread> _downloadThreadList = new List<Thread>();

        /// <summary>
        /// Download all available DownloadItems, when cancelled by the user, no new item will be downloaded, but the
        /// current one will not be cancelled.
        /// </summary>
        private void DownloadAllItems()
        {
            // Runs on the background thread started by Start. Errors other than aborts are
            // reported through Error.ShowErrorMessage and end the loop over items.
            try
            {
                // Every cancel flag is reset before the loop, so an earlier cancel does not skip
                // items in this run. A cancel set while running skips the items that have not
                // started yet.
                foreach (DownloadItem item in _updateItems)
                {
                    item.Cancel = CancelMode.none;
                }

                foreach (DownloadItem item in _updateItems)
                {
                    //mit Status Uptodate wird der File nicht mehr runtergeladen
                    if (item.State != DOWNLOAD_ITEM_STATE.STATE_MARKED_FOR_DOWNLOAD || item.Cancel != CancelMode.none)
                    {
                        continue;
                    }

                    // Url must be an absolute URI, otherwise the constructor throws and the
                    // remaining items are skipped.
                    var uri = new Uri(item.Url);

                    if (uri.Scheme == "file")
                    {
                        // Local or share sources are copied, overwriting any earlier file, and
                        // unpacked right away. Other schemes go to the subclass.
                        File.Copy(item.Url, item.FullName, true);
                        _downloadManager.UnzipDownloadedFile(item);
                    }
                    else
                    {
                        this.DownloadSingleItem(item);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Rethrown so an abort from AbortAllThreads is not reported as a download error.
                throw;
            }
            catch (Exception exception)
            {
                Error.ShowErrorMessage(ErrorCode.PiaDownloadThreadError, "Beim Herunterladen ist eine Fehler aufgetreten:" + exception.Message, "Thread:" + Thread.CurrentThread.Name + "\n");
            }
        }

        /// <summary>
        /// Abstract method for the downloading.
        /// </summary>
        /// <param name="item">DownloadItem to be downloaded</param>
        protected abstract void DownloadSingleItem(DownloadItem item);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="updates"></param>
        /// <param name="manager"></param>
        /// <param name="manualMode"></param>
        public CancelableDownloadThread(ICollection<IDownloadItem> updates, DownloadManager manager, IContextMode manualMode)
        {
            _updateItems = updates;
            _downloadManager = manager;
            _manualMode = manualMode;
        }

        /// <summary>
        /// Start the download.
        /// </summary>
        public void Start()
        {
            logger.Info("LISA-Integrated download-thread started ...");
            var newThread = new Thread(DownloadAllItems);
            newThread.IsBackground = true;
            // The count is read outside the lock, so threads started at the same time can get the
            // same name.
            newThread.Name = "CancelableDownloadThread" + _downloadThreadList.Count;
            lock (_downloadThreadList)
            {
                _downloadThreadList.Add(newThread);
            }
            // The thread is registered before it starts, so AbortAllThreads can reach it as soon
            // as it runs.
            newThread.Start();
        }

        /// <summary>
        /// Abort all currently running threads.
        /// </summary>
        public static void AbortAllThreads()
        {
            // Threads that have already finished are only dropped from the list. After Clear,
            // threads that are still running are no longer tracked.
            lock (_downloadThreadList)
            {
                foreach (Thread thread in _downloadThreadList)
                {
                    if (thread.IsAlive)
                    {
                        thread.Abort();
                    }
                }
                //references on download threads are no longer needed, clear actual set of download threads
                _downloadThreadList.Clear();
            }
        }
    }
}
