using System;
using System.Linq;
using Microsoft.Win32;

namespace Lannetra.Components.MailOld.Helper
{
    /// <summary>
    /// Liest aus der Registry, welche Mailprogramme installiert und als Standard eingetragen sind.
    /// </summary>
    internal static class MailRegistryHelper
    {
        private const string ClientsMail = @"SOFTWARE\Clients\Mail";

        /// <summary>
        /// Name des Standard-Mailprogramms (z.B. "Microsoft Outlook"), zuerst des Benutzers, dann des
        /// Rechners; ein leerer Text, wenn keines eingetragen ist.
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
        /// Die Outlook-App (UWP) trägt nur ihren App-Pfad für den Benutzer ein.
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
        /// Ein 64-Bit-Thunderbird trägt seine Version als "… (x64 …)" in der 64-Bit-Registry ein.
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
