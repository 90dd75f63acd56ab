/*
 * Subclasses MailException without adding state, so callers catching MailException also catch this
 * type; its only constructor forwards message and inner exception to the base.
 */
using Lannetra.Components.MailOld.Generic;
using System;

namespace Lannetra.Components.MailOld.Smtp
{
    public class SmtpMailException : MailException
    {
        public SmtpMailException(string message, Exception innerException) : base(message, innerException)
        {
            //Nothing to do
        }
    }
}
