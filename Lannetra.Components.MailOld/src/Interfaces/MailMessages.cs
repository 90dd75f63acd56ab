namespace Lannetra.Components.MailOld.Interfaces
{
    /// <summary>
    /// Message texts of the mail component. Texts with {0} are filled with string.Format, texts with
    /// a colon at the end get the error message appended.
    /// </summary>
    public static class MailMessages
    {
        public const string accountlist_file_not_found = "Die Datei mit den E-Mail-Konten '{0}' wurde nicht gefunden.";
        public const string attachment_not_found = "Der Anhang '{0}' wurde nicht gefunden.";
        public const string mail_export_readrequest_not_possible = "Beim Export als .msg-Datei können E-Mails weder angezeigt noch gelesen werden.";
        public const string mail_smapi_not_available = "Simple MAPI ist auf diesem System nicht verfügbar.";
        public const string mail_smapi_not_thunderbird = "Simple MAPI ist nur mit Mozilla Thunderbird möglich, Outlook ist als Simple-MAPI-Programm eingetragen.";
        public const string mailaccount_load_failed = "Das E-Mail-Konto konnte aus '{0}' nicht geladen werden.";
        public const string mailid_empty = "Die Kennung der E-Mail ist leer.";
        public const string outlook_account_not_found = "In Outlook wurde kein E-Mail-Konto für '{0}' gefunden.";
        public const string outlook_account_not_supported = "Der Kontotyp '{0}' wird von Outlook hier nicht unterstützt.";
        public const string outlook_allready_in_use = "Die Verbindung zu Outlook ist bereits geöffnet. Ob Outlook eingerichtet ist, lässt sich nur vor dem Verbinden prüfen.";
        public const string outlook_config_error = "Outlook ist nicht richtig eingerichtet. Bitte prüfen Sie Ihr E-Mail-Konto in Outlook.";
        public const string outlook_current_account_null = "Das aktuelle E-Mail-Konto von Outlook konnte nicht ermittelt werden.";
        public const string outlook_delete_failed = "Die E-Mail konnte in Outlook nicht gelöscht werden: ";
        public const string outlook_fail_get_account = "Das E-Mail-Konto konnte in Outlook nicht ermittelt werden: ";
        public const string outlook_failed = "Die Verbindung zu Outlook ist fehlgeschlagen: ";
        public const string outlook_folder_switch_failed = "Der Ordner konnte in Outlook nicht gewechselt werden: ";
        public const string outlook_general_send_error = "Die E-Mail konnte mit Outlook nicht gesendet werden: ";
        public const string outlook_linked_resources_fail = "Die eingebetteten Bilder konnten nicht in die E-Mail übernommen werden: ";
        public const string outlook_mailid_not_found = "Die E-Mail mit der Kennung '{0}' wurde nicht gefunden.";
        public const string outlook_not_available = "Outlook ist nicht verfügbar.";
        public const string outlook_run_in_diffrent_account = "Outlook läuft unter einem anderen Benutzerkonto. Bitte schließen Sie Outlook und versuchen Sie es erneut.";
        public const string outlook_send_error = "Beim Senden mit Outlook ist ein Fehler aufgetreten: ";
        public const string outlook_target_unknown = "Der Empfänger ist unbekannt.";
        public const string smapi_display_mail_not_available = "Das Anzeigen der E-Mail vor dem Senden wird hier nicht unterstützt.";
        public const string smapi_no_html_mails = "Das E-Mail-Programm kann keine HTML-E-Mails senden.";
        public const string smapi_no_reply_to = "Über Simple MAPI kann keine Antwortadresse gesetzt werden.";
        public const string smapi_no_send_from = "Über Simple MAPI kann kein Absender gesetzt werden.";
        public const string smtp_no_accounts = "Es ist kein E-Mail-Konto für den Versand über SMTP eingerichtet.";
        public const string smtp_send_error = "Die E-Mail konnte über SMTP nicht gesendet werden: ";
        public const string smapi_send_error = "Die E-Mail konnte über Simple MAPI nicht gesendet werden: ";
    }
}
