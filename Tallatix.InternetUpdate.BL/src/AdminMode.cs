/*
 * Decides three admin-mode questions for the updater from local machine data: whether admin mode
 * is switched on in a settings.xml under the network setup folder, whether the option should be
 * shown, and whether it may start. The last two read the same 32-bit HKLM product key and branch
 * on its EngineName value; IsAdminmodeAllowedToStart also checks the data folder stored under that
 * key's verzeichnisse subkey through IsUncPath. The methods share no state apart from the logger,
 * so they can be called in any order. Each one turns failures into a fixed boolean instead of
 * throwing.
 */
using System;
using System.Xml;
using Microsoft.Win32;
using NLog;
using System.IO;

namespace Tallatix.InternetUpdate.BL
{
    public static class AdminMode
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true only when the settings file exists and the first mode attribute of an
        /// adminmode element anywhere in it is exactly "1"; a missing file, any other value or an
        /// unreadable file all yield false.
        /// </summary>
        public static bool IsAdminModeSet()
        {
            var path = string.Empty;
            string fileName = string.Empty;
            Logger.Info("Prüfe ob Lisa Admin Mode aktiviert wurde...");
            try
            {
                path = System.IO.Path.Combine(EnvironmentFolderService.GetNetSetupFolder(), Constants.InstallationServiceDirectoryName, Constants.UpdatesDirectoryName);
                fileName = System.IO.Path.Combine(path, "settings.xml");
                if (File.Exists(fileName))
                {
                    var settings = new XmlDocument();
                    settings.Load(fileName);
                    // If the document has no adminmode/@mode attribute, the indexed node is null
                    // and the next line throws, which lands in the catch and gives false.
                    var node = settings.SelectNodes("//adminmode/@mode")[0];
                    if (node.Value.Equals("1"))
                    {
                        Logger.Info("AdminMode = true");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged at Info level and then fall through to the false result.
                Logger.Info("Beim Lesen der Settings.xml ist ein Fehler aufgetreten. {0}", ex.Message);
            }
            Logger.Info("AdminMode = false");
            return false;
        }

        /// <summary>
        /// Shows the option by default: only a missing product key or an EngineName of LXDBEZ
        /// (compared case-insensitively through ToUpper) hides it; a missing or empty EngineName,
        /// any other engine or an exception all return true.
        /// </summary>
        public static bool IsAdminModeVisible()
        {
            Logger.Info("Check if admin mode should be displayed");
            try
            {
                // Registry32 selects the 32-bit registry view, so on 64-bit Windows the key is
                // looked up in the redirected 32-bit branch.
                using (var localMachineContextKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (var registryKeyTallatixProfessional = localMachineContextKey.OpenSubKey("software\\tallatix\\tallatix professional", false))
                    {
                        if (registryKeyTallatixProfessional != null)
                        {
                            Logger.Info("RegKey software\\tallatix\\tallatix professional found.");
                            var engineName = registryKeyTallatixProfessional.GetValue("EngineName") as string;
                            if (!string.IsNullOrEmpty(engineName))
                            {
                                Logger.Info("EngineName: " + engineName);
                                if (engineName.ToUpper().Equals("LXDBEZ"))//Singleplace pro
                                {
                                    Logger.Info("Singleplace Pro Product assumed. Do not show Admin-Mode-Option.");
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            Logger.Info("RegKey software\\tallatix\\tallatix professional not found.");
                            Logger.Info("Standard Product assumed. Do not show Admin-Mode-Option.");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Returns true only for the LXDBSRV engine (ignoring case) when the verzeichnisse subkey
        /// exists and its Daten value is not a UNC path. For example, Daten = C:\Daten gives true
        /// and \\srv\share\Daten gives false; every other path through the method, including an
        /// exception, gives false.
        /// </summary>
        public static bool IsAdminmodeAllowedToStart()
        {
            Logger.Info("Check if admin mode should be enabled");
            try
            {
                using (var localMachineContextKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (var registryKeyTallatixProfessional = localMachineContextKey.OpenSubKey("software\\tallatix\\tallatix professional", false))
                    {
                        if (registryKeyTallatixProfessional != null)
                        {
                            Logger.Info("RegKey software\\tallatix\\tallatix professional found.");
                            var engineName = registryKeyTallatixProfessional.GetValue("EngineName") as string;
                            if (!string.IsNullOrEmpty(engineName))
                            {
                                Logger.Info("EngineName: " + engineName);
                                if (engineName.ToUpper().Equals("LXDBSRV"))
                                {
                                    // This is the same path as Constants.ProFolderRegistryKey,
                                    // opened from the machine root rather than from the already
                                    // open parent key.
                                    using (var registryKeyTallatixVerz = localMachineContextKey.OpenSubKey("software\\tallatix\\tallatix professional\\verzeichnisse", false))
                                    {
                                        if (registryKeyTallatixVerz != null)
                                        {
                                            Logger.Info("RegKey software\\tallatix\\tallatix professional\\verzeichnisse was found.");
                                            // A missing or non-string Daten value reaches
                                            // IsUncPath as null, which reports false, so starting
                                            // is then allowed.
                                            return !IsUncPath(registryKeyTallatixVerz.GetValue("Daten") as string);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return false;
            }
            return false;
        }

        /// <summary>
        /// Treats a path as UNC only if it is rooted and begins with two backslashes; null or empty
        /// input counts as not UNC.
        /// </summary>
        private static bool IsUncPath(string dataPath)
        {
            Logger.Info("Check if " + dataPath + " is UNC Path...");
            if (string.IsNullOrEmpty(dataPath))
            {
                Logger.Info("DataPath is null or empty");
                return false;
            }
            if (Path.IsPathRooted(dataPath) && dataPath.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info("Datapath is UNC-Path");
                return true;
            }
            Logger.Info("Datapath is not UNC-Path");
            return false;
        }
    }
}
