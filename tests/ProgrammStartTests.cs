/*
 * Tests that each start netLog in a process of its own through Programm and drive it with the text
 * commands that Treiber answers. get reads a member along a path from the main form f, set assigns
 * one, ruf calls a method on the form thread and waits for it, and los calls one without waiting.
 * los is used wherever the call opens a modal dialog that must be answered next. FormWarten
 * returns a handle string for an open form of the given type, and the commands then address that
 * dialog by it. Database users get a name made unique by the UTC tick count, and they and any
 * registry values a test changed are reset in finally. Sharing the Programmstart collection keeps
 * xUnit from running these tests in parallel with each other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DatenbankVerbindungShared;
using Xunit;

namespace netLog.Tests
{
    /// <summary>The tests that need a start of the program of their own.</summary>
    [Collection("Programmstart")]
    public class ProgrammStartTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this sets the language to en-GB before
        /// every test in the class. The Lokalisierung resource texts that the assertions compare
        /// with depend on it, and BeendenMitPasswortUndAdresseBeimNächstenStart puts the stored
        /// language back to the same culture.
        /// </summary>
        public ProgrammStartTests()
        {
            Lokalisierung.Lokalisierung.Sprache = new System.Globalization.CultureInfo("en-GB");
        }

        /// <summary>
        /// Asks xdotool for the ids of the windows whose name matches in_str_Name and returns them
        /// trimmed, so the result is empty when no window matches. xdotool reads the name as a
        /// regular expression, which is why a caller can anchor it with a trailing $.
        /// </summary>
        private static string FensterSuchen(string in_str_Name)
        {
            Process Suche = Process.Start(new ProcessStartInfo("xdotool", "search --name \"" + in_str_Name + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The whole output is read before WaitForExit, so a full output pipe cannot leave the
            // child and this thread waiting for each other.
            string Ausgabe = Suche.StandardOutput.ReadToEnd();
            Suche.WaitForExit();
            return Ausgabe.Trim();
        }

        /// <summary>Answers the password dialog that the program shows and returns what follows.</summary>
        private static void PasswortEingeben(Programm P, string in_str_Benutzer, string in_str_Passwort)
        {
            // The password form must be open before its fields can be addressed, so this waits for
            // it first. The final click goes through ruf and returns only after the OK handler has
            // run on the form thread.
            string Dialog = P.FormWarten("f_PasswortEingabeFeld.Form1");
            P.Befehl("set " + Dialog + ".tb_BenutzerName.Text " + in_str_Benutzer);
            P.Befehl("set " + Dialog + ".tb_Passwort.Text " + in_str_Passwort);
            P.Befehl("ruf " + Dialog + ".b_OK.PerformClick");
        }

        [Fact]
        public void StartMitVersionImTitel()
        {
            using (Programm P = new Programm(true, "netLog.exe"))
            {
                // The splash screen, then the main window titled with the program's version.
                string Titel = " V" + typeof(f_netLog).Assembly.GetName().Version.ToString(2) + "$";
                string Fenster = "";
                // Polls up to 120 times with a 250 ms pause, about 30 seconds in all. The pause
                // sits in the increment, so it also runs once after the attempt that finds the
                // window. For a version 2.5 the pattern is " V2.5$", which matches only a title
                // ending in that version.
                for (int i = 0; i < 120 && Fenster == ""; i++, Thread.Sleep(250))
                    Fenster = FensterSuchen(Titel);
                // An empty result after the last attempt means no window with the version at the
                // end of its title appeared in time.
                Assert.NotEqual("", Fenster);
            }
        }

        [Fact]
        public void AbbrechenDerDatenbankAdresseBeendet()
        {
            using (Programm P = new Programm(false))
            {
                // Without a stored address, the start shows this dialog, filled with the local
                // host and the standard PostgreSQL port.
                string Dialog = P.FormWarten("uiModul_GUI_Konfiguration.f_DatenbankVerbindungHerstellen");
                Assert.Equal("127.0.0.1", P.Befehl("get " + Dialog + ".tb_IPAdresse.Text"));
                Assert.Equal("5432", P.Befehl("get " + Dialog + ".tb_PortNummer.Text"));
                P.Befehl("ruf " + Dialog + ".b_Abbrechen.PerformClick");
                // Cancelling is answered by a message box whose text must equal the
                // database-connection label.
                string Meldung = P.FormWarten("System.Windows.Forms.MessageBox+MessageBoxForm");
                Assert.Equal(Lokalisierung.Properties.Resources.Labels_DatenbankVerbindung, P.Befehl("get " + Meldung + ".Text"));
                // los returns without waiting for the call on the form thread. After this the
                // program is expected to end by itself, which Geschlossen(30) checks.
                P.Befehl("los " + Meldung + ".Close");
                Assert.True(P.Geschlossen(30));
            }
        }

        [Fact]
        public void DatenbankWechseln()
        {
            string Name = "wechsel_" + DateTime.UtcNow.Ticks;
            iDatenbankVerbindung Db = Programm.Datenbank();
            // Two of the three rights are enough.
            Db.BenutzerSpeichern(Name, "geheim", true, false, true);
            try
            {
                using (Programm P = new Programm())
                {
                    // The menu handlers below need a live database connection, so the test waits
                    // until the program reports one.
                    P.Warten("get f.priv_b_DatenbankVerbindungHergestellt", A => A == "True");
                    // A wrong password is refused with a message.
                    P.Befehl("los f.tsmi_DatenbankÄndern_Click - e");
                    PasswortEingeben(P, Name, "falsch");
                    string Meldung = P.FormWarten("System.Windows.Forms.MessageBox+MessageBoxForm");
                    // The expected text is the failed-authentication resource filled with the
                    // data-collector label, exactly as the assertion builds it.
                    Assert.Equal(string.Format(Lokalisierung.Properties.Resources.MeldungsTexte_AuthentifizierenFehlgeschlagen, Lokalisierung.Properties.Resources.Labels_Datensammler), P.Befehl("get " + Meldung + ".Text"));
                    P.Befehl("ruf " + Meldung + ".Close");
                    // The menu handler is started again with los because it opens the modal
                    // password dialog, and a waiting call would not return until that dialog
                    // closes.
                    P.Befehl("los f.tsmi_DatenbankÄndern_Click - e");
                    PasswortEingeben(P, Name, "geheim");
                    // With the correct password the address dialog follows, and OK accepts the
                    // values it shows.
                    string Dialog = P.FormWarten("uiModul_GUI_Konfiguration.f_DatenbankVerbindungHerstellen");
                    P.Befehl("ruf " + Dialog + ".b_OK.PerformClick");
                    // The program connects to the new address and then closes, asking for a password.
                    string Verbunden = Lokalisierung.Properties.Resources.Labels_DatenbankVerbindung + " " + Lokalisierung.Properties.Resources.Labels_OK;
                    // The status line must read the connection label followed by the OK label,
                    // joined by one space.
                    Assert.Equal(Verbunden, P.Warten("get f.tssl_StatusText.Text", A => A == Verbunden));
                    // After connecting, the program asks for a password again before it closes,
                    // and this user's rights are enough.
                    PasswortEingeben(P, Name, "geheim");
                    Assert.True(P.Geschlossen(30));
                }
            }
            finally
            {
                // In finally, so the user is removed even when an assertion or a command fails.
                Db.BenutzerLöschen(Name);
            }
        }

        [Fact]
        public void SpezialFunktionen()
        {
            string Schlüssel;
            // A first short start serves only to read the registry key under which the program
            // keeps its settings.
            using (Programm P = new Programm())
                Schlüssel = P.Befehl("get f.priv_str_RegistryKey");
            string Name = "spezial_" + DateTime.UtcNow.Ticks;
            iDatenbankVerbindung Db = Programm.Datenbank();
            Db.BenutzerSpeichern(Name, "geheim", true, true, true);
            // All four switches are written as "True" before the next start, so that start reads
            // them as its initial state.
            foreach (string Wert in new[] { "SpezialFunktionenAktivieren", "AutomatischeModulsucheAktiv", "NetzwerkFunktion", "ZyklusZeitMeldungen" })
                Programm.RegistryWertSetzen(Schlüssel, Wert, "True");
            try
            {
                using (Programm P = new Programm())
                {
                    // Four channels on the first module mean the module search has finished, and
                    // the menu state is read only after that.
                    P.Warten("get f.priv_ComputerListe[0].Schnittstellen[0].Module[0].Kanäle.Count", A => A == "4");
                    Assert.Equal("True", P.Befehl("get f.tsmiSpezialFunktionenToolStripMenuItem.Available"));
                    // The stored settings show at start.
                    Assert.Equal("True", P.Befehl("get f.tsmi_AutomatischeModulsuche.Checked"));
                    Assert.Equal("True", P.Befehl("get f.tsmiNetzwerkFunktionToolStripMenuItem.Checked"));
                    Assert.Equal("True", P.Befehl("get f.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.Checked"));
                    // Clicking toggles automatic module search from its stored True to off, and
                    // the field must follow.
                    P.Befehl("ruf f.tsmi_AutomatischeModulsuche.PerformClick");
                    Assert.Equal("False", P.Befehl("get f.priv_b_AutomatischeModulsucheAktiviert"));
                    P.Befehl("ruf f.tsmi_AutomatischKenndatenLesen.PerformClick");
                    // Compared with the menu item rather than a fixed value, because this option
                    // was not preset, so only the link between item and field is checked.
                    Assert.Equal(P.Befehl("get f.tsmi_AutomatischKenndatenLesen.Checked"), P.Befehl("get f.priv_b_AutomatischerParameterCheck"));
                    P.Befehl("ruf f.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.PerformClick");
                    Assert.Equal("False", P.Befehl("get f.priv_b_ZyklusZeitMeldungenAnzeigen"));
                    // Close is sent with los because closing asks for a password in a modal
                    // dialog.
                    P.Befehl("los f.Close");
                    PasswortEingeben(P, Name, "geheim");
                    Assert.True(P.Geschlossen(30));
                }
                // Closing stored the settings for the next start.
                using (Programm P = new Programm())
                {
                    Assert.Equal("False", P.Befehl("get f.tsmi_AutomatischeModulsuche.Checked"));
                    // Network function was not toggled, so it keeps the stored True across the
                    // restart.
                    Assert.Equal("True", P.Befehl("get f.priv_b_NetzwerkFunktionalität"));
                    Assert.Equal("False", P.Befehl("get f.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.Checked"));
                }
            }
            finally
            {
                // SpezialFunktionenAktivieren is switched back off for later starts.
                Programm.RegistryWertSetzen(Schlüssel, "SpezialFunktionenAktivieren", "False");
                Db.BenutzerLöschen(Name);
            }
        }

        [Fact]
        public void BeendenMitPasswortUndAdresseBeimNächstenStart()
        {
            string Name = "ende_" + DateTime.UtcNow.Ticks;
            // Stays null until the first start has reported the key, so finally writes the
            // language back only if the test got that far.
            string Schlüssel = null;
            iDatenbankVerbindung Db = Programm.Datenbank();
            // Two of the three rights are enough to close.
            Db.BenutzerSpeichern(Name, "geheim", true, true, false);
            try
            {
                using (Programm P = new Programm())
                {
                    // The recording toggle below needs the measuring module, so this waits for the
                    // search to find its four channels.
                    P.Warten("get f.priv_ComputerListe[0].Schnittstellen[0].Module[0].Kanäle.Count", A => A == "4");
                    Schlüssel = P.Befehl("get f.priv_str_RegistryKey");
                    // Refused while recording.
                    P.Befehl("ruf f.button6_Click - e");
                    // With recording running, closing is refused with a message box instead of the
                    // password dialog.
                    P.Befehl("los f.Close");
                    string Meldung = P.FormWarten("System.Windows.Forms.MessageBox+MessageBoxForm");
                    P.Befehl("ruf " + Meldung + ".Close");
                    // button6_Click toggles recording, so this second call stops it and closing is
                    // no longer refused.
                    P.Befehl("ruf f.button6_Click - e");
                    P.Befehl("set f.tscb_Sprache.SelectedItem Deutsch");
                    // Deleting the address file lets the check after closing show that closing
                    // wrote it again.
                    File.Delete(Programm.AdressDatei);
                    P.Befehl("los f.Close");
                    PasswortEingeben(P, Name, "geheim");
                    Assert.True(P.Geschlossen(30));
                }
                // The file must exist again, written while the program closed.
                Assert.True(File.Exists(Programm.AdressDatei));
                using (Programm P = new Programm(null))
                {
                    // The stored address is used: no address dialog, connected.
                    Assert.Equal("True", P.Warten("get f.priv_b_DatenbankVerbindungHergestellt", A => A == "True"));
                    // No form of the address dialog's type may be open while connected.
                    Assert.Null(P.Form("uiModul_GUI_Konfiguration.f_DatenbankVerbindungHerstellen"));
                    // The language chosen before closing is stored.
                    Assert.Equal("Benutzerkonten", P.Befehl("get f.b_UserManagement.Text"));
                }
            }
            finally
            {
                // Restores the English language in the registry so later starts match the en-GB
                // the constructor expects.
                if (Schlüssel != null)
                    Programm.RegistryWertSetzen(Schlüssel, "Sprache", "en-GB");
                Db.BenutzerLöschen(Name);
            }
        }
    }
}
