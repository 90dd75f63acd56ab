using System;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// Error of the mail component; the message is meant for the user.
    /// </summary>
    public class MailException : Exception
    {
        public MailException(string message) : base(message)
        {
        }

        public MailException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
