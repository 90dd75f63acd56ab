/*
 * Shows a notification whose extra panel holds one button per ButtonDefinition and, above them, a
 * checkbox bound to the shared ConfigManager shutdown flag. The buttons and the checkbox are built
 * in OnLoad, not in the constructor. Each button first runs its definition's handler and then
 * closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL.Configuration;

namespace Tallatix.InternetUpdate
{
    public class ButtonNotification : Notification
    {
        #region MEMBERS
        private IContainer components;

        private ButtonDefinition[] Buttons { get; set; }

        /// <summary>
        /// Reads and writes the ConfigManager singleton, so the choice outlives this form and is
        /// seen by any code reading ShutdownOnComplete.
        /// </summary>
        public bool ShutdownAfterInstallation
        {
            get { return ConfigManager.Instance.ShutdownOnComplete; }
            set { ConfigManager.Instance.ShutdownOnComplete = value; }
        }
        /// <summary>
        /// Assigned only in the constructor, where it is set to true, so the checkbox is always
        /// added and the buttons start 30 px down.
        /// </summary>
        public bool ShowShutdownCheckbox { get; }

        #endregion

        #region METHODS
        public ButtonNotification(params ButtonDefinition[] buttons)
        {
            InitializeComponent();
            Buttons = buttons;
            ShowShutdownCheckbox = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            int left = 0;
            int top = ShowShutdownCheckbox ? 30 : 0;
            int margin = 5;
            int totalWidth = 0;

            foreach (var buttonDefinition in Buttons)
            {
                Button button = buttonDefinition.GetButton();
                // The panel width minus the 5 px margin is split evenly; for example, a 305 px
                // panel with 3 buttons gives each button 100 px.
                button.Width = (extraContentPanel.Width - margin) / Buttons.Length;
                button.Location = new Point(left, top);
                // foreach gives each iteration its own buttonDefinition, so every lambda calls its
                // own handler with the form as sender. The Close handler is added second, so it
                // runs after that handler.
                button.Click += (s, a) => buttonDefinition.Click(this, a);
                button.Click += (s, a) => Close();

                // totalWidth adds each width plus both margins and later sizes the checkbox. left
                // comes from the actual right edge plus the right margin, so the next button
                // starts after the gap.
                totalWidth += button.Width + button.Margin.Horizontal;
                left = button.Right + button.Margin.Right;

                extraContentPanel.Controls.Add(button);
            }

            if (ShowShutdownCheckbox)
            {
                CheckBox checkbox = new CheckBox();
                checkbox.Width = totalWidth;
                checkbox.Checked = false;
                checkbox.Text = "Nach Installation herunterfahren";
                checkbox.Location = new Point(3, 0);

                // Starts from the stored flag and writes every change straight back to
                // ConfigManager.
                checkbox.Checked = ShutdownAfterInstallation;
                checkbox.CheckStateChanged += (sender, args) =>
                {
                    ShutdownAfterInstallation = checkbox.Checked;
                };

                extraContentPanel.Controls.Add(checkbox);
            }

            // The controls are added before base.OnLoad raises Load, so Load subscribers already
            // see them.
            base.OnLoad(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ButtonNotification
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(336, 155);
            this.Name = "ButtonNotification";
            this.Text = "ButtonNotification";
            this.ResumeLayout(false);
        }

        #endregion

        public class ButtonDefinition
        {
            public string Label { get; private set; }

            public EventHandler Click { get; set; }

            public ButtonDefinition(string label, EventHandler onclick)
            {
                Label = label;
                Click = onclick;
            }

            public Button GetButton()
            {
                return new Button { Text = Label, AutoSize = true };
            }
        }
    }
}
