using System.Net;
using System.Text;
using System.Threading.Tasks;
using Lannetra.Components.Mail.Shared.Helper;
using Microsoft.Win32;
using Xunit;

namespace Tests.MailShared
{
    public class SmtpConfigurationApiHelperTests
    {
        private const string Config = @"<?xml version=""1.0""?>
<clientConfig version=""1.1""><emailProvider id=""example.org"">
  <incomingServer type=""imap""><hostname>imap.example.org</hostname><port>993</port><socketType>SSL</socketType></incomingServer>
  <outgoingServer type=""smtp""><hostname>smtp.example.org</hostname><port>587</port><socketType>STARTTLS</socketType>
    <authentication>OAuth2</authentication><authentication>password-cleartext</authentication></outgoingServer>
</emailProvider></clientConfig>";

        [Fact]
        public async Task ReadsTheSmtpServerOfAProviderFromTheConfiguredService()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:17101/autoconfig/");
            listener.Start();
            var server = Task.Run(() =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = listener.GetContext();
                    var known = context.Request.Url.AbsolutePath == "/autoconfig/example.org";
                    context.Response.StatusCode = known ? 200 : 404;
                    var body = Encoding.UTF8.GetBytes(known ? Config : "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            var key = Registry.CurrentUser.CreateSubKey(@"Software\Tallatix\MailClient");
            try
            {
                key.SetValue("smtpConfigurationApiUrl", "http://127.0.0.1:17101/autoconfig/");

                Assert.Equal((true, "smtp.example.org", "587", "STARTTLS", true), SmtpConfigurationApiHelper.GetConfiguration("Example.org"));
                Assert.False(SmtpConfigurationApiHelper.GetConfiguration("unknown.example").found);
                await server;
            }
            finally
            {
                key.DeleteValue("smtpConfigurationApiUrl", false);
                key.Dispose();
                listener.Close();
            }
        }
    }
}
