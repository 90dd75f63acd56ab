/*
 * Receives log output as a level name together with the message text.
 */
namespace Lannetra.Components.MailOld.Generic
{
    public interface IMailLibLogger
    {
        void Log(string level, string message);
    }
}
