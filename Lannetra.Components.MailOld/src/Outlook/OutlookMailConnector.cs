/*
 * Connects to the Outlook object model through COM to read, send, display and delete mail, and
 * reports Outlook's installation and profile state from the registry. A connector holds one
 * session namespace and a current folder. SwitchFolderAndResetIteration picks that folder by full
 * path, and then ReadNextMailInfo and ReadReverseNextMailInfo walk its 1-based item list forward
 * or backward, converting each mail into a MailReceived with SMTP addresses where they resolve.
 * Sending builds an Outlook MailItem from an IMailItem: it picks a matching account, adds
 * recipients, attachments and inline images, then sends the item or shows it modally. When the
 * MsgExportConnector fallback is active, sending is handed to that connector and display is
 * refused. COM objects are released explicitly, and Dispose logs off, quits Outlook when required
 * and forces garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.MailOld.Export;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Helper;
using Lannetra.Components.MailOld.Interfaces;
using Lannetra.Components.Telemetry;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Account = Microsoft.Office.Interop.Outlook.Account;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace Lannetra.Components.MailOld.Outlook
{
    public partial class OutlookMailConnector : IMailConnector, IDisposable
    {
        /// <summary>
        /// Outlook application object used for creating items and reading the current user; Dispose
        /// releases it and quits Outlook only when _requiresQuit is set.
        /// </summary>
        private Application app;
        /// <summary>
        /// Session namespace used for logon, account and folder enumeration and EntryID lookups;
        /// Dispose logs it off before releasing it.
        /// </summary>
        private _NameSpace _sessionNs;
        /// <summary>
        /// Mail item currently being converted, shared by the read methods, ConvertMailItem and
        /// GetSenderOfMailItem instead of being passed as a parameter; it is replaced on every
        /// read.
        /// </summary>
        private MailItem item;
        private MAPIFolder _inboxFolder;
        private MAPIFolder _subFolder;
        /// <summary>
        /// Next 1-based index for forward reading; reading stops once it exceeds the folder's
        /// Items.Count.
        /// </summary>
        private int _readCounter;
        /// <summary>
        /// Next 1-based index for reverse reading, counting down; 0 means the backward walk is
        /// finished.
        /// </summary>
        private int _readReverseCounter;
        /// <summary>
        /// Read in Dispose to decide between calling Quit on Outlook and only releasing the
        /// application object.
        /// </summary>
        private bool _requiresQuit;
        /// <summary>
        /// Cleared by App_Quit and checked by SendMailInternal, which reconnects before building a
        /// mail when it is false.
        /// </summary>
        private bool _isAppConnected;
        /// <summary>
        /// Kept so SendMailInternal can reconnect later with the same profile the constructor used.
        /// </summary>
        private readonly object _profile;

        private static readonly Logger ValvavelLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Process-wide count of connected connectors; IsOutlookConfigured refuses its COM probe
        /// while it is above zero, and Dispose decrements it once per connector.
        /// </summary>
        private static int _activeCount;
        /// <summary>
        /// Shared timestamp of the last Outlook quit or release, written by App_Quit, Dispose and
        /// IsOutlookConfigured.
        /// </summary>
        private static DateTime _lastAppQuit = DateTime.MinValue;

        /// <summary>
        /// Connects at construction: a first failure of ConnectToOutlook is logged, WaitOutlookQuit
        /// pauses, and one more attempt is made. An exception from that second attempt leaves the
        /// constructor, so no connector is returned.
        /// </summary>
        internal OutlookMailConnector(object profile)
        {
            _profile = profile;
            try
            {
                ValvavelLogger.Log(LogLevel.Debug, "Init Outlook use ConnectToOutlook for " + profile);
                ConnectToOutlook(profile);
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "ConnectToOutlook failed, " + e.Message);
                WaitOutlookQuit();
                ConnectToOutlook(profile);
            }
        }

        /// <summary>
        /// Waits up to five seconds before a reconnect, or less once no Outlook process is left;
        /// the process list is read again after each pause.
        /// </summary>
        private static void WaitOutlookQuit()
        {
            var start = DateTime.Now;
            ValvavelLogger.Log(LogLevel.Warn, "ConnectToOutlook failed, wait for retry.");
            var processes = Process.GetProcessesByName("OUTLOOK");
            // The condition start > Now - 5 s means that less than five seconds have passed. If
            // the wait starts at t = 0, the loop still polls at t = 4.9 s and stops at t = 5 s
            // even when OUTLOOK processes remain.
            while (processes.Length != 0 && start > DateTime.Now.AddSeconds(-5))
            {
                Thread.Sleep(100);
                processes = Process.GetProcessesByName("OUTLOOK");
            }
            ValvavelLogger.Log(LogLevel.Warn, "ConnectToOutlook failed, finish wait for retry.");
        }

        /// <summary>
        /// Logs on with the given profile in up to three tries. The first two pass ShowDialog false
        /// and NewSession false; the third shows the profile dialog and asks for a new session.
        /// Only a COMException leads to the next try, and an error from the third call propagates
        /// to the caller.
        /// </summary>
        private void TryLogon(object profile)
        {
            try
            {
                _sessionNs.Logon(profile, null, false, false);
            }
            catch (COMException ce)
            {
                ValvavelLogger.Log(LogLevel.Warn, $"(HRESULT:0x{ce.ErrorCode:X8})");
                ValvavelLogger.Log(LogLevel.Warn, ce, "Connect to outlook, no new session");
                ValvavelLogger.Log(LogLevel.Info, "Retry Connect to outlook, with new session");
                try
                {
                    _sessionNs.Logon(profile, null, false, false);
                }
                catch (COMException oce)
                {
                    ValvavelLogger.Log(LogLevel.Warn, $"(HRESULT:0x{oce.ErrorCode:X8})");
                    ValvavelLogger.Log(LogLevel.Warn, "Goon with no Logon");

                    _sessionNs.Logon(profile, null, true, true);
                }
            }
        }

        /// <summary>
        /// Reading Process.Handle throws when the current user may not open the process, for
        /// example one started under another account, or when the process has exited; any such
        /// exception maps to false.
        /// </summary>
        public bool ProcessAccessibleForCurrentUser(Process process)
        {
            try
            {
                var handle = process.Handle;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one debug line per process with its start time. StartTime can throw for processes
        /// of other users or for ones that have exited; the line is still written, with
        /// DateTime.MaxValue marking an unknown start. A failure of the whole loop is reduced to a
        /// warning.
        /// </summary>
        private static void LogProcesses(Process[] processes)
        {
            try
            {
                foreach (var process in processes)
                {
                    var startTime = DateTime.MaxValue;
                    try
                    {
                        startTime = process.StartTime;
                    }
                    catch
                    {
                        //ignore
                    }

                    ValvavelLogger.Log(LogLevel.Debug, "  " + process.ProcessName + " Started: " + startTime);
                }
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "Error write Processes" + e.Message);
            }
        }

        /// <summary>
        /// Only logs that the MAPI logon finished.
        /// </summary>
        private void App_MAPILogonComplete()
        {
            ValvavelLogger.Log(LogLevel.Info, "App_MAPILogonComplete");
        }

        /// <summary>
        /// Clearing _isAppConnected makes the next SendMailInternal call connect again before
        /// building a mail; the quit time goes into the shared static _lastAppQuit.
        /// </summary>
        private void App_Quit()
        {
            ValvavelLogger.Log(LogLevel.Info, "App_Quit");
            _lastAppQuit = DateTime.Now;
            _isAppConnected = false;
        }

        public bool AccountExists { get; private set; }

        /// <summary>
        /// Combines the registry states of versions 15.0 and 16.0. The result is configured if
        /// either version lists a profile, not installed only if both lack the Profiles key, and
        /// not configured otherwise. For example, 15.0 NotInstalled and 16.0 NotConfigured gives
        /// NotConfigured.
        /// </summary>
        internal static OutlookState IsOutlook2013or16InstalledNotConfigured()
        {
            var outl13 = IsOutlookInstalledAndNotConfigured("15.0");
            var outl16 = IsOutlookInstalledAndNotConfigured("16.0");
            ValvavelLogger.Log(LogLevel.Debug, "Outlook 2013:" + outl13);
            ValvavelLogger.Log(LogLevel.Debug, "Outlook 2016:" + outl16);
            if (outl13 == OutlookState.InstalledAndConfigured || outl16 == OutlookState.InstalledAndConfigured)
            {
                return OutlookState.InstalledAndConfigured;
            }
            if (outl13 == OutlookState.NotInstalled && outl16 == OutlookState.NotInstalled)
            {
                return OutlookState.NotInstalled;
            }
            return OutlookState.NotConfigured;
        }

        public void Close()
        {
            Dispose();
        }

        public bool AllowOwnPreviewWindow { get; set; }

        /// <summary>
        /// Decides whether any Outlook profile exists, cheapest check first: the registry states
        /// for 15.0 and 16.0, then the older Windows Messaging Subsystem key, and only then a live
        /// COM Application whose DefaultProfileName must be non-empty.
        /// </summary>
        internal static bool IsOutlookConfigured()
        {
            var outl13 = IsOutlookInstalledAndNotConfigured("15.0");
            var outl16 = IsOutlookInstalledAndNotConfigured("16.0");
            ValvavelLogger.Log(LogLevel.Debug, "Outlook 2013:" + outl13);
            ValvavelLogger.Log(LogLevel.Debug, "Outlook 2016:" + outl16);
            if (outl13 == OutlookState.InstalledAndConfigured)
            {
                //Outlook 2013 is configured, no check possible.
                return true;
            }
            if (outl16 == OutlookState.InstalledAndConfigured)
            {
                //Outlook 2016 is configured, no check possible.
                return true;
            }
            // Reached only when neither version is configured; one installed version without
            // profiles is enough to answer false.
            if (outl13 == OutlookState.NotConfigured)
            {
                //Outlook 2013 is not configured, no further check.
                return false;
            }
            if (outl16 == OutlookState.NotConfigured)
            {
                //Outlook 2016 is not configured, no further check.
                return false;
            }

            // At this point both 15.0 and 16.0 are NotInstalled, since every other combination has
            // already returned.
            if (IsOutlook14ProfileFolderFound())
            {
                //Outlook 10 is configured, no check possible.
                return true;
            }

            // The COM probe below may start Outlook and always releases the Application object in
            // finally, so it is refused while any connector is active.
            if (_activeCount > 0)
            {
                var info = "Outlook connection is in use, check if outlook is configured is only possible before connecting.";
                ValvavelLogger.Log(LogLevel.Error, info);
                throw new OutlookMailException(Interfaces.MailMessages.outlook_allready_in_use);
            }

            Application app = null;
            try
            {
                // A running OUTLOOK process is reached through the running object table; otherwise
                // COM activation creates a new Application instance.
                if (Process.GetProcessesByName("OUTLOOK").Length != 0)
                {
                    ValvavelLogger.Log(LogLevel.Debug, "Connect to running outlook");
                    app = Marshal.GetActiveObject("Outlook.Application") as Application;
                }
                else
                {
                    app = new ApplicationClass();
                }
                ValvavelLogger.Log(LogLevel.Debug, "DefaultProfileName: " + app.DefaultProfileName);
                return !string.IsNullOrEmpty(app.DefaultProfileName);
            }
            catch (COMException ce)
            {
                ValvavelLogger.Log(LogLevel.Warn, $"(HRESULT:0x{ce.ErrorCode:X8}) Message: {ce.Message}");
                // These three error texts are taken to mean that Outlook runs under another user
                // account, which gets its own message; every other COM error is reported as a
                // general failure with the COM message appended.
                if (ce.Message.Contains("(CO_E_SERVER_EXEC_FAILURE)") || ce.Message.Contains("0x800702E4") ||
                    ce.Message.Contains("MK_E_UNAVAILABLE"))
                {
                    ValvavelLogger.Log(LogLevel.Error,
                        "Outlook is running under a different user account and must be closed to enable a connection via Outlook Object Model.");
                    throw new OutlookMailException(Interfaces.MailMessages.outlook_run_in_diffrent_account, ce);
                }
                ValvavelLogger.Log(LogLevel.Error, ce, "Connect to outlook");
                throw new OutlookMailException(Interfaces.MailMessages.outlook_failed + ce.Message, ce);
            }
            finally
            {
                if (app != null)
                {
                    // The release time is stamped whether the probe succeeded or threw;
                    // FinalReleaseComObject drops all of the wrapper's COM references at once
                    // instead of waiting for finalization.
                    _lastAppQuit = DateTime.Now;
                    Marshal.FinalReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Only the existence of this key counts; its subkeys are not inspected.
        /// </summary>
        private static bool IsOutlook14ProfileFolderFound()
        {
            using var key =
                Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles\Outlook", false);
            if (key == null)
            {
                return false;
            }
            ValvavelLogger.Log(LogLevel.Debug,
                "Windows Messaging Subsystem\\Profiles\\Outlook exists, so Outlook 10 or older is configured");
            return true;
        }

        /// <summary>
        /// Returns one of three states for an Office version string such as "16.0". Both the
        /// Wow6432Node path and the native HKCU path are opened. The state is NotInstalled only if
        /// both keys are missing, InstalledAndConfigured if either key has at least one profile
        /// subkey, and NotConfigured otherwise. For example, a native Profiles key with zero
        /// subkeys and no Wow6432Node key yields NotConfigured.
        /// </summary>
        internal static OutlookState IsOutlookInstalledAndNotConfigured(string version)
        {
            using var key32 =
                Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\" + version + @"\Outlook\Profiles",
                    false);
            using var key =
                Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\" + version + @"\Outlook\Profiles", false);
            if (key32 == null && key == null)
            {
                ValvavelLogger.Log(LogLevel.Debug, "HKCU.." + version + @"\Outlook\Profiles not found, no office " + version);
                return OutlookState.NotInstalled;
            }
            if (key32 != null && key32.SubKeyCount > 0)
            {
                ValvavelLogger.Log(LogLevel.Debug, "HKCU.." + version + @"\Outlook\Profiles lists profiles for version " + version);
                return OutlookState.InstalledAndConfigured;
            }
            if (key != null && key.SubKeyCount > 0)
            {
                ValvavelLogger.Log(LogLevel.Debug, "HKCU.." + version + @"\Outlook\Profiles lists profiles for version " + version);
                return OutlookState.InstalledAndConfigured;
            }
            return OutlookState.NotConfigured;
        }

        /// <summary>
        /// Returns null, not an empty array, when there is no session or no Accounts collection;
        /// otherwise it gives one DisplayName per account in collection order, keeping duplicates.
        /// </summary>
        public string[] AvailableAccountNames
        {
            get
            {
                ValvavelLogger.Log(LogLevel.Info, "Get AvailableAccountNames");
                if (_sessionNs == null || _sessionNs.Accounts == null)
                {
                    return null;
                }
                var temp = new List<string>();
                foreach (Account account in _sessionNs.Accounts)
                {
                    temp.Add(account.DisplayName);
                }
                return temp.ToArray();
            }
        }

        /// <summary>
        /// A new MsgExportConnector is created on each call just to read UseMsgExportFallback; when
        /// that flag is set, the mail goes to that connector and Outlook is not touched.
        /// </summary>
        public void SendMail(IMailItem mail)
        {
            ValvavelLogger.Log(LogLevel.Info, "SendMail - " + mail.GetType().Name);
            var connector = new MsgExportConnector();
            if (connector.UseMsgExportFallback)
            {
                connector.SendMail(mail);
                return;
            }

            SendMailInternal(mail, false);
        }

        /// <summary>
        /// Displaying needs Outlook, so under the export fallback the call fails with
        /// NotSupportedException; IsDisplayMailSupported reports the same condition in advance.
        /// </summary>
        public void DisplayMail(IMailItem mail)
        {
            var connector = new MsgExportConnector();
            if (connector.UseMsgExportFallback)
            {
                ValvavelLogger.Log(LogLevel.Error, "Not supported call to mail export. Function = 'DisplayMail'");
                throw new NotSupportedException(Interfaces.MailMessages.mail_export_readrequest_not_possible);
            }

            SendMailInternal(mail, true);
        }

        /// <summary>
        /// Lists every folder of every store by FullFolderPath, parents before children, in the
        /// same form that SwitchFolderAndResetIteration matches against. Entries that are not
        /// Folder objects become null through the cast, and GetFolders skips them.
        /// </summary>
        public string[] GetInboxFolders()
        {
            ValvavelLogger.Log(LogLevel.Info, "GetInboxFolders");
            var temp = new List<string>();
            foreach (object folder in _sessionNs.Folders)
            {
                GetFolders(folder as Folder, temp);
            }
            return temp.ToArray();
        }

        /// <summary>
        /// Required before the read methods: it selects the folder by full path and sets both read
        /// counters.
        /// </summary>
        public void SwitchFolderAndResetIteration(string foldername)
        {
            ValvavelLogger.Log(LogLevel.Trace, "SwitchFolderAndResetIteration '" + foldername + "'");
            try
            {
                // The previous folder object is released before the search, and the search then
                // assigns _subFolder again for every store it enters.
                if (_subFolder != null)
                {
                    Marshal.FinalReleaseComObject(_subFolder);
                }
                // Stores are searched in order and the first case-insensitive full-path match
                // wins, so a path found in two stores resolves to the earlier store.
                foreach (Folder folder in _sessionNs.Folders)
                {
                    _subFolder = GetFoldersByName(foldername, folder);
                    if (_subFolder != null)
                    {
                        break;
                    }
                }
                if (_subFolder == null)
                {
                    throw new ArgumentException("Folder '" + foldername + " not found.");
                }
                ValvavelLogger.Log(LogLevel.Debug, "Switch folder to '" + foldername + "' Containing " + _subFolder.Items.Count + " items.");
                // Outlook Items are 1-based: forward reading starts at 1 and reverse reading at
                // Count, so a folder with 3 items is read as 1, 2, 3 or as 3, 2, 1.
                _readCounter = 1;
                _readReverseCounter = _subFolder.Items.Count;
            }
            catch (Exception ex)
            {
                // Every failure here, including the not-found ArgumentException above, reaches the
                // caller as an OutlookMailException with the original exception as its inner
                // exception.
                ValvavelLogger.Log(LogLevel.Error, "Switch folder to '" + foldername + "': " + ex.Message);
                throw new OutlookMailException(Interfaces.MailMessages.outlook_folder_switch_failed + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the next mail of the current folder, or null when no folder is set or the
        /// counter has passed Count. Items that are not MailItem are skipped by advancing the
        /// counter and calling this method again, so the recursion depth equals the run of
        /// consecutive non-mail items. Example: with item 1 a meeting request and item 2 a mail,
        /// the first call reads item 1, moves to 2, returns mail 2 and leaves the counter at 3.
        /// </summary>
        public IMailItem ReadNextMailInfo()
        {
            ValvavelLogger.Log(LogLevel.Info, "ReadNextMailInfo");
            if (_subFolder != null && _subFolder.Items != null && _readCounter <= _subFolder.Items.Count)
            {
                // Telemetry counts one read per pass through the folder, at the first index only.
                if (_readCounter == 1)
                {
                    CountTelemetryRead();
                }
                // The shared item field is assigned because ConvertMailItem reads it instead of
                // taking a parameter.
                item = _subFolder.Items[_readCounter] as MailItem;
                if (item != null)
                {
                    var mail = ConvertMailItem();
                    _readCounter++;
                    return mail;
                }
                _readCounter++;
                return ReadNextMailInfo();
            }
            return null;
        }

        /// <summary>
        /// Mirror of ReadNextMailInfo that runs from Count down to 1; a counter of 0 ends the walk
        /// with null, and non-mail items are skipped the same recursive way.
        /// </summary>
        public IMailItem ReadReverseNextMailInfo()
        {
            ValvavelLogger.Log(LogLevel.Info, "ReadReverseNextMailInfo");
            if (_subFolder != null && _subFolder.Items != null && _readReverseCounter > 0)
            {
                // Telemetry fires when the counter still equals the folder's current Count, which
                // marks the start of a backward pass.
                if (_readReverseCounter == _subFolder.Items.Count)
                {
                    CountTelemetryRead();
                }
                item = _subFolder.Items[_readReverseCounter] as MailItem;
                if (item != null)
                {
                    var mail = ConvertMailItem();
                    _readReverseCounter--;
                    return mail;
                }
                _readReverseCounter--;
                return ReadReverseNextMailInfo();
            }
            return null;
        }

        /// <summary>
        /// Looks the EntryID up in the whole session, so the mail does not have to be in the
        /// current folder. A null or empty id and an id of a non-mail item both give
        /// ArgumentException; an exception thrown by GetItemFromID itself passes through unwrapped.
        /// </summary>
        public IMailItem ReadMailById(string identifier)
        {
            ValvavelLogger.Log(LogLevel.Info, "ReadMailById");
            if (string.IsNullOrEmpty(identifier))
            {
                ValvavelLogger.Log(LogLevel.Warn, "A non string or empty identifier was used to request a outlook email.");
                throw new ArgumentException(Interfaces.MailMessages.mailid_empty);
            }
            item = _sessionNs.GetItemFromID(identifier) as MailItem;
            if (item != null)
            {
                return ConvertMailItem();
            }
            ValvavelLogger.Log(LogLevel.Error, "Mail with id '" + identifier + "' not found.");
            throw new ArgumentException(string.Format(MailMessages.outlook_mailid_not_found, identifier));
        }

        /// <summary>
        /// Builds a MailReceived from the shared item: every attachment is wrapped, and every
        /// recipient is sorted into To, CC or BCC by its Type. A recipient with a readable SMTP
        /// address gets a full address; an unresolved recipient, or one without that property, is
        /// kept by name only.
        /// </summary>
        private IMailItem ConvertMailItem()
        {
            var attachments = new List<IMailAttachment>();
            foreach (Attachment att in item.Attachments)
            {
                attachments.Add(new OutlookMailAttachment(att));
            }
            var to = new List<IMailAddress>();
            var cc = new List<IMailAddress>();
            var bcc = new List<IMailAddress>();
            foreach (Recipient recipient in item.Recipients)
            {
                var adr = string.Empty;
                try
                {
                    adr = GetSmtpAddress(recipient);
                    if (!string.IsNullOrEmpty(adr))
                    {
                        AddSmtpAdress(recipient, to, adr, cc, bcc);
                    }
                    else
                    {
                        AddNameWithoutAddress(recipient, to, cc, bcc);
                    }
                }
                catch (Exception e)
                {
                    if (recipient != null)
                    {
                        ValvavelLogger.Log(LogLevel.Error, "recipient '" + recipient.Name + "'/'" + adr + "': " + e.Message);
                    }
                    else
                    {
                        ValvavelLogger.Log(LogLevel.Error, e.ToString());
                    }
                }
            }

            // EntryID becomes the Identifier that ReadMailById and DeleteMail later use for their
            // lookups.
            return new MailReceived(GetSenderOfMailItem(), to.ToArray(), cc.ToArray(), bcc.ToArray(), item.ReceivedTime,
                item.Subject, item.Body, attachments, item.EntryID);
        }

        /// <summary>
        /// On .NET Framework this attribute lets corrupted-state exceptions, such as access
        /// violations raised while reading sender properties, reach the catch below.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private IMailAddress GetSenderOfMailItem()
        {
            try
            {
                // SMTP senders carry their address directly. For Exchange senders (EX) the primary
                // SMTP address is fetched from the Exchange user. Any other type yields an entry
                // that has only the display name.
                if (item.SenderEmailType == "SMTP")
                {
                    return GenericMailAddress.CreateGetMailAddress(item.SenderEmailAddress, item.SenderName);
                }
                if (item.SenderEmailType == "EX")
                {
                    return GenericMailAddress.CreateGetMailAddress(item.Sender.GetExchangeUser().PrimarySmtpAddress,
                        item.SenderName);
                }
                //Exception found with unknow sender 
                return new IncompleateMailAddress("", item.SenderName);
            }
            catch (Exception ex)
            {
                // The fallback again returns the name without an address; null comes back only
                // when even reading SenderName fails, so the sender of a MailReceived can be null.
                try
                {
                    ValvavelLogger.Log(LogLevel.Debug, "Sender '" + item.SenderEmailAddress + "': " + ex.Message);
                    try
                    {
                        //Exception found for some external Senders 
                        return new IncompleateMailAddress("", item.SenderName);
                    }
                    catch
                    {
                        ValvavelLogger.Log(LogLevel.Warn, "Sender '" + item.SenderEmailAddress + "': " + ex.Message);
                    }
                }
                catch (Exception e)
                {
                    ValvavelLogger.Log(LogLevel.Error, "Unable to get sender of email: " + e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Same classification as AddSmtpAdress but with an empty address; a Type other than To, CC
        /// or BCC adds nothing.
        /// </summary>
        private static void AddNameWithoutAddress(Recipient recipient, List<IMailAddress> to, List<IMailAddress> cc,
            List<IMailAddress> bcc)
        {
            const int toValue = (int) OlMailRecipientType.olTo;
            const int ccValue = (int) OlMailRecipientType.olCC;
            const int bccValue = (int) OlMailRecipientType.olBCC;

            if (recipient.Type == toValue)
            {
                to.Add(new IncompleateMailAddress("", recipient.Name));
            }
            else if (recipient.Type == ccValue)
            {
                cc.Add(new IncompleateMailAddress("", recipient.Name));
            }
            else if (recipient.Type == bccValue)
            {
                bcc.Add(new IncompleateMailAddress("", recipient.Name));
            }
        }

        /// <summary>
        /// Maps the recipient Type to one of the three lists; the enum values are compared as ints
        /// because Recipient.Type is an int property.
        /// </summary>
        private static void AddSmtpAdress(Recipient recipient, List<IMailAddress> to, string smtpAddress, List<IMailAddress> cc, List<IMailAddress> bcc)
        {
            const int toValue = (int)OlMailRecipientType.olTo;
            const int ccValue = (int)OlMailRecipientType.olCC;
            const int bccValue = (int)OlMailRecipientType.olBCC;

            if (recipient.Type == toValue)
            {
                to.Add(GenericMailAddress.CreateGetMailAddress(smtpAddress, recipient.Name));
            }
            else if (recipient.Type == ccValue)
            {
                cc.Add(GenericMailAddress.CreateGetMailAddress(smtpAddress, recipient.Name));
            }
            else if (recipient.Type == bccValue)
            {
                bcc.Add(GenericMailAddress.CreateGetMailAddress(smtpAddress, recipient.Name));
            }
        }

        /// <summary>
        /// Adds 1 to the summed ReadMails field of the Components.Mail record. Without a telemetry
        /// instance nothing is recorded, and errors are logged as warnings and not passed to the
        /// reading code.
        /// </summary>
        private static void CountTelemetryRead()
        {
            try
            {
                var instance = Telemetry.Telemetry.GetCurrentInstance();
                if (instance != null)
                {
                    instance.AddRecord(new Record("Components.Mail",
                        new Field("ReadMails", 1, AggregationType.Sum)), true);
                }
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "Fail to update mail client record: " + e.Message);
            }
        }

        /// <summary>
        /// Same record, but the field is named after the profile value, so each distinct profile
        /// gets its own summed counter; failures are likewise only logged.
        /// </summary>
        private static void CountTelemetryProfileUsage(string profile)
        {
            try
            {
                var instance = Telemetry.Telemetry.GetCurrentInstance();
                if (instance != null)
                {
                    instance.AddRecord(new Record("Components.Mail",
                        new Field(profile, 1, AggregationType.Sum)), true);
                }
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "Fail to update mail client record: " + e.Message);
            }
        }

        /// <summary>
        /// Restarts both directions without searching again; it reads _subFolder.Items directly, so
        /// a folder must already be chosen by SwitchFolderAndResetIteration.
        /// </summary>
        public void ResetMailIteration()
        {
            ValvavelLogger.Log(LogLevel.Debug, "ResetMailIteration");
            _readCounter = 1;
            _readReverseCounter = _subFolder.Items.Count;
        }

        public bool IsReverseListSupported()
        {
            return true;
        }

        /// <summary>
        /// False under the export fallback, matching the NotSupportedException that DisplayMail
        /// throws in that case.
        /// </summary>
        public bool IsDisplayMailSupported()
        {
            var connector = new MsgExportConnector();
            if (connector.UseMsgExportFallback)
            {
                return false;
            }
            return true;
        }

        public bool IsReplyToSupported()
        {
            return true;
        }

        /// <summary>
        /// Reports false under the same export fallback condition that SendMail and DisplayMail
        /// check.
        /// </summary>
        public bool AreHtmlMailsSupported()
        {
            var connector = new MsgExportConnector();
            if (connector.UseMsgExportFallback)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Count includes items that are not mails, which the read methods skip, so it can be
        /// larger than the number of mails they return.
        /// </summary>
        public int GetCurrentFolderMailCount()
        {
            if (_subFolder == null)
            {
                return 0;
            }
            return _subFolder.Items.Count;
        }

        /// <summary>
        /// Accepts only MailReceived values, whose Identifier is the EntryID. Outlook's Delete
        /// moves the item to Deleted Items. With forcePermanentDelete set, the item is looked up
        /// again by the same id and deleted once more, which for an item already in Deleted Items
        /// removes it for good. Every failure, including the type check, is rethrown as
        /// OutlookMailException.
        /// </summary>
        public void DeleteMail(IMailItem mail, bool forcePermanentDelete)
        {
            MailItem mailitem = null;
            try
            {
                var mailRec = mail as MailReceived;
                if (mailRec == null)
                {
                    throw new ArgumentException(
                        "Only 'MailReceived' is supported, but was '" + mail.GetType() + "'");
                }
                mailitem = _sessionNs.GetItemFromID(mailRec.Identifier) as MailItem;
                if (mailitem != null)
                {
                    mailitem.Delete();
                    if (forcePermanentDelete)
                    {
                        // The first item object is replaced here without release; only the last
                        // one is released in finally. A store that gives the moved item a new id
                        // throws on the old one, which is released here and counts as not found.
                        try
                        {
                            mailitem = _sessionNs.GetItemFromID(mailRec.Identifier) as MailItem;
                        }
                        catch (COMException)
                        {
                            Marshal.FinalReleaseComObject(mailitem);
                            mailitem = null;
                        }
                        if (mailitem != null)
                        {
                            mailitem.Delete();
                        }
                        else
                        {
                            ValvavelLogger.Log(LogLevel.Warn, "Unable to permanent delete, object with id '" + mailRec.Identifier
                                + " only found before delete.");
                        }
                    }
                }
                else
                {
                    ValvavelLogger.Log(LogLevel.Error, "Unable to delete, outlook object with id '" + mailRec.Identifier
                        + "is not from type Outlook.MailItem.");
                    throw new InvalidOperationException("Element is not a email object");
                }
            }
            catch (Exception ex)
            {
                ValvavelLogger.Log(LogLevel.Error, "Delete '" + mail.Subject + "': " + ex.GetType().Name + " (" + ex.Message
                                          + ")\r\n" + ex.StackTrace);
                throw new OutlookMailException(Interfaces.MailMessages.outlook_delete_failed + ex.Message, ex);
            }
            finally
            {
                // Releases whichever item object is held last, on success and on failure alike.
                if (mailitem != null)
                {
                    Marshal.FinalReleaseComObject(mailitem);
                }
            }
        }

        /// <summary>
        /// Close also ends here. Exceptions from the release sequence are logged and swallowed, so
        /// disposing does not throw to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            catch (Exception ex)
            {
                ValvavelLogger.Log(LogLevel.Warn, "Dispose failed: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Releases objects from the innermost outward: current item, current folder, inbox,
        /// session after Logoff, and finally the application. Outlook is quit only when
        /// _requiresQuit is set; otherwise _lastAppQuit is reset to DateTime.MinValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (item != null)
                {
                    Marshal.FinalReleaseComObject(item);
                }
                if (_subFolder != null)
                {
                    Marshal.FinalReleaseComObject(_subFolder);
                }
                if (_inboxFolder != null)
                {
                    Marshal.FinalReleaseComObject(_inboxFolder);
                }
                if (_sessionNs != null)
                {
                    _sessionNs.Logoff();
                    Marshal.FinalReleaseComObject(_sessionNs);
                    ValvavelLogger.Log(LogLevel.Debug, "Outlook connection loged off.");
                }
                // Nulling the session and the application means a second Dispose skips Logoff,
                // Quit and their releases.
                _sessionNs = null;
                if (app != null)
                {
                    if (_requiresQuit)
                    {
                        try
                        {
                            app.Quit();
                            _lastAppQuit = DateTime.Now;
                            ValvavelLogger.Log(LogLevel.Debug, "Outlook App quit.");
                        }
                        catch (Exception ex)
                        {
                            ValvavelLogger.Log(LogLevel.Debug, "App_Quit failed: " + ex.Message);
                        }
                    }
                    else
                    {
                        _lastAppQuit = DateTime.MinValue;
                    }
                    Marshal.FinalReleaseComObject(app);
                }

                app = null;
                _inboxFolder = null;
                // Two rounds of collect and wait for finalizers let the runtime release COM
                // wrappers that are reachable only through temporaries, such as Items collections
                // and recipients.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // Balances the active count that a successful connect increases, once per
                // connector, so Close followed by Dispose does not decrement twice.
                if (_isCounted)
                {
                    _isCounted = false;
                    Interlocked.Decrement(ref _activeCount);
                }
            }
        }

        /// <summary>
        /// Tries five sources in fixed order and returns the first non-null result: the Exchange
        /// primary SMTP address of the application's user, the first account SmtpAddress, the
        /// application user's address entry, the session user's address, and the session user's
        /// address entry. Each helper catches its own errors, so null comes back only when all five
        /// fail.
        /// </summary>
        public string DefaultFrom
        {
            get
            {
                var defAdr = GetAddressFromAppExchangeUser();
                if (defAdr != null)
                {
                    return defAdr;
                }

                defAdr = GetAdressFromAccounts();
                if (defAdr != null)
                {
                    return defAdr;
                }

                defAdr = GetAddressFromAppCurrentUser();
                if (defAdr != null)
                {
                    return defAdr;
                }

                defAdr = GetAddressFromSessionCurrentUser();
                if (defAdr != null)
                {
                    return defAdr;
                }

                defAdr = GetAddressFromSessionCurrentUserAddressEntry();
                if (defAdr != null)
                {
                    return defAdr;
                }

                ValvavelLogger.Log(LogLevel.Error, "DefaultFrom: Unable to get default Mail Address!");
                return null;
            }
        }

        /// <summary>
        /// Returns the value even when it is empty, unlike the other helpers; for a non-Exchange
        /// user GetExchangeUser gives null, the property access then throws, and the catch turns
        /// that into null.
        /// </summary>
        private string GetAddressFromAppExchangeUser()
        {
            try
            {
                var defAdr = app.Session.CurrentUser.AddressEntry.GetExchangeUser().PrimarySmtpAddress;
                ValvavelLogger.Log(LogLevel.Info, "DefaultFrom: ExchangeUser().PrimarySmtpAddress: " + defAdr);
                return defAdr;
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "DefaultFrom: No Default from for App, use session accounts to return first " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the session user's Address when it is non-empty; an empty value or an exception
        /// gives null, which lets DefaultFrom try the next source.
        /// </summary>
        private string GetAddressFromSessionCurrentUser()
        {
            try
            {
                var defAdr = _sessionNs.CurrentUser.Address;
                if (!string.IsNullOrEmpty(defAdr))
                {
                    ValvavelLogger.Log(LogLevel.Info, "DefaultFrom: App.Session.CurrentUser.Address: " + defAdr);
                    return defAdr;
                }
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "DefaultFrom: No Default from for app.Session.CurrentUser, try next option: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Same rule as the other session helper, but it reads the address through the user's
        /// AddressEntry.
        /// </summary>
        private string GetAddressFromSessionCurrentUserAddressEntry()
        {
            try
            {
                var defAdr = _sessionNs.CurrentUser.AddressEntry.Address;
                if (!string.IsNullOrEmpty(defAdr))
                {
                    ValvavelLogger.Log(LogLevel.Info, "App.Session.CurrentUser.AddressEntry.Address: " + defAdr);
                    return defAdr;
                }
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "No Default from for app.Session.CurrentUser, try next option: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Reads the address entry through the application's session rather than _sessionNs; empty
        /// or failing gives null.
        /// </summary>
        private string GetAddressFromAppCurrentUser()
        {
            try
            {
                var defAdr = app.Session.CurrentUser.AddressEntry.Address;
                if (!string.IsNullOrEmpty(defAdr))
                {
                    ValvavelLogger.Log(LogLevel.Info, "App.Session.CurrentUser.AddressEntry.Address: " + defAdr);
                    return defAdr;
                }
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "No Default from for app.Session.CurrentUser, try next option: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the first account with a non-empty SmtpAddress, in collection order; an
        /// exception partway through discards the accounts not yet checked.
        /// </summary>
        private string GetAdressFromAccounts()
        {
            try
            {
                foreach (Account account in _sessionNs.Accounts)
                {
                    if (account != null)
                    {
                        var defAdr = account.SmtpAddress;
                        if (!string.IsNullOrEmpty(defAdr))
                        {
                            return defAdr;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "No Default from for Accounts, try next option: " + e.Message);
            }
            return null;
        }


        /// <summary>
        /// Builds the item in a fixed order: sender account, reply-to, subject, plain body, HTML
        /// body, inline images, and then recipients and attachments. Recipients are added only when
        /// the user's own address entry is of type EX or SMTP; any other type aborts with
        /// OutlookMailException even though the item was already created.
        /// </summary>
        private void SendMailInternal(IMailItem mail, bool displayInsteadSend)
        {
            MailItem mailitem = null;
            try
            {
                // Same retry pattern as the constructor: one failed ConnectToOutlook is followed
                // by WaitOutlookQuit and a second attempt, whose failure is caught below.
                if (!_isAppConnected)
                {
                    try
                    {
                        ValvavelLogger.Log(LogLevel.Debug, "SendMail not connected use ConnectToOutlook.");
                        ConnectToOutlook(_profile);
                    }
                    catch
                    {
                        WaitOutlookQuit();
                        ConnectToOutlook(_profile);
                    }
                }
                mailitem = GetMailForSender(mail);
                SetAnswerTo(mailitem, mail);
                mailitem.Subject = mail.Subject;
                mailitem.Body = mail.Message;
                SetHtmlBody(mailitem, mail);
                SetLinkedResources(mailitem, mail);

                // This type check reads the application session's current user, not the account
                // that GetMailForSender may have chosen.
                var selfAddress = app.Session.CurrentUser.AddressEntry;
                if (selfAddress.Type == "EX" || selfAddress.Type == "SMTP")
                {
                    foreach (var to in mail.To)
                    {
                        var recipient = mailitem.Recipients.Add(to.ToString());
                        recipient.Type = (int)OlMailRecipientType.olTo; //To has value = 1
                    }
                    if (mail.Cc != null)
                    {
                        foreach (var cc in mail.Cc)
                        {
                            var recipient = mailitem.Recipients.Add(cc.ToString());
                            recipient.Type = (int)OlMailRecipientType.olCC; //CC has value = 2
                        }
                    }
                    if (mail.Bcc != null)
                    {
                        foreach (var bcc in mail.Bcc)
                        {
                            var recipient = mailitem.Recipients.Add(bcc.ToString());
                            recipient.Type = (int)OlMailRecipientType.olBCC; //BCC has value = 3
                        }
                    }
                    // Resolution runs once after all To, CC and BCC entries are in place, before
                    // any attachment is added.
                    mailitem.Recipients.ResolveAll();
                    foreach (var att in mail.Attachments)
                    {
                        // A missing file stops the mail before Send or Display is called, with the
                        // file name in the message.
                        if (!File.Exists(att.FileName))
                        {
                            throw new MailException(string.Format(MailMessages.attachment_not_found, att.FileName));
                        }
                        mailitem.Attachments.Add(att.FileName, Type.Missing, Type.Missing, att.DisplayName);
                    }

                    // The export callback receives bytes that MsgExport builds from the
                    // IMailToSend itself, not from the Outlook item. This happens before sending,
                    // so an exception from the callback prevents the send.
                    var mailToSend = mail as IMailToSend;
                    if (mailToSend?.ExportMsgAction != null)
                    {
                        byte[] content;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            Export.MsgExport.ExportToStream(mailToSend, ms);
                            content = ms.ToArray();
                        }
                        mailToSend.ExportMsgAction.Invoke(content);
                    }

                    if (!displayInsteadSend)
                    {
                        mailitem.Send();
                    }
                    else
                    {
                        // Display(true) opens the item modally, so the call returns only after the
                        // user closes it; the item is saved first when it has unsaved changes.
                        if (!mailitem.Saved)
                        {
                            ValvavelLogger.Log(LogLevel.Info, "Send Mail was not saved.");
                            mailitem.Save();
                        }
                        mailitem.Display(true);
                    }
                }
                else
                {
                    throw new OutlookMailException
                        (String.Format(Interfaces.MailMessages.outlook_account_not_supported, selfAddress.Type), null);
                }
            }
            catch (COMException ex)
            {
                // These two message texts, an error code and a localized text, map to a
                // configuration error only when the item was already created; other COM errors get
                // the general send message.
                if (mailitem != null && (ex.Message.Contains("(0x80040056)") ||
                                         ex.Message.Contains("Fehler beim Ausführen der Operation")))
                {
                    ValvavelLogger.Log(LogLevel.Error, "Send Mail failed '" + ex.GetType().Name + "' : " + ex.Message + "\r\n" + mail);
                    throw new OutlookMailException(Interfaces.MailMessages.outlook_config_error, ex);
                }
                ValvavelLogger.Log(LogLevel.Error, "Send Mail failed '" + ex.GetType().Name + "' : " + ex.Message + "\r\n" + mail);
                throw new OutlookMailException(Interfaces.MailMessages.outlook_general_send_error + ex.Message, ex);
            }
            catch (Exception ex)
            {
                ValvavelLogger.Log(LogLevel.Error, "Send Mail failed '" + ex.GetType().Name + "' : " + ex.Message + "\r\n" + mail + "\r\n\r\n" + ex.StackTrace);
                throw new OutlookMailException(Interfaces.MailMessages.outlook_send_error + ex.Message, ex);
            }
            finally
            {
                if (mailitem != null)
                {
                    Marshal.FinalReleaseComObject(mailitem);
                }

                // CleanUp runs on every path, including failures, after the item is released; only
                // MailToSend instances have it.
                var mailToSend = mail as MailToSend;
                mailToSend?.CleanUp();
            }
        }

        /// <summary>
        /// Only MailToSend carries ReplyTo; its string form is added to the reply recipients.
        /// </summary>
        private void SetAnswerTo(MailItem mailItem, IMailItem mail)
        {
            var mailtoSend = mail as MailToSend;
            if (mailtoSend?.ReplyTo != null)
            {
                mailItem.ReplyRecipients.Add(mailtoSend.ReplyTo.ToString());
            }
        }

        /// <summary>
        /// When From differs from the default address, an account is looked up whose DisplayName
        /// equals the From address exactly, with a case-sensitive comparison. The new item is
        /// created through that account's application, with Sender and SendUsingAccount set; if no
        /// account matches, an exception is thrown. Example: with default a@x, From b@x and
        /// accounts a@x and b@x, the item sends through b@x. An equal or absent From uses the
        /// application's default item.
        /// </summary>
        private MailItem GetMailForSender(IMailItem mail)
        {
            try
            {
                string currentUserAddress = GetPrimarySmtpAddress();
                // GetPrimarySmtpAddress throws on null, so only an empty address reaches this
                // branch; the default item is then created without comparing From.
                if (string.IsNullOrEmpty(currentUserAddress))
                {
                    ValvavelLogger.Log(LogLevel.Error, "Current User address not set.");
                }
                else
                {
                    if (mail.From != null && !currentUserAddress.Equals(mail.From.Address))
                    {
                        ValvavelLogger.Log(LogLevel.Warn, "Send Mail from '" + mail.From.Address + "' instead of current user '" + currentUserAddress + "'.");
                        foreach (Account account in _sessionNs.Accounts)
                        {
                            var username = account.DisplayName;
                            if (username.Equals(mail.From.Address))
                            {
                                ValvavelLogger.Log(LogLevel.Debug, "Available Mail account found: " + username);
                                var newMail = account.Application.CreateItem(OlItemType.olMailItem) as MailItem;
                                newMail.Sender = account.CurrentUser.AddressEntry;
                                ValvavelLogger.Log(LogLevel.Debug, "Use AddressEntry: " + account.CurrentUser.AddressEntry.Address);
                                newMail.SendUsingAccount = account;
                                return newMail;
                            }
                            ValvavelLogger.Log(LogLevel.Debug, "Available Mail account not used: " + username);
                        }

                        ValvavelLogger.Log(LogLevel.Error, "No Mail Account for '" + mail.From + "' found.");
                        throw new OutlookMailException(string.Format(MailMessages.outlook_account_not_found, mail.From.Address));
                    }

                    if (mail.From != null)
                    {
                        ValvavelLogger.Log(LogLevel.Info, "Send Mail from '" + mail.From + "' current user '" + currentUserAddress + "'.");
                    }
                    else
                    {
                        ValvavelLogger.Log(LogLevel.Info, "Send Mail - no from defined - use current user '" + currentUserAddress + "'.");
                    }
                }

                return app.CreateItem(OlItemType.olMailItem) as MailItem;
            }
            catch (Exception ex)
            {
                // The account-not-found exception thrown above is wrapped again here, so callers
                // see outlook_fail_get_account with it as the inner exception.
                ValvavelLogger.Log(LogLevel.Error, "Send failed in GetMailForSender '" + ex.GetType().Name + "' : " + ex.Message + "\r\n\r\n" + ex.StackTrace);
                if (ex.InnerException != null)
                {
                    ValvavelLogger.Log(LogLevel.Error,
                        "\r\n\r\nInner: '" + ex.InnerException.GetType().Name + "' : " + ex.InnerException.Message + "\r\n\r\n" +
                        ex.InnerException.StackTrace + "\r\n\r\n");
                }
                throw new OutlookMailException(Interfaces.MailMessages.outlook_fail_get_account + ex.Message, ex);
            }
        }

        /// <summary>
        /// Turns a null DefaultFrom, or an exception while reading it, into OutlookMailException;
        /// an empty string is returned as it is.
        /// </summary>
        private string GetPrimarySmtpAddress()
        {
            string currentUserAddress = null;
            try
            {
                currentUserAddress = DefaultFrom;
            }
            catch (Exception ex)
            {

                ValvavelLogger.Log(LogLevel.Error, "Send failed in GetPrimarySmtpAddress '" + ex.GetType().Name + "' : " + ex.Message + "\r\n\r\n" + ex.StackTrace);
                throw new OutlookMailException(Interfaces.MailMessages.outlook_current_account_null, ex);
            }
            if (currentUserAddress != null)
            {
                return currentUserAddress;
            }

            throw new OutlookMailException(Interfaces.MailMessages.outlook_current_account_null);
        }

        /// <summary>
        /// Body already holds the plain text. A non-empty HtmlMessage is written to HTMLBody and
        /// the format is switched to HTML; otherwise the format is forced to plain.
        /// </summary>
        private void SetHtmlBody(MailItem mailItem, IMailItem mail)
        {
            var mailToSend = mail as MailToSend;
            if (mailToSend != null && !string.IsNullOrEmpty(mailToSend.HtmlMessage))
            {
                mailItem.HTMLBody = mailToSend.HtmlMessage;
                mailItem.BodyFormat = OlBodyFormat.olFormatHTML; //2
            }
            else
            {
                mailItem.BodyFormat = OlBodyFormat.olFormatPlain; //1
            }
        }

        /// <summary>
        /// Adds each LinkedResource of a MailToSend as an attachment whose content id lets the HTML
        /// body refer to it. A non-MailToSend mail, or a null or empty resource list, is a no-op;
        /// any failure is wrapped in OutlookMailException.
        /// </summary>
        private void SetLinkedResources(MailItem mailItem, IMailItem mail)
        {
            try
            {
                var mailToSend = mail as MailToSend;

                if (mailToSend == null || mailItem == null || mailToSend.LinkedResources == null || !mailToSend.LinkedResources.Any())
                {
                    return;
                }

                foreach (var resource in mailToSend.LinkedResources)
                {
                    // GetTempFileName creates an empty file, and the extension is appended to that
                    // name, so a second, differently named file is written here. Both files are
                    // queued for deletion.
                    var tempFile = Path.GetTempFileName();
                    mailToSend.AddFileToDelete(tempFile);
                    // Example: a temp name ending in .tmp and an image/png resource give a file
                    // name ending in .tmp.png.
                    var tempResource = tempFile + GetExtension(resource);
                    File.WriteAllBytes(tempResource, HtmlMailHelper.ReadFully(resource.ContentStream));
                    const string PR_ATTACH_CONTENT_ID = @"http://schemas.microsoft.com/mapi/proptag/0x3712001E";
                    var olAttachment = mailItem.Attachments.Add(tempResource, OlAttachmentType.olEmbeddeditem, null, resource.ContentLink);
                    // Setting the attachment's content-id property is what ties the attachment to
                    // the matching cid reference in the HTML body.
                    olAttachment.PropertyAccessor.SetProperty(PR_ATTACH_CONTENT_ID, resource.ContentId);
                    mailToSend.AddFileToDelete(tempResource);
                }
            }
            catch (Exception ex)
            {
                throw new OutlookMailException(Interfaces.MailMessages.outlook_linked_resources_fail + ex.Message, ex);
            }
        }

        /// <summary>
        /// Uses an exact media-type comparison. Example: image/bmp gives .bmp, while image/jpeg and
        /// any other unlisted type fall to the .jpg default.
        /// </summary>
        private string GetExtension(System.Net.Mail.LinkedResource resource)
        {
            if (resource.ContentType.MediaType == "image/png")
            {
                return ".png";
            }

            if (resource.ContentType.MediaType == "image/jpg")
            {
                return ".jpg";
            }
            if (resource.ContentType.MediaType == "image/gif")
            {
                return ".gif";
            }
            if (resource.ContentType.MediaType == "image/bmp")
            {
                return ".bmp";
            }

            return ".jpg";
        }

        /// <summary>
        /// Preorder walk that appends each FullFolderPath and then recurses into subfolders; a null
        /// folder ends that branch.
        /// </summary>
        private static void GetFolders(MAPIFolder folder, List<string> list)
        {
            if (folder == null) return;
            list.Add(folder.FullFolderPath);
            if (folder.Folders.Count > 0)
            {
                foreach (MAPIFolder item in folder.Folders)
                {
                    GetFolders(item, list);
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first folder whose full path equals name, ignoring
        /// case, checking the folder itself before its children; no match gives null.
        /// </summary>
        private static MAPIFolder GetFoldersByName(string name, MAPIFolder folder)
        {
            if (folder.FullFolderPath.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return folder;
            }
            if (folder.Folders.Count > 0)
            {
                foreach (MAPIFolder item in folder.Folders)
                {
                    var found = GetFoldersByName(name, item);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Throws when the recipient is null. An unresolved recipient, or an SMTP property that
        /// cannot be read, gives null, which ConvertMailItem treats as a name-only recipient.
        /// </summary>
        private static string GetSmtpAddress(Recipient recip)
        {
            if (recip == null)
            {
                throw new OutlookMailException(MailMessages.outlook_target_unknown);
            }
            if (!recip.Resolved)
            {
                ValvavelLogger.Log(LogLevel.Warn, "recipient '" + recip.Name + "': is not resolved");
                return null;
            }
            PropertyAccessor pa = recip.PropertyAccessor;
            const string PA_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
            string smtpAddress;
            try
            {
                // The PropertyAccessor reads the SMTP address property named by this tag, and
                // ToString turns the returned object into the address text.
                smtpAddress =  pa.GetProperty(PA_SMTP_ADDRESS).ToString();
            }
            catch (Exception e)
            {
                ValvavelLogger.Log(LogLevel.Warn, "recipient '" + recip.Name + "': " + e.Message);
                smtpAddress = null;
            }
            return smtpAddress;
        }
    }
}
