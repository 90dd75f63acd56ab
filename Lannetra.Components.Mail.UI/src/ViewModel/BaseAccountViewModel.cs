/*
 * Backs one mail-account entry in the settings UI. It holds the edited account, a cloned backup of
 * it, and flags that decide which controls are shown. Choosing a sender type while the entry is
 * incomplete creates a new SMTP or OAuth account. Assigning Account reruns SetControls, takes a
 * new backup and subscribes to the account's changes so the commands re-evaluate. Save, rollback
 * and the test mail all work against the backup, and persistence goes through the saveAccounts
 * callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Mail.UI.Implementations;
using Lannetra.Components.Mail.UI.View;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Windows;

namespace Lannetra.Components.Mail.UI.ViewModel
{
    public partial class BaseAccountViewModel : ObservableObject
    {
        public delegate void DefaultActivatedEventHandler(object sender);
        /// <summary>
        /// Raised from the handler attached in OnAccountChanged when the account's IsDefault turns
        /// true.
        /// </summary>
        public event DefaultActivatedEventHandler DefaultActivated;

        [ObservableProperty] private IMailAccount _account;
        [ObservableProperty] private IMailAccountViewModel _accountViewModel;
        [ObservableProperty] private bool _senderMethodActivated;
        [ObservableProperty] private bool _controlsVisible;
        [ObservableProperty] private bool _accountControlsEnabled;
        /// <summary>
        /// Order matters: index 0 is the placeholder, 1 is SMTP and 2 is OAuth2, and SetControls
        /// and OnSelectedSenderTypeChanged address entries by these indexes.
        /// </summary>
        [ObservableProperty] private List<string> _availableMailSenderTypes = new() { "Bitte wählen", "SMTP", "OAuth2" };
        [ObservableProperty] private string _selectedSenderType;
        [ObservableProperty] private bool _isIncomplete;


        /// <summary>
        /// A null Account gives false, because null == false is false, so only a complete,
        /// non-default account enables this.
        /// </summary>
        public bool IsDefaultEnabled { get { return !IsIncomplete && Account?.IsDefault == false; } }

        private readonly Action _saveAccounts;

        /// <summary>
        /// The snapshot that CanBeSaved compares against and that rollback restores.
        /// </summary>
        private IMailAccount _backupAccount;

        /// <summary>
        /// Liefert den zum Mailprovider zugehörigen Sender.
        /// </summary>
        private readonly Func<MailSenderType, IMailSenderAsync> _getSenderFunc;
        /// <summary>
        /// Copied into IsDefault of the accounts that OnSelectedSenderTypeChanged creates.
        /// </summary>
        private bool _setAsDefault;

        public BaseAccountViewModel(Action saveAccounts, Func<MailSenderType, IMailSenderAsync> getSenderFunc)
        {
            // Starts on the start page; that branch of SetControls only hides the controls.
            AccountViewModel = new StorageStartPageViewModel();
            SetControls(AccountViewModel);
            _saveAccounts = saveAccounts;
            _getSenderFunc = getSenderFunc;
        }

        public BaseAccountViewModel(IMailAccount acc, Action saveAccounts, Func<MailSenderType, IMailSenderAsync> getSenderFunc, bool setAsDefault)
        {
            // A null account leaves Account unassigned, so OnAccountChanged does not run, and
            // SetControls(null) below shows the placeholder state.
            IsIncomplete = acc == null;

            if (!IsIncomplete)
                Account = acc;

            SetControls(acc);
            _saveAccounts = saveAccounts;
            _getSenderFunc = getSenderFunc;
            _setAsDefault = setAsDefault;
        }


        public void OnSelected()
        {
            // Retaking the backup here means CanBeSaved counts only the changes made since this
            // entry was selected.
            BackupAccount();

            if (AccountViewModel is StorageSaveViewModel)
                SetControls(Account);

        }

        private void BackupAccount()
        {
            // A null account gives a null backup.
            _backupAccount = Account?.Clone() as IMailAccount;
        }

        private void SetControls(IMailAccount acc)
        {
            // An account that does not also implement IMailAccountViewModel arrives as null and
            // gets the placeholder state.
            SetControls(acc as IMailAccountViewModel);
        }

        private void SetControls(IMailAccountViewModel acc)
        {
            if (acc is SmtpMailAccount smtpMailAccount)
            {
                SelectedSenderType = AvailableMailSenderTypes[1];
                // The sender choice stays selectable only while the account is still incomplete,
                // that is, until its first successful save.
                SenderMethodActivated = smtpMailAccount.IsIncomplete;
                ControlsVisible = true;
                AccountViewModel = acc;
                AccountControlsEnabled = true;
            }
            else if (acc is OAuthMailAccount oAuthMailAccount)
            {
                SelectedSenderType = AvailableMailSenderTypes[2];
                SenderMethodActivated = oAuthMailAccount.IsIncomplete;
                ControlsVisible = true;
                AccountViewModel = acc;
                AccountControlsEnabled = true;
            }
            else if (acc is StorageStartPageViewModel)
            {
                // Leaves SelectedSenderType and AccountControlsEnabled unchanged.
                ControlsVisible = false;
                AccountViewModel = acc;
            }
            else if (acc == null)
            // für den Fall, wenn kein Account vorhanden ist
            {
                // Selecting the placeholder also triggers OnSelectedSenderTypeChanged, which sets
                // Account to null when the entry is incomplete.
                SelectedSenderType = AvailableMailSenderTypes[0];
                SenderMethodActivated = true;
                ControlsVisible = true;
                AccountViewModel = null;
                AccountControlsEnabled = true;
            }
        }

        /// <summary>
        /// Command to save the account information. Google mail accounts are rejected.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanBeSaved))]
        private void SaveAccount()
        {

            if (Account is SmtpMailAccount account && Regex.Match(account.Provider, @"g(oogle)?mail", RegexOptions.IgnoreCase).Success
                || Account is OAuthMailAccount oauthAccount && Regex.Match(oauthAccount.MailAddress, @"g(oogle)?mail", RegexOptions.IgnoreCase).Success
                )
            {
                MessageBox.Show("E-Mail-Adressen von Googlemail werden nicht unterstützt. \nÄndern Sie die Adresse und klicken Sie erneut auf Übernehmen.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }                  

            // The account is marked complete before IsDefaultEnabled is raised so that it reads
            // the new state. The backup is retaken last, after persisting, so CanBeSaved turns
            // false.
            Account.IsIncomplete = false;
            IsIncomplete = false;
            ControlsVisible = false;
            OnPropertyChanged(nameof(IsDefaultEnabled));
            AccountViewModel = new StorageSaveViewModel();
            _saveAccounts.Invoke();
            BackupAccount();
        }


        /// <summary>
        /// Command to rollback the account information.
        /// </summary> 
        [RelayCommand(CanExecute = nameof(CanBeSaved))]
        private void Rollback()
        {
            RollbackChanges();
        }

        /// <summary>
        /// Command to send a test mail.
        /// </summary>
        [RelayCommand(CanExecute = nameof(SendTestMailCanExecute))]
        private void SendTestMail()
        {
            var originalAccount = Account?.Clone() as IMailAccount;
            // Both clones are taken first because each assignment to Account below reruns
            // OnAccountChanged and replaces _backupAccount.
            var backupAccount = _backupAccount.Clone() as IMailAccount;
            // The edited state is persisted before the modal dialog sends with the current
            // Account.
            _saveAccounts.Invoke();


            var testMailView = new SendTestMailView(
                Account,
                _getSenderFunc
                );
            testMailView.ShowDialog();

            // The backup is written back and persisted so that the last saved state is what
            // remains stored.
            Account = _backupAccount;
            _saveAccounts.Invoke();

            // The edits come back as unsaved changes, and the earlier backup is restored so
            // CanBeSaved still sees them as pending.
            Account = originalAccount;
            _backupAccount = backupAccount;
        }

        private bool SendTestMailCanExecute()
        {
            return !string.IsNullOrEmpty(Account?.MailAddress);
        }

        public bool CanBeSaved()
        {

            // With a null Account, this counts as unchanged.
            bool accountChanged = Account?.WasChanged(_backupAccount) ?? false;
            bool accountIsValid = IsAccountValid(Account);

            return accountChanged && accountIsValid;
        }

        /// <summary>
        /// Every account needs a mail address; SMTP accounts additionally need a Server and a Port,
        /// which is held as a string.
        /// </summary>
        private static bool IsAccountValid(IMailAccount account)
        {
            if (account == null)
                return false;

            if (string.IsNullOrEmpty(account.MailAddress))
                return false;

            if (account is SmtpMailAccount smtpMailAccount)
            {
                if (string.IsNullOrEmpty(smtpMailAccount.Server) || string.IsNullOrEmpty(smtpMailAccount.Port))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Methode für den Rollback, der aber auch von außerhalb aufrufbar sein soll.
        /// </summary>
        public void RollbackChanges()
        {
            // Assigning the backup instance itself is safe here because OnAccountChanged
            // immediately clones it into a new backup.
            Account = _backupAccount;
        }

        partial void OnAccountChanged(IMailAccount value)
        {
            // The order is controls, then backup, then subscription, so the command state reflects
            // the new account from the start.
            SetControls(value);

            BackupAccount();

            if (value == null)
                return;

            // Wenn sich innerhalb des Accounts ein Wert ändert, 
            // werden die Commands und die Default-Anzeige aktualisiert.
            value.PropertyChanged += (sender, args) =>
            {
                SendTestMailCommand.NotifyCanExecuteChanged();
                RollbackCommand.NotifyCanExecuteChanged();
                SaveAccountCommand.NotifyCanExecuteChanged();

                OnPropertyChanged(nameof(IsDefaultEnabled));

                // Only a change of IsDefault to true raises DefaultActivated; clearing it raises
                // nothing.
                if (args.PropertyName is nameof(IMailAccount.IsDefault))
                {
                    if (value.IsDefault)
                    {
                        DefaultActivated?.Invoke(this);
                    }
                }
            };
        }

        partial void OnSelectedSenderTypeChanged(string value)
        {
            // Complete accounts ignore selection changes, including the ones SetControls makes
            // when an account is loaded.
            if (!IsIncomplete)
                return;

            if (value == AvailableMailSenderTypes[0])
                Account = null;

            // Each choice builds a new incomplete account and discards any previous edits.
            if (value == AvailableMailSenderTypes[1])
                Account = new SmtpMailAccount() { IsIncomplete = true, IsDefault = _setAsDefault };

            if (value == AvailableMailSenderTypes[2])
                Account = new OAuthMailAccount() { IsIncomplete = true, IsDefault = _setAsDefault };
        }
    }
}
