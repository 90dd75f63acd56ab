/*
 * A dialog that sends a fixed test message from the given account to an address the user types in,
 * then closes with a true or false DialogResult. The send button picks a sender kind from the
 * account's runtime type, gets a sender from the injected factory and awaits the send. Every
 * outcome is reported in a message box.
 */
using System;
using System.Windows;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.UI.View
{
    /// <summary>
    /// Interactionlogic for SendTestMailView.xaml
    /// </summary>
    public partial class SendTestMailView
    {
        public IMailAccount Account { get; }
        /// <summary>
        /// Called once per send with the kind chosen from Account; the view never keeps the
        /// returned sender.
        /// </summary>
        private readonly Func<MailSenderType, IMailSenderAsync> _getSenderFunc;

        public SendTestMailView(IMailAccount account, Func<MailSenderType, IMailSenderAsync> getSenderFunc)
        {
            InitializeComponent();
            // The view is its own binding source, so the XAML binds directly to Account and the
            // named controls.
            DataContext = this;
            Account = account;
            _getSenderFunc = getSenderFunc;
        }

        private async void SendMail(object sender, RoutedEventArgs e)
        {
            // Type patterns never match null, so a null or any other account type falls to
            // Default. For example, an OAuthMailAccount yields MailSenderType.OAuth.
            var type = Account switch
            {
                SmtpMailAccount => MailSenderType.UsernamePassword,
                OAuthMailAccount => MailSenderType.OAuth,
                _ => MailSenderType.Default
            };

            var mailSender = _getSenderFunc(type);
            var recipient = MailAddressTextBox.Text;
            // Only null or empty text is rejected; whitespace or malformed text reaches the
            // MailAddress constructor inside the try.
            if (string.IsNullOrEmpty(recipient))
            {
                Application.Current.Dispatcher.Invoke(() => MessageBox.Show("Bitte geben Sie eine Empfängeradresse ein!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand));
                return;
            }

            try
            {
                // ConfigureAwait(false) lets the rest of the method run off the UI thread, so
                // every later UI step goes through Dispatcher.Invoke.
                await mailSender.SendMailAsync(new Shared.Implementations.MailMessage()
                {
                    From = new MailAddress(Account.MailAddress),
                    To = new IMailAddress[] { new MailAddress(recipient) },
                    Subject = "Testmail Tallatix Mail-Client",
                    Message = "Das ist eine Testmail des Mail-Client von Tallatix"
                }, false).ConfigureAwait(false);
            }
            catch (Exception ex)
            {

                // Any send exception closes the dialog with false after its message is shown; the
                // return skips the success path.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten: \n'" + ex.Message + "'", "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
                    DialogResult = false;
                    Close();
                });
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show("Die Testmail wurde erfolgreich versendet!", "Senden erfolgreich", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                DialogResult = true;
                Close();
            });
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
