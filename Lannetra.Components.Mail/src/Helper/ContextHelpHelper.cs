/*
 * Reads entries from the context help manager, which a factory delegate creates anew on every call
 * and which UseMock can switch to an in-memory mock. HasHelpItem answers existence checks and
 * turns any failure into false. GetHelpItemValue fetches an item's XML and returns the text of one
 * child element of its root.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Lannetra.Components.Mail.Shared.Exceptions;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using LxContextHelpManagerLib;

namespace Lannetra.Components.Mail.Helper
{
    public static class ContextHelpHelper
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Setting UseMock to true swaps this delegate for the rest of the process; setting it to
        /// false leaves the current delegate unchanged.
        /// </summary>
        private static Func<ILXContextHelpManager> _getManagerFunc = () => new LXContextHelpManagerClass();

        public static bool UseMock
        {
            set
            {
                if (value)
                    _getManagerFunc = () => new ContextHelpManagerMock();
            }
        }

        /// <summary>
        /// determines, whether context help information for a specified element exist
        /// </summary>
        /// <param name="itemName">name like "ElementName.PropertyName"</param>
        public static bool HasHelpItem(string itemName)
        {
            try
            {
                // The manager reports presence as an int, and any non-zero value counts as
                // present; the mock uses 42.
                return _getManagerFunc().HasHelpItem(itemName) != 0;
            }
            catch (Exception e)
            {
                _logger.Info(e, $"exception occured during check for item {itemName} in ContextHelp");
                return false;
            }
        }

        /// <summary>
        /// tries to get the info for the specified name from the context help xml configuration
        /// </summary>
        public static string GetHelpItemValue(string dialogId, string elementName)
        {
            // Unlike HasHelpItem, exceptions here reach the caller, including an XmlException from
            // Parse when the XML is malformed.
            var xmlString = _getManagerFunc().GetHelpItemXml(dialogId, 0);
            if (string.IsNullOrEmpty(xmlString))
                return null;

            // Element matches only a direct child of the root with that exact name. For the mock's
            // ClientId item, "dialogid" gives the item id, and a name with no matching child gives
            // null.
            var xElem = XDocument.Parse(xmlString).Root?.Element(elementName);
            if (xElem == null)
                return null;

            return xElem.Value;
        }
    }
}
