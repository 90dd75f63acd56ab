/*
 * Whether Outlook is installed and configured, not installed, or not configured.
 */
namespace Lannetra.Components.MailOld.Outlook
{
	internal enum OutlookState
	{
		InstalledAndConfigured = 0,
		NotInstalled = 1,
		NotConfigured = 2
	}
}
