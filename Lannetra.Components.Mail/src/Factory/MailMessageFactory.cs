using System;
using System.Runtime.InteropServices;

using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Factory
{
    /// <summary>
    /// factory class for mail messages
    /// </summary>
    [ComVisible( true )]
    [Guid( "141F9C05-545D-4E04-9CEA-8C6EA0010001" )]
    [ClassInterface( ClassInterfaceType.None )]
    [ProgId("Lannetra.Components.Mail.MailMessageFactory")]
    public class MailMessageFactory : IMailMessageFactory
    {
        /// <summary>
        /// generator for empty mail messages
        /// </summary>
        /// <returns>newly created mail message to be filled</returns>
        public IMailMessage GetEmptyMailMessage()
        {
            return new MailMessage();
        }

        /// <summary>
        /// generator for preinitialized mail messages
        /// </summary>
        /// <param name="from">displayname and email address of sender of this message</param>
        /// <param name="to">collection of displayname and email addresses of recipients of this message</param>
        /// <param name="cc">collection of displayname and email addresses of recipients of a copy of this message</param>
        /// <param name="bcc">collection of displayname and email addresses of recipients of a blind copy of this message
        /// </param>
        /// <param name="subject">subject of this email message</param>
        /// <param name="message">text part of this message</param>
        /// <param name="htmlMessage">html part of this message</param>
        /// <param name="attachments">collection of file paths of attached files</param>
        /// <returns>newly created mail message filled with values given by parameters</returns>
        public IMailMessage GetMailMessage(string from, string[] to, string[] cc, string[] bcc, string subject, string message,
            string htmlMessage, string[] attachments)
        {
            return new MailMessage
            {
                From = from == null ? null : new MailAddress(from),
                To = to == null ? Array.Empty<IMailAddress>() : Array.ConvertAll<string, IMailAddress>(to, x => new MailAddress(x)),
                Cc = cc == null ? Array.Empty<IMailAddress>() : Array.ConvertAll<string, IMailAddress>(cc, x => new MailAddress(x)),
                Bcc = bcc == null ? Array.Empty<IMailAddress>() : Array.ConvertAll<string, IMailAddress>(bcc, x => new MailAddress(x)),
                Subject = subject,
                Message = message,
                HtmlMessage = htmlMessage,
                Attachments = attachments == null ? Array.Empty<IMailAttachment>() : Array.ConvertAll<string, IMailAttachment>(attachments, x => new Shared.Implementations.MailAttachment(x))
            };
        }
    }
}
