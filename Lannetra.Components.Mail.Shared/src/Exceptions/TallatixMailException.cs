using System;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Exceptions
{
    /// <summary>
    /// Error of the mail component; MailSender names the sender that raised it, when known.
    /// </summary>
    public class TallatixMailException : Exception
    {
        public TallatixMailException(string message) : base(message)
        {
        }

        public TallatixMailException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public TallatixMailException(string message, IMailSenderInformations mailSender, Exception innerException = null)
            : base(message, innerException)
        {
            MailSender = mailSender;
        }

        public IMailSenderInformations MailSender { get; }
    }
}
