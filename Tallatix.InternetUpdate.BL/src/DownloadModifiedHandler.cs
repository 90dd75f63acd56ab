using System;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Prototyp des Eventhandlers für das DownloadModified-Ereignis.
	/// </summary>
	public delegate void DownloadModifiedHandler(Object sender, DownloadModifiedEventArgs e);
}
