using System;
using System.Drawing;
using System.Windows.Forms;
using NLog;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Randloses Hinweisfenster unten rechts über der Taskleiste, mit Titel, Beschreibung und einem
	/// Bereich (extraContentPanel) für die Inhalte der abgeleiteten Fenster. Mehrere offene Hinweise
	/// stapeln sich übereinander (NotificationStack).
	/// </summary>
	public class Notification : Form
	{
		protected static Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly Label _titleLabel;
		private readonly Label _descriptionLabel;
		protected Panel extraContentPanel;
		private Timer _closeTimer;

		/// <summary>
		/// Klick auf Titel oder Beschreibung.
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

			// Der Handle entsteht im UI-Thread, damit Dispatch aus anderen Threads dorthin findet.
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
		/// Führt die Aktion im UI-Thread des Fensters aus.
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
		/// Zeigt den Hinweis und schließt ihn nach seconds Sekunden.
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
