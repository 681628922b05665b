using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SNTP
{
    /// <summary>
    /// Wird ausgelöst, wenn ein Zeitserver geantwortet hat.
    /// </summary>
    public delegate void SynchronisierteUhrzeitEventHandler(object sender, SynchronisierteUhrzeitEventArgs e);

    /// <summary>
    /// Ergebnis einer Zeitabfrage.
    /// </summary>
    public class SynchronisierteUhrzeitEventArgs : EventArgs
    {
        private DateTime priv_ServerZeitInUTC;
        private string priv_str_ServerAdresse;
        private TimeSpan priv_Abweichung;

        public SynchronisierteUhrzeitEventArgs(DateTime in_ServerZeitInUTC, string in_str_ServerAdresse, TimeSpan in_Abweichung)
        {
            priv_ServerZeitInUTC = in_ServerZeitInUTC;
            priv_str_ServerAdresse = in_str_ServerAdresse;
            priv_Abweichung = in_Abweichung;
        }

        /// <summary>
        /// Die Uhrzeit des Servers (UTC) im Moment des Antwortempfangs.
        /// </summary>
        public DateTime ServerZeitInUTC { get { return priv_ServerZeitInUTC; } }

        /// <summary>
        /// Der Server, der geantwortet hat.
        /// </summary>
        public string ServerAdresse { get { return priv_str_ServerAdresse; } }

        /// <summary>
        /// Serverzeit minus lokale Uhr (RFC 4330: ((T2 - T1) + (T3 - T4)) / 2).
        /// </summary>
        public TimeSpan Abweichung { get { return priv_Abweichung; } }
    }

    /// <summary>
    /// SNTP-Client (RFC 4330) über UDP, Port 123.
    /// </summary>
    public class Client
    {
        private const int priv_i32_Port = 123;
        private const int priv_i32_Zeitlimit = 2000;                        // ms je Server
        private static readonly DateTime priv_NtpEpoche = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime priv_NtpEpoche2036 = new DateTime(2036, 2, 7, 6, 28, 16, DateTimeKind.Utc);

        private readonly object priv_Sperre = new object();
        private readonly List<string> priv_ServerListe = new List<string>();
        private TimeSpan priv_Abweichung = TimeSpan.Zero;
        private string priv_str_LetzterServer;
        private string priv_str_AktuelleServerAdresse;

        public event SynchronisierteUhrzeitEventHandler evh_SynchronisierteUhrzeitEingegangen;

        public Client()
        {
        }

        /// <summary>
        /// Fügt einen Zeitserver (Hostname oder IP-Adresse) zur Liste der abzufragenden Server hinzu.
        /// </summary>
        public void ServerZurListeHinzufügen(string in_str_Host)
        {
            lock (priv_Sperre)
            {
                priv_ServerListe.Add(in_str_Host);
                if (priv_str_AktuelleServerAdresse == null)
                    priv_str_AktuelleServerAdresse = in_str_Host;
            }
        }

        /// <summary>
        /// Fragt die Server der Liste der Reihe nach in einem Hintergrund-Thread ab, bis einer antwortet,
        /// und löst dann evh_SynchronisierteUhrzeitEingegangen aus. Antwortet keiner, bleibt die Abweichung unverändert.
        /// </summary>
        public void ServerAbfragen()
        {
            Thread _Thread = new Thread(ServerListeAbfragen);
            _Thread.IsBackground = true;
            _Thread.Name = "SNTP";
            _Thread.Start();
        }

        /// <summary>
        /// Die um die letzte Abweichung korrigierte aktuelle Uhrzeit (UTC).
        /// </summary>
        public DateTime Jetzt
        {
            get
            {
                lock (priv_Sperre)
                {
                    return DateTime.UtcNow + priv_Abweichung;
                }
            }
        }

        /// <summary>
        /// Der Server, der zuletzt geantwortet hat; null bis zur ersten Antwort.
        /// </summary>
        public string LetzterServer
        {
            get { lock (priv_Sperre) { return priv_str_LetzterServer; } }
        }

        /// <summary>
        /// Der Server, der gerade verwendet wird.
        /// </summary>
        public string AktuelleServerAdresse
        {
            get { lock (priv_Sperre) { return priv_str_AktuelleServerAdresse; } }
        }

        private void ServerListeAbfragen()
        {
            string[] _Server;
            lock (priv_Sperre)
            {
                _Server = priv_ServerListe.ToArray();
            }

            foreach (string _str_Host in _Server)
            {
                lock (priv_Sperre)
                {
                    priv_str_AktuelleServerAdresse = _str_Host;
                }

                SynchronisierteUhrzeitEventArgs _Ergebnis = null;
                try
                {
                    _Ergebnis = EinenServerAbfragen(_str_Host);
                }
                catch (Exception)
                {
                    // keine oder ungültige Antwort (Zeitlimit, Namensauflösung, ...): nächster Server
                }

                if (_Ergebnis != null)
                {
                    lock (priv_Sperre)
                    {
                        priv_Abweichung = _Ergebnis.Abweichung;
                        priv_str_LetzterServer = _str_Host;
                    }

                    SynchronisierteUhrzeitEventHandler _evh = evh_SynchronisierteUhrzeitEingegangen;
                    if (_evh != null)
                    {
                        try
                        {
                            _evh(this, _Ergebnis);
                        }
                        catch (Exception)
                        {
                            // Fehler der Empfänger dürfen den Hintergrund-Thread nicht beenden
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Eine SNTP-Abfrage bei einem Server; null, wenn die Antwort ungültig ist.
        /// </summary>
        private SynchronisierteUhrzeitEventArgs EinenServerAbfragen(string in_str_Host)
        {
            byte[] _Anfrage = new byte[48];
            _Anfrage[0] = 0x23;                                             // LI 0, Version 4, Mode 3 (Client)

            using (UdpClient _Udp = new UdpClient())
            {
                _Udp.Client.ReceiveTimeout = priv_i32_Zeitlimit;
                _Udp.Connect(in_str_Host, priv_i32_Port);

                DateTime _T1 = DateTime.UtcNow;
                ZeitstempelSchreiben(_Anfrage, 40, _T1);
                _Udp.Send(_Anfrage, _Anfrage.Length);

                IPEndPoint _Absender = null;
                byte[] _Antwort = _Udp.Receive(ref _Absender);
                DateTime _T4 = DateTime.UtcNow;

                if (_Antwort.Length < 48) return null;
                int _i32_Mode = _Antwort[0] & 0x07;
                if (_i32_Mode != 4 && _i32_Mode != 5) return null;          // Server bzw. Broadcast
                if (_Antwort[1] == 0) return null;                          // Stratum 0: Kiss-o'-Death
                for (int i = 0; i < 8; i++)                                 // Originate = gesendeter Transmit
                    if (_Antwort[24 + i] != _Anfrage[40 + i]) return null;

                ulong _u64_T3 = ZeitstempelLesenRoh(_Antwort, 40);
                if (_u64_T3 == 0) return null;

                DateTime _T2 = ZeitstempelLesen(_Antwort, 32);
                DateTime _T3 = ZeitstempelLesen(_Antwort, 40);

                TimeSpan _Abweichung = TimeSpan.FromTicks(((_T2 - _T1).Ticks + (_T3 - _T4).Ticks) / 2);

                return new SynchronisierteUhrzeitEventArgs(_T4 + _Abweichung, in_str_Host, _Abweichung);
            }
        }

        private static void ZeitstempelSchreiben(byte[] in_Puffer, int in_i32_Position, DateTime in_ZeitInUTC)
        {
            DateTime _Epoche = in_ZeitInUTC >= priv_NtpEpoche2036 ? priv_NtpEpoche2036 : priv_NtpEpoche;
            long _i64_Ticks = (in_ZeitInUTC - _Epoche).Ticks;
            ulong _u64_Sekunden = (ulong)(_i64_Ticks / TimeSpan.TicksPerSecond);
            ulong _u64_Bruchteil = (ulong)((_i64_Ticks % TimeSpan.TicksPerSecond) * 0x100000000L / TimeSpan.TicksPerSecond);
            ulong _u64_Wert = (_u64_Sekunden << 32) | _u64_Bruchteil;
            for (int i = 7; i >= 0; i--)
            {
                in_Puffer[in_i32_Position + i] = (byte)_u64_Wert;
                _u64_Wert >>= 8;
            }
        }

        private static ulong ZeitstempelLesenRoh(byte[] in_Puffer, int in_i32_Position)
        {
            ulong _u64_Wert = 0;
            for (int i = 0; i < 8; i++)
                _u64_Wert = (_u64_Wert << 8) | in_Puffer[in_i32_Position + i];
            return _u64_Wert;
        }

        private static DateTime ZeitstempelLesen(byte[] in_Puffer, int in_i32_Position)
        {
            ulong _u64_Wert = ZeitstempelLesenRoh(in_Puffer, in_i32_Position);
            ulong _u64_Sekunden = _u64_Wert >> 32;
            ulong _u64_Bruchteil = _u64_Wert & 0xFFFFFFFFUL;
            // RFC 4330 Abschnitt 3: höchstes Bit 0 bedeutet die Ära ab 7.2.2036
            DateTime _Epoche = (_u64_Sekunden & 0x80000000UL) == 0 ? priv_NtpEpoche2036 : priv_NtpEpoche;
            long _i64_Ticks = (long)_u64_Sekunden * TimeSpan.TicksPerSecond + (long)(_u64_Bruchteil * (ulong)TimeSpan.TicksPerSecond >> 32);
            return _Epoche.AddTicks(_i64_Ticks);
        }
    }
}
