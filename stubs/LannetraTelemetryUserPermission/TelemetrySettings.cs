// Stand-in for the maker's library Lannetra.Telemetry.UserPermission (not available here).
// The user's consent to telemetry is the HKCU value Software\Lannetra\Telemetry\Enabled (DWORD 1 = agreed);
// without that value the user has not agreed.
using System;
using Microsoft.Win32;

namespace Lannetra.Telemetry.UserPermission
{
    public static class TelemetrySettings
    {
        public const string KeyName = @"HKEY_CURRENT_USER\Software\Lannetra\Telemetry";

        public static bool IsTelemetryEnabled()
        {
            try
            {
                return Convert.ToString(Registry.GetValue(KeyName, "Enabled", null)) == "1";
            }
            catch
            {
                return false;
            }
        }
    }
}
