namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// ENUM des Typs CancelModes
	/// </summary>
	public enum CancelMode
	{		
		/// <summary>
		/// Only a Cancel or Exit mode allows cancelling; Exit also requires ending the program.
		/// </summary>
		none,	/* kein Abbruch ist moeglich */
		Cancel, /* Abbruch ist moeglich */
		Exit	/* Abbbruch ist moeglich, aber es muss das Programm beendet werden */
	}
}
