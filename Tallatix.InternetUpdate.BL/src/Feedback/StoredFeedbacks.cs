/*
 * Loads the condensed feedback file once, at construction. The content is split on
 * CondesedFeedbackManager.FeedbackSeparator with empty pieces dropped. The first piece is an XML
 * head holding /Head/PeriodStart, and the remaining pieces are exposed as Feedbacks.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace Tallatix.InternetUpdate.BL.Feedback
{
	public class StoredFeedbacks
	{
		internal const string HeadNode = "Head";
		internal const string PeriodStartNode = "PeriodStart";
		private DateTime _periodStart;
		private readonly string[] _feedbacks;

		public string PeriodStartNodePath
		{
			get { return String.Format("/{0}/{1}", HeadNode, PeriodStartNode); }
		}

		public DateTime PeriodStart
		{
			get { return _periodStart; }
		}

		public string[] Feedbacks
		{
			get { return _feedbacks; }
		}

		public StoredFeedbacks()
		{
			string[] stored = GetStoredFeedbacks();
			// If the file has no non-empty piece, stored[0] throws an IndexOutOfRangeException.
			ReadPeriodStart(stored[0]);

			_feedbacks = stored.Skip(1).ToArray();
		}

		private void ReadPeriodStart(string xml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			var periodStart = doc.SelectSingleNode(PeriodStartNodePath);
			// If the PeriodStart node is missing, PeriodStart stays at default(DateTime).
			if (periodStart != null)
				_periodStart = periodStart.InnerText.ToDateTime();
		}

		private string[] GetStoredFeedbacks() {
			string raw = File.ReadAllText(CondesedFeedbackManager.FeedbackStorageFilePath);
			return raw.Split(new string[] { CondesedFeedbackManager.FeedbackSeparator }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
