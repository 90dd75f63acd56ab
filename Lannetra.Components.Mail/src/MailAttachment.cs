/*
 * Reads a file's name, full path and size once, when the object is constructed, and keeps them as
 * fixed values. Reading or saving the content throws. ToNewMailAttachment passes the full path to
 * the newer attachment type.
 */
using System;
using Lannetra.Components.Mail.Interfaces;
using IoFileInfo = System.IO.FileInfo;
using NewMailAttachment = Lannetra.Components.Mail.Shared.Implementations.MailAttachment;

namespace Lannetra.Components.Mail
{
    /// <summary>
    /// Legacy mail attachment.
    /// Many methods and properties will fail
    /// </summary>
    [Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
    public class MailAttachment : IMailAttachment
    {
		public MailAttachment(string filePath)
        {
            // Length throws for a missing file, so construction fails unless the path exists.
            var fileInfo = new IoFileInfo(filePath);
            this.DisplayName = fileInfo.Name;
            this.FileName = fileInfo.FullName;
            this.Size = fileInfo.Length;
        }

        public string DisplayName { get; }
        public string FileName { get; }
        public long Size { get; }
        public byte[] ReadAttachment()
        {
            throw new NotImplementedException();
        }

        public void SaveAttachmentAsFile(string filename)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Passes the full path rather than the bare display name.
        /// </summary>
        public NewMailAttachment ToNewMailAttachment() => new NewMailAttachment(this.FileName);
    }
}
