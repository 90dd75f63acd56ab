/*
 * Read-only view of a mail account's address, user name, encrypted password and server connection
 * settings.
 */
namespace Lannetra.Components.MailOld.Interfaces
{
	public interface IMailAccount
	{
		string MailAddress { get; }
		string UserName { get; }
		string EncryptedPassword { get; }
		string Server { get; }
		int Port { get; }
		string SecureMethod { get; }
	}
}
