namespace Lannetra.Components.Mail.Shared.Interface
{
    /// <summary>
    /// An account that logs in with a password; it is only ever held encrypted (PasswordHelper).
    /// </summary>
    public interface IHasPassword
    {
        string EncryptedPassword { get; set; }
    }
}
