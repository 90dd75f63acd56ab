/*
 * Collects the fixed names shared across the update library: registry key paths and value names,
 * folder and file names, the Windows service name, a binding namespace and two default port
 * numbers. Because the class is internal and holds only const fields, the values are visible just
 * inside this assembly and are compiled into every place that uses them, so changing one means
 * rebuilding those users.
 */
namespace Tallatix.InternetUpdate.BL
{
    internal class Constants
    {
        /// <summary>
        /// AdminMode spells out this same path and reads its Daten value, the name that DataSubkey
        /// also holds.
        /// </summary>
        public const string ProFolderRegistryKey = @"software\tallatix\tallatix professional\verzeichnisse";

        public const string ServerFolderRegistryKey = @"software\tallatix\Server\verzeichnisse";

        public const string DataSubkey = "Daten";

        public const string DataRootSubKey = "DatenRoot";

        public const string IsInstallationRunningKey = @"SOFTWARE\Tallatix\Tallatix Update Service\InProgress";

        public const string DataNetSetupSubkey = "DatenNetsetup";

        public const string DataDirectoryName = "Daten";

        public const string NetSetupDirectoryName = "netsetup";

        public const string TallatixDirectoryName = "Tallatix";

        public const string DefaultCompanyName = "tallatix";

        /// <summary>
        /// AdminMode combines this name and UpdatesDirectoryName with the netsetup folder to locate
        /// settings.xml.
        /// </summary>
        public const string InstallationServiceDirectoryName = "InstallationService";

        public const string UpdatesDirectoryName = "updates";

        public const string UpdatesFileName = "updates.xml";

        public const string PotentialUpdatesFileName = "updates_potential.xml";

        public const string UpdateFile = "update.xml";

        public const string MsiLog = "MsiLog";

        /// <summary>
        /// Settings file of installation service
        /// </summary>
        public const string SettingsFile = "InstallationService.xml";

        public const string InstallationServiceLogFile = "InstallationService.log";

        public const string HistoryItemsFile = "historyitems.xml";

        public const string ServiceName = "Tallatix Update Service";

        public const string BindingNamespace = "http://lannetra-tallatix.com/installationservice";

        /// <summary>
        /// Initial REPort Number for Clients unless another port is specified
        /// </summary>
        public const int InitialREPortNumberForClient = 8797;

        /// <summary>
        /// Initial REPort Number for Servers unless another port is specified
        /// </summary>
        public const int InitialREPortNumberForServer = 8097;
    }
}
