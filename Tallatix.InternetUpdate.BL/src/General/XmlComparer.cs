using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NLog;

namespace Tallatix.InternetUpdate.BL.General
{
    public static class XmlComparer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Compares two xml strings for equalness.
        /// </summary>
        /// <param name="xmlContent1">The first xml string to compare.</param>
        /// <param name="xmlContent2">The second xml string to compare.</param>
        /// <returns>Returns the result.</returns>
        public static bool Compare(string xmlContent1, string xmlContent2)
        {
            try
            {
                // Fast path: texts equal ignoring case are treated as equal without parsing.
                if (string.Equals(xmlContent1, xmlContent2, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                var xml1 = new XmlDocument();
                xml1.LoadXml(xmlContent1);
                var xml2 = new XmlDocument();
                xml2.LoadXml(xmlContent2);

                return Compare(xml1, xml2);
            }
            catch (Exception e)
            {
                // Parse errors make the strings compare unequal rather than throwing.
                Logger.Fatal("Exception while comparing xml strings. Exc: " + e);
                return false;
            }
        }

        /// <summary>
        /// Compares two xml documents for equalness.
        /// </summary>
        /// <param name="xml1">The first xml document to compare.</param>
        /// <param name="xml2">The second xml document to compare.</param>
        /// <returns>Returns the result.</returns>
        public static bool Compare(XmlDocument xml1, XmlDocument xml2)
        {
            try
            {
                var xmlDocument1Lower = new XmlDocument();
                // Lower-casing makes the comparison ignore case; loading drops the formatting
                // whitespace between elements.
                xmlDocument1Lower.LoadXml(xml1.OuterXml.ToLower());
                var xmlDocument2Lower = new XmlDocument();
                xmlDocument2Lower.LoadXml(xml2.OuterXml.ToLower());

                var root1 = XElement.Load(new XmlNodeReader(xmlDocument1Lower));

                // Reverse order removes leaf elements before their parents are checked, and
                // materialising the sequence lets elements be removed while looping.
                foreach (var x in root1.Descendants().Reverse())
                {
                    if (!x.HasElements && string.IsNullOrWhiteSpace(x.Value) && !x.HasAttributes)
                    {
                        x.Remove();
                    }
                }

                var root2 = XElement.Load(new XmlNodeReader(xmlDocument2Lower));

                foreach (var x in root2.Descendants().Reverse())
                {
                    if (!x.HasElements && string.IsNullOrWhiteSpace(x.Value) && !x.HasAttributes)
                    {
                        x.Remove();
                    }
                }

                // Two documents whose roots end up empty count as equal even if their root names
                // differ.
                if (!root1.HasElements && string.IsNullOrWhiteSpace(root1.Value) && !root1.HasAttributes &&
                    !root2.HasElements && string.IsNullOrWhiteSpace(root2.Value) && !root2.HasAttributes)
                {
                    //both are empty, therefore equal
                    Logger.Info("Both are equal");
                    return true;
                }

                if (XNode.DeepEquals(root1, root2))
                {
                    Logger.Info("Both are equal");
                    return true;
                }

                Logger.Warn("XMLs to compare are NOT equal");
                return false;
            }
            catch (Exception e)
            {
                Logger.Fatal("Exception while comparing xml. Exc: " + e);
                return false;
            }
        }
    }
}
