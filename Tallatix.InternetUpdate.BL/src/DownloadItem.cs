using System;
using System.Globalization;
using System.Text;
using NLog;

namespace Tallatix.InternetUpdate.BL
{
    using Tallatix.InternetUpdate.BL.Enumerations;
    using System.IO;

    /// <summary>
    /// This class encapsulates the data that will be neccessary for the download
    /// of a single item of LISA Update. It also contains the current state and the size
    /// of the file that has been updated/downloaded.
    /// </summary>
    public class DownloadItem : IDownloadItem
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Try to abort the download of this item.
        /// </summary>
        private volatile CancelMode _cancel;

        /// <summary>
        /// The date when the program was built
        /// </summary>
        private readonly DateTime _dateBuild;

        /// <summary>
        /// The product code of the application.
        /// </summary>
        private readonly Guid _msiProductCode;

        /// <summary>
        /// The WiX bundle code of the application.
        /// </summary>
        private readonly Guid _wixBundleCode;

        /// <summary>
        /// Gets/Sets the cancel status.
        /// </summary>
        /// <value>True, if thethis download thread is to be cancelled, otherwise false.</value>
        public CancelMode Cancel
        {
            get
            {
                return this._cancel;
            }

            set
            {
                this._cancel = value;
            }
        }

        /// <summary>
        /// Gets/Sets the error text.
        /// </summary>
        public string ErrorText { get; set; }

        public string GetStringValue(string name)
        {
            // Every call reads this item's section of the LDC file again. A missing key gives the
            // empty string.
            return LdcFileHelper.GetValueByKey(this.Section, name, "", this.LDCFilename);
        }

        /// <summary>
        /// Return the version in a date based format YYYYMMDD as integer
        /// </summary>
        public int DateVer { get; set; }

        /// <summary>
        /// Gets the online registration file.
        /// </summary>
        public string OnlineRegFile { get; }

        /// <summary>
        /// Gets the the section in the LDC file
        /// </summary>
        public string Section { get; }

        /// <summary>
        /// Gets the the "close=..." string of this LDC section
        /// </summary>
        public string CloseApp
        {
            get
            {
                return LdcFileHelper.GetValueByKey(this.Section, "close", "", this.LDCFilename);
            }
        }

        /// <summary>
        /// Gets the the filename with path including the filename itself.
        /// </summary>
        public string FullName => Path.Combine(this.DownloadPath, this.Filename);
        /// <summary>
        /// Gets the download path.
        /// </summary>
        public string DownloadPath { get; }

        /// <summary>
        /// Gets the download url.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Gets the LDC filename.
        /// </summary>
        public string LDCFilename { get; }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        public string Filename { get; }

        /// <summary>
        /// Gets a human readable name of the downloaded file.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets a description of this download.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the product description
        /// </summary>
        /// <value>The Product as used in the updates.xml</value>
        public string Product { get; }

        /// <summary>
        /// Gets the local Url of hte Info-File if available
        /// </summary>
        /// <value>The Url as used in the updates.xml</value>
        public string LocalUrl { get; }

        /// <summary>
        /// Gets the size of this item.
        /// </summary>
        public int Size { get; }

        /// <summary>
        /// Gets/Sets the status of this item.
        /// </summary>
        public DOWNLOAD_ITEM_STATE State { get; private set; }

        /// <summary>
        /// Gets the Url to an information file
        /// </summary>
        public string InfoFile { get; }

        /// <summary>
        /// Returns the unique name consisting of the section and the product name.
        /// </summary>
        public static string GetUniqID(string section, string product)
        {
            return section + "(" + product + ")";
        }

        /// <summary>
        /// Returns the unique name consisting of the section and the product name.
        /// </summary>
        /// <value>Returns the unique name.</value>
        public string UniqID => GetUniqID(this.Section, this.Product);

        /// <summary>
        /// Gets the version of this item.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// The product code of the application.
        /// </summary>
        public Guid MSIProductCode => this._msiProductCode;

        /// <summary>
        /// The WiX bundle code of the application.
        /// </summary>
        public Guid WixBundleCode => this._wixBundleCode;

        /// <summary>
        /// The WiX bundle code if set, otherwise the product code of the application.
        /// </summary>
        public Guid WixBundleOrMSIProductCode
        {
            // The bundle code takes precedence. The result is Guid.Empty if neither code could be
            // parsed.
            get { return this._wixBundleCode != Guid.Empty ? this._wixBundleCode : this._msiProductCode; }
        }
        public bool IsAthosUpdate
        {
            get
            {
                return (this.MSIProductCode != Guid.Empty || this.WixBundleCode != Guid.Empty);
            }
        }

        /// <summary>
        /// True if this is a emergency update, and needs to be installed before any other update.
        /// </summary>
        public bool EmergencyUpdate { get; }

        /// <summary>
        /// true if the update has a STATE_BLOCKED
        /// </summary>
        public bool BlockedUpdate
        {
            // State is treated as a flag set. Any state that includes the blocked bit counts as
            // blocked.
            get { return (this.State & DOWNLOAD_ITEM_STATE.STATE_BLOCKED) != 0; }
        }

        /// <summary>
        /// True if LISA is to be used for the download, otherwise the InstallationService!
        /// </summary>
        public DownloadItemMethod DownloadMethod { get; }

        /// <summary>
        /// Returns the build date of the program
        /// </summary>
        public DateTime BuildDate
        {
            get { return this._dateBuild; }
        }

        private TargetGroupEnum LoadTargetGroupFromFile()
        {
            // Only items with an MSI or bundle code read a target group. All others, and
            // unparsable values, get All.
            if (this.IsAthosUpdate == false) return TargetGroupEnum.All;
            
            string targetGroup = this.GetStringValue("TargetGroup");
            if (Enum.TryParse(targetGroup, true, out TargetGroupEnum groupEnum))
            {
                return groupEnum;
            }

            return TargetGroupEnum.All;
        }

        /// <summary>
        /// Gets the File-Path, where the downloaded file is unzipped.
        /// </summary>
        /// <remarks>Just used for zip and lda-files.</remarks>
        public string UnzipFolder { get; }

        /// <summary>
        /// Gets/Sets whether a long running installation was confirmed.
        /// </summary>
        public bool LongRunningInstallationConfirmed { get; set; }

        /// <summary>
        /// Gets/Sets the "WaitForExit" value of this LDC section.
        /// </summary>
        public string WaitForExit { get; set; }

        /// <summary>
        /// Returns true if the local file is a zip or lda file.
        /// </summary>
        public bool IsZip
        {
            get
            {
                // Throws instead of returning false when there is no name or no extension.
                // Example: "setup" with no extension throws.
                if (string.IsNullOrEmpty(this.Filename))
                {
                    throw new InvalidOperationException("FileName cannot be null");
                }

                string fileExtension = Path.GetExtension(this.Filename);

                if (string.IsNullOrEmpty(fileExtension))
                {
                    throw new InvalidOperationException("extension cannot be null");
                }

                string extension = fileExtension.ToLower();

                // "Pkg.ZIP" and "x.lda" are archives. "x.zip.bak" is not.
                return extension.EndsWith(".zip") || extension.EndsWith(".lda");
            }
        }

        private readonly string[] _formats = { "yyyyMMdd" };

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadItem"/> class.
        /// </summary>
        /// <param name="section">The section in the update.xml file in which this download can be found.</param>
        /// <param name="url">The download url.</param>
        /// <param name="fileName">The filename without path information.</param>
        /// <param name="ldcFilename">Full Path to the LDC-file this item came from.</param>
        /// <param name="name">A human readable name of the downloaded file.</param>
        /// <param name="product">The product this was downloaded for.</param>
        /// <param name="description">A description of this download.</param>
        /// <param name="state">Defines the status of this item.</param>
        /// <param name="localurl">The local download URL.</param>
        /// <param name="infoFile">the url to an infofile.</param>
        /// <param name="onlineRegFile"></param>
        public DownloadItem(string section, string url, string fileName, string ldcFilename, string name, string product, string description, DOWNLOAD_ITEM_STATE state, int size, string localurl, string infoFile, string onlineRegFile)
        {
            // Validated first, because FullName, the containment check and UnzipFolder all depend
            // on it.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new InvalidOperationException("Filename in section cannot be empty: LDC File " + ldcFilename + ", Section: " + section);
            }
            this.Section = section;

            this.LDCFilename = ldcFilename;

            // The default download folder is a "download" folder next to the LDC file. The LDC
            // file path is also used for every GetStringValue call below, so it must be set before
            // them.
            var ldcFile = new FileInfo(ldcFilename);

            this.DownloadPath = Path.Combine(ldcFile.DirectoryName, "download");

            this.Version = this.GetStringValue("Version");

            this.EmergencyUpdate = this.GetStringValue("EmergencyUpdate") == "true";

            this.RunWhenNotInstalled = this.GetStringValue("RunWhenNotInstalled") == "true";

            this.WaitForExit = this.GetStringValue("WaitForExit");

            string method = this.GetStringValue("DownloadMethod");
            this.DownloadMethod = method == "InstallationService" ? DownloadItemMethod.MethodInstallationService : DownloadItemMethod.MethodLisaIntegrated;

            // Only an exact yyyyMMdd date is accepted, for example "20240131". Anything else gives
            // MaxValue.
            if (!DateTime.TryParseExact(this.GetStringValue("BuildDate"), this._formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out this._dateBuild))
            {
                this._dateBuild = DateTime.MaxValue;
            }

            // A code that is missing or cannot be parsed stays Guid.Empty, and the item then does
            // not count as an MSI or bundle update.
            Guid.TryParse(this.GetStringValue("MSIProductCode"), out this._msiProductCode);
            Guid.TryParse(this.GetStringValue("WixBundleCode"), out this._wixBundleCode);

            // Needs the two codes above, so the order matters.
            this.TargetGroup = LoadTargetGroupFromFile();
            
            this.StartupMode = this.LoadStartupModeFromFile();

            // Missing gives null. Anything that bool.TryParse rejects makes the constructor throw;
            // "true" and "false" are accepted in any case.
            string dbMigrationFlag = GetStringValue("DBMigrationEmergency");
            if (string.IsNullOrEmpty(dbMigrationFlag))
            {
                DBMigrationEmergency = null;
            }
            else
            {
                if (bool.TryParse(dbMigrationFlag, out bool b))
                {
                    DBMigrationEmergency = b;
                }
                else
                {
                    throw new InvalidOperationException("Invalid value for DBMigrationEmergency!");
                }
            }

            try
            {
                // Example: ".../tallatix.de/pub/a/b/f.zip" puts the download folder at
                // CommonApplicationData\Tallatix\a\b.
                int tallatixDe = url.IndexOf("tallatix.de/pub/", StringComparison.Ordinal);
                if (tallatixDe != -1)
                {
                    var downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tallatix");
                    string s = url.Substring(tallatixDe + "tallatix.de/pub/".Length);
                    s = s.Replace('/', Path.DirectorySeparatorChar);
                    string target = Path.Combine(downloadPath, s);
                    // Rejects paths with ".." that would lead out of the base folder. The
                    // exception is only logged below, so the item keeps the folder next to the LDC
                    // file.
                    if (!IsInsideFolder(target, downloadPath))
                    {
                        throw new InvalidOperationException("The download url points outside of the download folder: " + url);
                    }
                    this.DownloadPath = Path.GetDirectoryName(target);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            if (string.IsNullOrEmpty(this.DownloadPath))
            {
                throw new InvalidOperationException("The DownloadPath cannot be empty.");
            }

            this.Url = url;
            this.Filename = fileName;
            this.Name = name;
            this.Description = description;
            this.Product = product;
            this.State = state;
            this.Size = size;
            this.LocalUrl = localurl;
            this.InfoFile = infoFile;
            this.OnlineRegFile = onlineRegFile;

            // Checked after Filename is set, because FullName combines it with DownloadPath. A
            // name containing ".." or a rooted name makes the constructor throw.
            if (!IsInsideFolder(this.FullName, this.DownloadPath))
            {
                throw new InvalidOperationException("Filename in section points outside of the download folder: LDC File " + ldcFilename + ", Section: " + section);
            }

            string filenameWithoutExtension = Path.GetFileNameWithoutExtension(this.Filename);
            // Example: "pkg.zip" unpacks to DownloadPath\pkg.
            this.UnzipFolder = Path.Combine(this.DownloadPath, filenameWithoutExtension);
        }

        /// <summary>
        /// Returns true if the path is the folder itself or lies below it.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            // A separator is appended so that a sibling folder such as "C:\aX" does not count as
            // being inside "C:\a".
            string separator = Path.DirectorySeparatorChar.ToString();
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + separator;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase)
                || (fullPath.TrimEnd(Path.DirectorySeparatorChar) + separator).Equals(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Set the state of this item.
        /// </summary>
        /// <param name="state">The new state.</param>
        public void SetState(DOWNLOAD_ITEM_STATE state)
        {
            this.State = state;
        }

        /// <summary>
        /// nativeString Conversion
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("DownloadItem: ")
            .Append("Name =").Append(this.Name)
            .Append(", MSIProductCode = ").Append(this.MSIProductCode)
            .Append(", WIXBundleCode = ").Append(this.WixBundleCode)
            .Append(", LDCFilename = ").Append(this.LDCFilename)
            .Append(", Section = ").Append(this.Section)
            .Append(" ,EmergencyUpdate = ").Append(this.EmergencyUpdate)
            .Append(" ,Product = ").Append(this.Product)
            .Append(" ,Filename = ").Append(this.Filename);
            return sb.ToString();

        }


        /// <summary>
        /// Checks the key 'startupmode' from settings section of an .ldc file and returns its value as a StartupMode.
        /// </summary>
        /// <returns>Returns an element of enumaration type StartupMode. 
        /// Returns the default value if there is no 'startupmode' key present 
        /// or if its value cannot be parsed.</returns>
        private StartupMode LoadStartupModeFromFile()
        {
            string startupMode = this.GetStringValue("StartupMode");
            // If parsing fails, the default enum value is returned.
            Enum.TryParse(startupMode, true, out StartupMode mode);
            return mode;
        }

        /// <summary>
        /// Returns the way the update was started, either by user, launching or silently. Values will be from 'StartupMode'
        /// enumeration.
        /// </summary>
        /// <returns>An element of 'StartupMode' enum.</returns>
        /// <remarks>
        /// The functions returns the property value setted at the constructor. It is not decided at this moment.
        /// The contructor sets the property only once.
        /// </remarks>
        public StartupMode StartupMode { get; }

        /// <summary>
        /// Indicates, if this update is not relevant for client installations.
        /// </summary>
        public bool RunWhenNotInstalled { get; }
        /// <summary>
        /// Not set by the constructor, so this stays false until a caller sets it.
        /// </summary>
        public bool BlockedByAdmin { get; set; }
        public bool BlockedByDBMigration { get; set; }

        public TargetGroupEnum TargetGroup { get; }
        public bool? DBMigrationEmergency
        {
            get;
        }
    }
}
