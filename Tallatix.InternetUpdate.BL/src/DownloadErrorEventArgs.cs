// <summary>
// This file contains the implementation of the class 'DownloadErrorEventArgs'.
// </summary>

using System;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// This class encapsulates all argumets that will be needed for the
    /// event 'DownloadErrorEvent'.
    /// </summary>
    public class DownloadErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, so the arguments do not change after the event is raised.
        /// </summary>
        private IDownloadItem _item;

        /// <summary>
        /// Gets the downloaded item.
        /// </summary>
        /// <value>Object of type <see cref="DownloadItem"/></value>
        public IDownloadItem DownloadItem
        {
            get
            {
                return this._item;
            }
        }

        /// <summary>
        /// The error message.
        /// </summary>
        private readonly string _ErrorText;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadErrorEventArgs"/> class.
        /// </summary>
        /// <param name="item">The downloaded item.</param>
        /// <param name="errorText">The description of the error.</param>
        public DownloadErrorEventArgs(IDownloadItem item, string errorText)
        {
            // The item and the text are stored without checks, so either may be null.
            this._item = item;
            this._ErrorText = errorText;
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The description of the error.</value>
        public string ErrorText
        {
            get
            {
                return this._ErrorText;
            }
        }
    }
}
