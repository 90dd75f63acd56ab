using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lannetra.Components.Mail.Shared.Interface
{
    public interface IMailSenderAsync : IMailSenderInformations
    {
        Task<string[]> GetAccountNamesAsync();
        Task<string> GetDefaultAccountNameAsync();
        Task SendMailAsync(IMailMessage message, bool displayBefore);
        Task SendMailsAsync(IEnumerable<IMailMessage> messages);
    }
}
