/*
 * A plain mutable IMailMessage that also carries an optional export callback and inline linked
 * resources. The recipient and attachment arrays start empty rather than null. SimpleMapiHelper's
 * recipient and attachment builders enumerate these arrays directly, so that default matters.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Implementations
{
    public class MailMessage : IMailMessage, IHasMsgExport, IHasLinkedResources
    {
        public MailMessage()
        {
        }

        public MailMessage(AlternateView alternateView)
        {
            // The whole stream is read as UTF-8 whatever charset the view declares, and disposing
            // the reader also closes the view's content stream. Only the HTML body and linked
            // resources come from the view; sender, recipients, subject and plain text keep their
            // defaults.
            using var reader = new StreamReader(alternateView.ContentStream, Encoding.UTF8);
            HtmlMessage = reader.ReadToEnd();
            LinkedResources = alternateView.LinkedResources;
        }

        public IMailAddress From { get; set; }
        public IMailAddress[] To { get; set; } = Array.Empty<IMailAddress>();
        public IMailAddress[] Cc { get; set; } = Array.Empty<IMailAddress>();
        public IMailAddress[] Bcc { get; set; } = Array.Empty<IMailAddress>();
        public IMailAddress ReplyTo { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string HtmlMessage { get; set; }
        public Action<byte[]> MsgExportAction { get; set; }
        public IMailAttachment[] Attachments { get; set; } = Array.Empty<IMailAttachment>();
        public LinkedResourceCollection LinkedResources { get; set; }
    }
}
