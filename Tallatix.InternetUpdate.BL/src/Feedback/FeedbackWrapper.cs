/*
 * Wraps one stored feedback entry for condensing. The constructor parses the XML, deserializes its
 * LisaFeedback element with a count of 1 and stamps the period from the stored start to now.
 * IsSame and IncreaseCount let the caller merge equal entries. Reading FeedbackXml writes the
 * merged LisaFeedback back into the document's FeedbackData node.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using NLog;

namespace Tallatix.InternetUpdate.BL.Feedback
{
    public class FeedbackWrapper
    {
        private const string LisaFeedbackNodePath = "/FeedbackInfo/FeedbackData/LisaFeedback";

        private XmlDocument _feedbackXml;

        public bool IsValid
        {
            get
            {
                // IsSame and IncreaseCount expect valid wrappers on both sides; a null part
                // throws.
                return LisaFeedbackPart != null;
            }
        }

        public XmlDocument FeedbackXml
        {
            get
            {
                // Re-serializes on every read, so the returned document carries the current count
                // and period.
                UpdateFeedbackXml();

                return _feedbackXml;
            }
            private set
            {
                _feedbackXml = value;
            }
        }

        public LisaFeedback LisaFeedbackPart { get; private set; }

        private void UpdateFeedbackXml()
        {
            if (_feedbackXml != null)
            {
                var lisaFeedbackNode = _feedbackXml.SelectSingleNode(FeedbackManager.FeedbackDataNodeString);
                if(lisaFeedbackNode != null)
                {
                    lisaFeedbackNode.InnerXml = LisaFeedbackPart.ToXmlDocument().InnerXml;
                }
            }
        }

        public FeedbackWrapper(string feedbackXml, DateTime periodStart)
        {
            if (feedbackXml == null)
            {
                throw new ArgumentNullException("feedbackXml");
            }

            _feedbackXml = new XmlDocument();
            // Malformed XML throws here, which ends the caller's whole condensing loop.
            _feedbackXml.LoadXml(feedbackXml);
            this.LisaFeedbackPart = GetLisaFeedback(_feedbackXml);
            if (this.LisaFeedbackPart != null)
            {
                this.LisaFeedbackPart.Count = 1;
            }
            SetPeriod(periodStart);
        }

        private LisaFeedback GetLisaFeedback(XmlDocument xmlDocument)
        {
            var serializer = new XmlSerializer(typeof(LisaFeedback));
            var lisaFeedbackNode = xmlDocument.SelectSingleNode(LisaFeedbackNodePath);
            
            if (lisaFeedbackNode != null)
            {
                return serializer.Deserialize(new StringReader(lisaFeedbackNode.OuterXml)) as LisaFeedback;
            }

            return null;
        }

        private void SetPeriod(DateTime periodStart)
        {
            if (this.LisaFeedbackPart != null)
            {
                // PeriodEnd is the construction time, so wrappers built in one pass share nearly
                // the same end and the stored start.
                this.LisaFeedbackPart.PeriodEnd = DateTime.Now;
                this.LisaFeedbackPart.PeriodStart = periodStart;
            }
        }

        public bool IsSame(FeedbackWrapper feedbackWrapper)
        {
            return feedbackWrapper.LisaFeedbackPart.IsSame(this.LisaFeedbackPart);
        }

        public void IncreaseCount()
        {
            this.LisaFeedbackPart.Count++;
        }
    }
}
