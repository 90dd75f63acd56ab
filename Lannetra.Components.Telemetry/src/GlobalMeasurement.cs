/*
 * Records machine and service telemetry through a COM-visible class whose public methods run their
 * work inside Wrapper.Mutex, nested in Wrapper.Try. Each measurement first fetches the current
 * Telemetry instance and fails if none exists. Service measurements read a service's status,
 * compare it with the previous status held in a process-wide dictionary, and add a record that
 * counts the status and, after the first call, the transition. The system-info measurement
 * collects display, framework, domain, mail, Office, terminal-server, operating-system and network
 * data, and adds several Global.* records to the same Telemetry instance one after another.
 */
using Lannetra.Components.GlobalHelper.SystemInfo;
using Lannetra.Components.Telemetry.Measurement;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;


namespace Lannetra.Components.Telemetry
{
 /// <summary>
 /// Implements IGlobalMeasurement for COM. It holds no instance state, so every instance shares the
 /// static service status history below.
 /// </summary>
 [ComVisible(true)]
 [Guid("6E8BF2DA-97B9-4C32-BB39-4E2889DDAA34")]
 public class GlobalMeasurement : IGlobalMeasurement
 {
   /// <summary>
   /// Holds the last observed status for each service name for the life of the process; null means
   /// the service was not found. The key is the service name alone, so calls with different record
   /// subtypes for one service share one previous status. In the shown code it is used only from
   /// MeasureServiceStatus, which runs inside Wrapper.Mutex.
   /// </summary>
   private static readonly Dictionary<string, ServiceControllerStatus?> _lastServiceStatus =
       new Dictionary<string, ServiceControllerStatus?>();

  /// <summary>
  /// Members become field names through ToString, so renaming one changes the recorded telemetry
  /// field.
  /// </summary>
  private enum ServiceStateTransition
  {
   Unknown,
   HasStartedRunning,
   HasStoppedRunning,
   StillRunning,
   StillNotRunning
  }

  /// <summary>
  /// Adds one record per call, and every field in it carries the value 1 with Sum aggregation, so
  /// repeated calls count how often each status and transition occurred. Example: a service
  /// measured as Running and then Stopped first gives Running = 1, then Stopped = 1 and
  /// HasStoppedRunning = 1.
  /// </summary>
  private static void MeasureServiceStatus(string serviceName, string recordSubType = "")
  {
   Telemetry telemetry = GetTelemetryInstance();
   ServiceControllerStatus? currentServiceStatus = GetServiceStatus(serviceName);

   bool isFirstMeasurement = !_lastServiceStatus.ContainsKey(serviceName);

   List<Field> inputFields = new List<Field>();

   string currentServiceStatusDescription = GetServiceStatusDescription(currentServiceStatus);
   inputFields.Add(new Field(currentServiceStatusDescription, 1, AggregationType.Sum));

   if (!isFirstMeasurement)
   {
    ServiceStateTransition serviceStateTransition = GetServiceStateTransition(serviceName, currentServiceStatus);
    inputFields.Add(new Field(serviceStateTransition.ToString(), 1, AggregationType.Sum));
   }

   // Runs after the transition is computed because GetServiceStateTransition reads the previous
   // value from the dictionary; updating first would compare the status with itself. A not-found
   // service is stored as null, so it still counts as measured.
   _lastServiceStatus[serviceName] = currentServiceStatus;

   Record record = new Record(GetServiceStatusRecordName(serviceName, recordSubType), inputFields.ToArray());
   telemetry.AddRecord(record);
  }

  /// <summary>
  /// Example: subtype "" with service "Spooler" gives "Global.ServiceStatus.Spooler", and subtype
  /// "Print" gives "Global.ServiceStatus.Print.Spooler". A subtype made only of dots gets no extra
  /// dot and is inserted unchanged. A null subtype throws at Trim.
  /// </summary>
  private static string GetServiceStatusRecordName(string serviceName, string recordSubType)
  {
   if (recordSubType.Trim('.').Length > 0)
   {
    recordSubType += ".";
   }

   return $"Global.ServiceStatus.{recordSubType}{serviceName}";
  }

  /// <summary>
  /// A null status, meaning the service is missing or unreadable, is recorded under NotFound;
  /// otherwise the enum member name, such as Running, is used.
  /// </summary>
  private static string GetServiceStatusDescription(ServiceControllerStatus? currentServiceStatus)
  {
   if (currentServiceStatus.HasValue)
   {
    return currentServiceStatus.ToString();
   }

   return "NotFound";
  }

  /// <summary>
  /// Reduces both the stored and the current status to a running flag. Only Running counts, so
  /// Paused, StartPending and a not-found service all count as not running. The method needs an
  /// existing dictionary entry for serviceName, which MeasureServiceStatus ensures by calling it
  /// only after a prior measurement.
  /// </summary>
  private static ServiceStateTransition GetServiceStateTransition(string serviceName,
                                                                  ServiceControllerStatus? currentServiceStatus)
  {
   bool isRunning = currentServiceStatus.HasValue && currentServiceStatus.Value == ServiceControllerStatus.Running;
   return GetServiceStateTransition(_lastServiceStatus[serviceName].HasValue
                                    && _lastServiceStatus[serviceName].Value == ServiceControllerStatus.Running, isRunning);
  }

  /// <summary>
  /// Example: false then true gives HasStartedRunning, and true then true gives StillRunning.
  /// </summary>
  private static ServiceStateTransition GetServiceStateTransition(bool wasRunning, bool isRunning)
  {
   if (!wasRunning && isRunning)
   {
    return ServiceStateTransition.HasStartedRunning;
   }

   if (wasRunning && !isRunning)
   {
    return ServiceStateTransition.HasStoppedRunning;
   }

   if (wasRunning && isRunning)
   {
    return ServiceStateTransition.StillRunning;
   }

   if (!wasRunning && !isRunning)
   {
    return ServiceStateTransition.StillNotRunning;
   }

   return ServiceStateTransition.Unknown;
  }

  /// <summary>
  /// Reads Status inside the using block. Any exception, such as the one ServiceController raises
  /// when no service has that name, becomes null, so the caller records NotFound instead of
  /// failing.
  /// </summary>
  private static ServiceControllerStatus? GetServiceStatus(string serviceName)
  {
   try
   {
    using (ServiceController sc = new ServiceController(serviceName))
    {
     return sc.Status;
    }
   }
   catch
   {
    return null;
   }
  }

  /// <summary>
  /// Adds records in this order: Global.SystemInfo, Global.MSOffice, Global.TerminalServer,
  /// Global.OperatingSystem, then the network records. Nothing here catches exceptions, so an
  /// exception in one step skips every step after it.
  /// </summary>
  private static void MeasureSystemInfo()
  {
   Telemetry telemetry = GetTelemetryInstance();

   List<Field> systemInfoFields = new List<Field>();
   systemInfoFields.AddRange(GetDisplayInfoFields());
   systemInfoFields.Add(GetFrameworkVersionField());
   systemInfoFields.Add(GetFrameworkReleaseField());
   systemInfoFields.AddRange(GetDomainInfoFields());
   systemInfoFields.AddRange(GetEMailInfoFields());

   Record systemInfoRecord = new Record("Global.SystemInfo", systemInfoFields.ToArray());
   telemetry.AddRecord(systemInfoRecord);
   telemetry.AddRecord(GetOfficeVersionRecord());

   AddTerminalServerRecord(telemetry);
   AddOperatingSystemRecord(telemetry);
   AddNetworkRecords(telemetry);
  }

  private static Field GetFrameworkVersionField()
  {
   string version = FrameWorkVersion.GetVersion();
   return new Field("NetFramework", version, AggregationType.Last);
  }

  private static Field GetFrameworkReleaseField()
  {
   string releaseVersion = FrameWorkVersion.GetRelease();
   return new Field("NetFrameworkRelease", releaseVersion, AggregationType.Last);
  }

  /// <summary>
  /// Produces ScreenCount, then Resolution_i, DPI_i and Scaling_i for each screen index i, a
  /// PrimaryScreen field holding the primary screen's index, and TouchEnabled as the string "1" or
  /// "0". Example: two screens with the second as primary give ScreenCount = 2, the three fields
  /// for indexes 0 and 1, and PrimaryScreen = 1.
  /// </summary>
  private static List<Field> GetDisplayInfoFields()
  {
   List<Field> displayInfoFields = new List<Field>();
   int screenCount = Screen.AllScreens.Length;

   Field screenCountField = new Field("ScreenCount", screenCount, AggregationType.Last);
   displayInfoFields.Add(screenCountField);

   for (int i = 0; i < screenCount; i++)
   {
    displayInfoFields.Add(GetScreenResolutionField(i));
    displayInfoFields.Add(GetScreenDpiField(i));
    displayInfoFields.Add(GetScreenScalingField(i));

    if (Screen.AllScreens[i].Primary)
    {
     Field primaryScreenField = new Field("PrimaryScreen", i, AggregationType.Last);
     displayInfoFields.Add(primaryScreenField);
    }
   }

   bool isCurrentInstanceTouchEnabled = SystemMetrics.IsTouchEnabled();

   Field touchEnabledField =
       new Field("TouchEnabled", isCurrentInstanceTouchEnabled ? "1" : "0", AggregationType.Last);
   displayInfoFields.Add(touchEnabledField);

   return displayInfoFields;
  }

  /// <summary>
  /// Example: bounds of 1920 by 1080 give Resolution_0 = "1920x1080".
  /// </summary>
  private static Field GetScreenResolutionField(int screenNum)
  {
   Rectangle bounds = Screen.AllScreens[screenNum].Bounds;
   string resolution = bounds.Width + "x" + bounds.Height;
   return new Field("Resolution_" + screenNum, resolution, AggregationType.Last);
  }

  private static Field GetScreenDpiField(int screenNum)
  {
   SystemMetrics.GetDpi(Screen.AllScreens[screenNum], SystemMetrics.DpiType.Raw, out int rawDpiX, out int rawDpiY);
   string dpi = rawDpiX + "x" + rawDpiY;
   return new Field("DPI_" + screenNum, dpi, AggregationType.Last);
  }

  private static Field GetScreenScalingField(int screenNum)
  {
   SystemMetrics.GetDpi(Screen.AllScreens[screenNum], SystemMetrics.DpiType.Effective, out int effectiveDpiX, out _);
   // Integer arithmetic truncates: an effective horizontal DPI of 144 gives 150, 120 gives 125,
   // and 100 gives 104.
   int effectiveScalingPercent = effectiveDpiX * 100 / 96;

   return new Field("Scaling_" + screenNum, effectiveScalingPercent, AggregationType.Last);
  }

  private static List<Field> GetDomainInfoFields()
  {
   // Counts the machine as in a domain when the user's domain name differs from the machine name,
   // ignoring case. When the two are equal, as for a local account, IsInDomain is 0.
   bool isInDomain = string.Compare(Environment.MachineName, Environment.UserDomainName,
                                    StringComparison.OrdinalIgnoreCase) !=
                     0;

   bool hasDomainName = !string.IsNullOrEmpty(GetDomainName());
   bool hasDomainController;
   // This method owns the returned controller and disposes it in the using block. A null result
   // skips Dispose and counts as no controller.
   using (var domainController = GetDomainController())
   {
    hasDomainController = !string.IsNullOrEmpty(domainController?.Name);
   }

   return new List<Field>
   {
       new Field("IsInDomain", isInDomain ? 1 : 0, AggregationType.Last),
       new Field("HasDomainName", hasDomainName ? 1 : 0, AggregationType.Last),
       new Field("HasDomainController", hasDomainController ? 1 : 0, AggregationType.Last)
   };
  }

  private static List<Field> GetEMailInfoFields()
  {
   return new List<Field>
   {
       new Field("EMailDefaultClient", GetDefaultMailClient(), AggregationType.Last),
       new Field("EMailRegistryOption", GetEmailRegistryOption(), AggregationType.Last)
   };
  }

  /// <summary>
  /// Checks ForceSMapiFallback first, so it wins when both flags are set. A value counts as set
  /// only when its string form is exactly "1". A missing key gives an empty string; a read error,
  /// or neither flag set, gives "Both Not Set".
  /// </summary>
  private static string GetEmailRegistryOption()
  {
   try
   {
    using (Microsoft.Win32.RegistryKey registryKey =
        Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Tallatix\Tallatix\Optionen"))
    {
     if (registryKey == null)
     {
      return string.Empty;
     }

     object value = registryKey.GetValue("ForceSMapiFallback", null);
     if (value != null && value.ToString().Equals("1"))
     {
      return "ForceSMapiFallback";
     }

     value = registryKey.GetValue("UseSMapiFallback", null);
     if (value != null && value.ToString().Equals("1"))
     {
      return "UseSMapiFallback";
     }

     return "Both Not Set";
    }
   }
   catch
   {
    return "Both Not Set";
   }
  }

  /// <summary>
  /// Reads the default, unnamed value from the current user's key, then its Wow6432Node variant,
  /// then the machine-wide key, and returns the first one found. A missing key or value returns
  /// null and moves the search on. An exception stops the search with "Failed"; finding nothing
  /// anywhere gives "Not set".
  /// </summary>
  private static string GetDefaultMailClient()
  {
   try
   {
    object registryValue =
        Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Clients\Mail", null, null);
    if (registryValue != null)
    {
     return registryValue.ToString();
    }

    registryValue =
        Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Wow6432Node\Clients\Mail", null, null);
    if (registryValue != null)
    {
     return registryValue.ToString();
    }

    registryValue =
        Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Clients\Mail", null, null);
    if (registryValue != null)
    {
     return registryValue.ToString();
    }
   }
   catch
   {
    return "Failed";
   }

   return "Not set";
  }

  /// <summary>
  /// Always reports InstallationsFound, but adds detail fields only when a product exists, because
  /// Aggregate throws on an empty sequence. The kept product has the highest Version; on equal
  /// versions the later one in the list wins because the comparison is strict.
  /// </summary>
  private static Record GetOfficeVersionRecord()
  {
   List<OfficeProduct> installedOfficeProducts = OfficeRegistry.GetAllOfficeProducts().ToList();

   List<Field> officeVersionFields = new List<Field>
   {
       new Field("InstallationsFound", installedOfficeProducts.Count, AggregationType.Last)
   };

   if (installedOfficeProducts.Any())
   {
    OfficeProduct officeProduct = installedOfficeProducts.Aggregate((OfficeProduct p1, OfficeProduct p2) =>
                                                                     p1.Version > p2.Version ? p1 : p2);

    officeVersionFields.Add(new Field("VersionName", officeProduct.VersionName ?? "unknown",
                                      AggregationType.Last));
    officeVersionFields.Add(new Field("Platform", officeProduct.Platform ?? "unknown", AggregationType.Last));
    officeVersionFields.Add(new Field("Version", officeProduct.Version?.ToString() ?? "unknown",
                                      AggregationType.Last));
    officeVersionFields.Add(new Field("ProductReleaseId", officeProduct.ProductReleaseId ?? "unknown",
                                      AggregationType.Last));
    officeVersionFields.Add(new Field("InstallationType", officeProduct.Type.ToString(), AggregationType.Last));
   }

   return new Record("Global.MSOffice",
                     officeVersionFields.ToArray());
  }

  private static void AddTerminalServerRecord(Telemetry telemetry)
  {
   bool isRemoteDesktopSession = TerminalServer.IsRemoteDesktopSession();
   // Waited for here, so the record is added under the mutex and a failure reaches Wrapper.Try.
   bool isTerminalServicesInstalled = TerminalServer.IsTerminalServicesInstalledAsync().GetAwaiter().GetResult();
   // TerminalServicesSession is 1 only when both checks are true. The two session fields use Sum
   // and so count measurements, while the installation flag keeps the last value.
   bool isTerminalServicesSession = isTerminalServicesInstalled && isRemoteDesktopSession;

   Record terminalServerRecord = new Record("Global.TerminalServer",
                                            new Field("RemoteDesktopSession", isRemoteDesktopSession ? 1 : 0,
                                                      AggregationType.Sum),
                                            new Field("IsTerminalServicesInstalled",
                                                      isTerminalServicesInstalled ? 1 : 0, AggregationType.Last),
                                            new Field("TerminalServicesSession",
                                                      isTerminalServicesSession ? 1 : 0, AggregationType.Sum));
   telemetry.AddRecord(terminalServerRecord);
  }

  private static void AddOperatingSystemRecord(Telemetry telemetry)
  {
   // Reports the operating system from three sources side by side: computed values (Computed*),
   // values read through OS.Registry (REG_*) and Environment.OSVersion (ENV_*).
   Record operatingSystemRecord = new Record(
       "Global.OperatingSystem",
       new Field("ComputedName", Lannetra.Components.GlobalHelper.SystemInfo.OS.RealProductName,
                 AggregationType.Last),
       new Field("ComputedVersion", Lannetra.Components.GlobalHelper.SystemInfo.OS.RealVersion,
                 AggregationType.Last),
       new Field("ComputedServicepack", Lannetra.Components.GlobalHelper.SystemInfo.OS.ServicePack,
                 AggregationType.Last),
       new Field("REG_ProductName",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.ProductName, AggregationType.Last),
       new Field("REG_Edition", Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.EditionID,
                 AggregationType.Last),
       new Field("REG_InstallationType",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.InstallationType, AggregationType.Last),
       new Field("REG_Release", Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.ReleaseId,
                 AggregationType.Last),
       new Field("REG_DisplayVersion",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.DisplayVersion, AggregationType.Last),
       new Field("REG_ServicePack",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.ServicePack, AggregationType.Last),
       new Field("REG_CurrentVersion",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.CurrentVersion, AggregationType.Last),
       new Field("REG_CurrentMajorVersionNumber",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.CurrentMajorVersionNumber, AggregationType.Last),
       new Field("REG_CurrentMinorVersionNumber",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.CurrentMinorVersionNumber, AggregationType.Last),
       new Field("REG_CurrentBuild",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.CurrentBuild, AggregationType.Last),
       new Field("REG_CurrentBuildNumber",
                 Lannetra.Components.GlobalHelper.SystemInfo.OS.Registry.CurrentBuildNumber, AggregationType.Last),
       new Field("ENV_OS", Environment.OSVersion.ToString(),
                 AggregationType.Last),
       new Field("ENV_Platform", Environment.OSVersion.Platform.ToString(),
                 AggregationType.Last),
       new Field("ENV_ServicePack", Environment.OSVersion.ServicePack,
                 AggregationType.Last),
       new Field("ENV_Version", Environment.OSVersion.Version,
                 AggregationType.Last),
       new Field("ENV_Bit", Environment.Is64BitOperatingSystem ? "64" : "32",
                 AggregationType.Last)
   );

   telemetry.AddRecord(operatingSystemRecord);
  }

  private static void AddNetworkRecords(Telemetry telemetry)
  {
   // Each entry is deconstructed as (ignored, hasIPv4, hasIPv6), so Item2 is the IPv4 flag and
   // Item3 the IPv6 flag in the checks below.
   var adapters = Network.GetAddressFamiliesForAdapters().ToList();

   var adapterFields = new Field[adapters.Count];
   for (int i = 0; i < adapters.Count; i++)
   {
    var (_, hasIPv4, hasIPv6) = adapters[i];
    // Example: an adapter with both families gives DualStack and one with neither gives other.
    // Fields are named Adapter0, Adapter1 and so on by list position, and the record is added even
    // when the list is empty.
    var description = (hasIPv4, hasIPv6) switch
    {
     (true, true) => "DualStack",
     (true, false) => "IPv4",
     (false, true) => "IPv6",
     _ => "other"
    };
    adapterFields[i] = new Field($"Adapter{i}", description, AggregationType.Last);
   }

   telemetry.AddRecord(new Record("Global.Network.Adapters", adapterFields));

   // With no adapters at all, IsIPv6Only is reported as 0.
   var isOnlyIpv6 = adapters.Any() && adapters.All(adapter => adapter.Item3 && !adapter.Item2);
   telemetry.AddRecord(new Record("Global.Network.OverallAdapters",
                                  new Field("IsIPv6Only", isOnlyIpv6 ? 1 : 0, AggregationType.Last)));

   // Dns 
   var dns = Network.GetDnsAddressFamiliesForServer();
   // Skips the record when the lookup returns no value. Otherwise Item1 is reported as IPv4 and
   // Item2 as IPv6.
   if (dns.HasValue)
   {
    telemetry.AddRecord(new Record("Global.Network.ServerAddressFamilies",
                                   new Field("IPv4", dns.Value.Item1 ? 1 : 0, AggregationType.Last),
                                   new Field("IPv6", dns.Value.Item2 ? 1 : 0, AggregationType.Last)));
   }
  }

  /// <summary>
  /// Any failure becomes null, which GetDomainInfoFields reports as HasDomainName = 0, the same as
  /// an empty name.
  /// </summary>
  private static string GetDomainName()
  {
   try
   {
    return IPGlobalProperties.GetIPGlobalProperties().DomainName;
   }
   catch
   {
    return null;
   }
  }

  /// <summary>
  /// Disposes the Domain once FindDomainController returns, but hands the controller to the caller,
  /// which must dispose it. Any exception yields null.
  /// </summary>
  private static System.DirectoryServices.ActiveDirectory.DomainController GetDomainController()
  {
   try
   {
    using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain())
    {
     return domain.FindDomainController();
    }
   }
   catch
   {
    return null;
   }
  }

  /// <summary>
  /// Each measurement calls this first, so no data is gathered without an instance. The exception
  /// propagates to the caller's Wrapper.Try.
  /// </summary>
  private static Telemetry GetTelemetryInstance()
  {
   Telemetry telemetry = Telemetry.GetCurrentInstance();
   if (telemetry == null)
   {
    throw new InvalidOperationException("A Telemetry instance must be initialized first.");
   }

   return telemetry;
  }

  /// <summary>
  /// Measures the running state of a Windows Service with the Name == <paramref name="serviceName"/>. Includes service detection and telemetry time frame management. The current state accumulates under the name of the current service status (e.g. 'Running', 'Stopped' etc.) for 'Global.ServiceStatus.*' telemetry records. The status transition (e.g. 'HasStartedRunning', 'StillRunning', 'HasStoppedRunning' etc.) will obtain an accumulation value of '1' unless it is the first measurement of the service since the process started.
  /// </summary>
  public void ServiceStatus(string serviceName)
  {
   // Uses the default empty subtype, so the record is named Global.ServiceStatus.<serviceName>.
   Wrapper.Try(() =>
               {
                Wrapper.Mutex(() =>
                              {
                               MeasureServiceStatus(serviceName);
                              });
               });
  }

  /// <summary>
  /// Measures the current system info. Namely the display resolutions, the current .NET framework and AD status.
  /// </summary>
  public void SystemInfo()
  {
   Wrapper.Try(() =>
               {
                Wrapper.Mutex(MeasureSystemInfo);
               });
  }

  /// <summary>
  /// Measures the running state of a Windows Service with the Name == <paramref name="serviceName"/>. Includes service detection and telemetry time frame management. The current state accumulates under the name of the current service status (e.g. 'Running', 'Stopped' etc.) for 'Global.ServiceStatus.*' telemetry records. The status transition will obtain an accumulation value of '1' unless it is the first measurement of the service since the process started. Depending on <paramref name="recordSubType"/> the measurement is accumulated in either the Global.ServiceStatus.&lt;Name&gt; record (empty string) or Global.ServiceStatus.&lt;RecordSubType&gt;.&lt;Name&gt; in another case.
  /// </summary>
  /// <param name="serviceName">The name of the Windows Service.</param>
  /// <param name="recordSubType">A service category name for differentiated service measurement. If empty the measurement is accumulated for the Name of the Windows Service, otherwise in the sub measurement of the record type for a specific service category.</param>
  public void ServiceStatus(string serviceName, string recordSubType)
  {
   Wrapper.Try(() =>
               {
                Wrapper.Mutex(() =>
                              {
                               MeasureServiceStatus(serviceName, recordSubType);
                              });
               });
  }
 }
}
