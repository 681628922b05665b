namespace WerteTypen
{
    /// <summary>
    /// Art eines Wertes, der zwischen Programm und Kommunikations-Plugin übertragen wird.
    /// Double, Single und UInt16 sind die Namen, unter denen das Programm die Alarmparameter
    /// an das Plugin schreibt; sie stehen für dieselben Werte wie AlarmMinWert, AlarmMaxWert
    /// und AlarmVerzögerung.
    /// </summary>
    public enum WerteTyp
    {
        Without,
        Unbekannt,
        AnalogerMesswert,
        DigitalerMesswert,
        DigitaleAusgänge,
        SchaltAusgangDigitalSollWert,
        AusführungsStatusCode,
        AlarmMinWert,
        AlarmMaxWert,
        AlarmVerzögerung,
        AnzeigeBereichMinWert,
        AnzeigeBereichMaxWert,
        AnzeigeEinheit,
        AnzeigeMessart,
        MessBereichMinWert,
        MessBereichMaxWert,
        MessEinheit,
        MessMessart,
        ModulIdentifikation,
        ModulNummer,
        ModulVersion,
        ModulWerkNummer,
        ModulAnzKanäle,
        Double = AlarmMinWert,
        Single = AlarmMaxWert,
        UInt16 = AlarmVerzögerung
    }
}
