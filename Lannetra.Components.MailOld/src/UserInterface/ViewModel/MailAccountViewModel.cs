/*
 * Backs the dialog for editing the list of SMTP sender accounts. It copies the stored accounts
 * into an observable collection, tracks one selected account and works to keep a single account
 * flagged as default through its add, remove and default-click steps. Commands add and remove
 * accounts, look up server settings by provider, send a test mail and save. Their CanExecute
 * checks read the selected account. Saving validates every account, then writes the list and the
 * selection to SmtpSettingsStorage; cancelling closes the window without writing anything.
 */
namespace Lannetra.Components.MailOld.UserInterface.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Input;
    using Commands;
    using Generic;
    using Helpers;
    using Lannetra.Components.Mail.Shared.Helper;
    using Smtp;

    /// <summary>
    /// The view model for the MailConfigDialog.xaml
    /// </summary>
    // ReSharper disable once UnusedType.Global
    public class MailAccountViewModel : BaseNotifyPropertyChanged
    {
        private MailAccount _selectedItem;
        private ObservableCollection<MailAccount> _mailAccounts;

        public MailAccountViewModel()
        {
            // The combo box's encryption choices, offered in this order with an empty entry first.
            this.EncryptionMethodList = new List<string> { "", "STARTTLS", "SSL/TLS", "SSL" };

            // The collection is a new container filled from the stored list, so adding or removing
            // accounts here leaves storage unchanged until OK saves.
            this.MailAccounts = new ObservableCollection<MailAccount>(SmtpSettingsStorage.AccountList);
            this.SelectDefaultMailAccount();

            this.AddSenderCommand = new RelayCommand(() => this.AddMailAccount(new MailAccount()));
            this.DeleteSenderCommand = new RelayCommand(this.RemoveMailAccount, () => this.SelectedItem != null);
            this.GetSmtpConfigurationCommand = new RelayCommand(this.GetConfiguration, () => !string.IsNullOrEmpty(this.SelectedItem?.Provider));
            // A test mail needs a provider, address, server and port, and is refused for providers
            // matching "g(oogle)?mail" in any case, e.g. "GMail" or "GoogleMail". Saving rejects
            // the same pattern.
            this.SendTestMailCommand = new RelayCommand(this.SendTestMail, () => this.SelectedItem?.Provider != null
                                                                                  && !string.IsNullOrEmpty(this.SelectedItem?.MailAddress)
                                                                                  && !string.IsNullOrEmpty(this.SelectedItem?.Server)
                                                                                  && !string.IsNullOrEmpty(this.SelectedItem?.Port)
                                                                                  && !Regex.IsMatch(this.SelectedItem.Provider, "g(oogle)?mail", RegexOptions.IgnoreCase));

            this.CancelCommand = new RelayCommand<Window>(this.CloseWindow);
            this.OkCommand = new RelayCommand<Window>(this.SaveListAndClose);
            this.DefaultClickCommand = new RelayCommand(this.HandleDefaultClick);
        }

        /// <summary>
        /// If the removed account was the default, the first remaining account becomes default. For
        /// example, removing default A from [A, B] makes B default and selects it.
        /// </summary>
        private void RemoveMailAccount()
        {
            this.MailAccounts.Remove(this.SelectedItem);

            if (this.MailAccounts.Any() && !this.MailAccounts.Any(acc => acc.IsDefault))
            {
                this.MailAccounts.First().IsDefault = true;
            }

            this.SelectDefaultMailAccount();
        }

        /// <summary>
        /// Single throws unless exactly one account is flagged default, so callers must keep that
        /// rule before calling. An empty list leaves the selection as it is.
        /// </summary>
        private void SelectDefaultMailAccount()
        {
            if (!this.MailAccounts.Any())
            {
                return;
            }

            this.SelectedItem = this.MailAccounts.Single(acc => acc.IsDefault);
        }

        /// <summary>
        /// Whatever the click did, the selected account ends up as the only default. If it is now
        /// flagged, every other flag is cleared. If it was unflagged, the flag is set again, so the
        /// default can't be switched off this way.
        /// </summary>
        internal void HandleDefaultClick()
        {
            if (this.SelectedItem.IsDefault)
            {
                foreach (var acc in this.MailAccounts.Where(acc => acc.IsDefault && !acc.Equals(this.SelectedItem)))
                {
                    acc.IsDefault = false;
                }
            }
            else
            {
                this.SelectedItem.IsDefault = true;
            }
        }

        /// <summary>
        /// The first account added to an empty list becomes default, which keeps
        /// SelectDefaultMailAccount's Single from failing.
        /// </summary>
        public void AddMailAccount(MailAccount account)
        {
            if (!this.MailAccounts.Any())
            {
                account.IsDefault = true;
            }

            this.MailAccounts.Add(account);
            this.SelectedItem = account;
        }

        private void SaveListAndClose(Window window)
        {
            // The provider is optional; an account without one is not taken for a Google account.
            var googleMailAccounts = this.MailAccounts.Where(acc => acc.Provider != null && Regex.Match(acc.Provider, "g(oogle)?mail", RegexOptions.IgnoreCase).Success).ToList();
            if (googleMailAccounts.Any())
            {
                MessageBox.Show(
                    "E-Mail-Adressen von Googlemail werden über SMTP nicht unterstützt. \r\n"
                    + "Folgende E-Mail-Adressen werden nicht gespeichert:\r\n\r\n"
                    + string.Join("\n", googleMailAccounts.Select(mail => mail.MailAddress))
                    + "\r\n\r\nÄndern Sie die angegebenen Adressen und klicken Sie erneut auf Speichern.",
                    "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // This check comes before the general completeness check so that a missing address
            // gets its own error message.
            if (this.MailAccounts.Any(acc => string.IsNullOrEmpty(acc.MailAddress)))
            {
                MessageBox.Show("Geben Sie eine gültige E-Mail-Adresse an", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (this.MailAccounts.Any(acc => !IsAccountValid(acc)))
            {
                MessageBox.Show(
                    "Ihre Eingaben sind unvollständig.\r\n\r\nStellen Sie sicher, "
                    + "dass mindestens die Felder Mailadresse, Server und Port gefüllt sind.\r\n\r\n"
                    + "Nutzen Sie unbedingt den Button \"Testmail senden\", um die Einstellungen zu überprüfen.",
                    "Eingaben unvollständig",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The list is assigned before SaveList writes it, and the selected account is passed
            // on as well. Each earlier check returns early and leaves storage and the window
            // untouched.
            SmtpSettingsStorage.AccountList = this.MailAccounts.ToList();
            SmtpSettingsStorage.SaveList();
            SmtpSettingsStorage.SelectedAccount = this.SelectedItem;

            window.DialogResult = true;
            this.CloseWindow(window);
        }

        /// <summary>
        /// Only address, server and port must be non-empty; provider and encryption are not
        /// checked.
        /// </summary>
        private static bool IsAccountValid(MailAccount acc)
        {
            return !string.IsNullOrEmpty(acc.MailAddress) && !string.IsNullOrEmpty(acc.Server) && !string.IsNullOrEmpty(acc.Port);
        }

        /// <summary>
        /// Cancel calls this directly, so the dialog result stays unset and nothing is saved.
        /// </summary>
        private void CloseWindow(Window window)
        {
            window.Close();
        }

        private void SendTestMail()
        {
            var dialog = new SendTestMailDialog(this.SelectedItem);
            dialog.ShowDialog();
        }

        private void GetConfiguration()
        {
            // On success the four looked-up values overwrite the selected account's fields. On
            // failure the fields stay as they are and the user is asked to enter them by hand.
            var (success, host, port, encryptionMethod, isOAuth2) = SmtpConfigurationApiHelper.GetConfiguration(this.SelectedItem.Provider);

            if (success)
            {
                this.SelectedItem.Server = host;
                this.SelectedItem.Port = port;
                this.SelectedItem.SecureMethod = encryptionMethod;
                this.SelectedItem.IsOAuth2Activated = isOAuth2;
            }
            else
            {
                var message = "Die benötigten Einstellungen für den Provider " + this.SelectedItem.Provider +
                              " konnten nicht ermittelt werden. \nBitte geben Sie diese unten selbst ein.";
                MessageBox.Show(message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public List<string> EncryptionMethodList { get; }

        public MailAccount SelectedItem
        {
            get => this._selectedItem;
            set
            {
                // The handler is moved from the old selection to the new one, so only the
                // currently selected account's changes can trigger the OAuth2 warning. Without
                // this, earlier selections would keep raising it.
                if (this._selectedItem != null)
                {
                    this._selectedItem.PropertyChanged -= this.OnSelectedItemPropertyChanged;
                }

                this.SetProperty(ref this._selectedItem, value);
                if (this._selectedItem != null)
                {
                    this._selectedItem.PropertyChanged += this.OnSelectedItemPropertyChanged;
                }
            }
        }

        private void OnSelectedItemPropertyChanged(object/*not used*/ sender, PropertyChangedEventArgs args)
        {
            // The warning appears only when OAuth2 is switched on, not when it is switched off.
            if (args.PropertyName == nameof(MailAccount.IsOAuth2Activated) && (this._selectedItem?.IsOAuth2Activated ?? false))
            {
                MessageBox.Show(
                    "Wenn OAuth2 aktiviert wird, versenden Sie Ihre Mails mit der bei Microsoft hinterlegten Mailadresse.",
                    "Warnung",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Adding and removing accounts changes this collection in place; assigning a new
        /// collection raises a change notification through SetProperty.
        /// </summary>
        public ObservableCollection<MailAccount> MailAccounts
        {
            get => this._mailAccounts;
            set => this.SetProperty(ref this._mailAccounts, value);
        }

        public ICommand AddSenderCommand { get; }

        public ICommand DeleteSenderCommand { get; }

        public ICommand GetSmtpConfigurationCommand { get; }

        public ICommand SendTestMailCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand OkCommand { get; }

        public ICommand DefaultClickCommand { get; }
    }
}
