namespace Lannetra.Components.Telemetry
{
    public static class TelemetryTrigger
    {
        /// <summary>
        /// Wendet den Trigger eines Kontexthilfe-Eintrags auf die Telemetrie der Materialnummer an (löschen, ändern,
        /// anlegen). Fehler werden abgefangen.
        /// </summary>
        public static void ExecuteTrigger(string materialNr, string version, string databaseId, int daysSinceInstallation,
                                          string helpItemXml)
        {
            Wrapper.Try(() =>
            {
                Wrapper.Mutex(() =>
                {
                    TelemetryCreator.ExecuteTrigger(Telemetry.GetInstance(materialNr, version), databaseId, daysSinceInstallation,
                                                    helpItemXml);
                });
            });
        }
    }
}
