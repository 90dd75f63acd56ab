using NLog;
using System;
using System.Globalization;
using System.IO;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Coordinates workstations through a "Downloadstatus" header entry of the form
    /// "yyyyMMddHHmm;MachineName" in the catalog file on the shared server.
    /// </summary>
    public class ProUpdates
    {

        #region Privates
        private static Logger logger;
        // Name der Folgenden Sektion
        private const string _valueName = "Downloadstatus";
        private const string _sektionName = "Header";
        private const string _dateFormat = "yyyyMMddHHmm";
        #endregion

        #region statics

        static ProUpdates()
        {
            logger = LogManager.GetCurrentClassLogger();
        }

        #endregion

        #region publics
        /// <summary>
        /// Test ob der Pro Server LDC entsprechend gekennzeichnet ist, so dass ein andere Client eine Synchronisation starten kann.
        /// 
        /// Wenn "Downloadstatus" in "Header" der angegebenen Datei
        /// nicht vorhanden ist, wird false zurück gegeben.
        /// Sonst muss das Komputeridenifier angegeben worden sein. Wenn es vorhanden ist und das Computer Identifier lokale Komputeridentifier entspricht, wird false zurückgegeben
        /// und angenommen, dass lokalle Client bereits gestartet wurde.
        /// Stammt der Updatestatus vom anderen Rechner, so wird true zurückgegeben.
        /// 
        /// Zusätzlich wird getestet, ob die angegebene Datei existiert. In diesem Fall wird davon ausgegangen, dass ein Netzwerk-Update läuft.
        /// </summary>
        /// <param name="ldcfilename"></param>
        /// <returns></returns>
        public static bool IsOtherClientUpdating(string ldcfilename)
        {

            logger.Debug("Enter: 'IsOtherClientUpdating', PARAM: " + ldcfilename);
            // Nur wenm die Datei existiert können wir wektermachen.
            try
            {

                if (!File.Exists(ldcfilename))
                {
                    // Datei existiert nicht kein Synchronisation notwendig
                    logger.Info("Pro-Server LDC {0} existiert nicht.", ldcfilename);
                    return false;
                }

                //Lese den Datum und die Rechnerkennung
                string value = LdcFileHelper.GetValueByKey(_sektionName, _valueName, string.Empty, ldcfilename);

                // prüfe es ist drin was drin steht
                if (value.Length < 12)
                {
                    ResetStatus(ldcfilename);
                    return false;
                }

                //Zahl um Zukunftseinträge und alte (> 1 Tag) Werte zu erkennen. Der Tag wird als fest angenommen.
                string[] values = value.Split(';');
                if (values.Length < 2) // Date und Computeridenifier müssen da sein
                {
                    ResetStatus(ldcfilename);
                    return false;
                }

                //Erst mal den Lesbaren Datum anschauen, sonst wird TryParse Exception geworfen 
                DateTime d = DateTime.ParseExact(values[0], _dateFormat, CultureInfo.InvariantCulture);
                // An entry is honoured only if it is less than 24 hours old and not in the future.
                // For example, "202401011200" is stale from 12:00 on the next day, and a stale
                // lock is removed.
                if ((DateTime.Now > d.AddHours(24)) || DateTime.Now < d)
                {
                    // wenn sie nicht stimmt, 
                    ResetStatus(ldcfilename);
                    return false;
                }

                // Die Überprüfung ist nur in den Fällen sinnvoll 
                // wenn wir eine Netzwerkinstallation haben
                //So erkennen wir einen intakten Updatestatus durch lokale Anwendung oder eine andere Anwendung
                if (GetComputerIdentifier().Equals(values[1]))
                {
                    // !Das Komputeridentifier ist vorhanden. 
                    // Es ist die gleich dem lokalen, also nachsehen, das der aktuelle Prozess der Inhaber ist.
                    // oder wenn im Registrty noch nicht drinsteht, ist es noch nicht gestartet wurden.
                    logger.Debug("Pro-Server LDC " + ldcfilename + " in use from this machine");
                    return false;
                }
                // !Das Komputeridentifier ist vorhanden.            
                // Es ist nicht gleich dem lokalen.
                logger.Debug("Pro-Server LDC " + ldcfilename + " in use from some one else");
                //Wir sind nicht der Erste/Hauptnutzer.
                return true;

            }
            catch (System.IO.FileNotFoundException fileNotFoundEx)
            {
                logger.Warn("Es konnte die LDC-Datei auf dem Pro-Server nicht gefunden werden. Wahrscheinlich handelt es sich um eine Einzelplatzinstallation.");
                logger.Warn(fileNotFoundEx.Message);
                logger.Warn(fileNotFoundEx.StackTrace);
                return false;
            }
            catch (Exception e)
            {
                logger.Warn("Fehler beim Auslesen der LDC-Datei auf dem Pro-Server");
                logger.Warn(e.Message);
                logger.Warn(e.StackTrace);
                return false;
            }
        }

        private static void ResetStatus(string ldcfilename)
        {
            // A null value is concatenated as an empty string, so the key stays in the file as
            // "Downloadstatus=" and is not removed.
            LdcFileHelper.WriteKeyValuePair(_sektionName, _valueName, null, ldcfilename);
            logger.Info("Löschen des Downloadstatus in Datei: " + ldcfilename);
        }

        /// <summary>
        /// Schreibe in den Pro LDC Datei. 
        /// Setze den Status auf Aktuelle (gesperrt für andere Komputer).
        /// Format: -Datum;Computer id font.
        /// </summary>
        /// <param name="localurlldc">Pfad ind der auf dem Pro Server Updateldc liegt.</param>
        public static bool SetUpdateStatus(string localurlldc)
        {
            try
            {
                logger.Debug(string.Format("Enter: {0} PARAM: {1}", "SetUpdateStatus ", localurlldc));

                // A missing file is only logged. The write helper then fails and returns false,
                // which this method returns.
                if (!File.Exists(localurlldc))
                {
                    // Datei existiert nicht kein Synchronisation notwendig
                    logger.Info("SetUpdateStatus: Die Datei {0} existiert nicht.", localurlldc);
                }

                var computerId = GetComputerIdentifier();
                var dateString = DateTime.Now.ToString(_dateFormat, CultureInfo.InvariantCulture);

                var lastSynk = dateString + ";" + computerId;
                return LdcFileHelper.WriteKeyValuePair(_sektionName, _valueName, lastSynk, localurlldc);
            }
            catch (Exception e)
            {
                logger.Warn("Fehler beim Schreiben des Downloadstatus in Pro Server LDC. Datei: " + localurlldc);
                logger.Warn(e.Message);
                logger.Warn(e.StackTrace);
                return false;
            }
        }

        private static string GetComputerIdentifier()
        {
            return Environment.MachineName;
        }

        #endregion

    }
}
