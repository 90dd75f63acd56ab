using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using GraphStandIn;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using IMailAccount = Lannetra.Components.Mail.Shared.Interface.IMailAccount;
using Lannetra.Components.MailOld;
using Lannetra.Components.MailOld.Export;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.MicrosoftGraph;
using Lannetra.Components.MailOld.Outlook;
using Microsoft.Win32;
using MimeKit;
using OpenMcdf;
using Xunit;

namespace Tests.MailOld
{
    /// <summary>
    /// Each route through MailFactory.SendDirect ends where the mail would go: a .msg file, an SMTP
    /// server, the Graph stand-in, the Outlook stand-in's store and the Simple MAPI bridge.
    /// </summary>
    public class MailFactoryRouteTests
    {
        private const string StopSwitch = "Lannetra.Components.MicrosoftGraph.StopSwitch";
        private const string Options = @"Software\Tallatix\Tallatix\Optionen";

        [Fact]
        public void MsgExportWritesAMsgFileNamedByTheTimeOfDay()
        {
            using (var env = new MailOldEnvironment())
            {
                var folder = Path.Combine(env.Folder, "export");
                env.Set(Registry.CurrentUser, Options, "UseMsgExportFallback", "1");
                env.Set(Registry.CurrentUser, Options, "MsgExportFallbackPath", folder);
                var factory = new MailFactory { DefaultBccAddress = "archiv@example.org" };
                var mail = (IMailToSend)factory.GenerateMailObjectToSend("anna@example.org;ben@example.org", null, null,
                    "Rechnung 4711", "Guten Tag", env.Attachment("Rechnung.txt", "4711"));
                byte[] exported = null;
                mail.ExportMsgAction = bytes => exported = bytes;

                factory.SendDirect(mail, true);

                var file = Assert.Single(Directory.GetFiles(folder, "*.msg"));
                Assert.Equal(DateTime.Now.ToString("HH"), Path.GetFileName(file).Substring(11, 2));
                Assert.NotEmpty(exported);
                using (var root = RootStorage.OpenRead(file))
                using (var subject = root.OpenStream("__substg1.0_0037001F"))
                using (var reader = new StreamReader(subject, Encoding.Unicode))
                {
                    Assert.Equal("Rechnung 4711", reader.ReadToEnd().TrimEnd('\0'));
                    var entries = root.EnumerateEntries().Select(e => e.Name).ToList();
                    Assert.Equal(3, entries.Count(n => n.StartsWith("__recip_version1.0_")));
                    Assert.Single(entries, n => n.StartsWith("__attach_version1.0_"));
                }
            }
        }

        [Fact]
        public void MsgExportKeepsBracesAndBackslashesOfTheHtmlInItsRtfBody()
        {
            var factory = new MailFactory();
            var mail = (IMailToSend)factory.GenerateHtmlMailObjectToSend("anna@example.org", null, null, "Ablage",
                "<style>p { color: red; }</style><p>Ablage: C:\\Daten</p>", "Ablage: C:\\Daten", (string)null);

            var rtf = Encoding.GetEncoding(1252).GetString(MsgExport.CreateMailForExport(mail).BodyRtf);

            Assert.Equal(@"{\rtf1\ansi\ansicpg1252\fromhtml1 \htmlrtf0 <style>p \{ color: red; \}</style><p>Ablage: C:\\Daten</p>}", rtf);
        }

        [Fact]
        public void StoredSmtpAccountSendsOverSmtpWithTheDefaultBcc()
        {
            using (var env = new MailOldEnvironment())
            using (var server = new SmtpTestServer(17501))
            {
                env.HelpItems(StopSwitch);
                MailAccountStorage.SaveAccounts(new IMailAccount[]
                {
                    new SmtpMailAccount { MailAddress = "buero@example.org", Server = "127.0.0.1", Port = "17501", SecureMethod = "", UserName = "", IsDefault = true }
                });
                var factory = new MailFactory(MailConnectionTarget.ForceSmtp) { DefaultBccAddress = "archiv@example.org" };
                var mail = (IMailToSend)factory.GenerateHtmlMailObjectToSend("buero@example.org", "anna@example.org", "cc@example.org", null,
                    "Angebot 12", "<p>Unser Angebot</p>", "Unser Angebot", env.Attachment("Angebot.txt", "Angebot"));

                factory.SendDirect(mail, false);

                var sent = Assert.Single(server.Mails);
                Assert.Contains("Subject: Angebot 12", sent);
                Assert.Contains("From: buero@example.org", sent);
                Assert.Contains("<p>Unser Angebot</p>", sent);
                Assert.Contains("filename=Angebot.txt", sent);
                Assert.Contains(server.Recipients, r => r.Contains("<archiv@example.org>"));
                Assert.Equal(3, server.Recipients.Count);
            }
        }

        [Fact]
        public void WithoutStopSwitchAnOAuthAccountSendsThroughGraphAsTheSignedInUser()
        {
            var credential = MicrosoftGraphConnector.CredentialFunc;
            using (var env = new MailOldEnvironment())
            using (var graph = new GraphStandInServer(17502, Path.Combine(env.Folder, "graph")))
            {
                try
                {
                    MailAccountStorage.SaveAccounts(new IMailAccount[]
                    {
                        new OAuthMailAccount { MailAddress = "anna@example.org", IsDefault = true },
                        new SmtpMailAccount { MailAddress = "buero@example.org", Server = "127.0.0.1", Port = "17504", SecureMethod = "" }
                    });
                    env.Set(Registry.CurrentUser, @"SOFTWARE\Tallatix\MailClient\MicrosoftOAuth2", "graphBaseUrl", graph.BaseUrl);
                    env.Set(Registry.CurrentUser, @"SOFTWARE\Tallatix\MailClient\MicrosoftOAuth2", "clientId", "11111111-2222-3333-4444-555555555555");
                    MicrosoftGraphConnector.CredentialFunc = options => new StandInCredential("anna@example.org");
                    var factory = new MailFactory(MailConnectionTarget.ForceSmtp);
                    var mail = (IMailToSend)factory.GenerateMailObjectToSend("anna@example.org", "ben@example.org", null, null, "Termin", "Bis morgen", (string)null);

                    factory.SendDirect(mail, false);

                    var json = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(env.Folder, "graph"))));
                    Assert.Contains("\"subject\":\"Termin\"", json);
                    Assert.Contains("\"address\":\"ben@example.org\"", json);
                    Assert.Contains("\"content\":\"Bis morgen\"", json);

                    // A stored account without OAuth2 sends over SMTP.
                    using (var smtp = new SmtpTestServer(17504))
                    {
                        factory.SendDirect((IMailToSend)factory.GenerateMailObjectToSend("buero@example.org", "ben@example.org", null, null, "Über SMTP", "Text", (string)null), false);
                        Assert.Contains("From: buero@example.org", Assert.Single(smtp.Mails));
                    }
                    Assert.Single(Directory.GetFiles(Path.Combine(env.Folder, "graph")));
                }
                finally
                {
                    MicrosoftGraphConnector.CredentialFunc = credential;
                }
            }
        }

        [Fact]
        public void OutlookSendsFromTheAccountOfTheSenderWithHtmlImagesAndAttachments()
        {
            using (var env = new MailOldEnvironment())
            {
                var store = env.Outlook("buero@example.org", "anna@example.org");
                var factory = new MailFactory();
                var view = AlternateView.CreateAlternateViewFromString("<p>Hallo</p><img src=\"cid:logo\">", Encoding.UTF8, "text/html");
                view.LinkedResources.Add(new LinkedResource(new MemoryStream(new byte[] { 137, 80, 78, 71 }), "image/png") { ContentId = "logo" });
                var mail = (IMailToSend)factory.GenerateMailObjectToSend("anna@example.org", "Ben <ben@example.org>", "cc@example.org", null,
                    "Rechnung", "Hallo", view, new IMailAttachment[] { new SendMailAttachment(new FileInfo(env.Attachment("Rechnung.txt", "4711"))) });
                mail.ReplyTo = GenericMailAddress.CreateGetMailAddress("info@example.org", "Info");

                factory.SendDirect(mail, false);

                var sent = MimeMessage.Load(Assert.Single(Directory.GetFiles(Path.Combine(store, "anna@example.org", "Gesendete Elemente"))));
                Assert.Equal("anna@example.org", sent.From.Mailboxes.Single().Address);
                Assert.Equal("ben@example.org", sent.To.Mailboxes.Single().Address);
                Assert.Equal("cc@example.org", sent.Cc.Mailboxes.Single().Address);
                Assert.Equal("info@example.org", sent.ReplyTo.Mailboxes.Single().Address);
                Assert.Contains("cid:logo", sent.HtmlBody);
                Assert.Contains(sent.BodyParts, part => part.ContentId == "logo");
                Assert.Equal("Rechnung.txt", sent.Attachments.OfType<MimePart>().Single().FileName);

                factory.SendDirect((IMailToSend)factory.GenerateMailObjectToSend("ben@example.org", null, null, "Entwurf", "Text", (string)null), true);
                Assert.Single(Directory.GetFiles(Path.Combine(store, "buero@example.org", "Entwürfe")));
            }
        }

        [Fact]
        public void OutlookReadsInboxFoldersAndDeletesMailsPermanently()
        {
            using (var env = new MailOldEnvironment())
            {
                var store = env.Outlook("buero@example.org");
                using (var connector = (OutlookMailConnector)new MailFactory().GetDefaultConnetorAndLogin(null))
                {
                    var received = new MimeMessage();
                    received.From.Add(new MailboxAddress("Max", "max@example.org"));
                    received.To.Add(new MailboxAddress("Büro", "buero@example.org"));
                    received.Subject = "Anfrage";
                    var body = new BodyBuilder { TextBody = "Bitte um Rückruf" };
                    body.Attachments.Add("Anfrage.txt", Encoding.UTF8.GetBytes("4711"));
                    received.Body = body.ToMessageBody();
                    received.WriteTo(Path.Combine(store, "buero@example.org", "Posteingang", "a1.eml"));

                    Assert.Contains(@"\\buero@example.org\Posteingang", connector.GetInboxFolders());
                    connector.SwitchFolderAndResetIteration(@"\\buero@example.org\Posteingang");
                    var mail = (MailReceived)connector.ReadNextMailInfo();
                    Assert.Null(connector.ReadNextMailInfo());

                    Assert.Equal("Anfrage", mail.Subject);
                    Assert.Equal("max@example.org", mail.From.Address);
                    Assert.Equal("buero@example.org", mail.To.Single().Address);
                    Assert.Equal("4711", Encoding.UTF8.GetString(mail.Attachments.Single().ReadAttachment()));
                    Assert.Equal("a1", mail.Identifier);

                    connector.DeleteMail(mail, true);
                    Assert.Empty(Directory.GetFiles(store, "*.eml", SearchOption.AllDirectories));

                    // In a store that gives the moved mail a new id it stays in Deleted Items.
                    env.SetVariable("OUTLOOK_STANDIN_NEW_ID_ON_MOVE", "1");
                    received.WriteTo(Path.Combine(store, "buero@example.org", "Posteingang", "a2.eml"));
                    connector.SwitchFolderAndResetIteration(@"\\buero@example.org\Posteingang");
                    connector.DeleteMail(connector.ReadNextMailInfo(), true);
                    Assert.Single(Directory.GetFiles(Path.Combine(store, "buero@example.org", "Gelöschte Elemente")));
                }
            }
        }

        [Fact]
        public void SimpleMapiSendsThroughTheBridgeAndRefusesWhatItCannotSend()
        {
            using (var env = new MailOldEnvironment())
            {
                var outbox = Path.Combine(env.Folder, "outbox");
                Directory.CreateDirectory(outbox);
                env.SetVariable("MAPI32_STUB_OUTBOX", outbox);
                env.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows Messaging Subsystem", "MAPI", "1");
                var factory = new MailFactory(MailConnectionTarget.EnforceSMapi);

                factory.SendDirect((IMailToSend)factory.GenerateMailObjectToSend("anna@example.org", null, null, "Hallo Anna", "Text",
                    env.Attachment("Liste.txt", "1;2;3")), false);

                var sent = File.ReadAllText(Assert.Single(Directory.GetFiles(outbox, "*.eml")));
                Assert.Contains("Subject: Hallo Anna", sent);
                Assert.Contains("Liste.txt", sent);

                var withFrom = (IMailToSend)factory.GenerateMailObjectToSend("buero@example.org", "anna@example.org", null, null, "x", "y", (string)null);
                Assert.Equal(Lannetra.Components.MailOld.Interfaces.MailMessages.smapi_no_send_from, Assert.Throws<MailException>(() => factory.SendDirect(withFrom, false)).Message);
                var html = (IMailToSend)factory.GenerateHtmlMailObjectToSend("anna@example.org", null, null, "x", "<b>y</b>", "y", (string)null);
                Assert.Equal(Lannetra.Components.MailOld.Interfaces.MailMessages.smapi_no_html_mails, Assert.Throws<MailException>(() => factory.SendDirect(html, false)).Message);
                Assert.Single(Directory.GetFiles(outbox));
            }
        }
    }
}
