using Lannetra.Components.Telemetry;
using Lannetra.Components.Telemetry.Measurement;
using Xunit;

namespace Tests.Telemetry
{
    public class GlobalMeasurementTests : TelemetryTestBase
    {
        [Fact]
        public void SystemInfo_WritesGlobalRecordsOnThisMachine()
        {
            SetConsent(true);
            var telemetry = Start("G1");
            telemetry.UseCompany("AnonymizedId");

            new GlobalMeasurement().SystemInfo();

            Assert.NotNull(StoredValue("G1", "Global.SystemInfo", "ScreenCount", "AnonymizedId"));
            Assert.Equal("0", StoredValue("G1", "Global.SystemInfo", "TouchEnabled", "AnonymizedId"));
            Assert.NotNull(StoredValue("G1", "Global.SystemInfo", "NetFramework", "AnonymizedId"));
            Assert.NotNull(StoredValue("G1", "Global.MSOffice", "InstallationsFound", "AnonymizedId"));
            Assert.NotNull(StoredValue("G1", "Global.TerminalServer", "RemoteDesktopSession", "AnonymizedId"));
            Assert.NotNull(StoredValue("G1", "Global.OperatingSystem", "ComputedName", "AnonymizedId"));
            Assert.NotNull(StoredValue("G1", "Global.Network.OverallAdapters", "IsIPv6Only", "AnonymizedId"));
        }

        [Fact]
        public void ServiceStatus_CountsStatusAndTransition_ThroughTheComInterface()
        {
            SetConsent(true);
            var telemetry = Start("G2");
            telemetry.UseCompany("AnonymizedId");
            IGlobalMeasurement measurement = new GlobalMeasurement();

            measurement.ServiceStatus("NoSuchTestService");
            measurement.ServiceStatus("NoSuchTestService");
            measurement.ServiceStatus("NoSuchTestService", "End");

            Assert.Equal("2", StoredValue("G2", "Global.ServiceStatus.NoSuchTestService", "NotFound", "AnonymizedId"));
            Assert.Equal("1", StoredValue("G2", "Global.ServiceStatus.NoSuchTestService", "StillNotRunning", "AnonymizedId"));
            Assert.Equal("1", StoredValue("G2", "Global.ServiceStatus.End.NoSuchTestService", "NotFound", "AnonymizedId"));
        }
    }
}
