namespace Tallatix.InternetUpdate.BL.Enumerations
{
	/// <summary>
	/// Wert des Schlüssels "TargetGroup" einer LDC-Sektion: für welche Kunden das Update gilt.
	/// </summary>
	public enum TargetGroupEnum
	{
		All,
		UpdateGuaranteeModel,	/* nur Produkte mit Aktualitätsgarantie */
		NoUpdateGuaranteeModel	/* nur Produkte ohne Aktualitätsgarantie */
	}
}
