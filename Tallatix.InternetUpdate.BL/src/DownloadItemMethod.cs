namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// ENUM des Typs DownloadItemMethod
	/// </summary>
	public enum DownloadItemMethod
	{		
		/// <summary>
		/// The default value is zero, so an unset method means LisaIntegrated controls
		/// installation.
		/// </summary>
		MethodLisaIntegrated,	/* Die Installation des DownloadItems wird durch LisaIntegrated gesteuert */
		MethodInstallationService	/* Die Installation des DownloadItems wird durch den InstallationService durchgefuehrt */
	}
}
