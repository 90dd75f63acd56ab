using System;
using System.Security.Cryptography;
using System.Text;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Auslosung je Rechner: die Kennung ergibt eine feste Zahl 0..99; sie gewinnt, wenn sie unter dem Prozentsatz
    /// liegt. So nimmt derselbe Rechner bei jedem Aufruf gleich teil.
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
        /// Die MachineGuid von Windows, sonst der Rechnername.
        /// </summary>
        public static string GetUniqueId()
        {
            var machineGuid = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string;
            return string.IsNullOrEmpty(machineGuid) ? Environment.MachineName : machineGuid;
        }
    }
}
