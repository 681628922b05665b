using DatenbankVerbindungShared;

namespace SchaltFunktionShared
{
    /// <summary>
    /// Eine Schaltfunktion, die einem Schaltausgang zugewiesen ist. Implementierungen sind
    /// [Serializable] (sie reisen im Schaltmodul über das Netzwerk), haben einen öffentlichen
    /// parameterlosen Konstruktor und ihre Einstellungen als öffentliche Eigenschaften (so stehen
    /// sie im XML von SchaltModul.SchaltAusgängeSerialisieren); die DatenbankVerbindung wird
    /// nicht gespeichert und nach jedem Laden neu gesetzt.
    /// </summary>
    public interface iSchaltFunktion
    {
        iDatenbankVerbindung DatenbankVerbindung { get; set; }

        /// <summary>Wertet die Funktion aus; out_dbl_Ausgang ist der Ausgangswert (digital 0 oder 1).</summary>
        void FunktionAuswerten(out double out_dbl_Ausgang);

        /// <summary>Ob die letzte Auswertung einen anderen Ausgangswert ergab als die vorige.</summary>
        bool KanalZustandHatSichGeändert();
    }
}
