// Netzwerk-Plugin des Datensammlers: ein TCP-Server, mit dem sich die Anzeige-Clients verbinden.
//
// Rahmen (in beide Richtungen gleich): 4 Bytes Länge N als Int32 little-endian, danach N Bytes
// Nutzdaten. Die Nutzdaten sind ein NetzwerkObjekt, mit Serialisierung.ByteArray.AusObjektErzeugen
// in Bytes gewandelt; empfangene Rahmen wandelt ByteArray.InObjektWandeln zurück. Ein Rahmen darf
// in beliebig viele Lese-Stücke zerfallen, mehrere Rahmen dürfen in einem Stück ankommen.
//
// Jede Verbindung hat ihren eigenen Empfangs-Thread; Senden ist je Verbindung gesperrt, von jedem
// Thread aus aufrufbar, auch aus dem eigenen Empfangsereignis. Die MAC-Adresse eines Clients ist
// die Nutzlast (string) seiner Nachricht vomServerGibMirMACAdresse (Antwort auf
// IdentifizierungAnfordern); bis dahin ist sie leer.

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

using NetzwerkVerbindungShared;
using Serialisierung;

namespace NetzwerkVerbindung
{
    public class TcpServer : iNetzwerkVerbindung
    {
        /// <summary>Ein verbundener Client.</summary>
        private sealed class Verbindung
        {
            public TcpClient Client;
            public NetworkStream Strom;
            public IPEndPoint EndPoint;
            public string MACAdresse = "";
            public int i32_Getrennt;
        }

        private readonly object privObjLock = new object();
        private readonly List<Verbindung> priv_Verbindungen = new List<Verbindung>();
        private TcpListener priv_Listener;
        private long priv_l_ZeitOffsetTicks;

        public event NetzwerkDatenEventHandler evh_NetzwerkDatenAngekommen;
        public event BestehendeVerbindungGetrenntEventHandler evh_VerbindungGetrennt;
        public event NeueVerbindungHergestelltEventHandler evh_VerbindungHergestellt;

        /// <summary>Startet den Server auf dem Port (alle Adressen); ein zweiter Aufruf wird nur berichtet.</summary>
        public void VerbindungÖffnen(int in_i32_Port)
        {
            try
            {
                TcpListener Listener;
                lock (privObjLock)
                {
                    if (priv_Listener != null)
                    {
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(),
                            new InvalidOperationException(string.Format("Der Server lauscht bereits auf {0}", priv_Listener.LocalEndpoint)), false);
                        return;
                    }
                    Listener = new TcpListener(IPAddress.Any, in_i32_Port);
                    Listener.Start();
                    priv_Listener = Listener;
                }
                Thread Annehmen = new Thread(VerbindungenAnnehmen);
                Annehmen.IsBackground = true;
                Annehmen.Name = "NetzwerkVerbindung " + in_i32_Port;
                Annehmen.Start(Listener);
            }
            catch (Exception ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>Abweichung (Zeitserver minus Rechneruhr), um die die Zeitpunkte der Ereignisse korrigiert werden.</summary>
        public void ZeitOffsetZumZeitNormal(TimeSpan in_Abweichung, string in_str_ServerAdresse)
        {
            Interlocked.Exchange(ref priv_l_ZeitOffsetTicks, in_Abweichung.Ticks);
        }

        /// <summary>Sendet an alle verbundenen Clients.</summary>
        public void ByteArrayÜberNetzwerkSenden(byte[] in_Daten)
        {
            byte[] Rahmen = RahmenErzeugen(in_Daten);
            foreach (Verbindung _Verbindung in VerbindungenKopieren())
                Senden(_Verbindung, Rahmen);
        }

        /// <summary>Sendet an den oder die Clients mit dieser IP-Adresse.</summary>
        public void ByteArrayÜberNetzwerkSenden(byte[] in_Daten, IPAddress in_IPAdresse)
        {
            byte[] Rahmen = RahmenErzeugen(in_Daten);
            foreach (Verbindung _Verbindung in VerbindungenKopieren())
                if (_Verbindung.EndPoint.Address.Equals(in_IPAdresse))
                    Senden(_Verbindung, Rahmen);
        }

        private DateTime KorrigierteZeit()
        {
            return DateTime.UtcNow + new TimeSpan(Interlocked.Read(ref priv_l_ZeitOffsetTicks));
        }

        private List<Verbindung> VerbindungenKopieren()
        {
            lock (privObjLock)
            {
                return new List<Verbindung>(priv_Verbindungen);
            }
        }

        private static byte[] RahmenErzeugen(byte[] in_Daten)
        {
            byte[] Rahmen = new byte[4 + in_Daten.Length];
            Rahmen[0] = (byte)in_Daten.Length;
            Rahmen[1] = (byte)(in_Daten.Length >> 8);
            Rahmen[2] = (byte)(in_Daten.Length >> 16);
            Rahmen[3] = (byte)(in_Daten.Length >> 24);
            Buffer.BlockCopy(in_Daten, 0, Rahmen, 4, in_Daten.Length);
            return Rahmen;
        }

        private void Senden(Verbindung in_Verbindung, byte[] in_Rahmen)
        {
            try
            {
                lock (in_Verbindung)
                {
                    in_Verbindung.Strom.Write(in_Rahmen, 0, in_Rahmen.Length);
                }
            }
            catch (Exception ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), ex, false);
                Trennen(in_Verbindung);
            }
        }

        private void VerbindungenAnnehmen(object in_Listener)
        {
            TcpListener Listener = (TcpListener)in_Listener;
            while (true)
            {
                try
                {
                    TcpClient Client = Listener.AcceptTcpClient();
                    Client.NoDelay = true;
                    // Ein Client, der nicht mehr liest, soll den Sender nicht für immer aufhalten.
                    Client.SendTimeout = 10000;

                    Verbindung _Verbindung = new Verbindung();
                    _Verbindung.Client = Client;
                    _Verbindung.Strom = Client.GetStream();
                    _Verbindung.EndPoint = (IPEndPoint)Client.Client.RemoteEndPoint;

                    Thread Empfang = new Thread(Empfangen);
                    Empfang.IsBackground = true;
                    Empfang.Name = "NetzwerkVerbindung " + _Verbindung.EndPoint;
                    Empfang.Start(_Verbindung);
                }
                catch (SocketException ex)
                {
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), ex, false);
                }
                catch (ThreadAbortException)
                {
                    // Ende des Programms
                    return;
                }
                catch (Exception ex)
                {
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), ex);
                    return;
                }
            }
        }

        private void Empfangen(object in_Verbindung)
        {
            Verbindung _Verbindung = (Verbindung)in_Verbindung;

            // Erst in die Liste, dann melden: der Empfänger des Ereignisses antwortet sofort an diese IP.
            lock (privObjLock)
            {
                priv_Verbindungen.Add(_Verbindung);
            }
            VerbindungEventArgs Hergestellt = new VerbindungEventArgs(_Verbindung.EndPoint, KorrigierteZeit());
            Auslösen(() => { NeueVerbindungHergestelltEventHandler h = evh_VerbindungHergestellt; if (h != null) h(this, Hergestellt); });

            try
            {
                byte[] Kopf = new byte[4];
                while (VollständigLesen(_Verbindung.Strom, Kopf))
                {
                    int i32_Länge = Kopf[0] | (Kopf[1] << 8) | (Kopf[2] << 16) | (Kopf[3] << 24);
                    if (i32_Länge < 0)
                        break;
                    byte[] Daten = new byte[i32_Länge];
                    if (!VollständigLesen(_Verbindung.Strom, Daten))
                        break;
                    DateTime Zeitpunkt = KorrigierteZeit();

                    NetzwerkObjekt Objekt;
                    try
                    {
                        Objekt = ByteArray.InObjektWandeln(Daten) as NetzwerkObjekt;
                    }
                    catch (Exception ex)
                    {
                        // Ein unlesbarer Rahmen wird übersprungen; die Rahmengrenzen bleiben erhalten.
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), ex, false);
                        continue;
                    }
                    if (Objekt == null)
                        continue;

                    if (Objekt.Kommando == NetzwerkKommandos.vomServerGibMirMACAdresse && Objekt.NutzObjekt is string)
                        _Verbindung.MACAdresse = (string)Objekt.NutzObjekt;

                    NetzwerkDatenEventArgs Angekommen = new NetzwerkDatenEventArgs(Objekt, _Verbindung.EndPoint.Address, _Verbindung.MACAdresse, Zeitpunkt);
                    Auslösen(() => { NetzwerkDatenEventHandler h = evh_NetzwerkDatenAngekommen; if (h != null) h(this, Angekommen); });
                }
            }
            catch (Exception ex)
            {
                // Verbindung abgebrochen; nach einem fehlgeschlagenen Senden ist sie schon geschlossen.
                if (Volatile.Read(ref _Verbindung.i32_Getrennt) == 0)
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), ex, false);
            }
            finally
            {
                Trennen(_Verbindung);
            }
        }

        /// <summary>Liest den Puffer ganz; false, wenn der Client die Verbindung vorher beendet.</summary>
        private static bool VollständigLesen(NetworkStream in_Strom, byte[] in_Puffer)
        {
            int i32_Gelesen = 0;
            while (i32_Gelesen < in_Puffer.Length)
            {
                int i32_Anzahl = in_Strom.Read(in_Puffer, i32_Gelesen, in_Puffer.Length - i32_Gelesen);
                if (i32_Anzahl <= 0)
                    return false;
                i32_Gelesen += i32_Anzahl;
            }
            return true;
        }

        /// <summary>Entfernt die Verbindung und meldet die Trennung genau einmal.</summary>
        private void Trennen(Verbindung in_Verbindung)
        {
            if (Interlocked.Exchange(ref in_Verbindung.i32_Getrennt, 1) != 0)
                return;
            lock (privObjLock)
            {
                priv_Verbindungen.Remove(in_Verbindung);
            }
            try
            {
                in_Verbindung.Client.Close();
            }
            catch (Exception)
            {
            }
            VerbindungEventArgs Getrennt = new VerbindungEventArgs(in_Verbindung.EndPoint, KorrigierteZeit());
            Auslösen(() => { BestehendeVerbindungGetrenntEventHandler h = evh_VerbindungGetrennt; if (h != null) h(this, Getrennt); });
        }

        /// <summary>Ein Fehler im Empfänger eines Ereignisses darf den Empfangs-Thread nicht beenden.</summary>
        private void Auslösen(Action in_Ereignis)
        {
            try
            {
                in_Ereignis();
            }
            catch (Exception ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), ex);
            }
        }
    }
}
