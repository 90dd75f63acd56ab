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
    /// ViewModel des MailAccountConfigurationWindow: die Mailkonten der Firma aus dem MailAccountStorage.
    /// </summary>
    public partial class MailAccountConfigurationViewModel : ObservableObject
    {
        public ObservableCollection<BaseAccountViewModel> MailAccounts { get; } = new();

        [ObservableProperty] private BaseAccountViewModel _selectedMailAccount;

        private readonly Func<MailSenderType, IMailSenderAsync> _getSenderFunc;

        public MailAccountConfigurationViewModel(Func<MailSenderType, IMailSenderAsync> getSenderFunc)
        {
            _getSenderFunc = getSenderFunc;

            // Kopien, damit nicht gespeicherte Änderungen nicht in der Liste des Storage landen.
            foreach (IMailAccount account in MailAccountStorage.AccountList)
                AddAccountViewModel(new BaseAccountViewModel((IMailAccount)account.Clone(), SaveAccounts, _getSenderFunc, false));

            SelectedMailAccount = new BaseAccountViewModel(SaveAccounts, _getSenderFunc);
        }

        /// <summary>
        /// Legt ein neues, noch unvollständiges Konto an; das erste Konto wird das Standardkonto.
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
        /// Es gibt nur ein Standardkonto: die anderen Konten verlieren die Markierung.
        /// </summary>
        private void OnDefaultActivated(object sender)
        {
            foreach (var accountViewModel in MailAccounts.Where(acc => acc != sender && acc.Account?.IsDefault == true))
                accountViewModel.Account.IsDefault = false;
        }

        /// <summary>
        /// Speichert Kopien aller Konten mit Mailadresse im MailAccountStorage, damit spätere
        /// Eingaben erst mit dem nächsten Speichern dort ankommen.
        /// </summary>
        private void SaveAccounts()
        {
            MailAccountStorage.SaveAccounts(MailAccounts.Select(acc => acc.Account)
                                                        .Where(acc => !string.IsNullOrEmpty(acc?.MailAddress))
                                                        .Select(acc => (IMailAccount)acc.Clone()));
        }

        /// <summary>
        /// Fragt bei geänderten Kontodaten, ob sie gespeichert werden sollen; sonst werden sie verworfen.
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
        /// Beim Wechsel der Auswahl werden die Änderungen des bisher gewählten Kontos abgefragt.
        /// </summary>
        partial void OnSelectedMailAccountChanging(BaseAccountViewModel value)
        {
            AskForUnsavedChanges(SelectedMailAccount);
        }
    }
}
