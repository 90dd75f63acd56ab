using System;
using System.IO;
using System.Xml.Linq;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// One telemetry file per material number: &lt;folder&gt;\Telemetry_&lt;materialNr&gt;.xml. The folder is the
    /// HKCU value Software\Lannetra\Telemetry\Folder, else CommonApplicationData\Lannetra\Telemetry.
    /// </summary>
    internal class TelemetryStorage
    {
        internal const string SettingsKey = @"HKEY_CURRENT_USER\Software\Lannetra\Telemetry";

        public TelemetryStorage(string materialNr) : this(materialNr, GetDefaultFolder())
        {
        }

        public TelemetryStorage(string materialNr, string folder)
        {
            Folder = folder;
            FilePath = Path.Combine(folder, "Telemetry_" + materialNr + ".xml");
            Synchronizer = new StorageSynchronizer(FilePath);
        }

        public string Folder { get; private set; }

        public string FilePath { get; private set; }

        public StorageSynchronizer Synchronizer { get; private set; }

        public bool IsTelemetryFileExisting()
        {
            return File.Exists(FilePath);
        }

        public TelemetryData LoadTelemetryData()
        {
            var document = XDocument.Load(FilePath);
            Synchronizer.Update();
            return new TelemetryData(document);
        }

        public void SaveTelemetryData(TelemetryData telemetryData)
        {
            Directory.CreateDirectory(Folder);
            telemetryData.Document.Save(FilePath);
            Synchronizer.Update();
        }

        public void DeleteTelemetryData()
        {
            File.Delete(FilePath);
            Synchronizer.Update();
        }

        private static string GetDefaultFolder()
        {
            string folder = Microsoft.Win32.Registry.GetValue(SettingsKey, "Folder", null) as string;
            if (!string.IsNullOrEmpty(folder))
            {
                return folder;
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lannetra", "Telemetry");
        }
    }

    /// <summary>
    /// Remembers the file's state at the last load or save; once another process or instance has changed it,
    /// the cache is no longer synchronized.
    /// </summary>
    internal class StorageSynchronizer
    {
        private readonly string _filePath;
        private string _stamp;

        public StorageSynchronizer(string filePath)
        {
            _filePath = filePath;
        }

        public bool IsSynchronized()
        {
            return _stamp == GetStamp();
        }

        public void Update()
        {
            _stamp = GetStamp();
        }

        private string GetStamp()
        {
            var info = new FileInfo(_filePath);
            return info.Exists ? info.LastWriteTimeUtc.Ticks + ":" + info.Length : null;
        }
    }
}
