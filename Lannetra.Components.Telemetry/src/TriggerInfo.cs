using System;

namespace Lannetra.Components.Telemetry
{
    internal class TriggerInfo
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public int Percentage { get; set; }
        public string SessionName { get; set; }
    }

    internal class HeadInfo
    {
        public HeadInfo(string materialNr, string databaseId, DateTime installationDate, DateTime start, DateTime end, string sessionName)
        {
            MaterialNr = materialNr;
            DatabaseId = databaseId;
            InstallationDate = installationDate;
            Start = start;
            End = end;
            SessionName = sessionName;
        }

        public string MaterialNr { get; private set; }
        public string DatabaseId { get; private set; }
        public DateTime InstallationDate { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        public string SessionName { get; private set; }
    }
}
