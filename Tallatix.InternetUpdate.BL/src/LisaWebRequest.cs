/*
 * Wraps one web request from the configured WebAccess for a single URL: headers may be added
 * before ExecuteRequest, which sends the request once and keeps the response stream; GetHeader and
 * WriteToFile then read from that response. Close releases the stream, the result and the request
 * in that order and may be called repeatedly.
 */
using System;
using System.IO;
using Lannetra.Common.Log;
using Tallatix.Components.LxWebAccess;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using NLog;
using LogManager = NLog.LogManager;

namespace Tallatix.InternetUpdate.BL
{
    public class LisaWebRequest : IDisposable
    {
        #region statics

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static LisaWebRequest Create(string url, IContextMode manualMode)
        {
            return new LisaWebRequest(url, manualMode);
        }

        /// <summary>
        /// When ConfigManager has no WebAccess, the request stays null, so AddHeader does nothing.
        /// </summary>
        private LisaWebRequest(string url, IContextMode manualMode)
        {
            _url = url;

            WebAccess webAccess = ConfigManager.Instance.WebAccess;
            if (webAccess == null)
            {
                logger.Error("Kein Web-Acess Object vorhanden");
                return;
            }

            this._request = webAccess.GetRequest(manualMode,url);
        }

        #endregion //statics

        #region members
        private readonly string _url;
        private ILxWebRequest _request;
        private ILxWebResult _result;
        private Stream _stream;
        #endregion //members

        #region publics

        /// <summary>
        /// Only 200 OK is accepted; any other status throws LxWebException carrying that status,
        /// and no retry is made here.
        /// </summary>
        public void ExecuteRequest()
        {
            this._result = _request.Execute();
            var status = _result.ResultCode;
            if (status != System.Net.HttpStatusCode.OK)
            {
                var message = "Error getting file from Amazon - " + this._url;
                logger.Info("Fehler beim LxWebRequest " + message);
                throw new LxWebException(status, message);
            }
            this._stream = _result.DataStream;
        }

        public static string GetTempFileName(string fullName)
        {
            if (fullName == null)
            {
                throw new ArgumentNullException("fullName", "GetTempFileName parameter must not be null");
            }
            // Appends ".tmp" to the full name, e.g. "C:\Data\a.ldc" becomes "C:\Data\a.ldc.tmp".
            return fullName + ".tmp";
        }

        public string GetHeader(string key)
        {
            if (_result != null)
            {
                // Returns an empty string until ExecuteRequest has produced a result.
                return _result.Headers[key];
            }
            return "";
        }

        public void AddHeader(string key, string value)
        {
            if (_request != null)
            {
                _request.Headers[key] = value;
            }
        }

        public void WriteToFile(string fileName)
        {
            // Does nothing unless ExecuteRequest has succeeded and stored a stream.
            if (_stream != null)
            {
                var tempFileName = GetTempFileName(fileName);
                try
                {
                    using (var tempFileStream = new FileStream(tempFileName, FileMode.Create))
                    {
                        _stream.CopyTo(tempFileStream);
                    }
                    // The move happens only after the whole copy, so an existing target stays
                    // untouched when copying fails partway.
                    MoveDownloadedFile(tempFileName, fileName);
                }
                catch (Exception)
                {
                    try
                    {
                        if (File.Exists(tempFileName))
                        {
                            File.Delete(tempFileName);
                        }
                    }
                    catch (Exception e)  
                    {
                        // A non-critical failure while deleting the temporary file is ignored so
                        // that the original exception is rethrown below; a critical one propagates
                        // instead.
                        if (Error.IsCriticalException(e))
                        {
                            throw;
                        }
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// File.Move fails when the destination exists, so an existing file is deleted first;
        /// between the two calls the target does not exist.
        /// </summary>
        public static void MoveDownloadedFile(string tempFileName, string fullName)
        {
            if (File.Exists(fullName))
            {
                File.Delete(fullName);
            }
            File.Move(tempFileName, fullName);
        }

        /// <summary>
        /// Exceptions from Dispose are swallowed so that Close can go on releasing the remaining
        /// objects.
        /// </summary>
        public void ReleaseObject(IDisposable obj)
        {
            try
            {
                if (obj != null)
                {
                    obj.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Close()
        {
            this.ReleaseObject(_stream);
            // Fields are set to null so a later Close skips them.
            _stream = null;

            this.ReleaseObject(_result);
            _result = null;

            this.ReleaseObject(_request);
            _request = null;
        }

        public void Dispose()
        {
            this.Close();
        }

        #endregion publics
    }
}
