using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Lannetra.Components.Mail.Interfaces;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// A mail to send. Address lists and attachments are passed as texts separated by
    /// ';'.
    /// </summary>
    public class MailToSend : IMailToSend
    {
        private readonly List<IMailAttachment> _attachments = new List<IMailAttachment>();
        private readonly List<string> _filesToDelete = new List<string>();

        public MailToSend()
        {
            To = new IMailAddress[0];
            Cc = new IMailAddress[0];
            Bcc = new IMailAddress[0];
        }

        public MailToSend(string sender, string to, string cc, string bcc, string subject, string message,
            IMailAttachment[] attachments)
            : this(sender, to, cc, bcc, subject, null, message, attachments)
        {
        }

        public MailToSend(string sender, string to, string cc, string bcc, string subject, string htmlMessage,
            string message, IMailAttachment[] attachments)
        {
            From = string.IsNullOrEmpty(sender) ? null : new GenericMailAddress(sender);
            To = MailFactory.GetMailAddress(to);
            Cc = MailFactory.GetMailAddress(cc);
            Bcc = MailFactory.GetMailAddress(bcc);
            Subject = subject;
            HtmlMessage = htmlMessage;
            Message = message;
            if (attachments != null)
            {
                _attachments.AddRange(attachments);
            }
        }

        public IMailAddress From { get; set; }
        public IMailAddress ReplyTo { get; set; }
        public IMailAddress[] To { get; set; }
        public IMailAddress[] Cc { get; set; }
        public IMailAddress[] Bcc { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string HtmlMessage { get; set; }
        public LinkedResourceCollection LinkedResources { get; set; }
        public Action<byte[]> ExportMsgAction { get; set; }
        public IMailAttachment[] Attachments => _attachments.ToArray();
        public DateTime Date { get; } = DateTime.Now;

        public void AddTo(string mailToAddresses)
        {
            To = MailFactory.GetMailAddress(mailToAddresses, To);
        }

        public void AddCc(string mailCcAddresses)
        {
            Cc = MailFactory.GetMailAddress(mailCcAddresses, Cc);
        }

        public void AddBcc(string mailBccAddresses)
        {
            Bcc = MailFactory.GetMailAddress(mailBccAddresses, Bcc);
        }

        public void AddAttachment(string filename)
        {
            var attachments = MailFactory.GenerateAttachmentsList(filename);
            if (attachments != null)
            {
                _attachments.AddRange(attachments);
            }
        }

        public void DeleteAttachment(string filename)
        {
            _attachments.RemoveAll(att => att.FileName == filename);
        }

        public void SetFromAlternateView(AlternateView alternateView)
        {
            using (var reader = new StreamReader(alternateView.ContentStream, Encoding.UTF8))
            {
                HtmlMessage = reader.ReadToEnd();
                LinkedResources = alternateView.LinkedResources;
            }
        }

        /// <summary>
        /// A mail without recipients cannot be sent.
        /// </summary>
        public void CheckIsValidForSend()
        {
            if (!To.Any() && !Cc.Any() && !Bcc.Any())
            {
                throw new MailException("Die E-Mail hat keinen Empfänger.");
            }
        }

        /// <summary>
        /// Registers a temporary file that CleanUp deletes after sending.
        /// </summary>
        public void AddFileToDelete(string path)
        {
            _filesToDelete.Add(path);
        }

        public void CleanUp()
        {
            foreach (var file in _filesToDelete.Where(File.Exists))
            {
                File.Delete(file);
            }
            _filesToDelete.Clear();
        }

        public override string ToString()
        {
            return "From: " + From + "\r\nTo: " + string.Join("; ", To.Select(a => a.ToString())) +
                   "\r\nCc: " + string.Join("; ", Cc.Select(a => a.ToString())) +
                   "\r\nBcc: " + string.Join("; ", Bcc.Select(a => a.ToString())) +
                   "\r\nSubject: " + Subject + "\r\nAttachments: " + string.Join("; ", _attachments.Select(a => a.FileName));
        }
    }
}
