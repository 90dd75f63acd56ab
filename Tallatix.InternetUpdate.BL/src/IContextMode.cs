using System;
using System.Windows.Forms;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Interface zur Definition des Kontext, in denen der InternetUpdate genutzt wird.
    /// </summary>
    public interface IContextMode
    {
        /// <summary>
        /// Property, die bestimmt, ob eine Kommunikation mit dem Benutzereingabe
        /// notwendig ist.
        /// </summary>
        Boolean ManualMode { get; }

        /// <summary>
        /// Interface zum Zugriff auf das Hauptfenster des InternetUpdate
        /// </summary>
        IWin32Window Window { get; }

        /// <summary>
        /// Liefert den Handle des Hauptfensters.
        /// </summary>
        IntPtr IntHandle { get; }
    }
}
