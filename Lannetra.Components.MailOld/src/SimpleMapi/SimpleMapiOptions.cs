using Microsoft.Win32;

namespace Lannetra.Components.MailOld.SimpleMapi
{
    /// <summary>
    /// Options for choosing the mail interface. The values are stored as "1" under
    /// HKCU\Software\Tallatix\Tallatix\Optionen, like the options of the .msg export.
    /// </summary>
    public static class SimpleMapiOptions
    {
        private const string RegPath = @"Software\Tallatix\Tallatix\Optionen";

        /// <summary>Use Simple MAPI instead of Outlook if Outlook is not virtualized.</summary>
        public static bool UseSMapiFallback => GetOption("UseSMapiFallback");

        /// <summary>Always use Simple MAPI.</summary>
        public static bool ForceSMapiFallback => GetOption("ForceSMapiFallback");

        /// <summary>Prefer sending via a saved SMTP account.</summary>
        public static bool PrefereSmtp => GetOption("PrefereSmtp");

        /// <summary>
        /// A virtualized Outlook (Click-to-Run) does not offer Simple MAPI.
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
