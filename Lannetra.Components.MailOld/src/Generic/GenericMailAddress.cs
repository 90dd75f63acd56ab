using Lannetra.Components.Mail.Interfaces;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// Mail address with display name; ToString returns "Name &lt;address&gt;".
    /// </summary>
    public class GenericMailAddress : IMailAddress
    {
        /// <summary>
        /// Parses "address" or "Name &lt;address&gt;"; an invalid address throws a FormatException.
        /// </summary>
        public GenericMailAddress(string address)
        {
            var parsed = new System.Net.Mail.MailAddress(address.Trim());
            Address = parsed.Address;
            DisplayName = parsed.DisplayName;
        }

        private GenericMailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName ?? "";
        }

        public string DisplayName { get; }

        public string Address { get; }

        public static IMailAddress CreateGetMailAddress(string address, string displayName)
        {
            return new GenericMailAddress(address, displayName);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? Address : DisplayName + " <" + Address + ">";
        }
    }
}
