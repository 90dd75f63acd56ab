namespace Lannetra.Components.Mail.Interfaces
{
    /// <summary>
    /// Address of the old mail interface (COM, VB6).
    /// </summary>
    public interface IMailAddress
    {
        string DisplayName { get; }
        string Address { get; }
    }
}
