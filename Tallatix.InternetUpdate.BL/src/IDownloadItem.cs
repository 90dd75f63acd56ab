using System;
using Tallatix.InternetUpdate.BL.Enumerations;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// An update from an LDC file that can be downloaded and installed (see DownloadItem).
    /// </summary>
    public interface IDownloadItem
    {
        string ErrorText { get; set; }
        string GetStringValue(string name);
        int DateVer { get; set; }
        string OnlineRegFile { get; }
        string Section { get; }
        string CloseApp { get; }
        string FullName { get; }
        string DownloadPath { get; }
        string Url { get; }
        string LDCFilename { get; }
        string Filename { get; }
        string Name { get; }
        string Description { get; }
        string Product { get; }
        string LocalUrl { get; }
        int Size { get; }
        DOWNLOAD_ITEM_STATE State { get; }
        string InfoFile { get; }
        string UniqID { get; }
        string Version { get; }
        Guid MSIProductCode { get; }
        Guid WixBundleCode { get; }
        Guid WixBundleOrMSIProductCode { get; }
        bool IsAthosUpdate { get; }
        bool EmergencyUpdate { get; }
        bool BlockedUpdate { get; }
        DownloadItemMethod DownloadMethod { get; }
        DateTime BuildDate { get; }
        string UnzipFolder { get; }
        bool LongRunningInstallationConfirmed { get; set; }
        string WaitForExit { get; set; }
        bool IsZip { get; }
        void SetState(DOWNLOAD_ITEM_STATE state);
        StartupMode StartupMode { get; }
        bool RunWhenNotInstalled { get; }
        bool BlockedByAdmin { get; set; }
        bool BlockedByDBMigration { get; set; }
        TargetGroupEnum TargetGroup { get; }
        bool? DBMigrationEmergency { get; }
    }
}
