using System;

namespace Tallatix.InternetUpdate.BL.Marketing
{
	public class FeedModifiedEventArgs : EventArgs
	{
		private readonly string _feedName;
		private readonly FEED_ITEM_STATE _state;
		/// <summary>
		/// Gets the name of the modified feed
		/// </summary>
		public string FeedName
		{
			// Empty when the event covers all feeds.
			get { return _feedName; }
		}

		///<summary>
		///Gets the part of the reg-> news ->feeditem type = xml that should be updated
		///</summary>
		public FEED_ITEM_STATE State
		{
			get { return _state; }
		}

		/// <summary>
		/// The state is the combined result of a whole download run.
		/// </summary>
		public FeedModifiedEventArgs(string feedName, FEED_ITEM_STATE state)
		{
			_feedName = feedName;
			_state = state;
		}
	}
}
