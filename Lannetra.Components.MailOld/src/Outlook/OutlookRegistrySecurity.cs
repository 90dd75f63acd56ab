using Microsoft.Win32;

using System;
using System.Text;

namespace Lannetra.Components.MailOld.Outlook
{
    /// <summary>
    /// Reads the Outlook security policies for Simple MAPI sending and the Cortana MAPI helper registration.
    /// </summary>
    public class OutlookRegistrySecurity
    {
        private const string CortanaMapiHelperGuid = "{3BFADDE5-09ED-42AE-8190-2E68B650CFE6}";

        private string _cortanaMapiHelperName;
        private bool _cortanaCLSIDFound;
        private bool _cortanaInProcServer32Found;

        public OutlookRegistrySecuritySetting Outlook14 { get; set; }

        public OutlookRegistrySecuritySetting Outlook15 { get; set; }

        public OutlookRegistrySecuritySetting Outlook16 { get; set; }

        public bool IsCortanaMapiHelperFound { get; set; }

        /// <summary>
        /// All checks run once here, so the properties show the registry as it was when the object
        /// was built.
        /// </summary>
        internal OutlookRegistrySecurity()
        {
            CheckOffice14();
            CheckOffice15();
            CheckOffice16();
            CheckCortanaMAPI();
        }

        private void CheckOffice16()
        {
            Outlook16 = ReadSecuritySetting("16.0");
        }

        private void CheckOffice15()
        {
            Outlook15 = ReadSecuritySetting("15.0");
        }

        private void CheckOffice14()
        {
            Outlook14 = ReadSecuritySetting("14.0");
        }

        private static OutlookRegistrySecuritySetting ReadSecuritySetting(string officeVersion)
        {
            RegistryKey securityKey = Registry.CurrentUser.OpenSubKey($@"Software\Policies\Microsoft\Office\{officeVersion}\Outlook\Security");
            if (securityKey == null)
            {
                return OutlookRegistrySecuritySetting.TreeNotFound;
            }

            // No policy key for this Office version at all, which is reported apart from a key
            // present without the value.
            using (securityKey)
            {
                object promptValue = securityKey.GetValue("PromptSimpleMAPISend", null);
                if (promptValue == null)
                {
                    return OutlookRegistrySecuritySetting.NotSet;
                }

                // Only 2 and 1 have their own meaning; any other number, including 0, is reported
                // as AskAll.
                int setting = Convert.ToInt32(promptValue);
                if (setting == 2)
                {
                    return OutlookRegistrySecuritySetting.AllowAll;
                }

                if (setting == 1)
                {
                    return OutlookRegistrySecuritySetting.Default;
                }

                return OutlookRegistrySecuritySetting.AskAll;
            }
        }

        /// <summary>
        /// The AppID key decides IsCortanaMapiHelperFound; the CLSID and InProcServer32 keys only
        /// add detail for ToString.
        /// </summary>
        private void CheckCortanaMAPI()
        {
            RegistryKey appIdKey = Registry.ClassesRoot.OpenSubKey(@"AppID\" + CortanaMapiHelperGuid);
            if (appIdKey == null)
            {
                IsCortanaMapiHelperFound = false;
                return;
            }

            IsCortanaMapiHelperFound = true;
            object helperName = appIdKey.GetValue(null, null);
            if (helperName != null)
            {
                _cortanaMapiHelperName = helperName.ToString();
            }

            // InProcServer32 is only looked at when the CLSID key exists; otherwise its flag stays
            // false and ToString reports it as missing.
            if (Registry.ClassesRoot.OpenSubKey(@"CLSID\" + CortanaMapiHelperGuid) != null)
            {
                _cortanaCLSIDFound = true;
                RegistryKey inProcServerKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + CortanaMapiHelperGuid + @"\InProcServer32");
                _cortanaInProcServer32Found = inProcServerKey != null;
            }
            else
            {
                _cortanaCLSIDFound = false;
            }
        }

        public override string ToString()
        {
            return string.Format("Office 14={0},Office 15={1},Office 16={2},CortanaMapiHelper={3}", Outlook14, Outlook15, Outlook16, GetCortanaInfo());
        }

        private string GetCortanaInfo()
        {
            // Both the AppID and CLSID keys are absent, so there is nothing more to describe.
            if (!IsCortanaMapiHelperFound && !_cortanaCLSIDFound)
            {
                return "not in registry";
            }

            StringBuilder info = new StringBuilder();
            if (IsCortanaMapiHelperFound && _cortanaCLSIDFound)
            {
                info.Append("AppID and CLSID found, ");
            }
            else if (!IsCortanaMapiHelperFound)
            {
                info.Append("No AppID but CLSID found, ");
            }
            else
            {
                info.Append("AppID but no CLSID found, ");
            }

            info.Append(_cortanaInProcServer32Found ? "InProcServer32 found, " : "InProcServer32 missing, ");

            if (!string.IsNullOrEmpty(_cortanaMapiHelperName))
            {
                info.Append(_cortanaMapiHelperName);
            }
            else
            {
                info.Append("Name missing");
            }

            return info.ToString();
        }
    }
}
