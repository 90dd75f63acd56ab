/*
 * Immutable record of one LDC download: the remote URL, the local LDC file name, a backup path, a
 * display name, a local URL and an online registration file, all fixed in the constructor and
 * exposed read-only.
 */
using System.IO;
using NLog;
using LogManager = NLog.LogManager;

namespace Tallatix.InternetUpdate.BL
{
    public class LDCDownloadItem
    {
        private readonly string _ldcBackupPath;
        private readonly string _onlineRegFile;
        private readonly string _url;
        private readonly string _ldcFilename;
        private readonly string _name;
        private readonly string _localurl;

        public string LDCBackupPath => _ldcBackupPath;

        public string OnlineRegFile => _onlineRegFile;

        public LDCDownloadItem(string url, string ldcFilename, string ldcBackupPath, string name, string localurl,
            string onlineRegFile)
        {
            var logger = LogManager.GetCurrentClassLogger();
            // All six arguments are written to the debug log exactly as given, before any of them
            // are stored.
            logger.Debug(
                "P:url:{0} ; P:ldcFilename:{1} ; P:ldcBackupPath:{2} ; P:name:{3} ; P:localurl:{4} ; P:onlineRegFile:{5} ",
                url, ldcFilename, ldcBackupPath, name, localurl, onlineRegFile);
            new FileInfo(ldcFilename);
            _url = url;
            _ldcFilename = ldcFilename;
            _name = name;
            _localurl = localurl;
            _ldcBackupPath = ldcBackupPath;
            _onlineRegFile = onlineRegFile;
        }

        public string Url => _url;

        public string LDCFilename => _ldcFilename;

        public string Name => _name;

        public string LocalUrl => _localurl;

        /// <summary>
        /// True when a local URL was supplied, so an empty string marks an item without one.
        /// </summary>
        public bool IsProItem => _localurl.Length > 0;
    }
}
