/*
 * Keeps a PasswordBox in step with the EncryptedPassword of the data context's SelectedItem. Both
 * handlers reach the view model through dynamic, so its members are found at run time and not
 * checked when compiling. When the selection changes, the stored value is decrypted into the box.
 * Each edit is encrypted again and written back.
 */
using System.Windows;
using System.Windows.Controls;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.MailOld.Helper;

namespace Lannetra.Components.MailOld.UserInterface
{
    /// <summary>
    /// Interaction logic for MailConfigControl.xaml
    /// </summary>
    public partial class MailConfigControl : UserControl
    {
        #region Constructors

        public MailConfigControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Private Members

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A data context without SelectedItem, or an item without EncryptedPassword, fails
            // here with a runtime binder exception rather than at build.
            dynamic dataContext = DataContext;
            dynamic selectedItem = dataContext?.SelectedItem;

            if (selectedItem != null)
            {
                selectedItem.EncryptedPassword = PasswordHelper.EncryptPassword(((PasswordBox)sender).Password);
            }
        }

        private void listBoxMailAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // Setting Password raises PasswordChanged, so the decrypted text is at once
                // encrypted again and written back to the selected item.
                pwBoxPassword.Password = PasswordHelper.DecryptPassword(((dynamic)DataContext).SelectedItem?.EncryptedPassword);
            }
        }
        #endregion Private Members
    }
}
