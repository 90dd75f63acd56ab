using System;

namespace Lannetra.Components.Mail.Interfaces
{
    /// <summary>
    /// A mail of the old mail interface, received or to be sent.
    /// </summary>
    public interface IMailItem
    {
        IMailAddress From { get; }
        IMailAddress[] To { get; }
        IMailAddress[] Cc { get; }
        IMailAddress[] Bcc { get; }
        string Subject { get; }
        string Message { get; }
        IMailAttachment[] Attachments { get; }
        DateTime Date { get; }
    }
}
