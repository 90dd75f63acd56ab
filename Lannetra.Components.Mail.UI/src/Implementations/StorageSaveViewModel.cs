using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.UI.Implementations;

/// <summary>
/// Confirmation page after a mail account is saved (StorageSaveControl).
/// </summary>
public class StorageSaveViewModel : IMailAccountViewModel
{
}
