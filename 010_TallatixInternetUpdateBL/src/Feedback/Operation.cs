namespace Tallatix.InternetUpdate.BL.Feedback
{
    /// <summary>
    /// Vorgang, zu dem eine LisaFeedback gehört.
    /// </summary>
    public enum Operation
    {
        Download,
        Installation,
        ClientServerConnection
    }

    /// <summary>
    /// Ergebnis des Vorgangs einer LisaFeedback.
    /// </summary>
    public enum ActionResult
    {
        Successful,
        Failed
    }
}
