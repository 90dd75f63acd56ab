using System;

namespace Tallatix.InternetUpdate.BL.INet
{
	/// <summary>
	/// Class for handling the ConnectionStateChanged Callback for Internet Connections
	/// </summary>
	public class ConnectionStateChangedEventArgs : EventArgs
	{
		private readonly eConnectionState _connectionState;

		/// <summary>
		/// Gets the state connecting to the internet
		/// </summary>
		public eConnectionState ConnectionState
		{
			get { return _connectionState; }
		}

		/// <summary>
		/// Immutable: the state is fixed at construction.
		/// </summary>
		public ConnectionStateChangedEventArgs(eConnectionState connectionState)
		{
			_connectionState = connectionState;
		}
	}
}
