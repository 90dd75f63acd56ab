/*
 * A serializable, concrete-typed copy of an IMailMessage that the 64-bit bridge receives as JSON
 * and turns back into a MailMessage. Only the sender, recipients, subject, plain text and
 * attachment paths survive the round trip. Reply-to, the HTML body, linked resources and the
 * export callback are dropped. Attachments travel as paths and are reopened from disk on the
 * receiving side.
 */
using System.Collections.Generic;
using System.Linq;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Smapi
{
    public class SimpleMapiMailMessage
    {
        public MailAddress From { get; set; }
        public List<MailAddress> To { get; set; } = new List<MailAddress>();
        public List<MailAddress> Cc { get; set; } = new List<MailAddress>();
        public List<MailAddress> Bcc { get; set; } = new List<MailAddress>();
        public string Subject { get; set; }
        public string Message { get; set; }
        public List<string> Attachments { get; set; } = new List<string>();

        public SimpleMapiMailMessage() { }

        public SimpleMapiMailMessage(IMailMessage msg)
        {
            // The as casts turn any address that is not a MailAddress into null, so a custom
            // IMailAddress arrives as a null From or a null list entry.
            From = msg.From as MailAddress;

            foreach (var mailAddress in msg.To)
                To.Add(mailAddress as MailAddress);
            foreach (var mailAddress in msg.Cc)
                Cc.Add(mailAddress as MailAddress);
            foreach (var mailAddress in msg.Bcc)
                Bcc.Add(mailAddress as MailAddress);

            Subject = msg.Subject;
            Message = msg.Message;

            Attachments = msg.Attachments.Select(a => a.FilePath).ToList();
        }

        public IMailMessage ToIMailMessage()
        {
            // Each path goes through the MailAttachment constructor, so a file that has been
            // deleted since serialization makes this call throw.
            return new MailMessage
            {
                From = From,
                To = To.ToArray(),
                Cc = Cc.ToArray(),
                Bcc = Bcc.ToArray(),
                Subject = Subject,
                Message = Message,
                Attachments = Attachments.Select(a => new MailAttachment(a)).ToArray(),

            };
        }
    }
}
