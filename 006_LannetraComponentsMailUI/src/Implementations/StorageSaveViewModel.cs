using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.UI.Implementations;

/// <summary>
/// Bestätigungsseite nach dem Speichern eines Mailkontos (StorageSaveControl).
/// </summary>
public class StorageSaveViewModel : IMailAccountViewModel
{
}
