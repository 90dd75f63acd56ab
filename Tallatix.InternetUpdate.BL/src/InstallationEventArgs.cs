using System;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Item started
    /// </summary>
    public class InstallationStartedEventArgs : EventArgs
    {
        /// <summary>
        /// The item
        /// </summary>
        private IDownloadItem _item;

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>The item.</value>
        public IDownloadItem Item
        {
            get
            {
                return _item;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationStartedEventArgs"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public InstallationStartedEventArgs(IDownloadItem item)
        {
            _item = item;
        }
    }

    /// <summary>
    /// Nachdem die Installationen abgeschlossen sind. Anbieten der geöffneten Programme zum schliessen, um möglicherweise notwendigen Neustart 
    /// von Komponenten zu ermöglichen
    /// </summary>
    public class AfterLastInstallationEventArgs : EventArgs
    {
        /// <summary>
        /// <see cref="OpenApplications"/>
        /// </summary>
        private readonly string[] _openApplications;

        /// <summary>
        /// Liefert alle Anwendungen, die geöffnet werden, baso. Netsetupdaten als Zugriff haben.
             ///  Wird immer dann meldung generiert und dieser Event abgefeuert wenn eine erfolgreiche Installation gemeldet wird.
             ///  Muss nun auf einen Neustart oder Neustart-Notwendigkeit in den Items geprüft werden und ggf Anwendungen geschlossen werden
             ///  Dann wird der Updater wieder gestartet.
        /// </summary>
        /// <value>
        /// Eigenschaft <see cref="OpenApplications"/>
        /// </value>
        public string[] OpenApplications
        {
            get
            {
                // The same array instance is returned each time, so handlers can modify its
                // elements for each other.
                return _openApplications;
            }
        }

        /// <summary>
        /// Constructor zur Initialisierung aller Felder dieser Klasse
        /// </summary>
        /// <param name="openApplications">Liste von Anwendungen, die geöffnet sind</param>
        public AfterLastInstallationEventArgs(System.Collections.Generic.IEnumerable<string> openApplications)
        {
            // The sequence is copied into an array once, so later changes to the source do not
            // affect the event; a null argument throws here.
            _openApplications = System.Linq.Enumerable.ToArray(openApplications);
        }
    }

    /// <summary>
    /// All Installations are done, Reboot is Possible
    /// </summary>
    public class InstallationRebootPossibleEventArgs : EventArgs
    {
        /// <summary>
        /// Please Shut Down
        /// </summary>
        public bool IsConfirmed{ get; set; }
    }

    /// <summary>
    /// Die Installation mit Ergebnis "abgschlossen".
    /// </summary>
    public class InstallationFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Das Item, für das eine Installation fertig ist.
        /// </summary>
        public IDownloadItem Item { get; set; }

        /// <summary>
        /// Property indicating, if the download and Installation succeeded
        /// </summary>
        public bool Succeeded { get; set; }

        /// <summary>
        /// Property indicating, if the installation of this item needed some restart
        /// </summary>
        public bool RestartRequired { get; set; }

        /// <summary>
        /// Gets if the Download and Installation was canceled
        /// </summary>
        public bool Canceled { get; set; }

        /// <summary>
        /// Message Text for generic use
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Extrainformationen wie lizenznummer/Hash/Zeitstempel. Dient zur Erkennung im Feedback Service
        /// </summary>
        public string ErrorMessageDetail { get; set; }

        /// <summary>
        /// Konstruktor zur Initialisierung aller Felder dieser Klasse
        /// </summary>
        /// <param name="succeeded"> <see cref="Succeeded" />Default = false. </param>
        /// <param name="canceled"><see cref="Canceled"/>Default = false. </param>
        /// <param name="errorMessage"><see cref="ErrorMessage"/></param>
        /// <param name="errorMessageDetail"><see cref="ErrorMessageDetail"/></param>
        /// <param name="item"><see cref="Item"/></param>
        public InstallationFinishedEventArgs(bool succeeded, bool canceled, string errorMessage, string errorMessageDetail, IDownloadItem item)
        {
            // Succeeded and Canceled are independent flags; nothing here prevents both being true,
            // so handlers must check each.
            Succeeded = succeeded;
            Canceled = canceled;
            ErrorMessage = errorMessage;
            ErrorMessageDetail = errorMessageDetail;
            // All properties stay settable after construction, so handlers may change them before
            // later handlers see the event.
            Item = item;
        }
    }
}
