/*
 * Modal error dialog that shows a short user message and a collapsible block of technical details.
 * Callers must set UserError and call SetErrorInfo before ShowError, because ShowError measures
 * the texts those two store. ShowError sizes both text boxes to their content, grows the form to
 * match and opens it modally. OnLoad then runs ToggleDetails, so the dialog opens with the details
 * hidden and the form shrunk by their height.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.General;
using NLog;

namespace Tallatix.InternetUpdate.BL.ErrorHandling
{
	public class ErrorMessage : Form
	{
		private TextBox _labelUserError;
		private Button _buttonClose;
		private Button _buttonDetails;
		private TextBox _labelDetails;
		private string _userError;
		private string _fullDetails;
		private GroupBox _groupBox1;
		private Size _sizeInitialUserError;
		private Size _sizeInitialDetails;
		private ToolTip _toolTip;
		private IContainer components;
	    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		public ErrorMessage()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			Text = AppConfigValues.Instance.Lisa + " - Fehlermeldung";

			// ShowError has just made the details visible, so this first toggle hides them and
			// reduces the height by the details box height after resizing.
			ToggleDetails();

			FormUtil.DefaultOnLoad(this);
		}

		public string UserError
		{
			set
			{
				// The two passes normalise mixed line endings without doubling carriage returns.
				// For example, "a\nb\r\nc" becomes "a\nb\nc" and then "a\r\nb\r\nc", which a
				// multiline TextBox shows as three lines.
				string formattedValue = Regex.Replace(Regex.Replace(value, "\r\n", "\n"), "\n", "\r\n");
				
				_labelUserError.Text = formattedValue;
				_userError = formattedValue;
			}

			get { return _userError; }
		}

		public ErrorCode ErrorCode { get; set; }

		public void SetErrorInfo(ErrorCode errorCode, string details)
		{
			string strOSInfo;
			string strCLRVersion = "unknown";
		    try
		    {
		        strOSInfo = Environment.OSVersion.ToString();
		    }
		    catch (Exception)
		    {
                strOSInfo = "Unknown operating system";
		    }

		    try
		    {
		        strCLRVersion = Environment.Version.ToString();
		    }
		    catch (Exception)
		    {
		    }

			string formattedValue = Regex.Replace(Regex.Replace(details, "\r\n", "\n"), "\n", "\r\n");
			string versionstring =
				FileVersionInfo.GetVersionInfo(GetType().Assembly.Location).ProductVersion;
			// The error number is the enum's integer padded to five digits. For example, code
			// value 42 gives "#00E00042".
			var strErrorInfo = string.Format("Fehler: {0}\r\nFehlernummer: #00E{1:D5}", errorCode, (int)errorCode);
			// The details text stacks the title, the error name and number, the product version,
			// the OS, the CLR version and finally the normalised caller details.
			_fullDetails = AppConfigValues.Instance.Lisa + "\r\n" + strErrorInfo +
				"\r\n Version: " + versionstring + "\r\n" +
				strOSInfo + "\r\n" + "Common Language Runtime:" + strCLRVersion + "\r\n" + formattedValue;
			_labelDetails.Text = _fullDetails;
		}

		public DialogResult ShowError(IWin32Window parent)
		{
			_labelDetails.Visible = true;

			_sizeInitialUserError = _labelUserError.Size;
			_sizeInitialDetails = _labelDetails.Size;

			Rectangle rect = Screen.GetWorkingArea(this);
			// The multiplication and division are done in integers before conversion to float. A
			// working-area height of 1039 gives 4156 / 5 = 831.
			float dialogMaxHeight = rect.Height * 4 / 5;

			Size sizeUserError = MeasureString(_userError, _labelUserError.Width, _labelUserError.Font);
			Size sizeDetails = MeasureString(_fullDetails, _labelDetails.Width, _labelDetails.Font);

			int sumHeights = sizeUserError.Height + sizeDetails.Height;

			// When the combined height exceeds the cap, both boxes are scaled by the same factor.
			// For example, 600 and 400 with a cap of 800 become 480 and 320.
			if (sumHeights > dialogMaxHeight && sumHeights != 0)
			{
				sizeUserError.Height = (int)(sizeUserError.Height*dialogMaxHeight/sumHeights);
				sizeDetails.Height = (int)(sizeDetails.Height*dialogMaxHeight/sumHeights);
			}

			_labelUserError.Size = new Size(_labelUserError.Width, sizeUserError.Height);
			_labelDetails.Size = new Size(_labelDetails.Width, sizeDetails.Height);

			// The form grows by the total change in both boxes' heights, so other controls keep
			// their spacing.
			int diffOldNewHeight = _labelUserError.Height - _sizeInitialUserError.Height;
			diffOldNewHeight += _labelDetails.Height - _sizeInitialDetails.Height;

			// The target position is computed before the form is resized. Resizing moves the
			// bottom-anchored details box, and setting Location afterwards overrides that shift.
			// The result places the box just below the resized user-error box, so a growth from 88
			// to 150 moves it down by 62.
			int shouldBeYPosDetails = _labelDetails.Location.Y;
			shouldBeYPosDetails -= _sizeInitialUserError.Height - _labelUserError.Height;

			Size = new Size(Width, Height + diffOldNewHeight);
			_labelDetails.Location = new Point(_labelDetails.Location.X, shouldBeYPosDetails);

			if (parent != null)
				return ShowDialog(parent);
			return ShowDialog();
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}


		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();

			_labelUserError = new TextBox();
			_buttonDetails = new Button();
			_buttonClose = new Button();
			_labelDetails = new TextBox();
			_groupBox1 = new GroupBox();
			_toolTip = new ToolTip(components);
			SuspendLayout();
			_labelUserError.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_labelUserError.BorderStyle = BorderStyle.None;
			_labelUserError.Location = new Point(8, 8);
			_labelUserError.Multiline = true;
			_labelUserError.Name = "_labelUserError";
			_labelUserError.ReadOnly = true;
			_labelUserError.ScrollBars = ScrollBars.Vertical;
			_labelUserError.Size = new Size(392, 88);
			_labelUserError.TabIndex = 0;
			_labelUserError.Text = "labelUserError";

			_buttonDetails.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_buttonDetails.Location = new Point(8, 208);
			_buttonDetails.Name = "_buttonDetails";
			_buttonDetails.Size = new Size(75, 23);
			_buttonDetails.TabIndex = 1;
			_buttonDetails.Text = "Details <<";
			_buttonDetails.Click += buttonDetails_Click;

			_buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			_buttonClose.Location = new Point(304, 208);
			_buttonClose.Name = "_buttonClose";
			_buttonClose.Size = new Size(96, 23);
			_buttonClose.TabIndex = 2;
			_buttonClose.Text = "S&chließen";
			_buttonClose.Click += buttonClose_Click;

			_labelDetails.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_labelDetails.BorderStyle = BorderStyle.None;
			_labelDetails.Location = new Point(8, 104);
			_labelDetails.Multiline = true;
			_labelDetails.Name = "_labelDetails";
			_labelDetails.ReadOnly = true;
			_labelDetails.ScrollBars = ScrollBars.Vertical;
			_labelDetails.Size = new Size(392, 88);
			_labelDetails.TabIndex = 3;
			_labelDetails.Text = "labelDetails";

			_groupBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_groupBox1.Location = new Point(0, 192);
			_groupBox1.Name = "_groupBox1";
			_groupBox1.Size = new Size(408, 8);
			_groupBox1.TabIndex = 4;
			_groupBox1.TabStop = false;

			_toolTip.AutoPopDelay = 30000;
			_toolTip.InitialDelay = 500;
			_toolTip.ReshowDelay = 100;
			_toolTip.ShowAlways = true;

			AcceptButton = _buttonClose;
			AutoScaleBaseSize = new Size(5, 13);
			ClientSize = new Size(408, 238);
			Controls.Add(_groupBox1);
			Controls.Add(_labelDetails);
			Controls.Add(_labelUserError);
			Controls.Add(_buttonClose);
			Controls.Add(_buttonDetails);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ErrorMessage";
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterScreen;
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		/// <summary>
		/// Measures the text wrapped at maxWidth and rounds both dimensions up to whole pixels. The
		/// temporary Graphics object is disposed right after the measurement.
		/// </summary>
		private Size MeasureString(string str, int maxWidth, Font font)
		{
			Graphics graphics = CreateGraphics();
			SizeF sf = graphics.MeasureString(str, font, maxWidth);
			graphics.Dispose();

			return new Size((int)Math.Ceiling(sf.Width), (int)Math.Ceiling(sf.Height));
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void buttonDetails_Click(object sender, EventArgs e)
		{
			ToggleDetails();
		}

		/// <summary>
		/// Flips the visibility of the details and grows or shrinks the form by the details box's
		/// current height. The button shows "&lt;&lt;" while the details are visible and "&gt;&gt;"
		/// while they are hidden.
		/// </summary>
		private void ToggleDetails()
		{
			_labelDetails.Visible = !_labelDetails.Visible;

			int heightDelta;
			if (_labelDetails.Visible)
			{
				heightDelta = _labelDetails.Height;
				_buttonDetails.Text = "Details <<";
			}
			else
			{
				heightDelta = -_labelDetails.Height;
				_buttonDetails.Text = "Details >>";
			}

			Size = new Size(Width, Height + heightDelta);
		}
	}
}
