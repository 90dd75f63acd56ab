namespace Lannetra.Components.Mail.Shared.Smapi
{
    /// <summary>
    /// MAPISendMail result codes; SimpleMapiHelper.MapiErrorCodes has the text for each.
    /// </summary>
    public static class SimpleMapiConstants
    {
        public const uint MAPI_E_FAILURE = 2;
    }
}
