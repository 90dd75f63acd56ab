/*
 * Exception type whose two constructors forward a message and optional inner exception to
 * TallatixMailException.
 */
namespace Lannetra.Components.Mail.Shared.Exceptions
{
   public class MailMessageNotValidException : TallatixMailException
   {
      /// <summary>
      /// Passes null as the inner exception, so no underlying cause is recorded.
      /// </summary>
      public MailMessageNotValidException(string message) : base(message, null)
      {
      }

      public MailMessageNotValidException(string message, System.Exception innerException) : base(message, innerException)
      {
      }
   }
}
