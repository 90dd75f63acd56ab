using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Interface;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Lannetra.Components.Mail.UI.ViewModel
{
    /// <summary>
    /// ViewModel of the MailAccountConfigurationWindow: the company's mail accounts from the MailAccountStorage.
    /// </summary>
    public partial class MailAccountConfigurationViewModel : ObservableObject
    {
        public ObservableCollection<BaseAccountViewModel> MailAccounts { get; } = new();

        [ObservableProperty] private BaseAccountViewModel _selectedMailAccount;

        private readonly Func<MailSenderType, IMailSenderAsync> _getSenderFunc;

        public MailAccountConfigurationViewModel(Func<MailSenderType, IMailSenderAsync> getSenderFunc)
        {
            _getSenderFunc = getSenderFunc;

            // Copies, so that unsaved changes do not end up in the storage's list.
            foreach (IMailAccount account in MailAccountStorage.AccountList)
                AddAccountViewModel(new BaseAccountViewModel((IMailAccount)account.Clone(), SaveAccounts, _getSenderFunc, false));

            SelectedMailAccount = new BaseAccountViewModel(SaveAccounts, _getSenderFunc);
        }

        /// <summary>
        /// Adds a new, still incomplete account; the first account becomes the default account.
        /// </summary>
        [RelayCommand]
        private void AddMailAccount()
        {
            var accountViewModel = new BaseAccountViewModel(null, SaveAccounts, _getSenderFunc, !MailAccounts.Any(acc => acc.Account != null));
            AddAccountViewModel(accountViewModel);
            SelectedMailAccount = accountViewModel;
        }

        private void AddAccountViewModel(BaseAccountViewModel accountViewModel)
        {
            accountViewModel.DefaultActivated += OnDefaultActivated;
            MailAccounts.Add(accountViewModel);
        }

        /// <summary>
        /// There is only one default account: the other accounts lose the mark.
        /// </summary>
        private void OnDefaultActivated(object sender)
        {
            foreach (var accountViewModel in MailAccounts.Where(acc => acc != sender && acc.Account?.IsDefault == true))
                accountViewModel.Account.IsDefault = false;
        }

        /// <summary>
        /// Saves copies of all accounts with a mail address in the MailAccountStorage, so that later
        /// input only reaches it with the next save.
        /// </summary>
        private void SaveAccounts()
        {
            MailAccountStorage.SaveAccounts(MailAccounts.Select(acc => acc.Account)
                                                        .Where(acc => !string.IsNullOrEmpty(acc?.MailAddress))
                                                        .Select(acc => (IMailAccount)acc.Clone()));
        }

        /// <summary>
        /// Asks whether changed account data should be saved; otherwise it is discarded.
        /// </summary>
        public void AskForUnsavedChanges(BaseAccountViewModel accountViewModel)
        {
            if (accountViewModel?.CanBeSaved() != true)
                return;

            MessageBoxResult r = MessageBox.Show(
                "Die Änderungen am Mailkonto wurden nicht gespeichert. \n\nSollen sie jetzt gespeichert werden?", "Änderungen speichern",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (r == MessageBoxResult.Yes)
                accountViewModel.SaveAccountCommand.Execute(null);
            else
                accountViewModel.RollbackChanges();
        }

        /// <summary>
        /// When the selection changes, the user is asked about the changes of the previously selected account.
        /// </summary>
        partial void OnSelectedMailAccountChanging(BaseAccountViewModel value)
        {
            AskForUnsavedChanges(SelectedMailAccount);
        }
    }
}
