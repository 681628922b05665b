using System;
using System.Globalization;
using KanalBeschreibung.KanalBeschreibung;
using WerteTypen;

namespace KommunikationShared
{
    /// <summary>
    /// Vertrag der Kommunikations-Plugins für einen Messbus. Eine Instanz bedient eine
    /// Schnittstelle (SchnittstellenIdentifikation); die Ergebnisse kommen als Ereignisse auf
    /// Threads des Plugins. Ein Plugin heißt wie seine Assembly (das Programm erzeugt es mit
    /// Activator.CreateInstance(Typname, voller Typname)).
    /// </summary>
    public interface iKommunikation
    {
        void Sprache(CultureInfo in_Sprache);
        string SchnittstellenName { get; }
        void SchnittstellenIdentifikation(string in_str_SchnittstellenName, string in_str_MACAdresse);
        void VerbindungÖffnen();
        void VerbindungSchliessen();
        Schnittstelle.Status StatusAnfordern();
        void SucheAbbrechen();
        void VorhandeneModuleErmitteln(bool in_b_AlleModuleSuchen);
        void AutoKonfiguration(bool in_b_AlleModuleSuchen);
        /// <summary>Meldet jede Schnittstelle mit evh_SchnittstelleGefunden und zuletzt ein
        /// Ereignis mit SucheBeendet = true (und Schnittstelle = null).</summary>
        void VerfügbareSchnittstellenAuflisten();
        string BusName();
        void WertSetzen(decimal in_SerienNummer, short in_KanalNummer, WerteTyp in_WerteTyp, double in_Wert);
        void WertAnfordern(decimal in_SerienNummer, short in_KanalNummer, WerteTyp in_WerteTyp, object in_Parameter);
        void SchaltAusgangSetzen(decimal in_SerienNummer, short in_AusgangNummer, WerteTyp in_WerteTyp, double in_Wert);
        void AlleBefehleEntfernen();
        int AnzahlDerVorhandenenBefehle { get; }
        int BefehleProSekunde { get; }

        event SchnittstelleGefundenEventHandler evh_SchnittstelleGefunden;
        event SchnittstellenStatusGeändertEventHandler evh_SchnittstellenStatusGeändert;
        event ModulGefundenEventHandler evh_ModulGefunden;
        event KanalGefundenEventHandler evh_KanalGefunden;
        event ÜbertragungEventHandler evh_WertAngekommen;
        event SchaltModulGefundenEventHandler evh_SchaltModulGefunden;
        event ModulSucheBeendetEventHandler evh_ModulSucheBeendet;
        event AufzeichnungsThreadBeendetEventHandler evh_AufzeichnungsThreadBeendet;
    }

    public delegate void SchnittstelleGefundenEventHandler(object sender, SchnittstelleGefundenEventArgs e);
    public delegate void SchnittstellenStatusGeändertEventHandler(object sender, SchnittstellenStatusGeändertEventArgs e);
    public delegate void ModulGefundenEventHandler(object sender, ModulGefundenEventArgs e);
    public delegate void KanalGefundenEventHandler(object sender, KanalGefundenEventArgs e);
    public delegate void ÜbertragungEventHandler(object sender, ÜbertragungEventArgs e);
    public delegate void SchaltModulGefundenEventHandler(object sender, SchaltModulGefundenEventArgs e);
    public delegate void ModulSucheBeendetEventHandler(object sender, ModulSucheBeendetEventArgs e);
    public delegate void AufzeichnungsThreadBeendetEventHandler(object sender, AufzeichnungsThreadBeendetEventArgs e);

    /// <summary>Eine gefundene Schnittstelle; SucheBeendet markiert das letzte Ereignis einer Auflistung.</summary>
    public class SchnittstelleGefundenEventArgs : EventArgs
    {
        public SchnittstelleGefundenEventArgs(Schnittstelle in_Schnittstelle, string in_str_EindeutigeComputerIdentifikation, bool in_b_SucheBeendet)
        {
            Schnittstelle = in_Schnittstelle;
            EindeutigeComputerIdentifikation = in_str_EindeutigeComputerIdentifikation;
            SucheBeendet = in_b_SucheBeendet;
        }
        public Schnittstelle Schnittstelle { get; private set; }
        public string EindeutigeComputerIdentifikation { get; private set; }
        public bool SucheBeendet { get; private set; }
    }

    public class SchnittstellenStatusGeändertEventArgs : EventArgs
    {
        public SchnittstellenStatusGeändertEventArgs(Schnittstelle.Status in_Status, string in_str_EindeutigeComputerIdentifikation, string in_str_EindeutigeSchnittstellenIdentifikation)
        {
            Status = in_Status;
            EindeutigeComputerIdentifikation = in_str_EindeutigeComputerIdentifikation;
            EindeutigeSchnittstellenIdentifikation = in_str_EindeutigeSchnittstellenIdentifikation;
        }
        public Schnittstelle.Status Status { get; private set; }
        public string EindeutigeComputerIdentifikation { get; private set; }
        public string EindeutigeSchnittstellenIdentifikation { get; private set; }
    }

    /// <summary>Ein gefundenes Modul mit dem Fortschritt der Suche (0..100).</summary>
    public class ModulGefundenEventArgs : EventArgs
    {
        public ModulGefundenEventArgs(Modul in_Modul, string in_str_EindeutigeComputerIdentifikation, string in_str_EindeutigeSchnittstellenIdentifikation, double in_dbl_Fortschritt)
        {
            Modul = in_Modul;
            EindeutigeComputerIdentifikation = in_str_EindeutigeComputerIdentifikation;
            EindeutigeSchnittstellenIdentifikation = in_str_EindeutigeSchnittstellenIdentifikation;
            Fortschritt = in_dbl_Fortschritt;
        }
        public Modul Modul { get; private set; }
        public string EindeutigeComputerIdentifikation { get; private set; }
        public string EindeutigeSchnittstellenIdentifikation { get; private set; }
        public double Fortschritt { get; private set; }
    }

    public class KanalGefundenEventArgs : EventArgs
    {
        public KanalGefundenEventArgs(Kanal in_Kanal, string in_str_EindeutigeComputerIdentifikation, string in_str_EindeutigeSchnittstellenIdentifikation)
        {
            Kanal = in_Kanal;
            EindeutigeComputerIdentifikation = in_str_EindeutigeComputerIdentifikation;
            EindeutigeSchnittstellenIdentifikation = in_str_EindeutigeSchnittstellenIdentifikation;
        }
        public Kanal Kanal { get; private set; }
        public string EindeutigeComputerIdentifikation { get; private set; }
        public string EindeutigeSchnittstellenIdentifikation { get; private set; }
    }

    /// <summary>Ein Wert eines Moduls; Zeitpunkt ist die unkorrigierte UTC-Zeit des Empfangs.</summary>
    public class ÜbertragungEventArgs : EventArgs
    {
        public ÜbertragungEventArgs(decimal in_SerienNummer, short in_KanalNummer, WerteTyp in_WerteTyp, object in_Wert,
            long in_FehlerCode, long in_StatusCode, bool in_b_Lesen, short? in_DezimalpunktPosition, string in_str_SchnittstellenBezeichnung)
        {
            SerienNummer = in_SerienNummer;
            KanalNummer = in_KanalNummer;
            WerteTyp = in_WerteTyp;
            Wert = in_Wert;
            FehlerCode = in_FehlerCode;
            StatusCode = in_StatusCode;
            Lesen = in_b_Lesen;
            DezimalpunktPosition = in_DezimalpunktPosition;
            SchnittstellenBezeichnung = in_str_SchnittstellenBezeichnung;
            Zeitpunkt = DateTime.UtcNow;
        }
        public decimal SerienNummer { get; private set; }
        public short KanalNummer { get; private set; }
        public WerteTyp WerteTyp { get; private set; }
        public object Wert { get; private set; }
        public long FehlerCode { get; private set; }
        public long StatusCode { get; private set; }
        public bool Lesen { get; private set; }
        public short? DezimalpunktPosition { get; private set; }
        public string SchnittstellenBezeichnung { get; private set; }
        public DateTime Zeitpunkt { get; private set; }
    }

    public class SchaltModulGefundenEventArgs : EventArgs
    {
        public SchaltModulGefundenEventArgs(SchaltModul in_SchaltModul, string in_str_EindeutigeComputerIdentifikation, string in_str_EindeutigeSchnittstellenIdentifikation)
        {
            SchaltModul = in_SchaltModul;
            EindeutigeComputerIdentifikation = in_str_EindeutigeComputerIdentifikation;
            EindeutigeSchnittstellenIdentifikation = in_str_EindeutigeSchnittstellenIdentifikation;
        }
        public SchaltModul SchaltModul { get; private set; }
        public string EindeutigeComputerIdentifikation { get; private set; }
        public string EindeutigeSchnittstellenIdentifikation { get; private set; }
    }

    public class ModulSucheBeendetEventArgs : EventArgs
    {
        public ModulSucheBeendetEventArgs(string in_str_EindeutigeComputerIdentifikation, string in_str_EindeutigeSchnittstellenIdentifikation)
        {
            EindeutigeComputerIdentifikation = in_str_EindeutigeComputerIdentifikation;
            EindeutigeSchnittstellenIdentifikation = in_str_EindeutigeSchnittstellenIdentifikation;
        }
        public string EindeutigeComputerIdentifikation { get; private set; }
        public string EindeutigeSchnittstellenIdentifikation { get; private set; }
    }

    public class AufzeichnungsThreadBeendetEventArgs : EventArgs
    {
        public AufzeichnungsThreadBeendetEventArgs(bool in_b_VomBenutzerAbgebrochen, string in_str_EindeutigeSchnittstellenIdentifikation)
        {
            VomBenutzerAbgebrochen = in_b_VomBenutzerAbgebrochen;
            EindeutigeSchnittstellenIdentifikation = in_str_EindeutigeSchnittstellenIdentifikation;
        }
        public bool VomBenutzerAbgebrochen { get; private set; }
        public string EindeutigeSchnittstellenIdentifikation { get; private set; }
    }
}
