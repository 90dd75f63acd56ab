using Lannetra.Telemetry.UserPermission;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// The user's consent to telemetry; the same answer as TelemetrySettings.IsTelemetryEnabled().
    /// </summary>
    internal static class UserAgreementProvider
    {
        public static bool HasUserAgreed
        {
            get { return TelemetrySettings.IsTelemetryEnabled(); }
        }
    }
}
