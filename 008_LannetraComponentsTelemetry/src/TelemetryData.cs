using System.Xml.Linq;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Inhalt einer Telemetrie-Datei; ohne Dokument gibt es keine Messung.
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
