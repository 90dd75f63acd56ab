/*
 * Gets, saves and deletes passwords by string key; save and delete return a boolean.
 */
namespace Lannetra.Components.MailOld.Interfaces
{
	public interface IPasswordSaver
	{
		string GetPassword(string key);
		bool SavePassword(string key, string password);
		bool DeletePassword(string key);
	}
}
