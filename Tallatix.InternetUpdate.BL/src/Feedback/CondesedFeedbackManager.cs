/*
 * Keeps a local text store of feedback XML entries under the machine-wide application data folder,
 * and condenses it on request. ResetLocalFeedbackFile starts the store with a header element
 * holding the period start. SaveLocalFeedback appends entries after it, and every record ends with
 * the separator line. GetCondensedFeedbacks reads the store through StoredFeedbacks and wraps each
 * entry in a FeedbackWrapper. It merges equal entries by raising a count and returns one document
 * per distinct feedback. After sending, ResetLocalFeedbackFile overwrites the store and starts a
 * new period.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using NLog;

namespace Tallatix.InternetUpdate.BL.Feedback
{
    public class CondesedFeedbackManager
    {
        private const string FeedbackStorageFileName = "TallatixInformationServiceFeedbacks.txt";
        private const string TallatixFolder = "Tallatix";
        private const string LisaFolder = "Update Manager";
        /// <summary>
        /// Written after the header and after each entry, so every record in the store ends with
        /// this marker.
        /// </summary>
        internal const string FeedbackSeparator = "<FeedbackEntrySeparator/>";

        public static string FeedbackStorageFilePath
        {
            get
            {
                // The path is the same for every user of the machine. Nothing here creates the two
                // folders, so when they are missing the writes below throw and only a log entry
                // results.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), TallatixFolder, LisaFolder, FeedbackStorageFileName);
            }
        }

        /// <summary>
        /// Saves the feedback localy to support deduplication and rate limiting 
        /// </summary>
        /// <param name="feedbackContent"></param>
        public void SaveLocalFeedback(string feedbackContent)
        {
            try
            {
                // When the file is missing, a header with the current time is written first, so
                // the first entry always follows a period start.
                if (!File.Exists(FeedbackStorageFilePath))
                {
                    ResetLocalFeedbackFile();
                }

                // Entries are only appended here and never deduplicated; merging happens when
                // reading. Any failure is logged and that entry is lost.
                File.AppendAllText(FeedbackStorageFilePath, feedbackContent + Environment.NewLine + FeedbackSeparator);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Failed to save feedback");
            }
        }

        /// <summary>
        /// This function will reset the feedback file, as should be done after the feedback is sent
        /// </summary>
        public void ResetLocalFeedbackFile()
        {
            // Up to three attempts, 100 ms apart. After the third failure the method returns,
            // having only logged warnings.
            const int maxTries = 3;
            const int retryDelayMs = 100;
            for (var i = 0; i < maxTries; ++i)
            {
                try
                {
                    // The doubled braces leave a literal {0} in the template, which the next
                    // Format fills with the timestamp. Example: HeadNode "H" and PeriodStartNode
                    // "P" give "<H><P>{0}</P></H>".
                    var periodStartTag = string.Format("<{0}><{1}>{{0}}</{1}></{0}>", StoredFeedbacks.HeadNode, StoredFeedbacks.PeriodStartNode);
                    var overwrittenContent = string.Format(periodStartTag, CustomParser.ToString(DateTime.Now));

                    // WriteAllText replaces the whole file, so all stored entries are dropped
                    // together with the old period start.
                    File.WriteAllText(FeedbackStorageFilePath, overwrittenContent + Environment.NewLine + FeedbackSeparator);
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Warn(ex, "Failed to clear the feedbacks file");
                    Thread.Sleep(retryDelayMs);
                    continue;
                }
                // Reached only after a successful write; a failed attempt skips it through
                // continue.
                break;
            }
        }

        /// <summary>
        /// Get Condensed feedback by deduplicating them
        /// </summary>
        /// <returns>List of feedbacks</returns>
        public IEnumerable<XmlDocument> GetCondensedFeedbacks()
        {
            var feedbackWrappers = new List<FeedbackWrapper>();
            try
            {
                var storedFeedbacks = new StoredFeedbacks();
                foreach (string feedback in storedFeedbacks.Feedbacks)
                {
                    var wrapper = new FeedbackWrapper(feedback, storedFeedbacks.PeriodStart);
                    if (wrapper.IsValid)
                    {
                        // Linear search over the wrappers found so far, and the first equal one
                        // absorbs the entry. Example: stored entries A, B, A2 with A2 equal to A
                        // yield two wrappers, with A at count 2 and B at 1.
                        bool isNewFeedback = true;
                        foreach (var feedbackWrapper in feedbackWrappers)
                        {
                            if (feedbackWrapper.IsSame(wrapper))
                            {
                                feedbackWrapper.IncreaseCount();
                                isNewFeedback = false;
                                break;
                            }
                        }

                        if (isNewFeedback)
                        {
                            feedbackWrappers.Add(wrapper);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, such as a malformed entry, ends the loop, but the wrappers
                // collected up to then are still returned.
                LogManager.GetCurrentClassLogger().Error(ex, "Failed to obtain feedbacks");
            }

            // The projection is lazy, so each enumeration reads FeedbackXml again, which writes
            // the current count and period into each document.
            return feedbackWrappers.Select(feedbackWrapper => feedbackWrapper.FeedbackXml);
        }
    }

    internal static class CustomParser
    {
        /// <summary>
        /// The round-trip format with invariant culture lets ToDateTime parse exactly the text
        /// ToString writes; ParseExact throws on any other text.
        /// </summary>
        internal const string DateTimeStampFormat = "o";

        internal static DateTime ToDateTime(this string timeStamp)
        {
            return DateTime.ParseExact(timeStamp, DateTimeStampFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
        }

        internal static string ToString(DateTime timeStamp)
        {
            return timeStamp.ToString(DateTimeStampFormat, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
