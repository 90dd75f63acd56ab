using System;
using System.Drawing;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.General;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Update window: the pages Herunterladen, Installieren and Bericht above the UpdateControl, with the
	/// buttons to download and install the selected updates. Del resets the selected entry.
	/// </summary>
	public class UpdateForm : Form
	{
		private readonly TabControl _pages = new TabControl();
		private readonly UpdateControl _updateControl = new UpdateControl();
		private readonly Button _buttonDownload = new Button();
		private readonly Button _buttonInstall = new Button();
		private readonly Button _buttonClose = new Button();

		public UpdateForm()
		{
			Text = ConfigManager.Instance.LISA + " - Updates";
			ClientSize = new Size(660, 470);
			StartPosition = FormStartPosition.CenterScreen;

			_pages.Dock = DockStyle.Top;
			_pages.Height = 24;
			_pages.TabPages.Add("Herunterladen");
			_pages.TabPages.Add("Installieren");
			_pages.TabPages.Add("Bericht");
			_pages.SelectedIndexChanged += (sender, e) => ShowPage(_pages.SelectedIndex);

			_updateControl.Location = new Point(4, 28);
			_updateControl.Size = new Size(652, 400);
			_updateControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			_buttonDownload.Text = "&Herunterladen";
			_buttonInstall.Text = "&Installieren";
			_buttonClose.Text = "S&chließen";
			foreach (var button in new[] { _buttonDownload, _buttonInstall, _buttonClose })
			{
				button.Size = new Size(110, 25);
				button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			}
			_buttonDownload.Location = new Point(430, 437);
			_buttonInstall.Location = _buttonDownload.Location;
			_buttonClose.Location = new Point(546, 437);
			_buttonDownload.Click += (sender, e) => _updateControl.DownloadSelectedItems();
			_buttonInstall.Click += (sender, e) => _updateControl.InstallSelectedItems();
			_buttonClose.Click += (sender, e) => Close();
			CancelButton = _buttonClose;

			Controls.Add(_updateControl);
			Controls.Add(_pages);
			Controls.Add(_buttonDownload);
			Controls.Add(_buttonInstall);
			Controls.Add(_buttonClose);
			ShowPage(0);
		}

		/// <summary>
		/// Connects the window to the DownloadManager and selects the page where there is something to do.
		/// </summary>
		public void Init()
		{
			_updateControl.Init(ConfigManager.Instance.DownloadManager);
			SelectPage((int)_updateControl.GetPreferredPage());
		}

		/// <summary>
		/// Page 0 Herunterladen, 1 Installieren, 2 Bericht (UpdatePage)
		/// </summary>
		public void SelectPage(int page)
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() => SelectPage(page)));
				return;
			}
			if (_pages.SelectedIndex == page)
			{
				ShowPage(page);
			}
			_pages.SelectedIndex = page;
		}

		private void ShowPage(int page)
		{
			_updateControl.SetPage(page);
			_buttonDownload.Visible = page == (int)UpdatePage.Download;
			_buttonInstall.Visible = page == (int)UpdatePage.Install;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			FormUtil.DefaultOnLoad(this);
		}
	}
}
