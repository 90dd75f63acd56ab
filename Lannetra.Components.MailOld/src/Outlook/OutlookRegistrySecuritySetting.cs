/*
 * Numbered states of an Outlook security registry setting, including unset and missing key tree.
 */
namespace Lannetra.Components.MailOld.Outlook
{
	public enum OutlookRegistrySecuritySetting
	{
		AskAll = 0,
		Default = 1,
		AllowAll = 2,
		NotSet = 3,
		TreeNotFound = 4,
	}
}
