namespace Tallatix.InternetUpdate.BL.INet
{
	/// <summary>
	/// Result of the connection check
	/// </summary>
	public enum eConnectionState
	{
		NotConnected,
		ServerStatusOK
	}

	public delegate void ConnectionStateChangedHandler(object sender, ConnectionStateChangedEventArgs e);
}
