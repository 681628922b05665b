using System;
using System.Collections.Generic;
using WerteTypen;

namespace KanalBeschreibung.KanalBeschreibung
{
    /// <summary>
    /// Eine Bus-Schnittstelle eines Computers (z. B. ein COM-Port) mit ihren Modulen und
    /// Schaltmodulen. Der SchnittstellenName ist der Schlüssel zum Kommunikations-Plugin.
    /// Wer aus einem anderen Thread zu Module oder SchaltModule hinzufügt, sperrt die Liste dabei
    /// (lock (Module) / lock (SchaltModule)).
    /// </summary>
    [Serializable]
    public class Schnittstelle
    {
        /// <summary>Verbindungszustand einer Schnittstelle.</summary>
        public enum Status
        {
            Offline,
            Verbunden,
            KonnteNichtÖffnen,
            Trennend,
            nichtVorhanden,
            inBedienungdurchDritte
        }

        // Wertetypen, die der Leerlauf-Cursor je Kanal nacheinander liest
        private static readonly WerteTyp[] priv_KenndatenTypen = new WerteTyp[]
        {
            WerteTyp.AlarmMinWert, WerteTyp.AlarmMaxWert, WerteTyp.AlarmVerzögerung,
            WerteTyp.AnzeigeBereichMinWert, WerteTyp.AnzeigeBereichMaxWert,
            WerteTyp.AnzeigeEinheit, WerteTyp.AnzeigeMessart,
            WerteTyp.MessBereichMinWert, WerteTyp.MessBereichMaxWert,
            WerteTyp.MessEinheit, WerteTyp.MessMessart
        };

        private string priv_str_SchnittstellenName;
        private List<Type> priv_GültigePlugins = new List<Type>();
        private List<Modul> priv_Module = new List<Modul>();
        private List<SchaltModul> priv_SchaltModule = new List<SchaltModul>();

        // Leerlauf-Cursor
        private int priv_i32_IdleModul;
        private int priv_i32_IdleKanal;
        private int priv_i32_IdleTyp;

        public Schnittstelle(string in_str_SchnittstellenName)
        {
            priv_str_SchnittstellenName = in_str_SchnittstellenName;
            SchnittstellenStatus = Status.Offline;
        }

        public string SchnittstellenName { get { return priv_str_SchnittstellenName; } }
        public Status SchnittstellenStatus { get; set; }
        public string SystemName { get; set; }
        public string ErweiterteSchnittstellenKonfiguration { get; set; }

        #region Plugins

        /// <summary>Das Plugin, das die Schnittstelle gerade bedient, oder null.</summary>
        public Type PluginType { get; set; }
        /// <summary>Die Plugin-Typen, die diese Schnittstelle bedienen können.</summary>
        public List<Type> GültigePlugins { get { return priv_GültigePlugins; } }
        public int PluginIndex { get; set; }
        public int PluginIndexMaximum { get { return priv_GültigePlugins.Count; } }

        #endregion

        #region Module

        public List<Modul> Module { get { return priv_Module; } }
        public List<SchaltModul> SchaltModule { get { return priv_SchaltModule; } }

        public int Modulzahl { get { return priv_Module.Count; } }
        public int SchaltModulzahl { get { return priv_SchaltModule.Count; } }
        /// <summary>Alle Busteilnehmer: Module und Schaltmodule.</summary>
        public int Knotenzahl { get { return Modulzahl + SchaltModulzahl; } }

        public int AnzahlDerVorhandenenKanäle
        {
            get
            {
                int i32_Anzahl = 0;
                lock (priv_Module)
                    foreach (Modul m in priv_Module)
                        if (m != null)
                            i32_Anzahl += m.Kanäle.Count;
                return i32_Anzahl;
            }
        }

        /// <summary>Der Kanal dieser Schnittstelle mit Seriennummer und Kanalnummer, oder null.</summary>
        public Kanal KanalSuchen(decimal in_SerienNummer, short in_i16_KanalNummer)
        {
            lock (priv_Module)
            {
                foreach (Modul m in priv_Module)
                {
                    if (m == null)
                        continue;
                    lock (m.Kanäle)
                        foreach (Kanal k in m.Kanäle)
                            if (k != null && k.SerienNummer == in_SerienNummer && k.KanalNummer == in_i16_KanalNummer)
                                return k;
                }
            }
            return null;
        }

        /// <summary>Das Schaltmodul mit der Seriennummer, oder null.</summary>
        public SchaltModul SchaltModulSuchen(decimal in_SerienNummer)
        {
            lock (priv_SchaltModule)
                foreach (SchaltModul s in priv_SchaltModule)
                    if (s != null && s.SerienNummer == in_SerienNummer)
                        return s;
            return null;
        }

        /// <summary>Übernimmt die Einstellungen der (vom Client geänderten) Kopie in den eigenen Kanal.</summary>
        public void KanalEinstellungenÄndern(Kanal in_Kanal)
        {
            if (in_Kanal == null || in_Kanal.SerienNummer == null)
                return;
            Kanal LokalerKanal = KanalSuchen(in_Kanal.SerienNummer.Value, in_Kanal.KanalNummer);
            if (LokalerKanal != null)
                LokalerKanal.KanalEinstellungenÄndern(in_Kanal);
        }

        /// <summary>Übernimmt die Identifikation der Kopie in das eigene Schaltmodul.</summary>
        public void SchaltModulDatenÄndern(SchaltModul in_SchaltModul)
        {
            SchaltModul Lokal = LokalesSchaltModul(in_SchaltModul);
            if (Lokal != null)
                Lokal.IdentifikationÄndern(in_SchaltModul.Identifikation);
        }

        /// <summary>Übernimmt die Schaltausgänge mit ihren Funktionen der Kopie in das eigene Schaltmodul.</summary>
        public void SchaltModulEinstellungenÄndern(SchaltModul in_SchaltModul)
        {
            SchaltModul Lokal = LokalesSchaltModul(in_SchaltModul);
            if (Lokal != null)
                Lokal.AusgängeÜbernehmen(in_SchaltModul.SchaltAusgänge);
        }

        private SchaltModul LokalesSchaltModul(SchaltModul in_SchaltModul)
        {
            if (in_SchaltModul == null || in_SchaltModul.SerienNummer == null)
                return null;
            SchaltModul Lokal = SchaltModulSuchen(in_SchaltModul.SerienNummer.Value);
            return ReferenceEquals(Lokal, in_SchaltModul) ? null : Lokal;
        }

        /// <summary>Vergisst Module und Schaltmodule (vor einer neuen Suche).</summary>
        public void AllesLöschen()
        {
            lock (priv_Module)
                priv_Module.Clear();
            lock (priv_SchaltModule)
                priv_SchaltModule.Clear();
            priv_i32_IdleModul = priv_i32_IdleKanal = priv_i32_IdleTyp = 0;
        }

        #endregion

        #region Leerlauf-Cursor

        /// <summary>
        /// Liefert bei jedem Aufruf das nächste Paar (Kanal, Kenndaten-Wertetyp), das im Leerlauf
        /// gelesen werden soll: Seriennummer, Kanalnummer, Wertetyp und die Indizes in Module und
        /// Kanäle. Nach jedem vollständigen Durchlauf (und immer, solange es keinen Kanal gibt)
        /// kommt ein Suchlauf über den Bus: Seriennummer 0, Kanalnummer -1,
        /// WerteTyp.ModulIdentifikation, beide Indizes -1.
        /// </summary>
        public bool IdleSerienNummerUndKanalZahlBestimmen(out decimal? out_SerienNummer, out short? out_i16_KanalNummer,
            out WerteTyp? out_WerteTyp, out int out_i32_ModulIndex, out int out_i32_KanalIndex)
        {
            lock (priv_Module)
            {
                while (priv_i32_IdleModul < priv_Module.Count)
                {
                    Modul m = priv_Module[priv_i32_IdleModul];
                    if (m != null && priv_i32_IdleKanal < m.Kanäle.Count)
                    {
                        Kanal k = m.Kanäle[priv_i32_IdleKanal];
                        if (k != null)
                        {
                            out_SerienNummer = k.SerienNummer;
                            out_i16_KanalNummer = k.KanalNummer;
                            out_WerteTyp = priv_KenndatenTypen[priv_i32_IdleTyp];
                            out_i32_ModulIndex = priv_i32_IdleModul;
                            out_i32_KanalIndex = priv_i32_IdleKanal;
                            if (++priv_i32_IdleTyp >= priv_KenndatenTypen.Length)
                            {
                                priv_i32_IdleTyp = 0;
                                priv_i32_IdleKanal++;
                            }
                            return true;
                        }
                        priv_i32_IdleKanal++;
                        priv_i32_IdleTyp = 0;
                    }
                    else
                    {
                        priv_i32_IdleModul++;
                        priv_i32_IdleKanal = 0;
                        priv_i32_IdleTyp = 0;
                    }
                }
                priv_i32_IdleModul = priv_i32_IdleKanal = priv_i32_IdleTyp = 0;
            }
            out_SerienNummer = 0;
            out_i16_KanalNummer = -1;
            out_WerteTyp = WerteTyp.ModulIdentifikation;
            out_i32_ModulIndex = -1;
            out_i32_KanalIndex = -1;
            return true;
        }

        #endregion
    }
}
