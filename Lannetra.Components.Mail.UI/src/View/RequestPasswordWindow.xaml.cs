/*
 * Asks for one account's password in a modal dialog. OK copies the entered text into Password and
 * sets DialogResult true. Any other close leaves Password null and ShowDialog false.
 */
using System.Windows;

namespace Lannetra.Components.Mail.UI.View;

/// <summary>
/// Interaction logic for RequestPasswordWindow.xaml
/// </summary>
public partial class RequestPasswordWindow : Window
{
    public string Password { get; private set; }

    public RequestPasswordWindow(string accountName)
    {
        InitializeComponent();

        DescriptionTextBlock.Text = $"Bitte geben Sie Ihr Passwort für den Mailaccount '{accountName}' ein:";
    }

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Password = PasswordTextBox.Password;
        Close();
    }
}
