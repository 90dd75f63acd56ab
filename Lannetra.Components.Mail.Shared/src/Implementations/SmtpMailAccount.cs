/*
 * Holds the settings of an SMTP mail account and raises PropertyChanged whenever one of them
 * changes. Every setter funnels through SetField, which skips equal values. The MailAddress setter
 * is the exception: it first calls SetValuesFromMailAddress, which moves Alias, UserName and
 * Provider along with the address whenever they were still derived from the old address. Clone,
 * WasChanged and RollbackChanges snapshot, compare and restore all ten values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Implementations
{
    public class SmtpMailAccount : IMailAccount, IHasPassword, IMailAccountViewModel
    {
        /// <summary>
        /// Starts as "" rather than null, so it matches GetProvider(null) and follows the address
        /// on the first assignment.
        /// </summary>
        private string _provider = "";
        private bool _isDefault;
        private string _alias;
        private string _mailAddress;
        private string _userName;
        private string _encryptedPassword;
        private string _server;
        private string _port;
        private string _secureMethod;
        private bool _isIncomplete;
        
        #region Implementation of IMailAccount

        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                SetField(ref _alias, value, "Alias");
            }
        }

        public string MailAddress
        {
            get
            {
                return _mailAddress;
            }
            set
            {
                // Runs before the field is overwritten, so it still sees the old address. If the
                // value is unchanged, the derived values are only reassigned to themselves and
                // SetField raises nothing.
                SetValuesFromMailAddress(_mailAddress, value);
                SetField(ref _mailAddress, value, "MailAddress");
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                SetField(ref _userName, value, "UserName");
            }
        }
        
        public string EncryptedPassword
        {
            get
            {
                return _encryptedPassword;
            }
            set
            {
                SetField(ref _encryptedPassword, value, "EncryptedPassword");
            }
        }

        public string Provider
        {
            get { return _provider; }
            set { SetField(ref _provider, value, "Provider"); }
        }

        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                SetField(ref _server, value, "Server");
            }
        }

        public string Port
        {
            get
            {
                return _port;
            }
            set
            {
                SetField(ref _port, value, "Port");
            }
        }

        public string SecureMethod
        {
            get
            {
                return _secureMethod;
            }
            set
            {
                SetField(ref _secureMethod, value, "SecureMethod");
            }
        }
        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            set
            {
                SetField(ref _isDefault, value, "IsDefault");
            }
        }
        
        public bool IsIncomplete {
            get
            {
                return _isIncomplete;
            }
            set
            {
                SetField(ref _isIncomplete, value, "IsIncomplete");
            }
        }


        #endregion
        #region Implementation of IAccountHelper

        /// <summary>
        /// The same comparison over all ten properties. It is false for a null argument or one that
        /// is not an SmtpMailAccount.
        /// </summary>
        public bool WasChanged<T>(T unchangedObject)
        {
            var concree = unchangedObject as SmtpMailAccount;

            if (concree != null)
                return (Alias != concree.Alias 
                        || this.MailAddress != concree.MailAddress 
                        || UserName != concree.UserName
                        || EncryptedPassword != concree.EncryptedPassword
                        || Provider != concree.Provider
                        || Server != concree.Server
                        || Port != concree.Port
                        || SecureMethod != concree.SecureMethod
                        || IsDefault != concree.IsDefault
                        || IsIncomplete != concree.IsIncomplete);

            return false;
        }

        /// <summary>
        /// Setters are used, so the MailAddress assignment can derive Alias, UserName and Provider.
        /// UserName and Provider are assigned afterwards, so their values from the source object
        /// overwrite what was derived.
        /// </summary>
        public void RollbackChanges<T>(T unchangedObject)
        {
            var concree = unchangedObject as SmtpMailAccount;

            if (concree != null)
            {
                Alias = concree.Alias;
                this.MailAddress = concree.MailAddress;
                UserName = concree.UserName;
                EncryptedPassword = concree.EncryptedPassword;
                Provider = concree.Provider;
                Server = concree.Server;
                Port = concree.Port;
                SecureMethod = concree.SecureMethod;
                IsDefault = concree.IsDefault;
                IsIncomplete = concree.IsIncomplete;
            }
        }
        #endregion
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false without notifying when the value is equal under the default comparer, and
        /// otherwise stores the value and raises PropertyChanged with the given name.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion

        /// <summary>
        /// The order matters here as it does in RollbackChanges: the MailAddress setter on the new
        /// instance may derive Alias, UserName and Provider from the address, and the later
        /// UserName and Provider assignments replace those derived values with the source's.
        /// </summary>
        public object Clone()
        {
            SmtpMailAccount clone = new SmtpMailAccount();
            clone.Alias = Alias;
            clone.MailAddress = MailAddress;
            clone.UserName = UserName;
            clone.EncryptedPassword = EncryptedPassword;
            clone.Provider = Provider;
            clone.Server = Server;
            clone.Port = Port;
            clone.SecureMethod = SecureMethod;
            clone.IsDefault = IsDefault;
            clone.IsIncomplete = IsIncomplete;
            return clone;
        }

        private void SetValuesFromMailAddress(string oldValue, string newValue)
        {
            // On a fresh instance the old address and Alias are both null, so Alias takes the
            // first address that is set; the same holds for UserName.
            var aliasOldValueWasMailAddress = oldValue == Alias;
            var providerOldValueWasEmailPart = GetProvider(oldValue) == Provider;
            var userNameOldValueWasMailAddress = oldValue == UserName;

            if (aliasOldValueWasMailAddress)
                Alias = newValue;

            if (providerOldValueWasEmailPart)
                Provider = GetProvider(newValue);
            
            if (userNameOldValueWasMailAddress)
                UserName = newValue;
        }
        /// <summary>
        /// Returns the text after the '@'. For null, for a string without '@', and for a string
        /// with more than one '@' it returns "".
        /// </summary>
        internal static string GetProvider(string mailAddress)
        {
            if (mailAddress == null)
                return "";

            var provider = "";
            if (!mailAddress.Contains("@"))
                return provider;

            // "a@b@c" splits into three parts and yields "". "a@" splits into "a" and "" and also
            // yields "".
            var parts = mailAddress.Split('@');
            if (parts.Length == 2)
                provider = parts[1];

            return provider;
        }
    }
}
