namespace Lannetra.Components.Mail.Shared.Interface
{
    public interface IMailMessageFactory
    {
        IMailMessage GetEmptyMailMessage();

        IMailMessage GetMailMessage(string from, string[] to, string[] cc, string[] bcc, string subject, string message,
            string htmlMessage, string[] attachments);
    }
}
