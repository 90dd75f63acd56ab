namespace Tallatix.InternetUpdate.BL.Marketing
{
	/// <summary>
	/// ENUM des Typs FEED_ITEM_STATE
	/// </summary>
	public enum FEED_ITEM_STATE
	{
		STATE_FEED_UP_TO_DATE,	/* keine neuen Feeds */
		STATE_UPDATE_AVAILABLE	/* mindestens ein Feed wurde neu geladen */
	}

	public delegate void FeedModifiedHandler(object sender, FeedModifiedEventArgs e);
}
