using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using System.Windows;

namespace Lannetra.Components.Mail.UI.ViewModel
{
    /// <summary>
    /// ViewModel der MailPreview: zeigt Absender, Empfänger, Betreff und Text der Mail.
    /// Die Änderungen gehen erst beim Senden in die Mail;
    /// Abbrechen (IsCancel) schließt die Vorschau mit DialogResult false.
    /// </summary>
    public partial class MailPreviewViewModel : ObservableObject
    {
        public MailMessage Mail { get; }

        /// <summary>
        /// Z. B. "Diese Mail wird mit SMTP gesendet".
        /// </summary>
        public string Tooltip { get; }

        public string From => Mail.From?.ToString();
        public bool FromVisible => Mail.From != null;

        [ObservableProperty] private IMailAddress[] _to;
        [ObservableProperty] private IMailAddress[] _cc;
        [ObservableProperty] private string _subject;
        [ObservableProperty] private string _message;

        public MailPreviewViewModel(MailMessage mail, string mailSenderName)
        {
            Mail = mail;
            Tooltip = $"Diese Mail wird mit {mailSenderName} gesendet";
            To = mail.To;
            Cc = mail.Cc;
            Subject = mail.Subject;
            Message = mail.Message;
        }

        /// <summary>
        /// Übernimmt die Änderungen in die Mail und schließt die Vorschau mit DialogResult true (Parameter: das Fenster).
        /// </summary>
        [RelayCommand]
        private void Send(object window)
        {
            Mail.To = To;
            Mail.Cc = Cc;
            Mail.Subject = Subject;
            // Nur der Text wird angezeigt und bearbeitet; ein geänderter Text ersetzt den HTML-Text.
            if (Message != Mail.Message)
            {
                Mail.Message = Message;
                Mail.HtmlMessage = null;
            }
            if (window != null)
                CloseWindow(window, true);
        }

        /// <summary>
        /// Die MailPreview übergibt sich selbst als CommandParameter.
        /// </summary>
        private static void CloseWindow(object window, bool dialogResult)
        {
            var w = (Window)window;
            w.DialogResult = dialogResult;
            w.Close();
        }
    }
}
