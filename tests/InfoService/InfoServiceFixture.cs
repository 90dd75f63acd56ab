using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Tallatix.InternetUpdate.BL.Configuration;
using Xunit;

namespace Tests.InfoService
{
    [CollectionDefinition("InfoService")]
    public class InfoServiceCollection : ICollectionFixture<InfoServiceFixture>
    {
    }

    /// <summary>
    /// The Info Service as a program of its own in the test root: MileRo.exe with its libraries copied to
    /// Root/bin, its MileRo.exe.config pointing configuration and log files into Root, and the registry value
    /// naming the feed folder (HKLM ...\Update Manager\Verzeichnisse\Daten), which the start reads.
    /// Started by mono with the environment of the test host (HOME, MONO_REGISTRY_PATH) and a temp folder
    /// of its own (the single-instance lock lies there).
    /// </summary>
    public class InfoServiceFixture : IDisposable
    {
        public const string DirectoriesKey = @"SOFTWARE\Tallatix\Gemeinsame Dateien\Update Manager\Verzeichnisse";
        public readonly string Root;
        public readonly string FeedFolder;
        public readonly string Bin;
        public readonly string LogFile;

        public InfoServiceFixture()
        {
            Root = Path.Combine(Environment.GetEnvironmentVariable("TALLATIX_TEST_ROOT"), "infoservice");
            FeedFolder = Path.Combine(Root, "feeds");
            Bin = Path.Combine(Root, "bin");
            LogFile = Path.Combine(Root, "log", "UpdateManager.log");
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(FeedFolder);
            Directory.CreateDirectory(Bin);
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            var output = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(output, "*.dll"))
                File.Copy(file, Path.Combine(Bin, Path.GetFileName(file)));
            File.Copy(Path.Combine(output, "MileRo.exe"), Path.Combine(Bin, "MileRo.exe"));
            File.WriteAllText(Path.Combine(Bin, "MileRo.exe.config"),
$@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""configfilesubpath"" value=""{Root}/config/updatemanager-config.xml"" />
    <add key=""logfolder"" value=""{Root}/log"" />
    <add key=""logarchive"" value=""{Root}/log/archive"" />
  </appSettings>
</configuration>");
            using (var key = Registry.LocalMachine.CreateSubKey(DirectoriesKey))
                key.SetValue("Daten", FeedFolder);
            ConfigManager.Instance.CreateWebAccess();
        }

        /// <summary>
        /// Starts MileRo.exe with the arguments.
        /// </summary>
        public Process Start(params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "MileRo.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = Bin
            };
            info.EnvironmentVariables["TMPDIR"] = Path.Combine(Root, "tmp");
            return Process.Start(info);
        }

        /// <summary>
        /// Starts MileRo.exe with the arguments and waits until it has ended.
        /// </summary>
        public void Run(params string[] args)
        {
            using (var process = Start(args))
                Assert.True(process.WaitForExit(60000), "MileRo " + string.Join(" ", args) + " did not end");
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(DirectoriesKey))
            {
                key.DeleteValue("Daten", false);
                key.DeleteValue("News", false);
            }
        }
    }
}
