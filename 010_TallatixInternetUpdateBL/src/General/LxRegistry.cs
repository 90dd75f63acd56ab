using LxInfoService.General;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Löst Verzeichnisangaben aus der Registry auf (z.B. LocalURL im Header einer LDC-Datei).
	/// </summary>
	public static class LxRegistry
	{
		/// <summary>
		/// key ist entweder ein Registry-Wert mit Hive ("HKLM\Software\...\Wert") oder der Name eines Werts unter
		/// den Verzeichnissen von Tallatix professional (z.B. "DatenNetsetup"). Leer, wenn nichts gefunden wird.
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
