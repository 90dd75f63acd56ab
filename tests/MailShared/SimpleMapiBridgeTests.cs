using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Mail.Shared.Smapi;
using Newtonsoft.Json;
using Xunit;

namespace Tests.MailShared
{
    public class SimpleMapiBridgeTests
    {
        private readonly string _folder = Path.Combine(Environment.GetEnvironmentVariable("TALLATIX_TEST_ROOT"), "mailshared", Guid.NewGuid().ToString("N"));

        private MailMessage Message(params IMailAddress[] to)
        {
            Directory.CreateDirectory(_folder);
            var file = Path.Combine(_folder, "Rechnung.txt");
            File.WriteAllText(file, "Rechnung 4711");
            return new MailMessage
            {
                From = new MailAddress("buero@example.org", "Büro"),
                To = to,
                Cc = new IMailAddress[] { new MailAddress("cc@example.org") },
                Bcc = new IMailAddress[] { new MailAddress("bcc@example.org") },
                Subject = "Rechnung 4711",
                Message = "Guten Tag,\nanbei die Rechnung.",
                Attachments = new IMailAttachment[] { new MailAttachment(file) }
            };
        }

        /// <summary>The argument as SimpleMapiMailSender (003) builds it.</summary>
        private static string BridgeArgument(IMailMessage message) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SimpleMapiMailMessage(message))));

        [Fact]
        public void MessageSurvivesTheBridgeArgumentAndBecomesMapiRecords()
        {
            var sent = Message(new MailAddress("anna@example.org", "Anna"), new MailAddress("ben@example.org"));

            var json = Encoding.UTF8.GetString(Convert.FromBase64String(BridgeArgument(sent)));
            var message = JsonConvert.DeserializeObject<SimpleMapiMailMessage>(json).ToIMailMessage();

            Assert.Equal("Büro", message.From.DisplayName);
            Assert.Equal(new[] { "anna@example.org", "ben@example.org" }, message.To.Select(a => a.Address));
            Assert.Equal("Rechnung 4711", message.Subject);
            Assert.Equal(sent.Message, message.Message);
            Assert.Equal(sent.Attachments[0].FilePath, Assert.Single(message.Attachments).FilePath);

            var originator = Assert.Single(SimpleMapiHelper.GetOriginators(message));
            Assert.Equal("SMTP:buero@example.org", originator.Address);
            var recipients = SimpleMapiHelper.GetAllRecipients(message);
            Assert.Equal(new uint[] { 1, 1, 2, 3 }, recipients.Select(r => r.RecipientClass));
            Assert.Equal("SMTP:bcc@example.org", recipients[3].Address);
            Assert.Equal("Rechnung.txt", Assert.Single(SimpleMapiHelper.GetAttachments(message)).FileName);

            Assert.Empty(SimpleMapiHelper.GetOriginators(new MailMessage { From = new MailAddress("", "") }));
        }

        private (string output, string outbox) RunBridge(IMailMessage message)
        {
            var outbox = Path.Combine(_folder, "outbox");
            Directory.CreateDirectory(outbox);
            var start = new ProcessStartInfo("mono")
            {
                Arguments = $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lannetra.Components.Mail.SimpleMapi64Bridge.exe")}\" \"{BridgeArgument(message)}\" \"False\"",
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MAPI32_STUB_OUTBOX"] = outbox;
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return (output, outbox);
            }
        }

        [Fact]
        public void BridgeHandsTheMessageToMapiAndPrintsTheResult()
        {
            var (output, outbox) = RunBridge(Message(new MailAddress("anna@example.org", "Anna"), new MailAddress("ben@example.org")));

            Assert.Equal("0", output);
            var mail = File.ReadAllText(Assert.Single(Directory.GetFiles(outbox, "*.eml")));
            Assert.Contains("To: \"Anna\" <anna@example.org>,\r\n <ben@example.org>\r\n", mail);
            Assert.Contains("Subject: Rechnung 4711\r\n", mail);
            Assert.Contains("filename=\"Rechnung.txt\"\r\n\r\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Rechnung 4711")), mail);
        }

        [Fact]
        public void BridgePrintsTheMapiErrorForAMessageWithoutRecipient()
        {
            var (output, outbox) = RunBridge(new MailMessage { Subject = "ohne Empfänger", Message = "Text" });

            Assert.Equal("25", output);
            Assert.Empty(Directory.GetFiles(outbox));
        }
    }
}
