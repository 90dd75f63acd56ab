/*
 * Event data carrying the number of available updates and the context mode in which they were
 * found.
 */
using System;


namespace Tallatix.InternetUpdate.BL
{
    public class UpdatesAvailableEventArgs : EventArgs
    {
        /// <summary>
        /// Reads ManualMode from the stored IContextMode on every access rather than once at
        /// construction.
        /// </summary>
        public bool ManualMode => _manualMode.ManualMode;
       
        public UpdatesAvailableEventArgs(int updatecount, IContextMode manualMode)
        {
            _updatecount = updatecount;
            _manualMode = manualMode;
        }

        public int UpdateCount => _updatecount;

        private readonly int _updatecount;
        private readonly IContextMode _manualMode;
    }
}
