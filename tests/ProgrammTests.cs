/*
 * Tests that share one running netLog, handed in by xUnit as the LaufendesProgramm of the Programm
 * collection, and drive it with text commands. get and set follow fields, properties and [i]
 * indexes from the main form f, ruf calls a method on the form thread and waits, and los calls it
 * without waiting. Where the program changes state in the background, tests poll with Warten.
 * Database effects are checked directly through DatenbankVerbindungTests.Sql, filtered by
 * Programm.MAC. Tests that start recording, change flags or switch language undo this in finally
 * or by toggling back, since the next test sees the same program.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DatenbankVerbindungShared;
using Xunit;

namespace netLog.Tests
{
    /// <summary>The program's functions, tested through one started program (see Programm.cs).</summary>
    [Collection("Programm")]
    public class ProgrammTests
    {
        /// <summary>
        /// The program shared by every test in this class.
        /// </summary>
        private readonly Programm P;
        /// <summary>
        /// First channel of the first module on the first interface, the one with serial 1001 and
        /// channel number 1, whose values go to table kanal_1001_1.
        /// </summary>
        private const string Kanal1 = "f.priv_ComputerListe[0].Schnittstellen[0].Module[0].Kanäle[0]";

        public ProgrammTests(LaufendesProgramm in_Programm)
        {
            P = in_Programm.Programm;
        }

        [Fact]
        public void PluginsWerdenGefunden()
        {
            // StartsWith, because the combo item may carry more text after the plug-in and type
            // name.
            Assert.StartsWith("SimulierterBus - Simulation.SimulierterBus", P.Befehl("get f.comboBox1.Items[0]"));
            Assert.Equal("PostgreSQLVerbindung", P.Befehl("get f.comboBox2.Items[0]"));
        }

        [Fact]
        public void DatenbankIstVerbunden()
        {
            Assert.Equal("True", P.Befehl("get f.priv_b_DatenbankVerbindungHergestellt"));
            // DatenbankVerbindungsName is called as a method with no arguments. Its result has the
            // form user@host:port/database.
            Assert.Equal("postgres@127.0.0.1:5432/datensammler", P.Befehl("ruf f.DatenbankPlugins[0].DatenbankVerbindungsName"));
        }

        [Fact]
        public void ZeitServerAbfragenZeigtServerZeit()
        {
            P.Befehl("ruf f.b_TimeServerAbfragen_Click - e");
            // The server time arrives asynchronously after the query, so the label is polled until
            // it names the local time server.
            Assert.EndsWith(" - 127.0.0.1", P.Warten("get f.l_ServerZeit.Text", A => A.EndsWith("127.0.0.1"), 10));
            Assert.EndsWith(" - Lokal", P.Befehl("get f.l_RechnerZeit.Text"));
            Assert.Equal("127.0.0.1", P.Befehl("get f.l_ZeitServer.Text"));
        }

        [Fact]
        public void SchnittstellenImBaum()
        {
            // The computer shows two interfaces. Tree nodes are named by a prefix and a key, here
            // S: with the interface name, and elsewhere K:, SM: and C:.
            Assert.Equal("2", P.Befehl("get f.priv_ComputerListe[0].Schnittstellen.Count"));
            Assert.Equal("SimBus1", P.Befehl("get f.priv_ComputerListe[0].Schnittstellen[0].SchnittstellenName"));
            Assert.Equal("S:SimBus1", P.Befehl("get f.uc_BaumStruktur1.tv_Baum.Nodes[0].Nodes[0].Name"));
            Assert.Equal("S:SimBus2", P.Befehl("get f.uc_BaumStruktur1.tv_Baum.Nodes[0].Nodes[1].Name"));
        }

        [Fact]
        public void ModulsucheFindetModuleUndLegtTabellenAn()
        {
            // The module search found one switch module and one measuring module, and created a
            // table per channel named after serial and channel number: 1001 and 4 give
            // kanal_1001_4.
            Assert.Equal("1", P.Befehl("get f.priv_ComputerListe[0].Schnittstellen[0].SchaltModule.Count"));
            Assert.Equal("1001", P.Befehl("get " + Kanal1 + ".SerienNummer"));
            Assert.Equal(1L, DatenbankVerbindungTests.Sql("SELECT count(*) FROM information_schema.tables WHERE table_name = @p", "kanal_1001_4"));
            // The empty interface was handed to the next valid plug-in; there is none, so it keeps none.
            Assert.Equal("0", P.Befehl("get f.priv_ComputerListe[0].Schnittstellen[1].Module.Count"));
            // The empty second interface keeps none of the modules, and its plug-in index moves on
            // to 1 with no plug-in type left.
            Assert.Equal("1", P.Warten("get f.priv_ComputerListe[0].Schnittstellen[1].PluginIndex", A => A == "1"));
            Assert.Equal("", P.Befehl("get f.priv_ComputerListe[0].Schnittstellen[1].PluginType"));
        }

        [Fact]
        public void WerteAktualisierenKanal()
        {
            // The idle poll reads the channel's settings from the bus.
            Assert.Equal("5", P.Warten("get " + Kanal1 + ".AlarmMinWert", A => A == "5"));
            // Both alarm limits are polled, since neither may be set yet when the test starts.
            Assert.Equal("40", P.Warten("get " + Kanal1 + ".AlarmMaxWert", A => A == "40"));
        }

        [Fact]
        public void AufzeichnungSchreibtWerteUndEreignisse()
        {
            string Kanal4 = "f.priv_ComputerListe[0].Schnittstellen[0].Module[0].Kanäle[3]";
            // Channel 1 and channel 4 (index 3) are marked for recording before it starts.
            P.Befehl("set " + Kanal1 + ".VerwendeKanalInAufzeichnung True");
            P.Befehl("set " + Kanal4 + ".VerwendeKanalInAufzeichnung True");
            // button6_Click toggles recording: this call starts it and the one in finally stops
            // it.
            P.Befehl("ruf f.button6_Click - e");
            try
            {
                // The tree is hidden while recording runs, so its disappearing shows the start
                // took effect.
                Assert.Equal("False", P.Warten("get f.uc_BaumStruktur1.Visible", A => A == "False"));
                // Values of the recorded channel reach the channel and the database; channel 4's
                // error reaches the log box.
                Assert.Equal("21.5", P.Warten("get " + Kanal1 + ".Messwert", A => A == "21.5"));
                Assert.Contains("Messmodul", P.Warten("get f.richTextBox1.Text", A => A.Contains("Messmodul")));
                // Recorded rows must hold channel 1's value 21.5 for this computer's MAC.
                Assert.True(Convert.ToInt64(DatenbankVerbindungTests.Sql("SELECT count(*) FROM kanal_1001_1 WHERE wert = 21.5 AND mac = @p", Programm.MAC)) > 0);
            }
            finally
            {
                // Stops recording even after a failed assertion, so later tests find the program
                // idle.
                P.Befehl("ruf f.button6_Click - e");
                P.Befehl("set " + Kanal4 + ".VerwendeKanalInAufzeichnung False");
            }
            Assert.Equal("False", P.Befehl("get f.priv_b_AufzeichnungStarten"));
            Assert.Equal("True", P.Warten("get f.uc_BaumStruktur1.Visible", A => A == "True"));
            // Ordering by zeitpunkt DESC with LIMIT 1 picks the newest of channel 1's rows
            // carrying either code, which must be 1001.
            Assert.Equal(1001L, DatenbankVerbindungTests.Sql("SELECT fehlercode FROM kanal_1001_1 WHERE fehlercode IN (1000, 1001) AND mac = @p ORDER BY zeitpunkt DESC LIMIT 1", Programm.MAC));
            Assert.True(Convert.ToInt64(DatenbankVerbindungTests.Sql("SELECT count(*) FROM kanal_1001_4 WHERE fehlercode = 1000 AND mac = @p", Programm.MAC)) > 0);
        }

        [Fact]
        public void SchaltFunktionSchaltetAusgang()
        {
            string Ausgang = "f.priv_ComputerListe[0].Schnittstellen[0].SchaltModule[0].SchaltAusgänge[0].ZugewieseneSchaltFunktion";
            // Starts recording with channel 1 and waits up to about 30 seconds for Erwartet to
            // appear in the simulated bus file. Recording is stopped again in finally. Here the
            // pause sits in the loop body, so none follows a hit.
            Action<string> Aufzeichnen = Erwartet =>
            {
                P.Befehl("set " + Kanal1 + ".VerwendeKanalInAufzeichnung True");
                P.Befehl("ruf f.button6_Click - e");
                try
                {
                    for (int i = 0; i < 120 && !File.ReadAllText(Programm.BusDatei).Contains(Erwartet); i++)
                        Thread.Sleep(250);
                    Assert.Contains(Erwartet, File.ReadAllText(Programm.BusDatei));
                }
                finally
                {
                    P.Befehl("ruf f.button6_Click - e");
                }
            };
            try
            {
                // The first function assigned in the dialog switches output 0 on the bus: channel 1 (21.5) is above 10.
                P.Befehl("ruf f.uc_BaumStruktur1.tv_Baum_NodeMouseClick - knoten:SM:2001");
                string Dialog = P.FormWarten("GUIModulKonfiguration.f_SchaltModulKonfiguration");
                // The rule is bound to serial 1001, channel 1 and limit 10, so channel 1's 21.5
                // lies above it.
                P.Befehl("set " + Dialog + ".tb_SerienNummer.Text 1001");
                P.Befehl("set " + Dialog + ".tb_KanalNummer.Text 1");
                P.Befehl("set " + Dialog + ".tb_Grenzwert.Text 10");
                P.Befehl("ruf " + Dialog + ".b_Zuweisen.PerformClick");
                P.Befehl("ruf " + Dialog + ".Close");
                Aufzeichnen("Ausgang 0 Wert=1");
                // A configuration stored in the database comes with a new search: above 30 switches output 0 off.
                string Xml = "<SchaltAusgänge><SchaltAusgang><SchaltFunktion Typ=\"SchaltFunktionShared.GrenzwertSchaltFunktion, KanalBeschreibung\"><GrenzwertSchaltFunktion>"
                    + "<SerienNummer>1001</SerienNummer><KanalNummer>1</KanalNummer><Grenzwert>30</Grenzwert></GrenzwertSchaltFunktion></SchaltFunktion></SchaltAusgang><SchaltAusgang /></SchaltAusgänge>";
                // Stored for this MAC and switch module 2001. The XML gives output 0 a limit
                // function and leaves the second output empty.
                Programm.Datenbank().SchaltModulKonfigurationSpeichern("", "", Programm.MAC, 2001m, DateTime.UtcNow, Xml);
                P.Befehl("ruf f.sucheNeuToolStripMenuItem_Click - e");
                // The new search loads the stored configuration, which shows once the output's
                // limit reads 30.
                Assert.Equal("30", P.Warten("get " + Ausgang + ".Grenzwert", A => A == "30"));
                // Recording needs channel 1 again, so this waits until the search has found the
                // measuring module's serial.
                P.Warten("get " + Kanal1 + ".SerienNummer", A => A == "1001");
                // 21.5 is not above 30, so output 0 must now be written as 0.
                Aufzeichnen("Ausgang 0 Wert=0");
                // A client's configuration is stored when it differs from the stored one, even at the same length.
                Programm.Datenbank().SchaltModulKonfigurationSpeichern("", "", Programm.MAC, 2001m, DateTime.UtcNow, Xml.Replace(">30<", ">40<"));
                AnzeigeClient("ComputerAnzeigeAnfordern SchaltModulKonfigurationÄndern");
                // The program's own configuration with limit 30 replaced the client's 40. ">30<"
                // and ">40<" have the same length, so only a comparison of content tells them
                // apart.
                Assert.Contains(">30<", (string)DatenbankVerbindungTests.Sql("SELECT xml FROM schaltmodulkonfigurationen WHERE mac = @p ORDER BY zeitpunkt DESC LIMIT 1", Programm.MAC));
            }
            finally
            {
                // Removes every stored switch configuration of this MAC, so a later search starts
                // without one.
                DatenbankVerbindungTests.Sql("DELETE FROM schaltmodulkonfigurationen WHERE mac = @p", Programm.MAC);
            }
        }

        [Fact]
        public void VirtuellerKanalRechnetInSeineTabelle()
        {
            P.Befehl("ruf f.tsmiVirtuellerKanalToolStripMenuItem_Click - e");
            // ruf returned only after the menu handler ran, so the dialog is already open and Form
            // can look it up without waiting.
            string Dialog = P.Form("GUIModulKonfiguration.f_VirtuellerKanalKonfiguration");
            P.Befehl("set " + Dialog + ".tb_Code.Text 6*7;");
            P.Befehl("ruf " + Dialog + ".b_Kompilieren_Click - e");
            P.Befehl("ruf " + Dialog + ".b_Übernehmen_Click - e");
            // The GUID without hyphens makes up the name of the channel's table, vkanal_ followed
            // by those 32 hex digits.
            string Guid = P.Befehl("get f.priv_ComputerListe[0].VirtuelleKanäle[0].GUID").Replace("-", "");
            P.Befehl("ruf " + Dialog + ".Close");
            // The watched channels' next values feed the computation, whose result is stored.
            object Wert = null;
            // Polls up to 120 times at 250 ms until a row for this MAC appears.
            for (int i = 0; i < 120 && Wert == null; i++, Thread.Sleep(250))
                Wert = DatenbankVerbindungTests.Sql("SELECT wert FROM vkanal_" + Guid + " WHERE mac = @p LIMIT 1", Programm.MAC);
            // 6*7 gives 42, and the stored value comes back as a double.
            Assert.Equal(42.0, Wert);
        }

        [Fact]
        public void CodeTestZeigtCodeUndErgebnis()
        {
            P.Befehl("set f.rtb_DatenBankBefehl.Text 6*7;");
            P.Befehl("ruf f.button3_Click_1 - e");
            // The code test writes the result first, so the log box starts with "Berechnung: 42, "
            // for 6*7, and the generated source goes to the second box.
            Assert.StartsWith("Berechnung: 42, ", P.Warten("get f.richTextBox1.Text", A => A.StartsWith("Berechnung")));
            Assert.Contains("namespace VirtuellerKanal.Code", P.Befehl("get f.richTextBox2.Text"));
        }

        [Fact]
        public void BaumKlickÖffnetKanalDialog()
        {
            // knoten:K:1001:1 clicks the node of channel 1 on module 1001. The handler has run
            // when ruf returns, so the dialog is looked up directly.
            P.Befehl("ruf f.uc_BaumStruktur1.tv_Baum_NodeMouseClick - knoten:K:1001:1");
            string Dialog = P.Form("GUIModulKonfiguration.f_KanalKonfiguration");
            Assert.NotNull(Dialog);
            P.Befehl("ruf " + Dialog + ".Close");
            // Ctrl+Alt+F4 unlocks the computer's context menu.
            P.Befehl("ruf f.priv_KeyDown - keys:Control,Alt,F4");
            // los, because clicking the computer node C: followed by its MAC opens the context
            // menu and the call must not block on it.
            P.Befehl("los f.uc_BaumStruktur1.tv_Baum_NodeMouseClick - knoten:C:" + Programm.MAC);
            string Menü = P.FormWarten("GUIModulKonfiguration.f_ComputerEinstellungenKontextMenü");
            Assert.NotNull(Menü);
            P.Befehl("ruf " + Menü + ".Close");
        }

        [Fact]
        public void BenutzerkontoAnlegen()
        {
            string Name = "konto_" + DateTime.UtcNow.Ticks;
            P.Befehl("los f.b_UserManagement_Click - e");
            string Dialog = P.FormWarten("UserManagement.Form1");
            P.Befehl("set " + Dialog + ".tb_Benutzer.Text " + Name);
            P.Befehl("set " + Dialog + ".tb_Passwort.Text geheim");
            // Only the recording box is ticked.
            P.Befehl("set " + Dialog + ".cb_Aufzeichnung.Checked True");
            P.Befehl("ruf " + Dialog + ".b_Speichern_Click - e");
            P.Befehl("ruf " + Dialog + ".Close");
            bool R1, R2, R3;
            iDatenbankVerbindung Db = Programm.Datenbank();
            Assert.True(Db.AuthentifizierungPrüfen(Name, "geheim", out R1, out R2, out R3) >= 0);
            // The recording right comes back as the second of the three out values, so the saved
            // account reads false, true, false.
            Assert.Equal(new[] { false, true, false }, new[] { R1, R2, R3 });
            Db.BenutzerLöschen(Name);
        }

        [Fact]
        public void SpracheUmschalten()
        {
            // Ends on English again, so the English texts the other tests expect still hold.
            P.Befehl("set f.tscb_Sprache.SelectedItem Deutsch");
            Assert.Equal("Benutzerkonten", P.Befehl("get f.b_UserManagement.Text"));
            P.Befehl("set f.tscb_Sprache.SelectedItem English");
            Assert.Equal("User accounts", P.Befehl("get f.b_UserManagement.Text"));
        }

        [Fact]
        public void ProtokollierungEinschalten()
        {
            // Cleared first, so that true afterwards can only come from Ctrl+Alt+F2.
            P.Befehl("set f.priv_b_NetzwerkLoggingAktiviert False");
            P.Befehl("ruf f.priv_KeyDown - keys:Control,Alt,F2");
            Assert.Equal("True", P.Befehl("get f.priv_b_NetzwerkLoggingAktiviert"));
            P.Befehl("ruf f.priv_KeyDown - keys:Control,Alt,F3");
            Assert.Equal("True", P.Befehl("get f.priv_b_FunktionsLoggingAktiviert"));
            // Turning the logging on writes an entry containing ": Info" to the log box.
            Assert.Contains(": Info", P.Befehl("get f.richTextBox1.Text"));
        }

        /// <summary>Runs the display-client stand-in with the given commands as a user with all
        /// three rights and returns what it printed.</summary>
        private static string AnzeigeClient(string in_str_Befehle)
        {
            // The client logs in as a throw-away user with all three rights, who is removed again
            // in finally.
            string Name = "client_" + DateTime.UtcNow.Ticks;
            iDatenbankVerbindung Db = Programm.Datenbank();
            Db.BenutzerSpeichern(Name, "geheim", true, true, true);
            try
            {
                System.Diagnostics.ProcessStartInfo Start = new System.Diagnostics.ProcessStartInfo("mono",
                    "AnzeigeClient.exe 127.0.0.1 50661 " + Name + " geheim " + in_str_Befehle)
                { WorkingDirectory = Programm.Bin, UseShellExecute = false, RedirectStandardOutput = true };
                System.Diagnostics.Process Client = System.Diagnostics.Process.Start(Start);
                // The output is read to the end before waiting, so a full pipe cannot keep the
                // client from exiting.
                string Ausgabe = Client.StandardOutput.ReadToEnd();
                Client.WaitForExit();
                return Ausgabe;
            }
            finally
            {
                Db.BenutzerLöschen(Name);
            }
        }

        [Fact]
        public void AnzeigeClientWirdBedient()
        {
            string Ausgabe = AnzeigeClient("AlleSchnittstellenAnfordern KanalAnzeigeAnfordern");
            Assert.Contains("IdentifizierungAnfordern", Ausgabe);
            Assert.Contains("BenutzerAuthentifizieren", Ausgabe);
            Assert.Contains("SchnittstelleGefunden", Ausgabe);
            Assert.Contains("KanalKonfiguration ", Ausgabe);
            // A new cycle time for a channel that is not set for recording is logged and confirmed
            // (the client sends the channel it received last, so this holds for all four for a while).
            P.Warten("get f.priv_ComputerListe[0].Schnittstellen[0].Module[0].Kanäle.Count", A => A == "4");
            string[] Kanäle = Enumerable.Range(0, 4).Select(i => "f.priv_ComputerListe[0].Schnittstellen[0].Module[0].Kanäle[" + i + "]").ToArray();
            // Each channel's recording flag and cycle time are saved, so finally can restore the
            // flags and a new cycle time can be picked.
            string[] Aufzeichnung = Kanäle.Select(K => P.Befehl("get " + K + ".VerwendeKanalInAufzeichnung")).ToArray();
            string[] Zeiten = Kanäle.Select(K => P.Befehl("get " + K + ".ZyklusZeit")).ToArray();
            try
            {
                foreach (string K in Kanäle)
                    P.Befehl("set " + K + ".VerwendeKanalInAufzeichnung -");
                // Picks the first of five times that no channel uses. Four channels can take at
                // most four of them, so First always finds one. With 00:00:07 and 00:00:08 in use,
                // 00:00:09 is sent.
                Ausgabe = AnzeigeClient("ComputerAnzeigeAnfordern KanalKonfigurationÄndern:ZyklusZeit=" + new[] { "00:00:07", "00:00:08", "00:00:09", "00:00:10", "00:00:11" }.First(Z => !Zeiten.Contains(Z)));
            }
            finally
            {
                for (int i = 0; i < Kanäle.Length; i++)
                    P.Befehl("set " + Kanäle[i] + ".VerwendeKanalInAufzeichnung " + (Aufzeichnung[i] == "" ? "-" : Aufzeichnung[i]));
            }
            Assert.Contains("KanalÄnderungEintreffend", Ausgabe);
        }

        [Fact]
        public void FehlerberichtWirdGeschrieben()
        {
            // The report file's length before the call marks where the new entry begins.
            long Länge = new FileInfo(FehlerBerichtErstattung.FehlerBerichtErstattung.DateiPfad).Length;
            P.Befehl("ruf f.button1_Click_1 - e");
            byte[] Bericht = File.ReadAllBytes(FehlerBerichtErstattung.FehlerBerichtErstattung.DateiPfad);
            // The offset counts bytes, so only the bytes added since are decoded as UTF-8.
            string Neu = System.Text.Encoding.UTF8.GetString(Bericht, (int)Länge, Bericht.Length - (int)Länge);
            Assert.Contains("netLog.f_netLog.button1_Click_1: System.Exception: blablubb", Neu);
        }
    }
}
