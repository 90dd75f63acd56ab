using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Tallatix.Components.LxWebAccess;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using Tallatix.InternetUpdate.BL.INet;
using Tallatix.InternetUpdate.BL.Properties;
using NLog;

namespace Tallatix.InternetUpdate.BL.Configuration
{
	/// <summary>
	/// Setting mode of the update search
	/// </summary>
	public enum UpdateMode
	{
		Automatic,
		Semiautomatic,
		Manual,
		UpdateBlocksAndAngels
	}

	/// <summary>
	/// Configuration of the Update Manager from the file updatemanager-config.xml
	/// (ResourcesEx.ConfigFileSubPath under CommonApplicationData; environment variables in the path are expanded).
	/// If the file is missing, it is created from the shipped default. Stored values (dates, mode) are
	/// written to the file at once.
	/// </summary>
	public class ConfigManager
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private const string DefaultConfigResource = "Tallatix.InternetUpdate.BL.updatemanager-config.xml";
		private const string UpdateManagerRegKey = @"Software\Tallatix\Gemeinsame Dateien\Update Manager";

		/// <summary>
		/// The static initialization opens the configuration file; it throws LisaException or IOException.
		/// </summary>
		private static readonly ConfigManager _instance = new ConfigManager();

		private readonly object _lock = new object();
		private readonly string _configFilePath;
		private readonly XmlDocument _defaults = new XmlDocument();
		private XmlDocument _config;
		private WebAccess _webAccess;
		private readonly IInternetAccess _internetAccess = new TallatixInternetAccess();

		public static ConfigManager Instance
		{
			get { return _instance; }
		}

		private ConfigManager()
		{
			using (var stream = typeof(ConfigManager).Assembly.GetManifestResourceStream(DefaultConfigResource))
			{
				_defaults.Load(stream);
			}
			_configFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				Environment.ExpandEnvironmentVariables(ResourcesEx.ConfigFileSubPath));
			OpenConfigFile();
		}

		public string ConfigFilePath
		{
			get { return _configFilePath; }
		}

		/// <summary>
		/// (Re)reads the configuration file and creates it from the default if needed.
		/// </summary>
		public void OpenConfigFile()
		{
			lock (_lock)
			{
				try
				{
					if (!File.Exists(_configFilePath))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(_configFilePath));
						_defaults.Save(_configFilePath);
						Logger.Info("Konfigurationsdatei '{0}' aus der Vorgabe angelegt", _configFilePath);
					}
					var doc = new XmlDocument();
					doc.Load(_configFilePath);
					_config = doc;
				}
				catch (UnauthorizedAccessException e)
				{
					throw new LisaException("Die Konfigurationsdatei '" + _configFilePath + "' kann nicht geöffnet werden.", e);
				}
				catch (XmlException e)
				{
					throw new LisaException("Die Konfigurationsdatei '" + _configFilePath + "' ist fehlerhaft.", e);
				}
			}
		}

		/// <summary>
		/// Releases the configuration file; a later access reads it again.
		/// </summary>
		public void CloseXml()
		{
			lock (_lock)
			{
				_config = null;
			}
		}

		private string GetValue(string name)
		{
			lock (_lock)
			{
				if (_config == null)
				{
					OpenConfigFile();
				}
				var node = _config.DocumentElement.SelectSingleNode(name) ?? _defaults.DocumentElement.SelectSingleNode(name);
				return node?.InnerText ?? string.Empty;
			}
		}

		private void SetValue(string name, string value)
		{
			lock (_lock)
			{
				if (_config == null)
				{
					OpenConfigFile();
				}
				var node = _config.DocumentElement.SelectSingleNode(name) ?? _config.DocumentElement.AppendChild(_config.CreateElement(name));
				node.InnerText = value;
				_config.Save(_configFilePath);
			}
		}

		private int GetInt(string name)
		{
			return int.Parse(GetValue(name), CultureInfo.InvariantCulture);
		}

		private bool GetBool(string name)
		{
			return bool.Parse(GetValue(name));
		}

		private DateTime GetDate(string name)
		{
			var text = GetValue(name);
			return string.IsNullOrEmpty(text) ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		private void SetDate(string name, DateTime value)
		{
			SetValue(name, value.ToString("o", CultureInfo.InvariantCulture));
		}

		#region Web

		public WebAccess WebAccess
		{
			get { return _webAccess; }
		}

		public IInternetAccess InternetAccess
		{
			get { return _internetAccess; }
		}

		/// <summary>
		/// Creates the web access anew, so it picks up the current proxy settings.
		/// </summary>
		public void CreateWebAccess()
		{
			ReleaseWebProxy();
			_webAccess = new WebAccess();
		}

		public void ReleaseWebProxy()
		{
			_webAccess?.Dispose();
			_webAccess = null;
		}

		#endregion

		#region Einstellungen

		/// <summary>
		/// Program title for messages
		/// </summary>
		public string LISA
		{
			get { return AppConfigValues.Instance.Lisa; }
		}

		/// <summary>
		/// Without branding (LisaRunner /Brandless)
		/// </summary>
		public bool BrandLess { get; set; }

		/// <summary>
		/// Product update started by a product (LisaRunner): all LDCs, errors are passed on.
		/// </summary>
		public bool ProductUpdateMode { get; set; }

		public UpdateMode UpdateMode
		{
			get { return (UpdateMode)Enum.Parse(typeof(UpdateMode), GetValue("UpdateMode"), true); }
			set { SetValue("UpdateMode", value.ToString()); }
		}

		/// <summary>
		/// Timeout for the locks (mutex, reader/writer locks) in milliseconds
		/// </summary>
		public int MutexTimeout
		{
			get { return GetInt("MutexTimeout"); }
		}

		/// <summary>
		/// Delay before the first check after start in milliseconds
		/// </summary>
		public int GetConnectIntervall()
		{
			return GetInt("ConnectIntervall");
		}

		public bool GetUseRandomValues()
		{
			return GetBool("UseRandomValues");
		}

		/// <summary>
		/// Delay before the next check after a failed one in milliseconds
		/// </summary>
		public int GetCheckAfterTime()
		{
			return GetInt("CheckAfterTime");
		}

		public void SetLastSuccessfulCheckDate(DateTime date)
		{
			SetDate("LastSuccessfulCheckDate", date);
		}

		public DateTime LastSuccessfulBlocksAndAnglesUpdateDate
		{
			get { return GetDate("LastSuccessfulBlocksAndAnglesUpdateDate"); }
			set { SetDate("LastSuccessfulBlocksAndAnglesUpdateDate", value); }
		}

		public DateTime LastPopupDate
		{
			get { return GetDate("LastPopupDate"); }
			set { SetDate("LastPopupDate", value); }
		}

		public bool ShutdownOnComplete
		{
			get { return GetBool("ShutdownOnComplete"); }
			set { SetValue("ShutdownOnComplete", value.ToString()); }
		}

		public double WaitForExitSeconds
		{
			get { return double.Parse(GetValue("WaitForExitSeconds"), CultureInfo.InvariantCulture); }
		}

		public bool IsAlwaysShowProgressNotification
		{
			get { return GetBool("AlwaysShowProgressNotification"); }
		}

		public bool DiagnosticsMode
		{
			get { return GetBool("DiagnosticsMode"); }
		}

		/// <summary>
		/// Is a Tallatix setup running right now (its mutex exists)?
		/// </summary>
		public bool IsTallatixSetupRunning
		{
			get
			{
				Mutex setupMutex;
				if (Mutex.TryOpenExisting(ResourcesEx.SetupMutexName, out setupMutex))
				{
					setupMutex.Dispose();
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Stage server test: registry value "Stage" (non-zero) under the Update Manager key
		/// </summary>
		public bool IsTestMode
		{
			get
			{
				using (var key = Registry.LocalMachine.OpenSubKey(UpdateManagerRegKey))
				{
					return key != null && Convert.ToInt32(key.GetValue("Stage", 0)) != 0;
				}
			}
		}

		public string GetUpdateComponents()
		{
			return Resources.UpdateComponents;
		}

		public IDownloadManager DownloadManager
		{
			get { return BL.DownloadManager.Instance; }
		}

		#endregion
	}

	/// <summary>
	/// Web access through the LxWebAccess component with the user's proxy settings.
	/// </summary>
	public class WebAccess : IDisposable
	{
		private readonly LxWebAccess _webAccess = new LxWebAccess();
		private readonly LxWebSession _session;

		public WebAccess()
		{
			_session = _webAccess.CreateSession(IntPtr.Zero, CreateSessionFlags.UseDefaultProxyConnection);
		}

		public ILxWebRequest GetRequest(IContextMode manualMode, string url)
		{
			return _session.CreateWebRequest(url, "GET");
		}

		public void Dispose()
		{
			_session.Dispose();
			_webAccess.Dispose();
		}
	}
}
