using System;
using System.Net;

namespace DatenbankVerbindungShared
{
    /// <summary>
    /// Ergebnis eines Verbindungsaufbaus zur Datenbank. Success und DatenbankVerbindungOK sind
    /// derselbe Wert unter zwei Namen.
    /// </summary>
    public enum DatenBankStatus
    {
        DatenbankVerbindungOK = 0,
        Success = DatenbankVerbindungOK,
        EsKonnteKeineVerbindungZurDatenbankHergestelltWerden = 1,
        DatenbankVerbindungHerstellenGeschlossen = 2
    }

    /// <summary>
    /// Vertrag der Datenbank-Plugins. Das Programm benutzt das erste geladene Plugin.
    /// </summary>
    public interface iDatenbankVerbindung
    {
        /// <summary>Anzeigename der Verbindung (Server, Port, Datenbank).</summary>
        string DatenbankVerbindungsName();

        /// <summary>Verbindet mit dem Server und legt fehlende Tabellen an.</summary>
        DatenBankStatus VerbindungHerstellen(IPAddress ipAdresse, int portNummer);

        /// <summary>Prüft Benutzer und Passwort: ≥0 Benutzer-ID, −666 unbekannter Benutzer,
        /// −333 falsches Passwort, jeder andere negative Wert ein Maschinenzugang. Die drei
        /// Rechte in der Reihenfolge: Einstellungen, Aufzeichnung, Initialisieren.</summary>
        long AuthentifizierungPrüfen(string benutzer, string passwort, out bool rechtEinstellungen, out bool rechtAufzeichnung, out bool rechtInitialisieren);

        string[] BenutzerAuflisten();
        bool BenutzerRechteLesen(string benutzer, out bool rechtEinstellungen, out bool rechtAufzeichnung, out bool rechtInitialisieren);
        /// <summary>Legt den Benutzer an oder ändert ihn; ein leeres Passwort lässt das alte stehen.</summary>
        void BenutzerSpeichern(string benutzer, string passwort, bool rechtEinstellungen, bool rechtAufzeichnung, bool rechtInitialisieren);
        void BenutzerLöschen(string benutzer);

        void KanalTabelleAnlegen(decimal serienNummer, short kanalNummer);
        void KanalTabelleAnlegen(Guid guid);
        void NeuenMesswertSchreiben(decimal serienNummer, short kanalNummer, long fehlerCode, long statusCode, DateTime zeitpunkt, double? wert, string macAdresse);
        void NeuenMesswertSchreiben(Guid guid, long fehlerCode, long statusCode, DateTime zeitpunkt, double? wert, string macAdresse);
        void NeuenZustandSchreiben(decimal serienNummer, short kanalNummer, long fehlerCode, long statusCode, DateTime zeitpunkt);
        /// <summary>Letzter geschriebener Messwert eines Kanals; false, wenn keiner vorhanden ist.</summary>
        bool LetztenMesswertLesen(decimal serienNummer, short kanalNummer, out DateTime zeitpunkt, out double? wert);

        void KanalKonfigurationSpeichern(KanalBeschreibung.KanalBeschreibung.Kanal kanal, DateTime zeitpunkt);
        /// <summary>Zuletzt gespeicherte Konfiguration des Kanals, oder null.</summary>
        KanalBeschreibung.KanalBeschreibung.Kanal LetzteKanalKonfigurationLesen(decimal serienNummer, short kanalNummer);
        void ModulEigenschaftenSpeichern(KanalBeschreibung.KanalBeschreibung.Kanal kanal, DateTime zeitpunkt);

        int LetzteSchaltModulKonfigurationLesen(string benutzer, string passwort, string macAdresse, decimal serienNummer, out DateTime zeitpunkt, out string xml);
        void SchaltModulKonfigurationSpeichern(string benutzer, string passwort, string macAdresse, decimal serienNummer, DateTime zeitpunkt, string xml);
    }
}
