using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Reads and writes the XML of a telemetry file:
    /// &lt;Telemetry&gt; with &lt;Head&gt; (head data, window, AllOnBoard), &lt;Versions&gt; (first use per version),
    /// &lt;Flags&gt;, &lt;Usage&gt; (usages per company) and &lt;Records&gt; (records with their fields).
    /// </summary>
    internal static class TelemetryAccessor
    {
        public static TelemetryData BuildNewTelemetry(HeadInfo headInfo, string firstUsedVersion)
        {
            var head = new XElement("Head",
                new XAttribute("materialNr", headInfo.MaterialNr ?? ""),
                new XAttribute("databaseId", headInfo.DatabaseId ?? ""),
                new XAttribute("installationDate", headInfo.InstallationDate),
                new XAttribute("sessionName", headInfo.SessionName ?? ""),
                new XAttribute("start", headInfo.Start),
                new XAttribute("end", headInfo.End),
                new XAttribute("allOnBoard", false),
                new XAttribute("created", DateTime.Now));
            var telemetryData = new TelemetryData(new XDocument(new XElement("Telemetry", head,
                new XElement("Versions"), new XElement("Flags"), new XElement("Usage"), new XElement("Records"))));
            UpdateFirstUsed(telemetryData, firstUsedVersion);
            return telemetryData;
        }

        public static string GetSessionName(TelemetryData telemetryData)
        {
            return (string)Head(telemetryData).Attribute("sessionName");
        }

        public static DateTime GetStartDate(TelemetryData telemetryData)
        {
            return (DateTime)Head(telemetryData).Attribute("start");
        }

        public static void SetStartDate(TelemetryData telemetryData, DateTime start)
        {
            Head(telemetryData).SetAttributeValue("start", start);
        }

        public static DateTime GetEndDate(TelemetryData telemetryData)
        {
            return (DateTime)Head(telemetryData).Attribute("end");
        }

        public static void SetEndDate(TelemetryData telemetryData, DateTime end)
        {
            Head(telemetryData).SetAttributeValue("end", end);
        }

        public static bool IsAllOnBoard(TelemetryData telemetryData)
        {
            return (bool?)Head(telemetryData).Attribute("allOnBoard") ?? false;
        }

        public static void SetAllOnBoard(TelemetryData telemetryData, bool value)
        {
            Head(telemetryData).SetAttributeValue("allOnBoard", value);
        }

        public static bool IsDataExisting(TelemetryData telemetryData)
        {
            return Section(telemetryData, "Records").HasElements;
        }

        public static void UpdateFirstUsed(TelemetryData telemetryData, string version)
        {
            var versions = Section(telemetryData, "Versions");
            if (version != null && !versions.Elements("Version").Any(v => (string)v.Attribute("number") == version))
            {
                versions.Add(new XElement("Version", new XAttribute("number", version), new XAttribute("firstUsed", DateTime.Now)));
            }
        }

        public static void IncrementUsage(TelemetryData telemetryData, string companyId)
        {
            var company = GetOrAdd(Section(telemetryData, "Usage"), "Company", "id", companyId);
            company.SetAttributeValue("count", ((int?)company.Attribute("count") ?? 0) + 1);
        }

        public static bool GetFlag(TelemetryData telemetryData, string name)
        {
            var flag = Section(telemetryData, "Flags").Elements("Flag").FirstOrDefault(f => (string)f.Attribute("name") == name);
            return flag != null && (bool)flag.Attribute("value");
        }

        public static void SetFlag(TelemetryData telemetryData, string name, bool value)
        {
            GetOrAdd(Section(telemetryData, "Flags"), "Flag", "name", name).SetAttributeValue("value", value);
        }

        /// <summary>
        /// Adds the record (per name and company) or aggregates its fields with the stored ones: through the
        /// field's delegate, else through the COM callback, else the new value replaces the old one.
        /// </summary>
        public static void AddRecord(TelemetryData telemetryData, Record record, string version, string companyId)
        {
            var records = Section(telemetryData, "Records");
            var recordElement = records.Elements("Record").FirstOrDefault(r =>
                (string)r.Attribute("name") == record.Name && (string)r.Attribute("company") == companyId);
            if (recordElement == null)
            {
                recordElement = new XElement("Record", new XAttribute("name", record.Name), companyId == null ? null : new XAttribute("company", companyId));
                records.Add(recordElement);
            }

            foreach (var field in record.Fields)
            {
                var fieldElement = GetOrAdd(recordElement, "Field", "name", field.Name);
                var storedValue = (string)fieldElement.Attribute("value");
                object value = field.Value;
                if (storedValue != null)
                {
                    if (field.Aggregation != null)
                    {
                        value = field.Aggregation(storedValue, field.Value);
                    }
                    else if (field.Callback != null)
                    {
                        value = field.Callback.Aggregate(storedValue, field.Value);
                    }
                }
                field.AggregationCount = ((int?)fieldElement.Attribute("count") ?? 0) + 1;
                field.Version = version;
                fieldElement.SetAttributeValue("value", Convert.ToString(value, CultureInfo.InvariantCulture));
                fieldElement.SetAttributeValue("count", field.AggregationCount);
                fieldElement.SetAttributeValue("version", version);
            }
        }

        private static XElement Head(TelemetryData telemetryData)
        {
            return Section(telemetryData, "Head");
        }

        private static XElement Section(TelemetryData telemetryData, string name)
        {
            var root = telemetryData.Document.Root;
            var section = root.Element(name);
            if (section == null)
            {
                section = new XElement(name);
                root.Add(section);
            }
            return section;
        }

        private static XElement GetOrAdd(XElement parent, string elementName, string keyAttribute, string key)
        {
            var element = parent.Elements(elementName).FirstOrDefault(e => (string)e.Attribute(keyAttribute) == key);
            if (element == null)
            {
                element = new XElement(elementName, new XAttribute(keyAttribute, key));
                parent.Add(element);
            }
            return element;
        }
    }
}
