/*
 * A read-only contract for a composed mail. The MAPI builders enumerate To, Cc, Bcc and
 * Attachments directly, so implementations should return arrays rather than null.
 */
namespace Lannetra.Components.Mail.Shared.Interface
{
    public interface IMailMessage
    {
        IMailAddress From { get; }
        IMailAddress[] To { get; }
        IMailAddress[] Cc { get; }
        IMailAddress[] Bcc { get; }
        IMailAddress ReplyTo { get; }
        string Subject { get; }
        string Message { get; }
        string HtmlMessage { get; }
        IMailAttachment[] Attachments { get; }
    }
}
