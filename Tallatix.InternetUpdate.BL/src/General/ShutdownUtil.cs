/*
 * Starts the Windows shutdown command to power off or restart the machine after a 60-second delay.
 */
using System.Diagnostics;

namespace Tallatix.InternetUpdate.BL.General
{
    public class ShutdownUtil
    {
        /// <summary>
        /// Shuts the computer down.
        /// </summary>
        public static void Shutdown()
        {
            // Process.Start does not wait for the command; /t 60 schedules the action 60 seconds
            // later and /c attaches the quoted comment.
            Process.Start(new ProcessStartInfo
            {
                FileName = "shutdown",
                Arguments = "/sg /t 60 /d p:4:2 /c \"Tallatix Update\"",
                CreateNoWindow = true,
                UseShellExecute = false
            });
        }

        /// <summary>
        /// Reboots the computer.
        /// </summary>
        public static void Reboot()
        {
            // Same arguments as Shutdown except /r, which restarts instead.
            Process.Start(new ProcessStartInfo
            {
                FileName = "shutdown",
                Arguments = "/r /t 60 /d p:4:2 /c \"Tallatix Update\"",
                CreateNoWindow = true,
                UseShellExecute = false
            });
        }
    }
}
