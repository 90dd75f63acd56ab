/*
 * Configures NLog at startup. It looks for a logging.config file in NLog's candidate config
 * directories and in the current directory, and loads the first one found. If none exists, the
 * searched paths are reported as warnings to NLog's internal log and to the Windows Application
 * event log. Any missing named targets and rules are then added with defaults, so the program logs
 * to files even without a config file, and existing loggers are reconfigured. Any exception during
 * setup is swallowed so that logging problems do not stop the caller.
 */
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.Properties;
using NLog;
using NLog.Targets;
using NLog.Targets.Wrappers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tallatix.InternetUpdate
{
	internal static class Logging
	{
		internal static void SetupLogging()
		{
			try
			{
				// The file configuration must be loaded first so that AssureLoggerIsInit only
				// fills in what it lacks.
				SetLoggingConfigDir();

				AssureLoggerIsInit();
				LogManager.ReconfigExistingLoggers();
			}
			catch (Exception)
			{
			}
		}

		private static void SetLoggingConfigDir()
		{
			try
			{
				var paths = new List<string>();
				var factory = new LogFactory();
				factory.GetCandidateConfigFilePaths().ToList().ForEach(p => paths.Add(Path.GetDirectoryName(p)));
				paths.Add(Directory.GetCurrentDirectory());
				// Several candidate files can share one directory; Distinct makes each directory
				// searched only once.
				paths = paths.Distinct().ToList();
				foreach (var path in paths)
				{
					var configPath = path + "\\logging.config";
					if (File.Exists(configPath))
					{
						LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration(configPath);
						return;
					}
				}
				var searchedPaths = string.Join(", ", paths);
				NLog.Common.InternalLogger.Warn("Logging config not found." + "Path: '" + searchedPaths + "'");
				using (var eventLog = new EventLog("Application"))
				{
					eventLog.Source = "Application";
					eventLog.WriteEntry("logging config not found. Path: '" + searchedPaths + "'", EventLogEntryType.Warning, 101, 1);
				}
			}
			catch (Exception ex)
			{
				try
				{
					NLog.Common.InternalLogger.Warn("Exception setting logging configuration: \n" + ex);
					using (var eventLog = new EventLog("Application"))
					{
						eventLog.Source = "Application";
						eventLog.WriteEntry("Exception in UpdateManager: \n" + ex, EventLogEntryType.Warning, 101, 1);
					}
				}
				catch (Exception)
				{
					NLog.Common.InternalLogger.Warn("Exception writing to eventlog: \n" + ex);
				}
			}
		}

		private static void AssureLoggerIsInit()
		{
			if (LogManager.Configuration == null)
				LogManager.Configuration = new NLog.Config.LoggingConfiguration();

			// A target with this name but a different type yields null here and is treated as
			// missing.
			SplitGroupTarget feedBackTarget = LogManager.Configuration.ConfiguredNamedTargets.FirstOrDefault(t => t.Name.Equals("feedback")) as SplitGroupTarget;
			bool added = false;

			FileTarget fileTarget = LogManager.Configuration.ConfiguredNamedTargets.FirstOrDefault(t => t.Name.Equals("file")) as FileTarget;
			FileTarget feedbackFileTarget = LogManager.Configuration.ConfiguredNamedTargets.FirstOrDefault(t => t.Name.Equals("feedbackFile")) as FileTarget;

			if (feedBackTarget == null)
			{
				feedBackTarget = new SplitGroupTarget("feedback");

				LogManager.Configuration.AddTarget(feedBackTarget);
				added = true;
			}

			if (fileTarget == null)
			{
				fileTarget = new FileTarget("file");
				fileTarget.FileName = Path.Combine(PathProvider.GetLogFolder(), ResourcesEx.LogFileName);
				// Doubled braces yield a literal {#}, so a LogFileName of "update.log" gives the
				// archive name "update{#}.log", where NLog inserts the archive number; with daily
				// rolling, at most 45 archives are kept.
				fileTarget.ArchiveFileName = Path.Combine(PathProvider.GetLogArchive(), $"{Path.GetFileNameWithoutExtension(ResourcesEx.LogFileName)}{{#}}.log");
				fileTarget.ArchiveNumbering = ArchiveNumberingMode.Rolling;
				fileTarget.MaxArchiveFiles = 45;
				fileTarget.ArchiveEvery = FileArchivePeriod.Day;
				fileTarget.Layout = "${longdate}|${processid}|${threadid}|${level:uppercase=true}|${callsite}|${message}";

				LogManager.Configuration.AddTarget(fileTarget);

				// Files are added to the split group only when the group was created above, so a
				// group from the config file keeps its configured members.
				if (added)
				{
					feedBackTarget.Targets.Add(fileTarget);
				}

			}

			if (feedbackFileTarget == null)
			{
				feedbackFileTarget = new FileTarget("feedbackFile");
				feedbackFileTarget.FileName = Path.Combine(PathProvider.GetLogFolder(), ResourcesEx.FeedbackLogFileName);
				feedbackFileTarget.ArchiveFileName = Path.Combine(PathProvider.GetLogArchive(), $"{Path.GetFileNameWithoutExtension(ResourcesEx.FeedbackLogFileName)}{{#}}.log");
				feedbackFileTarget.ArchiveNumbering = ArchiveNumberingMode.Rolling;
				feedbackFileTarget.MaxArchiveFiles = 45;
				feedbackFileTarget.ArchiveEvery = FileArchivePeriod.Day;
				feedbackFileTarget.Layout = "${longdate}|${level:uppercase=true}|${callsite}|${message}";

				LogManager.Configuration.AddTarget(feedbackFileTarget);

				if (added)
				{
					feedBackTarget.Targets.Add(feedbackFileTarget);
				}

			}


			// Each default rule is added only if no rule with the same name pattern exists,
			// whatever that rule's levels or targets; this one sends Error and Fatal from every
			// logger to both files.
			if (!LogManager.Configuration.LoggingRules.Any(t => t.LoggerNamePattern.Equals("*")))
			{
				var errorRule = new NLog.Config.LoggingRule
				{
					LoggerNamePattern = "*",
					Targets = { feedbackFileTarget, fileTarget }
				};
				errorRule.EnableLoggingForLevels(LogLevel.Error, LogLevel.Fatal);

				LogManager.Configuration.LoggingRules.Add(errorRule);
			}

			if (!LogManager.Configuration.LoggingRules.Any(t => t.LoggerNamePattern.Equals("Tallatix.InternetUpdate.*")))
			{
				var applicationRule = new NLog.Config.LoggingRule
				{
					LoggerNamePattern = "Tallatix.InternetUpdate.*",
					Targets = { fileTarget }
				};
				// Covers Info through Fatal, so this rule does not write Debug and Trace messages
				// from the program's loggers.
				applicationRule.EnableLoggingForLevels(LogLevel.Info, LogLevel.Fatal);

				LogManager.Configuration.LoggingRules.Add(applicationRule);
			}

			if (!LogManager.Configuration.LoggingRules.Any(t => t.LoggerNamePattern.Equals("feedback")))
			{
				// Matches only the logger named exactly feedback; the split group passes each
				// event to all of its member targets.
				var feedbackRule = new NLog.Config.LoggingRule
				{
					LoggerNamePattern = "feedback",
					Targets = { feedBackTarget }
				};
				feedbackRule.EnableLoggingForLevels(LogLevel.Info, LogLevel.Fatal);

				LogManager.Configuration.LoggingRules.Add(feedbackRule);
			}

			LogManager.ReconfigExistingLoggers();
		}



	}
}
