using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FehlerBerichtErstattung
{
    /// <summary>
    /// Schreibt Fehlerberichte und Ereignisse als Einträge in die Datei FehlerBericht.log im
    /// Programmordner. Wirft nie und wartet auf nichts außer dem kurzen Schreiben der Datei.
    /// </summary>
    public static class FehlerBerichtErstattung
    {
        private static readonly object privObjLock = new object();

        /// <summary>Pfad der Berichtsdatei.</summary>
        public static string DateiPfad
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FehlerBericht.log"); }
        }

        /// <summary>Fehlerbericht, der auch auf der Fehlerausgabe der Konsole erscheint.</summary>
        public static void Erzeugen(string in_str_Text, Type in_Quelle, MethodBase in_Methode, Exception in_Fehler)
        {
            Erzeugen(in_str_Text, in_Quelle, in_Methode, in_Fehler, true);
        }

        /// <summary>Fehlerbericht; mit in_b_Anzeigen false nur in der Datei (erwartete Fehler).</summary>
        public static void Erzeugen(string in_str_Text, Type in_Quelle, MethodBase in_Methode, Exception in_Fehler, bool in_b_Anzeigen)
        {
            Schreiben("Fehler", in_str_Text ?? (in_Fehler != null ? in_Fehler.ToString() : ""), in_Quelle, in_Methode, in_b_Anzeigen);
        }

        /// <summary>Ereignis (Information, Warnung, Audit) ohne Ausnahme.</summary>
        public static void Erzeugen(string in_str_Text, Type in_Quelle, MethodBase in_Methode, EventLogEntryType in_Art)
        {
            Schreiben(in_Art.ToString(), in_str_Text ?? "", in_Quelle, in_Methode, false);
        }

        private static void Schreiben(string in_str_Art, string in_str_Text, Type in_Quelle, MethodBase in_Methode, bool in_b_Anzeigen)
        {
            try
            {
                string Eintrag = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}.{3}: {4}{5}",
                    DateTime.Now, in_str_Art,
                    in_Quelle != null ? in_Quelle.FullName : "?",
                    in_Methode != null ? in_Methode.Name : "?",
                    in_str_Text, Environment.NewLine);
                lock (privObjLock)
                {
                    File.AppendAllText(DateiPfad, Eintrag);
                }
                if (in_b_Anzeigen)
                    Console.Error.Write(Eintrag);
            }
            catch
            {
                // Ein Fehlerbericht darf selbst keinen Fehler auslösen.
            }
        }
    }
}
