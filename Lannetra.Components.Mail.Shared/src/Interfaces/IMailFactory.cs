namespace Lannetra.Components.Mail.Interfaces
{
    /// <summary>
    /// Entry point of the old mail interface: builds mails and the connector that sends them.
    /// </summary>
    public interface IMailFactory
    {
        IMailConnector GetDefaultConnetorAndLogin(object profile);
        bool IsOutlookUsedAsDefault();
        bool IsConnectionToMailAvailable();
        bool AllowOwnPreviewWindow { get; set; }
        string DefaultBccAddress { get; set; }
        void SendDirect(IMailToSend mail, bool displayBeforeSendIfPossible);
        IMailToSend GenerateEmptyMailObjectToSend();
        IMailItem GenerateMailObjectToSend(string to, string cc, string bcc, string subject, string message, string attachments);
        IMailItem GenerateMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject, string message, string attachments);
        IMailItem GenerateMailObjectToSend(string to, string cc, string bcc, string subject, string message, IMailAttachment[] attachmentsList);
        IMailItem GenerateMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject, string message, IMailAttachment[] attachmentsList);
        IMailItem GenerateHtmlMailObjectToSend(string to, string cc, string bcc, string subject, string htmlMessage, string message, string attachments);
        IMailItem GenerateHtmlMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject, string htmlMessage, string message, string attachments);
        IMailItem GenerateHtmlMailObjectToSend(string to, string cc, string bcc, string subject, string htmlMessage, string message, IMailAttachment[] attachmentsList);
        IMailItem GenerateHtmlMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject, string htmlMessage, string message, IMailAttachment[] attachmentsList);
    }
}
