using System.IO;
using Lannetra.Components.Mail.Interfaces;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// Attachment from a file; the file is read only on sending.
    /// </summary>
    public class SendMailAttachment : IMailAttachment
    {
        public SendMailAttachment(FileInfo file)
        {
            DisplayName = file.Name;
            FileName = file.FullName;
            Size = file.Exists ? file.Length : 0;
        }

        public string DisplayName { get; }

        public string FileName { get; }

        public long Size { get; }

        public byte[] ReadAttachment()
        {
            return File.ReadAllBytes(FileName);
        }

        public void SaveAttachmentAsFile(string filename)
        {
            File.Copy(FileName, filename, true);
        }
    }
}
