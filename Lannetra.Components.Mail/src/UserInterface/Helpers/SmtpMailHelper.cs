using System;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.Smtp;

namespace Lannetra.Components.Mail.UserInterface.Helpers
{
	/// <summary>
	/// Hilfsklasse um auf SMTP Settings im UserInterface zugreifen zu können.
	/// </summary>
	[Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
	public class SmtpMailHelper
	{
		private readonly MailAccountConfigurationHelper _helper;

		/// <summary>
		/// Initializes a new instance/object of the <see cref="SmtpMailHelper"/> class.
		/// </summary>
		public SmtpMailHelper(string companyId, string additionalEncryptionKey = "")
		{
			// The helper is created first. The old storage is then pointed at the same company and
			// reloaded, so the dialog and the old interface work on the same account data.
			_helper = new MailAccountConfigurationHelper(companyId, additionalEncryptionKey);

			//Initalize OldInterface CompanySettings.
			MailOld.Smtp.SmtpSettingsStorage.SetCompanyId(companyId, additionalEncryptionKey);
			MailOld.Smtp.SmtpSettingsStorage.UpdateList();
		}

		public bool ShowConfigDialog()
		{
			return _helper.ShowConfigDialog();
		}

		public bool ShowConfigDialog(IntPtr parentHandle)
		{
			return _helper.ShowConfigDialog(parentHandle);
		}
	}
}
