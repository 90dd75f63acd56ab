using System.Windows.Forms;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.Properties;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Message that there is no internet connection.
	/// </summary>
	public static class MessageBoxNoInternet
	{
		public static void Show()
		{
			MessageBox.Show(Resources.MessageFormNoInternet, AppConfigValues.Instance.Lisa, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}
}
