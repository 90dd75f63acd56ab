using System.Net.Mail;

namespace Lannetra.Components.Mail.SimpleMapi64Bridge.Objects
{
    /// <summary>
    /// Optional capability interface for messages that carry embedded resources.
    /// </summary>
    public interface IHasLinkedResources
    {
        LinkedResourceCollection LinkedResources { get; set; }
    }
}
