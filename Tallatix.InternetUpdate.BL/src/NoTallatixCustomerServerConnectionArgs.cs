/*
 * Event data holding only a message text, set once in the constructor and read-only afterwards.
 */
using System;

namespace Tallatix.InternetUpdate.BL
{
    public class NoTallatixCustomerServerConnectionArgs : EventArgs
    {
        public string Message { get; private set; }

        public NoTallatixCustomerServerConnectionArgs(string message)
        {
            Message = message;
        }
    }
}
