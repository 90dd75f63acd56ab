// Stand-in for the maker's program TelemetryUploader.exe (not available here), which the Info Service starts
// from the folder its registry names after each check for feeds and updates. It uploads nothing: it only
// appends one line (time, process id, arguments) to TelemetryUploader.log next to itself, so a run shows
// that and how it was started.
using System;
using System.Diagnostics;
using System.IO;

namespace TelemetryUploader
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelemetryUploader.log");
            File.AppendAllText(log, string.Format("{0:yyyy-MM-dd HH:mm:ss} gestartet (Prozess {1}), Argumente: '{2}'{3}",
                DateTime.Now, Process.GetCurrentProcess().Id, string.Join(" ", args), Environment.NewLine));
            return 0;
        }
    }
}
