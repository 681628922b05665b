using System;
using System.Globalization;

namespace Lokalisierung
{
    /// <summary>
    /// Sprache der Texte, Logo, Meldungstexte zu Codes, Einheiten und Messarten.
    /// </summary>
    public static class Lokalisierung
    {
        /// <summary>
        /// Setzt die Kultur, in der Properties.Resources und die Nachschlagefunktionen unten ihre
        /// Texte lesen. Gilt für alle Threads (nicht CurrentUICulture, die je Thread gilt).
        /// </summary>
        public static CultureInfo Sprache
        {
            set { Properties.Resources.Culture = value; }
        }

        private static string priv_TextLesen(string in_str_Name)
        {
            return Properties.Resources.ResourceManager.GetString(in_str_Name, Properties.Resources.Culture);
        }

        private static string priv_UnbekannterCode(long in_l_Code)
        {
            return string.Format(Properties.Resources.MeldungsTexte_UnbekannterCodeX, in_l_Code);
        }

        public static class Images
        {
            /// <summary>Platzhalter für das fehlende Logo: ein leeres (transparentes) Bild.</summary>
            public static readonly System.Drawing.Image netLog = new System.Drawing.Bitmap(300, 300);
        }

        public static class FehlerMeldungen
        {
            /// <summary>
            /// Fehler-, Status- und Ereigniscodes. Ein FehlerCode ab Auswertung_Kanal_0 ist ein
            /// Auswertefehler und wird immer in die Datenbank geschrieben.
            /// </summary>
            public enum _enum : long
            {
                OK = 0,
                KeineMessungMöglich = 1,
                ZyklusdauerWurdeÜberschritten = 2,
                AufzeichnungGestartet = 1000,
                AufzeichnungBeendet = 1001,
                ProgrammGestartet = 1100,
                ProgrammBeendet = 1101,
                KonfigurationEinesKanalsWurdeGeändert = 1200,
                KonfigurationEinesKanalsWurdeGeändert_SollWert = 1201,
                BefehlsWarteschlangeZuLang = 2003,
                Auswertung_Kanal_0 = 3000
            }

            /// <summary>Text zum Code; ein unbekannter Code ergibt "Unbekannter Code n".</summary>
            public static string GetText(long in_l_Code)
            {
                if (!Enum.IsDefined(typeof(_enum), in_l_Code))
                    return priv_UnbekannterCode(in_l_Code);
                return priv_TextLesen("FehlerMeldungen_" + ((_enum)in_l_Code).ToString());
            }

            public static string EchodatenUnvollstaendig
            {
                get { return Properties.Resources.FehlerMeldungen_EchodatenUnvollstaendig; }
            }
        }

        public static class Einheiten
        {
            // Index = Einheitencode; Einheitenzeichen sind in allen Sprachen gleich.
            private static readonly string[] priv_Zeichen = { "", "°C", "V", "mA", "Ω", "%", "bar" };

            public static string Ohm
            {
                get { return priv_Zeichen[4]; }
            }

            public static string GetString(long in_l_Code)
            {
                if (in_l_Code < 0 || in_l_Code >= priv_Zeichen.Length)
                    return priv_UnbekannterCode(in_l_Code);
                return priv_Zeichen[in_l_Code];
            }
        }

        public static class Messarten
        {
            // Index = Messartcode
            private static readonly string[] priv_Namen = { "Keine", "Temperatur", "Spannung", "Strom", "Widerstand", "Druck" };

            public static string GetString(long in_l_Code)
            {
                if (in_l_Code < 0 || in_l_Code >= priv_Namen.Length)
                    return priv_UnbekannterCode(in_l_Code);
                return priv_TextLesen("Messarten_" + priv_Namen[in_l_Code]);
            }
        }
    }
}
