using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lannetra.Components.Mail;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.UserInterface.Helpers;
using Lannetra.Components.MailOld;
using Lannetra.Components.MailOld.Generic;
using MimeKit;
using Xunit;
using MailFactory = Lannetra.Components.Mail.MailFactory;
using MailAttachment = Lannetra.Components.Mail.MailAttachment;
using OldMailFactory = Lannetra.Components.MailOld.MailFactory;

namespace Tests.Mail
{
    /// <summary>The COM mail API (MailFactory, MailConnector) and the account helpers for programs.</summary>
    public class MailFactoryTests : MailTestBase
    {
        private const string MailClientKey = @"Software\Tallatix\MailClient";

        [Fact]
        public void ComApiSendsOverSmtpDirectAndThroughTheConnector()
        {
            StartServer(17611);
            SaveAccounts(SmtpAccount(17611), new OAuthMailAccount { MailAddress = "ben@example.net", UserName = "ben@example.net" });
            // With Graph switched off by its stop switch, the connector still lists the OAuth2 accounts.
            var helpFile = Path.Combine(Folder, "help.xml");
            File.WriteAllText(helpFile, "<items><helpitem><dialogid>Lannetra.Components.MicrosoftGraph.StopSwitch</dialogid></helpitem></items>");
            SetEnvironment("LXCONTEXTHELP_FILES", helpFile);
            var factory = new MailFactory(MailConnectionTarget.PrefereSmtp);

            var mail = (IMailToSend)factory.GenerateMailObjectToSend(From, "ben@example.org;carl@example.org", null, null, "Rechnung 4711", "Guten Tag", AttachmentPath());
            factory.SendDirect(mail, false);
            using (var connector = factory.GetDefaultConnetorAndLogin(null))
            {
                Assert.Equal(new[] { From, "ben@example.net" }, connector.AvailableAccountNames);
                Assert.Equal(From, connector.DefaultFrom);
                connector.SendMail(factory.GenerateHtmlMailObjectToSend(From, "ben@example.org;;carl@example.org;", null, null, "Rechnung 4711", "<p>Guten Tag</p>", "Guten Tag",
                    new IMailAttachment[] { new MailAttachment(AttachmentPath()) }));
            }

            Assert.Equal(2, Server.Mails.Count);
            Assert.All(Server.Mails, m => Assert.Equal(new[] { "ben@example.org", "carl@example.org" }, m.Recipients));
            Assert.All(Server.Mails, m => Assert.Contains("filename=Rechnung.txt", m.Data));
            Assert.Contains("<p>Guten Tag</p>", Server.Mails[1].Data);
        }

        [Fact]
        public void ComApiSendsEachMailOverItsFromAccountsRoute()
        {
            StartServer(17614);
            SaveAccounts(SmtpAccount(17614), new OAuthMailAccount { MailAddress = "ben@example.net", UserName = "ben@example.net" });
            WithGraphStandIn(17623, folder =>
            {
                var factory = new MailFactory(MailConnectionTarget.PrefereSmtp);
                IMailToSend Mail(string from) => (IMailToSend)factory.GenerateMailObjectToSend(from, "carl@example.org", null, null, "Rechnung 4711", "Guten Tag", AttachmentPath());

                // A mail from the OAuth2 account goes over Graph; the next one from the SMTP account over SMTP again.
                factory.SendDirect(Mail("ben@example.net"), false);
                factory.SendDirect(Mail(From), false);
                using (var connector = factory.GetDefaultConnetorAndLogin(null))
                {
                    connector.SendMail(Mail("ben@example.net"));
                    Assert.Equal(new[] { From, "ben@example.net" }, connector.AvailableAccountNames);
                    Assert.Equal(From, connector.DefaultFrom);
                    connector.SendMail(Mail(From));
                }

                Assert.Equal(2, Directory.GetFiles(folder).Length);
            });
            Assert.Equal(2, Server.Mails.Count);
            Assert.All(Server.Mails, m => Assert.Equal(From, m.From));
        }

        [Fact]
        public void ComApiWithoutFromEndsInTheSendersMessage()
        {
            StartServer(17612);
            SaveAccounts(SmtpAccount(17612));
            var factory = new MailFactory(MailConnectionTarget.PrefereSmtp);
            var mail = (IMailToSend)factory.GenerateMailObjectToSend("ben@example.org", null, null, "Rechnung 4711", "Guten Tag", (string)null);

            var direct = Assert.Throws<MailMessageNotValidException>(() => factory.SendDirect(mail, false));
            Assert.Equal("no mail address was set as 'from' address", direct.Message);
            using (var connector = factory.GetDefaultConnetorAndLogin(null))
                Assert.Equal(direct.Message, Assert.Throws<MailMessageNotValidException>(() => connector.SendMail(mail)).Message);
            Assert.Empty(Server.Mails);
        }

        [Fact]
        public void DefaultClientFromTheRegistryPicksTheConnector()
        {
            Assert.Throws<TallatixMailException>(() => new MailFactory().GetDefaultConnetorAndLogin(null));

            SetUserValue(@"Software\Clients\Mail", null, "Mozilla Thunderbird");
            var outbox = Path.Combine(Folder, "outbox");
            Directory.CreateDirectory(outbox);
            SetEnvironment("MAPI32_STUB_OUTBOX", outbox);
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var factory = new MailFactory();

            Assert.False(factory.IsOutlookUsedAsDefault());
            using (var connector = factory.GetDefaultConnetorAndLogin(null))
            {
                Assert.Empty(connector.AvailableAccountNames);
                Assert.False(connector.IsDisplayMailSupported());
                connector.SendMail(factory.GenerateMailObjectToSend("ben@example.org;carl@example.org", null, null, "Rechnung 4711", "Guten Tag", AttachmentPath()));
            }

            var mail = MimeMessage.Load(Assert.Single(Directory.GetFiles(outbox)));
            Assert.Equal(new[] { "ben@example.org", "carl@example.org" }, mail.To.Mailboxes.Select(m => m.Address));
        }

        private class RecordingLogger : IMailLibLogger
        {
            public readonly List<string> Lines = new List<string>();
            public void Log(string level, string message) => Lines.Add(level + " " + message);
        }

        [Fact]
        public void FallbackHandsEverythingToTheOldComponent()
        {
            SetUserValue(MailClientKey, "fallbackOldMailComponent", "0");
            SetUserValue(@"Software\Tallatix\Tallatix\Optionen", "UseMsgExportFallback", "1");
            SetUserValue(@"Software\Tallatix\Tallatix\Optionen", "MsgExportFallbackPath", Folder);
            var logger = new RecordingLogger();
            OldMailFactory.Logger = logger;
            try
            {
                var factory = new MailFactory(MailConnectionTarget.DefaultApplication) { DefaultBccAddress = "chef@example.org" };
                Assert.Contains("Trace new MailFactory(DefaultApplication)", logger.Lines);

                var mail = (IMailToSend)factory.GenerateMailObjectToSend(From, "ben@example.org;carl@example.org", null, null, "Rechnung 4711", "Guten Tag", AttachmentPath());
                Assert.IsType<Lannetra.Components.MailOld.Generic.MailToSend>(mail);
                Assert.Equal("chef@example.org", Assert.Single(mail.Bcc).Address);
                factory.SendDirect(mail, false);
            }
            finally
            {
                OldMailFactory.Logger = null;
            }

            Assert.Single(Directory.GetFiles(Folder, "*.msg"));
        }

        [Fact]
        public void ConfigurationHelpersPointTheStoragesAtTheCompany()
        {
            var company = "mail-" + Guid.NewGuid().ToString("N");
            MailAccountStorage.SetCompanyId(company, "");
            SaveAccounts(SmtpAccount(17613), new OAuthMailAccount { MailAddress = "ben@example.net", UserName = "ben@example.net" });
            MailAccountStorage.SetCompanyId("other", "");
            MailAccountStorage.UpdateList();

            new MailAccountConfigurationHelper(company, "");
            Assert.Equal(new[] { From, "ben@example.net" }, MailAccountStorage.AccountList.Select(a => a.MailAddress));

            MailAccountStorage.SetCompanyId("other", "");
            new SmtpMailHelper(company, "");
            Assert.Equal(new[] { From, "ben@example.net" }, Lannetra.Components.MailOld.Smtp.SmtpSettingsStorage.AccountList.Select(a => a.MailAddress));
            var accounts = Lannetra.Components.Mail.Smtp.SmtpSettingsStorage.AccountList;
            Assert.Equal(new[] { "127.0.0.1", "N/A" }, accounts.Select(a => a.Server));
            Assert.Equal(From, Lannetra.Components.Mail.Smtp.SmtpSettingsStorage.DefaultMailAccount);
        }
    }
}
