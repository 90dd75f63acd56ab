namespace Lannetra.Components.Mail.Interfaces
{
    /// <summary>
    /// Attachment of the old mail interface; FileName is the full path of the file.
    /// </summary>
    public interface IMailAttachment
    {
        string DisplayName { get; }
        string FileName { get; }
        long Size { get; }
        byte[] ReadAttachment();
        void SaveAttachmentAsFile(string filename);
    }
}
