using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Tallatix.InternetUpdate.BL.ErrorHandling;

namespace Tallatix.InternetUpdate.BL.Marketing
{
	/// <summary>
	/// Downloads the feeds (blocks and angels, context help) (see FeedManager).
	/// </summary>
	public interface IFeedManager
	{
		event FeedModifiedHandler FeedModified;

		bool ShowErrors { get; set; }
		List<IFeedItem> FeedItems { get; }

		string GetFileMapping(IFeedItem item, string link);
		bool LoadFeedList(IWin32Window parent);
		bool LoadFeedListFromDirectory(IWin32Window parent, string feedPath);
		void LoadFeedInfoForProductId(IWin32Window parent, string prodId);
		string GetResponseDate(string feedId);
		void ShowErrorMessage(IWin32Window parent, ErrorCode code, string message, Exception ex);
		bool IsCheckNecessary();
		void CheckForBlocksAndAngles(IContextMode manualMode);
		string GetMappedFileName(IFeedItem item, string link);
		string GetDefaultFeedDirectory();
	}

	/// <summary>
	/// A feed from a .feed file (see FeedItem).
	/// </summary>
	public interface IFeedItem
	{
		string Name { get; }
		string DestinationPath { get; }
		string SourceUrl { get; }
		string ServerDate { get; set; }
		XmlDocument FeedContent { get; set; }
		string FeedConfigFullName { get; }
		string Id { get; set; }
		string ExtractSubPath { get; set; }

		XmlElement GetOrCreateConditionalElement(XmlDocument feedConfigDocument);
		string GetResponseDateForNews();
		void SaveConfigFile(IContextMode manualMode, XmlDocument feedConfigDocument);
		void Load(XmlDocument feedConfigDocument);
	}
}
