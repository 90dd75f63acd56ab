using Lannetra.Components.Mail.Interfaces;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// Adresse, von der nur ein Teil bekannt ist (etwa nur der Name eines nicht aufgelösten Empfängers).
    /// </summary>
    public class IncompleateMailAddress : IMailAddress
    {
        public IncompleateMailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public string DisplayName { get; }

        public string Address { get; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Address) ? DisplayName : DisplayName + " <" + Address + ">";
        }
    }
}
