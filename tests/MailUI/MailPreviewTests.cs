using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Mail.UI.ViewModel;
using Xunit;

namespace Tests.MailUI
{
    public class MailPreviewTests
    {
        private static MailMessage NewMail() => new MailMessage
        {
            From = new MailAddress("info@example.org"),
            To = new IMailAddress[] { new MailAddress("kunde@example.org") },
            Subject = "Rechnung 4711",
            Message = "Anbei die Rechnung.",
            HtmlMessage = "<p>Anbei die Rechnung.</p>"
        };

        [Fact]
        public void EditsReachTheMailOnlyWhenSent()
        {
            var mail = NewMail();
            var preview = new MailPreviewViewModel(mail, "SMTP");
            Assert.Equal("info@example.org", preview.From);
            Assert.Equal("Diese Mail wird mit SMTP gesendet", preview.Tooltip);

            preview.Subject = "Rechnung 4712";
            preview.To = new IMailAddress[] { new MailAddress("buchhaltung@example.org") };
            // Cancelled (the window closes): the edits stay in the preview.
            Assert.Equal("Rechnung 4711", mail.Subject);
            Assert.Equal("kunde@example.org", mail.To[0].Address);

            preview.SendCommand.Execute(null);
            Assert.Equal("Rechnung 4712", mail.Subject);
            Assert.Equal("buchhaltung@example.org", mail.To[0].Address);
            Assert.NotNull(mail.HtmlMessage);   // text unchanged: the HTML body stays

            preview.Message = "Anbei die korrigierte Rechnung.";
            preview.SendCommand.Execute(null);
            Assert.Equal("Anbei die korrigierte Rechnung.", mail.Message);
            Assert.Null(mail.HtmlMessage);
        }
    }
}
