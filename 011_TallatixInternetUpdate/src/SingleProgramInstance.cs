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
	/// Sorgt dafür, dass nur ein Info Service auf dem Rechner läuft. Statt einer benannten Mutex (die
	/// unter Mono nicht prozessübergreifend gilt) hält die erste Instanz eine gesperrte Datei im
	/// Temp-Ordner; die Sperre endet mit Dispose oder mit dem Prozess. In der Datei steht die
	/// Prozess-Id des Besitzers, damit eine spätere Instanz ihn nach vorn holen kann.
	/// </summary>
	public class SingleProgramInstance : IDisposable
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		private FileStream _lockFile;

		/// <summary>
		/// true, wenn dieser Prozess die Sperre hält.
		/// </summary>
		public bool IsSingleInstance => _lockFile != null;

		internal static string LockFilePath =>
			Path.Combine(Path.GetTempPath(), ResourcesEx.MutexAssembly + "_" + ResourcesEx.MutexIdentifier + ".lock");

		/// <summary>
		/// Versucht die Sperre zu nehmen. Hält ein anderer Prozess sie, bleibt IsSingleInstance false.
		/// Gehört die Sperrdatei einem anderen Benutzer, fliegt UnauthorizedAccessException.
		/// </summary>
		public void CreateMutex()
		{
			FileStream fs = null;
			try
			{
				// FileShare.None gilt im selben Prozess, Lock (fcntl) zwischen Prozessen.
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
		/// Holt die laufende Instanz in den Vordergrund: erlaubt ihr, ihr Fenster nach vorn zu bringen.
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
				// Ohne user32 holt sich die laufende Instanz beim Anzeigen selbst nach vorn.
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
