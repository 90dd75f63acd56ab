using Lannetra.Telemetry.UserPermission;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Die Zustimmung des Benutzers zur Telemetrie; dieselbe Antwort wie TelemetrySettings.IsTelemetryEnabled().
    /// </summary>
    internal static class UserAgreementProvider
    {
        public static bool HasUserAgreed
        {
            get { return TelemetrySettings.IsTelemetryEnabled(); }
        }
    }
}
