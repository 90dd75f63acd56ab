using System;
using System.IO;
using System.Xml;
using Tallatix.InternetUpdate.BL.Configuration;
using Xunit;

namespace Tests.UpdateBL
{
    [Collection("UpdateBL")]
    public class ConfigManagerTests
    {
        [Fact]
        public void StoredValuesPersistInTheConfigFileOfTheRun()
        {
            var config = ConfigManager.Instance;
            Assert.StartsWith(Environment.GetEnvironmentVariable("TALLATIX_TEST_ROOT"), config.ConfigFilePath);

            var popup = new DateTime(2024, 5, 17, 8, 30, 0);
            config.LastPopupDate = popup;
            config.UpdateMode = UpdateMode.Manual;
            config.CloseXml();

            // what a restart reads: the file itself
            var file = new XmlDocument();
            file.Load(config.ConfigFilePath);
            Assert.Equal("Manual", file.DocumentElement["UpdateMode"].InnerText);
            config.OpenConfigFile();
            Assert.Equal(popup, config.LastPopupDate);
            Assert.Equal(UpdateMode.Manual, config.UpdateMode);

            config.UpdateMode = UpdateMode.Automatic;
            Assert.Equal(60000, config.MutexTimeout);
        }

        [Fact]
        public void MissingConfigFileIsCreatedFromTheDefault()
        {
            var config = ConfigManager.Instance;
            File.Delete(config.ConfigFilePath);
            config.OpenConfigFile();
            Assert.True(File.Exists(config.ConfigFilePath));
            Assert.Equal(DateTime.MinValue, config.LastPopupDate);
            Assert.Equal(UpdateMode.Automatic, config.UpdateMode);
        }

        [Fact]
        public void BrokenConfigFileIsReportedAsLisaException()
        {
            var config = ConfigManager.Instance;
            File.WriteAllText(config.ConfigFilePath, "<UpdateManagerConfig>");
            try
            {
                Assert.Throws<Tallatix.InternetUpdate.BL.ErrorHandling.LisaException>(() => config.OpenConfigFile());
            }
            finally
            {
                File.Delete(config.ConfigFilePath);
                config.OpenConfigFile();
            }
        }
    }
}
