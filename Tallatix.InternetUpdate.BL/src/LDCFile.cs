/*
 * Reads one LDC file on demand through LdcFileHelper: the download URL root from the Header
 * section and the list of section names; nothing is cached, so each call reads the file again.
 */
using System;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using NLog;
using LogManager = NLog.LogManager;

namespace Tallatix.InternetUpdate.BL
{
    public class LDCFile
    {
        private readonly string _ldcFilePath;

        public const string LdcDownloadUrlRoot = "RedirURL";
        public const string Header = "Header";
        /// <summary>
        /// Section markers that LDCFileValidation looks for to judge whether the file is complete.
        /// </summary>
        public const string LdcStartSection = "~LDC_Start";
        public const string LdcEndSection = "~LDC_End";

        public LDCFile(string ldcFilePath)
        {
            _ldcFilePath = ldcFilePath;
        }

        public virtual string GetLdcDownloadUrlRoot()
        {
            // Falls back to an empty string when the file, the section or the key is missing.
            return LdcFileHelper.GetValueByKey(Header, LdcDownloadUrlRoot, "", _ldcFilePath);
        }

        public virtual string[] GetSectionNames()
        {
            var sections = new string[0];
            try
            {
                sections = LdcFileHelper.GetSectionNames(_ldcFilePath);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e, "GetSectionNames failed.");
            }
            return sections;
        }
    }
}
