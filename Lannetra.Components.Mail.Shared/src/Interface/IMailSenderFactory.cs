using Lannetra.Components.Mail.Shared.Enums;

namespace Lannetra.Components.Mail.Shared.Interface
{
    public interface IMailSenderFactory
    {
        IMailSender GetDefaultMailSender();
        IMailSender GetMailSender(MailSenderType type);
    }
}
