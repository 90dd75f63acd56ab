using System;
using System.IO;
using System.Linq;
using Lannetra.Common.WebHelp;
using Microsoft.Win32;
using Tests.Telemetry;
using Xunit;

namespace Tests.WebHelp
{
    /// <summary>
    /// ShowHelp through the stand-in viewer (stubs/HtmlHelpViewer), which writes what it would have opened to
    /// HELPVIEWER_LOG; the help call lands in a telemetry session of the test's own folder.
    /// </summary>
    public class ProductHelpCallerTests : TelemetryTestBase
    {
        private const string WebHelpKey = @"Software\Tallatix\WebHelp";
        private readonly string _log;
        private readonly string _chm;

        public ProductHelpCallerTests()
        {
            Directory.CreateDirectory(Folder);
            _log = Path.Combine(Folder, "viewer.log");
            _chm = Path.Combine(Folder, "Hilfe.chm");
            ChmWriter.Write(_chm, "/", "/html/", "/html/kontakte.htm", "/index.htm");
            Environment.SetEnvironmentVariable("HELPVIEWER_LOG", _log);
            using (var key = Registry.CurrentUser.CreateSubKey(WebHelpKey))
            {
                key.SetValue("OnlineHelpUrl", "http://127.0.0.1:17000/hilfe/");
            }
            SetConsent(true);
            Start("W1");
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("HELPVIEWER_LOG", null);
            Registry.CurrentUser.DeleteSubKeyTree(WebHelpKey, false);
            base.Dispose();
        }

        private string Opened()
        {
            return File.ReadAllLines(_log).Last();
        }

        [Fact]
        public void PageInLocalHelpFile_OpensTheHelpFile_AndRecordsFound()
        {
            var result = ProductHelpCaller.Instance.ShowHelp(_chm, "html/Kontakte.htm", true);

            Assert.Equal(ProductHelpCallerFactory.HelpTargetLocation.HelpFile, result);
            Assert.Equal("HTML Help: " + _chm + "::/html/Kontakte.htm", Opened());
            Assert.Equal("1", StoredValue("W1", "Components.WebHelp", "FoundInHelpFile"));
            Assert.Equal("Hilfe.chm::html/Kontakte.htm", StoredValue("W1", "Components.WebHelp", "LastTarget"));
        }

        [Fact]
        public void PageMissingFromHelpFile_OpensOnlineHelp_AndRecordsNotFound()
        {
            var result = ProductHelpCaller.Instance.ShowHelp(_chm, "html/fehlt.htm", true);

            Assert.Equal(ProductHelpCallerFactory.HelpTargetLocation.HelpFile, result);
            Assert.StartsWith("Browser: http://127.0.0.1:17000/hilfe/", Opened());
            Assert.EndsWith("/html/fehlt.htm", Opened());
            Assert.Equal("1", StoredValue("W1", "Components.WebHelp", "NotFoundInHelpFile"));
            Assert.Null(StoredValue("W1", "Components.WebHelp", "FoundInHelpFile"));
        }

        [Fact]
        public void MissingHelpFile_OpensOnlineHelp_AndRecordsNotFound()
        {
            var result = ProductHelpCaller.Instance.ShowHelp(Path.Combine(Folder, "Fehlt.chm"), "html/kontakte.htm", true);

            Assert.Equal(ProductHelpCallerFactory.HelpTargetLocation.HelpFile, result);
            Assert.EndsWith("/html/kontakte.htm", Opened());
            Assert.StartsWith("Browser: ", Opened());
            Assert.Equal("1", StoredValue("W1", "Components.WebHelp", "NotFoundInHelpFile"));
        }

        [Fact]
        public void TargetThatIsNoHelpPage_OpensInTheBrowserAsGiven()
        {
            var result = ProductHelpCaller.Instance.ShowHelp(_chm, "http://127.0.0.1:17000/faq", false);

            Assert.Equal(ProductHelpCallerFactory.HelpTargetLocation.WebPage, result);
            Assert.Equal("Browser: http://127.0.0.1:17000/faq", Opened());
            Assert.Equal("1", StoredValue("W1", "Components.WebHelp", "NotFoundInHelpFile"));
        }
    }
}
