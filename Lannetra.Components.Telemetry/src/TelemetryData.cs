using System.Xml.Linq;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Content of a telemetry file; without a document there is no measurement.
    /// </summary>
    internal class TelemetryData
    {
        public TelemetryData(XDocument document)
        {
            Document = document;
        }

        public XDocument Document { get; private set; }

        public bool IsExisting
        {
            get { return Document != null && Document.Root != null; }
        }
    }
}
