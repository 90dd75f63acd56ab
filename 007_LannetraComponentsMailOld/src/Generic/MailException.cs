using System;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// Fehler der Mail-Komponente; die Meldung ist für den Benutzer bestimmt.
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
