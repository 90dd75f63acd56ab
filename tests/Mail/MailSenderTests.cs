using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Lannetra.Components.Mail.Factory;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.MailSender.Outlook;
using Lannetra.Components.Mail.MailSender.Smapi;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Mail.Shared.Smapi;
using MailKit.Security;
using MimeKit;
using Xunit;

namespace Tests.Mail
{
    /// <summary>The sender API (MailSenderFactory, MailMessageFactory, BaseMailSender) on each route.</summary>
    public class MailSenderTests : MailTestBase
    {
        [Fact]
        public void SmtpRouteSendsToTheLocalServer()
        {
            StartServer(17601);
            SaveAccounts(SmtpAccount(17601));
            var sender = new MailSenderFactory().GetMailSender(MailSenderType.GenericSmtp);

            Assert.Equal(new[] { From }, sender.GetAccountNames());
            Assert.Equal(From, sender.GetDefaultAccountName());
            sender.SendMail(Message(From, "ben@example.org", "carl@example.org"), false);

            var mail = Assert.Single(Server.Mails);
            Assert.Equal(From, mail.From);
            Assert.Equal(new[] { "ben@example.org", "carl@example.org" }, mail.Recipients);
            Assert.Contains("Subject: Rechnung 4711", mail.Data);
            Assert.Contains("filename=Rechnung.txt", mail.Data);
        }

        [Fact]
        public void SmtpRouteEndsInItsMessages()
        {
            StartServer(17602);
            SaveAccounts(SmtpAccount(17602));
            var sender = MailSenderFactory.GetAsyncMailSender(MailSenderType.GenericSmtp);

            var noRecipient = Assert.Throws<MailMessageNotValidException>(() => sender.SendMailAsync(Message(From), false).GetAwaiter().GetResult());
            Assert.Equal("no recipients defined in the mail message", noRecipient.Message);
            SaveAccounts(SmtpAccount(17602, "falsch"));
            var badPassword = Assert.Throws<TallatixMailException>(() => sender.SendMailAsync(Message(From, "ben@example.org"), false).GetAwaiter().GetResult());
            Assert.Equal("Die Anmeldung bei Ihrem Konto ist fehlgeschlagen", badPassword.Message);

            // A refusal other than 535 must not let the mail go out unauthenticated.
            Server.AuthFailReply = "454 4.7.0 Temporary authentication failure";
            var refused = Assert.Throws<TallatixMailException>(() => sender.SendMailAsync(Message(From, "ben@example.org"), false).GetAwaiter().GetResult());
            Assert.StartsWith("error occured during connection", refused.Message);
            Assert.Empty(Server.Mails);
        }

        [Fact]
        public void SslTlsFromTheAccountDialogConnectsWithSsl()
        {
            StartServer(17603);
            SaveAccounts(SmtpAccount(17603, secureMethod: "SSL/TLS"));

            var e = Assert.Throws<TallatixMailException>(() => new MailSenderFactory().GetMailSender(MailSenderType.GenericSmtp).SendMail(Message(From, "ben@example.org"), false));
            Assert.IsType<SslHandshakeException>(e.InnerException);
            Assert.Empty(Server.Mails);
        }

        [Fact]
        public void SendMailsLogsInOnceAndNeedsOneFrom()
        {
            StartServer(17604);
            SaveAccounts(SmtpAccount(17604));
            var sender = new MailSenderFactory().GetMailSender(MailSenderType.GenericSmtp);

            sender.SendMails(new[] { Message(From, "ben@example.org"), Message(From, "carl@example.org") });
            Assert.Equal(2, Server.Mails.Count);
            Assert.Equal(1, Server.Logins);

            var e = Assert.Throws<TallatixMailException>(() => sender.SendMails(new[] { Message(From, "ben@example.org"), Message("carl@example.org", "ben@example.org") }));
            Assert.Equal("All messages must have the same 'From' address.", e.Message);
        }

        [Fact]
        public void MsgExportGetsTheMailBeforeItIsSent()
        {
            StartServer(17605);
            SaveAccounts(SmtpAccount(17605));
            byte[] msg = null;
            var message = Message(From, "ben@example.org", "carl@example.org");
            message.MsgExportAction = bytes => msg = Server.Mails.Count == 0 ? bytes : null;

            new MailSenderFactory().GetMailSender(MailSenderType.GenericSmtp).SendMail(message, false);

            Assert.Single(Server.Mails);
            // An OLE compound file (.msg) whose subject stream holds the subject.
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, msg.Take(4));
            using (var root = OpenMcdf.RootStorage.Open(new MemoryStream(msg), OpenMcdf.StorageModeFlags.None))
            using (var subject = new StreamReader(root.OpenStream("__substg1.0_0037001F"), System.Text.Encoding.Unicode))
                Assert.Equal("Rechnung 4711", subject.ReadToEnd().TrimEnd('\0'));

            // An HTML mail's style rules stay text of the RTF body.
            var html = (MailMessage)new MailMessageFactory().GetMailMessage(From, new[] { "ben@example.org" }, null, null, "Rechnung 4711", "Guten Tag",
                "<style>p { color: red; }</style><p>Guten Tag</p>", null);
            html.MsgExportAction = bytes => msg = bytes;
            new MailSenderFactory().GetMailSender(MailSenderType.GenericSmtp).SendMail(html, false);
            using (var root = OpenMcdf.RootStorage.Open(new MemoryStream(msg), OpenMcdf.StorageModeFlags.None))
            using (var rtf = new MemoryStream())
            {
                root.OpenStream("__substg1.0_10090102").CopyTo(rtf);
                var filter = new MimeKit.Tnef.RtfCompressedToRtf();
                var text = filter.Flush(rtf.ToArray(), 0, (int)rtf.Length, out int start, out int length);
                Assert.EndsWith(@"\htmlrtf0 <style>p \{ color: red; \}</style><p>Guten Tag</p>}", System.Text.Encoding.GetEncoding(1252).GetString(text, start, length));
            }
        }

        [Fact]
        public void OutlookRouteSendsThroughOutlook()
        {
            var store = Path.Combine(Folder, "outlook");
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, "accounts.txt"), From + "\n");
            SetEnvironment("OUTLOOK_STANDIN_DIR", store);
            CreateUserKey(@"Software\Microsoft\Office\16.0\Outlook\Profiles\Outlook");
            var sender = new MailSenderFactory().GetMailSender(MailSenderType.MicrosoftOutlook);

            Assert.Equal(new[] { From }, sender.GetAccountNames());
            Assert.Equal(From, sender.GetDefaultAccountName());
            sender.SendMail(Message(From, "ben@example.org", "carl@example.org"), false);

            var mail = MimeMessage.Load(Assert.Single(Directory.GetFiles(Path.Combine(store, From, "Gesendete Elemente"))));
            Assert.Equal(new[] { "ben@example.org", "carl@example.org" }, mail.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("Rechnung.txt", Assert.Single(mail.Attachments).ContentDisposition.FileName);

            var e = Assert.Throws<TallatixMailException>(() => sender.SendMail(Message("carl@example.org", "ben@example.org"), false));
            Assert.Equal("could not find outlook profile for address carl@example.org", e.Message);

            // An Outlook handed in is the one asked for its default account.
            var outlook = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            SetEnvironment("OUTLOOK_STANDIN_DIR", null);
            var handedIn = new OutlookMailSender(() => outlook);
            Assert.Equal(From, handedIn.GetDefaultAccountName());
            handedIn.SendMail(Message(From, "ben@example.org"), true);
            Assert.Single(Directory.GetFiles(Path.Combine(store, From, "Entwürfe")));
        }

        [Fact]
        public void SimpleMapiRouteGoesThroughTheBridge()
        {
            var outbox = Path.Combine(Folder, "outbox");
            Directory.CreateDirectory(outbox);
            SetEnvironment("MAPI32_STUB_OUTBOX", outbox);
            // The bridge is started by its file name, as from the program's folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var sender = new MailSenderFactory().GetMailSender(MailSenderType.MozillaThunderbird);

            Assert.Null(sender.GetAccountNames());
            sender.SendMail(Message(From, "ben@example.org", "carl@example.org"), false);

            var mail = MimeMessage.Load(Assert.Single(Directory.GetFiles(outbox)));
            Assert.Equal(new[] { "ben@example.org", "carl@example.org" }, mail.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("Rechnung.txt", Assert.Single(mail.Attachments).ContentDisposition.FileName);

            // On a 32-bit system MAPI is called in process.
            var mapi = new MapiAnswering { Result = 0 };
            new SimpleMapiMailSender(mapi, true).SendMail(Message(From, "ben@example.org", "carl@example.org"), false);
            Assert.Equal("Rechnung 4711", mapi.Message.Subject);
            Assert.Equal(2, mapi.Message.RecipientCount);
            Assert.Equal(1, mapi.Message.FileCount);
        }

        private class MapiAnswering : IMapiService
        {
            public uint Result = 99;
            public SimpleMapiHelper.MapiMessage Message;

            public uint SendMail(IntPtr lhSession, IntPtr ulUiParam, SimpleMapiHelper.MapiMessage lpMessage, uint flFlags, uint ulReserved)
            {
                Message = lpMessage;
                return Result;
            }
        }

        [Fact]
        public void SimpleMapiReportsACodeMissingFromItsTable()
        {
            var e = Assert.Throws<TallatixMailException>(() => new SimpleMapiMailSender(new MapiAnswering(), true).SendMail(Message(From, "ben@example.org"), false));
            Assert.Equal("Error while sending mail: MAPI error 99", e.Message);
        }

        [Fact]
        public void GraphRouteSendsThroughGraphUnlessSwitchedOff()
        {
            SaveAccounts(new OAuthMailAccount { MailAddress = From, UserName = From, IsDefault = true });
            WithGraphStandIn(17621, folder =>
            {
                var sender = new MailSenderFactory().GetMailSender(MailSenderType.MicrosoftGraph);
                Assert.Equal(new[] { From }, sender.GetAccountNames());
                sender.SendMail(Message(From, "ben@example.org", "carl@example.org"), false);

                var json = File.ReadAllText(Assert.Single(Directory.GetFiles(folder)));
                Assert.Contains("\"subject\":\"Rechnung 4711\"", json);
                Assert.Contains("\"address\":\"carl@example.org\"", json);
                Assert.Contains("\"name\":\"Rechnung.txt\"", json);
                var noRecipient = Assert.Throws<MailMessageNotValidException>(() => sender.SendMail(Message(From), false));
                Assert.Equal("no recipients defined in the mail message", noRecipient.Message);
            });

            var helpFile = Path.Combine(Folder, "help.xml");
            File.WriteAllText(helpFile, "<items><helpitem><dialogid>Lannetra.Components.MicrosoftGraph.StopSwitch</dialogid></helpitem></items>");
            SetEnvironment("LXCONTEXTHELP_FILES", helpFile);
            var e = Assert.Throws<TallatixMailException>(() => new MailSenderFactory().GetMailSender(MailSenderType.MicrosoftGraph));
            Assert.Equal("OAuth2 with Microsoft Graph was deactivated by stop switch", e.Message);
        }

        [Fact]
        public void GraphSenderStartsWithTheHelpItemMock()
        {
            var managerFunc = typeof(ContextHelpHelper).GetField("_getManagerFunc", BindingFlags.NonPublic | BindingFlags.Static);
            var saved = managerFunc.GetValue(null);
            ContextHelpHelper.UseMock = true;
            try
            {
                Assert.IsAssignableFrom<IMailSender>(new MailSenderFactory().GetMailSender(MailSenderType.MicrosoftGraph));
            }
            finally
            {
                managerFunc.SetValue(null, saved);
            }
        }

        [Fact]
        public void GenericOnlineMailPicksTheRouteByTheFromAccount()
        {
            StartServer(17606);
            SaveAccounts(SmtpAccount(17606));
            var sender = new MailSenderFactory().GetMailSender(MailSenderType.GenericOnlineMail);

            sender.SendMail(Message(From, "ben@example.org", "carl@example.org"), false);
            Assert.Equal(new[] { "ben@example.org", "carl@example.org" }, Assert.Single(Server.Mails).Recipients);

            var e = Assert.Throws<TallatixMailException>(() => sender.SendMail(Message("carl@example.org", "ben@example.org"), false));
            Assert.Equal("could not send mail. From address must be SMTP or OAuth2", e.Message);
            // So does a first send, before any route was picked.
            var first = new MailSenderFactory().GetMailSender(MailSenderType.GenericOnlineMail);
            Assert.Equal(e.Message, Assert.Throws<TallatixMailException>(() => first.SendMail(Message("carl@example.org", "ben@example.org"), false)).Message);

            SaveAccounts(new OAuthMailAccount { MailAddress = From, UserName = From, IsDefault = true });
            WithGraphStandIn(17622, folder =>
            {
                sender.SendMail(Message(From, "ben@example.org", "carl@example.org"), false);
                Assert.Contains("\"address\":\"carl@example.org\"", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));
            });
            Assert.Single(Server.Mails);
        }
    }
}
