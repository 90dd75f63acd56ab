namespace Tallatix.InternetUpdate.BL.Marketing
{
	/// <summary>
	/// ENUM of type FEED_ITEM_STATE
	/// </summary>
	public enum FEED_ITEM_STATE
	{
		STATE_FEED_UP_TO_DATE,	/* no new feeds */
		STATE_UPDATE_AVAILABLE	/* at least one feed was newly downloaded */
	}

	public delegate void FeedModifiedHandler(object sender, FeedModifiedEventArgs e);
}
