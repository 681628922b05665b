using System;
using System.Collections.Generic;
using System.Net;

namespace KanalBeschreibung.KanalBeschreibung
{
    /// <summary>
    /// Ein Rechner mit seinen Schnittstellen und virtuellen Kanälen und der Adresse seiner
    /// Datenbank. Wird als Computer_&lt;MAC&gt;.PCL gespeichert; nach dem Laden ReInit aufrufen.
    /// Wer aus einem anderen Thread zu Schnittstellen hinzufügt, sperrt die Liste dabei
    /// (lock (Schnittstellen)).
    /// </summary>
    [Serializable]
    public class Computer
    {
        private string priv_str_MACAdresse;
        private IPAddress priv_IPAdresse;
        private List<Schnittstelle> priv_Schnittstellen = new List<Schnittstelle>();
        private List<VirtuellerKanal> priv_VirtuelleKanäle = new List<VirtuellerKanal>();
        private IPAddress priv_IPAdresseDerDatenbank;

        public Computer(IPAddress in_IPAdresse, string in_str_MACAdresse)
        {
            priv_IPAdresse = Serialisierbar(in_IPAdresse);
            priv_str_MACAdresse = in_str_MACAdresse;
        }

        public string MACAdresse { get { return priv_str_MACAdresse; } }
        public IPAddress IPAdresse { get { return priv_IPAdresse; } }

        public IPAddress IPAdresseDerDatenbank
        {
            get { return priv_IPAdresseDerDatenbank; }
            set { priv_IPAdresseDerDatenbank = Serialisierbar(value); }
        }
        public int PortNummerDerDatenbank { get; set; }

        public List<Schnittstelle> Schnittstellen { get { return priv_Schnittstellen; } }
        public int Schnittstellenzahl { get { return priv_Schnittstellen.Count; } }

        public List<VirtuellerKanal> VirtuelleKanäle { get { return priv_VirtuelleKanäle; } }

        // Unter Mono sind IPAddress.Loopback/Any/None schreibgeschützte Unterklassen, die sich
        // nicht serialisieren lassen; gespeichert wird deshalb eine gewöhnliche Kopie.
        private static IPAddress Serialisierbar(IPAddress in_IPAdresse)
        {
            return in_IPAdresse == null ? null : IPAddress.Parse(in_IPAdresse.ToString());
        }

        public void VirtuellenKanalHinzufügen(VirtuellerKanal in_VirtuellerKanal)
        {
            lock (priv_VirtuelleKanäle)
                priv_VirtuelleKanäle.Add(in_VirtuellerKanal);
        }

        /// <summary>Entfernt den virtuellen Kanal mit derselben GUID.</summary>
        public void VirtuellenKanalLöschen(VirtuellerKanal in_VirtuellerKanal)
        {
            if (in_VirtuellerKanal == null)
                return;
            lock (priv_VirtuelleKanäle)
                priv_VirtuelleKanäle.RemoveAll(v => v != null && v.GUID == in_VirtuellerKanal.GUID);
        }

        /// <summary>Entfernt die Schnittstelle mit demselben Namen; ohne Wirkung, wenn keine da ist.</summary>
        public void SchnittstelleLöschen(Schnittstelle in_Schnittstelle)
        {
            if (in_Schnittstelle == null)
                return;
            lock (priv_Schnittstellen)
                priv_Schnittstellen.RemoveAll(s => s != null && s.SchnittstellenName == in_Schnittstelle.SchnittstellenName);
        }

        /// <summary>Vergisst alle Schnittstellen (bevor die Plugins sie neu auflisten); die
        /// virtuellen Kanäle bleiben.</summary>
        public void AllesLöschen()
        {
            lock (priv_Schnittstellen)
                priv_Schnittstellen.Clear();
        }

        /// <summary>Stellt nach dem Laden den nicht gespeicherten Zustand her: die Zykluszeit-
        /// messung der Kanäle beginnt neu (wie nie gemessen), und die virtuellen Kanäle übersetzen ihren Code bei
        /// der nächsten Berechnung neu.</summary>
        public void ReInit()
        {
            lock (priv_Schnittstellen)
                foreach (Schnittstelle s in priv_Schnittstellen)
                    if (s != null)
                        lock (s.Module)
                            foreach (Modul m in s.Module)
                                if (m != null)
                                    lock (m.Kanäle)
                                        foreach (Kanal k in m.Kanäle)
                                            if (k != null)
                                                k.ZyklusZeitMessungNeuBeginnen();
            lock (priv_VirtuelleKanäle)
                foreach (VirtuellerKanal v in priv_VirtuelleKanäle)
                    if (v != null)
                        v.ReInit();
        }
    }
}
