using System;
using System.Net.Mail;

namespace Lannetra.Components.Mail.Interfaces
{
    /// <summary>
    /// A mail of the old mail interface that is built up and sent. The Add methods take several
    /// entries separated by ';'.
    /// </summary>
    public interface IMailToSend : IMailItem
    {
        new IMailAddress From { get; set; }
        IMailAddress ReplyTo { get; set; }
        new IMailAddress[] To { get; set; }
        new IMailAddress[] Cc { get; set; }
        new IMailAddress[] Bcc { get; set; }
        new string Subject { get; set; }
        new string Message { get; set; }
        string HtmlMessage { get; set; }
        LinkedResourceCollection LinkedResources { get; set; }
        Action<byte[]> ExportMsgAction { get; set; }

        void AddTo(string mailToAddresses);
        void AddCc(string mailCcAddresses);
        void AddBcc(string mailBccAddresses);
        void AddAttachment(string filename);
        void DeleteAttachment(string filename);
        void SetFromAlternateView(AlternateView alternateView);
        void CheckIsValidForSend();
    }
}
