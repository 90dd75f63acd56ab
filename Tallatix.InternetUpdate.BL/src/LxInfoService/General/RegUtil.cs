using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using NLog;
using NLog.Targets;
using System.IO;

namespace LxInfoService.General
{
    public class RegUtil
    {
        private struct RegKeys 
        {
            internal const string AppName = "Name";
            internal const string LDC     = "LDC";
        }

        public struct LexAppRegInfo
        {
            public string AppName;
            public string AppLDCFile;
            public string Subkey;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <param name="keyValueName">Combined path and keyvaluename</param>
        public static string GetRegString(string keyValueName)
        {
            Logger.Debug("P:keyValueName:{0}", keyValueName);

            Microsoft.Win32.RegistryKey hive = null;

            string retVal = "";

            // Either slash marks the end of the hive name; input without one yields "".
            int firstBackslash = keyValueName.IndexOfAny(new char[] { '\\', '/' });
            if (firstBackslash == -1)
            {
                return "";
            }
            // ToUpper makes the hive match case-insensitive; only the local machine and current
            // user hives are accepted.
            string rootHiveName = keyValueName.Substring(0, firstBackslash).ToUpper();
            switch (rootHiveName)
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    hive = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    hive = Microsoft.Win32.Registry.CurrentUser;
                    break;
                default:
                    return "";
            }

            string workingPath = keyValueName.Substring(firstBackslash + 1);

            if (hive != null)
            {
                // Path splits the rest at its last slash into key path and value name, so '/'
                // works there too.
                string dir = Path.GetDirectoryName(workingPath);
                using (RegistryKey key = hive.OpenSubKey(dir))
                {
                    if (key == null)
                    {
                        return "";
                    }

                    string name = Path.GetFileName(workingPath);

                    // A value that exists but is not a string (such as a DWORD) also ends as "".
                    retVal = key.GetValue(name) as string;
                    if (retVal == null) return "";
                }
            }

            return retVal;
        }

        public static List<string> GetAllSubkeys(string path, Microsoft.Win32.RegistryHive hive = RegistryHive.LocalMachine)
        {
            var retVal = new List<string>();
            try
            {
                // Uses the 32-bit registry view, so on 64-bit Windows paths under HKLM\Software
                // resolve to the WOW6432Node branch.
                using (RegistryKey localMachineRoot = RegistryKey.OpenBaseKey(hive, Microsoft.Win32.RegistryView.Registry32))
                using (RegistryKey keyToSub = localMachineRoot.OpenSubKey(path))
                    retVal = keyToSub.GetSubKeyNames().ToList();
            }
            catch (Exception e)
            {
                // A missing key ends in an exception that is logged at debug level, and the caller
                // gets an empty list.
                LogManager.GetCurrentClassLogger().Debug(e);
            }
            return retVal;
        }

        /// <summary>
        /// Has no catch, so a missing key or access error reaches the caller. Values are returned
        /// as raw objects of whatever registry type they hold.
        /// </summary>
        public static List<KeyValuePair<string, object>> GetAllKeyValuePairs(string path, Microsoft.Win32.RegistryHive hive = RegistryHive.LocalMachine)
        {
            var retVal = new List<KeyValuePair<string, object>>();
            // Same 32-bit view as GetAllSubkeys, so the two see the same keys when used together.
            using (RegistryKey localMachineRoot = RegistryKey.OpenBaseKey(hive, Microsoft.Win32.RegistryView.Registry32))
            using (RegistryKey keyToSub = localMachineRoot.OpenSubKey(path))
            {
                foreach (string valueName in keyToSub.GetValueNames())
                {
                    var value = keyToSub.GetValue(valueName);
                    var kvp = new KeyValuePair<string, object>(valueName, value);
                    retVal.Add(kvp);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same "HIVE\subkey\valueName" format as GetRegString; an unknown hive or a path without a
        /// slash returns silently.
        /// </summary>
        public static void SetRegString(string keyValueName, string keyValue)
        {
            Microsoft.Win32.RegistryKey hive = null;

            int firstBackslash = keyValueName.IndexOfAny(new char[] { '\\', '/' });
            if (firstBackslash == -1)
            {
                return;
            }
            string rootHiveName = keyValueName.Substring(0, firstBackslash).ToUpper();
            switch (rootHiveName)
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    hive = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    hive = Microsoft.Win32.Registry.CurrentUser;
                    break;
                default:
                    return;
            }

            string workingPath = keyValueName.Substring(firstBackslash + 1);

            if (hive != null)
            {
                string dir = Path.GetDirectoryName(workingPath);
                // CreateSubKey creates any missing keys on the path, so writing does not need the
                // key to exist already.
                using (RegistryKey key = hive.CreateSubKey(dir))
                {
                    String name = Path.GetFileName(workingPath);

                    // Passing a string stores the value as a registry string type.
                    key.SetValue(name, keyValue);
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Returns true only when the named value exists and holds a string; a key that exists
        /// without such a value gives false.
        /// </summary>
        public static bool KeyExist(string key)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            // Logged only after the blank check, so blank input writes no log entry.
            Logger.Debug("P:keyValueName:{0}", key);

            Microsoft.Win32.RegistryKey hive = null;

            int firstBackslash = key.IndexOfAny(new char[] { '\\', '/' });
            if (firstBackslash == -1)
            {
                return false;
            }
            string rootHiveName = key.Substring(0, firstBackslash).ToUpper();
            switch (rootHiveName)
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    hive = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    hive = Microsoft.Win32.Registry.CurrentUser;
                    break;
                default:
                    return false;
            }

            string workingPath = key.Substring(firstBackslash + 1);

            if (hive != null)
            {
                string dir = Path.GetDirectoryName(workingPath);
                using (RegistryKey regKey = hive.OpenSubKey(dir))
                {
                    if (regKey == null)
                    {
                        return false;
                    }

                    string name = Path.GetFileName(workingPath);

                    var retVal = regKey.GetValue(name) as string;
                    if (retVal == null)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;    
            }
            
            return true;
        }


        /// <summary>
        /// Searches for available Tallatix application information in a given registry path.
        /// </summary>
        /// <param name="baseRegPath">The registry path that contains subpaths for each found Tallatix application.</param>
        /// <returns>A list containing found Tallatix applications as LexAppRegInfo structures.</returns>
        public static List<LexAppRegInfo> GetTallatixApplicationsFromRegistry(string baseRegPath)
        {
            var retVal = new List<LexAppRegInfo>();
            // One entry is produced per subkey, even when it holds neither value.
            var appSubkeys = GetAllSubkeys(baseRegPath);
            foreach (var appKey in appSubkeys)
            {
                var appValues = GetAllKeyValuePairs(baseRegPath + @"\" + appKey);
                // Value names match case-insensitively. A missing value gives a default pair whose
                // Value is null, so the field stays null.
                var nameKvp = appValues.FirstOrDefault(item => string.Equals(item.Key, RegKeys.AppName, StringComparison.InvariantCultureIgnoreCase));
                var ldcKvp  = appValues.FirstOrDefault(item => string.Equals(item.Key, RegKeys.LDC, StringComparison.InvariantCultureIgnoreCase));
                
                retVal.Add(new LexAppRegInfo() 
                {
                    Subkey = appKey, AppName = nameKvp.Value?.ToString(), AppLDCFile = ldcKvp.Value?.ToString()
                });
            }

            return retVal;
        }


        /// <summary>
        /// Parses a potential registry expression, combines them and returns a resulting file path.
        /// </summary>
        /// <param name="potentialRegistryPath">
        /// The potential registry path beginning with '/r' indicates a path where the registry root indication is the first part and the rest is the registry subkey including keyvaluename.
        /// The '/r' can optionally be followed with a ';' indicating a key containing a file path. After ';' another path, a folder or file path is appended to the resulting path.
        /// <example>
        /// For example, the parameterized value "/rHKLM\software\allrounder;Path\abc.txt" results in HKLM\software\allrounder which is joined with "Path\abc.txt" to a resulting string like "c:\Program Files\Allrounder\Path\abc.txt".
        /// The lefthand registry path has the following structure.
        /// 
        ///     HKCU\software\allrounder
        ///     |   |       |           |
        ///     |   |--------------------
        ///     |          Subkey       |
        ///     |-------------------------
        ///               Hive
        /// </example>
        /// </param>
        /// <returns>The resulting file path as string value.</returns>
        /// <exception cref="ArgumentException">Thrown when the parameter is too short, has no registry indication or the registry value could not be read.</exception>
        public static string ReadFileUrlFromRegistry(string potentialRegistryPath)
        {
            // The prefix may be "/r" or "-r" in any case and must be followed by at least one
            // character.
            if (potentialRegistryPath?.Length <= 2 ||
                (!potentialRegistryPath.StartsWith("/r", StringComparison.OrdinalIgnoreCase) &&
                 !potentialRegistryPath.StartsWith("-r", StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("Unable to read FileURL from registry. Parameter must start with /r or -r and must have a minimum length of 3 chars.");
            }

            string fileUrl = string.Empty;

            // Empty segments are dropped, so ";;" acts like ";". Only the first two segments are
            // used and any further ones are ignored.
            string[] registrySplit = (potentialRegistryPath).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (registrySplit.Length >= 1)
            {
                // Substring(2) removes the two-character prefix so that GetRegString receives
                // "HIVE\subkey\valueName".
                string registryPath = RegUtil.GetRegString(registrySplit[0].Substring(2));

                // GetRegString reports every failure as "", so an empty value read from the
                // registry is also rejected here.
                if (string.IsNullOrEmpty(registryPath))
                {
                    Logger.Error(string.Concat("Unable to read FileURL from property. Parameter ", potentialRegistryPath, " contains no valid RegistryPath."));
                    throw new ArgumentException(string.Concat("Unable to read FileURL from property. Parameter ", potentialRegistryPath, " contains no valid RegistryPath."));
                }

                // Get the file url from the second part right of ';' and append it to the path read from the registry.
                if (registrySplit.Length > 1)
                {
                    string combinePath = registrySplit[1];
                    
                    // For example, a registry value "C:\App" with segment "bin\a.txt" gives
                    // "C:\App\bin\a.txt". A rooted second segment replaces the registry path
                    // entirely.
                    return Path.Combine(registryPath, combinePath);
                }

                // The registry value only points at a file url. The found registry value is the lefthand path of the file URL and is used as the string to return.
                fileUrl = registryPath;
            }

            return fileUrl;
        }

    }
}
