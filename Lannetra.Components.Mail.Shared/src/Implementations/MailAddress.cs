/*
 * A settable pairing of display name and address, used for senders and recipients, whose ToString
 * renders the usual mail header form.
 */
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Implementations
{
    public class MailAddress : IMailAddress
    {
        public MailAddress() { }

        public MailAddress(string mailAddress, string displayName = null)
        {
            Address = mailAddress;
            DisplayName = displayName ?? "";
        }

        public string DisplayName { get; set; }
        public string Address { get; set; }


        public override string ToString()
        {
            if (!string.IsNullOrEmpty(DisplayName))
            {
                return DisplayName + " <" + Address + ">";
            }

            return Address;
        }
    }
}
