using Lannetra.Components.Mail.Factory;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.UI;
using System;

namespace Lannetra.Components.Mail.Helper
{
    public class MailAccountConfigurationHelper
    {
        /// <summary>Creates a new instance of the <see cref="MailAccountConfigurationHelper"/> class.</summary>
        /// <param name="companyId">The current company id</param>
        /// <remarks>
        /// The current company id is used for reading an writing the mail account information to a company unique local location.
        /// </remarks>
        public MailAccountConfigurationHelper(string companyId, string additionalEncryptionKey = "")
        {
            MailAccountStorage.SetCompanyId(companyId, additionalEncryptionKey);
            MailAccountStorage.UpdateList();
        }

        public bool ShowConfigDialog()
        {
            return UiHelper.OpenMailAccountConfiguration(MailSenderFactory.GetAsyncMailSender);
        }

        public bool ShowConfigDialog(IntPtr parentHandle)
        {
            return UiHelper.OpenMailAccountConfiguration(MailSenderFactory.GetAsyncMailSender, parentHandle);
        }
    }
}
