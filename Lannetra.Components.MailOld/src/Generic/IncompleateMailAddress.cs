using Lannetra.Components.Mail.Interfaces;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// Address of which only a part is known (e.g. only the name of an unresolved recipient).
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
