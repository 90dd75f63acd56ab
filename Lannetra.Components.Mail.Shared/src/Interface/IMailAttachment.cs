/*
 * A read-only view of an attachment: its display name, path, size in bytes and raw content.
 */
namespace Lannetra.Components.Mail.Shared.Interface
{
    public interface IMailAttachment
    {
        string DisplayName { get; }
        string FilePath { get; }
        long Size { get; }
        byte[] Content { get; }
    }
}
