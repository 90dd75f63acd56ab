using System;
using System.Security.Cryptography;
using System.Text;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Draw per machine: the id gives a fixed number 0..99, which wins when it is below the percentage, so the
    /// same machine draws the same on every call.
    /// </summary>
    internal static class DiceRoll
    {
        public static bool HasWinningTicket(int percentage, string uniqueId)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(uniqueId ?? ""));
                return BitConverter.ToUInt32(hash, 0) % 100 < percentage;
            }
        }
    }

    internal static class UniqueIdProvider
    {
        /// <summary>
        /// The Windows MachineGuid, else the machine name.
        /// </summary>
        public static string GetUniqueId()
        {
            var machineGuid = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string;
            return string.IsNullOrEmpty(machineGuid) ? Environment.MachineName : machineGuid;
        }
    }
}
