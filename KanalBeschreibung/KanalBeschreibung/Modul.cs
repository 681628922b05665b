using System;
using System.Collections.Generic;

namespace KanalBeschreibung.KanalBeschreibung
{
    /// <summary>Ein Messmodul an einer Schnittstelle mit seinen Kanälen.</summary>
    [Serializable]
    public class Modul
    {
        private decimal? priv_SerienNummer;
        private List<Kanal> priv_Kanäle = new List<Kanal>();

        public Modul(decimal in_SerienNummer, string in_str_Identifikation)
        {
            priv_SerienNummer = in_SerienNummer;
            Identifikation = in_str_Identifikation;
        }

        public decimal? SerienNummer { get { return priv_SerienNummer; } }
        public string Identifikation { get; private set; }

        /// <summary>Die Kanäle des Moduls. Wer aus einem anderen Thread hinzufügt, sperrt die
        /// Liste dabei (lock (Kanäle)).</summary>
        public List<Kanal> Kanäle { get { return priv_Kanäle; } }
    }
}
