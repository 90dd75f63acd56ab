/*
 * Holds the settings of one mail account (alias, address, user name, default and incomplete flags)
 * and raises PropertyChanged when any of them changes. Every property setter goes through
 * SetField, which raises the event only when the new value differs from the stored one. Clone
 * makes a field-by-field copy, WasChanged compares the current values against such a copy, and
 * RollbackChanges writes the copy's values back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Implementations
{
    public class OAuthMailAccount : IMailAccount, IMailAccountViewModel
    {
        private bool _isDefault;
        private string _alias;
        private string _mailAddress;
        private string _userName;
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

        public bool IsDefault {
            get
            {
                return _isDefault;
            }
            set
            {
                SetField(ref _isDefault, value, "IsDefault");
            }
        }

        public bool IsIncomplete
        {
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
        /// Returns true if at least one of the five properties differs from the given object;
        /// strings are compared by value with !=. An argument that is null or not an
        /// OAuthMailAccount is never reported as changed.
        /// </summary>
        public bool WasChanged<T>(T unchangedObject)
        {
            var concree = unchangedObject as OAuthMailAccount;

            if (concree != null)
                return (Alias != concree.Alias
                        || this.MailAddress != concree.MailAddress
                        || UserName != concree.UserName
                        || IsDefault != concree.IsDefault
                        || IsIncomplete != concree.IsIncomplete);

            // A null argument or one of another type ends up here.
            return false;
        }

        /// <summary>
        /// Restores all five properties from the given object through the public setters, so
        /// PropertyChanged fires once for each value that actually differs. An argument that is
        /// null or of another type leaves the object untouched.
        /// </summary>
        public void RollbackChanges<T>(T unchangedObject)
        {
            var concree = unchangedObject as OAuthMailAccount;

            if (concree != null)
            {
                Alias = concree.Alias;
                this.MailAddress = concree.MailAddress;
                UserName = concree.UserName;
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
        /// Shared by every setter. It returns false and raises nothing when the value is equal
        /// under the type's default comparer, so assigning the same value twice produces at most
        /// one notification.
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
        /// Copies the values through the setters. The new instance has no subscribers yet, so no
        /// events are observed. Strings are immutable, so the clone and the source can share them.
        /// </summary>
        public object Clone()
        {
            OAuthMailAccount clone = new OAuthMailAccount();
            clone.Alias = Alias;
            clone.MailAddress = MailAddress;
            clone.UserName = UserName;
            clone.IsDefault = IsDefault;
            clone.IsIncomplete = IsIncomplete;
            return clone;
        }
    }
}
