namespace Tallatix.InternetUpdate.BL.Enumerations
{
	/// <summary>
	/// Value of the key "StartupMode" of an LDC section: how the update is started.
	/// </summary>
	public enum StartupMode
	{
		Default,	/* silently through the InstallationService, if an MSIProductCode is present */
		Silent,
		NonSilent	/* started directly, with user interface */
	}
}
