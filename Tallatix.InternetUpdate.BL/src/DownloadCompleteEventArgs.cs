namespace Tallatix.InternetUpdate.BL
{
    using System;

    /// <summary>
    /// Event arguments for event 'DownloadCompleteEvent'.
    /// </summary>
    public class DownloadCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// The downloaded item.
        /// </summary>
        private readonly IDownloadItem _downloadItem;

        /// <summary>
        /// Gets the downloaded item.
        /// </summary>
        /// <value>Instance of the DownloadItem class.</value>
        public IDownloadItem DownloadItem => this._downloadItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadCompleteEventArgs"/> class.
        /// </summary>
        /// <param name="downloadItem">The downloaded item.</param>
        public DownloadCompleteEventArgs(IDownloadItem downloadItem)
        {
            // The item is stored as given. Null is not rejected.
            this._downloadItem = downloadItem;
        }
    }
}
