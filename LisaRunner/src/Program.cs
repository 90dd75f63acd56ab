/*
 * Parses command-line switches into the shared ConfigManager singleton and then shows the update
 * window. Main catches every exception from RunLisa and shows its message in a message box.
 * RunLisa first forces BrandLess off and ProductUpdateMode on, then reads the switches, requires
 * an install path, and calls GetUpdatesCountIntern with it before opening UpdateForm.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tallatix.InternetUpdate;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Configuration;

// Beispielaufruf 
// InfoService "/LxInstalliert=C:\Program Files\Tallatix\lxware\lx.exe" /Brandless
namespace LisaRunner
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                RunLisa(args);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Info Service - Fehler");
            }
        }

        private static void RunLisa(string[] args)
        {
            if (ConfigManager.Instance == null)
            {
                throw new ArgumentException("ConfigManager.Instance init failed");
            }
            LisaImplementation lisaImp = new LisaImplementation();
            // These defaults are set before parsing, so only the /Brandless switch can turn
            // BrandLess on.
            ConfigManager.Instance.BrandLess = false;
            ConfigManager.Instance.ProductUpdateMode = true;
            string lxInstalliert = "";
            // Only the install path is required; /Brandless is optional.
            if (args == null || args.Length < 1)
                throw new ArgumentException("some Parameters are missing");
            foreach (string param in args)
            {
                // The match ignores case and checks only the prefix, so "/BRANDLESSX" also
                // matches.
                if (param.ToLower().StartsWith("/brandless"))
                {
                    ConfigManager.Instance.BrandLess = true;
                }
                else if (param.ToLower().StartsWith("/lxinstalliert="))
                {
                    // This cuts the 15 characters of "/lxinstalliert=" and keeps the path's own
                    // casing, so "/LxInstalliert=C:\a\lx.exe" becomes "C:\a\lx.exe".
                    lxInstalliert = param.Remove(0, 15); // entferne /lxInstalliert=
                }
            }
            // If the switch is repeated, the last one wins; a missing switch or an empty value
            // fails here.
            if (string.IsNullOrEmpty(lxInstalliert))
            {
                throw new ArgumentException("lxInstalliert invalid");
            }
            lisaImp.GetUpdatesCountIntern(lxInstalliert, IntPtr.Zero);

            UpdateForm form = new UpdateForm();
            form.Init();

            // This call blocks until the form closes.
            Application.Run(form);
        }

    }
}
