namespace Lannetra.Components.MailOld.UserInterface.ViewModel
{
    using System;
    using System.Windows.Input;
    using Commands;
    using Generic;
    using Smtp;

    /// <summary>
    /// Sends a test mail via the account to a freely chosen address (preset with the account's
    /// address) and shows the result.
    /// </summary>
    public class SendTestMailViewModel : BaseNotifyPropertyChanged
    {
        private readonly MailAccount _account;
        private string _recipient;
        private string _result;

        public SendTestMailViewModel(MailAccount account)
        {
            _account = account;
            _recipient = account.MailAddress;
            SendCommand = new RelayCommand(SendTestMail, () => !string.IsNullOrEmpty(Recipient));
        }

        public string Recipient
        {
            get => _recipient;
            set => SetProperty(ref _recipient, value);
        }

        public string Result
        {
            get => _result;
            private set => SetProperty(ref _result, value);
        }

        public ICommand SendCommand { get; }

        internal void SendTestMail()
        {
            try
            {
                using (var connector = new SmtpConnector(_account))
                {
                    connector.LoginToAccountAsync().GetAwaiter().GetResult();
                    connector.SendMail(new MailToSend(_account.MailAddress, Recipient, null, null, "Testmail",
                        "Dies ist eine Testmail. Ihre Einstellungen für den Versand über SMTP sind richtig.", null));
                }
                Result = "Die Testmail wurde an " + Recipient + " gesendet.";
            }
            catch (Exception e)
            {
                Result = "Die Testmail konnte nicht gesendet werden: " + e.Message;
            }
        }
    }
}
