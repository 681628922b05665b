/*
 * Runs the main window's startup and shutdown and a few UI helpers. Load marshals UI work to the
 * UI thread and reads the database address saved for this machine's MAC address, asking the user
 * through a dialog when none is stored or the host does not answer a ping. Once the database
 * opens, it connects the time server, makes sure the computer list has an entry for this machine
 * and starts the 5-second cycle timer. Closing writes every computer back to its own file and
 * stores settings in the registry. Cancelling a database dialog ends the program through
 * KeineDatenbankVerbindungProgrammBeenden, which shows a message and then calls Close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

using Lokalisierung;
using MeldungsAusgabe;

using DatenbankVerbindungShared;
using KanalBeschreibung;
using KommunikationShared;
using SNTP;
using WerteTypen;
using Serialisierung;
using NetzwerkVerbindungShared;
using uiModulBaumStruktur;
using uiModul_GUI_Konfiguration;

using FehlerBerichtErstattung;

namespace netLog
{
    public partial class f_netLog : Form
    {

        #region DATENBANK

        /// <summary>
        /// Shows why no database connection exists and then closes the form. Callers on any thread
        /// may use it, because the work is run directly or posted to the UI thread.
        /// </summary>
        private void KeineDatenbankVerbindungProgrammBeenden(DatenBankStatus in_DatenBankStatus)
        {
            // Sets the shared localization language first, so the message box texts below appear
            // in the user's chosen language.
            Lokalisierung.Lokalisierung.Sprache = Sprache;
            MethodInvoker _mi = delegate
                                {

                                    // Only the "no connection could be made" status adds a second
                                    // line suggesting a wrong password or a missing user
                                    // "postgres". Every other status shows just the generic line.
                                    if (in_DatenBankStatus == DatenBankStatus.EsKonnteKeineVerbindungZurDatenbankHergestelltWerden)
                                    {
                                        MessageBox.Show(this, string.Format(Lokalisierung.Properties.Resources.MeldungsTexte_EsKonnteKeineVerbindungZuXHergestelltWerden, Lokalisierung.Properties.Resources.Labels_Datenbank) + string.Format(Environment.NewLine + Lokalisierung.Properties.Resources.MeldungsTexte_FalschesPasswortOderFehlenderBenutzerX, "postgres"), Lokalisierung.Properties.Resources.Labels_DatenbankVerbindung, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                                    }
                                    else
                                    {
                                        MessageBox.Show(this, string.Format(Lokalisierung.Properties.Resources.MeldungsTexte_EsKonnteKeineVerbindungZuXHergestelltWerden, Lokalisierung.Properties.Resources.Labels_Datenbank), Lokalisierung.Properties.Resources.Labels_DatenbankVerbindung, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                                    }
                                    // Runs only after the user dismisses the message box, because
                                    // MessageBox.Show is modal.
                                    Close();
                                };
            if(InvokeRequired)
                BeginInvoke(_mi);
            else
                _mi();
        }

        #endregion

        #region Spracheinstellung
        /// <summary>
        /// Builds a CultureInfo from the displayed item text, so the combo box items must be valid
        /// culture names such as "de-DE".
        /// </summary>
        private void cb_Sprache_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // An unknown or malformed name throws here; the catch reports it and leaves
                // Sprache as it was.
                CultureInfo _CI = new CultureInfo(cb_Sprache.SelectedItem.ToString());
                Sprache = _CI;
            }
            catch (Exception _e)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), _e);
            }
        }


        #endregion

        /// <summary>
        /// Runs the startup sequence. The window is hidden, saved settings are restored, a
        /// reachable database is found, then the database, time server and cycle timer are set up
        /// in that order. Each stage depends on the one before it, and cancelling a database dialog
        /// ends the program.
        /// </summary>
        private void Load()
        {
            try
            {
                #region Titel setzen und Fenster ausblenden (UI Thread)
                {
                    // Title and Hide touch controls, so they run on the UI thread. A direct call
                    // is used when Load already runs there, and a post is used otherwise.
                    MethodInvoker invoker = delegate
                    {
                        TitelMitVersionSetzen();
                        Hide();
                    };
                    if (this.InvokeRequired)
                        BeginInvoke(invoker);
                    else
                        invoker();
                }
                #endregion

                #region Überschreiben mit zuvor gespeicherten Daten

                    #region Dateipfad ermitteln
                    string _DateiPfad;
                    // Settings files live in the user's Personal (Documents) folder, which is the
                    // same folder that FormClosing writes to.
                    _DateiPfad = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    #endregion

                    // One file per machine, keyed by MAC address: with MACAdresse "AB12" this
                    // gives "<Documents>\Computer_AB12.PCL". It must match the name built in
                    // FormClosing, or saved settings are never found again.
                    string _Datei = string.Format("{0}\\Computer_{1}.PCL", _DateiPfad, MACAdresse);

                    if (File.Exists(_Datei))
                    {
                        //Fortschritt: Anzeigen bzw. updaten
                        MethodInvoker _mi = delegate()
                                            {
                                                tssl_StatusText.Text = string.Format("{0}:{1}", Lokalisierung.Properties.Resources.Labels_Einstellungen, _Datei);
                                                if (!tssl_StatusText.Visible)
                                                {
                                                    tssl_StatusText.Visible = true;
                                                }
                                                if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                                                {
                                                    priv_SplashScreen.InfoTextSetzen = tssl_StatusText.Text;
                                                }
                                            };
                        // Posts the status update without waiting, so loading continues while the
                        // UI thread paints the text.
                        BeginInvoke(_mi);

                        // The "as" cast yields null when the file holds something other than a
                        // Computer. In that case no address is restored and the dialog path below
                        // is taken.
                        KanalBeschreibung.KanalBeschreibung.Computer _Computer = ByteArray.AusDateiLaden(_Datei) as KanalBeschreibung.KanalBeschreibung.Computer;
                        if (_Computer != null)
                        {
                            try
                            {
                                // ReInit is called before the database address and port are read
                                // from the deserialized object.
                                _Computer.ReInit();
                                priv_IPAdresseDerDatenbank = _Computer.IPAdresseDerDatenbank;
                                priv_PortNummerDerDatenbank = _Computer.PortNummerDerDatenbank;
                            }
                            catch (Exception e)
                            {
                                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), e);
                            }
                        }
                    }
                #endregion
                #region Datenbank suchen
                try
                {
                    // Only when no saved address exists does the user get the connection dialog,
                    // preset to the loopback address and port 5432.
                    if (priv_IPAdresseDerDatenbank == null)
                    {
                        f_DatenbankVerbindungHerstellen _DVH = new f_DatenbankVerbindungHerstellen();
                        _DVH.Sprache = Sprache;
                        _DVH.IPAdresse = IPAddress.Loopback;
                        _DVH.PortNummer = 5432;

                        string _str_Text = Lokalisierung.Properties.Resources.MeldungsTexte_VerbindungZurDatenbankHerstellen;
                        _str_Text += Environment.NewLine;
                        _str_Text += Lokalisierung.Properties.Resources.MeldungsTexte_IPAdresseLokalhostInformation;
                        _DVH.BeschreibungsText = _str_Text;

                        // This sets the splash text directly, not through an invoker, unlike the
                        // progress updates elsewhere in Load.
                        if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                        {
                            priv_SplashScreen.InfoTextSetzen = Lokalisierung.Properties.Resources.Labels_DatenbankVerbindung;
                        }
                        // TopMost keeps the dialog above other windows. The splash screen is
                        // hidden for the dialog's duration and shown again afterwards.
                        _DVH.TopMost = true;
                        { // Splashscreen ausblenden
                            if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                            {
                                MethodInvoker invoker = delegate
                                {
                                    priv_SplashScreen.Hide();
                                };
                                if (this.InvokeRequired)
                                    BeginInvoke(invoker);
                                else
                                    invoker();
                            }
                        }

                        DialogResult _dr = _DVH.ShowDialog();

                        { // Splashscreen einblenden
                            if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                            {
                                MethodInvoker invoker = delegate
                                {
                                    priv_SplashScreen.Show();
                                };
                                if (this.InvokeRequired)
                                    BeginInvoke(invoker);
                                else
                                    invoker();
                            }
                        }

                        // On OK the entered address and port are taken over and also copied into
                        // the first computer entry, if one exists, so FormClosing saves them.
                        if (_dr == System.Windows.Forms.DialogResult.OK)
                        {
                            priv_IPAdresseDerDatenbank = _DVH.IPAdresse;
                            priv_PortNummerDerDatenbank = _DVH.PortNummer;
                            if (priv_IPAdresseDerDatenbank != null)
                            {
                                if (priv_ComputerListe != null && priv_ComputerListe.Count > 0 && priv_ComputerListe[0] != null)
                                {
                                    priv_ComputerListe[0].IPAdresseDerDatenbank = priv_IPAdresseDerDatenbank;
                                    priv_ComputerListe[0].PortNummerDerDatenbank = priv_PortNummerDerDatenbank;
                                }
                            }
                        }
                        else
                        {
                            // Any result other than OK ends the program; the return stops Load
                            // before any database or timer setup.
                            KeineDatenbankVerbindungProgrammBeenden(DatenBankStatus.DatenbankVerbindungHerstellenGeschlossen);
                            return;
                        }

                    }
                #endregion
                    // A null address here, for example when the dialog returned OK with no
                    // address, skips the whole setup and leaves the form without a database
                    // connection.
                    if (priv_IPAdresseDerDatenbank != null)
                    {
                        //Fortschritt: Anzeigen bzw. updaten
                        {
                            MethodInvoker _mi = delegate()
                                                {
                                                    tssl_StatusText.Text = string.Format(Lokalisierung.Properties.Resources.MeldungsTexte_PrüfeVerbindungZuX, Lokalisierung.Properties.Resources.Labels_Datenbank);
                                                    if (!tssl_StatusText.Visible)
                                                    {
                                                        tssl_StatusText.Visible = true;
                                                    }
                                                    if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                                                    {
                                                        priv_SplashScreen.InfoTextSetzen = tssl_StatusText.Text;
                                                    }
                                                };
                            BeginInvoke(_mi);
                        }
                        // Verbindung zur Datenbank aufnehmen
                        bool _b_Verbunden = false;
                        {
                            Exception _e = null;
                            // The loopback address counts as reachable without a ping. Any other
                            // address must answer NetzwerkInformationen.Ping, and the returned
                            // exception is ignored.
                            if (priv_IPAdresseDerDatenbank.Equals(IPAddress.Loopback))
                                _b_Verbunden = true;
                            if (!_b_Verbunden)
                                _b_Verbunden = NetzwerkVerbindungShared.NetzwerkInformationen.Ping(priv_IPAdresseDerDatenbank.ToString(), out _e);
                        }

                        // Unreachable host: the same dialog is shown once more. After OK the new
                        // address is pinged a single time; if that also fails, _b_Verbunden stays
                        // false and Load ends without a database, time server or timer, and shows
                        // no further message.
                        if (!_b_Verbunden)
                        {

                            #region Verbindung zur Datenbank nicht zustande gekommen. Einstellungsdialog aufrufen.

                            f_DatenbankVerbindungHerstellen _DVH = new f_DatenbankVerbindungHerstellen();
                            _DVH.Sprache = Sprache;
                            _DVH.IPAdresse = IPAddress.Loopback;
                            _DVH.PortNummer = 5432;

                            string _str_Text = Lokalisierung.Properties.Resources.MeldungsTexte_VerbindungZurDatenbankHerstellen;
                            _str_Text += Environment.NewLine;
                            _str_Text += Lokalisierung.Properties.Resources.MeldungsTexte_IPAdresseLokalhostInformation;
                            _DVH.BeschreibungsText = _str_Text;

                            if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                            {
                                priv_SplashScreen.InfoTextSetzen = Lokalisierung.Properties.Resources.Labels_DatenbankVerbindung;
                            }
                            _DVH.TopMost = true;
                            { // Splashscreen ausblenden
                                if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                                {
                                    MethodInvoker invoker = delegate
                                    {
                                        priv_SplashScreen.Hide();
                                    };
                                    if (this.InvokeRequired)
                                        BeginInvoke(invoker);
                                    else
                                        invoker();
                                }
                            }

                            DialogResult _dr = _DVH.ShowDialog();

                            { // Splashscreen einblenden
                                if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                                {
                                    MethodInvoker invoker = delegate
                                    {
                                        priv_SplashScreen.Show();
                                    };
                                    if (this.InvokeRequired)
                                        BeginInvoke(invoker);
                                    else
                                        invoker();
                                }
                            }

                            if (_dr == System.Windows.Forms.DialogResult.OK)
                            {
                                priv_IPAdresseDerDatenbank = _DVH.IPAdresse;
                                priv_PortNummerDerDatenbank = _DVH.PortNummer;
                                if (priv_IPAdresseDerDatenbank != null)
                                {
                                    if (priv_ComputerListe != null && priv_ComputerListe.Count > 0 && priv_ComputerListe[0] != null)
                                    {
                                        priv_ComputerListe[0].IPAdresseDerDatenbank = priv_IPAdresseDerDatenbank;
                                        priv_ComputerListe[0].PortNummerDerDatenbank = priv_PortNummerDerDatenbank;
                                    }
                                }

                                {
                                    Exception _e = null;
                                    // Unlike the first check, this ping is made even for the
                                    // loopback address.
                                    _b_Verbunden = NetzwerkVerbindungShared.NetzwerkInformationen.Ping(priv_IPAdresseDerDatenbank.ToString(), out _e);
                                }
                            }
                            else
                            {
                                KeineDatenbankVerbindungProgrammBeenden(DatenBankStatus.DatenbankVerbindungHerstellenGeschlossen);
                                return;
                            }
                            #endregion

                        }
                        if (_b_Verbunden)
                        {
                            // Only DatenbankVerbindungOK continues. Any other status returned by
                            // Initialisierung_DatenbankVerbindungAufbauen silently skips the time
                            // server, computer entry and timer.
                            if (Initialisierung_DatenbankVerbindungAufbauen(priv_IPAdresseDerDatenbank, priv_PortNummerDerDatenbank) == DatenBankStatus.DatenbankVerbindungOK)
                            {
                                #region Verbindungsaufbau zum Zeitserver

                                {
                                    //Fortschritt: Anzeigen bzw. updaten
                                    {
                                        MethodInvoker _mi = delegate()
                                                            {
                                                                tssl_StatusText.Text = string.Format(Lokalisierung.Properties.Resources.MeldungsTexte_PrüfeVerbindungZuX, Lokalisierung.Properties.Resources.Labels_ZeitServer);
                                                                if (!tssl_StatusText.Visible)
                                                                {
                                                                    tssl_StatusText.Visible = true;
                                                                }
                                                                if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                                                                {
                                                                    priv_SplashScreen.InfoTextSetzen = tssl_StatusText.Text;
                                                                }
                                                            };
                                        BeginInvoke(_mi);
                                    }

                                    try
                                    {
                                        // Reads value "ZeitServer" under priv_str_RegistryKey.
                                        // When the key or value is missing, GetValue returns null
                                        // and the built-in host name is used.
                                        string _str_AdresseDesZeitServers = (Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "ZeitServer", null) ?? "nist1-ny.ustiming.org").ToString();

                                        // A failure while connecting the time server is caught
                                        // just below, so startup still goes on to the computer
                                        // list and the timer.
                                        Initialisierung_ZeitServerVerbindungHerstellen(_str_AdresseDesZeitServers, 3600000);
                                        MethodInvoker _mi2 = delegate()
                                                             {
                                                                 l_ZeitServer.Text = _str_AdresseDesZeitServers;
                                                             };
                                        if (InvokeRequired)
                                            BeginInvoke(_mi2);
                                        else
                                            _mi2();
                                    }
                                    catch (Exception e)
                                    {
                                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), e);
                                    }

                                    //Fortschritt: Anzeigen bzw. updaten
                                    {
                                        MethodInvoker _mi = delegate()
                                                            {
                                                                // Shows the server recorded in
                                                                // SNTPClient.LetzterServer, not the registry value
                                                                // read above.
                                                                tssl_StatusText.Text = string.Format("{0}: {1}", Lokalisierung.Properties.Resources.Labels_ZeitServer, SNTPClient.LetzterServer);
                                                                if (!tssl_StatusText.Visible)
                                                                {
                                                                    tssl_StatusText.Visible = true;
                                                                }
                                                                if (priv_SplashScreen != null && !priv_SplashScreen.IsDisposed && !priv_SplashScreen.Disposing)
                                                                {
                                                                    priv_SplashScreen.InfoTextSetzen = tssl_StatusText.Text;
                                                                }
                                                            };
                                        BeginInvoke(_mi);
                                    }

                                    // If the list is still empty, an entry for this machine is
                                    // created from its own IP and MAC, given the database settings
                                    // and added to the tree view. The list itself must already
                                    // exist at this point.
                                    if (priv_ComputerListe.Count < 1)
                                    {
                                        priv_ComputerListe.Add(new KanalBeschreibung.KanalBeschreibung.Computer(IPAdresse, MACAdresse));
                                        priv_ComputerListe[0].IPAdresseDerDatenbank = priv_IPAdresseDerDatenbank;
                                        priv_ComputerListe[0].PortNummerDerDatenbank = priv_PortNummerDerDatenbank;
                                        uc_BaumStruktur1.ComputerHinzufügen(priv_ComputerListe[0]);
                                    }
                                }
                                #endregion

                                #region Zyklusmessung vorbereiten

                                // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                                // privstMessTimer_Elapsed must marshal any UI access. The 5000 ms
                                // interval gives one cycle measurement every five seconds.
                                privstMessTimer = new System.Timers.Timer();
                                privstMessTimer.Elapsed += new System.Timers.ElapsedEventHandler(privstMessTimer_Elapsed);
                                privstMessTimer.Disposed += new EventHandler(privstMessTimer_Disposed);
                                privstMessTimer.Interval = 5000;
                                privstMessTimer.Start();

                                #endregion
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors after the splash and title step are reported and Load returns,
                    // leaving the form open in whatever state it reached.
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), e);
                }
            }
            catch (Exception e)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Saving happens only when a database connection was made. ProgrammBeendet returning false
        /// cancels the close and skips all saving, as well as the closing log entry at the end.
        /// </summary>
        private void f_netLog_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Sets the localization language so any texts shown during shutdown use the chosen
                // language.
                Lokalisierung.Lokalisierung.Sprache = Sprache;
                if (priv_b_DatenbankVerbindungHergestellt)
                {
                    if (!ProgrammBeendet())
                    {
                        e.Cancel = true;
                        return;
                    }

                    DateTime _DateTime = KorrigierteUniverselleUhrzeit;

                    #region ComputerListe speichern

                    string _DateiPfad;
                    _DateiPfad = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    // Each computer in the list is written to its own file. Only the entry whose
                    // MAC matches this machine first receives the current database address and
                    // port.
                    foreach (KanalBeschreibung.KanalBeschreibung.Computer _Computer in priv_ComputerListe)
                    {
                        if (_Computer.MACAdresse == MACAdresse)
                        {
                            _Computer.PortNummerDerDatenbank = priv_PortNummerDerDatenbank;
                            _Computer.IPAdresseDerDatenbank = priv_IPAdresseDerDatenbank;
                        }
                        // For every interface of the computer, the value-arrived handler is
                        // removed from the plugins in list order up to and including the first
                        // plugin with the same interface name.
                        foreach (KanalBeschreibung.KanalBeschreibung.Schnittstelle _Schnittstelle in _Computer.Schnittstellen)
                        {
                            foreach (iKommunikation _Plugin in KommunikationsPlugins)
                            {
                                _Plugin.evh_WertAngekommen -= new ÜbertragungEventHandler(_Plugin_evh_WertAngekommen);
                                if (_Plugin.SchnittstellenName == _Schnittstelle.SchnittstellenName)
                                {
                                    break;
                                }
                            }
                        }
                        string _str_Datei;
                        // Uses the same "Computer_<MAC>.PCL" naming in the Personal folder that
                        // Load reads at startup.
                        _str_Datei = _DateiPfad + "\\" + "Computer_" + _Computer.MACAdresse + ".PCL";
                        ByteArray.InDateiSchreiben(_str_Datei, _Computer);
                    }
                    #endregion

                    #region Einstellungen speichern

                    // Reads the stored language, defaulting to "en-GB", so the registry is only
                    // written when the current language differs from it.
                    string _str_OriginalSprache = Convert.ToString(Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "Sprache", "en-GB"));

                    // Always stored as "false" on a normal close.
                    Microsoft.Win32.Registry.SetValue(priv_str_RegistryKey, "AufzeichnungFortsetzen", "false");

                    if (Sprache.ToString() != _str_OriginalSprache)
                    {
                        try
                        {
                            Microsoft.Win32.Registry.SetValue(priv_str_RegistryKey, "Sprache", Sprache.ToString());
                        }
                        catch (Exception err)
                        {
                            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), err, false);
                        }
                    }

                    #region Modulsucheinstellungen speichern
                    // The four module-search flags are saved only when the special-functions menu
                    // is visible. They are stored as lower-case "true"/"false" strings.
                    if (tsmiSpezialFunktionenToolStripMenuItem.Visible)
                    {
                        Microsoft.Win32.Registry.SetValue(priv_str_RegistryKey, "AutomatischeModulsucheAktiv", priv_b_AutomatischeModulsucheAktiviert.ToString().ToLower());
                        Microsoft.Win32.Registry.SetValue(priv_str_RegistryKey, "AutomatischerParameterCheck", priv_b_AutomatischerParameterCheck.ToString().ToLower());
                        Microsoft.Win32.Registry.SetValue(priv_str_RegistryKey, "NetzwerkFunktion", priv_b_NetzwerkFunktionalität.ToString().ToLower());
                        Microsoft.Win32.Registry.SetValue(priv_str_RegistryKey, "ZyklusZeitMeldungen", priv_b_ZyklusZeitMeldungenAnzeigen.ToString().ToLower());
                    }
                    #endregion
                    #endregion
                }
            }
            catch (Exception _e)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), _e);
            }
            // Logs a warning entry on every completed close path, including after caught errors,
            // but not when the close was cancelled above.
            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen("BelreDor net beendet", GetType(), MethodBase.GetCurrentMethod(), EventLogEntryType.Warning);
        }

        #region DataGridView1
        /// <summary>
        /// Reformats cells of the column whose header text is "Zeit"; renaming that header switches
        /// this formatting off.
        /// </summary>
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            DataGridView _DGV = sender as DataGridView;
            if (_DGV.Columns[e.ColumnIndex].HeaderText == "Zeit")
            {
                e.CellStyle.Format = string.Format("{0} {1}.ffff", Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentUICulture.DateTimeFormat.LongTimePattern);
                // This assignment replaces the culture-based pattern set just above, so the
                // displayed format is the fixed pattern, e.g. "2021-03-04 13:05:09.5".
                e.CellStyle.Format = "yyyy-MM-dd HH:mm:ss.f";
                // The cell holds an OLE Automation date as a number; converting it to DateTime
                // lets the format string apply.
                e.Value = DateTime.FromOADate(Convert.ToDouble(e.Value));
            }
        }
        #endregion

        /// <summary>
        /// Opens the user management dialog modally on the first database plugin, so at least one
        /// plugin must be loaded. The form is disposed once the dialog closes.
        /// </summary>
        private void b_UserManagement_Click(object sender, EventArgs e)
        {
           UserManagement.Form1 _Form1 = new UserManagement.Form1();
            _Form1.Sprache = Sprache;
            _Form1.DatenbankVerbindung = DatenbankPlugins[0];
            _Form1.ShowDialog();
            _Form1.Dispose();
        }

        /// <summary>
        /// Closes the connection of the plugin whose interface name matches. The if has no braces
        /// and guards the whole loop, so nothing is closed while priv_b_AufzeichnungStarten is
        /// true.
        /// </summary>
        private void SystemFreigeben(KanalBeschreibung.KanalBeschreibung.Schnittstelle in_Schnittstelle)
        {
            if(!priv_b_AufzeichnungStarten)
            for (short i = 0; i < KommunikationsPlugins.Count; i++)
            {
                if (KommunikationsPlugins[i].SchnittstellenName == in_Schnittstelle.SchnittstellenName)
                {
                    KommunikationsPlugins[i].VerbindungSchliessen();
                    // Interface names are treated as unique: only the first matching plugin is
                    // closed.
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the interface node for this machine's MAC from the tree, then drops the plugin
        /// from the list.
        /// </summary>
        private void SystemEntladen(iKommunikation in_KommunikationsInterface)
        {
            uc_BaumStruktur1.SchnittstelleEntfernen(MACAdresse, in_KommunikationsInterface.SchnittstellenName);
            KommunikationsPlugins.Remove(in_KommunikationsInterface);
        }

        private void uc_BaumStruktur1_evh_SchnittstelleLöschen(object sender, SchnittstelleLöschenEventArgs e)
        {
            // Releases the interface only when the event carries an address, a MAC and an
            // interface; incomplete events are ignored.
            if (e != null && e.IPAdresse != null && e.MACAdresse != null && e.Schnittstelle != null)
            {
                SystemFreigeben(e.Schnittstelle);
            }
        }

        #region Meldungen

        /// <summary>
        /// Shows the given recording status in the status strip and makes the label visible on
        /// first use. Callable from any thread.
        /// </summary>
        private void AufzeichnungsStatusÄndern(string in_str_AufzeichnungsStatus)
        {
            MethodInvoker _mi = delegate
                                {
                                    if (tssl_AufzeichnungsStatus != null)
                                    {
                                        tssl_AufzeichnungsStatus.Text = in_str_AufzeichnungsStatus;
                                        if (!tssl_AufzeichnungsStatus.Visible)
                                        {
                                            tssl_AufzeichnungsStatus.Visible = true;
                                        }
                                    }
                                };
            if(InvokeRequired)
                BeginInvoke(_mi);
            else
                _mi();
        }



        #endregion

        #region Strg + Alt + F(x)

        private void TitelMitVersionSetzen()
        {
            try
            {
                string _str_Version = "";
                Assembly _Assembly = Assembly.GetEntryAssembly();
                Module[] _Module = _Assembly.GetModules();
                FileVersionInfo _FVI = FileVersionInfo.GetVersionInfo(_Module[0].FullyQualifiedName);
                Text = String.Concat(Lokalisierung.Properties.Resources.Labels_Datensammler, " V", _FVI.FileMajorPart, ".", _FVI.FileMinorPart);
                if (_FVI.FilePrivatePart > 0)
                {
                    Text += "RC" + _FVI.FileBuildPart.ToString() + "." + _FVI.FilePrivatePart.ToString();
                }

                // Only if this DLL exists in the system folder is its version shown in the message
                // box, together with the local corrected time.
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\EASYB32E.dll"))
                {
                    _FVI = FileVersionInfo.GetVersionInfo(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\EASYB32E.dll");
                    // Strips the calling assembly's directory from the DLL path; if the DLL lies
                    // elsewhere, the full path remains.
                    _str_Version = _str_Version + " " + _FVI.FileName.Replace(Path.GetDirectoryName(Assembly.GetCallingAssembly().GetName().CodeBase).Replace("file:\\", "") + "\\", "") + " V";
                    if (_FVI.FilePrivatePart > 0)
                    {
                        _str_Version = _str_Version + _FVI.FileMajorPart.ToString() + "." + _FVI.FileMinorPart.ToString() + _FVI.FileBuildPart.ToString() + " Beta " + _FVI.FilePrivatePart.ToString();
                    }
                    else
                    {
                        _str_Version = _str_Version + _FVI.FileMajorPart.ToString() + "." + _FVI.FileMinorPart.ToString() + _FVI.FileBuildPart.ToString();
                    }
                    StatusUndMeldungsTextAnzeigen(String.Format("{0} {1}", KorrigierteUniverselleUhrzeit.ToLocalTime(), _str_Version));
                }
            }
            catch (Exception e)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Prepends a line to the message box, newest first. The work is posted to the UI thread,
        /// so callers on any thread return at once.
        /// </summary>
        private void StatusUndMeldungsTextAnzeigen(string in_str_StatusUndMeldungsText)
        {
            MethodInvoker _mi = delegate
                                {
                                    // Null texts and texts shorter than four characters are
                                    // dropped without notice.
                                    if (in_str_StatusUndMeldungsText != null && in_str_StatusUndMeldungsText.Length >= 4)
                                    {
                                        lock (richTextBox1)
                                        {
                                            try
                                            {
                                                short _i = 0;
                                                // Keeps the box at about 200 lines by trimming from
                                                // the end, where the oldest lines sit because new
                                                // text is always put in front.
                                                while (richTextBox1.Lines.Length > 200)
                                                {
                                                    _i++;
                                                    // Removes the oldest line; the Clear below ends the
                                                    // loop once the counter passes 10.
                                                    richTextBox1.Text = richTextBox1.Text.Substring(0, richTextBox1.Text.LastIndexOf('\n'));
                                                    if (_i > 10)
                                                    {
                                                        richTextBox1.Clear();
                                                    }
                                                }
                                                richTextBox1.Text = in_str_StatusUndMeldungsText + Environment.NewLine + richTextBox1.Text;
                                            }
                                            catch
                                            {
                                                // If rebuilding the text fails, the box is reset to
                                                // show only the new message.
                                                richTextBox1.Clear();
                                                richTextBox1.Text = in_str_StatusUndMeldungsText;
                                            }
                                        }
                                    }
                                };
            // Nothing is posted once the form is disposed or disposing, since BeginInvoke needs a
            // live window handle.
            if (!IsDisposed && !Disposing && richTextBox1 != null)
            {
                BeginInvoke(_mi);
            }
        }

        #endregion

        private void priv_KeyDown(object sender, KeyEventArgs e)
        {
            // Hidden shortcuts react only to Ctrl and Alt held together. F2 and F3 switch on extra
            // network or interface logging, and F4 enables the computer-clicked handler of the
            // tree. Each one confirms itself in the message box.
            if (e.Control && e.Alt)
            {
                if (e.KeyCode == Keys.F2)
                {
                    priv_b_NetzwerkLoggingAktiviert = true;
                    StatusUndMeldungsTextAnzeigen(string.Format("{0}: {1} {2}", Lokalisierung.Properties.Resources.Labels_Netzwerk, Lokalisierung.Properties.Resources.Labels_Info, Lokalisierung.Properties.Resources.Labels_Anzeigen));
                }
                if (e.KeyCode == Keys.F3)
                {
                    priv_b_FunktionsLoggingAktiviert = true;
                    StatusUndMeldungsTextAnzeigen(string.Format("{0}: {1} {2}", Lokalisierung.Properties.Resources.Labels_Schnittstelle, Lokalisierung.Properties.Resources.Labels_Info, Lokalisierung.Properties.Resources.Labels_Anzeigen));
                }
                if (e.KeyCode == Keys.F4)
                {
                    if (uc_BaumStruktur1 != null)
                    {
                        // Removing before adding keeps exactly one subscription, even when
                        // Ctrl+Alt+F4 is pressed repeatedly.
                        uc_BaumStruktur1.evh_ComputerAngeklickt -= new ComputerAngeklicktEventHandler(uc_BaumStruktur1_evh_ComputerAngeklickt);
                        uc_BaumStruktur1.evh_ComputerAngeklickt += new ComputerAngeklicktEventHandler(uc_BaumStruktur1_evh_ComputerAngeklickt);

                        StatusUndMeldungsTextAnzeigen(string.Format("{0}: {1} {2}", Lokalisierung.Properties.Resources.Labels_Schnittstelle, Lokalisierung.Properties.Resources.Labels_Einstellungen, Lokalisierung.Properties.Resources.Labels_Freigeben));
                    }
                }
            }
        }




    }
}
