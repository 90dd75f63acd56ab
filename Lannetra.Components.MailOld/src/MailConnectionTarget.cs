/*
 * Ways to choose the mail connection, with fixed numeric values from 0 to 6.
 */
namespace Lannetra.Components.MailOld
{
	public enum MailConnectionTarget
	{
		DefaultApplication = 0,
		EnforceSMapi = 1,
		EnforceOutlookApi = 2,
		DefaultAppIgnoreRegKeys = 3,
		PrefereSmtp = 4,
		ForceSmtp = 5,
		ForceTb64 = 6
	}
}
