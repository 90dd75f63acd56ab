using System;
using System.Windows.Forms;
using Tallatix.InternetUpdate.Properties;
using NLog;

namespace Tallatix.InternetUpdate.Communication
{
	/// <summary>
	/// Invisible window of the running instance. It receives the command line of a further instance
	/// over the channel channelName and passes it on as CommandLineReceived on the UI thread.
	/// </summary>
	public class CommunicationForm : Form
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		public static readonly string channelName = ResourcesEx.ChannelName;

		private CopyData _copyData;

		public event Action<string[]> CommandLineReceived;

		public CommunicationForm()
		{
			ShowInTaskbar = false;
			CreateHandle();
			_copyData = new CopyData();
			_copyData.Channels.Add(channelName);
			_copyData.DataReceived += CopyData_DataReceived;
		}

		private void CopyData_DataReceived(object sender, DataReceivedEventArgs e)
		{
			var args = e.Data as string[];
			if (args == null || IsDisposed)
				return;
			_logger.Info("Kommandozeile empfangen: " + String.Join("---", args));
			BeginInvoke(new Action(() => CommandLineReceived?.Invoke(args)));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _copyData != null)
			{
				_copyData.Dispose();
				_copyData = null;
			}
			base.Dispose(disposing);
		}
	}
}
