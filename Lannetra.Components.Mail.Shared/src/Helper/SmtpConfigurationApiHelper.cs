using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Lannetra.Components.Mail.Shared.Helper
{
    /// <summary>
    /// Looks up the SMTP settings of a mail provider (the domain part of an address) in a provider
    /// database that answers in the autoconfig XML format
    /// (clientConfig/emailProvider/outgoingServer). The service address can be replaced by the
    /// per-user value Software\Tallatix\MailClient\smtpConfigurationApiUrl; the provider is
    /// appended to it.
    /// </summary>
    public static class SmtpConfigurationApiHelper
    {
        private const string DefaultServiceUrl = "https://autoconfig.thunderbird.net/v1.1/";

        /// <summary>
        /// found is false when the service has no SMTP server for the provider or cannot be
        /// reached. method is "SSL", "STARTTLS" or "" (no encryption), as the SMTP sender reads it.
        /// </summary>
        public static (bool found, string host, string port, string method, bool isOAuth2) GetConfiguration(string provider)
        {
            try
            {
                string xml;
                using (var client = new WebClient())
                {
                    xml = client.DownloadString(GetServiceUrl() + Uri.EscapeDataString(provider.Trim().ToLowerInvariant()));
                }

                var server = XDocument.Parse(xml).Descendants("outgoingServer")
                    .FirstOrDefault(s => (string)s.Attribute("type") == "smtp");
                if (server == null || string.IsNullOrEmpty((string)server.Element("hostname")))
                    return (false, null, null, null, false);

                var method = (string)server.Element("socketType") switch
                {
                    "SSL" => "SSL",
                    "STARTTLS" => "STARTTLS",
                    _ => ""
                };
                var isOAuth2 = server.Elements("authentication").Any(a => a.Value == "OAuth2");
                return (true, (string)server.Element("hostname"), (string)server.Element("port"), method, isOAuth2);
            }
            catch (Exception)
            {
                return (false, null, null, null, false);
            }
        }

        private static string GetServiceUrl()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Tallatix\MailClient"))
            {
                var url = key?.GetValue("smtpConfigurationApiUrl") as string;
                return string.IsNullOrEmpty(url) ? DefaultServiceUrl : url;
            }
        }
    }
}
