/*
 * Holds one Lisa feedback record that XmlSerializer converts to and from XML for FeedbackManager
 * and FeedbackWrapper. IsSame decides which records merge when condensing, and Count with the
 * period properties carry the merged totals.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using NLog;

namespace Tallatix.InternetUpdate.BL.Feedback
{
    public class LisaFeedback
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        public Operation Operation { get; set; }
        public ActionResult Result { get; set; }
        public string Method { get; set; } // RCUpdateid (RC ist vor allem wichtig) StackTracehash (Fehler + Stacktrace + Ausführungsort) ProductIdent (Einschränkung der Aussage)
        public string Parameter { get; set; } // InstClassInfo//BsData
        public string LisaVersion { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorType { get; set; }
        public string ErrorDescription { get; set; } // BsData
        public FeedbackUpdate Update { get; set; }

        #region Server Side Extensions
        /// <summary>
        /// Set to 1 by FeedbackWrapper and raised once for each merged duplicate.
        /// </summary>
        public int Count { get; set; }
        public DateTime PeriodEnd { get; set; }
        public DateTime PeriodStart { get; set; }
        #endregion

        /// <summary>
        /// Compares only Result, ErrorType, Method and Operation, using ordinal string equality;
        /// error code, description, update and counts may differ. Example: two failures with the
        /// same exception type and stack trace merge despite different messages. A null argument
        /// throws.
        /// </summary>
        public bool IsSame(LisaFeedback otherFeedback)
        {
            return otherFeedback.Result == this.Result &&
                   otherFeedback.ErrorType == this.ErrorType &&
                   otherFeedback.Method == this.Method && 
                   otherFeedback.Operation == this.Operation;
        }

        public XmlDocument ToXmlDocument()
        {
            try
            {
                var doc = new XmlDocument();
                using (var writer = doc.CreateNavigator().AppendChild())
                {
                    var serializer = new XmlSerializer(typeof (LisaFeedback));
                    serializer.Serialize(writer, this);
                }
                return doc;
            }
            catch (Exception exception)
            {
                Logger.Fatal(@"Exception in ToXmlDocument: {0}, {1}", exception.GetType(), exception.Message);
                // Rethrown after logging, so callers such as CreateFeedback log the failure again.
                throw;
            }
        }
    }
}
