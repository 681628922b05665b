/*
 * Runs the program as a single instance: a named mutex taken at startup makes a second launch show
 * a message and return, otherwise f_netLog runs until closed.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using FehlerBerichtErstattung;
using Lokalisierung.Properties;

namespace netLog
{
    internal static class Program
    {
        /// <summary>
        ///     Der Haupteinsprungspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            try
            {
                // Eigene Concurrency
                bool b_ErsterAufruf;
                var h_Mutex = new Mutex(true,
                    "3926eaa4-cdc4-4632-b810-17a888b8ac0c", out b_ErsterAufruf);
                if (!b_ErsterAufruf)
                {
                    MessageBox.Show(string.Format(Resources.MeldungsTexte_ProgrammKannNurEinmalGestartetWerden,Resources.Labels_Datensammler));
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.Run(new f_netLog());
                // Keeps the mutex object reachable until the message loop ends, so it is not
                // collected and released while the form is open.
                GC.KeepAlive(h_Mutex);
            }
            catch (Exception Ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, typeof (Program),
                    MethodInfo.GetCurrentMethod(), Ex);
            }
        }
    }
}
