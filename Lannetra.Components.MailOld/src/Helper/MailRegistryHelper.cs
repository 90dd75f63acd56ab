using System;
using System.Linq;
using Microsoft.Win32;

namespace Lannetra.Components.MailOld.Helper
{
    /// <summary>
    /// Reads from the registry which mail clients are installed and registered as default.
    /// </summary>
    internal static class MailRegistryHelper
    {
        private const string ClientsMail = @"SOFTWARE\Clients\Mail";

        /// <summary>
        /// Name of the default mail client (e.g. "Microsoft Outlook"), first the user's, then the
        /// machine's; an empty string if none is registered.
        /// </summary>
        public static string GetDefaultMailClient()
        {
            return (Registry.CurrentUser.OpenSubKey(ClientsMail)?.GetValue(null) as string)
                   ?? (Registry.LocalMachine.OpenSubKey(ClientsMail)?.GetValue(null) as string)
                   ?? "";
        }

        public static bool HasOutlookClient()
        {
            return Registry.LocalMachine.OpenSubKey(ClientsMail + @"\Microsoft Outlook") != null;
        }

        public static bool HasTunderbirdClient()
        {
            return Registry.LocalMachine.OpenSubKey(ClientsMail + @"\Mozilla Thunderbird") != null;
        }

        public static bool IsSimpleMapiAvailable()
        {
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows Messaging Subsystem")?.GetValue("MAPI") as string == "1";
        }

        /// <summary>
        /// The Outlook app (UWP) only registers its app path for the user.
        /// </summary>
        public static bool HasOutlookUwpApp()
        {
            return Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\outlook.exe") != null;
        }

        public static bool IsWindows10()
        {
            var major = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion")?.GetValue("CurrentMajorVersionNumber");
            return major != null && Convert.ToInt32(major) >= 10;
        }

        /// <summary>
        /// A 64-bit Thunderbird registers its version as "… (x64 …)" in the 64-bit registry.
        /// </summary>
        public static bool IsThunderbird64()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = baseKey.OpenSubKey(@"SOFTWARE\Mozilla\Mozilla Thunderbird"))
            {
                return key != null && key.GetSubKeyNames().Any(name => name.Contains("(x64"));
            }
        }
    }
}
