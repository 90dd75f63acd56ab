using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.UI.Implementations;

/// <summary>
/// Start page of the account management while no mail account is selected yet (StorageStartPageControl).
/// </summary>
public class StorageStartPageViewModel : IMailAccountViewModel
{
}
