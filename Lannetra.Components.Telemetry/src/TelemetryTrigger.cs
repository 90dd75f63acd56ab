namespace Lannetra.Components.Telemetry
{
    public static class TelemetryTrigger
    {
        /// <summary>
        /// Applies the trigger of a context help item to the telemetry of the material number (delete, change,
        /// create). Errors are caught.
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
