// Stand-in: dieses Plugin ersetzt den Messbus (ein Gerät, das hier nicht nachgebaut wird). Es
// bedient KommunikationShared.iKommunikation über einen simulierten Bus, der in einer Textdatei
// beschrieben ist (Aufbau: Kommentarblock am Anfang von SimulierterBus.txt). Die Datei ist
// SIMULIERTERBUS_DATEI, sonst SimulierterBus.txt neben dieser DLL; sie wird bei jeder Anfrage neu
// gelesen, WertSetzen und SchaltAusgangSetzen schreiben in sie zurück.
// Klasse und Assembly heißen beide SimulierterBus: das Programm erzeugt Kommunikations-Plugins mit
// Activator.CreateInstance(Klassenname, voller Klassenname).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using KanalBeschreibung.KanalBeschreibung;
using KommunikationShared;
using WerteTypen;

namespace Simulation
{
    /// <summary>
    /// Kommunikations-Plugin über einen simulierten Messbus. Jede Instanz bedient eine
    /// Schnittstelle der Busdatei. Alle Aufträge gehen in eine Befehlswarteschlange, die ein
    /// eigener Thread der Instanz abarbeitet (BefehleProSekunde Befehle je Sekunde); auf ihm kommen
    /// auch alle Ereignisse. Der Thread läuft nur, solange Befehle warten.
    /// </summary>
    public class SimulierterBus : iKommunikation
    {
        /// <summary>Fehlercode einer Antwort ohne Messung (Lokalisierung.FehlerMeldungen._enum.KeineMessungMöglich).</summary>
        private const long priv_l_FehlerKeineMessungMöglich = 1;
        private const int priv_i32_BefehleProSekunde = 100;

        // Sperrt die Busdatei für alle Instanzen im Prozess (Lesen und Zurückschreiben)
        private static readonly object priv_objDateiSperre = new object();

        private enum BefehlsArt { Auflisten, Öffnen, Schliessen, Suchen, Anfordern, Setzen, SchaltAusgangSetzen }

        private class Befehl
        {
            public BefehlsArt Art;
            public decimal SerienNummer;
            public short Nummer;
            public WerteTyp WerteTyp;
            public double Wert;
        }

        private readonly object priv_objSperre = new object();
        private readonly Queue<Befehl> priv_Befehle = new Queue<Befehl>();
        private Thread priv_thArbeiter;
        private volatile bool priv_b_SucheAbbrechen;
        private volatile Schnittstelle.Status priv_Status = Schnittstelle.Status.Offline;
        private string priv_str_SchnittstellenName;
        private string priv_str_MACAdresse;
        private CultureInfo priv_Sprache;

        public event SchnittstelleGefundenEventHandler evh_SchnittstelleGefunden;
        public event SchnittstellenStatusGeändertEventHandler evh_SchnittstellenStatusGeändert;
        public event ModulGefundenEventHandler evh_ModulGefunden;
        public event KanalGefundenEventHandler evh_KanalGefunden;
        public event ÜbertragungEventHandler evh_WertAngekommen;
        public event SchaltModulGefundenEventHandler evh_SchaltModulGefunden;
        public event ModulSucheBeendetEventHandler evh_ModulSucheBeendet;
        public event AufzeichnungsThreadBeendetEventHandler evh_AufzeichnungsThreadBeendet;

        #region iKommunikation

        public void Sprache(CultureInfo in_Sprache)
        {
            priv_Sprache = in_Sprache;
        }

        public string SchnittstellenName { get { return priv_str_SchnittstellenName; } }

        public void SchnittstellenIdentifikation(string in_str_SchnittstellenName, string in_str_MACAdresse)
        {
            priv_str_SchnittstellenName = in_str_SchnittstellenName;
            priv_str_MACAdresse = in_str_MACAdresse;
        }

        public string BusName()
        {
            return "SimulierterBus";
        }

        public Schnittstelle.Status StatusAnfordern()
        {
            return priv_Status;
        }

        /// <summary>Meldet jede Schnittstelle der Busdatei und zuletzt das Ende der Auflistung.</summary>
        public void VerfügbareSchnittstellenAuflisten()
        {
            priv_BefehlEinreihen(new Befehl { Art = BefehlsArt.Auflisten });
        }

        /// <summary>Verbunden, wenn die Schnittstelle in der Busdatei steht, sonst KonnteNichtÖffnen.</summary>
        public void VerbindungÖffnen()
        {
            priv_BefehlEinreihen(new Befehl { Art = BefehlsArt.Öffnen });
        }

        /// <summary>Verwirft wartende Befehle, bricht eine Suche ab und geht auf Offline.</summary>
        public void VerbindungSchliessen()
        {
            priv_b_SucheAbbrechen = true;
            lock (priv_objSperre)
                priv_Befehle.Clear();
            priv_BefehlEinreihen(new Befehl { Art = BefehlsArt.Schliessen });
        }

        public void SucheAbbrechen()
        {
            priv_b_SucheAbbrechen = true;
        }

        /// <summary>Öffnet bei Bedarf und meldet Module, Kanäle, Schaltmodule und das Ende der Suche.
        /// Der Simulator findet immer alle Module.</summary>
        public void AutoKonfiguration(bool in_b_AlleModuleSuchen)
        {
            priv_b_SucheAbbrechen = false;
            priv_BefehlEinreihen(new Befehl { Art = BefehlsArt.Suchen });
        }

        public void VorhandeneModuleErmitteln(bool in_b_AlleModuleSuchen)
        {
            AutoKonfiguration(in_b_AlleModuleSuchen);
        }

        public void WertAnfordern(decimal in_SerienNummer, short in_KanalNummer, WerteTyp in_WerteTyp, object in_Parameter)
        {
            priv_BefehlEinreihen(new Befehl { Art = BefehlsArt.Anfordern, SerienNummer = in_SerienNummer, Nummer = in_KanalNummer, WerteTyp = in_WerteTyp });
        }

        public void WertSetzen(decimal in_SerienNummer, short in_KanalNummer, WerteTyp in_WerteTyp, double in_Wert)
        {
            priv_BefehlEinreihen(new Befehl { Art = BefehlsArt.Setzen, SerienNummer = in_SerienNummer, Nummer = in_KanalNummer, WerteTyp = in_WerteTyp, Wert = in_Wert });
        }

        public void SchaltAusgangSetzen(decimal in_SerienNummer, short in_AusgangNummer, WerteTyp in_WerteTyp, double in_Wert)
        {
            priv_BefehlEinreihen(new Befehl { Art = BefehlsArt.SchaltAusgangSetzen, SerienNummer = in_SerienNummer, Nummer = in_AusgangNummer, WerteTyp = in_WerteTyp, Wert = in_Wert });
        }

        public void AlleBefehleEntfernen()
        {
            lock (priv_objSperre)
                priv_Befehle.Clear();
        }

        public int AnzahlDerVorhandenenBefehle
        {
            get { lock (priv_objSperre) return priv_Befehle.Count; }
        }

        public int BefehleProSekunde { get { return priv_i32_BefehleProSekunde; } }

        #endregion

        #region Befehlswarteschlange

        private void priv_BefehlEinreihen(Befehl in_Befehl)
        {
            lock (priv_objSperre)
            {
                priv_Befehle.Enqueue(in_Befehl);
                if (priv_thArbeiter == null)
                {
                    priv_thArbeiter = new Thread(priv_thfBefehleAbarbeiten);
                    priv_thArbeiter.IsBackground = true;
                    priv_thArbeiter.Name = "SimulierterBus " + priv_str_SchnittstellenName;
                    priv_thArbeiter.Start();
                }
            }
        }

        private void priv_thfBefehleAbarbeiten()
        {
            while (true)
            {
                Befehl befehl;
                lock (priv_objSperre)
                {
                    if (priv_Befehle.Count == 0)
                    {
                        priv_thArbeiter = null;
                        return;
                    }
                    befehl = priv_Befehle.Dequeue();
                }
                try
                {
                    priv_BefehlAusführen(befehl);
                }
                catch (Exception ex)
                {
                    // Ein Fehler in einem Ereignis-Empfänger darf den Busthread nicht beenden
                    Console.Error.WriteLine("SimulierterBus: " + ex);
                }
                priv_Warten();
            }
        }

        private static void priv_Warten()
        {
            Thread.Sleep(1000 / priv_i32_BefehleProSekunde);
        }

        private void priv_BefehlAusführen(Befehl in_Befehl)
        {
            switch (in_Befehl.Art)
            {
                case BefehlsArt.Auflisten:
                    priv_SchnittstellenMelden();
                    break;
                case BefehlsArt.Öffnen:
                    priv_Öffnen();
                    break;
                case BefehlsArt.Schliessen:
                    priv_StatusSetzen(Schnittstelle.Status.Offline);
                    break;
                case BefehlsArt.Suchen:
                    priv_ModuleSuchen();
                    break;
                case BefehlsArt.Anfordern:
                    if (priv_Status == Schnittstelle.Status.Verbunden)
                        priv_WertMelden(in_Befehl.SerienNummer, in_Befehl.Nummer, in_Befehl.WerteTyp);
                    break;
                case BefehlsArt.Setzen:
                    if (priv_Status == Schnittstelle.Status.Verbunden && priv_Schlüssel(in_Befehl.WerteTyp) != null)
                        priv_WertInDateiSchreiben(in_Befehl.SerienNummer, in_Befehl.Nummer, false, priv_Schlüssel(in_Befehl.WerteTyp), in_Befehl.Wert);
                    break;
                case BefehlsArt.SchaltAusgangSetzen:
                    if (priv_Status == Schnittstelle.Status.Verbunden)
                        priv_WertInDateiSchreiben(in_Befehl.SerienNummer, in_Befehl.Nummer, true, "Wert", in_Befehl.Wert);
                    break;
            }
        }

        #endregion

        #region Busvorgänge (auf dem Busthread)

        private void priv_StatusSetzen(Schnittstelle.Status in_Status)
        {
            priv_Status = in_Status;
            SchnittstellenStatusGeändertEventHandler h = evh_SchnittstellenStatusGeändert;
            if (h != null)
                h(this, new SchnittstellenStatusGeändertEventArgs(in_Status, priv_str_MACAdresse, priv_str_SchnittstellenName));
        }

        private void priv_Öffnen()
        {
            BusDatei datei = priv_DateiLesen();
            bool b_Vorhanden = datei != null && datei.SchnittstelleSuchen(priv_str_SchnittstellenName) != null;
            priv_StatusSetzen(b_Vorhanden ? Schnittstelle.Status.Verbunden : Schnittstelle.Status.KonnteNichtÖffnen);
        }

        private void priv_SchnittstellenMelden()
        {
            BusDatei datei = priv_DateiLesen();
            SchnittstelleGefundenEventHandler h = evh_SchnittstelleGefunden;
            if (h == null)
                return;
            if (datei != null)
                foreach (DateiSchnittstelle s in datei.Schnittstellen)
                    h(this, new SchnittstelleGefundenEventArgs(new Schnittstelle(s.Name), priv_str_MACAdresse, false));
            h(this, new SchnittstelleGefundenEventArgs(null, priv_str_MACAdresse, true));
        }

        private void priv_ModuleSuchen()
        {
            if (priv_Status != Schnittstelle.Status.Verbunden)
                priv_Öffnen();
            BusDatei datei = priv_DateiLesen();
            DateiSchnittstelle schnittstelle = datei == null ? null : datei.SchnittstelleSuchen(priv_str_SchnittstellenName);
            if (schnittstelle != null && priv_Status == Schnittstelle.Status.Verbunden)
            {
                int i32_Gesamt = schnittstelle.Module.Count;
                int i32_Gefunden = 0;
                foreach (DateiModul modul in schnittstelle.Module)
                {
                    priv_Warten();
                    if (priv_b_SucheAbbrechen)
                        return;
                    i32_Gefunden++;
                    if (modul.IstSchaltModul)
                    {
                        SchaltModulGefundenEventHandler hs = evh_SchaltModulGefunden;
                        if (hs != null)
                            hs(this, new SchaltModulGefundenEventArgs(new SchaltModul(modul.SerienNummer, modul.GeräteTyp, modul.Einträge.Count),
                                priv_str_MACAdresse, priv_str_SchnittstellenName));
                        continue;
                    }
                    ModulGefundenEventHandler hm = evh_ModulGefunden;
                    if (hm != null)
                        hm(this, new ModulGefundenEventArgs(new Modul(modul.SerienNummer, modul.GeräteTyp),
                            priv_str_MACAdresse, priv_str_SchnittstellenName, 100.0 * i32_Gefunden / i32_Gesamt));
                    foreach (DateiEintrag kanal in modul.Einträge)
                    {
                        if (priv_b_SucheAbbrechen)
                            return;
                        KanalGefundenEventHandler hk = evh_KanalGefunden;
                        if (hk != null)
                            hk(this, new KanalGefundenEventArgs(priv_KanalErzeugen(modul, kanal), priv_str_MACAdresse, priv_str_SchnittstellenName));
                    }
                }
            }
            if (priv_b_SucheAbbrechen)
                return;
            ModulSucheBeendetEventHandler he = evh_ModulSucheBeendet;
            if (he != null)
                he(this, new ModulSucheBeendetEventArgs(priv_str_MACAdresse, priv_str_SchnittstellenName));
        }

        /// <summary>Ein neuer Kanal mit Einheit, Messart und Dezimalpunkt aus der Busdatei.</summary>
        private static Kanal priv_KanalErzeugen(DateiModul in_Modul, DateiEintrag in_Kanal)
        {
            Kanal kanal = new Kanal(in_Modul.SerienNummer, in_Kanal.Nummer,
                in_Modul.SerienNummer.ToString(CultureInfo.InvariantCulture) + "/" + in_Kanal.Nummer, in_Modul.GeräteTyp);
            double dbl;
            if (in_Kanal.Zahl("MessEinheit", out dbl)) kanal.MessEinheit = (int)dbl;
            if (in_Kanal.Zahl("AnzeigeEinheit", out dbl)) kanal.AnzeigeEinheit = (int)dbl;
            if (in_Kanal.Zahl("MessMessart", out dbl)) kanal.MessMessart = (int)dbl;
            if (in_Kanal.Zahl("AnzeigeMessart", out dbl)) kanal.AnzeigeMessart = (int)dbl;
            if (in_Kanal.Zahl("Dezimalpunkt", out dbl)) kanal.MessDezimalPunktPosition = kanal.AnzeigeDezimalPunktPosition = (short)dbl;
            return kanal;
        }

        /// <summary>
        /// Beantwortet eine Wertanforderung mit dem Wert aus der Busdatei. Seriennummer 0 mit
        /// Kanal -1 (Suchlauf) bleibt ohne Antwort; eine unbekannte Seriennummer, Kanalnummer oder
        /// ein fehlender Schlüssel ergibt Fehlercode KeineMessungMöglich.
        /// </summary>
        private void priv_WertMelden(decimal in_SerienNummer, short in_Nummer, WerteTyp in_WerteTyp)
        {
            if (in_SerienNummer == 0 && in_Nummer == -1)
                return;
            WerteTyp typ = (in_WerteTyp == WerteTyp.Unbekannt || in_WerteTyp == WerteTyp.Without) ? WerteTyp.AnalogerMesswert : in_WerteTyp;
            object wert = null;
            long l_Fehler = priv_l_FehlerKeineMessungMöglich;
            long l_Status = 0;
            short? i16_Dezimalpunkt = null;
            double dbl;

            BusDatei datei = priv_DateiLesen();
            DateiSchnittstelle schnittstelle = datei == null ? null : datei.SchnittstelleSuchen(priv_str_SchnittstellenName);
            DateiModul modul = schnittstelle == null ? null : schnittstelle.ModulSuchen(in_SerienNummer);
            DateiEintrag eintrag = modul == null ? null : modul.EintragSuchen(in_Nummer);
            if (modul != null && typ >= WerteTyp.ModulIdentifikation && typ <= WerteTyp.ModulAnzKanäle)
            {
                l_Fehler = 0;
                if (typ == WerteTyp.ModulIdentifikation)
                    wert = modul.GeräteTyp;
                else if (typ == WerteTyp.ModulAnzKanäle)
                    wert = (double)modul.Einträge.Count;
                else if (typ == WerteTyp.ModulNummer || typ == WerteTyp.ModulWerkNummer)
                    wert = (double)modul.SerienNummer;
                else
                    l_Fehler = priv_l_FehlerKeineMessungMöglich;
            }
            else if (eintrag != null && modul.IstSchaltModul)
            {
                if (eintrag.Zahl("Wert", out dbl))
                {
                    wert = dbl;
                    l_Fehler = 0;
                }
            }
            else if (eintrag != null)
            {
                string str_Schlüssel = priv_Schlüssel(typ);
                if (str_Schlüssel != null && eintrag.Zahl(str_Schlüssel, out dbl))
                {
                    wert = dbl;
                    l_Fehler = 0;
                    if (str_Schlüssel == "Wert" && eintrag.Zahl("Fehler", out dbl))
                        l_Fehler = (long)dbl;
                }
                if (eintrag.Zahl("Status", out dbl))
                    l_Status = (long)dbl;
                if (eintrag.Zahl("Dezimalpunkt", out dbl))
                    i16_Dezimalpunkt = (short)dbl;
            }

            ÜbertragungEventHandler h = evh_WertAngekommen;
            if (h != null)
                h(this, new ÜbertragungEventArgs(in_SerienNummer, in_Nummer, typ, wert, l_Fehler, l_Status, true, i16_Dezimalpunkt, priv_str_SchnittstellenName));
        }

        /// <summary>Der Schlüssel einer Kanal-Zeile, der den Wertetyp hält, oder null.
        /// (Double, Single und UInt16 sind AlarmMinWert, AlarmMaxWert und AlarmVerzögerung.)</summary>
        private static string priv_Schlüssel(WerteTyp in_WerteTyp)
        {
            switch (in_WerteTyp)
            {
                case WerteTyp.Without:
                case WerteTyp.Unbekannt:
                case WerteTyp.AnalogerMesswert:
                case WerteTyp.DigitalerMesswert:
                    return "Wert";
                case WerteTyp.AusführungsStatusCode: return "Status";
                case WerteTyp.AlarmMinWert: return "AlarmMinWert";
                case WerteTyp.AlarmMaxWert: return "AlarmMaxWert";
                case WerteTyp.AlarmVerzögerung: return "AlarmVerzögerung";
                case WerteTyp.AnzeigeBereichMinWert: return "AnzeigeBereichMinWert";
                case WerteTyp.AnzeigeBereichMaxWert: return "AnzeigeBereichMaxWert";
                case WerteTyp.AnzeigeEinheit: return "AnzeigeEinheit";
                case WerteTyp.AnzeigeMessart: return "AnzeigeMessart";
                case WerteTyp.MessBereichMinWert: return "MessBereichMinWert";
                case WerteTyp.MessBereichMaxWert: return "MessBereichMaxWert";
                case WerteTyp.MessEinheit: return "MessEinheit";
                case WerteTyp.MessMessart: return "MessMessart";
                default: return null;
            }
        }

        #endregion

        #region Busdatei

        private static string priv_DateiPfad()
        {
            string str_Pfad = Environment.GetEnvironmentVariable("SIMULIERTERBUS_DATEI");
            if (!string.IsNullOrEmpty(str_Pfad))
                return str_Pfad;
            return Path.Combine(Path.GetDirectoryName(typeof(SimulierterBus).Assembly.Location), "SimulierterBus.txt");
        }

        /// <summary>Liest die Busdatei; null, wenn sie sich nicht lesen lässt.</summary>
        private static BusDatei priv_DateiLesen()
        {
            try
            {
                lock (priv_objDateiSperre)
                    return new BusDatei(File.ReadAllLines(priv_DateiPfad(), Encoding.UTF8));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SimulierterBus: " + ex.Message);
                return null;
            }
        }

        /// <summary>Schreibt Schlüssel=Wert in die Zeile des Kanals (oder des Ausgangs) zurück.</summary>
        private void priv_WertInDateiSchreiben(decimal in_SerienNummer, short in_Nummer, bool in_b_SchaltModul, string in_str_Schlüssel, double in_Wert)
        {
            lock (priv_objDateiSperre)
            {
                string str_Pfad = priv_DateiPfad();
                string[] Zeilen = File.ReadAllLines(str_Pfad, Encoding.UTF8);
                DateiSchnittstelle schnittstelle = new BusDatei(Zeilen).SchnittstelleSuchen(priv_str_SchnittstellenName);
                DateiModul modul = schnittstelle == null ? null : schnittstelle.ModulSuchen(in_SerienNummer);
                DateiEintrag eintrag = modul == null || modul.IstSchaltModul != in_b_SchaltModul ? null : modul.EintragSuchen(in_Nummer);
                if (eintrag == null)
                    return;
                Zeilen[eintrag.Zeile] = eintrag.ZeileMitWert(Zeilen[eintrag.Zeile], in_str_Schlüssel, in_Wert.ToString("R", CultureInfo.InvariantCulture));
                File.WriteAllLines(str_Pfad, Zeilen, new UTF8Encoding(false));
            }
        }

        /// <summary>Der Inhalt der Busdatei (Aufbau im Kommentarblock von SimulierterBus.txt).</summary>
        private class BusDatei
        {
            public readonly List<DateiSchnittstelle> Schnittstellen = new List<DateiSchnittstelle>();

            public BusDatei(string[] in_Zeilen)
            {
                DateiSchnittstelle schnittstelle = null;
                DateiModul modul = null;
                for (int i = 0; i < in_Zeilen.Length; i++)
                {
                    string str_Zeile = in_Zeilen[i];
                    int i32_Kommentar = str_Zeile.IndexOf('#');
                    if (i32_Kommentar >= 0)
                        str_Zeile = str_Zeile.Substring(0, i32_Kommentar);
                    string[] Teile = str_Zeile.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (Teile.Length < 2)
                        continue;
                    string str_Art = Teile[0].ToLowerInvariant();
                    decimal Seriennummer;
                    short i16_Nummer;
                    if (str_Art == "schnittstelle")
                    {
                        schnittstelle = new DateiSchnittstelle(Teile[1]);
                        Schnittstellen.Add(schnittstelle);
                        modul = null;
                    }
                    else if ((str_Art == "modul" || str_Art == "schaltmodul") && schnittstelle != null
                        && decimal.TryParse(Teile[1], NumberStyles.Number, CultureInfo.InvariantCulture, out Seriennummer))
                    {
                        modul = new DateiModul(Seriennummer, string.Join(" ", Teile, 2, Teile.Length - 2), str_Art == "schaltmodul");
                        schnittstelle.Module.Add(modul);
                    }
                    else if ((str_Art == "kanal" && modul != null && !modul.IstSchaltModul || str_Art == "ausgang" && modul != null && modul.IstSchaltModul)
                        && short.TryParse(Teile[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out i16_Nummer))
                    {
                        DateiEintrag eintrag = new DateiEintrag(i16_Nummer, i);
                        for (int t = 2; t < Teile.Length; t++)
                        {
                            int i32_Gleich = Teile[t].IndexOf('=');
                            if (i32_Gleich > 0)
                                eintrag.Werte[Teile[t].Substring(0, i32_Gleich)] = Teile[t].Substring(i32_Gleich + 1);
                        }
                        modul.Einträge.Add(eintrag);
                    }
                }
            }

            public DateiSchnittstelle SchnittstelleSuchen(string in_str_Name)
            {
                return Schnittstellen.Find(delegate (DateiSchnittstelle s) { return s.Name == in_str_Name; });
            }
        }

        private class DateiSchnittstelle
        {
            public readonly string Name;
            /// <summary>Module und Schaltmodule in der Reihenfolge der Datei.</summary>
            public readonly List<DateiModul> Module = new List<DateiModul>();

            public DateiSchnittstelle(string in_str_Name) { Name = in_str_Name; }

            public DateiModul ModulSuchen(decimal in_SerienNummer)
            {
                return Module.Find(delegate (DateiModul m) { return m.SerienNummer == in_SerienNummer; });
            }
        }

        private class DateiModul
        {
            public readonly decimal SerienNummer;
            public readonly string GeräteTyp;
            public readonly bool IstSchaltModul;
            /// <summary>Kanäle eines Moduls oder Ausgänge eines Schaltmoduls.</summary>
            public readonly List<DateiEintrag> Einträge = new List<DateiEintrag>();

            public DateiModul(decimal in_SerienNummer, string in_str_GeräteTyp, bool in_b_IstSchaltModul)
            {
                SerienNummer = in_SerienNummer;
                GeräteTyp = in_str_GeräteTyp;
                IstSchaltModul = in_b_IstSchaltModul;
            }

            public DateiEintrag EintragSuchen(short in_i16_Nummer)
            {
                return Einträge.Find(delegate (DateiEintrag e) { return e.Nummer == in_i16_Nummer; });
            }
        }

        /// <summary>Eine Kanal- oder Ausgang-Zeile: Nummer, Zeilenindex und Schlüssel=Wert-Paare.</summary>
        private class DateiEintrag
        {
            public readonly short Nummer;
            public readonly int Zeile;
            public readonly Dictionary<string, string> Werte = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public DateiEintrag(short in_i16_Nummer, int in_i32_Zeile)
            {
                Nummer = in_i16_Nummer;
                Zeile = in_i32_Zeile;
            }

            public bool Zahl(string in_str_Schlüssel, out double out_Wert)
            {
                string str_Wert;
                out_Wert = 0;
                return Werte.TryGetValue(in_str_Schlüssel, out str_Wert)
                    && double.TryParse(str_Wert, NumberStyles.Float, CultureInfo.InvariantCulture, out out_Wert);
            }

            /// <summary>Die Zeile mit ersetztem (oder angehängtem) Schlüssel=Wert; ein Kommentar bleibt stehen.</summary>
            public string ZeileMitWert(string in_str_Zeile, string in_str_Schlüssel, string in_str_Wert)
            {
                int i32_Kommentar = in_str_Zeile.IndexOf('#');
                string str_Kommentar = i32_Kommentar >= 0 ? " " + in_str_Zeile.Substring(i32_Kommentar) : "";
                string str_Inhalt = i32_Kommentar >= 0 ? in_str_Zeile.Substring(0, i32_Kommentar) : in_str_Zeile;
                List<string> Teile = new List<string>(str_Inhalt.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                string str_Neu = in_str_Schlüssel + "=" + in_str_Wert;
                int i = Teile.FindIndex(2, delegate (string t) { return t.StartsWith(in_str_Schlüssel + "=", StringComparison.OrdinalIgnoreCase); });
                if (i >= 0)
                    Teile[i] = str_Neu;
                else
                    Teile.Add(str_Neu);
                return string.Join(" ", Teile.ToArray()) + str_Kommentar;
            }
        }

        #endregion
    }
}
