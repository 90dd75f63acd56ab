using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using Tallatix.InternetUpdate.BL.INet;
using Tallatix.InternetUpdate.BL.Properties;
using LxInfoService.General;
using System.Collections.Generic;
using NLog;

namespace Tallatix.InternetUpdate.BL.Marketing
{
	/// <summary>
	/// Singleton-style feed registry: feed items are appended by the load methods and only ever
	/// added, never removed, so loading the same directory twice yields duplicate items and
	/// duplicate downloads.
	/// </summary>
	public class FeedManager : IFeedManager
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private readonly System.Collections.Generic.List<IFeedItem> _feedItems;
		private bool _showErrors = true;

		/// <summary>
		/// Gets/sets if error messages are shown when feeds are not found.
		/// <remarks>For testing purpose</remarks>
		/// </summary>
		public bool ShowErrors
		{
			get { return _showErrors; }
			set { _showErrors = value; }
		}

		public FeedManager()
		{
			_feedItems = new System.Collections.Generic.List<IFeedItem>();
		}

		/// <summary>
		/// Created eagerly at type initialization; the public constructor still allows separate
		/// instances with their own item lists.
		/// </summary>
		private static readonly IFeedManager _instance = new FeedManager();

		/// <summary>
		/// Gets the instance of the FeedManager
		/// </summary>
		public static IFeedManager Instance
		{
			get { return _instance; }
		}

		#region IFeedManager Members

		/// <summary>
		/// Invoked when the Feed was modified
		/// </summary>
		public event FeedModifiedHandler FeedModified;

		/// <summary>
		/// Gets the List of all FeedItems
		/// </summary>
		public System.Collections.Generic.List<IFeedItem> FeedItems
		{
			get { return _feedItems; }
		}

		/// <summary>
		/// Raises the <see cref="FeedModified"/> event
		/// </summary>
		/// <param name="e"></param>
		protected void OnFeedModified(FeedModifiedEventArgs e)
		{
			// Copying the delegate into a local before the null check would guard against a
			// handler unsubscribing between the test and the call on another thread.
			if (FeedModified != null)
			{
				FeedModified(this, e);
			}
		}

		/// <summary>
		/// Gets for a specific feed item and the link, which was source for this, a reference to the local file without the file source part
		/// could have this template:
		/// file://GENI_Pruef_Erfolgund.xml.pdf
		/// </summary>
		/// <param name="item"></param>
		/// <param name="link"></param>
		/// <returns></returns>
		public string GetFileMapping(IFeedItem item, string link)
		{
			var mappedFileName = GetMappedFileName(item, link);
			// Falls back to the original link when the cached copy is missing, so callers always
			// get a usable address, never an empty string unless the link itself is empty.
			if (File.Exists(mappedFileName))
			{
				return "file://" + mappedFileName;
			}
			return link;
		}

		#endregion

		#region helper functions of interface

		/// <summary>
		/// show a info/error message during debugging
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="message"></param>
		[Conditional("DEBUG")]
		private static void DebugMessage(IWin32Window parent, string message)
		{
			Error.InfoMessage(parent, message);
		}

		/// <summary>
		/// Some Warning handling
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="formatMessage"></param>
		/// <param name="par"></param>
		private void Warn(IWin32Window parent, string formatMessage, params object[] par)
		{
			// The parent window is not used; warnings only go to the log, never to the user.
			var text = string.Format(formatMessage, par);

			logger.Warn(text);
		}

		/// <summary>
		/// Returns the destination for this node
		/// </summary>
		/// <param name="destNode"></param>
		/// <returns></returns>
		private static string ResolveDestination(XmlNode destNode)
		{
			var result = string.Empty;
			var element = destNode as XmlElement;
			if (element != null)
			{
				// Only the two element names are recognised; any other node yields an empty
				// string, which the caller treats as a missing directory.
				switch (destNode.Name)
				{
					case "Destination":
						result = element.GetAttribute("dir");
						// The placeholder is case sensitive, so only the exact lowercase token is
						// replaced with the common application data folder.
						result = result.Replace("#commonappdata#", System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
						break;

					case "RegistryDestination":
						result = RegUtil.GetRegString(element.InnerText);
						break;
				}
			}
			return result;
		}

		#endregion

		#region Konfiguration

		/// <summary>
		/// First we load the feed information as specified in the NewFeed.conf file, then we generate for each entry of these file a <see cref="FeedItem"/>
		/// </summary>
		/// <param name="parent"></param>
		public bool LoadFeedList(IWin32Window parent)
		{
			string dir;
			try
			{
				// Converts the configuration and registry failures into a false return so the
				// caller can continue without feeds.
				dir = GetDefaultFeedDirectory();
			}
			catch (ApplicationException ex)
			{
				if (ShowErrors)
				{
					Error.InfoMessage(parent, ex.Message);
				}
				return false;
			}
			return LoadFeedListFromDirectory(parent, dir);
		}

		/// <summary>
		/// Loads 'Feed Dateien' aus der Registry stehenden  Verzeichnis geladen(z.B. Colsys.feed).
		/// </summary>
		/// <param name="parent"></param>
		public bool LoadFeedListFromDirectory(IWin32Window parent, string feedPath)
		{
			if (string.IsNullOrEmpty(feedPath))
			{
				return false;
			}
			var result = false;
			try
			{
				//Feed Datei werden immer in der Registry hinterlegt, man kann ein bestimmtes Verzeichnis angeben(in LisaHilfe)
				var feedDir = new DirectoryInfo(feedPath);

				if (!feedDir.Exists)
				{
					Warn(parent, "Das Verzeichnis '{0}', in dem die Feed-Dateien gesucht werden sollen existiert nicht .", feedPath);
					return false;
				}
				// Each file is loaded independently; a faulty file is logged inside
				// LoadFeedInfoFile and does not stop the loop.
				foreach (var feedFile in feedDir.GetFiles("*.feed"))
				{
					logger.Info("lade xml aus" + feedFile.FullName);
					var fileName = feedFile.FullName;
					LoadFeedInfoFile(parent, fileName);
				}
				result = true;
			}
			catch (System.Exception ex)
			{
				logger.Warn(ex.StackTrace);
				ShowErrorMessage(parent, ErrorCode.FeedManagerException, "Fehler beim Laden der Feedliste", ex);
			}
			return result;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="prodId">ProdId with version but without the version seperator, e.g. 'cs161010', 'sa060001'</param>
		public void LoadFeedInfoForProductId(IWin32Window parent, string prodId)
		{
			// Unlike LoadFeedList, this lets the ApplicationException from GetDefaultFeedDirectory
			// reach the caller.
			var dir = GetDefaultFeedDirectory();
			var fileName = Path.Combine(dir, prodId + ".feed");
			LoadFeedInfoFile(parent, fileName);
		}

		/// <summary>
		/// Gets the response date
		/// </summary>
		/// <param name="feedId"></param>
		/// <returns></returns>
		public string GetResponseDate(string feedId)
		{
			var item = FindFeedItemById(feedId);
			if (item == null)
			{
				return string.Empty;
			}
			return item.GetResponseDateForNews();
		}

		private IFeedItem FindFeedItemById(string feedId)
		{
			return _feedItems.Find(item => item.Id == feedId);
		}

		/// <summary>
		/// Load the feedinfo file
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="feedInfoFullName"></param>
		private void LoadFeedInfoFile(IWin32Window parent, string feedInfoFullName)
		{
			//Read Configuration
			//read the FeedFile
			var feedFileAnonymized = TallatixPathAnonymizer.Anonymize(feedInfoFullName);
			try
			{
				var doc = new XmlDocument();
				doc.Load(feedInfoFullName);
				var fileName = Path.GetFileName(feedInfoFullName);
				var configurationNode = doc.DocumentElement;
				if (configurationNode == null) return;
				// Both element kinds are read in document order and treated identically.
				var feedItemList = configurationNode.SelectNodes("LxFeed|LxContextHelp");

				if (feedItemList == null) return;
				foreach (XmlElement nextFeedItem in feedItemList)
				{
					var sourceUrlNode = nextFeedItem.SelectSingleNode("Url");

					if (sourceUrlNode == null)
					{
						var msg = "In der Datei " + feedFileAnonymized + " fehlt der Knoten 'Url'";
						logger.Error(msg);
						// A missing Url aborts the whole file, not just this entry, because this
						// throw is outside the per-entry try and is caught by the outer handler.
						throw new Exception(msg);
					}
					var sourcePath = sourceUrlNode.InnerText;
					// Takes the first RegistryDestination or Destination child in document order;
					// the cast throws if the match is not an element.
					var destNode = (XmlElement)nextFeedItem.SelectSingleNode("RegistryDestination|Destination");
					if (destNode == null)
					{
						var msg = "In der Datei " + feedFileAnonymized + " fehlt der Knoten 'RegistryDestination' bzw. 'Destination'";
						logger.Error(msg);
						throw new Exception(msg);
					}

					logger.Info("Bearbeite Knoten in Feed-Datei '{0}': Knoten-Url:'{1}'", feedFileAnonymized, sourcePath);
					try
					{
						var destBaseDir = ResolveDestination(destNode);
						var destBaseDirAnonymized = TallatixPathAnonymizer.Anonymize(destBaseDir);

						if (string.IsNullOrEmpty(destBaseDir))
						{
							var msg = string.Format("Feeddatei '{1}', Destination-Knoten '{2}', Das Verzeichnis '{0}' existiert nicht.",
													destBaseDirAnonymized, feedFileAnonymized, destNode.OuterXml);
							logger.Warn(msg);
							continue;
						}

						var unzipSubPath = destNode.GetAttribute("extractSubPath");

						// Strips everything up to the last slash or backslash; with no separator
						// LastIndexOfAny returns -1 and the whole path is kept.
						var index = sourcePath.LastIndexOfAny("\\/".ToCharArray());
						var sourceFileName = sourcePath.Substring(index + 1);

						//Config File analog zum Quelldateinamen
						var configFileName = Path.GetFileNameWithoutExtension(sourceFileName) + ".conf";
						var configFullName = Path.Combine(destBaseDir, configFileName);

						// Verzeichnis ggf. anlegen
						if (!Directory.Exists(destBaseDir))
							try
							{
								Directory.CreateDirectory(destBaseDir);
							}
							catch (Exception ex)
							{
								var msg = string.Format("Feeddatei '{1}', Destination-Knoten '{2}', Das Verzeichnis '{0}' konnte nicht erstellt werden: {3}",
														new object[] { destBaseDirAnonymized, feedFileAnonymized, destNode.OuterXml, ex.Message });
								logger.Error(msg);
								// Skips only this entry; later entries in the same file are still
								// processed.
								continue;
							}

						//destination file name = dest-dir + source-file-name
						var fullDestName = Path.Combine(destBaseDir, sourceFileName);
						//now create the FeedItem
						var feedItem = new FeedItem(fileName, sourcePath, fullDestName, configFullName);
						feedItem.ExtractSubPath = unzipSubPath;
						// An absent id attribute gives an empty string, so several items can share
						// the id and FindFeedItemById returns the first.
						feedItem.Id = nextFeedItem.GetAttribute("id");
						_feedItems.Add(feedItem);
					}
					catch (Exception ex)
					{
						//if we get an exception we only skip this entry but do not stop processing of the file
						logger.Error("Fehler beim Bearbeiten der Feed-Datei '{0}': Knoten-Url:'{1}' Fehler:{2}", feedFileAnonymized, sourcePath, ex.Message);
					}
				}
			}
			catch (XmlException xe)
			{
				logger.Error("Fehlerhafte Feedinfodatei '{0}' \n {1}", feedFileAnonymized, xe.Message);
			}
			catch (Exception ex)
			{
				var msg = string.Format("Fehler beim Bearbeiten der FeedInfodatei '{0}':{1}", feedFileAnonymized, ex.Message);
				logger.Error(msg);
			}
		}

		public void ShowErrorMessage(IWin32Window parent, ErrorCode code, string message, Exception ex)
		{
			if (ShowErrors)
			{
				// The message parameter is ignored; the shown text always uses the fixed prefix
				// plus the exception message.
				Error.ShowErrorMessage(parent, code, "Fehler beim Laden der Feedliste: " + ex.Message, ex.StackTrace);
			}
		}

		///<summary>
		/// Checks if the last check for the Blocks&Angles was #hours ago or not
		///</summary>
		///<returns>true if it is necessary to check, otherwise false</returns>
		public bool IsCheckNecessary()
		{
			var lastdate = ConfigManager.Instance.LastSuccessfulBlocksAndAnglesUpdateDate;
			// A last date in the future gives a negative span, which Math.Abs turns into a
			// positive hour count.
			var timespan = DateTime.Now - lastdate;

			int hours;
			try
			{
				// The cast truncates, so 2.9 hours counts as 2 and no check happens yet; the
				// threshold is three whole hours.
				hours = (int)Math.Abs(timespan.TotalHours);
			}
			catch (Exception)
			{
				return true;
			}

			//How many hours ?
			return hours >= 3;
		}

		/// <summary>
		/// Checks the internet for Blocks & Angles
		/// </summary>
		/// <param name="manualMode"></param>
		public void CheckForBlocksAndAngles(IContextMode manualMode)
		{
			logger.Info("CheckForBlocksAndAngles mit forcedSearch = " + manualMode.ManualMode);

			// A manual request bypasses the three-hour throttle.
			if (IsCheckNecessary() || manualMode.ManualMode)
			{
				DownloadFeeds(manualMode);
			}
		}

		/// <summary>
		/// Returns the local file name for the current file item
		/// </summary>
		/// <param name="item">The file item</param>
		/// <param name="link">the source address</param>
		/// <returns></returns>
		public string GetMappedFileName(IFeedItem item, string link)
		{
			if (item == null)
			{
				return string.Empty;
			}

			logger.Info("Getting Mapped File Name: Destination: '{0}', Link '{1}'",
						TallatixPathAnonymizer.Anonymize(item.DestinationPath), link);

			var fileName = PathUtil.GetFileName(link);
			// Without a file name in the link there is nothing to map, so no cache directory is
			// created.
			if (fileName == "")
			{
				return "";
			}
			var directory = Path.GetDirectoryName(item.DestinationPath);
			var cacheDirectory = Path.Combine(directory, "HtmlCache");
			var cacheDirAnonymized = TallatixPathAnonymizer.Anonymize(cacheDirectory);

			logger.Info("Cache Dir = '{0}'", cacheDirAnonymized);

			if (!Directory.Exists(cacheDirectory))
			{
				try
				{
					Directory.CreateDirectory(cacheDirectory);
				}
				catch (Exception ex)
				{
					// Critical exceptions are rethrown; others are logged and the path is still
					// returned even though the directory may not exist.
					if (Error.IsCriticalException(ex))
					{
						throw;
					}
					logger.Error(@"Das Verzeichnis """ + cacheDirAnonymized + @""" konnte nicht angelegt werden. " + ex.Message);
				}
			}
			logger.Info("File Name={0}", fileName);
			var mappedFileName = Path.Combine(cacheDirectory, fileName);
			logger.Info("Mapped file Name={0}", mappedFileName);
			return mappedFileName;
		}

		/// <summary>
		/// unzip file if necessary
		/// </summary>
		public static string CheckUnzipFile(IFeedItem item)
		{
			// The extension test is case sensitive and ordinal-culture dependent, so ".ZIP" is not
			// unpacked.
			if (item.DestinationPath.EndsWith(".zip") && File.Exists(item.DestinationPath))
			{
				try
				{
					//we are going to unzip a file
					var unzipper = new FileUnzipper(null);
					var destDir = Path.GetDirectoryName(item.DestinationPath);
					// An empty ExtractSubPath unpacks directly into the download directory.
					var unzipDest = Path.Combine(destDir, item.ExtractSubPath);
					if (!Directory.Exists(unzipDest))
					{
						Directory.CreateDirectory(unzipDest);
					}
					unzipper.UnzipFile(item.DestinationPath, unzipDest);
					return unzipDest;
				}
				catch (Exception ex)
				{
					// Unpacking failures are logged only; the method then returns an empty string
					// like the no-archive case.
					logger.Warn("Datei {0} konnte nicht entpackt werden: {1}", item.DestinationPath, ex.Message);
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Runs through all known <see cref="FeedItem"/>s and downloads them
		/// </summary>
		internal void DownloadFeeds(IContextMode manualMode)
		{
			logger.Info("Downloading feeditems...");
			// Starts as up to date; any successful download sets it to update available and later
			// items cannot set it back, so one changed feed marks the whole run.
			var feedItemState = FEED_ITEM_STATE.STATE_FEED_UP_TO_DATE;

			//Iterate through all FeedItems
			foreach (var item in _feedItems)
			{
				feedItemState = DownloadFeedItem(item, manualMode, feedItemState);
			}

			//are there any news
			OnFeedModified(new FeedModifiedEventArgs("", feedItemState));
		}

		/// <summary>
		/// Downloads one feed item.
		/// </summary>
		/// <returns>the new feed item state</returns>
		private FEED_ITEM_STATE DownloadFeedItem(IFeedItem item, IContextMode manualMode, FEED_ITEM_STATE feedItemState)
		{
			logger.Info("Bearbeite item '{0}'", item.SourceUrl);
			try
			{
				var url = item.SourceUrl;

				using (var request = LisaWebRequest.Create(url, manualMode))
				{
					//ConditionalGet
					// setze die Header werte für die Abfrage
					//read item file
					var itemDoc = new XmlDocument();
					itemDoc.AppendChild(itemDoc.CreateXmlDeclaration("1.0", "utf-8", null));
					var destinationDisplay = TallatixPathAnonymizer.Anonymize(item.DestinationPath);
					var feedConfigOutFileDisplay = TallatixPathAnonymizer.Anonymize(item.FeedConfigFullName);

					// Conditional headers are only sent when both the content and its config file
					// exist; otherwise a full download is forced.
					if (File.Exists(item.DestinationPath) && File.Exists(item.FeedConfigFullName))
					{
						//load Itemfile because of ConditionalGet
						item.Load(itemDoc);
						var conditionalGet = item.GetOrCreateConditionalElement(itemDoc);
						if (conditionalGet != null)
						{
							var etag = "";
							var etagNode = conditionalGet.SelectSingleNode("ETag");
							if (etagNode != null)
							{
								etag = etagNode.InnerText;
								if (!string.IsNullOrEmpty(etag))
								{
									// An empty stored ETag is not sent, as an empty If-None-Match
									// would not match any entity.
									request.AddHeader("If-None-Match", etag);
								}
							}

							var lastModified = conditionalGet.GetAttribute("LastModifiedGmt");
							if (!string.IsNullOrEmpty(lastModified))
							{
								request.AddHeader("If-Modified-Since", lastModified);
							}

							logger.Info("Conditional Request: Etag {0} Modified Since: {1}", etag, lastModified);
						}
					}

					// Internet Request
					try
					{
						logger.Info("Excecuting request... '{0}'", url);
						request.ExecuteRequest();

						logger.Info("Finished request");
						// save result to file
						request.WriteToFile(item.DestinationPath);

						// if success, write ConditionalGet data

						var lastModifiedResult = request.GetHeader("Last-Modified");
						var etagResult = request.GetHeader("ETag");

						try
						{
							//werte ab in itemDoc
							var config = item.GetOrCreateConditionalElement(itemDoc);
							if (config != null)
							{
								var etagNode = config.SelectSingleNode("ETag");
								if (etagNode == null)
								{
									etagNode = config.AppendChild(itemDoc.CreateElement("ETag"));
								}
								etagNode.InnerText = etagResult;
								config.SetAttribute("LastModifiedGmt", lastModifiedResult);
							}
						}
						catch (XmlException xe)
						{
							if (manualMode.ManualMode)
							{
								Error.ShowErrorMessage(manualMode.Window, ErrorCode.ConditionalGet, "Fehler beim Speichern der ConditionalGet Daten fuer die Feeds", xe.StackTrace);
							}
						}
						catch (Exception)
						{
							var text = string.Format("Fehler beim Speichern von ConditionalGet Datei: '{0}'", feedConfigOutFileDisplay);
							logger.Info(text);
							logger.Info("Fehler beim Speichern von ConditionalGet: Datei '{0}'", feedConfigOutFileDisplay);
						}
						feedItemState = FEED_ITEM_STATE.STATE_UPDATE_AVAILABLE;
						logger.Info("Written to file: {0}", destinationDisplay);

						// A neuer News was downloaded, so reset the 'checkagain' time


						ConfigManager.Instance.LastSuccessfulBlocksAndAnglesUpdateDate = DateTime.Now;

						CheckUnzipFile(item);
					}
					catch (LxWebException webEx)
					{
						switch (webEx.HttpStatusCode)
						{
							case System.Net.HttpStatusCode.NotModified:
								//Nothing happend, no new version
								ConfigManager.Instance.LastSuccessfulBlocksAndAnglesUpdateDate = DateTime.Now;
								// Saves the unchanged validators so the config file stays in step
								// with the content on disk.
								item.SaveConfigFile(manualMode, itemDoc);
								break;

							case System.Net.HttpStatusCode.NotFound:
								logger.Error("Der Server meldete '{0}' wurde nicht gefunden.", url);
								break;

							default:
								if (manualMode.ManualMode)
								{
									var msg = string.Format("Es ist ein Fehler beim Herunterladen der Sperren/Engel von '{0} aufgetreten:", url);
									Error.InfoException(manualMode.Window, msg, webEx);
								}
								break;
						}

						// Returns early so the config file is not saved again below after an error
						// response.
						return feedItemState;
					}

					item.SaveConfigFile(manualMode, itemDoc);
				}
			}
			catch (Exception ex)
			{
				//we get an exception, but we go on processing...
				if (Error.IsCriticalException(ex))
				{
					// Critical exceptions propagate and end the whole download run; all others
					// only skip this item.
					throw;
				}
				logger.Error(ex.Message);
				if (manualMode.ManualMode)
				{
					Error.ShowError(manualMode.Window, "Es ist ein Fehler beim Herunterladen der feeditems aufgetreten: " + ex.Message);
				}
				return feedItemState;
			}
			return feedItemState;
		}

		/// <summary>
		/// loads the registry value for feed dir. This is checked for existence.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="ApplicationException"/>
		public string GetDefaultFeedDirectory()
		{
			var regKeyForFeedDir = ResourcesEx.RegFeedDir;
			if (string.IsNullOrEmpty(regKeyForFeedDir))
			{
				// Raised as ApplicationException because LoadFeedList catches exactly that type.
				throw new ApplicationException("Der Eintrag RegFeedDir wurde nicht in der '.exe.config'-Datei gefunden.");
			}

			//In Win64-Systemen kann es sein, dass das Verzeichnis nicht gefunden wird,
			//obwohl es vorhanden ist - zwar am Standard-Ort, aber im Feature 32-Bit-Ordner.
			//Dieser Wert wäre dann als 64-Bit nicht gültig
			var dir = RegUtil.GetRegString(regKeyForFeedDir);
			if (string.IsNullOrEmpty(dir))
			{
				throw new ApplicationException(string.Format("Der Eintrag '{0}' wurde nicht in der Registry gefunden oder ist leer.", regKeyForFeedDir));
			}
			return dir;
		}

		#endregion
	}
}
