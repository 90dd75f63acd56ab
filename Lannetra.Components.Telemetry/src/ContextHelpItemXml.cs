using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Reads the trigger element of a context help item (dialogid Lannetra.Components.Telemetry.Trigger):
    /// <code>
    /// &lt;trigger&gt;
    ///   &lt;measurement materialNr="99999" version="1." session="S2" start="+0" end="2027-06-30" percentage="10"/&gt;
    ///   &lt;change session="S1" end="2026-12-31"/&gt;
    ///   &lt;delete session="S0"/&gt;
    /// &lt;/trigger&gt;
    /// </code>
    /// A date is absolute (yyyy-MM-dd) or "+N" days after installation; version is a prefix of the program
    /// version and may be left out.
    /// </summary>
    internal static class ContextHelpItemXml
    {
        public static XElement GetTriggerElement(XElement contextHelpItem)
        {
            return contextHelpItem?.DescendantsAndSelf("trigger").FirstOrDefault();
        }

        public static TriggerInfo GetMatchingActiveMeasurement(XElement triggerElement, string materialNr, string version,
                                                               DateTime installationDate)
        {
            var measurement = triggerElement.Elements("measurement").FirstOrDefault(m =>
                (string)m.Attribute("materialNr") == materialNr
                && (version ?? "").StartsWith((string)m.Attribute("version") ?? "", StringComparison.Ordinal));
            return measurement == null ? null : ToTriggerInfo(measurement, installationDate);
        }

        public static TriggerInfo GetMatchingChangedTrigger(XElement triggerElement, string sessionName, DateTime installationDate)
        {
            var change = triggerElement.Elements("change").FirstOrDefault(c => (string)c.Attribute("session") == sessionName);
            return change == null ? null : ToTriggerInfo(change, installationDate);
        }

        public static IEnumerable<string> GetMeasurementsToDelete(XElement triggerElement)
        {
            return triggerElement.Elements("delete").Select(d => (string)d.Attribute("session")).Where(s => s != null).ToList();
        }

        private static TriggerInfo ToTriggerInfo(XElement element, DateTime installationDate)
        {
            return new TriggerInfo
            {
                Start = ParseDate((string)element.Attribute("start"), installationDate),
                End = ParseDate((string)element.Attribute("end"), installationDate),
                Percentage = (int?)element.Attribute("percentage") ?? 100,
                SessionName = (string)element.Attribute("session")
            };
        }

        private static DateTime? ParseDate(string value, DateTime installationDate)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            if (value.StartsWith("+", StringComparison.Ordinal))
            {
                return installationDate.AddDays(int.Parse(value.Substring(1), CultureInfo.InvariantCulture));
            }
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
