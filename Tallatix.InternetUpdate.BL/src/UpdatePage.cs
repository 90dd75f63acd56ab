namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Pages of the update window; the values are the page numbers of SetPage/SelectPage.
	/// </summary>
	public enum UpdatePage
	{
		Download = 0,
		Install = 1,
		Report = 2
	}
}
