namespace Logging
{
    /// <summary>
    /// Ereigniscodes, die mit den Messwerten eines Kanals in die Datenbank geschrieben werden
    /// (neben 1000/1001 Aufzeichnung Start/Stopp und 1100/1101 Programm Start/Ende).
    /// </summary>
    public enum EventLog : long
    {
        KonfigurationEinesKanalsWurdeGeändert = 1200,
        KonfigurationEinesKanalsWurdeGeändert_SollWert = 1201
    }
}
