using System;
using WerteTypen;

namespace KanalBeschreibung.KanalBeschreibung
{
    /// <summary>
    /// Ein Messkanal eines Moduls. Identität ist SerienNummer + KanalNummer. Die Klasse und die
    /// Member, die der zur Laufzeit übersetzte Code der virtuellen Kanäle benutzt (SerienNummer,
    /// KanalNummer, KanalDatenÄndern, KanalEinstellungenÄndern), zeigen nur Typen aus mscorlib
    /// und aus dieser Assembly.
    /// </summary>
    [Serializable]
    public class Kanal
    {
        private decimal? priv_SerienNummer;
        private short priv_i16_KanalNummer;

        // Messdaten
        private double? priv_dbl_Messwert;
        private DateTime priv_dt_MesswertZeitpunkt;
        private long priv_i64_StatusCode;
        private bool priv_b_StatusCodeHatSichGeändert;
        private long[] priv_FehlerCodes;
        private bool[] priv_FehlerCodeGeändert;

        // Zykluszeitmessung: Zeitpunkt (UTC) des letzten Zurücksetzens, MinValue = noch nie
        private DateTime priv_dt_LetztesZurücksetzen = DateTime.MinValue;

        public Kanal(decimal in_SerienNummer, short in_i16_KanalNummer, string in_str_Identifikation, string in_str_GeräteType)
        {
            priv_SerienNummer = in_SerienNummer;
            priv_i16_KanalNummer = in_i16_KanalNummer;
            Identifikation = in_str_Identifikation;
            GeräteType = in_str_GeräteType;
            ZyklusZeit = TimeSpan.FromSeconds(1);

            int i32_Anzahl = 0;
            foreach (int i32_Wert in Enum.GetValues(typeof(WerteTyp)))
                i32_Anzahl = Math.Max(i32_Anzahl, i32_Wert + 1);
            priv_FehlerCodes = new long[i32_Anzahl];
            priv_FehlerCodeGeändert = new bool[i32_Anzahl];
        }

        #region Identität

        public decimal? SerienNummer { get { return priv_SerienNummer; } }
        public short KanalNummer { get { return priv_i16_KanalNummer; } }
        public string Identifikation { get; private set; }
        public string GeräteType { get; private set; }

        #endregion

        #region Einstellungen (vom Benutzer)

        public bool? VerwendeKanalInAufzeichnung { get; set; }
        public TimeSpan ZyklusZeit { get; set; }
        public string BeschreibungName { get; set; }
        public string BeschreibungText { get; set; }
        public double? AlarmMinWert { get; set; }
        public double? AlarmMaxWert { get; set; }
        public double? AlarmVerzögerung { get; set; }

        #endregion

        #region Kenndaten (vom Modul gelesen)

        public double? AnzeigeBereichMinWert { get; set; }
        public double? AnzeigeBereichMaxWert { get; set; }
        public double? MessBereichMinWert { get; set; }
        public double? MessBereichMaxWert { get; set; }
        public int? AnzeigeEinheit { get; set; }
        public int? AnzeigeMessart { get; set; }
        public int? MessEinheit { get; set; }
        public int? MessMessart { get; set; }
        public short? AnzeigeDezimalPunktPosition { get; set; }
        public short? MessDezimalPunktPosition { get; set; }

        #endregion

        #region Messdaten

        /// <summary>Letzter Messwert; null nach einer fehlerhaften Messung.</summary>
        public double? Messwert { get { return priv_dbl_Messwert; } }
        public DateTime MesswertZeitpunkt { get { return priv_dt_MesswertZeitpunkt; } }
        public long StatusCode { get { return priv_i64_StatusCode; } }

        /// <summary>Ob das letzte Setzen des Ausführungsstatus einen anderen Status brachte.
        /// Lesen setzt es nicht zurück.</summary>
        public bool StatusCodeHatSichGeändert { get { return priv_b_StatusCodeHatSichGeändert; } }

        /// <summary>Der zuletzt für diesen Wertetyp gesetzte Fehlercode (0, solange keiner kam).</summary>
        public long FehlerCode(WerteTyp in_WerteTyp)
        {
            int i = (int)in_WerteTyp;
            return (i >= 0 && i < priv_FehlerCodes.Length) ? priv_FehlerCodes[i] : 0;
        }

        /// <summary>Ob das letzte WertSetzen dieses Wertetyps den Fehlercode geändert hat.
        /// Lesen setzt es nicht zurück.</summary>
        public bool FehlerCodeGeändert(WerteTyp in_WerteTyp)
        {
            int i = (int)in_WerteTyp;
            return i >= 0 && i < priv_FehlerCodeGeändert.Length && priv_FehlerCodeGeändert[i];
        }

        /// <summary>
        /// Speichert einen vom Modul gelieferten Wert in der Eigenschaft, die der Wertetyp
        /// bestimmt, und den Fehlercode dieses Wertetyps. Bei einem Fehler kommt null als Wert.
        /// </summary>
        public void WertSetzen(WerteTyp in_WerteTyp, DateTime in_Zeitpunkt, double? in_Wert, long in_FehlerCode, bool in_b_Lesen)
        {
            int i = (int)in_WerteTyp;
            if (i >= 0 && i < priv_FehlerCodes.Length)
            {
                priv_FehlerCodeGeändert[i] = priv_FehlerCodes[i] != in_FehlerCode;
                priv_FehlerCodes[i] = in_FehlerCode;
            }

            switch (in_WerteTyp)
            {
                case WerteTyp.AnalogerMesswert:
                case WerteTyp.DigitalerMesswert:
                    priv_dbl_Messwert = in_Wert;
                    priv_dt_MesswertZeitpunkt = in_Zeitpunkt;
                    break;
                case WerteTyp.AusführungsStatusCode:
                    long i64_Status = in_Wert.HasValue ? (long)in_Wert.Value : 0;
                    priv_b_StatusCodeHatSichGeändert = i64_Status != priv_i64_StatusCode;
                    priv_i64_StatusCode = i64_Status;
                    break;
                case WerteTyp.AlarmMinWert: AlarmMinWert = in_Wert; break;
                case WerteTyp.AlarmMaxWert: AlarmMaxWert = in_Wert; break;
                case WerteTyp.AlarmVerzögerung: AlarmVerzögerung = in_Wert; break;
                case WerteTyp.AnzeigeBereichMinWert: AnzeigeBereichMinWert = in_Wert; break;
                case WerteTyp.AnzeigeBereichMaxWert: AnzeigeBereichMaxWert = in_Wert; break;
                case WerteTyp.MessBereichMinWert: MessBereichMinWert = in_Wert; break;
                case WerteTyp.MessBereichMaxWert: MessBereichMaxWert = in_Wert; break;
                case WerteTyp.AnzeigeEinheit: AnzeigeEinheit = (int?)in_Wert; break;
                case WerteTyp.AnzeigeMessart: AnzeigeMessart = (int?)in_Wert; break;
                case WerteTyp.MessEinheit: MessEinheit = (int?)in_Wert; break;
                case WerteTyp.MessMessart: MessMessart = (int?)in_Wert; break;
                default: break;
            }
        }

        #endregion

        #region Zykluszeit

        /// <summary>Ob seit dem letzten ZyklusZeitTimerZurücksetzen mindestens ZyklusZeit vergangen ist.</summary>
        public bool ZyklusZeitAbgelaufen
        {
            get { return DateTime.UtcNow - priv_dt_LetztesZurücksetzen >= ZyklusZeit; }
        }

        /// <summary>Startet die Messung neu und gibt die Zeit seit dem vorigen Zurücksetzen
        /// zurück (TimeSpan.Zero beim ersten Mal).</summary>
        public TimeSpan ZyklusZeitTimerZurücksetzen()
        {
            DateTime dt_Jetzt = DateTime.UtcNow;
            DateTime dt_Vorher = priv_dt_LetztesZurücksetzen;
            priv_dt_LetztesZurücksetzen = dt_Jetzt;
            return dt_Vorher == DateTime.MinValue ? TimeSpan.Zero : dt_Jetzt - dt_Vorher;
        }

        /// <summary>Vergisst das letzte Zurücksetzen (nach dem Laden aus einer Datei).</summary>
        internal void ZyklusZeitMessungNeuBeginnen()
        {
            priv_dt_LetztesZurücksetzen = DateTime.MinValue;
        }

        #endregion

        #region Übernehmen aus einer anderen Instanz

        /// <summary>Übernimmt Messdaten, Status, Fehlercodes und Kenndaten einer anderen Instanz;
        /// der Messwert bekommt den angegebenen Zeitpunkt.</summary>
        public void KanalDatenÄndern(Kanal in_Kanal, DateTime in_Zeitpunkt)
        {
            if (in_Kanal == null || ReferenceEquals(in_Kanal, this))
                return;
            priv_dbl_Messwert = in_Kanal.priv_dbl_Messwert;
            priv_dt_MesswertZeitpunkt = in_Zeitpunkt;
            priv_i64_StatusCode = in_Kanal.priv_i64_StatusCode;
            priv_b_StatusCodeHatSichGeändert = in_Kanal.priv_b_StatusCodeHatSichGeändert;
            priv_FehlerCodes = (long[])in_Kanal.priv_FehlerCodes.Clone();
            priv_FehlerCodeGeändert = (bool[])in_Kanal.priv_FehlerCodeGeändert.Clone();
            AnzeigeBereichMinWert = in_Kanal.AnzeigeBereichMinWert;
            AnzeigeBereichMaxWert = in_Kanal.AnzeigeBereichMaxWert;
            MessBereichMinWert = in_Kanal.MessBereichMinWert;
            MessBereichMaxWert = in_Kanal.MessBereichMaxWert;
            AnzeigeEinheit = in_Kanal.AnzeigeEinheit;
            AnzeigeMessart = in_Kanal.AnzeigeMessart;
            MessEinheit = in_Kanal.MessEinheit;
            MessMessart = in_Kanal.MessMessart;
            AnzeigeDezimalPunktPosition = in_Kanal.AnzeigeDezimalPunktPosition;
            MessDezimalPunktPosition = in_Kanal.MessDezimalPunktPosition;
        }

        /// <summary>Übernimmt die Einstellungen des Benutzers einer anderen Instanz.</summary>
        public void KanalEinstellungenÄndern(Kanal in_Kanal)
        {
            if (in_Kanal == null || ReferenceEquals(in_Kanal, this))
                return;
            VerwendeKanalInAufzeichnung = in_Kanal.VerwendeKanalInAufzeichnung;
            ZyklusZeit = in_Kanal.ZyklusZeit;
            BeschreibungName = in_Kanal.BeschreibungName;
            BeschreibungText = in_Kanal.BeschreibungText;
            AlarmMinWert = in_Kanal.AlarmMinWert;
            AlarmMaxWert = in_Kanal.AlarmMaxWert;
            AlarmVerzögerung = in_Kanal.AlarmVerzögerung;
        }

        #endregion
    }
}
