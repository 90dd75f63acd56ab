/*
 * An optional capability for messages that carry inline linked resources, kept apart from
 * IMailMessage.
 */
using System.Net.Mail;

namespace Lannetra.Components.Mail.Shared.Interface
{
    public interface IHasLinkedResources
    {
        LinkedResourceCollection LinkedResources { get; set; }
    }
}
