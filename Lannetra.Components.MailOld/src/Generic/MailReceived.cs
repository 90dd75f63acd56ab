using System;
using System.Collections.Generic;
using Lannetra.Components.Mail.Interfaces;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// A read mail; Identifier is the mail client's id (the EntryID for Outlook).
    /// </summary>
    public class MailReceived : IMailItem
    {
        public MailReceived(IMailAddress from, IMailAddress[] to, IMailAddress[] cc, IMailAddress[] bcc, DateTime date,
            string subject, string message, List<IMailAttachment> attachments, string identifier)
        {
            From = from;
            To = to;
            Cc = cc;
            Bcc = bcc;
            Date = date;
            Subject = subject;
            Message = message;
            Attachments = attachments.ToArray();
            Identifier = identifier;
        }

        public IMailAddress From { get; }
        public IMailAddress[] To { get; }
        public IMailAddress[] Cc { get; }
        public IMailAddress[] Bcc { get; }
        public string Subject { get; }
        public string Message { get; }
        public IMailAttachment[] Attachments { get; }
        public DateTime Date { get; }
        public string Identifier { get; }
    }
}
