using System.Threading;
using Lannetra.Components.Telemetry;
using Xunit;
using Record = Lannetra.Components.Telemetry.Record;

namespace Tests.Telemetry
{
    public class TelemetryRecordTests : TelemetryTestBase
    {
        [Fact]
        public void AddRecord_WithConsent_LandsAndAggregates()
        {
            SetConsent(true);
            var telemetry = Start("R1");
            telemetry.UseCompany("C1");

            telemetry.AddRecord(new Record("Usage", new Field("Count", 1, AggregationType.Sum), new Field("Client", "a", AggregationType.Last)));
            telemetry.AddRecord(new Record("Usage", new Field("Count", 2, AggregationType.Sum), new Field("Client", "b", AggregationType.Last)));

            Assert.Equal("3", StoredValue("R1", "Usage", "Count", "C1"));
            Assert.Equal("b", StoredValue("R1", "Usage", "Client", "C1"));
            Assert.Equal("2", (string)StoredField("R1", "Usage", "Count", "C1").Attribute("count"));
            Assert.Equal(TelemetryState.InProgress, telemetry.State);
        }

        [Fact]
        public void WithoutConsent_RecordIsDropped_ButMandatoryRecordIsKept()
        {
            var telemetry = Start("R2");
            telemetry.UseCompany("C1");

            telemetry.AddRecord(new Record("Optional", new Field("F", 1)));
            telemetry.AddMandatoryRecord(new Record("Mandatory", new Field("F", 1)));

            Assert.Null(StoredField("R2", "Optional", "F", "C1"));
            Assert.Equal("1", StoredValue("R2", "Mandatory", "F", "C1"));
        }

        [Fact]
        public void CompanyBoundRecord_NeedsACompany()
        {
            SetConsent(true);
            var telemetry = Start("R3");

            telemetry.AddRecord(new Record("Bound", new Field("F", 1)));
            telemetry.AddRecord(new Record("Independent", new Field("F", 1)), true);

            Assert.Null(StoredField("R3", "Bound", "F"));
            Assert.Equal("1", StoredValue("R3", "Independent", "F"));
        }

        [Fact]
        public void BeforeTheWindow_StateIsIdle_AndRecordsAreRefused()
        {
            SetConsent(true);
            var telemetry = Start("R4", Measurement("R4", start: "+5", end: "+10"));

            telemetry.AddRecord(new Record("R", new Field("F", 1)), true);

            Assert.Equal(TelemetryState.Idle, telemetry.State);
            Assert.False(telemetry.IsAcceptingRecords);
            Assert.Null(StoredField("R4", "R", "F"));
        }

        [Fact]
        public void AfterTheWindow_RecordsAreTakenUntilAllOnBoard()
        {
            SetConsent(true);
            var telemetry = Start("R5", Measurement("R5", start: "+0", end: "+1"));
            Assert.Equal(TelemetryState.AboutToEnd, telemetry.State);
            telemetry.AddRecord(new Record("R", new Field("F", 1, AggregationType.Sum)), true);
            Assert.False(telemetry.GetFlag("Asked"));
            telemetry.SetFlag("Asked", true);
            Assert.True(telemetry.GetFlag("Asked"));

            telemetry.IsAllOnBoard = true;
            telemetry.AddRecord(new Record("R", new Field("F", 1, AggregationType.Sum)), true);

            Assert.Equal(TelemetryState.Ended, telemetry.State);
            Assert.False(telemetry.IsAcceptingRecords);
            Assert.Equal("1", StoredValue("R5", "R", "F"));
        }

        [Fact]
        public void DialogRecord_CountsAgainOnlyAfterTheCooldown()
        {
            SetConsent(true);
            var telemetry = Start("R6");

            telemetry.AddDialogRecord("Options");
            telemetry.AddDialogRecord("Options");
            Assert.Equal("1", StoredValue("R6", "Dialog:Options", "DisplayCount"));

            Thread.Sleep(2100);
            telemetry.AddDialogRecord("Options");
            Assert.Equal("2", StoredValue("R6", "Dialog:Options", "DisplayCount"));
        }
    }
}
