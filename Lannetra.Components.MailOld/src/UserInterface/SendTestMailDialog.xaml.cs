/*
 * Opens a window for sending a test mail with one account, handing it to a new
 * SendTestMailViewModel that the XAML binds to.
 */
namespace Lannetra.Components.MailOld.UserInterface
{
    using System.Windows;
    using Generic;
    using ViewModel;

    /// <summary>
    /// Interaction logic for SendTestMailDialog.xaml
    /// </summary>
    public partial class SendTestMailDialog : Window
    {
        public SendTestMailDialog(MailAccount account)
        {
            this.InitializeComponent();
            this.DataContext = new SendTestMailViewModel(account);
        }
    }
}
