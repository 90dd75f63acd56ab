using System.IO;
using System.Linq;
using Microsoft.Win32;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.INet;
using Xunit;

namespace Tests.UpdateBL
{
    /// <summary>The update search (DownloadManager.CheckForUpdates) against the sample installation.</summary>
    [Collection("UpdateBL")]
    public class UpdateSearchTests
    {
        private readonly SampleInstallation _sample;

        public UpdateSearchTests(SampleInstallation sample)
        {
            _sample = sample;
            _sample.Reset();
        }

        private int? Search(string product)
        {
            int? announced = null;
            UpdatesAvailableHandler handler = (sender, e) => announced = e.UpdateCount;
            SampleInstallation.Manager.UpdatesAvailable += handler;
            try
            {
                SampleInstallation.Manager.CheckForUpdates(product, SampleInstallation.Automatic);
            }
            finally
            {
                SampleInstallation.Manager.UpdatesAvailable -= handler;
            }
            return announced;
        }

        [Fact]
        public void FindsTheNewUpdatesOfTheInstalledProducts()
        {
            Assert.Equal(3, Search(""));

            var sections = SampleInstallation.Manager.GetDownloadItems().Select(i => i.Section).OrderBy(s => s);
            Assert.Equal(new[] { "Demo_1_1", "Demo_Dienst", "Demo_Plus", "Demo_Zusatz" }, sections);
            var update = _sample.Item("Demo_1_1");
            Assert.Equal("Tallatix Demo 1.1 Übersicht", update.Name);
            Assert.EndsWith("/demo/demo-1-1.zip?ausgabe=2024", update.Url);
            Assert.Equal(Path.Combine(_sample.Root, "install", "demo", "registrierung.dat"), update.OnlineRegFile);
            Assert.Equal(DownloadItemMethod.MethodInstallationService, _sample.Item("Demo_Dienst").DownloadMethod);

            // the fresh LDC replaced the local one, the old one is the backup, and the search stamped it
            var local = Path.Combine(_sample.Root, "install", "demo", "demo.ldc");
            Assert.NotEqual("", LdcFileHelper.GetValueByKey("Header", "UpdateDate", "", local));
            Assert.Equal("", LdcFileHelper.GetValueByKey("Demo_1_1", "Name", "", Path.Combine(_sample.Root, "install", "demo", "save", "demo.ldc")));

            // a second search finds the same updates (flags written by the first one are read back)
            Assert.Equal(3, Search(""));
        }

        [Fact]
        public void ProductWithoutNewUpdatesGivesNone()
        {
            Assert.Equal(0, Search("kasse"));
            Assert.Empty(SampleInstallation.Manager.GetDownloadItems());
        }

        [Fact]
        public void InstalledProductIsNotOfferedAgain()
        {
            using (var demo = Registry.LocalMachine.CreateSubKey(@"Software\Tallatix\Installiert\Demo"))
            {
                demo.SetValue("VERSION", "2.0");
            }
            using (var product = Registry.LocalMachine.CreateSubKey(SampleInstallation.Uninstall + "{6f1d2a10-0000-4000-8000-000000000001}"))
            {
                product.SetValue("DisplayVersion", "2.0.0.0");
            }
            Search("");
            var sections = SampleInstallation.Manager.GetDownloadItems().Select(i => i.Section).OrderBy(s => s);
            Assert.Equal(new[] { "Demo_Plus", "Demo_Zusatz" }, sections);
        }

        [Fact]
        public void UpdateAfterTheEndOfTheUpdateGuaranteeIsBlocked()
        {
            Search("demo");
            var plus = _sample.Item("Demo_Plus");
            Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_BLOCKED, plus.State);
            Assert.True(plus.BlockedUpdate);
            Assert.Equal(DOWNLOAD_ITEM_STATE.STATE_AVAILABLE, _sample.Item("Demo_Dienst").State);
            Assert.False(SampleInstallation.Manager.Download(new[] { plus }, SampleInstallation.Automatic));
        }

        [Fact]
        public void UpdateNotReleasedByTheAdministratorIsBlocked()
        {
            var updates = Path.Combine(_sample.Root, "netsetup", "InstallationService", "updates");
            Directory.CreateDirectory(updates);
            File.WriteAllText(Path.Combine(updates, "settings.xml"), "<settings><adminmode mode=\"1\"/></settings>");
            File.WriteAllText(Path.Combine(updates, "updates.xml"),
                "<updates><update setupcode=\"6f1d2a10-0000-4000-8000-000000000002\" isinstallable=\"false\"/></updates>");
            const string professional = @"software\tallatix\tallatix professional";
            using (var folders = Registry.LocalMachine.CreateSubKey(professional + @"\verzeichnisse"))
            {
                folders.SetValue("DatenNetsetup", Path.Combine(_sample.Root, "netsetup"));
            }
            try
            {
                Search("demo");
                Assert.True(_sample.Item("Demo_Plus").BlockedByAdmin);
                Assert.False(_sample.Item("Demo_1_1").BlockedByAdmin);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(professional);
            }
            Search("demo");
            Assert.False(_sample.Item("Demo_Plus").BlockedByAdmin);
        }

        [Fact]
        public void DownloadToABareFileNameLandsInTheCurrentFolder()
        {
            var previous = System.Environment.CurrentDirectory;
            System.Environment.CurrentDirectory = _sample.Root;
            try
            {
                new TallatixInternetAccess().DownloadFile($"http://127.0.0.1:{SampleInstallation.Port}/reachable.json", "reachable.json", SampleInstallation.Automatic);
                Assert.True(File.Exists(Path.Combine(_sample.Root, "reachable.json")));
            }
            finally
            {
                System.Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public void CorruptedLdcOnTheServerLeavesTheLocalOneInPlace()
        {
            var served = Path.Combine(_sample.Server, "kasse", "kasse.ldc");
            var local = Path.Combine(_sample.Root, "install", "kasse", "kasse.ldc");
            var original = File.ReadAllBytes(served);
            File.WriteAllText(served, File.ReadAllText(served).Replace("[~LDC_End]", ""));
            try
            {
                Assert.Equal(0, Search("kasse"));
                Assert.Contains("[~LDC_End]", File.ReadAllText(local));
                Assert.Equal("", LdcFileHelper.GetValueByKey("Header", "UpdateDate", "", local));
            }
            finally
            {
                File.WriteAllBytes(served, original);
            }
        }
    }
}
