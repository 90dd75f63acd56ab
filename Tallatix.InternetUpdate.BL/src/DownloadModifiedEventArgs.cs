using System;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Kapselt alle Downloadinformationen, die als Event übergeben werden.
    /// </summary>
    public class DownloadModifiedEventArgs : EventArgs
    {
        /// <summary>
        /// Item der Klasse <see cref="IDownloadItem"/>
        /// </summary>
        private readonly IDownloadItem _item;

        /// <summary>
        /// <see cref="PercentTransferred"/>
        /// </summary>
        private readonly int _percentTransferred;

        /// <summary>
        /// Gibt den Prozentsatz des bereits heruntergeladenen Teils indiziert durch die Eigenschaft <see cref="_item"/> auf Basis der Gesamtdatenmenge zurück
        /// </summary>
        /// <value>Int in 0..100</value>
        public int PercentTransferred
        {
            // The value is stored exactly as passed to the constructor; nothing here clamps it to
            // 0..100, so callers must keep that range.
            get { return _percentTransferred; }
        }

        /// <summary>
        /// Item der Klasse <see cref="IDownloadItem"/>
        /// </summary>
        public IDownloadItem DownloadItem
        {
            get { return _item; }
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="DownloadModifiedEventArgs"/> Klasse für das übergebene Update-Item
        /// und dem entsprechenden Transferfortschritt.
        /// </summary>
        /// <param name="item">IDownloadItem-Instanz, für den die Progress-Änderung gemeldet werden soll</param>
        /// <param name="percentageTransferred">Prozentsatz transferiert</param>
        public DownloadModifiedEventArgs(IDownloadItem item, int percentageTransferred)
        {
            // Item and percentage are fixed at construction and cannot change afterwards, so each
            // progress change needs a new instance.
            _item = item;
            _percentTransferred = percentageTransferred;
        }
    }
}
