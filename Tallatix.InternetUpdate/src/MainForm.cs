/*
 * Lists the pages passed to the core form's ShowPage method.
 */
namespace Tallatix.InternetUpdate
{
	public class MainForm
	{
		public enum Page
		{
			PageUpdate,
			PageOptions,
			StartCenter,
			StartCenterSearchNow
		}
	}
}
