/*
 * Chooses and opens a mail connector (Outlook, Simple MAPI, Thunderbird 64, SMTP, Microsoft Graph
 * or MSG export) and builds mail objects for COM callers. The constructors fix
 * _selectedConnectionTarget, and a PrefereSmtp registry option can override it. SendDirect gets a
 * connector from GetConnectorForSendDirect, validates and sends or displays the mail, then
 * disposes the connector. GetDefaultConnetorAndLogin walks a fallback chain that ends in an
 * optional Graph dialog or a MailException. A failed Outlook connect sets _outlookUnconfigured and
 * _lastOutlookConnect, which make later calls skip Outlook for five minutes and change the final
 * error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lannetra.Components.Mail;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.MailOld.Export;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Helper;
using Lannetra.Components.MailOld.Interfaces;
using Lannetra.Components.MailOld.MicrosoftGraph;
using Lannetra.Components.MailOld.Outlook;
using Lannetra.Components.MailOld.Smtp;
using Lannetra.Components.MailOld.SimpleMapi;
using Lannetra.Components.MailOld.Tb64;
using Lannetra.Components.MailOld.UserInterface;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.Components.Telemetry;
using Lannetra.Components.Telemetry.COM;
using Microsoft.Win32;
namespace Lannetra.Components.MailOld
{
    // Exposed to COM with a fixed GUID and ProgId and no generated class interface, so COM clients
    // reach it through IMailFactory.
    [ComVisible(true)]
    [Guid("1A6AE64F-516B-4FD3-8E3E-1C035F9AD175")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Lannetra.Components.LxMailCom100.Mail.MailFactory")]
#pragma warning disable 0618
    public class MailFactory : IMailFactory   
#pragma warning restore 0618
    {
        /// <summary>
        /// While this is false, an exception from the Outlook connector goes straight to the Graph
        /// prompt or a MailException and is not retried through Simple MAPI.
        /// </summary>
        private static readonly bool AllowOutlookMapiFailback = false; /*Indicates if the Outlook connection thouw an exception should be retried with MAPI*/

        private static readonly Logger ValvavelLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only ever set to true, by OpenOutlook when no Outlook connector could be created. It
        /// makes IsOutlookUsedAsDefault skip Outlook for five minutes, and it makes
        /// GetDefaultConnetorAndLogin throw "not configured" once its chain runs out.
        /// </summary>
        private bool _outlookUnconfigured;
        private MailConnectionTarget _selectedConnectionTarget;
        /// <summary>
        /// Time of the last failed Outlook connect. IsOutlookUsedAsDefault only reads it while
        /// _outlookUnconfigured is true.
        /// </summary>
        private DateTime _lastOutlookConnect;

        #region Public Fields

        /// <summary>
        /// Optional second log sink shared by all instances. Log forwards each message to it as a
        /// level name plus text when it is set.
        /// </summary>
        public static IMailLibLogger Logger { get; set; }

        #endregion Public Fields
        
        #region constructors
        /// <summary>
        /// _selectedConnectionTarget still holds its default value when IsPrefereSmtpSetByRegistry
        /// reads it, so only the registry option can change the target here.
        /// </summary>
        public MailFactory()
        {
            ValvavelLogger.Log(LogLevel.Debug, "MailFactory created");
            if (IsPrefereSmtpSetByRegistry())
            {
                ValvavelLogger.Log(LogLevel.Debug, "Use SmtpConnector (by regkey)");
                _selectedConnectionTarget = MailConnectionTarget.PrefereSmtp;
            }
        }

        /// <summary>
        /// The target is assigned before the registry check, so DefaultAppIgnoreRegKeys blocks the
        /// PrefereSmtp override. The log records the passed argument, not any override.
        /// </summary>
        public MailFactory(MailConnectionTarget selectedConnectionTarget)
        {
            _selectedConnectionTarget = selectedConnectionTarget;
            if (IsPrefereSmtpSetByRegistry())
            {
                ValvavelLogger.Log(LogLevel.Debug, "Use SmtpConnector (by regkey)");
                _selectedConnectionTarget = MailConnectionTarget.PrefereSmtp;
            }
            ValvavelLogger.Log(LogLevel.Debug, "MailFactory created, selectedConnectionTarget= " + selectedConnectionTarget.ToString());
        }
        #endregion  constructors
        #region Public methods

        #region Log

        /// <summary>
        /// Writes to the class logger under the Generic category and mirrors the message to Logger
        /// when one is set.
        /// </summary>
        public static void Log(LogLevel level, string message)
        {
            ValvavelLogger.Log(level, Category.Generic, message);
            if (Logger != null)
            {
                Logger.Log(level.ToString(), message);
            }
        }

        /// <summary>
        /// For action "Send" and an InvalidOperationException with message "x", this gives "On
        /// 'Send', Error of type 'InvalidOperationException' with message: 'x'." followed by the
        /// stack trace. Only the first inner exception is appended.
        /// </summary>
        public static void Log(LogLevel level, Exception ex, string actionCauseException)
        {
            string message = "On '" + actionCauseException +
                             "', Error of type '" + ex.GetType().Name +
                             "' with message: '" + ex.Message + "'.\r\n" +
                             ex.StackTrace;
            if (ex.InnerException != null)
            {
                message = message + "\r\n\r\nInner '" + ex.InnerException.GetType().Name + "' with message: " + ex.InnerException.Message;
            }

            ValvavelLogger.Log(level, Category.Generic, ex, message);
            if (Logger != null)
            {
                Logger.Log(level.ToString(), message);
            }
        }
        #endregion Log

        public string GetDefaultMailClient()
        {
            return MailRegistryHelper.GetDefaultMailClient();
        }

        public bool HasOutlookClient()
        {
            return MailRegistryHelper.HasOutlookClient();
        }

        public bool HasTunderbirdClient()
        {
            return MailRegistryHelper.HasTunderbirdClient();
        }

        /// <summary>
        /// Check if either outlook is available or tunderbrid + simpleMapi
        /// </summary>
        /// <returns></returns>
        public bool IsConnectionToMailAvailable()
        {
            // Outlook alone is enough. Thunderbird counts only with Simple MAPI, which is checked
            // only after Thunderbird is found.
            return (HasOutlookClient() || (HasTunderbirdClient() && IsSimpleMapiAvailable()));
        }

        public bool IsSimpleMapiAvailable()
        {
            return MailRegistryHelper.IsSimpleMapiAvailable();
        }

        #region SendDirect
        /// <summary>
        /// Sends the mail directly via the proper interface
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="displayBeforeSendIfPossible">For SimpleMapi it has no effect. For OutlookApi it opens the preview</param>
        public void SendDirect(IMailToSend mail, bool displayBeforeSendIfPossible)
        {
            // Declared outside the try so the finally disposes the connector even when validation
            // or sending throws. If obtaining the connector throws, con stays null and nothing is
            // disposed here.
            IMailConnector con = null;
            try
            {
                con = GetConnectorForSendDirect();
                SendDirectImpl(mail, con, displayBeforeSendIfPossible);
            }
            finally
            {
                if (con != null)
                {
                    con.Dispose();
                }
            }
        }

        private IMailConnector GetConnectorForSendDirect()
        {
            IMailConnector con;
            // DefaultApplication and DefaultAppIgnoreRegKeys run the full fallback chain. Any
            // target without its own case, such as EnforceOutlookApi, lands in default and
            // requires Outlook.
            switch (_selectedConnectionTarget)
            {
                case MailConnectionTarget.DefaultApplication:
                case MailConnectionTarget.DefaultAppIgnoreRegKeys:
                    con = GetDefaultConnetorAndLogin(null);
                    break;
                case MailConnectionTarget.EnforceSMapi:
                    con = GetSimpleMapiConnetorAndLogin(IntPtr.Zero);
                    SetTelemetryInfo(SimpleMapiClient);
                    break;
                case MailConnectionTarget.PrefereSmtp:
                    con = GetSmtpConnector();
                    // PrefereSmtp falls back to the default client chain when there are no
                    // accounts, whereas ForceSmtp fails; either way the unused connector is disposed.
                    if (con.AvailableAccountNames.Length == 0)
                    {
                        con.Dispose();
                        con = GetDefaultConnetorAndLogin(null);
                    }
                    break;
                case MailConnectionTarget.ForceSmtp:
                    con = GetSmtpConnector();
                    if (con.AvailableAccountNames.Length == 0)
                    {
                        con.Dispose();
                        throw new MailException(MailMessages.smtp_no_accounts, null);
                    }
                    break;
                case MailConnectionTarget.ForceTb64:
                    // Returned without a login step, unlike the SMTP and Simple MAPI connectors.
                    con = new Tb64Connector();
                    SetTelemetryInfo("Thunderbird 64");
                    break;
                default:
                    // A failed OpenOutlook here also marks Outlook as unconfigured for later calls
                    // on this instance.
                    if (!OpenOutlook(null, out con))
                    {
                        throw new MailException(MailMessages.outlook_not_available, null);
                    }
                    SetTelemetryInfo("Microsoft Outlook");
                    break;
            }

            // Applied to every connector returned from here, including ones from the default chain
            // that already had it set.
            con.AllowOwnPreviewWindow = AllowOwnPreviewWindow;
            return con;
        }

        private static void SendDirectImpl(IMailToSend mail, IMailConnector con, bool displayBeforeSendIfPossible)
        {
            // The checks run in order: general validity, HTML support, then the Simple MAPI limits
            // on From and ReplyTo. If any check throws, nothing is displayed or sent.
            mail.CheckIsValidForSend();
            if (!string.IsNullOrEmpty(mail.HtmlMessage)
                && !con.AreHtmlMailsSupported())
            {
                throw new MailException(MailMessages.smapi_no_html_mails, null);
            }
            // Only SimpleMapiConnector instances get the From and ReplyTo checks; other connectors
            // accept both fields.
            if (con is SimpleMapiConnector)
            {
                if (mail.From != null)
                {
                    throw new MailException(MailMessages.smapi_no_send_from, null);
                }
                if (mail.ReplyTo != null)
                {
                    throw new MailException(MailMessages.smapi_no_reply_to, null);
                }
            }

            // Display needs both the caller's request and connector support. Otherwise the mail is
            // sent at once with no preview.
            if (displayBeforeSendIfPossible && con.IsDisplayMailSupported())
            {
                con.DisplayMail(mail);
            }
            else
            {
                con.SendMail(mail);
            }
        }
        #endregion SendDirect

        /// <summary>
        /// Retrieve data of outlook from registery - if there is no configured outlook client
        /// this will lead to a long timeout of the outlook connector object - thus use this method
        /// to update window state when waiting on the outlook connector.
        /// If outlook is not the default client this will also return false.
        /// </summary>
        /// <returns></returns>
        public bool IsConfiguredDefaultOutlookInstalled()
        {
            // Exact, case-sensitive match on the client name, unlike the lower-cased compare in
            // ThrowNoValidMailClientFound.
            if (GetDefaultMailClient().Equals("Microsoft Outlook"))
            {
                ValvavelLogger.Log(LogLevel.Debug, "Ask OutlookMailConnector");
                return OutlookMailConnector.IsOutlookConfigured();
            }
            ValvavelLogger.Log(LogLevel.Debug, "IsConfiguredDefaultOutlookInstalled false - outlook is not default");
            return false;
        }

        #region GetMailConnector
        /// <summary>
        /// Fallback to SimpleMAPI if Outlook is not available or it should depend on SimpleMapiOptions.
        /// Enforce parameter 'profile':
        /// NULL: in case of invalid profile name use default profile.
        /// = NOFALLBACKDIALOG no dialog for the fallback to Microsoft Graph will be shown.
        /// else try the given profile.
        /// </summary>
        /// <param name="profile">see descritption</param>
        /// <returns></returns>
        public IMailConnector GetDefaultConnetorAndLogin(object profile)
        {
            // The marker "NOFALLBACKDIALOG" turns off the final Graph dialog and is replaced by an
            // empty profile before Outlook sees it. A null profile is passed on as null.
            bool noFallbackWindow = profile != null && ((string)profile).Equals("NOFALLBACKDIALOG");
            if (noFallbackWindow)
            {
                profile = "";
            }

            ValvavelLogger.Log(LogLevel.Trace, "GetDefaultConnetorAndLogin Profile='" + profile + "'");
            ValvavelLogger.Log(LogLevel.Debug, "LogFile='" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logging.config") + "'");
            ValvavelLogger.Log(LogLevel.Debug, "LogName='" + ValvavelLogger.Name + "'");
            ValvavelLogger.Log(LogLevel.Debug, "DebugEnabled='" + ValvavelLogger.IsDebugEnabled + "'");

            //ExportWithOutlook
            var exportMsg = new MsgExportConnector();
            // MSG export is checked before every other option, ForceSmtp and ForceTb64 included,
            // and sets no telemetry.
            if (exportMsg.UseMsgExportFallback)
            {
                return exportMsg;
            }

            try
            {
                // ForceTb64 returns before any registry option is looked at.
                if (_selectedConnectionTarget == MailConnectionTarget.ForceTb64)
                {
                    return new Tb64Connector();
                }
                
                // The Simple MAPI registry option wins over the SMTP targets and Outlook, except
                // under DefaultAppIgnoreRegKeys, where IsSimpleMapiSetByRegistry returns false.
                if (IsSimpleMapiSetByRegistry())
                {
                    ValvavelLogger.Log(LogLevel.Debug, "Use SimpleMapiConnetor (by regkey)");
                    SetTelemetryInfo("SimpleMapiConnetorByRegKey");
                    var simpleMapiConnetor = GetSimpleMapiConnetorAndLogin(IntPtr.Zero);
                    simpleMapiConnetor.AllowOwnPreviewWindow = AllowOwnPreviewWindow;
                    return simpleMapiConnetor;
                }

                IMailConnector mailConnector = null;
                // Same rule as in GetConnectorForSendDirect. GetSmtpConnector may return a Graph
                // connector, whose account list is then what gets checked.
                if (_selectedConnectionTarget == MailConnectionTarget.ForceSmtp)
                {
                    ValvavelLogger.Log(LogLevel.Debug, "Use SmtpConnector (forced)");
                    var smtp = GetSmtpConnector();
                    if (smtp.AvailableAccountNames.Length == 0)
                    {
                        smtp.Dispose();
                        throw new MailException(MailMessages.smtp_no_accounts, null);
                    }
                    SetTelemetryInfo("Smtp");
                    smtp.AllowOwnPreviewWindow = AllowOwnPreviewWindow;
                    return smtp;
                }

                // With no SMTP accounts, the connector is disposed and the chain goes on to
                // Outlook and the later steps.
                if (_selectedConnectionTarget == MailConnectionTarget.PrefereSmtp)
                {
                    ValvavelLogger.Log(LogLevel.Debug, "Use SmtpConnector (prefered)");
                    var smtp = GetSmtpConnector();
                    if (smtp.AvailableAccountNames.Length > 0)
                    {
                        SetTelemetryInfo("Smtp");
                        smtp.AllowOwnPreviewWindow = AllowOwnPreviewWindow;
                        return smtp;
                    }
                    smtp.Dispose();
                    //Fallback to Outlook
                }

                // A failed OpenOutlook sets the unconfigured flag but does not stop the chain, so
                // Simple MAPI and UWP Outlook are still tried.
                if (IsOutlookUsedAsDefault() && OpenOutlook(profile, out mailConnector))
                {
                    return mailConnector;
                }

                // Chosen when Thunderbird is both installed and registered as the Simple MAPI
                // client, or when EnforceSMapi is set, whatever client is registered.
                if ((HasTunderbirdClient() && IsThunderbirdSetForSimpleMapi) || _selectedConnectionTarget == MailConnectionTarget.EnforceSMapi)
                {
                    ValvavelLogger.Log(LogLevel.Debug, "Use SimpleMapiConnetor");
                    SetTelemetryInfo(SimpleMapiClient);
                    var simpleMapiConnetor = GetSimpleMapiConnetorAndLogin(IntPtr.Zero);
                    simpleMapiConnetor.AllowOwnPreviewWindow = AllowOwnPreviewWindow;
                    return simpleMapiConnetor;
                }

                // The UWP Outlook app goes through the same OpenOutlook path, so a failure here
                // also sets the unconfigured flag.
                if (MailRegistryHelper.HasOutlookUwpApp() && OpenOutlook(profile, out mailConnector)) 
                {
                    SetTelemetryInfo("UWP Outlook");
                    return mailConnector;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the chain is rethrown after logging. In an elevated process a
                // warning box first tells the user that Windows blocks the mail interface under
                // administrator rights and that restarting the program fixes it.
                if (IsElevated)
                {
                    string message = "Ihr Programm arbeitet im Moment mit Administratorrechten. " + Environment.NewLine +
                                     "Aus Sicherheitsgründen verhindert Windows deshalb die Benutzung der E-Mail - Schnittstelle." + Environment.NewLine + Environment.NewLine +
                                     "Dies wurde vermutlich durch den Start des Programms am Ende des Setups verursacht. Um das Programm mit normalen Benutzerrechten auszuführen und E-Mails versenden zu können, starten Sie das Programm einfach nur einmal neu.";
                    MessageBox.Show(null, message, "E-Mail-Versand", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                ValvavelLogger.Error(ex, "Mail init Failed " + ex.Message);
                throw;
            }

            // Reached only when no step returned a connector. After an earlier Outlook failure
            // this error comes before the Graph dialog is offered.
            if (_outlookUnconfigured)
            {
                SetTelemetryInfo("Unconfigured Outlook");
                Log(LogLevel.Debug, "Default Mail Client 'Outlook' is not configured");
                throw new MailException("Default Mail Client 'Outlook' is not configured", null);
            }

            // Graph is offered only when the caller did not pass NOFALLBACKDIALOG, the StopSwitch
            // help item is absent, and the user accepts the modal dialog.
            if (!noFallbackWindow && !ContextHelpHelper.HasHelpItem("Lannetra.Components.MicrosoftGraph.StopSwitch") && ShowFallbackToGraphCommunication())
            {
                // Last fallback : Graph connector.
                var mailConnector = new MicrosoftGraphConnector();
                SetTelemetryInfo("no valid email client - Graph Fallback");
                Log(LogLevel.Debug, "no valid email client - Graph Fallback");
                return mailConnector;
            }

            SetTelemetryInfo("Unknown");
            // ThrowNoValidMailClientFound throws on both of its paths, so the null return is not
            // reached.
            ThrowNoValidMailClientFound();
            return null;
        }

        private void ThrowNoValidMailClientFound()
        {
            string defaultClient = GetDefaultMailClient();
            // Case-insensitive check: a default client of Outlook gets the "not set up" message,
            // and any other client the "unsupported client" message.
            if (defaultClient.ToLower() == "microsoft outlook")
            {
                throw new MailException("Das standard E-Mail-Programm '" + defaultClient +
                                        "' ist nicht eingerichtet.", null);
            }

            throw new MailException("Nicht unterstütztes E-Mail-Programm gefunden: '" + defaultClient + "'", null);
        }

        /// <summary>
        /// True when UseSMapiFallback is on and Outlook is not virtual, or whenever
        /// ForceSMapiFallback is on. For example, UseSMapiFallback with IsVirtualOutlook gives
        /// false unless the force option is also set.
        /// </summary>
        private bool IsSimpleMapiSetByRegistry()
        {
            if (_selectedConnectionTarget == MailConnectionTarget.DefaultAppIgnoreRegKeys)
            {
                return false;
            }
            return (SimpleMapiOptions.UseSMapiFallback && !SimpleMapiOptions.IsVirtualOutlook) ||
                   SimpleMapiOptions.ForceSMapiFallback;
        }

        private bool IsPrefereSmtpSetByRegistry()
        {
            if (_selectedConnectionTarget == MailConnectionTarget.DefaultAppIgnoreRegKeys)
            {
                return false;
            }
            return SimpleMapiOptions.PrefereSmtp;
        }

        /// <summary>
        /// EnforceSMapi and EnforceOutlookApi answer at once. Every other target falls through to
        /// detection. After a failed connect at 12:00, a call at 12:03 sees 12:00 &lt; 11:58 as
        /// false and skips Outlook, while a call at 12:06 sees 12:00 &lt; 12:01 as true and
        /// retries.
        /// </summary>
        public bool IsOutlookUsedAsDefault()
        {
            switch(_selectedConnectionTarget)
            {
                case MailConnectionTarget.DefaultApplication:
                    break;
                case MailConnectionTarget.EnforceSMapi:
                    Log(LogLevel.Debug, "EnforceMapi is set, so it is not checked for Outlook available - use SMAPI.");
                    return false;
                case MailConnectionTarget.EnforceOutlookApi:
                    Log(LogLevel.Debug, "EnforceOutlookApi is set, so it is not check for Outlook available - use Outlook.");
                    return true;
            }

            if (HasOutlookClient() &&
                HasConfiguredOutlook13or16OrOutlookDefault())
            {
                if (_outlookUnconfigured)
                {
                    return _lastOutlookConnect < DateTime.Now.AddMinutes(-5);
                }
                return true;
            }
            return false;
        }
        #endregion 
        
        /// <summary>
        /// Copied onto the connectors handed out by this factory.
        /// </summary>
        public bool AllowOwnPreviewWindow { get; set; }

        /// <summary>
        /// Added as BCC to every mail built by the Generate methods when it is not empty.
        /// </summary>
        public string DefaultBccAddress { get; set; }

        #region OpenOutlook stuff
        /// <summary>
        /// Only a null result records the failure state. An exception from GetOutlookConnector
        /// propagates without setting _outlookUnconfigured.
        /// </summary>
        private bool OpenOutlook(object profile, out IMailConnector mailConnector)
        {
            var outlookConnector = GetOutlookConnector(profile);
            if (outlookConnector != null)
            {
                mailConnector = outlookConnector;
                return true;
            }

            ValvavelLogger.Log(LogLevel.Debug, "GetOutlookConnector returned null, set outlook not configured");
            _outlookUnconfigured = true;
            _lastOutlookConnect = DateTime.Now;
            mailConnector = null;
            return false;
        }

        /// <summary>
        /// A configured Outlook 2013/2016 gives true and an unconfigured one false. Any other state
        /// falls back to a case-sensitive check for "Outlook" anywhere in the default client name.
        /// </summary>
        private bool HasConfiguredOutlook13or16OrOutlookDefault()
        {
            switch (OutlookMailConnector.IsOutlook2013or16InstalledNotConfigured())
            {
                case OutlookState.InstalledAndConfigured:
                    ValvavelLogger.Log(LogLevel.Debug, "Outlook Installed and Configured");
                    return true;
                case OutlookState.NotConfigured:
                    ValvavelLogger.Log(LogLevel.Debug, "Outlook Installed but not configured");
                    return false;
                default:
                   bool value = GetDefaultMailClient().Contains("Outlook");
                   ValvavelLogger.Log(LogLevel.Debug, "Default Mail Client is Outlook");
                   return value;
            }
        }

        /// <summary>
        /// Returns the connector only when an account exists. Otherwise it is disposed and null is
        /// returned, which OpenOutlook treats as unconfigured. On an exception the order is: MAPI
        /// failback (gated), the Graph dialog, then a MailException wrapping the original error.
        /// </summary>
        private IMailConnector GetOutlookConnector(object profile)
        {
            Log(LogLevel.Debug, "Use OutlookMailConnector");
            try
            {
                var outlookConnector = new OutlookMailConnector(profile);
                if (outlookConnector.AccountExists)
                {
                    SetTelemetryInfo("Microsoft Outlook");
                    return outlookConnector;
                }

                outlookConnector.Dispose();
            }
            catch (Exception ex)
            {
                if (AllowOutlookMapiFailback && IsOutlookSetForSimpleMapi)
                {
                    var simpleMapiConnetor = GetSimpleMapiConnetorAndLogin(IntPtr.Zero, profile != null ? profile.ToString() : null);
                    SetTelemetryInfo("Microsoft Outlook - MAPI failback");
                    return simpleMapiConnetor;
                }

                if (!ContextHelpHelper.HasHelpItem("Lannetra.Components.MicrosoftGraph.StopSwitch") && ShowFallbackToGraphCommunication())
                {
                    // Last fallback : Graph connector.
                    var mailConnector = new MicrosoftGraphConnector();
                    SetTelemetryInfo("Micrososft Outlook - Graph Fallback");
                    return mailConnector;
                }

                //Set default client to transmit it via telemetry
                SetTelemetryInfo("Microsoft Outlook");
                throw new MailException("Unable to connect to outlook:" + ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// Blocks on a modal dialog. A dialog result that was never set counts as declined.
        /// </summary>
        private bool ShowFallbackToGraphCommunication()
        {
            var window = new FallbackToGraphCommunicationWindow();
            window.ShowDialog();
            return window.DialogResult.GetValueOrDefault();
        }
        #endregion 

        /// <summary>
        /// Telemetry errors are only logged, so they cannot abort connector selection.
        /// </summary>
        private static void SetTelemetryInfo(string defaultClientName)
        {
            try
            {
                var telemetry = Telemetry.Telemetry.GetCurrentInstance();
                if (telemetry != null)
                {
                    ((Telemetry.COM.ITelemetry)telemetry).AddRecordCompanyIndependent(new Record("Components.Mail",
                        new Field("DefaultClient", defaultClientName)));
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Log(LogLevel.Error, "Fail to update mail client record: " + ex.Message);
            }
        }

        /// <summary>
        /// Unless the StopSwitch help item exists, a Graph connector is returned instead of SMTP.
        /// The SMTP login runs on the thread pool and is waited on synchronously, so its
        /// continuation does not need the calling thread.
        /// </summary>
        public IMailConnector GetSmtpConnector()
        {
            if (!ContextHelpHelper.HasHelpItem("Lannetra.Components.MicrosoftGraph.StopSwitch"))
                return new MicrosoftGraphConnector();

            SmtpConnector conn = new SmtpConnector();
            Task.Run(async () => { await conn.LoginToAccountAsync().ConfigureAwait(false); }).ConfigureAwait(false).GetAwaiter().GetResult();

            return conn;
        }

        public IMailConnector GetSimpleMapiConnetorAndLogin(IntPtr hwnd)
        {
            return GetSimpleMapiConnetorAndLogin(hwnd, null);
        }

        /// <summary>
        /// Thunderbird 64 is checked first and skips CheckSimpleMapiAllowed. hwnd and profileName
        /// are used only by the SimpleMapiConnector path.
        /// </summary>
        public IMailConnector GetSimpleMapiConnetorAndLogin(IntPtr hwnd, string profileName)
        {
            if (CheckIsThunderbird64())
            {
                ValvavelLogger.Debug("Thunderbird 64 found");
                return new Tb64Connector();
            }
            CheckSimpleMapiAllowed();
            return new SimpleMapiConnector(hwnd, profileName);
        }

        /// <summary>
        /// Needs a 64-bit OS, and either Simple MAPI or Windows 10, before the registry is asked
        /// about Thunderbird 64.
        /// </summary>
        private bool CheckIsThunderbird64()
        {
            if (!Environment.Is64BitOperatingSystem)
            {
                return false;
            }

            if (!IsSimpleMapiAvailable() && !MailRegistryHelper.IsWindows10())
            {
                return false;
            }
            if (MailRegistryHelper.IsThunderbird64())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws when Simple MAPI is missing on a system that is not Windows 10. Otherwise it
        /// throws only when Outlook is virtual and is also the registered Simple MAPI client; every
        /// other combination is allowed.
        /// </summary>
        internal void CheckSimpleMapiAllowed()
        {
            if (!IsSimpleMapiAvailable() && !MailRegistryHelper.IsWindows10())
            {
                throw new InvalidOperationException(MailMessages.mail_smapi_not_available);
            }
            if (!SimpleMapiOptions.IsVirtualOutlook)
            {
                return;
            }
            if (!IsOutlookSetForSimpleMapi)
            {
                return;
            }
            throw new InvalidOperationException(MailMessages.mail_smapi_not_thunderbird);
        }

        public IMailToSend GenerateEmptyMailObjectToSend()
        {
            IMailToSend mail = new MailToSend();
            if (!string.IsNullOrEmpty(DefaultBccAddress))
            {
                mail.AddBcc(DefaultBccAddress);
            }
            return mail;
        }

        public IMailItem GenerateMailObjectToSend(string to, string cc, string bcc, string subject, string message,
                                                  string attachments)
        {
            return GenerateMailObjectToSend(null, to, cc, bcc, subject, message, attachments);
        }

        public IMailItem GenerateMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject,
                                                  string message, string attachments)
        {
            var attachmentsList = GenerateAttachmentsList(attachments);
            return GenerateMailObjectToSend(senderAddress, to, cc, bcc, subject, message, attachmentsList);
        }

        public IMailItem GenerateHtmlMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject, string htmlMessage, string message, string attachments)
        {
            var attachmentsList = GenerateAttachmentsList(attachments);
            return GenerateHtmlMailObjectToSend(senderAddress, to, cc, bcc, subject, htmlMessage, message, attachmentsList);
        }

        public IMailItem GenerateHtmlMailObjectToSend(string to, string cc, string bcc, string subject, string htmlMessage, string message, string attachments)
        {
            return GenerateHtmlMailObjectToSend(null, to, cc, bcc, subject, htmlMessage, message, attachments);
        }

        /// <summary>
        /// Null or empty input gives null, not an empty array. "a.pdf;;b.pdf;" gives two
        /// attachments, because empty parts are dropped. Entries are not trimmed, so "a.pdf; b.pdf"
        /// keeps the leading space in " b.pdf".
        /// </summary>
        internal static IMailAttachment[] GenerateAttachmentsList(string attachments)
        {
            IMailAttachment[] attachmentsList = null;
            if (!string.IsNullOrEmpty(attachments))
            {
                if (!attachments.Contains(";"))
                {
                    attachmentsList = new IMailAttachment[]
                                          {
                                              new SendMailAttachment(new FileInfo(attachments))
                                          };
                }
                else
                {
                    string[] atts = attachments.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    attachmentsList = new IMailAttachment[atts.Length];
                    for (int i = 0; i < atts.Length; i++)
                    {
                        attachmentsList[i] = new SendMailAttachment(new FileInfo(atts[i]));
                    }
                }
            }
            return attachmentsList;
        }

        /// <summary>
        /// The default BCC is added after the recipients passed to the constructor.
        /// </summary>
        public IMailItem GenerateMailObjectToSend(string to, string cc, string bcc, string subject, string message, IMailAttachment[] attachmentsList)
        {
            IMailToSend mail = new MailToSend(null, to, cc, bcc, subject, message, attachmentsList);
            if (!string.IsNullOrEmpty(DefaultBccAddress))
            {
                mail.AddBcc(DefaultBccAddress);
            }
            return mail;
        }

        public IMailItem GenerateMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject,
                                                      string message, IMailAttachment[] attachmentsList)
        {
            IMailToSend mail = new MailToSend(senderAddress, to, cc, bcc, subject, message, attachmentsList);
            if (!string.IsNullOrEmpty(DefaultBccAddress))
            {
                mail.AddBcc(DefaultBccAddress);
            }
            return mail;
        }

        /// <summary>
        /// Built as a plain mail first, including the default BCC, then switched to the HTML
        /// alternate view.
        /// </summary>
        public IMailItem GenerateMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject,
                                                  string message, AlternateView altViewHtml, IMailAttachment[] attachmentsList)
        {
            var mail = (IMailToSend)GenerateMailObjectToSend(senderAddress, to, cc, bcc, subject, message, attachmentsList);
            mail.SetFromAlternateView(altViewHtml);
            return mail;
        }

        public IMailItem GenerateHtmlMailObjectToSend(string to, string cc, string bcc, string subject, string htmlMessage,
                                                      string message, IMailAttachment[] attachmentsList)
        {
            IMailToSend mail = new MailToSend(null, to, cc, bcc, subject, htmlMessage, message, attachmentsList);
            if (!string.IsNullOrEmpty(DefaultBccAddress))
            {
                mail.AddBcc(DefaultBccAddress);
            }
            return mail;
        }

        public IMailItem GenerateHtmlMailObjectToSend(string senderAddress, string to, string cc, string bcc, string subject,
                                                      string htmlMessage, string message, IMailAttachment[] attachmentsList)
        {
            IMailToSend mail = new MailToSend(senderAddress, to, cc, bcc, subject, htmlMessage, message, attachmentsList);
            if (!string.IsNullOrEmpty(DefaultBccAddress))
            {
                mail.AddBcc(DefaultBccAddress);
            }
            return mail;
        }
        public string DefaultFrom { get; set; }

        /// <summary>
        /// An empty s returns an empty array even when appendTo has entries. "a@x;b@x" returns the
        /// appendTo entries followed by two addresses. Parse errors are logged with the input and
        /// rethrown.
        /// </summary>
        internal static IMailAddress[] GetMailAddress(string s, IMailAddress[] appendTo = null)
        {
            try
            {
                if (string.IsNullOrEmpty(s))
                {
                    return new IMailAddress[] { };
                }

                var list = new List<IMailAddress>();
                if (appendTo != null)
                {
                    list.AddRange(appendTo);
                }

                if (s.Contains(";"))
                {
                    string[] addresses = s.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < addresses.Length; i++)
                    {
                        list.Add(new GenericMailAddress(addresses[i]));
                    }
                    return list.ToArray();
                }

                list.Add(new GenericMailAddress(s));
                return list.ToArray();
            }
            catch (Exception ex)
            {
                ValvavelLogger.Log(LogLevel.Error, "Parse '" + s + "': " + ex.Message);
                throw;
            }
        }
        #endregion Public methods

        /// <summary>
        /// Reads the registry through SimpleMapiClient on each access.
        /// </summary>
        public bool IsOutlookSetForSimpleMapi
        {
            get
            {
                return SimpleMapiClient == "Microsoft Outlook";
            }
        }

        public bool IsThunderbirdSetForSimpleMapi
        {
            get
            {
                return SimpleMapiClient == "Mozilla Thunderbird";
            }
        }

        /// <summary>
        /// Reads the default value of HKCU\SOFTWARE\Clients\Mail (a null value name means the key's
        /// default value). If that is absent, it uses the default mail client. The lookup runs and
        /// logs on every access.
        /// </summary>
        private string SimpleMapiClient
        {
            get
            {
                object value = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Clients\Mail", null, null);
                if (value != null)
                {
                    ValvavelLogger.Log(LogLevel.Debug, "SimpleMapiClient: " + value.ToString());
                    return value.ToString();
                }
                //elsewise read Default Client
                string defaultMailClient = GetDefaultMailClient();
                ValvavelLogger.Log(LogLevel.Debug, "SimpleMapiClient: " + defaultMailClient);
                return defaultMailClient;
            }
        }
        private static bool IsElevated
        {
            get
            {
                // Elevation is inferred from the token owner being the built-in Administrators
                // group. A missing owner counts as not elevated, and so does a system without
                // Windows tokens (Mono on Unix).
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    return false;
                }
                var id = WindowsIdentity.GetCurrent().Owner;
                if (id == null)
                {
                    return false;
                }
                return id.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid);
            }
        }
    }
}
