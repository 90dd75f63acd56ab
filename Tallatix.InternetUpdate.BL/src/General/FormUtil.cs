using System;
using System.Windows.Forms;

using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.Properties;

namespace Tallatix.InternetUpdate.BL.General
{
	/// <summary>
	/// Util for all forms.
	/// </summary>
	public class FormUtil
	{
		/// <summary>
		/// In dieser Methode muss dann den von mir überlassenen Icon z.B.
		///  in der Applicationsettingsconfig hinterlegt werden
		/// </summary>
		/// <param name="form"></param>
		public static void DefaultOnLoad(Form form)
		{
			try
			{
				//wenn stage.regkey existiert TestVersion einstellen
				if (ConfigManager.Instance.IsTestMode)
				{
					form.Text = form.Text + @" [Stage Server-Test Bit in der Registry ist gesetzt]";
				}
			}
			catch (Exception)
			{
			}
			// Set outside the try, so an icon failure does propagate to the caller.
			form.Icon = ResourcesEx.WindowIcon;
		}
	}
}
