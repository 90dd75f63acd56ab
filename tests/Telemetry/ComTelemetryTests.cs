using Lannetra.Components.Telemetry;
using Xunit;
using Record = Lannetra.Components.Telemetry.Record;
using ComTelemetry = Lannetra.Components.Telemetry.COM.ITelemetry;

namespace Tests.Telemetry
{
    public class ComTelemetryTests : TelemetryTestBase
    {
        [Fact]
        public void InstanceMadeTheComWay_WritesIntoTheCurrentSession()
        {
            SetConsent(true);
            var telemetry = Start("C1");
            telemetry.AddRecord(new Record("Components.Mail", new Field("Reads", 1, AggregationType.Sum)), true);

            ComTelemetry com = new Lannetra.Components.Telemetry.Telemetry();
            com.AddRecordCompanyIndependent(new Record("Components.Mail", new Field("Reads", 1, AggregationType.Sum)));
            // The current instance sees the COM instance's save and aggregates on top of it.
            telemetry.AddRecord(new Record("Components.Mail", new Field("Reads", 1, AggregationType.Sum)), true);

            Assert.Equal("3", StoredValue("C1", "Components.Mail", "Reads"));
            Assert.Equal(TelemetryState.InProgress, com.State);
        }
    }
}
