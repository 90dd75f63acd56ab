namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Seiten des Update-Fensters; die Werte sind die Seitennummern von SetPage/SelectPage.
	/// </summary>
	public enum UpdatePage
	{
		Download = 0,
		Install = 1,
		Report = 2
	}
}
