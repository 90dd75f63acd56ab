using System;
using System.IO;
using System.Xml;
using Lannetra.Components.Telemetry;
using Xunit;

namespace Tests.Telemetry
{
    public class TelemetryTriggerTests : TelemetryTestBase
    {
        [Fact]
        public void SampleHelpItem_CreatesSessionFile()
        {
            // The help item is picked from the sample context help file the way the Info Service picks it.
            var document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Telemetry", "lxcontext_telemetry.xml"));
            string helpItem = document.SelectSingleNode("descendant::helpitem[dialogid='Lannetra.Components.Telemetry.Trigger']").OuterXml;

            TelemetryTrigger.ExecuteTrigger("99999", "1.0.0.0", null, 1, helpItem);

            Assert.Equal("InfoService-1", SessionName("99999"));
            var telemetry = Lannetra.Components.Telemetry.Telemetry.GetInstance("99999", "1.0.0.0");
            Assert.Equal(TelemetryState.New, telemetry.State);
            Assert.True(telemetry.IsAcceptingRecords);
        }

        [Fact]
        public void DeleteRunsBeforeCreate_SoANewSessionReplacesTheListedOne()
        {
            Start("T2", Measurement("T2", "Old"));
            Assert.Equal("Old", SessionName("T2"));

            Start("T2", Measurement("T2", "New") + "<delete session=\"Other\" />");
            Assert.Equal("Old", SessionName("T2"));

            Start("T2", Measurement("T2", "New") + "<delete session=\"Old\" />");
            Assert.Equal("New", SessionName("T2"));
        }

        [Fact]
        public void ChangeTrigger_MovesEnd_AndAFutureStartDropsTheSession()
        {
            var telemetry = Start("T3");
            // Installation was yesterday: "+1" is today 00:00, so the window is over.
            Start("T3", "<change session=\"S1\" end=\"+1\" />");
            Assert.Equal(TelemetryState.AboutToEnd, telemetry.State);

            // A change whose end lies before the stored start is invalid and changes nothing.
            Start("T3", "<change session=\"S1\" end=\"2000-01-01\" />");
            Assert.Equal(TelemetryState.AboutToEnd, telemetry.State);

            Start("T3", "<change session=\"S1\" start=\"+5\" end=\"+10\" />");
            Assert.False(File.Exists(FilePath("T3")));
            Assert.Equal(TelemetryState.Idle, telemetry.State);
        }

        [Fact]
        public void LosingDrawOrInvalidWindow_CreatesNoSession()
        {
            Start("T4", Measurement("T4", percentage: 0));
            Start("T4", Measurement("T4", start: "+10", end: "+5"));
            Start("T4", Measurement("Other"));
            Assert.False(File.Exists(FilePath("T4")));
        }
    }
}
