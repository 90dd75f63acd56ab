using System;
using System.Drawing;
using System.Windows.Forms;
using NLog;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Borderless notification window at the bottom right above the taskbar, with title, description
	/// and an area (extraContentPanel) for the contents of derived windows. Several open
	/// notifications stack above each other (NotificationStack).
	/// </summary>
	public class Notification : Form
	{
		protected static Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly Label _titleLabel;
		private readonly Label _descriptionLabel;
		protected Panel extraContentPanel;
		private Timer _closeTimer;

		/// <summary>
		/// Click on the title or the description.
		/// </summary>
		public event EventHandler ContentClicked;

		public Notification()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			TopMost = true;
			BackColor = Color.White;
			Padding = new Padding(8);
			ClientSize = new Size(336, 100);

			extraContentPanel = new Panel { Dock = DockStyle.Bottom, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
			_descriptionLabel = new Label { Dock = DockStyle.Fill };
			_titleLabel = new Label { Dock = DockStyle.Top, Height = 20, Font = new Font(Font, FontStyle.Bold) };
			_titleLabel.Click += (s, e) => ContentClicked?.Invoke(this, e);
			_descriptionLabel.Click += (s, e) => ContentClicked?.Invoke(this, e);
			Controls.Add(_descriptionLabel);
			Controls.Add(extraContentPanel);
			Controls.Add(_titleLabel);

			// The handle is created on the UI thread, so Dispatch from other threads finds its way there.
			CreateHandle();
		}

		public string Title
		{
			get => _titleLabel.Text;
			set => _titleLabel.Text = value;
		}

		public string Description
		{
			get => _descriptionLabel.Text;
			set => _descriptionLabel.Text = value;
		}

		/// <summary>
		/// Runs the action on the window's UI thread.
		/// </summary>
		protected void Dispatch(Action action)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke(action);
			else
				action();
		}

		/// <summary>
		/// Shows the notification and closes it after the given seconds.
		/// </summary>
		public void Show(int seconds)
		{
			Dispatch(() =>
			{
				base.Show();
				_closeTimer?.Dispose();
				_closeTimer = new Timer { Interval = (int)Math.Min(int.MaxValue, seconds * 1000L) };
				_closeTimer.Tick += (s, e) =>
				{
					_closeTimer.Stop();
					Close();
				};
				_closeTimer.Start();
			});
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// tall enough for the whole description, one pixel more: Mono draws no line that exactly
			// fills the label
			int missing = _descriptionLabel.GetPreferredSize(new Size(_descriptionLabel.Width, 0)).Height + 1 - _descriptionLabel.Height;
			if (missing > 0)
				Height += missing;
			Location = NotificationStack.NextLocation(this);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			using (var pen = new Pen(OsStyle.BorderColor))
				e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			_closeTimer?.Dispose();
			_closeTimer = null;
			base.OnFormClosed(e);
		}
	}
}
