namespace Lannetra.Components.Mail.Shared.Interface
{
    /// <summary>
    /// What a mail sender is and which message features it takes.
    /// </summary>
    public interface IMailSenderInformations
    {
        string Name { get; }
        bool HtmlMailSupported { get; }
        bool ReplyToSupported { get; }
        bool UseInternalMailPreviewWindow { get; }
    }
}
