namespace Tallatix.InternetUpdate.Properties
{
    using System;

    /// <summary>
    /// Texts and names of the Info Service from the appSettings of MileRo.exe.config; the same keys
    /// and defaults as ResourcesEx of the business layer, plus the name of the feedback log file.
    /// </summary>
    internal class ResourcesEx
    {
        internal static string GetValueFromAppConfig(string key, string defaultvalue)
        {
            try
            {
                System.Configuration.AppSettingsReader reader = new System.Configuration.AppSettingsReader();
                return reader.GetValue(key, typeof(String)).ToString();
            }
            catch
            {
                return defaultvalue;
            }
        }

        public static string ProgramTitle => GetValueFromAppConfig("programtitle", "Tallatix Info Service");

        internal static string SupportLink => GetValueFromAppConfig("supportlink", "https://www.vendor.example/support/");

        internal static string LogFileName => GetValueFromAppConfig("logfilename", "UpdateManager.log");

        internal static string FeedbackLogFileName => GetValueFromAppConfig("feedbacklogfilename", "UpdateManagerFeedback.log");

        internal static string LogFolder => GetValueFromAppConfig("logfolder", @"Tallatix\Update Manager");

        internal static string LogArchive => GetValueFromAppConfig("logarchive", @"Tallatix\Update Manager\logArchives");

        internal static string MutexAssembly => GetValueFromAppConfig("mutexassembly", "LxUpdateManager");

        internal static string MutexIdentifier => GetValueFromAppConfig("mutexidentifier", "lxUpdateManager");

        internal static string ChannelName => GetValueFromAppConfig("channelname", "LxIUUM_CmdLine");
    }
}
