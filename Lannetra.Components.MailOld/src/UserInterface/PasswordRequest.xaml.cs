/*
 * A modal prompt that names the mail account in its text and asks for that account's password.
 * Clicking OK stores the entry in Password and closes the window with a true dialog result.
 */
namespace Lannetra.Components.MailOld.UserInterface
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PasswordRequest.xaml
    /// </summary>
    public partial class PasswordRequest : Window
    {
        public PasswordRequest(string accountName)
        {
            this.InitializeComponent();

            this.DescriptionTextBlock.Text = $@"Bitte geben Sie Ihr Passwort für den Mailaccount '{accountName}' ein:";
        }

        public string Password { get; private set; }

        /// <summary>
        /// Password stays null unless OK was clicked, so callers should check the dialog result
        /// before reading it.
        /// </summary>
        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Password = this.PasswordTextBox.Password;
            this.Close();
        }
    }
}
