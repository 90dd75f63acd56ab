/*
 * Reads registry values and subkey counts, trying the 32-bit registry view before the 64-bit one,
 * so entries written under either view are found. Each lookup opens its keys anew and disposes
 * them. A missing key counts the same as a missing value: a null value or a null count.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Lannetra.Components.Mail.Helper
{
    internal static class MailRegistryHelper
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The option is on only when the value under the Tallatix options key is the string "1".
        /// </summary>
        public static bool GetTallatixMailOption(string valueName)
        {
            return TryGetValue(RegistryHive.CurrentUser, @"Software\Tallatix\Tallatix\Optionen", valueName, out string value) &&
                   value.Equals("1");
        }

        /// <summary>
        /// valueName is not used; only the subkey count of the key matters.
        /// </summary>
        public static bool HasSubKeys(RegistryHive hive, string subKey, string valueName)
        {
            int? subKeyCount;

            // The count is null when the key is missing, and the lifted comparison null > 0 is
            // false, so a missing key falls through to the next view.
            using (var key = GetRegistryKey(hive, subKey, RegistryView.Registry32))
                subKeyCount = key?.SubKeyCount;
            if (subKeyCount > 0)
            {
                _logger.Log(LogLevel.Debug, $"Subkeys found in registry key '{subKey}' for x86-application");
                return true;
            }

            using (var key = GetRegistryKey(hive, subKey, RegistryView.Registry64))
                subKeyCount = key?.SubKeyCount;
            if (subKeyCount > 0)
            {
                _logger.Log(LogLevel.Debug, $"Subkeys found in registry key '{subKey}' for x64-application");
                return true;
            }

            return false;
        }

        public static bool HasValue(RegistryHive hive, string subKey, string valueName)
        {
            // The value is read as object, so any stored type counts as present.
            return TryGetValue(hive, subKey, valueName, out object _);
        }

        public static bool TryGetValue<T>(RegistryHive hive, string subKey, string valueName, out T value)
        {
            value = ReadRegistryValue<T>(hive, subKey, valueName, RegistryView.Registry32);
            // A null read, whether from a missing key or a missing value, falls through to the
            // 64-bit view.
            if (value != null)
            {
                _logger.Log(LogLevel.Debug, $"Value '{valueName}' found in registry key '{subKey}' for x86-application");
                return true;
            }

            // When both views miss, value holds the null from this last read.
            value = ReadRegistryValue<T>(hive, subKey, valueName, RegistryView.Registry64);
            if (value != null)
            {
                _logger.Log(LogLevel.Debug, $"Value '{valueName}' found in registry key '{subKey}' for x64-application");
                return true;
            }

            return false;
        }

        public static bool TryGetValue<T>(List<RegistryHive> hiveList, string subKey, string valueName, out T value)
        {
            // Hives are tried in list order and the first hit wins; an empty list gives default
            // and false.
            foreach (var hive in hiveList)
                if (TryGetValue(hive, subKey, valueName, out value))
                    return true;

            value = default;
            return false;
        }

        private static T ReadRegistryValue<T>(RegistryHive hive, string subKey, string valueName, RegistryView view)
        {
            using (var baseKey = GetRegistryKey(hive, subKey, view))
            {
                // A missing subkey yields null before GetValue runs. A null valueName reads the
                // key's default value.
                return (T) baseKey?.GetValue(valueName);
            }
        }

        private static RegistryKey GetRegistryKey(RegistryHive hive, string subKey, RegistryView view)
        {
            // Only the base key is disposed here; the opened subkey is a separate handle that the
            // caller disposes. A missing subkey makes OpenSubKey return null.
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                return baseKey.OpenSubKey(subKey);
            }
        }
    }
}
