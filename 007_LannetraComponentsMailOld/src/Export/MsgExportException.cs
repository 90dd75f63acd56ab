using System;
using Lannetra.Components.MailOld.Generic;

namespace Lannetra.Components.MailOld.Export
{
    /// <summary>
    /// Fehler beim Export einer E-Mail als .msg-Datei; ExportError sagt, ob der Export abgebrochen
    /// wurde oder fehlgeschlagen ist.
    /// </summary>
    public class MsgExportException : MailException
    {
        public enum ExportError
        {
            Failure,
            Cancellation
        }

        public MsgExportException(ExportError error, string message) : base(message)
        {
            Error = error;
        }

        public MsgExportException(string message, Exception innerException) : base(message, innerException)
        {
            Error = ExportError.Failure;
        }

        public ExportError Error { get; }
    }
}
