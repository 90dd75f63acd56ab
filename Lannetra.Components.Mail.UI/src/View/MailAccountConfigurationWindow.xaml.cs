/*
 * Hosts the mail account editor. The window builds its view model from the supplied sender
 * factory, binds to it and forwards list item presses to the account view models. Closing through
 * CloseWindow first lets the view model ask about unsaved changes for the selected account. It
 * then asks for confirmation if any account is still incomplete. When the window closes,
 * DialogResult reports whether at least one account exists.
 */
using System.Windows;
using Lannetra.Components.Mail.UI.ViewModel;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Interface;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;

namespace Lannetra.Components.Mail.UI.View;

/// <summary>
/// Interaction logic for MailAccountConfigurationWindow.xaml
/// </summary>
public partial class MailAccountConfigurationWindow : Window
{
    private readonly MailAccountConfigurationViewModel _viewModel;

    public MailAccountConfigurationWindow(Func<MailSenderType, IMailSenderAsync> getSenderFunc)
    {
        InitializeComponent();

        _viewModel = new MailAccountConfigurationViewModel(getSenderFunc);
        DataContext = _viewModel;
    }

    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        _viewModel.AskForUnsavedChanges(_viewModel.SelectedMailAccount);

        // Prüfen, ob gerade neue Konfigurationsdaten eingegeben werden, die nicht verworfen werden sollen
        bool isEditingNewAccountData = _viewModel.MailAccounts.Any(acc => acc.IsIncomplete);
        if (isEditingNewAccountData)
        {
            MessageBoxResult r = MessageBox.Show(
                "Die neu eingegebenen Daten wurden nicht gespeichert. \n\nTrotzdem schließen?", "Schließen",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            // Any answer other than Yes keeps the window open.
            if (r != MessageBoxResult.Yes)
                return;
        }

        Close();
    }

    /// <summary>
    /// Preview mouse down fires on every press, even on an item that is already selected, so
    /// OnSelected can run without a selection change.
    /// </summary>
    private void ListViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is ListViewItem item)
        {
            if (item.Content is BaseAccountViewModel baseAccount)
            {
                baseAccount.OnSelected();
            }
        }
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Makes the caller's ShowDialog return true only when one or more accounts exist. With
        // zero accounts it returns false.
        DialogResult = _viewModel.MailAccounts.Count > 0;
    }
}
