using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Tallatix.InternetUpdate.BL.General;
using Tallatix.InternetUpdate.BL.Properties;
using LxInfoService.General;
using Microsoft.Win32;
using NLog;

namespace Tallatix.InternetUpdate.BL
{
    public class UpdatePreperation
    {
        #region helping classes

        /// <summary>
        /// Writes every end tag in full, so an element written with an empty or null value comes
        /// out as an open and close tag pair instead of a self-closing tag; GetUpdates relies on it
        /// for item fields that were never set.
        /// </summary>
        private class CustomXmlTextWriter : XmlTextWriter
        {
            public CustomXmlTextWriter(StringWriter stringWriter)
            : base(stringWriter)
            {

            }


            public override void WriteEndElement()
            {
                WriteFullEndElement();
            }
        }

        /// <summary>
        /// One section of an ldc file: GetDownloadItemsFromLdc fills the string fields from the
        /// matching keys and parses the numeric ones, then the merge sets the decision flags
        /// WantDownload, IsUpToDate and DownloadSuccess that GetUpdates reports.
        /// </summary>
        private class CDownloadItem
        {
            #region properties

            public string State { get; set; }
            /// <summary>
            /// Path of the file the section was read from; MarkAsDownloaded and MarkAsUpdated fall
            /// back to it, and ResolveDestinationPath uses its folder as the default destination.
            /// </summary>
            public string LdcFileName { get; set; }
            public string Section { get; set; }
            public string RedirURL { get; set; }
            public string Name { get; set; }
            public int Size { get; set; }
            public string File { get; set; }
            public string FileURL { get; set; }
            public string Tooltip { get; set; }
            public string InfoText { get; set; }
            public string InfoFile { get; set; }
            public string Installiert { get; set; }
            public string CloseApps { get; set; }
            public string ShellExecute { get; set; }
            public string RunFile { get; set; }
            public string SilentRun { get; set; }
            public string Summary { get; set; }
            public string Destination { get; set; }
            public string DeleteFiles { get; set; }
            public string MyGroup { get; set; }
            public string Severity { get; set; }
            public string LocalUrl { get; set; }
            public string ShowHtm { get; set; }
            public string Stop { get; set; }


            /// <summary>
            /// Taken from the DateVer key, 0 when absent; the merge and the assistant check compare
            /// it numerically, a higher server value meaning a newer package.
            /// </summary>
            public int TimeStamp { get; set; }
            /// <summary>
            /// Read from the Update key in package sections, but from the Push key in the Header
            /// section.
            /// </summary>
            public bool IsUpToDate { get; set; }
            /// <summary>
            /// Read from the Download key; any non-zero number counts as true.
            /// </summary>
            public bool DownloadSuccess { get; set; }
            public bool ElsterFlag { get; set; }
            public bool Push { get; set; }
            public Redistribute Redistribute { get; set; }
            #endregion

            /// <summary>
            /// Starts true, so a server section the merge keeps without marking it, such as one
            /// missing from the local file, is listed by GetItemsToDownload.
            /// </summary>
            public bool WantDownload { get; set; } = true;


            public string PrivilegedGroup { get; set; }


            /// <summary>
            /// Returns true for one fixed section name only, compared after lower-casing; every
            /// other name gives false.
            /// </summary>
            internal bool ApplicationsInstalled(string sectionname)
            {
                switch (sectionname.ToLower())
                {
                    case "fruehlingslisa_instservice_2023_23_01":
                        return true;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Changes the flag in memory only; unlike MarkAsDownloaded nothing is written to a
            /// file.
            /// </summary>
            internal void MarkAsDownloadSuccess(bool downloadSuccess)
            {
               
                DownloadSuccess = downloadSuccess;
               
            }

            internal void MarkForDownload(bool wantToDownload = true)
            {
                WantDownload = wantToDownload;
            }

            /// <summary>
            /// Memory only, in contrast to MarkAsUpdated, which also stores the flag.
            /// </summary>
            internal void MarkAsUpToDate(bool isUpToDate)
            {
                
                IsUpToDate = isUpToDate;
               
            }

            /// <summary>
            /// Either a non-zero DateVer or a non-empty FileURL is enough for a section to count as
            /// a package.
            /// </summary>
            internal bool IsValidSection()
            {
                if(TimeStamp != 0 || !string.IsNullOrEmpty(FileURL))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The assistant's own package is the section named Dnload, matched ignoring case.
            /// </summary>
            internal bool IsUpdateAssi()
            {
                return "dnload".Equals(Section, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// An empty ldcFile falls back to the file the item was read from. The flag is
            /// persisted as "1" or "0".
            /// </summary>
            internal void MarkAsDownloaded(string ldcFile, bool downloadSuccess = true)
            {
                if (string.IsNullOrEmpty(ldcFile))
                {
                    ldcFile = LdcFileName;
                }
                DownloadSuccess = downloadSuccess;
                LdcFileHelper.WriteKeyValuePair(lpAppName: Section, lpKeyName: "Download", lpString: Convert.ToInt32(downloadSuccess).ToString(), lpFileName: ldcFile);
            }

            /// <summary>
            /// Counterpart of MarkAsDownloaded for the Update key: an empty ldcFile means the
            /// item's own file, and the flag is stored as 1 or 0.
            /// </summary>
            internal void MarkAsUpdated(string ldcFile, bool isUpToDate = true)
            {
             
                if (string.IsNullOrEmpty(ldcFile))
                {
                    ldcFile = LdcFileName;
                }
                IsUpToDate = isUpToDate;
               
                LdcFileHelper.WriteKeyValuePair(lpAppName: Section, lpKeyName: "Update", lpString: Convert.ToInt32(isUpToDate).ToString(), lpFileName: ldcFile);

                
            }
            
        }

        #endregion
        /// <summary>
        /// Section names that hold settings rather than packages; IsValidDownloadItem checks them
        /// ignoring case.
        /// </summary>
        internal static List<string> LdcHeaderSections = new List<string> { "Header", "Dnload", "Konfiguration" };
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Rebuilt from the file on every MergeLocalAndServerLdc call; the constructor only sets an
        /// empty list, so reading it before a merge sees nothing.
        /// </summary>
        private List<CDownloadItem> _downloadItemsFromLocalLdc;
        /// <summary>
        /// The merge removes entries whose install condition fails, and GetItemsToDownload walks
        /// what remains.
        /// </summary>
        private List<CDownloadItem> _downloadItemsFromServerLdc;
        /// <summary>
        /// Both the merge's condition checks and the flag write-back use this file.
        /// </summary>
        private readonly string _ldcFromServerPath;
        private readonly string _localLdcPath;
        public UpdatePreperation(string localLdcPath, string ldcFromServerPath)
        {
            _ldcFromServerPath = ldcFromServerPath;
            _localLdcPath = localLdcPath;
            _downloadItemsFromLocalLdc = new List<CDownloadItem>();
            _downloadItemsFromServerLdc = new List<CDownloadItem>();
        }

        /// <summary>
        /// Evaluates a section's Installiert key as a semicolon-separated list of tests that must
        /// all pass. Blank arguments throw; any exception during evaluation is logged and gives
        /// false, so a condition that cannot be evaluated counts as not met.
        /// </summary>
        public static bool CheckInstalledCondition(string ldcFileName, string section)
        {
            if (string.IsNullOrWhiteSpace(ldcFileName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(ldcFileName));
            }

            if (string.IsNullOrWhiteSpace(section))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(section));
            }

            try
            {
                string condition = Ldc.Read(section, "Installiert", ldcFileName, String.Empty); //e.g. R/HKLM/SOFTWARE/WOW6432NODE/Tallatix/info/Subkeys/lolo35;R-Hive#HKEY_CURRENT_USER_LOCAL_SETTINGS#Software\Tallatix#WINDOWS#lxninst.ini
                // A missing key reads as the empty default, so a section without a condition
                // counts as fulfilled.
                if (condition == string.Empty)
                {
                    Logger.Debug("No condition in section '" + section + "' found. Returning true");
                    return true;
                }


                // Whole condition strings shorter than six characters are not evaluated and also
                // count as fulfilled.
                if (condition.Length < 6)
                {
                    Logger.Debug("Condition '" + condition + "' in section '" + section + "' is shorter than 6. Returning true");
                    return true;
                }

                // Upper-casing makes the prefix letters case-insensitive; paths and version
                // strings are upper-cased as well, and every later comparison works on this form.
                condition = condition.ToUpper();

                string[] conditions = condition.Split(';');

                // Starts true and is only ever ANDed or set false, so once a test fails no later
                // piece can make it true again.
                bool result = true;

                for (int x = 0; x < conditions.Length; x++)
                {
                    string c = conditions[x];

                    if (string.IsNullOrWhiteSpace(c))
                    {
                        continue;
                    }
                    // position walks past the optional '!' and the one-character prefix;
                    // afterwards c[position] is the test letter.
                    int position = 0;
                    bool notNegated = true;

                    //! means 'invert the condition
                    char currentChar = c[position++];
                    // A leading '!' inverts this piece's test and the next character becomes the
                    // prefix. A piece that ends right after its prefix, such as "!/", makes an
                    // index throw, and the catch below turns the whole result false.
                    if (currentChar.Equals('!'))
                    {
                        currentChar = c[position++];
                        notNegated = false;
                    }
                    //forward and backward slashes are equivalent
                    if (currentChar.Equals('/') || currentChar.Equals('-') 
                        || (currentChar.Equals('_') && c[position].Equals('F'))
                        || c[position].Equals('D')
                        || c[position].Equals('R')
                        || c[position].Equals('V')
                        || c[position].Equals('E'))                        
                    {
                        //file exists test has the form of {/-_}F#path[#minVersion#maxVersion]
                        char remainingChar = c[position];

                        // The piece is only tested when its prefix is '/' or '-', or '_' before F,
                        // or when the letter after the prefix is D, R, V or E; other pieces leave
                        // result unchanged. Once inside, this cut always applies because position
                        // is at least 1, and keeps the text after the letter. Example:
                        // "!/FKEY#2.0#1.0" has position 2, letter F, and leaves "KEY#2.0#1.0".
                        if (c.Length > (c.Length - position - 1))
                        {
                            c = c.Substring(c.Length - (c.Length - position - 1));
                        }

                        //split by '#'
                        string[] elements = c.Split('#');

                        // Fields after the letter, split at '#': the registry path, then up to
                        // three optional values whose role depends on the letter, each empty when
                        // missing.
                        string regPath = elements.ElementAtOrDefault(0) ?? string.Empty;
                        string filePathToTest = elements.ElementAtOrDefault(1) ?? string.Empty;
                        string startVersion = elements.ElementAtOrDefault(2) ?? string.Empty;
                        string endVersion = elements.ElementAtOrDefault(3) ?? string.Empty;

                        Logger.Debug("Check registry for '" + c + "'");
                        // E passes as soon as the key exists. Otherwise it falls through: a blank
                        // value below sets result false, and a non-blank one matches no branch and
                        // leaves result unchanged.
                        if (remainingChar.Equals('E'))
                        {
                            if (RegUtil.KeyExist(regPath))
                            {
                                result &= notNegated;
                                continue;
                            }
                        }


                        // Every test other than a passing E needs a non-blank registry value; a
                        // blank one sets result false even for a negated piece.
                        string regValue = RegUtil.GetRegString(regPath);
                        if (!string.IsNullOrWhiteSpace(regValue))
                        {
                            // V checks the registry value itself as a version, with elements[2] as
                            // minimum and elements[1] as maximum. Example: "/VKEY#3.0#1.0" passes
                            // for values from 1.0 through 3.0.
                            if (remainingChar.Equals('V'))
                            {
                                if (VersionInRange(regValue, startVersion, filePathToTest))
                                {
                                    result &= notNegated;
                                }
                                else
                                {
                                    result &= !notNegated;
                                }
                            }
                            else if (remainingChar.Equals('F'))
                            {
                                // F treats the registry value as a file path; when elements[1] is
                                // given, the file's version must also lie between elements[2] and
                                // elements[1], the same order as V.
                                FileInfo fileInfo = new FileInfo(regValue);
                                bool fileExists = fileInfo.Exists;
                                if (fileExists && !string.IsNullOrEmpty(filePathToTest))
                                {
                                    if (!VersionInRange(FileVersionInfo.GetVersionInfo(regValue).FileVersion, startVersion, filePathToTest))
                                    {
                                        fileExists = false;
                                    }
                                }
                                // Negation is applied after the version check, so a negated F
                                // passes when the file is missing or its version is out of range.
                                fileExists = notNegated ? fileExists : !fileExists;
                                result &= fileExists;
                            }
                            else if (remainingChar.Equals('D'))
                            {
                                // D treats the registry value as a folder; a non-blank elements[1]
                                // names a file in it that must exist, and a non-blank elements[2]
                                // then bounds that file's version from above, with elements[3] as
                                // minimum. Example: "/DKEY#APP.EXE#5.0#1.0" needs APP.EXE in the
                                // folder with a version from 1.0 to 5.0.
                                DirectoryInfo directoryInfo = new DirectoryInfo(regValue);
                                bool directoryExists = directoryInfo.Exists;
                                if (directoryExists && !string.IsNullOrWhiteSpace(filePathToTest))
                                {
                                    string fullPath = Path.Combine(directoryInfo.FullName, filePathToTest);
                                    if (!File.Exists(fullPath))
                                    {
                                        directoryExists = false;
                                    }
                                    else if (!string.IsNullOrWhiteSpace(startVersion))
                                    {
                                        if (!VersionInRange(FileVersionInfo.GetVersionInfo(fullPath).FileVersion, endVersion, startVersion))
                                        {
                                            directoryExists = false;
                                        }
                                    }

                                }
                                directoryExists = notNegated ? directoryExists : !directoryExists;
                                result &= directoryExists;
                            }
                            else if (remainingChar.Equals('R'))
                            {
                                // R compares the registry value with the next piece, which must
                                // start with /S, -S or _S; x++ consumes that piece so the loop
                                // does not test it on its own. Without such a piece the R test
                                // leaves result unchanged. Example: "/RKEY;/SON" passes when the
                                // value equals ON, ignoring case.
                                string str = conditions.ElementAtOrDefault(x + 1);
                                if (string.IsNullOrWhiteSpace(str))
                                {
                                    continue;
                                }
                                if (str.StartsWith("/s", StringComparison.InvariantCultureIgnoreCase)
                                    || (str.StartsWith("-s", StringComparison.InvariantCultureIgnoreCase))
                                    || (str.StartsWith("_s", StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    x++;
                                }
                                else
                                {
                                    continue;
                                }
                                str = str.Substring(2);

                                bool isEqual = string.Equals(str, regValue, StringComparison.InvariantCultureIgnoreCase);
                                isEqual = notNegated ? isEqual : !isEqual;
                                result &= isEqual;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                        // Stops at the first failing test; pieces left through continue skip this
                        // exit but cannot raise result again.
                        if (!result)
                        {
                            break;
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Reached for any exception, such as an index error from a too-short piece, so the
                // caller sees the condition as not met.
                Logger.Warn(string.Format("Exception while processing install condition: {0}", ex));
                return false;
            }
        }


        /// <summary>
        /// Lists every registered application whose update file exists and has a Header RedirURL. A
        /// blank productShortName lists all of them. Otherwise the app's subkey must appear inside
        /// the lower-cased product name, so the subkey "ab" matches the product "xabx". With pushOnly
        /// only files whose header has a non-zero Push value are listed.
        /// </summary>
        public static XmlDocument GetLdcToDowmload(string productShortName, bool pushOnly, string baseRegPath)
        {
            XmlDocument resultDoc = new XmlDocument();
            XmlElement resultRoot = resultDoc.CreateElement(string.Empty, "ldcs", string.Empty);
            resultDoc.AppendChild(resultRoot);

            foreach (RegUtil.LexAppRegInfo appRegInfo in RegUtil.GetTallatixApplicationsFromRegistry(baseRegPath))
            {
                string subKey = appRegInfo.Subkey?.ToLower() ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(appRegInfo.AppLDCFile))
                {
                    if (string.IsNullOrWhiteSpace(productShortName) || (!string.IsNullOrWhiteSpace(subKey) && productShortName.ToLower().Contains(subKey)))
                    {
                        // FileInfo.FullName resolves a relative path against the current directory
                        // for the existence check; the unresolved path is still used for the reads
                        // and written to the output.
                        if (File.Exists(new FileInfo(appRegInfo.AppLDCFile).FullName))
                        {
                            string redirUrl = Ldc.Read("Header", "RedirURL", appRegInfo.AppLDCFile, string.Empty);
                            if (string.IsNullOrWhiteSpace(redirUrl))
                            {
                                continue;
                            }

                            // A missing or non-numeric Push reads as 0, so with pushOnly such
                            // files are skipped.
                            if (pushOnly && !(int.TryParse(Ldc.Read("Header", "Push", appRegInfo.AppLDCFile, "0"), out int push) && push != 0))
                            {
                                continue;
                            }

                            // LocalURL is optional; without it the LocalUrl element gets empty
                            // text.
                            string localUrl = Ldc.Read("Header", "LocalURL", appRegInfo.AppLDCFile, string.Empty);

                            // Each match becomes one ldc element with Name, regSubPath,
                            // LDCFilename, LocalUrl and RedirURL children in that order;
                            // regSubPath keeps the subkey's original case, unlike the lower-cased
                            // copy used for matching.
                            XmlElement ldcElement = resultDoc.CreateElement("ldc");
                            resultRoot.AppendChild(ldcElement);

                            XmlElement nameElement = resultDoc.CreateElement(string.Empty, "Name", string.Empty);
                            XmlText nameText = resultDoc.CreateTextNode(appRegInfo.AppName);
                            nameElement.AppendChild(nameText);
                            ldcElement.AppendChild(nameElement);

                            XmlElement subkeyElement = resultDoc.CreateElement(string.Empty, "regSubPath", string.Empty);
                            XmlText subkeyText = resultDoc.CreateTextNode(appRegInfo.Subkey);
                            subkeyElement.AppendChild(subkeyText);
                            ldcElement.AppendChild(subkeyElement);

                            XmlElement ldcFilenameElement = resultDoc.CreateElement(string.Empty, "LDCFilename", string.Empty);
                            XmlText ldcFilenameText = resultDoc.CreateTextNode(appRegInfo.AppLDCFile);
                            ldcFilenameElement.AppendChild(ldcFilenameText);
                            ldcElement.AppendChild(ldcFilenameElement);

                            XmlElement localUrlElement = resultDoc.CreateElement(string.Empty, "LocalUrl", string.Empty);
                            XmlText localUrlText = resultDoc.CreateTextNode(localUrl);
                            localUrlElement.AppendChild(localUrlText);
                            ldcElement.AppendChild(localUrlElement);

                            XmlElement redirUrlElement = resultDoc.CreateElement(string.Empty, "RedirURL", string.Empty);
                            XmlText redirUrlText = resultDoc.CreateTextNode(redirUrl);
                            redirUrlElement.AppendChild(redirUrlText);
                            ldcElement.AppendChild(redirUrlElement);

                        }
                    }
                }
            }
            // With no match the document holds only the empty ldcs root.
            return resultDoc;
        }

        /// <summary>
        /// Every call re-reads both ldc files, so a missing file, an unusable FileURL registry path
        /// or a destination folder that cannot be created throws out of here, and flags may be
        /// written to the server file as a side effect.
        /// </summary>
        public string GetUpdates(bool assiUpdatesOnly)
        {
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = new CustomXmlTextWriter(writer))
                {
                    xmlWriter.WriteStartElement("Updates");
                    List<CDownloadItem> downloadItems = GetItemsToDownload(assiUpdatesOnly);
                    foreach (CDownloadItem downloadItem in downloadItems)
                    {
                        xmlWriter.WriteStartElement("Update");
                        xmlWriter.WriteElementString("Section", downloadItem.Section);
                        xmlWriter.WriteElementString("Name", downloadItem.Name);
                        xmlWriter.WriteElementString("Tooltip", downloadItem.Tooltip);
                        xmlWriter.WriteElementString("InfoText", downloadItem.InfoText);
                        xmlWriter.WriteElementString("InfoFile", downloadItem.InfoFile);
                        xmlWriter.WriteElementString("Size", downloadItem.Size.ToString());
                        // DateVer carries the numeric TimeStamp, 0 when the section had none.
                        xmlWriter.WriteElementString("DateVer", downloadItem.TimeStamp.ToString());
                        xmlWriter.WriteElementString("FileURL", downloadItem.FileURL);
                        xmlWriter.WriteElementString("File", downloadItem.File);
                        // Resolving also creates the destination folder when it is missing, so
                        // listing updates touches the file system.
                        string destinationPath = ResolveDestinationPath(downloadItem);
                        xmlWriter.WriteElementString("Destination", destinationPath);

                        // Booleans go out as 1 or 0, matching the Download and Update keys of the
                        // ldc files; the Update flag element reuses the name of its parent
                        // element.
                        int downloadSuccess = Convert.ToInt32(downloadItem.DownloadSuccess);
                        xmlWriter.WriteElementString("Download", downloadSuccess.ToString());

                        int upToDate = Convert.ToInt32(downloadItem.IsUpToDate);
                        xmlWriter.WriteElementString("Update", upToDate.ToString());
                        // The merge clears State for sections that also exist locally; other items
                        // carry their State key as read.
                        xmlWriter.WriteElementString("State", downloadItem.State);

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                    return writer.ToString();
                }
            }
        }

        /// <summary>
        /// Merges server ldc and local ldc to produce a list of all relevant updates.
        /// </summary>
        /// <remarks>
        /// If checkAssiUpdates is set to true, the only the Tallatix Internet Updates Assistant is listed to be downloaded (if not up to date and if installed condition fulfilled)
        /// </remarks>
        /// <param name="checkForAssiUpdate"></param>
        /// <returns></returns>
        private List<CDownloadItem> GetItemsToDownload(bool checkForAssiUpdate)
        {
            // Must run first: it reloads both lists that GetAssistentDownloadItem and the loop
            // below read.
            MergeLocalAndServerLdc();

            List<CDownloadItem> result = new List<CDownloadItem>();


            // When an assistant update is found, only that item is returned and no flags are
            // written back; when none is found, the regular package loop runs even if the
            // assistant was requested.
            CDownloadItem assiDownloadItem = checkForAssiUpdate ? GetAssistentDownloadItem() : null;


            if (assiDownloadItem != null)
            {
                result.Add(assiDownloadItem);
            }
            else
            {
                // Lists each package section of the merged server list whose WantDownload is still
                // true.
                for (int index = 0; index < _downloadItemsFromServerLdc.Count; index++)
                {
                    CDownloadItem downloadItem = _downloadItemsFromServerLdc[index];
                    if (downloadItem != null)
                    {
                        if (IsValidDownloadItem(downloadItem))
                        {
                            //don't include assi if relevant
                            if (downloadItem.IsUpdateAssi() && !downloadItem.WantDownload)
                            {
                                downloadItem.MarkAsDownloaded(string.Empty);
                                downloadItem.MarkAsUpdated(string.Empty);
                                continue;
                            }
                            if (downloadItem.WantDownload)
                            {
                                result.Add(downloadItem);
                            }
                        }


                        // Write-back runs for every remaining item, package or not, but only
                        // stores flags that are true, such as Update=1 for a section the merge
                        // found up to date; false values are not written here.
                        if (downloadItem?.IsUpToDate == true)
                        {
                            downloadItem.MarkAsUpdated(_ldcFromServerPath);
                        }
                        if (downloadItem?.DownloadSuccess == true)
                        {
                            downloadItem.MarkAsDownloaded(_ldcFromServerPath);

                        }
                    }
                    
                }
            }

            // Distinct compares references, since CDownloadItem does not override Equals, so only
            // the same instance added twice is removed.
            result = result.Distinct().ToList();
            
            return result;
        }

        private static bool VersionInRange(string version, string minVersion, string maxVersion)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            // Blank bounds leave that side open: 0.0 below and 2147483647.0 above.
            if (string.IsNullOrWhiteSpace(minVersion))
            {
                minVersion = "0.0";
            }
            if (string.IsNullOrWhiteSpace(maxVersion))
            {
                maxVersion = int.MaxValue.ToString() + ".0";
            }
            try
            {
                System.Version minVer = new System.Version(minVersion);
                System.Version maxVer = new System.Version(maxVersion);
                System.Version currentVer = new System.Version(version);
                if (currentVer >= minVer && currentVer <= maxVer)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                Logger.Info("Can't parse version string");
                return false;
            }
        }



        /// <summary>
        /// Turns the Destination key into a folder and creates it when missing. An empty or
        /// one-character Destination means the ldc file's folder; otherwise the first character
        /// must be '-', '_' or '/' and the second, ignoring case, picks r (registry lookup of the
        /// rest), s (system folder) or w (Windows folder).
        /// </summary>
        private string ResolveDestinationPath(CDownloadItem downloadItem)
        {
            string destPath = Path.GetDirectoryName(downloadItem.LdcFileName);
            string resultPath = string.Empty;
            if (!string.IsNullOrEmpty(downloadItem.Destination) && downloadItem.Destination.Length > 1)
            {
                // Text after the two-character prefix; for s and w it is used only when the
                // special folder comes back empty, as a subfolder of the ldc folder. Example:
                // "/sdrv" gives Environment.SystemDirectory, and the ldc folder plus drv only when
                // that is empty.
                string dest = downloadItem.Destination.Substring(2);
                if (new List<string>() { "-", "_", "/" }.Any(str => downloadItem.Destination.StartsWith(str)))
                {
                    if (downloadItem.Destination.ToLower()[1] == 'r') //Destination read from registry
                    {
                        resultPath = ResolveRegistryDestination(dest);
                    }
                    else if (downloadItem.Destination.ToLower()[1] == 's') //Destination to system folder
                    {
                        resultPath = Environment.SystemDirectory;
                        if (resultPath == string.Empty)
                        {
                            resultPath = Path.Combine(destPath, dest);
                        }
                    }
                    else if (downloadItem.Destination.ToLower()[1] == 'w') //Destination to windows folder
                    {
                        resultPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                        if (resultPath == string.Empty)
                        {
                            resultPath = Path.Combine(destPath, dest);
                        }
                    }
                }
            }
            else
            {
                resultPath = destPath;
            }


            // An unknown prefix or letter leaves resultPath empty, and creating an empty path
            // fails, so such a Destination ends in the IOException below.
            if (!Directory.Exists(resultPath))
            {
                try
                {
                    Directory.CreateDirectory(resultPath);
                }
                catch (Exception ex)
                {
                    Logger.Error("Create directory " + resultPath + " failed. " + ex.Message);
                    // Rethrown as IOException with the original message; GetUpdates lets it
                    // propagate.
                    throw new IOException("Unable to create destination directory " + resultPath + ". " + ex.Message);
                }
            }
            return resultPath;
        }


        /// <summary>
        /// Only the first two ';'-separated parts are used: the first names the registry value, the
        /// second, if present, is appended as a subfolder; further parts are ignored.
        /// </summary>
        private string ResolveRegistryDestination(string destinationRegPath)
        {
            //:Destination = / rHKEY_LOCAL_MACHINE\SOFTWARE\FINANZEN;BIN
            //:Destination = / rHKEY_LOCAL_MACHINE\SOFTWARE\FINANZEN\Admin\LS99

            string[] destinations = destinationRegPath.Split(';');

            string registryValue = RegUtil.GetRegString(destinations[0]);

            //if the destination path is /r<[hive][registry]>;<folder>
            if (destinations.Length > 1)
            {
                // With an empty registry value Path.Combine returns just the folder part, a
                // relative path.
                return Path.Combine(registryValue, destinations[1]);
            }
            else //DestinationPath = /r<path> 
            {
                return registryValue;
            }
        }

        /// <summary>
        /// Needs MergeLocalAndServerLdc to have filled both lists. No install condition is checked
        /// for the assistant, and a server entry newer than the local one is returned with
        /// WantDownload still true.
        /// </summary>
        private CDownloadItem GetAssistentDownloadItem()
        {
            // Lower-cased comparison, so DNLOAD and Dnload both match; the first match in file
            // order wins.
            CDownloadItem updateAssiServerItem = _downloadItemsFromServerLdc.FirstOrDefault(item => item.Section.ToLower() == "dnload");

            // The server section must have a non-zero DateVer or a FileURL to be offered.
            if (updateAssiServerItem == null || !updateAssiServerItem.IsValidSection())
            {
                Logger.Debug("No valid assiupdate in server-ldc.");
                updateAssiServerItem = null;
            }
            else
            {
                CDownloadItem updateAssiFileItem = _downloadItemsFromLocalLdc.FirstOrDefault(item => item.Section.ToLower() == "dnload");
                // The server entry is dropped only when it is not newer than the local one and the
                // local copy is already up to date (the merge leaves the assistant out, so it is
                // flagged here). In every other case the server entry is returned.
                if (updateAssiFileItem != null && updateAssiServerItem.TimeStamp <= updateAssiFileItem.TimeStamp)
                {
                    //Prevent downgrade. The same or a newer version is already present on the clients machine
                    updateAssiServerItem.MarkForDownload(!updateAssiFileItem.IsUpToDate);
                    // WantDownload was just set to the negation of the local IsUpToDate, so this
                    // test reduces to the local copy being up to date. Example: server DateVer 100
                    // against local 120 with Update=0 makes WantDownload true and returns the
                    // item.
                    if (!updateAssiServerItem.WantDownload && updateAssiFileItem.IsUpToDate)
                    {
                        updateAssiServerItem = null;
                    }
                }
            }
            return updateAssiServerItem;
        }

        /// <summary>
        /// For each server package section, sets WantDownload, IsUpToDate and DownloadSuccess
        /// against the local section and removes sections whose install condition fails. Either
        /// file missing throws FileNotFoundException before any decision.
        /// </summary>
        private void MergeLocalAndServerLdc()
        {
            _downloadItemsFromLocalLdc = GetDownloadItemsFromLdc(_localLdcPath);
            _downloadItemsFromServerLdc = GetDownloadItemsFromLdc(_ldcFromServerPath);

            //go through all items in server-ldc file and compare them with local ldc items
            for (int index = 0; index < _downloadItemsFromServerLdc.Count; index++)
            {
                CDownloadItem downloadItemFromServer = _downloadItemsFromServerLdc[index];

                // Header, Dnload, Konfiguration and sections with neither DateVer nor FileURL are
                // left untouched and stay in the list.
                if (downloadItemFromServer !=null && IsValidDownloadItem(downloadItemFromServer))
                {
                    //select the corresponding local ldc item
                    CDownloadItem localDownloadItem = _downloadItemsFromLocalLdc.FirstOrDefault(item => item.Section == downloadItemFromServer.Section);
                    if (localDownloadItem != null)
                    {
                        //if the update is newer and the project is up tp date OR the project is higher than local ldc (perhaps because there is no local ldc):

                        if (downloadItemFromServer.TimeStamp > localDownloadItem.TimeStamp || !localDownloadItem.IsUpToDate)
                        {
                            // The condition is read from the server file and evaluated against
                            // this machine's registry and files anew on each call.
                            if (CheckInstalledCondition(_ldcFromServerPath, downloadItemFromServer.Section))
                            {
                                // mark project to update
                                downloadItemFromServer.MarkForDownload();
                                //mark item as "to update"
                                downloadItemFromServer.MarkAsUpToDate(false);
                                downloadItemFromServer.State = string.Empty;

                            }
                            else //remove project
                            {
                                downloadItemFromServer.MarkForDownload(false);
                                downloadItemFromServer.MarkAsUpToDate(true);
                                downloadItemFromServer.State = string.Empty;
                                // The condition is evaluated again rather than reused; if it fails
                                // the section is removed and index steps back so the next item is
                                // not skipped.
                                if (!CheckInstalledCondition(_ldcFromServerPath, downloadItemFromServer.Section))
                                {
                                    _downloadItemsFromServerLdc.RemoveAt(index);
                                    index--;
                                }
                            }
                        }
                        else //Do not update
                        {
                            // Server not newer and local Update=1: nothing to install, and the
                            // section stays only while its condition holds.
                            downloadItemFromServer.MarkForDownload(false);
                            downloadItemFromServer.MarkAsUpToDate(true);
                            downloadItemFromServer.State = string.Empty;
                            if (!CheckInstalledCondition(_ldcFromServerPath, downloadItemFromServer.Section))
                            {
                                _downloadItemsFromServerLdc.RemoveAt(index);
                                index--;
                            }
                        }


                        // Download flag: false when the server is newer or the local Download flag
                        // is 0 and the condition holds; true otherwise, including when the
                        // condition fails. This also runs for a section just removed from the
                        // list, which then no longer affects the result.
                        if (downloadItemFromServer.TimeStamp > localDownloadItem.TimeStamp || !localDownloadItem.DownloadSuccess)
                        {
                            if (CheckInstalledCondition(_ldcFromServerPath, downloadItemFromServer.Section))
                            {
                                downloadItemFromServer.MarkAsDownloadSuccess(false);
                                continue;
                            }

                        }
                        // Example: server and local both at DateVer 150 with Update=1 and
                        // Download=1 end with WantDownload false, IsUpToDate true and
                        // DownloadSuccess true, and GetItemsToDownload then writes both flags as 1
                        // into the server file.
                        downloadItemFromServer.MarkAsDownloadSuccess(true);
                        
                    }
                    else //the project is not present in the local ldc.
                    {
                        // A package absent from the local file keeps WantDownload true and the
                        // flags read from the server file, so it is listed while its condition
                        // holds and removed otherwise.
                        if (!CheckInstalledCondition(_ldcFromServerPath, downloadItemFromServer.Section))
                        {
                            _downloadItemsFromServerLdc.RemoveAt(index);
                            index--;
                        }
                    }



                }
            }

        }

        /// <summary>
        /// Header, Dnload and Konfiguration are not packages, and the comparison ignores case. This
        /// also excludes the assistant section "Dnload" from the merge. Sections without DateVer and
        /// FileURL, such as the ~LDC_Start and ~LDC_End markers, are no packages either.
        /// </summary>
        private bool IsValidDownloadItem(CDownloadItem item)
        {
            if (LdcHeaderSections.Contains(item.Section, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }
            return item.IsValidSection();
        }

        /// <summary>
        /// Produces one item per section in file order, each tagged with the file path; key names
        /// match ignoring case, and unknown keys are ignored.
        /// </summary>
        private List<CDownloadItem> GetDownloadItemsFromLdc(string ldcPath)
        {
            List<CDownloadItem> result = new List<CDownloadItem>();

            CDownloadItem updateInformation = null;

            // Sections start at a "[name]" line and end at the next one; blank lines inside a
            // section are skipped. The last section is added after the loop. A missing file throws
            // rather than giving an empty list.
            if (File.Exists(ldcPath))
            {
                // ISO-8859-1 maps each byte to one character, independent of the system code page.
                string[] lines = File.ReadAllLines(ldcPath, Encoding.GetEncoding("iso-8859-1"));
                updateInformation = new CDownloadItem();
                foreach (string str in lines)
                {
                    string line = str.Trim();

                    // A header is any trimmed line starting with '[' and ending with ']'; all
                    // leading and trailing brackets are stripped and inner spaces kept, so "[ A ]"
                    // gives the section " A ".
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        if (updateInformation?.Section != null)
                        {
                            result.Add(updateInformation);
                        }
                        updateInformation = new CDownloadItem();
                        updateInformation.Section = line.Trim(new[] { '[', ']' });
                        updateInformation.LdcFileName = ldcPath;
                        
                    }
                    else if (string.IsNullOrWhiteSpace(line))
                    {
                    }
                    else //inside a section. Read the information and write it into the CDownloadItem
                    {
                        // Split at the first '=' only, like Ldc.Read and LdcFileHelper: "k=a=b"
                        // yields "a=b".
                        string[] keyValuePair = line.Split(new[] { '=' }, 2);
                        string key = string.Empty;
                        string value = string.Empty;

                        // Lines without '=' are ignored, and a repeated key overwrites the earlier
                        // value.
                        if (keyValuePair.Length > 1)
                        {

                            key = keyValuePair[0].Trim();

                            value = keyValuePair[1].Trim();

                            // The Header section reads only its own keys; package keys such as
                            // DateVer are not read there.
                            if (updateInformation.Section.ToLower() == "header")
                            {
                                //processing keys of header 
                                switch (key.ToLower())
                                {
                                    case "showhtm":
                                        updateInformation.ShowHtm = value;
                                        break;
                                    case "stopmsg":
                                        updateInformation.Stop = value;
                                        break;
                                    case "redirurl":
                                        updateInformation.RedirURL = value;
                                        break;
                                    case "localurl":
                                        updateInformation.LocalUrl = value;
                                        break;
                                    // Push goes into IsUpToDate: any non-zero number is true and a
                                    // non-numeric value counts as 0.
                                    case "push":
                                        int number;
                                        if (!int.TryParse(value, out number))
                                        {
                                            number = 0;
                                        }
                                        updateInformation.IsUpToDate = Convert.ToBoolean(number);
                                        break;
                                }


                            }
                            else
                            {


                                switch (key.ToLower())
                                {
                                    // A non-numeric size becomes 0; the other numeric keys below
                                    // follow the same rule, except DateVer.
                                    case "size":
                                        int numeric = int.TryParse(value, out numeric) ? numeric : 0;

                                        updateInformation.Size = numeric;
                                        break;
                                    case "fileurl":
                                        // Only a lower-case "/r" or "-r" prefix triggers the
                                        // registry lookup here, even though
                                        // ReadFileUrlFromRegistry accepts either case.
                                        if (value.StartsWith("/r") || value.StartsWith("-r"))
                                        {
                                            updateInformation.FileURL = ReadFileUrlFromRegistry(value);
                                        }
                                        else
                                        {
                                            updateInformation.FileURL = value;
                                        }

                                        break;
                                    case "info":

                                        //if the value contains a ';' , this means that there will be sth to be shown in the update pane of the assistant
                                        string[] arrValues = value.Split(';');
                                        // Only the first two parts are kept: "Text;notes.htm"
                                        // gives InfoText "Text" and InfoFile "notes.htm"; without
                                        // ';' the whole value is the text.
                                        if (arrValues.Length >= 2)
                                        {
                                            updateInformation.InfoText = arrValues[0];
                                            updateInformation.InfoFile = arrValues[1];
                                            break;
                                        }
                                        updateInformation.InfoText = value;

                                        break;
                                    case "update":

                                        // Stored flags use 1 and 0; any non-zero number reads as
                                        // true.
                                        int upToDate = int.TryParse(value, out upToDate) ? upToDate : 0;
                                        updateInformation.IsUpToDate = Convert.ToBoolean(upToDate);
                                        break;
                                    case "download":

                                        int successfulDl = int.TryParse(value, out successfulDl) ? successfulDl : 0;
                                        updateInformation.DownloadSuccess = Convert.ToBoolean(successfulDl);
                                        break;
                                    case "elster":


                                        int elster = int.TryParse(value, out elster) ? elster : 0;
                                        updateInformation.ElsterFlag = Convert.ToBoolean(elster);
                                        break;
                                    case "redistribute":
                                        int number = int.TryParse(value, out number) ? number : 0;
                                        // Only 0 to 2 map to enum values; anything else, such as
                                        // 5, is logged and reset to the default 0, while a
                                        // non-numeric value becomes 0 without a warning.
                                        if (number < 0 || number > 2)
                                        {
                                            Logger.Warn("Value for Resdistribute in Ldc " + ldcPath + " is not a valid int. Set value to default.");

                                            number = (int)Redistribute._RDM_Default;
                                        }
                                        updateInformation.Redistribute = (Redistribute)number;
                                        break;
                                    case "mygroup":
                                        updateInformation.MyGroup = value;
                                        break;
                                    case "privilegedgroup":
                                        updateInformation.PrivilegedGroup = value;
                                        break;
                                    case "name":
                                        updateInformation.Name = value;
                                        break;
                                    case "datever":
                                        // Unlike the other numbers, DateVer uses int.Parse, so an
                                        // empty or non-numeric value throws FormatException out of
                                        // the reader and out of GetUpdates; an absent key leaves
                                        // 0.
                                        updateInformation.TimeStamp = int.Parse(value);                                       
                                        break;
                                    case "state":
                                        updateInformation.State = value;
                                        break;
                                    case "file":
                                        updateInformation.File = value;
                                        break;
                                    case "tooltip":
                                        updateInformation.Tooltip = value;
                                        break;
                                    case "installiert":
                                        updateInformation.Installiert = value;
                                        break;
                                    case "close":
                                        updateInformation.CloseApps = value;
                                        break;
                                    case "shellexecute":
                                        updateInformation.ShellExecute = value;
                                        break;
                                    case "run":
                                        updateInformation.RunFile = value;
                                        break;
                                    case "silentrun":
                                        updateInformation.SilentRun = value;
                                        break;
                                    case "summary":
                                        updateInformation.Summary = value;
                                        break;
                                    case "destination":
                                        updateInformation.Destination = value;
                                        break;
                                    case "delfile":
                                        updateInformation.DeleteFiles = value;
                                        break;
                                    case "severity":
                                        updateInformation.Severity = value;
                                        break;
                                
                                                            }
                            }


                        }
                    }
                }
            }
            else
            {
                // Neither the merge nor GetUpdates catches this exception.
                Logger.Error("Ldc-File " + ldcPath + " does not exist.");
                throw new FileNotFoundException("Ldc-File " + ldcPath + " does not exist.");
            }

            // A file without any section header gives an empty list, since the initial item never
            // gets a Section.
            if (updateInformation?.Section != null)
            {
                result.Add(updateInformation);
            }

            return result;

        }

        /// <summary>
        /// Resolves a FileURL made of /r or -r, a registry path and optionally ';' plus a relative
        /// path. Example: "/rKEY;bin\setup.exe" reads the value of KEY and appends bin\setup.exe.
        /// </summary>
        private string ReadFileUrlFromRegistry(string potentialRegistryPath)
        {
            // Values of two characters or fewer, or without the prefix in either case, throw
            // ArgumentException.
            if (potentialRegistryPath?.Length <= 2 || (!potentialRegistryPath.StartsWith("/r", StringComparison.OrdinalIgnoreCase)
                   && !potentialRegistryPath.StartsWith("-r", StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("Unable to read FileURL from registry. Parameter must start with /r or -r and must have a minimum length of 3 chars.");
            }
            string result = string.Empty;

            //The registry key can be followed by a ';'. This starts another path. If this path is present, the registry value and the path are combined
            string[] arr = potentialRegistryPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // RemoveEmptyEntries drops empty parts, so "/rKEY;;bin" still appends bin; parts after
            // the second are ignored.
            if (arr.Length >= 1)
            {
                //Get the contents of the registry value
                string registryValue = RegUtil.GetRegString(arr[0].Substring(2));

                // An empty registry value throws instead of giving an empty URL, and the exception
                // passes out of GetDownloadItemsFromLdc unhandled.
                if (string.IsNullOrEmpty(registryValue))
                {
                    Logger.Error("Unable to read FileURL from property. Parameter " + potentialRegistryPath + " contains no valid RegistryPath.");
                    throw new ArgumentException("Unable to read FileURL from property. Parameter " + potentialRegistryPath + " contains no valid RegistryPath.");

                }
                //Combine the content of the registry value with the path following the ';'
                if (arr.Length > 1)
                {
                    string remainingPath = arr[1];
                    return Path.Combine(registryValue, remainingPath);
                }
                else
                {
                    result = registryValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Parsed from the Redistribute key; the parser accepts only the integers 0 to 2 and falls
        /// back to _RDM_Default otherwise.
        /// </summary>
        private enum Redistribute
        {
            _RDM_Default = 0,
            _RDM_Zipfile = 1,
            _RDM_Once = 2
        }
    }
}
