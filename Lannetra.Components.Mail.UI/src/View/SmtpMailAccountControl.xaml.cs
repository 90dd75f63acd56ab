/*
 * A user control that edits an SmtpMailAccount taken from its DataContext. SetViewmodel runs at
 * construction and on each DataContext change, and moves the PropertyChanged subscription to the
 * current account. The PasswordBox and the account's EncryptedPassword are kept in step in both
 * directions, with encryption on the way in and decryption on the way out. A button fills server,
 * port and method from a lookup by provider name.
 */
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lannetra.Components.Mail.UI.View
{
    /// <summary>
    /// Interactionlogic for SmtpMailAccountControl.xaml
    /// </summary>
    public partial class SmtpMailAccountControl : UserControl
    {
        /// <summary>
        /// Null whenever DataContext is not an SmtpMailAccount. The password and button handlers
        /// dereference it with ! and assume it is set.
        /// </summary>
        private SmtpMailAccount? _viewModel;

        public SmtpMailAccountControl()
        {
            InitializeComponent();
            MethodComboBox.ItemsSource = new List<string> { "", "STARTTLS", "SSL/TLS", "SSL" };
            SetViewmodel();
        }

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Runs on each change in the box, so the account only ever receives the encrypted form
            // from this control.
            _viewModel!.EncryptedPassword = PasswordHelper.EncryptPassword(PasswordTextBox.Password);
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetViewmodel();
            if (_viewModel is not null)
            {
                PasswordTextBox.Password = PasswordHelper.DecryptPassword(_viewModel.EncryptedPassword);
            }
        }

        private void SetViewmodel()
        {
            // The previous account's handler is removed, so only the current account keeps the
            // box in step.
            if (_viewModel is not null)
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;

            _viewModel = DataContext as SmtpMailAccount;

            if (_viewModel is not null)
            {
                // Keeps the box in step when EncryptedPassword is changed from outside the
                // control.
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Filters to the one property that affects the box; nameof yields the plain member
            // name "EncryptedPassword".
            if (args.PropertyName == nameof(_viewModel.EncryptedPassword))
            {
                PasswordTextBox.Password = PasswordHelper.DecryptPassword(_viewModel.EncryptedPassword);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty provider skips the lookup and leaves all settings untouched.
            if (string.IsNullOrEmpty(_viewModel!.Provider)) return;
            var configuration = SmtpConfigurationApiHelper.GetConfiguration(_viewModel!.Provider);
            // Only a found result overwrites Server, Port and SecureMethod together. Otherwise the
            // user is asked to enter them, and the current values stay.
            if (configuration.found)
            {
                _viewModel!.Server = configuration.host;
                _viewModel!.Port = configuration.port;
                _viewModel!.SecureMethod = configuration.method;
            }
            else
            {
                MessageBox.Show(
                    "Die benötigten Einstellungen für den Provider " + _viewModel!.Provider + " konnten nicht ermittelt werden. \nBitte geben Sie diese unten selbst ein.",
                    "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
