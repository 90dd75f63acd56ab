using System;
using System.IO;
using Tallatix.InternetUpdate.Properties;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Folders of the log files: below CommonApplicationData (ProgramData), or the absolute path set
	/// in logfolder/logarchive.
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
