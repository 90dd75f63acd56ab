using System;
using System.IO;
using Tallatix.InternetUpdate.Properties;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Ordner der Logdateien: unterhalb von CommonApplicationData (ProgramData), oder der in
	/// logfolder/logarchive eingetragene absolute Pfad.
	/// </summary>
	internal static class PathProvider
	{
		internal static string GetLogFolder()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourcesEx.LogFolder);
		}

		internal static string GetLogArchive()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourcesEx.LogArchive);
		}
	}
}
