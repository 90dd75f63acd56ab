using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Mail.UI.View;
using Lannetra.Components.Mail.Shared.Enums;
using System;

namespace Lannetra.Components.Mail.UI;

public static class UiHelper
{
    /// <summary>
    /// Creates the window on the calling thread, which must be able to host WPF windows. Unlike the
    /// other helpers, it does not go through the dispatcher.
    /// </summary>
    public static bool TryRequestPassword(string accountName, out string password)
    {
        RequestPasswordWindow w = new RequestPasswordWindow(accountName);
        if (w.ShowDialog() == true)
        {
            password = w.Password;
            return true;
        }

        // Closing the dialog other than with OK gives a null password and false.
        password = null;
        return false;
    }

    public static bool DisplayMail(MailMessage message, string mailSenderName)
    {
        // Shows the dialog on the application's UI thread, so callers on worker threads can use
        // it. The call blocks until the dialog closes and needs a running WPF Application.
        return System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            MailPreview w = new MailPreview(message, mailSenderName);
            return w.ShowDialog() == true;
        });
    }

    /// <summary>
    /// Benötigt die implementierende Anwendung zum Konfigurieren der Mailkommunikation.
    /// </summary>
    /// <param name="getSenderFunc">Aufruf wenn für einen Mailversand eine Verbindung zu einem bestimmten MailSenderType hergestellt werden soll.</param>
    /// <returns>
    /// <see langword="true"/> wenn beim Schließen des Dialogs Mailkonten vorhanden sind,
    /// <see langword="false"/> wenn keine Mailkonten konfiguriert sind.</returns>
    public static bool OpenMailAccountConfiguration(Func<MailSenderType, IMailSenderAsync> getSenderFunc)
    {
        MailAccountConfigurationWindow w = new MailAccountConfigurationWindow(getSenderFunc);
        return w.ShowDialog() == true;
    }
    
    public static bool OpenMailAccountConfiguration(Func<MailSenderType, IMailSenderAsync> getSenderFunc, nint parentHandle)
    {
        // For a parent that isn't a WPF window. The dialog stays above it and adds no second
        // taskbar entry.
        MailAccountConfigurationWindow w = new MailAccountConfigurationWindow(getSenderFunc) { ShowInTaskbar = false };
        System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(w);
        // Must be set before ShowDialog so the native window is created with this owner.
        wih.Owner = parentHandle;
        return w.ShowDialog() == true;
    }

    /// <summary>
    /// Startet einen modalen Dialog zur Abfrage der Vor- und Nachteile des Setzen des From-Attributs bei einer anonym konfigurierten Mail. 
    /// </summary>
    /// <returns><see langword="true"/> wenn weiter mit dem gewählten From-Mailadresse versendet werden soll, <see langword="false"/> wenn die Mail abgebrochen werden soll.</returns>
    public static bool ShowFromMailDiscrepancy(string mailFromAddress, string userMail)
    {
        return System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            FromMailDiscrepancyWindow w = new FromMailDiscrepancyWindow(mailFromAddress, userMail);
            return w.ShowDialog() == true;
        });
    }
}
