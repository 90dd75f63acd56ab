using System;
using System.Diagnostics;
using System.Threading;
using Lannetra.Components.MailOld.Interfaces;
using Microsoft.Office.Interop.Outlook;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace Lannetra.Components.MailOld.Outlook
{
    public partial class OutlookMailConnector
    {
        /// <summary>
        /// Set while this connector counts in _activeCount, so Dispose balances it only once.
        /// </summary>
        private bool _isCounted;

        /// <summary>
        /// Uses a running Outlook of the current user or starts one (which Dispose then quits), logs
        /// on with the profile and opens the inbox. AccountExists tells whether the profile has a
        /// mail account.
        /// </summary>
        private void ConnectToOutlook(object profile)
        {
            // Outlook needs a moment to end after a quit before it can be started again.
            if (_lastAppQuit > DateTime.Now.AddSeconds(-5))
            {
                WaitOutlookQuit();
            }

            var processes = Process.GetProcessesByName("OUTLOOK");
            LogProcesses(processes);
            try
            {
                if (processes.Length != 0)
                {
                    foreach (var process in processes)
                    {
                        if (!ProcessAccessibleForCurrentUser(process))
                        {
                            throw new OutlookMailException(MailMessages.outlook_run_in_diffrent_account);
                        }
                    }
                    ValvavelLogger.Log(LogLevel.Debug, "Connect to running outlook");
                    app = (Application)Marshal.GetActiveObject("Outlook.Application");
                    _requiresQuit = false;
                }
                else
                {
                    ValvavelLogger.Log(LogLevel.Debug, "Start outlook");
                    app = new ApplicationClass();
                    _requiresQuit = true;
                }

                var events = app as ApplicationEvents_11_Event;
                if (events != null)
                {
                    events.Quit += App_Quit;
                    events.MAPILogonComplete += App_MAPILogonComplete;
                }

                _sessionNs = app.GetNamespace("MAPI");
                TryLogon(profile);
                _inboxFolder = _sessionNs.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                AccountExists = _sessionNs.Accounts.Count > 0;
                _isAppConnected = true;
                CountTelemetryProfileUsage(string.IsNullOrEmpty(profile as string) ? "OutlookDefaultProfile" : "OutlookNamedProfile");
                if (!_isCounted)
                {
                    _isCounted = true;
                    Interlocked.Increment(ref _activeCount);
                }
                ValvavelLogger.Log(LogLevel.Debug, "Outlook connected, accounts: " + _sessionNs.Accounts.Count);
            }
            catch (OutlookMailException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                ValvavelLogger.Log(LogLevel.Error, ex, "Connect to outlook");
                throw new OutlookMailException(MailMessages.outlook_failed + ex.Message, ex);
            }
        }

        /// <summary>
        /// Releases only real COM objects; other objects (a stand-in Outlook) have nothing to
        /// release.
        /// </summary>
        private static class Marshal
        {
            public static int FinalReleaseComObject(object o)
            {
                return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.FinalReleaseComObject(o) : 0;
            }

            public static object GetActiveObject(string progId)
            {
                return System.Runtime.InteropServices.Marshal.GetActiveObject(progId);
            }
        }
    }
}
