using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.UI.Implementations;

/// <summary>
/// Startseite der Kontenverwaltung, solange noch kein Mailkonto ausgewählt ist (StorageStartPageControl).
/// </summary>
public class StorageStartPageViewModel : IMailAccountViewModel
{
}
