using Lannetra.Components.Mail.Interfaces;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// E-Mail-Adresse mit Anzeigenamen; ToString liefert "Name &lt;adresse&gt;".
    /// </summary>
    public class GenericMailAddress : IMailAddress
    {
        /// <summary>
        /// Liest "adresse" oder "Name &lt;adresse&gt;"; eine ungültige Adresse wirft eine FormatException.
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
