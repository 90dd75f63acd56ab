/*
 * Carries a window handle and a manual-mode flag for the update context, built either from a raw
 * handle or from a WinForms control.
 */
namespace Tallatix.InternetUpdate.BL
{
    using System;
    using System.Windows.Forms;

    public class ContextMode : IContextMode
    {
        private bool _bManualMode;

        private IntPtr _windowHandle;

        public bool ManualMode => this._bManualMode;

        public IntPtr IntHandle => this._windowHandle;

        public IWin32Window Window => new Win32WindowImpl(this._windowHandle);

        public ContextMode(IntPtr windowHandle, bool manualMode)
        {
            this._windowHandle = windowHandle;
            this._bManualMode = manualMode;
        }

        public ContextMode(Control window)
        {
            this._bManualMode = window != null;
            if (window != null)
            {
                try
                {
                    // If reading Handle throws, the error is ignored, leaving the handle zero
                    // while ManualMode stays true.
                    this._windowHandle = window.Handle;

                }
                catch (Exception) { }
            }
        }
    }
}
