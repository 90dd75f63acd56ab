using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using NLog;

namespace Tallatix.InternetUpdate.Communication
{
	/// <summary>
	/// Exchanges objects between processes of the same user over named channels. Instead of
	/// WM_COPYDATA (which Mono lacks), each channel listens on a port of 127.0.0.1;
	/// the port is in a file &lt;process id&gt;.port in the channel folder under LocalApplicationData.
	/// Send sends the object (binary serialized) to all other processes of the channel.
	/// </summary>
	public class CopyData : IDisposable
	{
		public CopyData()
		{
			Channels = new CopyDataChannels(this);
		}

		public CopyDataChannels Channels { get; }

		/// <summary>
		/// Raised on the receiving thread of the channel.
		/// </summary>
		public event DataReceivedEventHandler DataReceived;

		internal void OnDataReceived(DataReceivedEventArgs e)
		{
			DataReceived?.Invoke(this, e);
		}

		public void Dispose()
		{
			Channels.Clear();
		}
	}

	public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);

	public class DataReceivedEventArgs : EventArgs
	{
		public DataReceivedEventArgs(string channelName, object data)
		{
			ChannelName = channelName;
			Data = data;
		}

		public string ChannelName { get; }

		public object Data { get; }
	}

	public class CopyDataChannels
	{
		private readonly CopyData _owner;
		private readonly Dictionary<string, CopyDataChannel> _channels = new Dictionary<string, CopyDataChannel>();

		internal CopyDataChannels(CopyData owner)
		{
			_owner = owner;
		}

		public CopyDataChannel this[string channelName] => _channels[channelName];

		public CopyDataChannel Add(string channelName)
		{
			var channel = new CopyDataChannel(_owner, channelName);
			_channels.Add(channelName, channel);
			return channel;
		}

		public void Remove(string channelName)
		{
			_channels[channelName].Dispose();
			_channels.Remove(channelName);
		}

		internal void Clear()
		{
			foreach (var channel in _channels.Values)
				channel.Dispose();
			_channels.Clear();
		}
	}

	public class CopyDataChannel : IDisposable
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		private readonly CopyData _owner;
		private readonly TcpListener _listener;
		private readonly string _portFile;

		internal CopyDataChannel(CopyData owner, string channelName)
		{
			_owner = owner;
			ChannelName = channelName;
			_listener = new TcpListener(IPAddress.Loopback, 0);
			_listener.Start();
			Directory.CreateDirectory(ChannelFolder);
			_portFile = Path.Combine(ChannelFolder, Process.GetCurrentProcess().Id + "_" + GetHashCode() + ".port");
			File.WriteAllText(_portFile, ((IPEndPoint)_listener.LocalEndpoint).Port.ToString());
			new Thread(Listen) { IsBackground = true, Name = "CopyData " + channelName }.Start();
		}

		public string ChannelName { get; }

		private string ChannelFolder =>
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CopyData", ChannelName);

		/// <summary>
		/// Sends the object to all other members of the channel and waits until each has it.
		/// Returns the number of receivers. Orphaned port files are deleted.
		/// </summary>
		public int Send(object data)
		{
			byte[] bytes;
			using (var ms = new MemoryStream())
			{
				new BinaryFormatter().Serialize(ms, data);
				bytes = ms.ToArray();
			}
			int receivers = 0;
			foreach (var file in Directory.GetFiles(ChannelFolder, "*.port"))
			{
				if (file == _portFile)
					continue;
				try
				{
					using (var client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(file)));
						var stream = client.GetStream();
						var writer = new BinaryWriter(stream);
						writer.Write(bytes.Length);
						writer.Write(bytes);
						writer.Flush();
						// Acknowledgement: the receiver has read all of the data.
						stream.ReadByte();
						receivers++;
					}
				}
				catch (Exception e) when (e is SocketException || e is IOException)
				{
					_logger.Info("Kanal " + ChannelName + ": " + file + " antwortet nicht (" + e.Message + "), wird entfernt");
					File.Delete(file);
				}
			}
			return receivers;
		}

		private void Listen()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = _listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					// Listener stopped (Dispose)
					return;
				}
				try
				{
					using (client)
					{
						var stream = client.GetStream();
						var reader = new BinaryReader(stream);
						byte[] bytes = reader.ReadBytes(reader.ReadInt32());
						object data = new BinaryFormatter().Deserialize(new MemoryStream(bytes));
						stream.WriteByte(1);
						_owner.OnDataReceived(new DataReceivedEventArgs(ChannelName, data));
					}
				}
				catch (Exception e)
				{
					_logger.Error(e, "Kanal " + ChannelName + ": Empfang fehlgeschlagen");
				}
			}
		}

		public void Dispose()
		{
			_listener.Stop();
			try
			{
				File.Delete(_portFile);
			}
			catch (Exception)
			{
			}
		}
	}
}
