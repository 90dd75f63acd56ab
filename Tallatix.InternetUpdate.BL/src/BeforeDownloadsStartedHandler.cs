using System;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Prototyp des Eventhandlers für den Start der Verarbeitung.
	/// </summary>
	public delegate void BeforeDownloadsStartedHandler(Object sender);
}
