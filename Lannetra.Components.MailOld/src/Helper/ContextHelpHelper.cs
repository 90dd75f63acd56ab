using HMG.Core.Diagnostics.LoggingV4;

using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Lannetra.Components.MailOld.Helper
{
    /// <summary>
    /// This class retrieves an item value of a certain dialog and parses it.
    /// </summary>
    public static class ContextHelpHelper
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Can be set if the unit test scenario is active and no context item can be requested\resolved.
        /// </summary>
        public static bool TestAppMode { get; set; }

        /// <summary>
        /// Attempt to retrieve an item parameter. If that is possible, true is returned. False is returned if you are unable to obtain the object.
        /// </summary>
        /// <param name="itemName">Name of the context item request</param>
        /// <returns>True if the item exists and could be resolved, false otherwise.</returns>
        public static bool HasHelpItem(string itemName)
        {
            bool bResult = false;
            LxContextHelpManagerLib.LXContextHelpManager helpManager;
            if (TestAppMode)
            {
                bResult = false;
            }
            else
            {
                try
                {
                    // The help manager is a COM object created through its class; any failure,
                    // including a missing registration, is logged and read as "no item".
                    helpManager = new LxContextHelpManagerLib.LXContextHelpManagerClass();
                    bResult = helpManager.HasHelpItem(itemName) != 0;
                }
                catch (Exception ex)
                {
                    _logger.Info(ex, $"exception occured during check for item {itemName} in ContextHelp");
                    bResult = false;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Retrieve an item value of a dialog
        /// </summary>
        /// <param name="dialogId">The ItemName of a dialog to parse, e.g. Lannetra.Dialogs.BuergschaftAbgeber</param>
        /// <param name="elementName">The xml node name of the parameter to retrieve</param>
        /// <returns>Retrieved value, may be null if not found</returns>
        public static string GetHelpItemValue(string dialogId, string elementName)
        {
            if (TestAppMode)
            {
                return null;
            }
            else
            {
                LxContextHelpManagerLib.LXContextHelpManager helpManager = new LxContextHelpManagerLib.LXContextHelpManagerClass();
                var helpItemXml = helpManager.GetHelpItemXml(dialogId, 0);
                if (string.IsNullOrEmpty(helpItemXml))
                {
                    return null;
                }

                var xdoc = XDocument.Parse(helpItemXml);
                // Only a direct child of the root with this name is read; a missing root or
                // element gives null.
                var element = xdoc.Root?.Element(elementName);
                return element?.Value;
            }
        }
    }
}
