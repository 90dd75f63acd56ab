/*
 * Assembles Lisa feedback as XML and routes it through a local store to an upload component. The
 * constructor builds a FeedbackInfo document with header and system data. CreateFeedback fills its
 * FeedbackInfo/FeedbackData node with a serialized LisaFeedback, given directly or built from an
 * installation result. SendFeedback appends the document to the store kept by
 * CondesedFeedbackManager. SendCondensedFeedback later writes each condensed feedback to a temp
 * folder, hands the file list to the COM uploader, resets the store and deletes the temp files.
 * The constructor, SendFeedback and SendCondensedFeedback first check IsFeedBackAllowedToSend,
 * which returns false, so they stop there.
 */
using System.Reflection;
using Hmg.InstallationService.Common;
using Tallatix.InternetUpdate.BL.Properties;
using Microsoft.Win32;
using NLog;

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Tallatix.InternetUpdate.BL.Feedback
{
    public class FeedbackManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Built once by the constructor and left null when the constructor returns early.
        /// CreateFeedback replaces the content of its FeedbackData node on each call.
        /// </summary>
        private readonly XmlDocument _feedbackDataDoc;
        /// <summary>
        /// Owns the local feedback store: SendFeedback writes to it, and SendCondensedFeedback
        /// reads it and resets it.
        /// </summary>
        private CondesedFeedbackManager _condesedFeedbackManager = new CondesedFeedbackManager();

        private const string RegKeyTallatixUpdateManager = @"Software\Tallatix\Gemeinsame Dateien\Update Manager";
        private const string RegKeyFeedbackAllowedString = @"SendFeedback";
        private const string RegKeyTallatixContextHelp = @"Software\Tallatix\ContextHelp";
        private const string RegKeyContextHelpDebug = @"Debug";
        /// <summary>
        /// Set only by ReadContextHelpDebugRegKey. When true, SendCondensedFeedback leaves the
        /// written feedback files in the temp folder.
        /// </summary>
        private bool _contextHelpDebug;

        /// <summary>
        /// Relative XPath evaluated from the document node, so it matches the FeedbackData child of
        /// the root FeedbackInfo element. FeedbackWrapper reuses it to write condensed data back.
        /// </summary>
        internal const string FeedbackDataNodeString = @"FeedbackInfo/FeedbackData";

        /// <summary>
        /// True only while the schema path points to the temp file the getter created.
        /// </summary>
        private bool _xsdToValidateLisaFeedbackIsTempFile;
        private string _xsdToValidateLisaFeedback;

        /// <summary>
        /// Cache for MacAddress; null means the address is not yet determined or the last lookup
        /// threw.
        /// </summary>
        private string _macAddress;

        /// <summary>
        /// Filled by both AddFilesToUpload overloads in call order; duplicates are kept.
        /// </summary>
        private readonly List<string> _filesToUpload = new List<string>();

        /// <summary>
        /// Returns the constant false, so every gated entry point stops at its first check.
        /// </summary>
        public bool IsFeedBackAllowedToSend {
            get { return false; }
        }

        /// <summary>
        /// Checks if the user allows to send feedback - thus checks the telemtry settings
        /// </summary>
        /// <returns>True if the user allow the feedback</returns>
        private bool IsFeedBackAllowedByTelemetrySettings
        {
            get { return Lannetra.Telemetry.UserPermission.TelemetrySettings.IsTelemetryEnabled(); }
        }

        public ReadOnlyCollection<string> FilesToUpload
        {
            get
            {
                // Each call returns a new read-only view over the live list: files added later
                // show through it, but callers cannot change the list.
                return new ReadOnlyCollection<string>(_filesToUpload);
            }
        }

        public string XsdPathToValidateLisaFeedback
        {
            get
            {
                // A null or empty path means no schema file exists yet. The getter then writes the
                // embedded schema resource into a new temp file and marks it temporary. After
                // ValidateLisaFeedback deletes that file and clears the path, the next read writes
                // a fresh copy.
                if (String.IsNullOrEmpty(_xsdToValidateLisaFeedback))
                {
                    _xsdToValidateLisaFeedback = Path.GetTempFileName();
                    using (var sw = new StreamWriter(_xsdToValidateLisaFeedback))
                    {
                        sw.Write(Resources.LisaFeedbackV1_0);
                        _xsdToValidateLisaFeedbackIsTempFile = true;
                        Logger.Info(@"LisaFeedbackV1_0 written to temp file {0}. This MUST NOT happen in Release, just in Debug!", _xsdToValidateLisaFeedback);
                    }
                }
                return _xsdToValidateLisaFeedback;
            }
            set
            {
                // A path set by a caller clears the temp flag, so validation never deletes that
                // file.
                _xsdToValidateLisaFeedback = value;
                _xsdToValidateLisaFeedbackIsTempFile = false;
            }
        }

        public bool IncludeSystemInfo { get; set; }
        public bool IncludeProductInfo { get; set; }
        public bool IncludeModulesLoadedBySystemInfo { get; set; }
        public bool IncludeModulesLoadedByProcessInfo { get; set; }
        public bool IncludeLisaData { get; set; }

        public XmlDocument FeedbackData
        {
            get { return _feedbackDataDoc; }
        }

        /// <summary>
        /// Defaults include system, product and Lisa data and leave out both module lists.
        /// </summary>
        public FeedbackManager()
            : this(true, true, false, false, true) { }

        public FeedbackManager(bool includeSystemInfo, bool includeProductInfo, bool includeModulesLoadedBySystemInfo, bool includeModulesLoadedByProcessInfo, bool includeLisaData)
        {
            // When not allowed, _feedbackDataDoc stays null and the options keep their defaults;
            // SendFeedback then stores nothing and CreateFeedback logs its failure on the null document.
            if (!IsFeedBackAllowedToSend)
            {
                return;
            }

            // CreateCommonFeedbackInfo rethrows its exceptions, so a failure here makes the
            // constructor throw before the options and the registry flag are set.
            _feedbackDataDoc = CreateCommonFeedbackInfo();
            IncludeSystemInfo = includeSystemInfo;
            IncludeProductInfo = includeProductInfo;
            IncludeModulesLoadedBySystemInfo = includeModulesLoadedBySystemInfo;
            IncludeModulesLoadedByProcessInfo = includeModulesLoadedByProcessInfo;
            IncludeLisaData = includeLisaData;

            // Read once per instance, so a changed registry value affects only managers created
            // afterwards.
            ReadContextHelpDebugRegKey();
        }

        /// <summary>
        /// Send the condensed feedback from the local folder in the TallatixInformationServiceFeedback folder
        /// </summary>
        public void SendCondensedFeedback()
        {
            // Reading FeedbacksFolder also creates the temp folder. A null result means the temp
            // path was not available, and then nothing is read, sent or reset.
            if (!IsFeedBackAllowedToSend || FeedbacksFolder == null)
            {
                return;
            }

            // ToArray runs the lazy projection once, so each FeedbackXml getter writes its count
            // and period into its document before saving. With an empty store nothing is uploaded
            // and the store is not reset.
            var condensedFeedbacks = _condesedFeedbackManager.GetCondensedFeedbacks().ToArray();
            if (condensedFeedbacks.Any())
            {
                LxUpload.UploadManager uploader = new LxUpload.UploadManagerClass();
                var reportType = Convert.ToInt32(LxUpload.enumReport.enumReportLisa);
                var files = new List<string>();

                for (var i = 0; i < condensedFeedbacks.Length; ++i)
                {
                    var condensedFeedback = condensedFeedbacks[i];

                    // The loop index keeps names distinct when several files get the same
                    // timestamp, which resolves only to hundredths of a second. The first feedback
                    // gets index 0 and the second index 1 in otherwise equal names.
                    var feedbackFile = Path.Combine(FeedbacksFolder, string.Format("Feedback_Lisa_{0}_{1:d_M_yyyy_HH_mm_ss_ff}{2}",i, DateTime.Now, ".xml"));
                    condensedFeedback.Save(feedbackFile);
                    files.Add(feedbackFile);
                }

                // The uploader takes one semicolon-separated string, so two files become
                // "path0;path1".
                var uploadFileList = string.Join(";", files);

                Logger.Info(@"upload, uploadFileList = {0}, identifier = {1}{2}'{3}' is the feedbackdata file. It is deleted after it was sent.",
                    uploadFileList, reportType, Environment.NewLine, uploadFileList);
                try
                {
                    // Any exception from the uploader is caught and logged below, so a failed
                    // upload does not reach the caller.
                    uploader.UploadFileList(uploadFileList, reportType, 0);
                    Logger.Info(CultureInfo.InvariantCulture, "Feedback sent successfully");
                }
                catch (System.Runtime.InteropServices.COMException comException)
                {
                    Logger.Fatal(@"COM Exception inLxUpload: {0}, {1}", comException.ErrorCode, comException.Message);
                }
                catch (Exception exception)
                {
                    Logger.Fatal(@"Exception inLxUpload: {0}, {1}", exception.GetType(), exception.Message);
                }
                finally
                {
                    // Runs after success and failure alike, so the stored entries are dropped and
                    // a new period starts even when the upload threw. The temp files stay only
                    // when the ContextHelp Debug registry value was above zero at construction.
                    _condesedFeedbackManager.ResetLocalFeedbackFile();
                    if (!_contextHelpDebug)
                    {
                        DeleteTemporaryFeedbackFiles();
                    }
                }
            }
        }

        public void SendFeedback()
        {
            if (!IsFeedBackAllowedToSend)
            {
                return;
            }
            // Only appends to the local store, and nothing is uploaded until SendCondensedFeedback
            // runs. CreateFeedback must fill FeedbackData before this call. Otherwise the stored
            // entry has no LisaFeedback element, which FeedbackWrapper reports as invalid.
            _condesedFeedbackManager.SaveLocalFeedback(_feedbackDataDoc.OuterXml);
        }


        /// <summary>
        /// Adds LisaData to the already created feedback file - InstClassInfo | CsData
        /// </summary>
        /// <param name="lisaFeedback"></param>
        public void CreateFeedback(LisaFeedback lisaFeedback)
        {
            try
            {
                // Overwrites version and error code on the caller's object. ToString(4) gives all
                // four version parts, for example 1.2.3.4.
                lisaFeedback.LisaVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
                lisaFeedback.ErrorCode = GetErrorCode(lisaFeedback.ErrorDescription);
                var lisaFeedbackXml = lisaFeedback.ToXmlDocument();

                // When the constructor returned early, the document is null and this lookup
                // throws; the catch below logs that instead of rethrowing.
                var lisaFeedbackNode = _feedbackDataDoc.SelectSingleNode(FeedbackDataNodeString);
                if (lisaFeedbackNode == null)
                {
                    Logger.Fatal(@"Cannot add LisaFeedbackData because the node {0} does not exist in the feedback xml", FeedbackDataNodeString);
                }
                else
                {
                    //append here childnode lisaFeedback.NodeName to _feedbackDataNode
                    lisaFeedbackNode.InnerXml = lisaFeedbackXml.InnerXml;
                }
            }
            catch (Exception exception)
            {
                // Every failure ends here, serialization errors included, and the caller gets no
                // sign that nothing was added.
                Logger.Fatal("Exception in CreateFeedback(LisaFeedback): {0} {1} {2}{3}{2}{2}",
                  exception.GetType(), exception.Message, Environment.NewLine, exception.StackTrace);
            }
        }

        /// <summary>
        /// Extracts error codes from free text. Null or empty input gives an empty string, and any
        /// regex failure also gives an empty string.
        /// </summary>
        public static string GetErrorCode(string errorDescription)
        {
            try
            {
                var results = new List<string>();
                if (string.IsNullOrEmpty(errorDescription))
                {
                    return string.Empty;
                }
                // Matches "Fehlernummer" or "Errorcode" in any case at a word boundary, then an
                // optional single space, an optional colon, any spaces, and a run of word
                // characters that may be empty.
                const string regEx = @"\b(Fehlernummer|Errorcode)[\s]?[:]?[\s]*\w*";
                for (Match match = Regex.Match(errorDescription, regEx, RegexOptions.IgnoreCase); match.Success; match = match.NextMatch())
                {
                    string matchValue = match.Groups[0].Value.Trim();
                    string[] tmp = matchValue.Split(':');
                    // A match with one colon keeps only the text after it, and other matches are
                    // kept whole. Example: "Errorcode: 42" gives "42", "fehlernummer 7" gives
                    // "fehlernummer 7", and "Errorcode:" gives an empty entry.
                    if (tmp.Length == 2)
                    {
                        results.Add(tmp[1].Trim());
                    }
                    else
                    {
                        results.Add(matchValue.Trim());
                    }
                }
                // Several codes are joined with ';', and text without any match returns an empty
                // string.
                return string.Join(";", results);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        // With the revised Lisa Service, it is no longer possible to receive a LisaFeedback object
        // Instead we need to work with InstallationComplete and InstallationProgress EventObjects
        public void CreateFeedback(InstallationCompleteEventArgs arg)
        {
            Logger.Info("Create Feedback from instance of InstallationCompleteEventArgs");

            try
            {
                // The InstallationService (Lisa Core) has been cancelled
                if (arg.Result == Hmg.InstallationService.Common.ActionResult.Cancel)
                    return;

                // The InstallationService (Lisa) was aborted with an undefined Problem
                if (arg.Result == Hmg.InstallationService.Common.ActionResult.Aborted)
                    return;

                // Only Successful, SuccessfulReboot and Failed results reach the switch with a
                // feedback record; in this method the operation is Installation.
                LisaFeedback lisaFeedback = new LisaFeedback()
                                                {
                                                    Update = FeedbackUpdate.Convert(arg.Update),
                                                    Operation = Operation.Installation,
                                                };
                
                // Both successful results map to Successful, so a required reboot is not visible
                // in the feedback.
                switch (arg.Result)
                {
                    case Hmg.InstallationService.Common.ActionResult.Successful:
                    case Hmg.InstallationService.Common.ActionResult.SuccessfulReboot:
                        lisaFeedback.Result = ActionResult.Successful;
                        break;

                    case Hmg.InstallationService.Common.ActionResult.Failed:
                        lisaFeedback.Result = ActionResult.Failed;

                        // The Failed branch expects arg.Error to be set; a null Error throws, and
                        // the catch below logs it without creating feedback.
                        lisaFeedback.ErrorDescription   = arg.Error.Message;

                        if (arg.Error.InnerException != null)
                            lisaFeedback.ErrorDescription += Environment.NewLine + arg.Error.InnerException.Message;

                        lisaFeedback.ErrorType          = arg.Error.GetType().Name;
                        // The stack trace goes into Method, which LisaFeedback.IsSame compares.
                        // Condensed failures therefore merge only when exception type and stack
                        // trace both match.
                        lisaFeedback.Method             = arg.Error.StackTrace;

                        break;

                    // Any other result creates no feedback.
                    default: return;
                }

                // Hands over to the overload that sets version and error code and fills the
                // FeedbackData node.
                CreateFeedback(lisaFeedback);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in CreateFeedback from InstallationCompleteEventArgs: {0}", ex.Message);
            }
        }
        
        /// <summary>
        /// Validates the lisafeedback. All lisaFeedbacks are validated in Debug Mode.
        /// In xsd there may be minMax, attribute requiered settings, which may NOT concern us. 
        /// </summary>
        /// <param name="lisaFeedbackDoc"></param>
        [Conditional("DEBUG")]
        public void ValidateLisaFeedback(XmlDocument lisaFeedbackDoc)
        {
            // Because of the Conditional attribute, calls are removed from callers compiled
            // without DEBUG. Reading this property may create the temp schema file.
            var xsdPath = XsdPathToValidateLisaFeedback;
            Logger.Info(@"Start validating lisa feedback with {0}", xsdPath);
            if (String.IsNullOrEmpty(xsdPath))
            {
                Logger.Info(String.Format(Ci, @"do not validate Lisa Feedback because no xsd file was specified"));
                return;
            }
            if (!File.Exists(xsdPath))
            {
                return;
            }

            try
            {
                // The empty target namespace makes the schema apply to elements without a
                // namespace.
                lisaFeedbackDoc.Schemas.Add(@"", xsdPath); //the "" means: use global namespace
                // Validation problems go to this handler instead of throwing: errors are logged as
                // fatal and warnings as info.
                lisaFeedbackDoc.Validate(new ValidationEventHandler((o, e) =>
                    {
                        if (e.Severity == XmlSeverityType.Error)
                        {
                            var text = String.Format(Ci, "lisafeedback dit not validate with {0} in line {1}, position {2}, {4}Message{4}{3} {4}lisafeedback.xml:{4}{5}{4}",
                                xsdPath, e.Exception.LineNumber, e.Exception.LinePosition, e.Exception.Message, Environment.NewLine,
                                lisaFeedbackDoc.OuterXml);
                            Logger.Fatal(text);
                        }
                        if (e.Severity == XmlSeverityType.Warning)
                        {
                            var text = String.Format("lisafeedback validated with warning using {0} in Message{1} {2}lisafeedback.xml:{4}{3}{4}",
                                xsdPath, e.Exception.Message, Environment.NewLine,lisaFeedbackDoc.OuterXml, Environment.NewLine);
                            Logger.Info(text);
                        }
                        Logger.Info("lisafeedback successfully validated.");
                    }));
            }
            catch (Exception e)
            {
                Logger.Fatal("lisafeedback could not be validated with {0}: {1}", xsdPath, e.Message);
            }
            finally
            {
                // The temp schema is removed also when validation threw.
                if (_xsdToValidateLisaFeedbackIsTempFile)
                {
                    File.Delete(xsdPath);
                    // Clearing the path makes the next read of XsdPathToValidateLisaFeedback write
                    // a new temp file.
                    _xsdToValidateLisaFeedback = String.Empty;
                }
            }
        }

        public void AddFilesToUpload(IList<string> files)
        {
            // Null or empty input is ignored. Otherwise items are appended in order, null entries
            // and duplicates included.
            if (files == null || files.Count == 0)
            {
                return;
            }
            try
            {
                foreach (var file in files)
                {
                    _filesToUpload.Add(file);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(@"{0}: {1}", exception.GetType(), exception.Message);
            }
        }
        
        public void AddFilesToUpload(string file)
        {
            // Null or empty names are ignored.
            if (String.IsNullOrEmpty(file))
            {
                return;
            }
            try
            {
                _filesToUpload.Add(file);
            }
            catch (Exception exception)
            {
                Logger.Error(@"{0}: {1}", exception.GetType(), exception.Message);
            }
        }
        
        /// <summary>
        /// Builds the envelope every stored entry shares. The header holds the feedback type, a
        /// local timestamp and a new GUID. It also holds fixed product text, plus system data with
        /// the hashed MAC address, machine name and OS version.
        /// </summary>
        public XmlDocument CreateCommonFeedbackInfo()
        {
            Logger.Info("CreateCommonFeedbackInfo");
            Logger.Info("Attention! Currently no common info like system- or product info is included");
            var doc = new XmlDocument();
            try
            {
                var fbInfo = new FeedbackInfo
                {
                    CommonData = new FeedbackInfoCommonData(),
                    FeedbackHeader = new FeedbackInfoFeedbackHeader(),
                    FeedbackData = new FeedbackInfoFeedbackData(),
                    version = "1.0",
                };

                fbInfo.FeedbackHeader.Encrypted = false;
                fbInfo.FeedbackHeader.FeedbackType = tFeedbackType.LisaFeedback;
                fbInfo.FeedbackHeader.Timestamp = DateTime.Now;
                // Format D gives the 36-character hyphenated form, so each manager's document gets
                // its own identifier.
                fbInfo.FeedbackHeader.Guid = Guid.NewGuid().ToString(@"D");
                fbInfo.FeedbackHeader.SenderInfo = new FeedbackInfoFeedbackHeaderSenderInfo()
                {
                    ProductInfo = new ProductInfo()
                    {
                        Product = @"ProductInfo is unknown in LisaFeedback (Lisa does not run in an application context), but can be inferred from MSI[Product|Setup]Code"
                    }
                };

                // A hashing failure leaves the MAC field empty instead of aborting the document.
                var hashedMacAddress = string.Empty;
                try 
                {
                    hashedMacAddress = MacAdressHandling.GetHashedMacAdress(MacAddress);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Unable to hash the mac Address: Stack:" + exception.StackTrace);
                }
                fbInfo.CommonData.SystemInfo = new SystemInfo()
                {
                    MACAddress = hashedMacAddress,
                    MachineName = Environment.MachineName
                };
                fbInfo.CommonData.SystemInfo.OSVersion = Environment.OSVersion.Version.ToString();

                // The navigator's writer puts the serialized nodes straight into doc, and they are
                // committed when the writer is disposed at the end of the using block, before doc
                // is returned.
                using (var writer = doc.CreateNavigator().AppendChild())
                {
                    var serializer = new XmlSerializer(typeof(FeedbackInfo));
                    serializer.Serialize(writer, fbInfo);
                }
            }
            catch (Exception exception)
            {
                Logger.Fatal(@"Exception in CreateCommonFeedbackInfo: {0}, {1}", exception.GetType(), exception.Message);
                // Rethrown after logging, so the constructor that calls this fails as well.
                throw;
            }
            return doc;
        }

        private void ReadContextHelpDebugRegKey()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegKeyTallatixContextHelp))
                {
                    if (key != null)
                    {
                        object regKeyValue = key.GetValue(RegKeyContextHelpDebug);
                        // True only when the value exists and converts to a number above zero,
                        // such as 1. Zero or a missing key leaves it false, and an unconvertible
                        // value is caught and sets false.
                        _contextHelpDebug = regKeyValue != null && Convert.ToInt32(regKeyValue) > 0;
                    }
                }
            }
            catch (Exception)
            {
                _contextHelpDebug = false;
            }
        }

        private string MacAddress
        {
            get
            {
                // Only a non-null result is cached. A throwing lookup leaves null and is retried
                // on the next read, while an empty string from GetMacAdress stays cached.
                if (_macAddress == null)
                {
                    try
                    {
                        _macAddress = GetMacAdress();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(@"Error determining the MAC Addess {0}, {1}", ex.Message, ex.GetType());
                    }
                }
                return _macAddress;
            }
        }


        /// <summary>
        /// Queries the WMI network adapters in the order returned and takes the first non-empty MAC
        /// address. With none found it returns an empty string, and WMI exceptions reach the
        /// caller.
        /// </summary>
        public static string GetMacAdress()
        {
            string result = string.Empty;
#pragma warning disable 0168
            using (var mc = new ManagementClass("Win32_NetworkAdapter"))
            {
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    if (mo != null && mo["MacAddress"] != null)
                    {
                        result = mo["MACAddress"].ToString();
                        if (!string.IsNullOrEmpty(result))
                        {
                            break;
                        }
                    }
                }
            }
#pragma warning restore 0168
            return result;
        }

        private void DeleteTemporaryFeedbackFiles()
        {
            // Deletes every file in the folder, not only those written by this call. Each delete
            // is tried separately, so one failing file does not stop the rest.
            foreach (var file in Directory.GetFiles(FeedbacksFolder))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to delete temporary feedback file");
                }
            }
        }

        /// <summary>
        /// Returns the name of the TallatixInformationServiceFeedbacks folder in the Temp folder,
        /// if the folder could not be created null is returned.
        /// </summary>
        /// <returns>The TallatixInformationServiceFeedbacks folder.</returns>
        private String FeedbacksFolder
        {
            get
            {
                string tempFolder = null;
                try
                {
                    // A SecurityException yields null, and other failures propagate, including
                    // those from CreateDirectory below.
                    tempFolder = Path.GetTempPath();
                }
                catch (SecurityException se)
                {
                    Logger.Error(se,"The caller does not have the required permissions por Temp path.");
                    return null;
                }

                if (String.IsNullOrEmpty(tempFolder))
                {
                    Logger.Fatal(@"No Feedback is sent because temporary directory '{0}' could not be created.", tempFolder);
                    return null;
                }

                String directoryLocation = Path.Combine(tempFolder, @"TallatixInformationServiceFeedbacks");
                // Runs on every read and does nothing when the folder already exists.
                Directory.CreateDirectory(directoryLocation);
                return directoryLocation;
            }
        }
    }
}
