/*
 * Starts the update program: Main sets up logging and calls StartInfoService, which registers
 * exception handlers, logs a startup banner, starts telemetry and reads the command-line switches.
 * A SingleProgramInstance decides the path. The first process opens the configuration, creates web
 * access and runs a message loop with a MyApplicationContext that owns a CoreForm. A later process
 * sends its arguments over CopyData and raises the first one. Failures end in log entries, in
 * message boxes unless the run is silent, and in Main also in an event-log entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using System.Security;
using System.Text;

using Tallatix.InternetUpdate.BL;

using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using Tallatix.InternetUpdate.BL.Marketing;
using Tallatix.InternetUpdate.Communication;

using Lannetra.Components.Telemetry;
using System.Xml;

using System.Linq;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace Tallatix.InternetUpdate
{
    public class MyApplicationContext : ApplicationContext
    {
        #region MEMBERS
        /// <summary>
        /// Shared by the static startup code and the instance; Main shuts NLog down after
        /// StartInfoService returns.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Owned by this context: created in the constructor and disposed with it, then set to null
        /// so a second Dispose skips it.
        /// </summary>
        private CoreForm _coreForm;

        /// <summary>
        /// Assigned only in GetContextHelpDirs, while telemetry starts.
        /// </summary>
        private static IFeedManager _iFeedManager;
        #endregion
        #region CONSTRUCTOR, MAIN
        /// <summary>
        /// StartInfoService passes true for bAutoStart when /autostart or /restart was given.
        /// </summary>
        public MyApplicationContext(string[] args, bool bAutoStart)
        {
            logger.Debug("Enter MyApplicationContext with args: " + String.Join("---", args));
            _coreForm = new CoreForm(bAutoStart);
            // Reading Handle forces the form's window handle to exist before ParseArgs runs,
            // without a Show call here; GC.KeepAlive only gives the read a use.
            GC.KeepAlive(_coreForm.Handle);
            _coreForm.ParseArgs(args);
        }

        /// <summary>
        /// Builds a tag like "(Prozess:1234)" from the current process id, so log lines from the
        /// first and second process can be told apart.
        /// </summary>
        private static string GetProcessDescr()
        {
            Process p = Process.GetCurrentProcess();
            return "(Prozess:" + p.Id.ToString() + ")";
        }
        #endregion
        #region methods

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_coreForm != null))
            {
                _coreForm.Dispose();
                _coreForm = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region StartInfoService
        /// <summary>
        /// Two UnhandledException handlers are registered, the logging one first. Multicast
        /// delegates run in subscription order, so it logs and flushes before
        /// ThreadExceptionHandler's handler runs.
        /// </summary>
        public static void StartInfoService(string[] args)
        {
            #region debugging

            // include handler for unhandled critical exceptions
            AppDomain.CurrentDomain.UnhandledException += CurrentAppDomainOnUnhandledException;

            Version _version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            #region log startup information and command line
            // The banner and the startup details go out as one Info entry, so they stay together
            // in the log.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\r\n\r\nMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMM");
            sb.AppendLine("MMNK000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000KNMM");
            sb.AppendLine("MMO,.''''''''''''''''''''''''''''''''''''''''''''''''''.................................................................................'OMM");
            sb.AppendLine("MMk'.'''';:cc;,'''''''''',;cllollc:,''',:ccc:,''';cccc;'. .''.      .''''.     .'''.    .'''.       ..''''''''..     ..''''''''''.      .kMM");
            sb.AppendLine("MMk'.''',oKNXd,'''''''';oOKXXKKKXXKOo;',ckXNXkc:oOXNKx:'..cKN0;    cKNNNNx.   .xNNO,   ;ONNNk,      ;0NNXXXXXXXKk:.  ;0NNNXXXXXXXk'     .kMM");
            sb.AppendLine("MMk'.''',dNMWx;''''''':kNWNkl:::lkNWNk;'';dKWWXXNWNOl,''. .oNMK:  ,KMMWMMNl  .kWMK;   ;0MWNWW0,     ;XMWO:,,;lKMMX:  ;XMM0c::::::'.     .kMM");
            sb.AppendLine("MMk'.''',dNMWx,'''''',oXMMN0kkkkk0NMWXo,'',:OWMMMXd;''''.  .dNMK:'kWW0oONM0,'kWMK:   ;0MWx:kWM0;    ;XMMKxdxxONWNx.  ;XMMN0OOOOOk;      .kMM");
            sb.AppendLine("MMk'.''',dNMWx;'''''',oXWMXkxxxxxxkkkxc,'';oKWMMMNOc,'''.   .xWMX0NMK, 'OMW00WMX:   ;KMMNOdONMMK:   ;XMMKxkXWMWKc.   ;XMMKollllll'      .kMM");
            sb.AppendLine("MMk'.''',dNMWKkkkkkkxl:kNMNkl:::lxO0Oo;',lONWNOx0WWXx:,'.    .xWMMMNl   ;KMMMMXc   :KMWKOOkOOKWMK:  ;XMWd. .oXMW0c.  ;XMMO:;;;;;;,.     .kMM");
            sb.AppendLine("MMk'.''',oKNNNNNNNNNXd,;oOKXXXKXXXKOd:,:dKNX0o,,:xKNXOl,.     .xXNXd.    lXNNKc   ,ONXk'     .xXN0; ;0NXl    'dKNKd. ;0NNXXXXXXXX0;     .kMM");
            sb.AppendLine("MMk'.'''';ccccccccccc;,'',;cllollc:,'',;cccc;'''',:ccc:,.      ..'..     ..''.    .'''.       ..''. ..''.      .'''. ..''''''''''..     .kMM");
            sb.AppendLine("MMO,.''''''''''''''''''''''''''''''''''''''''''''''''''.................................................................................'kMM");
            sb.AppendLine("MMNK000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000KNMM");
            sb.AppendLine("MMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMM");


            sb.AppendLine("\r\n\r\n" + "+++++++++++++=================+++++++++++++");
            sb.AppendLine("+++++++++++++=================+++++++++++++");
            sb.AppendLine($"MileRo v. {_version}");
            // Arguments are joined with "---"; for example, /autostart and /notify are logged as
            // "/autostart---/notify".
            sb.AppendLine("args: " + String.Join("---", args));
            sb.AppendLine("+++++++++++++=================+++++++++++++\r\n");
            logger.Info(sb.ToString());
            #endregion

            #endregion debugging
            // This must run before the first window is created, or WinForms throws
            // InvalidOperationException; no form exists yet at this point.
            Application.SetCompatibleTextRenderingDefault(false);
            Thread.CurrentThread.Name = "Main - Thread";

            // StartTelemetry catches its own exceptions, so failed telemetry never stops startup.
            StartTelemetry();

            // Add the event handler for handling UI thread exceptions to the event.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ThreadExceptionHandler.Application_WinFormsException);

            // The second UnhandledException handler; it runs after the logging one registered at
            // the top.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ThreadExceptionHandler.CurrentDomain_UnhandledException);

            try
            {
                // The using spans both paths and the whole Application.Run, so this object is
                // disposed only when the process's work is done.
                using (SingleProgramInstance singleInstance = new SingleProgramInstance())
                {
                    bool bAutoStart = false, bRestart = false, bStop = false, bExit = false, NotificationAction = false;

                    // Matching is exact and case-sensitive. Unknown arguments set no flag but are
                    // still passed on to CoreForm or to the other process.
                    foreach (var singleArg in args)
                    {
                        switch (singleArg)
                        {
                            case "/exit":
                                logger.Debug("StartInfoService. /exit param found");
                                bExit = true;
                                break;
                            case "/stop":
                                logger.Debug("StartInfoService. /stop param found");
                                bStop = true;
                                break;
                            case "/restart":
                                logger.Debug("StartInfoService. /restart param found");
                                bRestart = true;
                                break;
                            case "/autostart":
                                logger.Debug("StartInfoService. /autostart param found");
                                bAutoStart = true;
                                break;
                            case "/notify":
                                logger.Debug("StartInfoService. /notify param found");
                                NotificationAction = true;
                                break;

                        }
                    }
                    // Any known switch makes the run silent: errors are still logged, but the
                    // message boxes below are skipped. For example, "/notify" alone gives true,
                    // while no arguments give false.
                    bool bSilent = bAutoStart || bRestart || bStop || bExit || NotificationAction;
                    try
                    {
                        logger.Info("CreateMutex by : " + GetProcessDescr());

                        singleInstance.CreateMutex();
                    }
                    catch (Exception e)
                    {
                        // These two exception types are treated as the instance being owned by
                        // another user: a notice unless silent, then exit. Any other exception
                        // goes to the outer catch.
                        if (e is ApplicationException || e is UnauthorizedAccessException)
                        {
                            logger.Error(e.ToString());
                            if (!bSilent)
                                Tallatix.InternetUpdate.BL.ErrorHandling.Error.InfoMessage(Tallatix.InternetUpdate.Properties.ResourcesEx.ProgramTitle + " ist bereits von einem anderen Benutzer gestartet. Bitte verwenden Sie den bereits laufenden " + Tallatix.InternetUpdate.Properties.ResourcesEx.ProgramTitle + ".");
                            return;
                        }
                        throw;
                    }

                    // Only the first process continues here; a later one takes the else branch.
                    if (singleInstance.IsSingleInstance)
                    {
                        #region first UpdateManager Process
                        // stop, therefore running instance done.
                        if (bExit)
                        {
                            // die Anwendung wurde von LiSA heruntergefahren
                            return;
                        }
                        // not shut down or restart, before another UpdateManager is running.
                        try
                        {
                            // A failing static initializer of ConfigManager surfaces as
                            // TypeInitializationException. Rethrowing its inner exception lets the
                            // typed catches below, LisaException and IOException, match the real
                            // cause.
                            try
                            {
                                // refresh the proxy-settings creating webAccess
                                ConfigManager.Instance.OpenConfigFile();

                                try
                                {
                                    Tallatix.InternetUpdate.BL.Configuration.ConfigManager.Instance.CreateWebAccess();
                                }
                                catch (Exception e)
                                {
                                    // Only /autostart suppresses this dialog, not the other silent
                                    // switches; either way the process stops without running.
                                    if (bAutoStart == false)
                                    {
                                        logger.Error(e.ToString());
                                        Tallatix.InternetUpdate.BL.ErrorHandling.Error.ShowErrorMessage(ErrorCode.WebAccessNotLoaded,
                                            "Die LxWebAccess-Komponente konnte nicht geladen werden. Der " + Tallatix.InternetUpdate.Properties.ResourcesEx.ProgramTitle + " kann nicht verwendet werden.\r\n",
                                            e.Message);
                                    }
                                    return;
                                }
                            }
                            catch (TypeInitializationException e)
                            {   // unwrap TypeInitializationException aus Firststep
                                if (e.InnerException != null)
                                    throw e.InnerException;
                                throw;
                            }
                        }
                        catch (LisaException le)
                        {
                            if (!bSilent)
                            {
                                string errorMessage = le.Message;
                                // Access problems get a prefix naming the service, and the box
                                // also shows the innermost exception's message.
                                if (le.InnerException is UnauthorizedAccessException)
                                {
                                    errorMessage = "Sie haben nicht die vom " + AppConfigValues.InfoServiceName + " benötigten Rechte:\r\n" + errorMessage;
                                }
                                System.Windows.Forms.MessageBox.Show(errorMessage + "\r\n" + le.GetBaseException().Message,
                                    AppConfigValues.InfoServiceName,
                                    System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Error);
                            }
                            return;
                        }
                        catch (IOException ice)
                        {
                            // IOException is caught before the general Exception, so errors
                            // accessing the configuration file get their own wording.
                            logger.Error("IOException beim Öffnen der Konfigurationsdatei" + ice.Message);
                            if (!bSilent)
                            {
                                System.Windows.Forms.MessageBox.Show(
                                    "Beim Zugriff auf die Konfigurationsdatei ist der folgende Fehler aufgetreten:\r\n"
                                    + ice.Message,
                                    AppConfigValues.InfoServiceName,
                                    System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Error);
                            }
                            return;

                        }
                        catch (Exception e)
                        {
                            logger.Error("Exception beim Öffnen der Konfigurationsdatei" + e.Message);
                            if (!bSilent)
                            {
                                System.Windows.Forms.MessageBox.Show(e.Message);
                            }
                            return;
                        }

                        // Shut down means simply do not start.
                        if (bStop)
                        {
                            // With /stop, configuration and web access were set up above, but no
                            // message loop starts; /exit already returned before any of it.
                            return;
                        }
                        // start the application
                        try
                        {
                            logger.Info("Starting first instance: " + GetProcessDescr());
                            // Blocks until the context ends; /autostart or /restart make CoreForm
                            // start in autostart mode.
                            Application.Run(new MyApplicationContext(args, bAutoStart || bRestart));
                        }
                        finally
                        {
                            // Damit kein Access-Error kommt, wieder entfernen
                            Tallatix.InternetUpdate.BL.Configuration.ConfigManager.Instance.CloseXml();
                            // Runs even when Run throws, so the configuration XML and the web
                            // proxy are released before the exception reaches the outer catch.
                            Tallatix.InternetUpdate.BL.Configuration.ConfigManager.Instance.ReleaseWebProxy();
                        }

                        logger.Info("Ende: after Run");
                        #endregion
                    }
                    else
                    {
                        // Check whether the other process shall be notified about...
                        if (bAutoStart)
                        {
                            // A second process started with /autostart ends quietly, without
                            // sending anything to the running one.
                            return;
                        }
                        #region secondUpdateManager
                        // second called with no args -> communicate new arguments to first process.
                        using (CopyData copyData = new CopyData())
                        {
                            logger.Info("Start:" + GetProcessDescr() + " Sende Kommandozeile an zweiten Prozess");
                            copyData.Channels.Add(CommunicationForm.channelName);
                            // Sends the whole argument array over the channel named by
                            // CommunicationForm.channelName; the using disposes the CopyData right
                            // afterwards.
                            copyData.Channels[CommunicationForm.channelName].Send(args);
                            logger.Info("Ende:" + GetProcessDescr() + " Sende Kommandozeile an zweiten Prozess (beendet).");
                        }
                        logger.Info(CultureInfo.InvariantCulture, "RaiseOtherProcess will be called.");
                        // After this call the process leaves the using blocks and ends.
                        singleInstance.RaiseOtherProcess();
                        // shut down this application afterwards
                        #endregion
                    }

                }
            }

            catch (Exception e)
            {
                // Critical exceptions are rethrown to Main; everything else is logged and shown
                // here.
                if (e is StackOverflowException)
                    throw;
                if (e is OutOfMemoryException)
                    throw;
                if (e is System.Threading.ThreadAbortException)
                    throw;

                try
                {
                    logger.Error(e.ToString());
                    // Shows the innermost exception's message together with its stack trace.
                    Error.ShowErrorMessage(ErrorCode.Unexpected, e.GetBaseException().Message, "\r\nAufruffolge:" + e.GetBaseException().StackTrace);
                }
                catch (Exception)
                {   // wenn im Abarbeiten des Catch-Blocks ein Exception geworfen wird
                    // z.B. wenn der Dispatcher nicht verfügbar ist.
                    string version = "";
                    // If even the error dialog fails, a plain message box is left.
                    // Environment.Version is the runtime version, and reading it is guarded too.
                    try
                    {
                        version = Environment.Version.ToString();
                    }
                    catch { };
                    System.Windows.Forms.MessageBox.Show("Es ist ein Fehler aufgetreten: " + e.Message + "\r\n.NET Version: " + version, "Info Service");
                    return;
                }
            }
        }
        #endregion StartInfoService

        #region telemetry
        /// <summary>
        /// Fires the telemetry event with the contexts from all feed items
        /// </summary>
        static void StartTelemetry()
        {
            try
            {
                // GetContextHelpDirs collects the folders, and GetTelemetryHelpItemFromContextHelp
                // returns the matching helpitem XML or null. Only a found item reaches
                // InitTelemetrie.
                var relevantTelemetryInfoXml = GetTelemetryHelpItemFromContextHelp(GetContextHelpDirs());
                if (relevantTelemetryInfoXml == null)
                {
                    logger.Info("Not starting telemetry since there's no context");
                    return;
                }

                if (InitTelemetrie(relevantTelemetryInfoXml))
                    logger.Info("Successfully started telemetry");
                else
                    logger.Info("Starting telemetry failed");
            }
            catch (Exception e)
            {
                logger.Error("Error while starting telemetry: " + e);
            }
        }

        static void TestTelemetry()
        {
            // Test
            var t = Telemetry.GetInstance("99999", System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
            var state = t.State;
            var r1 = new Record("testRecord", new[] { new Field("testField1", "testValue1"), new Field("testField2", "testValue2") });
            if (t.IsAcceptingRecords)
            {
                t.AddRecord(r1, true);
                logger.Info("record added to telemetry");
            }
            else
                logger.Info("telemetry is not accepting records");
        }

        /// <summary>
        /// Initializes the telemetry
        /// </summary>
        /// <param name="telemetryContext"></param>
        /// <returns></returns>
        static bool InitTelemetrie(string telemetryContext)
        {
            if (string.IsNullOrWhiteSpace(telemetryContext))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(telemetryContext));

            logger.Info("initializing telemetry");
            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            // Uses the same literal "99999" as GetInstance below and as the materialNr filter in
            // GetTelemetryHelpItemFromContextHelp.
            TelemetryTrigger.ExecuteTrigger("99999", version, null, 1, telemetryContext);

            // Anonymize Telemetry
            var telemetry = Telemetry.GetInstance("99999", version);
            telemetry.UseCompany("AnonymizedId");

            // result shows whether telemetrie is enabled depending on the last adjustments
            return telemetry.IsAcceptingRecords;
        }

        /// <summary>
        /// Extracts element <helpitem> with the <materialid> for telemetry
        /// </summary>
        /// <param name="contextHelpDirs"></param>
        /// <returns>Relevant helpitem xml as string</returns>
        static string GetTelemetryHelpItemFromContextHelp(HashSet<string> contextHelpDirs)
        {
            // Only a null argument throws here; GetContextHelpDirs always returns a set, though it
            // may be empty.
            if (contextHelpDirs == null)
                throw new ArgumentNullException(nameof(contextHelpDirs));

            string result = null;

            // HashSet enumeration order is not guaranteed, so when several folders match, which
            // folder's item is kept is not fixed either.
            foreach (var dir in contextHelpDirs)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(dir);
                if (!directoryInfo.Exists)
                    continue;
                foreach (var file in directoryInfo.GetFiles())
                {
                    // The prefix check is case-sensitive: "lxcontext.xml" is read, while
                    // "LXContext.xml" is skipped.
                    if (!file.Name.StartsWith("lxcontext"))
                        continue;
                    XmlDocument xd = new XmlDocument();
                    try
                    {
                        // Unreadable or malformed XML is logged as a warning, and the next file is
                        // tried.
                        xd.Load(file.FullName);
                    }
                    catch (Exception e)
                    {
                        logger.Warn("File '" + file.Name + "' is not valid: " + e.Message);
                        continue;
                    }

                    // Selects helpitem elements at any depth that have a dialogid child with
                    // exactly this text.
                    var nodes = xd.SelectNodes("descendant::helpitem[dialogid='Lannetra.Components.Telemetry.Trigger']");
                    bool found = false;
                    if (nodes != null)
                    {
                        foreach (XmlNode help in nodes)
                        {
                            // A plain substring test on the serialized element, including its
                            // descendants. OuterXml writes attributes in double quotes, so an
                            // attribute written with single quotes in the file still matches.
                            if (help.OuterXml.Contains("materialNr=\"99999\""))
                            {
                                found = true;
                                result = help.OuterXml;
                                break;
                            }
                        }
                    }

                    // Stops at the first matching file of this directory; the outer loop goes on,
                    // so a match in a later directory replaces result.
                    if (found)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the directories of the context help files
        /// </summary>
        /// <returns></returns>
        static HashSet<string> GetContextHelpDirs()
        {
            // Loads the feed list into the shared FeedManager and keeps a reference to it in
            // _iFeedManager.
            _iFeedManager = FeedManager.Instance;
            _iFeedManager.LoadFeedList(null);
            HashSet<string> contextHelpDirs = new HashSet<string>();
            foreach (var item in _iFeedManager.FeedItems)
            {
                // Adds one folder per feed item; items that give the same folder collapse into a
                // single entry.
                contextHelpDirs.Add(FeedManager.CheckUnzipFile(item));
            }
            // Items that give an empty string are dropped, since new DirectoryInfo("") would throw
            // ArgumentException in the search.
            contextHelpDirs.Remove(string.Empty);
            return contextHelpDirs;
        }
        #endregion

        #region critical exceptions
        static void CurrentAppDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Thrown objects that are not Exceptions are ignored. Flush writes the entry out
            // before a terminating exception ends the process.
            Exception ex = e?.ExceptionObject as Exception;
            if (ex != null)
            {
                logger.Info("Caught unhandled" + (e.IsTerminating ? ", terminating" : "") + " exception: " + ex.ToString());
                NLog.LogManager.Flush();
            }
        }
        #endregion
        #endregion methods

        #region main: StartUp
        /// <summary>
        /// WinForms dialogs and COM-based controls need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Logging is set up first so startup failures get logged; Shutdown flushes NLog
                // after a normal return.
                Logging.SetupLogging();
                StartInfoService(args);
                NLog.LogManager.Shutdown();
            }

            catch (Exception e)
            {
                // Reading the name from configuration may itself throw, so a fixed file name is
                // the fallback.
                System.String strAppName;
                try
                {
                    strAppName = Tallatix.InternetUpdate.BL.Configuration.AppConfigValues.InfoServiceName;
                }
                catch (Exception)
                {
                    strAppName = "MileRo.exe";
                }

                #region EventLog schreiben
                try
                {
                    // Writes a Warning with event id 101 and category 1 to the Application log.
                    // Any failure here is ignored, so the message box still follows.
                    using (EventLog eventL = new EventLog("Application"))
                    {
                        eventL.Source = "Application";
                        eventL.WriteEntry("Exception in UpdateManager: \n" + e?.ToString(),
                            System.Diagnostics.EventLogEntryType.Warning, 101, 1);
                    }
                }
                catch (Exception) { } // falls eventviewer.modul nicht vorhanden is
                #endregion EventLog schreiben

                // Critical exceptions leave Main after the event-log entry, so no message box is
                // attempted for them.
                if (e is StackOverflowException)
                    throw;
                if (e is OutOfMemoryException)
                    throw;
                if (e is System.Threading.ThreadAbortException)
                    throw;

                // A SecurityException gets a hint about starting the program from a network drive.
                if (e is System.Security.SecurityException)
                {
                    System.Windows.Forms.MessageBox.Show("Der Inforservice kann nicht gestartet werden. Bitte Stellen Sie sicher, "
                                    + "dass er nicht von einem Netzlaufwerk gestartet ist. " + e.Message, strAppName);
                }
                else
                {
                    string sDetails = "";
                    Exception baseException = e.GetBaseException();
                    // Details are added only when an inner cause exists; for example, an
                    // IOException wrapped in a TypeInitializationException shows both messages.
                    if (baseException != e)
                        sDetails = "\r\nDetails zur Fehlerursache:" + baseException.Message;
                    System.Windows.Forms.MessageBox.Show(string.Format(
                        "Der Infoservice kann nicht gestartet werden: \r\n{0}{1}\r\nSuchen Sie ggf. auf " + Tallatix.InternetUpdate.Properties.ResourcesEx.SupportLink + " nach dieser Fehlermeldung\r\n",
                        e.Message,
                        sDetails), strAppName);
                }
            }
        }
        #endregion main: StartUp
    }
}
