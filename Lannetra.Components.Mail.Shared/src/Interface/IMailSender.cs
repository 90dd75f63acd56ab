namespace Lannetra.Components.Mail.Shared.Interface
{
    /// <summary>
    /// Blocking mail sender, for callers that cannot await (COM, older applications).
    /// </summary>
    public interface IMailSender : IMailSenderInformations
    {
        string[] GetAccountNames();
        string GetDefaultAccountName();
        void SendMail(IMailMessage message, bool displayBefore = true);
        void SendMails(IMailMessage[] messages);
    }
}
