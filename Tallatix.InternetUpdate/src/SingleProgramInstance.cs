using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Tallatix.InternetUpdate.Properties;
using NLog;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Makes sure that only one Info Service runs on the machine. Instead of a named mutex (which
	/// does not work across processes under Mono), the first instance holds a locked file in the
	/// temp folder; the lock ends with Dispose or with the process. The file holds the
	/// process id of the owner, so that a later instance can bring it to the front.
	/// </summary>
	public class SingleProgramInstance : IDisposable
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		private FileStream _lockFile;

		/// <summary>
		/// true if this process holds the lock.
		/// </summary>
		public bool IsSingleInstance => _lockFile != null;

		internal static string LockFilePath =>
			Path.Combine(Path.GetTempPath(), ResourcesEx.MutexAssembly + "_" + ResourcesEx.MutexIdentifier + ".lock");

		/// <summary>
		/// Tries to take the lock. If another process holds it, IsSingleInstance stays false.
		/// If the lock file belongs to another user, UnauthorizedAccessException is thrown.
		/// </summary>
		public void CreateMutex()
		{
			FileStream fs = null;
			try
			{
				// FileShare.None applies within this process, Lock (fcntl) between processes.
				fs = new FileStream(LockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				fs.Lock(0, 1);
			}
			catch (IOException e)
			{
				_logger.Info("Sperre wird von einem anderen Prozess gehalten: " + e.Message);
				fs?.Dispose();
				return;
			}
			byte[] pid = Encoding.ASCII.GetBytes(Process.GetCurrentProcess().Id.ToString());
			fs.SetLength(0);
			fs.Write(pid, 0, pid.Length);
			fs.Flush();
			_lockFile = fs;
		}

		/// <summary>
		/// Brings the running instance to the foreground: allows it to bring its window to the front.
		/// </summary>
		public void RaiseOtherProcess()
		{
			int pid;
			try
			{
				pid = int.Parse(File.ReadAllText(LockFilePath).Trim());
			}
			catch (Exception e)
			{
				_logger.Warn("Laufende Instanz nicht gefunden: " + e.Message);
				return;
			}
			try
			{
				AllowSetForegroundWindow(pid);
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				// Without user32 the running instance brings itself to the front when it shows.
				_logger.Info("AllowSetForegroundWindow nicht verfügbar, Prozess " + pid);
			}
		}

		[DllImport("user32.dll")]
		private static extern bool AllowSetForegroundWindow(int dwProcessId);

		public void Dispose()
		{
			if (_lockFile != null)
			{
				_lockFile.Dispose();
				_lockFile = null;
			}
		}
	}
}
