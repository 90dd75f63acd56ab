using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lannetra.Common.Log;
using Tallatix.Components.LxWebAccess;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using NLog;
using LogManager = NLog.LogManager;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Downloads one item at a time into a temp file, reports progress, then moves the result into
    /// place and unzips it.
    /// </summary>
    class PIADownloadThread : CancelableDownloadThread
    {
        #region Privates

        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion //Privates

        #region Structors

        public PIADownloadThread( ICollection<IDownloadItem> updates, DownloadManager manager, IContextMode manualMode)
            : base (updates, manager, manualMode)

        {
        }

        #endregion //Structors

        #region Overrides

        /// <summary>
        /// Errors other than thread abort are reported through OnDownloadError and not thrown, so
        /// the caller keeps going with the next item.
        /// </summary>
        protected override void DownloadSingleItem( DownloadItem item )
        {
            if ( _downloadManager == null )
            {
                logger.Warn("No DownloadManager found");
                return;
            }

            if (logger.IsTraceEnabled)
            {
                logger.Trace("Enter, PARAM: '" + Util.PrintR(item) + "'");
            }
            else
            {
                logger.Debug("Enter, downloadItem: '" + item.UniqID + "'");
            }

            try
            {
                //get file and write
                var tempFileName = LisaWebRequest.GetTempFileName(item.FullName);

                // The target folder is created first because the web request does not create
                // folders.
                if (!Directory.Exists(item.DownloadPath))
                {
                    logger.Debug($"DownloadPath for item '{item.UniqID}' does not exist");
                    Directory.CreateDirectory(item.DownloadPath);
                    logger.Debug("item.DownloadPath was created successfully");
                }

                // LxWebRequest does not create folders, this has to done in advance before the download from the internet, otherwise the download will fail
                logger.Info("PIADownloadThread: filename: " + tempFileName);
                    
                using (var webAccess = new Tallatix.Components.LxWebAccess.LxWebAccess())
                using (var session = webAccess.CreateSession(IntPtr.Zero, CreateSessionFlags.UseDefaultProxyConnection))
                using (var request = session.CreateWebRequest(item.Url, "GET"))
                {
                    logger.Debug("DownloadSingleItem -> Created WebRequest: " + item.Url + " ");
                    // Retries only on server-side status codes. Any other non-OK result throws and
                    // lands in the generic catch below.
                    var result = RetryPolicy.Execute(() =>
                                                     request.Execute()
                                                     // Execute might not only throw an Exception but also return an LxWebResult with an error code. 
                                                     // If the error produced by LxWebAccess is temporary, e.g. because of time our or overload then the download should be retried.
                                                     // Skipping retry and workaround of the LxWebServer leads to the total failure of the update.
                        );  
                        
                        

                    using( result )
                    {
                        ReadDataStream(item, result, tempFileName);
                        logger.Debug("DownloadSingleItem -> ReadDataStream finished with HttpStatusCode {0}", result.ResultCode);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // do not log ThreadAbortException,
                // just throw again to enable CancelableDownloadThread to react on the thread abortion
                throw;
            }
            catch (Exception e)
            {
                logger.Error("Der Download von '" + item.Name + "' war nicht erfolgreich.\n:" + e.Message);
                _downloadManager.OnDownloadError(new DownloadErrorEventArgs(item, e.Message));
            }
        }

        /// <summary>
        /// The remote stream is disposed in the finally block even when creating the temp file
        /// fails.
        /// </summary>
        private void ReadDataStream(DownloadItem item, ILxWebResult result, string tempFileName)
        {
            Stream stream = null;
            try
            {
                stream = result.DataStream;
                using (var tempFileStream = new FileStream(tempFileName, FileMode.Create))
                {
                    item.SetState(DOWNLOAD_ITEM_STATE.STATE_DOWNLOADING);

                    //find content length
                    ILxHttpHeaders headers = result.Headers;

                    var bytesTotal = 0;
                    try
                    {
                        // A missing or non-numeric Content-Length leaves bytesTotal at 0. The loop
                        // then reports progress after every chunk with a percent value taken from
                        // a zero total.
                        bytesTotal = int.Parse(headers["Content-Length"]);
                    }
                    catch (Exception)
                    {
                        // nop
                    }
                    Download(item, bytesTotal, stream, tempFileStream, tempFileName);
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Do the actual download loop
        /// </summary>
        /// <param name="item">Item to download</param>
        /// <param name="bytesTotal">Bytes total of item</param>
        /// <param name="stream">Remote Stream</param>
        /// <param name="tempFileStream">Local Stream</param>
        /// <param name="tempFileName">Filename of temproray file</param>
        private void Download(DownloadItem item, int bytesTotal, Stream stream, FileStream tempFileStream, string tempFileName)
        {
            int bytesRead = 0;
            DownloadModifiedEventArgs args = new DownloadModifiedEventArgs(item, 0);
            _downloadManager.OnDownloadModified(args);
            // Example: 1,000,000 bytes gives 10,000 bytes per percent, so progress is sent about
            // every three 4 KB reads. Files under 100 bytes give 0, which means an update after
            // every read.
            int bytesPerPercent = bytesTotal / 100;

            int bytesInStep = 0;

            //read from remote stream
            byte[] buffer = new byte[4096];
            while (true)
            {
                int len = stream.Read(buffer, 0, buffer.Length);

                //test abort condition
                if (item.Cancel != CancelMode.none)
                {
                    tempFileStream.Close();
                    if (item.Cancel != CancelMode.Exit)
                    {
                        //remove temporary file and abort progress
                        try
                        {
                            DownloadModifiedEventArgs eventArgs = new DownloadModifiedEventArgs(item, 0);
                            _downloadManager.OnDownloadModified(eventArgs);
                            File.Delete(tempFileName);
                        }
                        // ReSharper disable once EmptyGeneralCatchClause
                        catch (Exception)
                        {
                        }
                    }
                    // reset cancel
                    item.Cancel = CancelMode.none;
                    return;
                }

                //write to local temporary file
                if (len > 0)
                {
                    tempFileStream.Write(buffer, 0, len);
                    bytesInStep += len;
                }

                //end reached
                if (len <= 0)
                {
                    break;
                }

                // Bytes are counted into bytesRead only in whole steps. Any remainder below one
                // step at the end is never reported.
                if (bytesInStep >= bytesPerPercent)
                {
                    bytesRead += bytesInStep;
                    bytesInStep = 0;

                    int percent = DownloadManager.GetModifiedPercent(bytesRead, bytesTotal);
                    DownloadModifiedEventArgs eventArgs = new DownloadModifiedEventArgs(item, percent);
                    _downloadManager.OnDownloadModified(eventArgs);
                }
            }

            logger.Info("Closing response");
            //close streams
            tempFileStream.Close();

            //move temp. download to real file and delete temp. file
            LisaWebRequest.MoveDownloadedFile(tempFileName, item.FullName);

            //unzip and apply all changes to the downloaded registry
            _downloadManager.UnzipDownloadedFile(item);
            //END download
        }
        #endregion //Overrides
    }
}
