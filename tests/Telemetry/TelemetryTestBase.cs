using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lannetra.Components.Telemetry;
using Microsoft.Win32;

namespace Tests.Telemetry
{
    /// <summary>
    /// Each test gets its own telemetry folder (HKCU setting Folder) and starts without consent; Dispose removes the settings.
    /// </summary>
    public abstract class TelemetryTestBase : IDisposable
    {
        private const string SettingsKey = @"Software\Lannetra\Telemetry";
        protected readonly string Folder;

        protected TelemetryTestBase()
        {
            Folder = Path.Combine(Environment.GetEnvironmentVariable("TALLATIX_TEST_ROOT") ?? Path.GetTempPath(),
                                  "telemetry", Guid.NewGuid().ToString("N"));
            using (var key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("Folder", Folder);
                key.DeleteValue("Enabled", false);
            }
        }

        public virtual void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
        }

        protected static void SetConsent(bool agreed)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("Enabled", agreed ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        protected static string HelpItem(string triggerContent)
        {
            return "<helpitem><dialogid>Lannetra.Components.Telemetry.Trigger</dialogid><trigger>" + triggerContent + "</trigger></helpitem>";
        }

        protected static string Measurement(string materialNr, string session = "S1", string start = "+0", string end = "+3650", int percentage = 100)
        {
            return $"<measurement materialNr=\"{materialNr}\" session=\"{session}\" start=\"{start}\" end=\"{end}\" percentage=\"{percentage}\" />";
        }

        /// <summary>Runs the trigger as the Info Service does (one day since installation) and returns the instance.</summary>
        protected static Lannetra.Components.Telemetry.Telemetry Start(string materialNr, string triggerContent = null)
        {
            TelemetryTrigger.ExecuteTrigger(materialNr, "1.0.0.0", null, 1, HelpItem(triggerContent ?? Measurement(materialNr)));
            return Lannetra.Components.Telemetry.Telemetry.GetInstance(materialNr, "1.0.0.0");
        }

        protected string FilePath(string materialNr)
        {
            return Path.Combine(Folder, "Telemetry_" + materialNr + ".xml");
        }

        protected string SessionName(string materialNr)
        {
            return File.Exists(FilePath(materialNr))
                ? (string)XDocument.Load(FilePath(materialNr)).Root.Element("Head").Attribute("sessionName")
                : null;
        }

        /// <summary>The stored field element, or null.</summary>
        protected XElement StoredField(string materialNr, string record, string field, string company = null)
        {
            if (!File.Exists(FilePath(materialNr)))
                return null;
            return XDocument.Load(FilePath(materialNr)).Root.Element("Records").Elements("Record")
                .Where(r => (string)r.Attribute("name") == record && (string)r.Attribute("company") == company)
                .Elements("Field").FirstOrDefault(f => (string)f.Attribute("name") == field);
        }

        protected string StoredValue(string materialNr, string record, string field, string company = null)
        {
            return (string)StoredField(materialNr, record, field, company)?.Attribute("value");
        }
    }
}
