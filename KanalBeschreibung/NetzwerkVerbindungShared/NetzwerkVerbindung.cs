/*
 * Holds the shared contract and message types for the network plugins that serve display clients.
 * iNetzwerkVerbindung declares sending to all clients or to one address, opening a port, a clock
 * offset and three events, and NetzwerkDatenEventArgs and VerbindungEventArgs are what those
 * events carry. A message is a NetzwerkObjekt that bundles credentials, a NetzwerkKommandos value
 * and an arbitrary payload, all marked Serializable so the whole graph can go through
 * BinaryFormatter. NetzwerkInformationen is a separate static helper that queries the local
 * network interfaces and pings a host.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NetzwerkVerbindungShared
{
    /// <summary>
    /// Vertrag der Netzwerk-Plugins: ein Server, mit dem sich Anzeige-Clients verbinden. Jede
    /// Nachricht ist ein mit Serialisierung.ByteArray in Bytes gewandeltes NetzwerkObjekt.
    /// </summary>
    public interface iNetzwerkVerbindung
    {
        /// <summary>Sendet an alle verbundenen Clients.</summary>
        void ByteArrayÜberNetzwerkSenden(byte[] in_Daten);
        /// <summary>Sendet an den oder die Clients mit dieser IP-Adresse.</summary>
        void ByteArrayÜberNetzwerkSenden(byte[] in_Daten, IPAddress in_IPAdresse);
        /// <summary>Startet den Server auf dem Port.</summary>
        void VerbindungÖffnen(int in_i32_Port);
        /// <summary>Abweichung der Rechneruhr vom Zeitserver, mit der die Empfangszeiten korrigiert werden.</summary>
        void ZeitOffsetZumZeitNormal(TimeSpan in_Abweichung, string in_str_ServerAdresse);

        event NetzwerkDatenEventHandler evh_NetzwerkDatenAngekommen;
        event BestehendeVerbindungGetrenntEventHandler evh_VerbindungGetrennt;
        event NeueVerbindungHergestelltEventHandler evh_VerbindungHergestellt;
    }

    /// <summary>
    /// Both connection delegates take VerbindungEventArgs, so one handler method fits either event,
    /// and only the event it is subscribed to tells them apart.
    /// </summary>
    public delegate void NetzwerkDatenEventHandler(object sender, NetzwerkDatenEventArgs e);
    public delegate void NeueVerbindungHergestelltEventHandler(object sender, VerbindungEventArgs e);
    public delegate void BestehendeVerbindungGetrenntEventHandler(object sender, VerbindungEventArgs e);

    /// <summary>Eine empfangene Nachricht mit Absender und Empfangszeit (UTC, korrigiert).</summary>
    public class NetzwerkDatenEventArgs : EventArgs
    {
        /// <summary>
        /// All four values are fixed at construction, and the private setters are used only here,
        /// so no handler can change the arguments another handler sees.
        /// </summary>
        public NetzwerkDatenEventArgs(NetzwerkObjekt in_NetzwerkDatenObjekt, IPAddress in_EntfernteIPAdresse, string in_str_MACAdresse, DateTime in_Zeitpunkt)
        {
            NetzwerkDatenObjekt = in_NetzwerkDatenObjekt;
            EntfernteIPAdresse = in_EntfernteIPAdresse;
            // The MAC address arrives as a plain string, and nothing here checks its format.
            MACAdresse = in_str_MACAdresse;
            Zeitpunkt = in_Zeitpunkt;
        }
        public NetzwerkObjekt NetzwerkDatenObjekt { get; private set; }
        public IPAddress EntfernteIPAdresse { get; private set; }
        public string MACAdresse { get; private set; }
        public DateTime Zeitpunkt { get; private set; }
    }

    /// <summary>Ein Client hat sich verbunden oder getrennt; EndPoint schreibt sich "ip:port".</summary>
    public class VerbindungEventArgs : EventArgs
    {
        public VerbindungEventArgs(EndPoint in_EndPoint, DateTime in_Zeitpunkt)
        {
            EndPoint = in_EndPoint;
            Zeitpunkt = in_Zeitpunkt;
        }
        public EndPoint EndPoint { get; private set; }
        public DateTime Zeitpunkt { get; private set; }
    }

    /// <summary>
    /// Serializable is required because an Authentifizierung is a field of NetzwerkObjekt, and
    /// BinaryFormatter fails on any non-serializable type in the graph.
    /// </summary>
    [Serializable]
    public class Authentifizierung
    {
        private string priv_str_BenutzerName;
        /// <summary>
        /// Both strings are stored as given and are written out with the object whenever it is
        /// serialized.
        /// </summary>
        private string priv_str_Passwort;

        public Authentifizierung(string in_str_BenutzerName, string in_str_Passwort)
        {
            priv_str_BenutzerName = in_str_BenutzerName;
            priv_str_Passwort = in_str_Passwort;
        }
        public string BenutzerName { get { return priv_str_BenutzerName; } }
        public string Passwort { get { return priv_str_Passwort; } }
    }

    /// <summary>Eine Nachricht zwischen Datensammler und Anzeige-Client.</summary>
    [Serializable]
    public class NetzwerkObjekt
    {
        private Authentifizierung priv_Authentifizierung;
        private NetzwerkKommandos priv_Kommando;
        /// <summary>
        /// The payload is typed object, so receivers must cast it. It must itself be serializable,
        /// or serializing the enclosing NetzwerkObjekt throws.
        /// </summary>
        private object priv_o_NutzObjekt;

        public NetzwerkObjekt(Authentifizierung in_Authentifizierung, NetzwerkKommandos in_Kommando, object in_NutzObjekt)
        {
            priv_Authentifizierung = in_Authentifizierung;
            priv_Kommando = in_Kommando;
            priv_o_NutzObjekt = in_NutzObjekt;
        }
        public Authentifizierung Authentifizierung { get { return priv_Authentifizierung; } }
        public NetzwerkKommandos Kommando { get { return priv_Kommando; } }
        public object NutzObjekt { get { return priv_o_NutzObjekt; } }
    }

    /// <summary>Kommandos zwischen Datensammler und Anzeige-Client (gesendete und empfangene).</summary>
    public enum NetzwerkKommandos
    {
        /// <summary>
        /// Values are implicit, counting up from 0 in declaration order, and travel as numbers
        /// inside serialized messages. Inserting, removing or reordering members therefore changes
        /// the numbers, so both ends must be built from the same declaration. Names that differ
        /// only in case or an underscore, such as ModulsucheAbbrechen and ModulSucheAbbrechen, are
        /// separate values.
        /// </summary>
        AlleModuleAnfordern,
        AlleSchnittstellenAnfordern,
        AufzeichnungLäuft,
        AufzeichnungStarten,
        AufzeichnungStoppen,
        AuswertungLäuft,
        AuswertungStarten,
        Authentifizieren,
        Befehl_AufzeichnungStarten,
        BenutzerAuthentifizieren,
        ComputerAnzeigeAnfordern,
        EFunktionsID,
        IdentifizierungAnfordern,
        InformationenAnzeigen,
        KanalAnzeigeAnfordern,
        KanalAnzeigeAnzeigen,
        Kanaldaten,
        KanalKonfiguration,
        KanalKonfigurationDatenGeändert,
        KanalKonfigurationÄndern,
        KanalKonfigurationÄnderungenBestätigt,
        KanalÄnderungEintreffend,
        LogStartInMiritec,
        Meldung,
        ModulGefunden,
        ModulGefundenAnzeigen,
        ModulsucheAbbrechen,
        ModulSucheAbbrechen,
        ModulsucheStarten,
        NetzwerkclientHandlerBeenden,
        SchaltModulAnzeigeAnfordern,
        SchaltModulAnzeigeAnzeigen,
        SchaltModulKonfiguration,
        SchaltModulKonfigurationDatenGeändert,
        SchaltModulKonfigurationÄndern,
        SchaltModulKonfigurationÄnderungenBestätigt,
        SchaltModulÄnderungEintreffend,
        Schnittstelle_AnzeigeAnzeigen,
        SchnittstelleAnzeigeAnfordern,
        SchnittstelleAnzeigeAnzeigen,
        SchnittstelleFreigabe,
        SchnittstelleGefunden,
        SchnittstelleKonfigurationÄndern,
        SchnittstellenAuflisten,
        SchnittstellenKonfigurationÄndern,
        SchnittstelleStatusGeändert,
        StarteModuleSuchen,
        StatusMeldung,
        StatusWeitergeben,
        StelleSchnittstelleNeu,
        VirtuellerKanal_AnzeigeAnzeigen,
        VirtuellerKanal_Entfernt,
        VirtuellerKanal_FunktionÄnderungenBestätigen,
        VirtuellerKanal_Hinzugefügt,
        VirtuellerKanal_KonfigurationÄnderungenBestätigen,
        VirtuellerKanalAnzeigeAnfordern,
        VirtuellerKanalAnzeigeAnzeigen,
        VirtuellerKanalEntfernt,
        VirtuellerKanalFunktionDatenGeändert,
        VirtuellerKanalFunktionÄndern,
        VirtuellerKanalFunktionÄnderungenBestätigt,
        VirtuellerKanalHinzufügen,
        VirtuellerKanalKonfigurationDatenGeändert,
        VirtuellerKanalKonfigurationÄndern,
        VirtuellerKanalKonfigurationÄnderungenBestätigt,
        VirtuellerKanalLöschen,
        VirtuellerKanalNeuErstellen,
        vomServerGibMirMACAdresse,
        ZugriffsrechteHinzufügen
    }

    /// <summary>Angaben über diesen Rechner und seine Erreichbarkeit im Netz.</summary>
    public static class NetzwerkInformationen
    {
        /// <summary>MAC-Adresse der ersten aktiven Netzwerkkarte (ohne Trennzeichen).</summary>
        public static string MACAdresseDesComputersBestimmen()
        {
            // Interfaces are taken in the order the operating system reports them, and the first
            // one that passes both checks wins, whether or not it is currently up.
            foreach (NetworkInterface Karte in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (Karte.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                // PhysicalAddress.ToString gives the bytes as uppercase hex digits with no
                // separators, which is twelve characters for a six-byte address.
                string MAC = Karte.GetPhysicalAddress().ToString();
                // Trim('0') empties an all-zero string, so interfaces with no address or a zeroed
                // address are skipped.
                if (MAC.Length > 0 && MAC.Trim('0').Length > 0)
                    return MAC;
            }
            // With no usable interface, the result keeps the same twelve-character form instead of
            // null, so callers need no null check.
            return "000000000000";
        }

        /// <summary>Erste IPv4-Adresse dieses Rechners, oder null.</summary>
        public static IPAddress IPAdresseDesComputersBestimmen()
        {
            foreach (NetworkInterface Karte in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Unlike the MAC lookup, only interfaces that are up count here.
                if (Karte.OperationalStatus != OperationalStatus.Up)
                    continue;
                foreach (UnicastIPAddressInformation Adresse in Karte.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses qualify, so a host with only IPv6 addresses falls
                    // through to the loopback result.
                    if (Adresse.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(Adresse.Address))
                        return Adresse.Address;
                }
            }
            // The fallback is IPAddress.Loopback, so this method never returns null.
            return IPAddress.Loopback;
        }

        /// <summary>true, wenn der Rechner auf ein Ping antwortet; out_Fehler ist dann null.</summary>
        public static bool Ping(string in_str_Rechner, out Exception out_Fehler)
        {
            // This is preset so that every return path leaves it assigned, and it stays null both
            // for a reply and for a status other than Success.
            out_Fehler = null;
            try
            {
                using (Ping Anfrage = new Ping())
                {
                    // The timeout is 2000 ms, and any status other than Success, such as a
                    // timeout, returns false without an exception.
                    return Anfrage.Send(in_str_Rechner, 2000).Status == IPStatus.Success;
                }
            }
            catch (Exception Ex)
            {
                // Exceptions, for example from a host name that does not resolve, are handed back
                // instead of thrown, so the caller decides whether to report them.
                out_Fehler = Ex;
                return false;
            }
        }
    }
}
