/*
 * Answers questions about the installed mail setup by probing fixed registry keys through
 * MailRegistryHelper, which checks both the 32-bit and the 64-bit registry view.
 * GetWindowsDefaultMailClient maps the default value of the Clients\Mail key to a sender type. The
 * other checks only test whether a value or subkeys exist.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.Components.Mail.Shared.Enums;

namespace Lannetra.Components.Mail.Helper
{
    internal static class MailEnvironment
    {
        public static MailSenderType GetWindowsDefaultMailClient()
        {
            // Current user is tried before local machine, and the first hive holding a default
            // value decides, even when its text is unknown. Example: "Foo" under current user and
            // "Microsoft Outlook" under local machine gives None.
            if (!MailRegistryHelper.TryGetValue(new List<RegistryHive> { RegistryHive.CurrentUser, RegistryHive.LocalMachine }, @"SOFTWARE\Clients\Mail",
                    null, out string mailClientType))
                return MailSenderType.None;

            // Matching is exact and case-sensitive; any other client name gives None.
            switch (mailClientType)
            {
                case "Microsoft Outlook":
                    return MailSenderType.MicrosoftOutlook;

                case "Mozilla Thunderbird":
                    return MailSenderType.MozillaThunderbird;

                default:
                    return MailSenderType.None;
            }
        }

        internal static bool IsOutlookInstalled()
        {
            // A null value name reads the key's default value, so the key must carry one; a
            // present but empty key gives false.
            return MailRegistryHelper.HasValue(RegistryHive.LocalMachine, @"SOFTWARE\Clients\Mail\Microsoft Outlook", null);
        }

        internal static bool IsOutlookUwpInstalled()
        {
            return MailRegistryHelper.HasValue(RegistryHive.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\outlook.exe",
                null);
        }

        internal static bool IsVirtualOutlookInstalled()
        {
            // Checks Office 15.0, then 16.0, then 14.0, and stops at the first key holding a
            // VirtualOutlook value.
            return MailRegistryHelper.HasValue(RegistryHive.LocalMachine,
                       @"SOFTWARE\Microsoft\Office\15.0\Common\InstallRoot\Virtual", "VirtualOutlook")
                   || MailRegistryHelper.HasValue(RegistryHive.LocalMachine,
                       @"SOFTWARE\Microsoft\Office\16.0\Common\InstallRoot\Virtual", "VirtualOutlook")
                   || MailRegistryHelper.HasValue(RegistryHive.LocalMachine,
                       @"SOFTWARE\Microsoft\Office\14.0\Common\InstallRoot\Virtual", "VirtualOutlook");
        }

        internal static bool IsOutlookConfigured()
        {
            // True when any Outlook profile subkey exists under Office 15.0 or 16.0; HasSubKeys
            // ignores the null value name.
            return MailRegistryHelper.HasSubKeys(RegistryHive.CurrentUser,
                       @"SOFTWARE\Microsoft\Office\15.0\Outlook\Profiles", null)
                   || MailRegistryHelper.HasSubKeys(RegistryHive.CurrentUser,
                       @"SOFTWARE\Microsoft\Office\16.0\Outlook\Profiles", null);
        }

        internal static bool IsThunderbirdInstalled()
        {
            return MailRegistryHelper.HasValue(RegistryHive.LocalMachine, @"SOFTWARE\Clients\Mail\Mozilla Thunderbird", null);
        }

        internal static bool IsSimpleMapiAvailable()
        {
            // Only the string "1" counts; a missing value or any other text gives false.
            return MailRegistryHelper.TryGetValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows Messaging Subsystem", "MAPI",
                       out string mapiStatus) && mapiStatus.Equals("1");
        }
    }
}
