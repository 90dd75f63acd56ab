using System;
using System.IO;
using System.Xml;
using Tallatix.InternetUpdate.BL.ErrorHandling;

namespace Tallatix.InternetUpdate.BL.Marketing {
  /// <summary>
  /// Represents an item in the configuration file.
  /// The configuration file contains entries of the form
  ///  
  ///   <ConditionalGet Url="..." />
  ///  
  /// Each such entry is represented by instance of this class.
  /// 
  /// Attributes in the config file will be created as necessary
  /// by the feed items in the feed item collection
  /// </summary>
  internal class FeedItem : IFeedItem {
    #region Properties
    /// <summary>
    /// name of the entry, such as "Feed1"
    /// </summary>
    public string Name { get; private set; }
    /// <summary>
    /// Destrination path of the feed file
    /// </summary>
    public string DestinationPath { get; private set; }
    /// <summary>
    /// The url to location lf the server that stores the feed file
    /// </summary>
    public string SourceUrl { get; private set; }
    /// <summary>
    /// Content retrieved from Lxweb that must be sent next time the feed with this entry is updated
    /// </summary>
    public string ServerDate { get; set; }
    public XmlDocument FeedContent { get; set; }
    /// <summary>
    /// Feed configuration file that contains this entry
    /// </summary>
    public string FeedConfigFullName { get; private set; }

    public string Id { get; set; }

    public string ExtractSubPath { get; set; }
    #endregion

    /// <summary>
    /// ServerDate starts as an empty string, not null. FeedContent starts as an empty document.
    /// </summary>
    public FeedItem(string name, string url, string destination, string feedConfigFullName) {
      Name = name;
      SourceUrl = url;
      DestinationPath = destination;
      ServerDate = "";
      FeedContent = new XmlDocument();
      FeedConfigFullName = feedConfigFullName;
    }

    public XmlElement GetOrCreateConditionalElement(XmlDocument feedConfigDocument) {
      var configNode = feedConfigDocument.SelectSingleNode("/config");
      // Creates the root when the document has none, for example after Load found no file.
      if (configNode == null) {
        configNode = feedConfigDocument.CreateElement("config");
        feedConfigDocument.AppendChild(configNode);
      }

      // find element of ConditionalGet
      var xpath = string.Format("ConditionalGet[@Url = '{0}']", SourceUrl);
      // SourceUrl is placed between single quotes in the XPath, so it must not contain an
      // apostrophe. It matches only an element whose Url attribute is exactly equal.
      var conditionalElement = (XmlElement) configNode.SelectSingleNode(xpath);
      if (conditionalElement == null) {
        // The new element exists only in memory until SaveConfigFile writes the document.
        conditionalElement = (XmlElement) configNode.AppendChild(feedConfigDocument.CreateElement("ConditionalGet"));
        conditionalElement.SetAttribute("Url", SourceUrl);
      }

      return conditionalElement;
    }

    public string GetResponseDateForNews() {
      var feedConfigDocument = new XmlDocument();
      Load(feedConfigDocument);
      var conditionalElement = GetOrCreateConditionalElement(feedConfigDocument);
      // GetAttribute returns an empty string when ServerDate is absent, so an unknown date is ""
      // and not null. This method never saves the document.
      return conditionalElement.GetAttribute("ServerDate");
    }

    /// <summary>
    /// Speichern der Konfigurationsdatei.
    /// \remark Divers: Bei einer Fehlerbehandlung folgt die Frage, warum mit dem Fehler ein Datenverlust einhergehen könnte:
    /// Beim Speichern der Konfigurationsdatei geht mit einem Anzeigeproblem anbei derzeit auch die Abfrage des ServerDate einher. 
    /// Damit würde beim nächsten Versuch der ganze List/History-Inhalt - ein Verarbeitungsverlust nach sich ziehen. 
    /// </summary>
    public void SaveConfigFile(IContextMode manualMode, XmlDocument feedConfigDocument) {
      try {
        feedConfigDocument.Save(FeedConfigFullName);
      } catch (Exception ex) {
        // Outside manual mode a failed save is dropped silently, and the file on disk keeps its
        // previous ServerDate values.
        if (manualMode.ManualMode) {
          var message = $"Fehler beim Speichern der Datei {FeedConfigFullName}. ";
          Error.InfoException(manualMode.Window, message, ex);
        }
      }
    }

    /// <summary>
    /// Read the configuration file of the feed
    /// </summary>
    /// <param name="feedConfigDocument"></param>
    public void Load(XmlDocument feedConfigDocument) {
      try {
        feedConfigDocument.Load(FeedConfigFullName);
      }
      catch (Exception) {
        try {
          // A missing or unreadable file is deleted so that a later save replaces it. Delete
          // errors are ignored, and the caller goes on with whatever the document holds.
          File.Delete(FeedConfigFullName);
        }
        catch (Exception ) {
        }
      }
    }
  }
}
