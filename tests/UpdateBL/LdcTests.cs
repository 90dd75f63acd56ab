using System.IO;
using System.Text;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.General;
using Xunit;

namespace Tests.UpdateBL
{
    /// <summary>The LDC readers and the validation the update search rests on.</summary>
    public class LdcTests : System.IDisposable
    {
        private readonly string _file = Path.Combine(System.Environment.GetEnvironmentVariable("TALLATIX_TEST_ROOT"), "updatebl", "ldc-test.ldc");
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        public LdcTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file,
                "[Header]\r\nRedirURL=http://127.0.0.1:17210/demo/\r\n\r\n[~LDC_Start]\r\n\r\n" +
                "[Paket]\r\nName=Übersicht\r\nFileURL=http://h/p.zip?a=b\r\n\r\n[Zweites]\r\nName=Zwei\r\n\r\n[~LDC_End]\r\n", Latin1);
        }

        public void Dispose() => File.Delete(_file);

        [Fact]
        public void HelperReadsLatin1SplitsAtFirstEqualsAndStopsAtTheSectionEnd()
        {
            Assert.Equal("Übersicht", LdcFileHelper.GetValueByKey("paket", "name", "", _file));
            Assert.Equal("http://h/p.zip?a=b", LdcFileHelper.GetValueByKey("Paket", "FileURL", "", _file));
            Assert.Equal("fehlt", LdcFileHelper.GetValueByKey("Paket", "Size", "fehlt", _file));
            Assert.Equal("fehlt", LdcFileHelper.GetValueByKey("Paket", "Name", "fehlt", _file + ".nicht-da"));
            Assert.Equal(new[] { "Header", "~LDC_Start", "Paket", "Zweites", "~LDC_End" }, LdcFileHelper.GetSectionNames(_file));
        }

        [Fact]
        public void HelperWritesIntoTheSectionOrAppendsOne()
        {
            Assert.True(LdcFileHelper.WriteKeyValuePair("Paket", "Name", "Neu", _file));
            Assert.True(LdcFileHelper.WriteKeyValuePair("Zweites", "Update", "1", _file));
            Assert.True(LdcFileHelper.WriteKeyValuePair("Dritte", "Download", "0", _file));

            Assert.Equal("Neu", LdcFileHelper.GetValueByKey("Paket", "Name", "", _file));
            Assert.Equal("1", LdcFileHelper.GetValueByKey("Zweites", "Update", "", _file));
            Assert.Equal("Zwei", LdcFileHelper.GetValueByKey("Zweites", "Name", "", _file));
            Assert.Equal("0", LdcFileHelper.GetValueByKey("Dritte", "Download", "", _file));
        }

        [Fact]
        public void LdcReadMatchesKeysExactlyAndKeepsLaterEquals()
        {
            Assert.Equal("http://h/p.zip?a=b", Ldc.Read("paket", "FileURL", _file));
            Assert.Equal("", Ldc.Read("Paket", "fileurl", _file));
            Assert.Equal("std", Ldc.Read("Fehlt", "Name", _file, "std"));
            Assert.Throws<FileNotFoundException>(() => Ldc.Read("Paket", "Name", _file + ".nicht-da"));
        }

        [Fact]
        public void LdcWriteReplacesTheExactKeyAndAddsNewKeysToTheirSection()
        {
            Ldc.Write(_file, "File", "setup.exe", "Paket");
            Ldc.Write(_file, "Download", "0", "Dritte");
            Ldc.Write(_file, "Update", "1", "Dritte");

            Assert.Equal("http://h/p.zip?a=b", Ldc.Read("Paket", "FileURL", _file));
            Assert.Equal("setup.exe", Ldc.Read("Paket", "File", _file));
            Assert.Equal("Übersicht", Ldc.Read("Paket", "Name", _file));
            Assert.Equal("0", Ldc.Read("Dritte", "Download", _file));
            Assert.Equal("1", Ldc.Read("Dritte", "Update", _file));
        }

        [Fact]
        public void UpdateStatusOnTheProServerIsSetOnlyWhenWritten()
        {
            Assert.True(ProUpdates.SetUpdateStatus(_file));
            Assert.EndsWith(";" + System.Environment.MachineName, LdcFileHelper.GetValueByKey("Header", "Downloadstatus", "", _file));
            Assert.False(ProUpdates.SetUpdateStatus(_file + ".nicht-da"));
        }

        [Fact]
        public void AssistantIsOfferedOnlyWhenTheServerHasANewerOne()
        {
            var server = _file + ".server";
            File.WriteAllText(_file, "[Dnload]\r\nDateVer=5\r\nFileURL=http://h/assi.zip\r\nUpdate=1\r\n", Latin1);
            File.WriteAllText(server, "[Dnload]\r\nDateVer=5\r\nFileURL=http://h/assi.zip\r\n", Latin1);
            try
            {
                Assert.DoesNotContain("<Section>", new UpdatePreperation(_file, server).GetUpdates(true));
                File.WriteAllText(server, "[Dnload]\r\nDateVer=6\r\nFileURL=http://h/assi.zip\r\n", Latin1);
                Assert.Contains("<Section>Dnload</Section>", new UpdatePreperation(_file, server).GetUpdates(true));
            }
            finally
            {
                File.Delete(server);
            }
        }

        [Fact]
        public void LdcIsCorruptedWithOneMarkerOnlyOrWithoutAbsoluteRedirUrl()
        {
            Assert.False(LDCFileValidation.IsLdcCorrupted(new LDCFile(_file)));

            File.WriteAllText(_file, File.ReadAllText(_file, Latin1).Replace("[~LDC_End]", ""), Latin1);
            Assert.True(LDCFileValidation.IsLdcCorrupted(new LDCFile(_file)));

            File.WriteAllText(_file, "[Header]\r\nRedirURL=demo/\r\n\r\n[Paket]\r\nName=x\r\n", Latin1);
            Assert.True(LDCFileValidation.IsLdcCorrupted(new LDCFile(_file)));
            File.WriteAllText(_file, "[Header]\r\nRedirURL=http://127.0.0.1/\r\n\r\n[Paket]\r\nName=x\r\n", Latin1);
            Assert.False(LDCFileValidation.IsLdcCorrupted(new LDCFile(_file)));
        }
    }
}
