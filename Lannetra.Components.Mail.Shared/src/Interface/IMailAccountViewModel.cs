namespace Lannetra.Components.Mail.Shared.Interface
{
    /// <summary>
    /// Marks what the account dialog can show in its account area: an account or one of the
    /// dialog's own pages.
    /// </summary>
    public interface IMailAccountViewModel
    {
    }
}
