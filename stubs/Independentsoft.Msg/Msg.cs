// Stand-in for the commercial .msg writer Independentsoft.Msg: the members the projects call, handing
// on to MsgKit 3.0.5 (MIT), which writes a real Outlook .msg file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Independentsoft.Msg
{
    public enum RecipientType { To, Cc, Bcc }

    public enum MessageFlag { Read, Unsent }

    public enum StoreSupportMask { AnsiStreams, Create }

    public class Recipient
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public RecipientType RecipientType { get; set; }
    }

    public class Attachment
    {
        public Attachment(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; }
        public byte[] Data { get; }
    }

    public class Message
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string BodyHtmlText { get; set; }
        public byte[] BodyRtf { get; set; }
        public string ReplyTo { get; set; }
        public Encoding Encoding { get; set; }
        public List<MessageFlag> MessageFlags { get; } = new List<MessageFlag>();
        public List<StoreSupportMask> StoreSupportMasks { get; } = new List<StoreSupportMask>();
        public List<Recipient> Recipients { get; } = new List<Recipient>();
        public List<Attachment> Attachments { get; } = new List<Attachment>();

        public void Save(string filePath, bool overwrite)
        {
            if (File.Exists(filePath) && !overwrite)
            {
                throw new IOException("File " + filePath + " already exists.");
            }
            using (var stream = File.Create(filePath))
            {
                Save(stream);
            }
        }

        public void Save(Stream stream)
        {
            var draft = MessageFlags.Contains(MessageFlag.Unsent);
            using (var email = new MsgKit.Email(new MsgKit.Sender("", ""), Subject ?? "", draft))
            {
                foreach (var recipient in Recipients)
                {
                    // Without an address the display name is written as the address too.
                    var address = recipient.EmailAddress ?? recipient.DisplayName;
                    switch (recipient.RecipientType)
                    {
                        case RecipientType.Cc: email.Recipients.AddCc(address, recipient.DisplayName); break;
                        case RecipientType.Bcc: email.Recipients.AddBcc(address, recipient.DisplayName); break;
                        default: email.Recipients.AddTo(address, recipient.DisplayName); break;
                    }
                }
                if (!string.IsNullOrEmpty(ReplyTo))
                {
                    email.ReplyToRecipients.AddTo(ReplyTo, ReplyTo);
                }
                email.BodyText = Body;
                email.BodyHtml = BodyHtmlText;
                if (BodyRtf != null)
                {
                    email.BodyRtf = Encoding.GetEncoding(1252).GetString(BodyRtf);
                }
                foreach (var attachment in Attachments)
                {
                    email.Attachments.Add(new MemoryStream(attachment.Data), attachment.FileName);
                }
                email.Save(stream);
            }
        }
    }
}
