using System;

namespace Lannetra.Components.Mail.Generic
{
	/// <summary>
	/// Class for grouping the most important mail settings.
	/// </summary>
	[Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
	public class MailAccount
	{
		/// <summary>
		/// Gets or sets the alias used for account identification. This may not be the mail address.
		/// </summary>
		/// <value>The alias.</value>
		public string Alias { get; set; }

		/// <summary>
		/// Gets or sets the mailaddress provided in this account.
		/// </summary>
		/// <value>The mailaddress.</value>
		public string MailAddress { get; set; }

		/// <summary>
		/// Gets or sets the name of the user which is allowed ton access this account.
		/// </summary>
		/// <value>The name of the user.</value>
		public string UserName { get; set; }

		/// <summary>
		/// Gets or sets the encrypted password for this account.
		/// </summary>
		/// <value>The encrypted password.</value>
		public string EncryptedPassword { get; set; }

		/// <summary>
		/// Gets or sets the name of the provider.
		/// </summary>
		/// <value>The name of the provider.</value>
		public string Provider { get; set; }

		/// <summary>
		/// Gets or sets the server address.
		/// </summary>
		/// <value>The server address.</value>
		public string Server { get; set; }

		/// <summary>
		/// Gets or sets the ServerPort.
		/// </summary>
		/// <value>The ServerPort.</value>
		public string Port { get; set; }

		/// <summary>
		/// Gets or sets the secure method.
		/// </summary>
		/// <value>The secure method.</value>
		public string SecureMethod { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this account/instance is the default.
		/// </summary>
		public bool IsDefault { get; set; }
	}
}
