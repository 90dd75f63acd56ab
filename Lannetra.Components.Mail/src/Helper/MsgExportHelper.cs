/*
 * Builds an Outlook .msg file in memory from an IMailMessage with the Independentsoft.Msg library
 * and returns its bytes. Recipients, attachments, reply-to address, subject and body are copied,
 * and two extension methods skip null entries. The message is flagged unsent before saving. Only
 * failures while saving are wrapped in TallatixMailException.
 */
using System;
using System.IO;
using System.Text;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Interface;
using Independentsoft.Msg;
using Attachment = Independentsoft.Msg.Attachment;
using Message = Independentsoft.Msg.Message;

namespace Lannetra.Components.Mail.Helper
{
    internal static class MsgExportHelper
    {
        public static byte[] ExportToMsg(IMailMessage message)
        {
            var msgMessage = new Message();
            // To, Cc, Bcc and Attachments are enumerated directly, so each collection must be
            // non-null; null entries inside them are skipped by the extension methods below.
            foreach (var toAddress in message.To)
                msgMessage.AddRecipient(toAddress, RecipientType.To);
            foreach (var ccAddress in message.Cc)
                msgMessage.AddRecipient(ccAddress, RecipientType.Cc);
            foreach (var bccAddress in message.Bcc)
                msgMessage.AddRecipient(bccAddress, RecipientType.Bcc);
            foreach (var attachment in message.Attachments)
                msgMessage.AddAttachment(attachment);
            // Only the address is copied; the reply-to display name is dropped.
            if (message.ReplyTo != null)
                msgMessage.ReplyTo = message.ReplyTo.Address;

            msgMessage.Subject = message.Subject;
            // When HTML is present, the plain-text Message is not copied at all; the HTML fills
            // both the HTML body and an RTF body.
            if (string.IsNullOrEmpty(message.HtmlMessage))
                msgMessage.Body = message.Message;
            else
            {
                // Backslashes are doubled before braces get their escaping backslash, so those
                // added backslashes are not doubled again: "a{b}" becomes "a\{b\}".
                msgMessage.BodyHtmlText = message.HtmlMessage;
                // Backslashes and braces of the HTML are escaped, so they stay text of the RTF body.
                msgMessage.BodyRtf = Encoding
                    .GetEncoding(1252)
                    .GetBytes("{\\rtf1\\ansi\\ansicpg1252\\fromhtml1 \\htmlrtf0 " + message.HtmlMessage.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}") + "}");
            }

            msgMessage.MessageFlags.Add(MessageFlag.Unsent);
            msgMessage.StoreSupportMasks.Add(StoreSupportMask.Create);
            msgMessage.Encoding = Encoding.Default;

            try
            {
                // ToArray copies the bytes out before the stream is disposed.
                using (var ms = new MemoryStream())
                {
                    msgMessage.Save(ms);
                    return ms.ToArray();
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown while building the message above, such as from a null
                // collection, reach the caller unwrapped.
                throw new TallatixMailException($"error while exporting mail as *.msg file", e);
            }
        }

        private static void AddRecipient(this Message message, IMailAddress mailAddress, RecipientType recipientType)
        {
            if (mailAddress == null)
                return;

            // DisplayName is filled with the address too, so the recipient shows its address
            // rather than any separate name.
            message.Recipients.Add(new Recipient { DisplayName = mailAddress.Address, EmailAddress = mailAddress.Address, RecipientType = recipientType });
        }

        private static void AddAttachment(this Message message, IMailAttachment attachment)
        {
            if (attachment == null)
                return;

            // An empty DisplayName falls back to FilePath. Example: no display name and FilePath
            // "report.pdf" names the attachment "report.pdf". The bytes come from Content, not
            // from reading the file.
            message.Attachments.Add(
                new Attachment(string.IsNullOrEmpty(attachment.DisplayName) ? attachment.FilePath : attachment.DisplayName,
                    attachment.Content));
        }
    }
}
