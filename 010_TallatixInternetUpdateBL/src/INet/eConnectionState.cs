namespace Tallatix.InternetUpdate.BL.INet
{
	/// <summary>
	/// Ergebnis der Verbindungsprüfung
	/// </summary>
	public enum eConnectionState
	{
		NotConnected,
		ServerStatusOK
	}

	public delegate void ConnectionStateChangedHandler(object sender, ConnectionStateChangedEventArgs e);
}
