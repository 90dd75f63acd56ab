/*
 * Describes a file on disk as an attachment, capturing its name, full path and length once at
 * construction and reading the bytes only when asked.
 */
using System;
using System.IO;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Implementations
{
    public class MailAttachment : IMailAttachment
    {
        private readonly Func<byte[]> _getContentFunc;

        public MailAttachment(string filePath)
        {
            // FileInfo.Length throws if the file does not exist, so constructing an attachment for
            // a missing path fails here.
            var fileInfo = new FileInfo(filePath);

            DisplayName = fileInfo.Name;
            FilePath = fileInfo.FullName;
            Size = fileInfo.Length;

            // Content rereads the file on every access, so it returns the file's current bytes,
            // not a snapshot taken at construction.
            _getContentFunc = () => File.ReadAllBytes(FilePath);
        }

        public string DisplayName { get; }
        public string FilePath { get; }
        public long Size { get; }
        public byte[] Content => _getContentFunc();

        public override string ToString()
        {
            return DisplayName ?? "";
        }
    }
}
