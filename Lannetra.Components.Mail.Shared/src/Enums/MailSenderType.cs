namespace Lannetra.Components.Mail.Shared.Enums
{
    /// <summary>
    /// The kind of mail sender the factory builds. Several names stand for the same sender, so they
    /// share one value.
    /// </summary>
    public enum MailSenderType
    {
        None = 0,
        Unknown = None,
        Default = None,

        MicrosoftOutlook = 1,
        OutlookSenderType = MicrosoftOutlook,

        MozillaThunderbird = 2,
        SimpleMapi = MozillaThunderbird,

        GenericSmtp = 3,
        SmtpMailSenderType = GenericSmtp,
        SmtpAsync = GenericSmtp,
        UsernamePassword = GenericSmtp,

        MicrosoftGraph = 4,
        OAuthSmtpMailSenderType = MicrosoftGraph,
        Exchange = MicrosoftGraph,
        OAuth = MicrosoftGraph,

        GenericOnlineMail = 5
    }
}
