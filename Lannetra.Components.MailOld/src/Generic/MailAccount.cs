using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lannetra.Components.MailOld.Generic
{
    /// <summary>
    /// A mail account for sending via SMTP or (with OAuth2) via Microsoft Graph.
    /// </summary>
    public class MailAccount : INotifyPropertyChanged
    {
        private string _alias, _mailAddress, _userName, _encryptedPassword, _provider, _server, _port, _secureMethod;
        private bool _isDefault, _isOAuth2Activated, _isOAuth2Available;

        public string Alias { get => _alias; set => Set(ref _alias, value); }
        public string MailAddress { get => _mailAddress; set => Set(ref _mailAddress, value); }
        public string UserName { get => _userName; set => Set(ref _userName, value); }
        public string EncryptedPassword { get => _encryptedPassword; set => Set(ref _encryptedPassword, value); }
        public string Provider { get => _provider; set => Set(ref _provider, value); }
        public string Server { get => _server; set => Set(ref _server, value); }
        public string Port { get => _port; set => Set(ref _port, value); }
        public string SecureMethod { get => _secureMethod; set => Set(ref _secureMethod, value); }
        public bool IsDefault { get => _isDefault; set => Set(ref _isDefault, value); }

        /// <summary>Send via Microsoft Graph instead of SMTP.</summary>
        public bool IsOAuth2Activated { get => _isOAuth2Activated; set => Set(ref _isOAuth2Activated, value); }

        /// <summary>The account's provider allows sign-in via OAuth2.</summary>
        public bool IsOAuth2Available { get => _isOAuth2Available; set => Set(ref _isOAuth2Available, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
