using System;
using System.Xml.Serialization;
using DatenbankVerbindungShared;

namespace SchaltFunktionShared
{
    /// <summary>
    /// Der Ausgang folgt dem letzten Messwert eines Kanals gegen einen Grenzwert: 1, wenn der
    /// Wert über dem Grenzwert liegt, sonst 0. Den Wert liest die Funktion über ihre
    /// DatenbankVerbindung (LetztenMesswertLesen). Ohne Verbindung oder ohne Wert bleibt der
    /// Ausgang, wie er war (anfangs 0).
    /// </summary>
    [Serializable]
    public class GrenzwertSchaltFunktion : iSchaltFunktion
    {
        [NonSerialized] private iDatenbankVerbindung priv_DatenbankVerbindung;
        private double priv_dbl_Ausgang;
        private double? priv_dbl_VorigerAusgang;
        private bool priv_b_Geändert;

        public GrenzwertSchaltFunktion()
        {
        }

        public GrenzwertSchaltFunktion(decimal in_SerienNummer, short in_i16_KanalNummer, double in_dbl_Grenzwert)
        {
            SerienNummer = in_SerienNummer;
            KanalNummer = in_i16_KanalNummer;
            Grenzwert = in_dbl_Grenzwert;
        }

        /// <summary>Seriennummer und Kanalnummer des Kanals, dem der Ausgang folgt.</summary>
        public decimal SerienNummer { get; set; }
        public short KanalNummer { get; set; }
        public double Grenzwert { get; set; }

        [XmlIgnore]
        public iDatenbankVerbindung DatenbankVerbindung
        {
            get { return priv_DatenbankVerbindung; }
            set { priv_DatenbankVerbindung = value; }
        }

        public void FunktionAuswerten(out double out_dbl_Ausgang)
        {
            DateTime dt_Zeitpunkt;
            double? dbl_Wert;
            iDatenbankVerbindung Verbindung = priv_DatenbankVerbindung;
            if (Verbindung != null && Verbindung.LetztenMesswertLesen(SerienNummer, KanalNummer, out dt_Zeitpunkt, out dbl_Wert) && dbl_Wert.HasValue)
            {
                priv_dbl_Ausgang = dbl_Wert.Value > Grenzwert ? 1d : 0d;
                priv_b_Geändert = priv_dbl_VorigerAusgang != priv_dbl_Ausgang;
                priv_dbl_VorigerAusgang = priv_dbl_Ausgang;
            }
            else
            {
                priv_b_Geändert = false;
            }
            out_dbl_Ausgang = priv_dbl_Ausgang;
        }

        public bool KanalZustandHatSichGeändert()
        {
            return priv_b_Geändert;
        }
    }
}
