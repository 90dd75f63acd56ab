namespace Lannetra.Components.Mail.Shared.Interface
{
    /// <summary>
    /// Neither member may be assumed non-empty; GetOriginators treats an address with both parts
    /// empty as absent.
    /// </summary>
    public interface IMailAddress
    {
        /// <summary>
        /// the display name of the recipient. This must be combined with the Address property to produce a full address.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The mail address of the recipient.
        /// </summary>
        string Address { get; }
    }
}
