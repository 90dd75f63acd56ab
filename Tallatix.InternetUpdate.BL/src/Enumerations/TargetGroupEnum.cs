namespace Tallatix.InternetUpdate.BL.Enumerations
{
	/// <summary>
	/// Value of the key "TargetGroup" of an LDC section: which customers the update is for.
	/// </summary>
	public enum TargetGroupEnum
	{
		All,
		UpdateGuaranteeModel,	/* only products with update guarantee */
		NoUpdateGuaranteeModel	/* only products without update guarantee */
	}
}
