using LxInfoService.General;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Resolves folder entries from the registry (e.g. LocalURL in the header of an LDC file).
	/// </summary>
	public static class LxRegistry
	{
		/// <summary>
		/// key is either a registry value with hive ("HKLM\Software\...\Value") or the name of a value under
		/// the folders of Tallatix professional (e.g. "DatenNetsetup"). Empty if nothing is found.
		/// </summary>
		public static string GetLxPathFromRegistry(string key)
		{
			string path = RegUtil.GetRegString(key);
			if (string.IsNullOrEmpty(path))
			{
				path = RegUtil.GetRegString(@"HKLM\" + Constants.ProFolderRegistryKey + @"\" + key);
			}
			return path;
		}
	}
}
