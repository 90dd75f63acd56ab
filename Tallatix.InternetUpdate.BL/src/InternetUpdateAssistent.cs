using Tallatix.InternetUpdate.BL;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using NLog;
using LogManager = NLog.LogManager;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Holds the P/Invoke entry points into the native update library. All of them use the Cdecl
    /// calling convention, so the convention has to match the native exports.
    /// </summary>
    public class InternetUpdateAssistent
    {
        #region externals

        /// <summary>
        /// Pruefen, ob eine CL eine spezifisch angeforderte Ressource runterladen soll.
        /// (lxiulib.lxiulib_GetLdcToDownload3 hat einen undokumentierten Parameter
        /// WINAPI lpszRegBase = "Software\Tallatix" (FC031062275F11d189B700102740598B1))
        /// </summary>
        /// <param name="lpszProduct"></param>
        /// <param name="pushOnly"></param>
        /// <param name="lpszRegBase"></param>
        /// <returns></returns>
        [DllImport("lxiuum20.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetLdcToDownload3(string lpszProduct, bool pushOnly, string lpszRegBase);

        /// <summary>
        /// Native export from the same library as the other externals. It returns a BSTR that the
        /// marshaller turns into a managed string and frees.
        /// </summary>
        [DllImport("lxiuum20.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetUpdates(string lpszLocalLDC, string lpszRemoteLDC, bool bAll, bool bLocal, bool bCheckAssi);

        /// <summary>
        /// Prüft, ob das Updatepacket im angegebenen LDC in dieser CL/SN Installation installierbar ist.
        /// </summary>
        /// <param name="ldcFileName">LDC-File mit Updateinfos, Pfad angeben.</param>
        /// <param name="section">Updatesektion, BatchNr angeben, die geprüft wird.</param>
        /// <returns></returns>
        [DllImport("lxiuum20.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsItemInstallable(string ldcFileName, string section);

        #endregion externals
    }
}
