// Stand-in for the maker's helper library Lannetra.Components.GlobalHelper.SystemInfo (not available here).
// Only the members part 008 (GlobalMeasurement.cs) calls; every value is read from this machine
// (registry, Environment, /etc/os-release, NetworkInterface). What cannot be read is an empty string.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Lannetra.Components.GlobalHelper.SystemInfo
{
    internal static class Reg
    {
        public static string Get(string keyName, string valueName)
        {
            try { return Convert.ToString(Microsoft.Win32.Registry.GetValue(keyName, valueName, null)) ?? ""; }
            catch { return ""; }
        }
    }

    public static class FrameWorkVersion
    {
        private const string NdpKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        public static string GetVersion()
        {
            string version = Reg.Get(NdpKey, "Version");
            return version.Length > 0 ? version : Environment.Version.ToString();
        }

        public static string GetRelease()
        {
            return Reg.Get(NdpKey, "Release");
        }
    }

    public enum OfficeInstallationType
    {
        MSI,
        ClickToRun
    }

    public class OfficeProduct
    {
        public Version Version { get; set; }
        public string VersionName { get; set; }
        public string Platform { get; set; }
        public string ProductReleaseId { get; set; }
        public OfficeInstallationType Type { get; set; }
    }

    public static class OfficeRegistry
    {
        private static readonly Dictionary<string, string> VersionNames = new Dictionary<string, string>
        {
            { "12.0", "2007" }, { "14.0", "2010" }, { "15.0", "2013" }, { "16.0", "2016 or later" }
        };

        public static IEnumerable<OfficeProduct> GetAllOfficeProducts()
        {
            var products = new List<OfficeProduct>();
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    {
                        foreach (var entry in VersionNames)
                        {
                            using (var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Office\" + entry.Key + @"\Common\InstallRoot"))
                            {
                                if (key?.GetValue("Path") != null)
                                    products.Add(new OfficeProduct { Version = new Version(entry.Key), VersionName = entry.Value, Platform = view == RegistryView.Registry64 ? "x64" : "x86", Type = OfficeInstallationType.MSI });
                            }
                        }
                        using (var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration"))
                        {
                            if (key?.GetValue("VersionToReport") != null && Version.TryParse(key.GetValue("VersionToReport").ToString(), out var c2rVersion))
                                products.Add(new OfficeProduct { Version = c2rVersion, VersionName = "ClickToRun", Platform = key.GetValue("Platform") as string, ProductReleaseId = key.GetValue("ProductReleaseIds") as string, Type = OfficeInstallationType.ClickToRun });
                        }
                    }
                }
                catch
                {
                    // This registry view cannot be read.
                }
            }
            return products;
        }
    }

    public static class TerminalServer
    {
        public static bool IsRemoteDesktopSession()
        {
            string session = Environment.GetEnvironmentVariable("SESSIONNAME") ?? "";
            return session.StartsWith("RDP-", StringComparison.OrdinalIgnoreCase);
        }

        public static Task<bool> IsTerminalServicesInstalledAsync()
        {
            return Task.Run(() => Reg.Get(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Terminal Server", "TSEnabled") == "1");
        }
    }

    public static class OS
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static string RealProductName
        {
            get
            {
                if (Registry.ProductName.Length > 0)
                    return Registry.ProductName;
                try
                {
                    var line = File.ReadAllLines("/etc/os-release").FirstOrDefault(l => l.StartsWith("PRETTY_NAME="));
                    if (line != null)
                        return line.Substring("PRETTY_NAME=".Length).Trim('"');
                }
                catch
                {
                }
                return Environment.OSVersion.Platform.ToString();
            }
        }

        public static string RealVersion => Environment.OSVersion.Version.ToString();

        public static string ServicePack => Environment.OSVersion.ServicePack ?? "";

        public static class Registry
        {
            public static string ProductName => Reg.Get(CurrentVersionKey, "ProductName");
            public static string EditionID => Reg.Get(CurrentVersionKey, "EditionID");
            public static string InstallationType => Reg.Get(CurrentVersionKey, "InstallationType");
            public static string ReleaseId => Reg.Get(CurrentVersionKey, "ReleaseId");
            public static string DisplayVersion => Reg.Get(CurrentVersionKey, "DisplayVersion");
            public static string ServicePack => Reg.Get(CurrentVersionKey, "CSDVersion");
            public static string CurrentVersion => Reg.Get(CurrentVersionKey, "CurrentVersion");
            public static string CurrentMajorVersionNumber => Reg.Get(CurrentVersionKey, "CurrentMajorVersionNumber");
            public static string CurrentMinorVersionNumber => Reg.Get(CurrentVersionKey, "CurrentMinorVersionNumber");
            public static string CurrentBuild => Reg.Get(CurrentVersionKey, "CurrentBuild");
            public static string CurrentBuildNumber => Reg.Get(CurrentVersionKey, "CurrentBuildNumber");
        }
    }

    public static class Network
    {
        /// <summary>Name, has IPv4, has IPv6 for every active adapter except loopback.</summary>
        public static IEnumerable<(string, bool, bool)> GetAddressFamiliesForAdapters()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
                .Select(n =>
                {
                    var addresses = n.GetIPProperties().UnicastAddresses.Select(a => a.Address.AddressFamily).ToList();
                    return (n.Name, addresses.Contains(AddressFamily.InterNetwork), addresses.Contains(AddressFamily.InterNetworkV6));
                })
                .ToList();
        }

        /// <summary>Address families of the configured DNS servers (IPv4, IPv6); null when none is configured.</summary>
        public static (bool, bool)? GetDnsAddressFamiliesForServer()
        {
            var dns = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => { try { return n.GetIPProperties().DnsAddresses.ToList(); } catch { return new List<System.Net.IPAddress>(); } })
                .ToList();
            if (dns.Count == 0)
                return null;
            return (dns.Any(a => a.AddressFamily == AddressFamily.InterNetwork), dns.Any(a => a.AddressFamily == AddressFamily.InterNetworkV6));
        }
    }
}
