/*
 * Holds an email address and display name as a read-only COM-visible object, and converts it to
 * and from the shared MailAddress type.
 */
using Lannetra.Components.Mail.Interfaces;
using System;
using System.ComponentModel;
using System.Net.Mail;
using System.Runtime.InteropServices;

namespace Lannetra.Components.Mail.Generic
{
    [Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
    [ComVisible(true)]
    [Guid("4B8C1873-41D6-4AA1-803A-09DDAF613A7E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("OutlookConnectLib.Mail.GenericMailAddress")]
    public class GenericMailAddress : IMailAddress
    {
        /// <summary>
        /// Leaves Address and DisplayName null, whereas the other constructors always turn a null
        /// display name into "".
        /// </summary>
        public GenericMailAddress()
        {
        }

        public GenericMailAddress(string address)
            : this(address, null)
        {
        }

        public GenericMailAddress(string mailAddress, string displayName = null)
        {
            Address = mailAddress;
            DisplayName = displayName ?? "";
        }

        public string DisplayName { get; }

        public string Address { get; }

        public Shared.Implementations.MailAddress ToNewMailAddress()
        {
            // Copies both values as they are, so a null DisplayName from the parameterless
            // constructor stays null.
            return new Shared.Implementations.MailAddress()
            {
                DisplayName = DisplayName,
                Address = Address
            };
        }

        public static GenericMailAddress FromNewMailAddress(Shared.Interface.IMailAddress newAddress)
        {
            // Null input gives null instead of throwing, and a null DisplayName on the input
            // becomes "" through the constructor.
            if (newAddress == null)
            {
                return null;
            }

            return new GenericMailAddress(newAddress.Address, newAddress.DisplayName);
        }
    }
}
