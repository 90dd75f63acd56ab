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
	/// Einstellungsmodus der Update-Suche
	/// </summary>
	public enum UpdateMode
	{
		Automatic,
		Semiautomatic,
		Manual,
		UpdateBlocksAndAngels
	}

	/// <summary>
	/// Konfiguration des Update Managers über der Datei updatemanager-config.xml
	/// (ResourcesEx.ConfigFileSubPath unter CommonApplicationData; Umgebungsvariablen in der Angabe werden aufgelöst).
	/// Fehlt die Datei, wird sie aus der mitgelieferten Vorgabe angelegt. Gespeicherte Werte (Daten, Modus) werden
	/// sofort in die Datei geschrieben.
	/// </summary>
	public class ConfigManager
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private const string DefaultConfigResource = "Tallatix.InternetUpdate.BL.updatemanager-config.xml";
		private const string UpdateManagerRegKey = @"Software\Tallatix\Gemeinsame Dateien\Update Manager";

		/// <summary>
		/// Der statische Start öffnet die Konfigurationsdatei; er wirft LisaException oder IOException.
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
		/// Liest die Konfigurationsdatei (neu) ein und legt sie bei Bedarf aus der Vorgabe an.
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
		/// Gibt die Konfigurationsdatei frei; ein späterer Zugriff liest sie wieder ein.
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
		/// Legt den Webzugriff neu an und übernimmt so die aktuellen Proxy-Einstellungen.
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
		/// Programmtitel für Meldungen
		/// </summary>
		public string LISA
		{
			get { return AppConfigValues.Instance.Lisa; }
		}

		/// <summary>
		/// Ohne Markenzeichen (LisaRunner /Brandless)
		/// </summary>
		public bool BrandLess { get; set; }

		/// <summary>
		/// Produktaktualisierung durch ein Produkt (LisaRunner): alle LDCs, Fehler werden weitergereicht.
		/// </summary>
		public bool ProductUpdateMode { get; set; }

		public UpdateMode UpdateMode
		{
			get { return (UpdateMode)Enum.Parse(typeof(UpdateMode), GetValue("UpdateMode"), true); }
			set { SetValue("UpdateMode", value.ToString()); }
		}

		/// <summary>
		/// Wartezeit auf die Sperren (Mutex, Reader/Writer-Locks) in Millisekunden
		/// </summary>
		public int MutexTimeout
		{
			get { return GetInt("MutexTimeout"); }
		}

		/// <summary>
		/// Abstand bis zur ersten Prüfung nach dem Start in Millisekunden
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
		/// Abstand bis zur nächsten Prüfung nach einer fehlgeschlagenen in Millisekunden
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
		/// Läuft gerade ein Tallatix-Setup (dessen Mutex existiert)?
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
		/// Stage-Server-Test: Registry-Wert "Stage" (ungleich 0) unter dem Schlüssel des Update Managers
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
	/// Webzugriff über die LxWebAccess-Komponente mit den Proxy-Einstellungen des Benutzers.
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
