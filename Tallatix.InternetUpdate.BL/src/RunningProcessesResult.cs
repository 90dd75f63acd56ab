/*
 * Builds the German user message that asks for running programs to be closed, from the process
 * names and whether every window title was found.
 */
namespace Tallatix.InternetUpdate.BL
{
    public class RunningProcessesResult
    {
        #region member
        public string RunningProcessesNames { get; private set; }
        public string RunningProcessesMessage { get; private set; }

        private const string AllWindowTitlesFoundMessage = "Bitte beenden Sie dieses Programm, damit die Installation ausgeführt werden kann: ";
        private const string NotAllWindowTitlesFoundMessage = "Bitte beenden Sie alle Tallatix-Programme, damit die Installation ausgeführt werden kann. ";
        #endregion //member

        #region publics 

        public RunningProcessesResult(string runningProcessesNames, bool allWindowTitlesFound)
        {
            RunningProcessesNames = runningProcessesNames;
            if(allWindowTitlesFound)
            {
                // Only when all titles were found are the names listed, on a new line after the
                // request; otherwise the generic text omits them, though RunningProcessesNames
                // still holds them.
                RunningProcessesMessage = AllWindowTitlesFoundMessage + System.Environment.NewLine + RunningProcessesNames;
            }
            else
            {
                RunningProcessesMessage = NotAllWindowTitlesFoundMessage;
            }
        }

        #endregion //publics
    }
}
