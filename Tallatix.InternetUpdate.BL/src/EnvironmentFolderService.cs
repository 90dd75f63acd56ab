/*
 * Resolves installation folder paths by reading values from the 32-bit view of HKEY_LOCAL_MACHINE,
 * returning an empty string whenever nothing usable is found. The netsetup folder comes from a
 * direct registry value first; if that is missing or empty, a fallback derives it from the data
 * folder. The fallback takes the data folder from the same directory key, or else builds it from a
 * server root. The property-store path is likewise derived from the data folder path.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.Win32;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Hilfsklasse zum ermitteln der Tallatix Ordner-Struktur aus der Registry heraus
    /// </summary>
    public class EnvironmentFolderService
    {
        /// <summary>
        /// Verzeichnisnamen
        /// </summary>
        public static string GetNetSetupFolder()
        {
            // NetSetup-Verzeichnis KeyName auf Key "Verzeichnisse", value Name: "DatenNetsetup".
            string netsetupFolder = string.Empty;
            // Registry32 makes a 64-bit process read the same entries a 32-bit installer wrote;
            // the fallback runs inside both using blocks because it still needs these open keys.
            using (RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subKey = hklmKey.OpenSubKey(@"software\tallatix\tallatix professional\verzeichnisse"))
                {
                    netsetupFolder = GetNetsetupFolderStrategy(subKey);
                    // Both null and "" count as not found, so an empty DatenNetsetup value also
                    // triggers the fallback.
                    if (string.IsNullOrEmpty(netsetupFolder))
                    {
                        netsetupFolder = FallbackStrategy(hklmKey, subKey);
                    }
                }
            }

            return netsetupFolder;
        }

        /// <summary>
        /// OpenSubKey yields null for a missing key, so a null key or missing value simply gives an
        /// empty string.
        /// </summary>
        private static string GetNetsetupFolderStrategy(RegistryKey sub)
        {
            string netsetupFolder = string.Empty;
            if (sub != null)
            {
                object oDaten = sub.GetValue("DatenNetsetup");
                if (oDaten != null)
                {
                    netsetupFolder = oDaten.ToString();
                }
            }

            return netsetupFolder;
        }

        /// <summary>
        /// Netsetup: Ermittelt den Ort für die easyasp.cfg
        /// </summary>
        /// <returns>Installationspfad oder leerstring falls keiner gefunden wurde.</returns>
        public static string GetDataFolderPath()
        {
            string datenFolderPath = string.Empty;
            using (RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey subKey = hklmKey.OpenSubKey(@"software\tallatix\tallatix professional\verzeichnisse"))
                {
                    if (subKey != null)
                    {
                        object datenvalue = subKey.GetValue("Daten");
                        if (datenvalue != null)
                        {
                            datenFolderPath = datenvalue.ToString();
                        }
                    }
                }
            }

            return datenFolderPath;
        }

        /// <returns>Installationspfad oder leerstring falls keiner gefunden wurde.</returns>
        public static string GetPropertyStoreFolderPath()
        {
            string propertyStoreFolder = string.Empty;
            string datenFolder = GetDataFolderPath();
            // Without this check Path.Combine("", "PropertyStore") would return the relative path
            // "PropertyStore" instead of the documented empty string.
            if (!string.IsNullOrEmpty(datenFolder))
            {
                propertyStoreFolder = Path.Combine(datenFolder, "PropertyStore");
            }

            return propertyStoreFolder;
        }

        private static string FallbackStrategy(RegistryKey basekey, RegistryKey sub)
        {
            string netsetupFolder = string.Empty;
            string datenFolderPath = string.Empty;

            if (sub != null)
            {
                object datenvalue = sub.GetValue("Daten");
                if (datenvalue != null)
                {
                    datenFolderPath = datenvalue.ToString();
                }
            }

            // The server key is consulted only when the directory key has no usable Daten value;
            // e.g. DatenRoot = C:\Srv gives C:\Srv\Daten.
            if (string.IsNullOrEmpty(datenFolderPath))
            {
                // then fetch from Dname Server            
                using (RegistryKey subKeyServer = basekey.OpenSubKey(@"software\tallatix\Server\verzeichnisse"))
                {
                    if (subKeyServer != null)
                    {
                        object serverDatenvalue = subKeyServer.GetValue("DatenRoot");
                        if (serverDatenvalue != null)
                        {
                            datenFolderPath = Path.Combine(serverDatenvalue.ToString(), "Daten");
                        }
                    }
                }
            }

            // "netsetup" is appended whichever source supplied the data folder, so C:\Srv\Daten
            // becomes C:\Srv\Daten\netsetup.
            if (!string.IsNullOrEmpty(datenFolderPath))
            {
                netsetupFolder = Path.Combine(datenFolderPath, "netsetup");
            }

            return netsetupFolder;
        }
    }
}
