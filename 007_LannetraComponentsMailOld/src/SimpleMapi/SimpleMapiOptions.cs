using Microsoft.Win32;

namespace Lannetra.Components.MailOld.SimpleMapi
{
    /// <summary>
    /// Optionen für die Wahl der Mail-Schnittstelle. Die Werte stehen als "1" unter
    /// HKCU\Software\Tallatix\Tallatix\Optionen, wie die Optionen des .msg-Exports.
    /// </summary>
    public static class SimpleMapiOptions
    {
        private const string RegPath = @"Software\Tallatix\Tallatix\Optionen";

        /// <summary>Simple MAPI statt Outlook verwenden, wenn Outlook nicht virtualisiert ist.</summary>
        public static bool UseSMapiFallback => GetOption("UseSMapiFallback");

        /// <summary>Simple MAPI immer verwenden.</summary>
        public static bool ForceSMapiFallback => GetOption("ForceSMapiFallback");

        /// <summary>Versand über ein gespeichertes SMTP-Konto bevorzugen.</summary>
        public static bool PrefereSmtp => GetOption("PrefereSmtp");

        /// <summary>
        /// Ein virtualisiertes Outlook (Click-to-Run) bietet Simple MAPI nicht an.
        /// </summary>
        public static bool IsVirtualOutlook
        {
            get
            {
                foreach (var version in new[] { "14.0", "15.0", "16.0" })
                {
                    if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\" + version + @"\Common\InstallRoot\Virtual")?.GetValue("VirtualOutlook") != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private static bool GetOption(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegPath))
            {
                return key?.GetValue(name) as string == "1";
            }
        }
    }
}
