using System;
using Lannetra.Components.MailOld.Generic;

namespace Lannetra.Components.MailOld.Export
{
    /// <summary>
    /// Error while exporting a mail as .msg file; ExportError tells whether the export was cancelled
    /// or failed.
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
