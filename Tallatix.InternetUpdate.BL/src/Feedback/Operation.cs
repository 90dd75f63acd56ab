namespace Tallatix.InternetUpdate.BL.Feedback
{
    /// <summary>
    /// Operation a LisaFeedback belongs to.
    /// </summary>
    public enum Operation
    {
        Download,
        Installation,
        ClientServerConnection
    }

    /// <summary>
    /// Result of the operation of a LisaFeedback.
    /// </summary>
    public enum ActionResult
    {
        Successful,
        Failed
    }
}
