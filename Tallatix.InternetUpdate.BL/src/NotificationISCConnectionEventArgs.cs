using System;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Its fields cannot be changed after construction. Receivers use ConnectionErrorSignaled to
    /// tell error text from plain notifications.
    /// </summary>
    public class NotificationISCConnectionEventArgs : EventArgs
    {
        public bool ConnectionErrorSignaled { get; private set; }
        public string ConnectionErrorMessage { get; private set; }

        /// <summary>
        /// A generic notification Event Args for outgoing update events, which does not use an event id.
        /// Useful for free text messages only.
        /// </summary>
        /// <param name="connectionError">True if the message is an error message.</param>
        /// <param name="errorMessage">The full error message.</param>
        public NotificationISCConnectionEventArgs(bool connectionError, string errorMessage)
        {
            ConnectionErrorSignaled = connectionError;
            ConnectionErrorMessage = errorMessage;
        }
    }
}
