using System;
using System.IO;
using System.IO.Compression;
using NLog;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Entpackt heruntergeladene Archive (.zip und .lda sind Zip-Dateien) und meldet den Fortschritt.
	/// </summary>
	public class FileUnzipper
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IDownloadItem _item;

		/// <summary>
		/// Fortschritt 0..100 nach jedem entpackten Eintrag.
		/// </summary>
		public event UnzipProgressHandler Progress;

		/// <param name="item">Der Download, zu dem der Fortschritt gemeldet wird; darf null sein.</param>
		public FileUnzipper(IDownloadItem item)
		{
			_item = item;
		}

		public void UnzipFile(string zipFile, string targetFolder)
		{
			Logger.Debug("Entpacke '{0}' nach '{1}'", zipFile, targetFolder);
			string fullTarget = Path.GetFullPath(targetFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			using (ZipArchive archive = ZipFile.OpenRead(zipFile))
			{
				int count = archive.Entries.Count;
				int done = 0;
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string destination = Path.GetFullPath(Path.Combine(fullTarget, entry.FullName));
					if (!destination.StartsWith(fullTarget, StringComparison.OrdinalIgnoreCase))
					{
						throw new IOException("Der Eintrag '" + entry.FullName + "' liegt außerhalb des Zielordners.");
					}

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
