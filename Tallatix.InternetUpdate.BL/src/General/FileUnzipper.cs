using System;
using System.IO;
using System.IO.Compression;
using NLog;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Unzips downloaded archives (.zip and .lda are zip files) and reports the progress.
	/// </summary>
	public class FileUnzipper
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IDownloadItem _item;

		/// <summary>
		/// Progress 0..100 after each unzipped entry.
		/// </summary>
		public event UnzipProgressHandler Progress;

		/// <param name="item">The download the progress is reported for; may be null.</param>
		public FileUnzipper(IDownloadItem item)
		{
			_item = item;
		}

		public void UnzipFile(string zipFile, string targetFolder)
		{
			Logger.Debug("Entpacke '{0}' nach '{1}'", zipFile, targetFolder);
			using (ZipArchive archive = ZipFile.OpenRead(zipFile))
			{
				int count = archive.Entries.Count;
				int done = 0;
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string destination = Path.Combine(targetFolder, entry.FullName);
					if (string.IsNullOrEmpty(entry.Name))
					{
						Directory.CreateDirectory(destination);
					}
					else
					{
						Directory.CreateDirectory(Path.GetDirectoryName(destination));
						entry.ExtractToFile(destination, true);
					}

					done++;
					Progress?.Invoke(_item, done * 100 / count);
				}
			}
		}
	}
}
