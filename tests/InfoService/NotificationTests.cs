using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Tallatix.InternetUpdate;
using Tallatix.InternetUpdate.BL.Configuration;
using Xunit;

namespace Tests.InfoService
{
    [Collection("InfoService")]
    public class NotificationTests
    {
        [Fact]
        public void PopupCheckbox_SwitchesTheShutdownTheInstallationReads()
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var popup = new ButtonNotification(new ButtonNotification.ButtonDefinition("OK", (s, e) => { })))
                    {
                        popup.Show();
                        var checkbox = popup.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<CheckBox>().Single();
                        checkbox.CheckState = CheckState.Checked; // as a click does
                        Assert.True(ConfigManager.Instance.ShutdownOnComplete);
                        checkbox.CheckState = CheckState.Unchecked;
                        Assert.False(ConfigManager.Instance.ShutdownOnComplete);
                        popup.Close();
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
            Assert.Null(error);
        }
    }
}
