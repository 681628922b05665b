/*
 * Runs the TCP server plug-in against raw clients on loopback: each test starts a server on a free
 * port, sends length-prefixed frames of serialized NetzwerkObjekt, and waits for the server's
 * events through blocking collections with a five-second limit. The tests cover connection events
 * and broadcast, replies to one IP carrying an announced MAC, a frame split across writes with a
 * time offset, and a failed send reporting a disconnect once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetzwerkVerbindungShared;
using Serialisierung;
using Xunit;

namespace netLog.Tests
{
    /// <summary>The network plug-in, created from bin/Plugins/ as the program creates it, with raw TCP clients.</summary>
    public class NetzwerkVerbindungTests
    {
        /// <summary>
        /// Credentials put into every frame and reply the tests send.
        /// </summary>
        private static readonly Authentifizierung Anmeldung = new Authentifizierung("Benutzer", "Passwort");

        private static iNetzwerkVerbindung ServerStarten(out int out_Port)
        {
            string Pfad = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "NetzwerkVerbindung.dll");
            // Loads the plug-in by file path and type name, so the DLL must lie in the Plugins
            // folder of the test output.
            iNetzwerkVerbindung Server = (iNetzwerkVerbindung)Activator.CreateInstanceFrom(Pfad, "NetzwerkVerbindung.TcpServer").Unwrap();
            // Binding to port 0 lets the operating system pick a free port; the listener is
            // stopped so the server can open that port.
            TcpListener Frei = new TcpListener(IPAddress.Loopback, 0);
            Frei.Start();
            out_Port = ((IPEndPoint)Frei.LocalEndpoint).Port;
            Frei.Stop();
            Server.VerbindungÖffnen(out_Port);
            return Server;
        }

        private static TcpClient Verbinden(string Adresse, int Port)
        {
            // Binding the client to a chosen local loopback address lets the server see distinct
            // remote IPs on one machine; the receive timeout makes a missing reply fail the read
            // after five seconds instead of hanging.
            TcpClient Client = new TcpClient(new IPEndPoint(IPAddress.Parse(Adresse), 0));
            Client.Connect(IPAddress.Loopback, Port);
            Client.ReceiveTimeout = 5000;
            return Client;
        }

        private static byte[] Rahmen(NetzwerkKommandos Kommando, object NutzObjekt)
        {
            byte[] Daten = ByteArray.AusObjektErzeugen(new NetzwerkObjekt(Anmeldung, Kommando, NutzObjekt));
            // Frame layout: four length bytes from BitConverter in host byte order, then the
            // serialized object; a 100-byte object gives a 104-byte frame starting with the value
            // 100.
            byte[] Ergebnis = new byte[4 + Daten.Length];
            BitConverter.GetBytes(Daten.Length).CopyTo(Ergebnis, 0);
            Daten.CopyTo(Ergebnis, 4);
            return Ergebnis;
        }

        private static NetzwerkObjekt Lesen(TcpClient Client)
        {
            // ReadInt32 reads the length prefix little-endian, then ReadBytes takes exactly that
            // many bytes; the reader is not disposed, so the client's stream stays open.
            BinaryReader Leser = new BinaryReader(Client.GetStream());
            return (NetzwerkObjekt)ByteArray.InObjektWandeln(Leser.ReadBytes(Leser.ReadInt32()));
        }

        private static T Warten<T>(BlockingCollection<T> Liste)
        {
            T Wert;
            // TryTake blocks up to 5000 ms; a timeout fails the test with this message instead of
            // waiting forever.
            Assert.True(Liste.TryTake(out Wert, 5000), "kein Ereignis");
            return Wert;
        }

        [Fact]
        public void Verbinden_MeldetEndPointUndEmpfängtRundsendung()
        {
            int Port;
            iNetzwerkVerbindung Server = ServerStarten(out Port);
            var Verbunden = new BlockingCollection<VerbindungEventArgs>();
            Server.evh_VerbindungHergestellt += (s, e) => Verbunden.Add(e);
            Server.VerbindungÖffnen(Port); // the program's button5 opens again: must not throw

            using (TcpClient Client = Verbinden("127.0.0.1", Port))
            {
                // The connect event's EndPoint is the client's local endpoint, seen by the server
                // as the remote end.
                Assert.Equal(Client.Client.LocalEndPoint.ToString(), Warten(Verbunden).EndPoint.ToString());
                // Sending without an IP reaches every connected client.
                Server.ByteArrayÜberNetzwerkSenden(ByteArray.AusObjektErzeugen(new NetzwerkObjekt(Anmeldung, NetzwerkKommandos.AuswertungLäuft, true)));
                NetzwerkObjekt Objekt = Lesen(Client);
                Assert.Equal(NetzwerkKommandos.AuswertungLäuft, Objekt.Kommando);
                Assert.Equal(true, Objekt.NutzObjekt);
            }
        }

        [Fact]
        public void AntwortAusDemEmpfangsEreignis_ErreichtNurDieIPUndTrägtDieMAC()
        {
            int Port;
            iNetzwerkVerbindung Server = ServerStarten(out Port);
            var Verbunden = new BlockingCollection<VerbindungEventArgs>();
            Server.evh_VerbindungHergestellt += (s, e) => Verbunden.Add(e);
            // Replies from inside the receive event, to the sender's IP, with the MAC it announced.
            Server.evh_NetzwerkDatenAngekommen += (s, e) =>
            {
                if (e.NetzwerkDatenObjekt.Kommando == NetzwerkKommandos.ComputerAnzeigeAnfordern)
                    Server.ByteArrayÜberNetzwerkSenden(ByteArray.AusObjektErzeugen(new NetzwerkObjekt(Anmeldung, NetzwerkKommandos.KanalKonfiguration, e.MACAdresse)), e.EntfernteIPAdresse);
            };

            using (TcpClient Andere = Verbinden("127.0.0.1", Port))
            using (TcpClient Client = Verbinden("127.0.0.2", Port))
            {
                // Both connect events are awaited first, so both clients are registered when the
                // reply and the broadcast go out.
                Warten(Verbunden);
                Warten(Verbunden);
                NetworkStream Strom = Client.GetStream();
                // The MAC frame goes first; the server attaches the announced MAC to later data of
                // that connection, which the reply handler echoes back.
                byte[] Mac = Rahmen(NetzwerkKommandos.vomServerGibMirMACAdresse, "AABBCCDDEEFF");
                byte[] Anfrage = Rahmen(NetzwerkKommandos.ComputerAnzeigeAnfordern, null);
                Strom.Write(Mac, 0, Mac.Length);
                Strom.Write(Anfrage, 0, Anfrage.Length);

                NetzwerkObjekt Antwort = Lesen(Client);
                Assert.Equal(NetzwerkKommandos.KanalKonfiguration, Antwort.Kommando);
                Assert.Equal("AABBCCDDEEFF", Antwort.NutzObjekt);

                Server.ByteArrayÜberNetzwerkSenden(ByteArray.AusObjektErzeugen(new NetzwerkObjekt(Anmeldung, NetzwerkKommandos.Meldung, null)));
                // The other client's first frame is the broadcast, which shows the targeted reply
                // reached only the client at the other IP.
                Assert.Equal(NetzwerkKommandos.Meldung, Lesen(Andere).Kommando);
            }
        }

        [Fact]
        public void GeteilterRahmen_KommtGanzAn_MitKorrigierterZeit()
        {
            int Port;
            iNetzwerkVerbindung Server = ServerStarten(out Port);
            // An offset of one hour for this IP shifts the Zeitpunkt of received data, hence the
            // 59 to 61 minute window below.
            Server.ZeitOffsetZumZeitNormal(TimeSpan.FromHours(1), "127.0.0.1");
            var Angekommen = new BlockingCollection<NetzwerkDatenEventArgs>();
            Server.evh_NetzwerkDatenAngekommen += (s, e) => Angekommen.Add(e);

            using (TcpClient Client = Verbinden("127.0.0.1", Port))
            {
                byte[] Daten = Rahmen(NetzwerkKommandos.KanalAnzeigeAnfordern, new string('x', 5000));
                NetworkStream Strom = Client.GetStream();
                // The first 2-byte write splits even the length prefix; the pauses let each piece
                // arrive separately, so the server has to collect the parts until the whole
                // 5000-character payload is in.
                Strom.Write(Daten, 0, 2);
                Thread.Sleep(100);
                Strom.Write(Daten, 2, 3000);
                Thread.Sleep(100);
                Strom.Write(Daten, 3002, Daten.Length - 3002);

                NetzwerkDatenEventArgs e = Warten(Angekommen);
                Assert.Equal(new string('x', 5000), e.NetzwerkDatenObjekt.NutzObjekt);
                Assert.Equal(IPAddress.Loopback, e.EntfernteIPAdresse);
                // No MAC was announced on this connection, so it is empty.
                Assert.Equal("", e.MACAdresse);
                Assert.InRange(e.Zeitpunkt - DateTime.UtcNow, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(61));
            }
        }

        [Fact]
        public void SendenAnGetrenntenClient_MeldetGetrenntGenauEinmal()
        {
            int Port;
            iNetzwerkVerbindung Server = ServerStarten(out Port);
            var Geschlossen = new ManualResetEventSlim();
            var Getrennt = new BlockingCollection<VerbindungEventArgs>();
            Server.evh_VerbindungGetrennt += (s, e) => Getrennt.Add(e);
            // The receive thread is held in its event until the client is gone, so the send fails
            // first; the receive thread's own end of stream must not report the client again.
            Server.evh_NetzwerkDatenAngekommen += (s, e) =>
            {
                // Holds the receive thread until the client has closed, so the sends below fail
                // before the receive thread sees the end of stream.
                Geschlossen.Wait(5000);
                for (int i = 0; i < 3; i++)
                    Server.ByteArrayÜberNetzwerkSenden(new byte[1000], e.EntfernteIPAdresse);
            };

            TcpClient Client = Verbinden("127.0.0.1", Port);
            string EndPoint = Client.Client.LocalEndPoint.ToString();
            byte[] Daten = Rahmen(NetzwerkKommandos.Authentifizieren, null);
            Client.GetStream().Write(Daten, 0, Daten.Length);
            // Linger with a zero timeout makes Close reset the connection instead of shutting it
            // down gracefully.
            Client.LingerState = new LingerOption(true, 0);
            Client.Close();
            Thread.Sleep(100);
            Geschlossen.Set();

            Assert.Equal(EndPoint, Warten(Getrennt).EndPoint.ToString());
            // Another 300 ms pass without a second disconnect event.
            Thread.Sleep(300);
            Assert.Equal(0, Getrennt.Count);
        }
    }
}
