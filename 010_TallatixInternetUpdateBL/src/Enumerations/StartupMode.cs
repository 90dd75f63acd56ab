namespace Tallatix.InternetUpdate.BL.Enumerations
{
	/// <summary>
	/// Wert des Schlüssels "StartupMode" einer LDC-Sektion: wie das Update gestartet wird.
	/// </summary>
	public enum StartupMode
	{
		Default,	/* still über den InstallationService, sofern ein MSIProductCode vorhanden ist */
		Silent,
		NonSilent	/* direkt gestartet, mit Oberfläche */
	}
}
