/*
 * Polls measurement channels and drives switching outputs for the entry in priv_ComputerListe
 * whose MACAdresse equals this instance's MACAdresse, serving each of its interfaces through the
 * first plugin in KommunikationsPlugins with the same SchnittstellenName.
 * ÜberwachungsThreadStarten asks once for a value from every channel enabled for recording, then
 * starts a background thread running thfKanäleÜberwachen. That loop repeats while
 * priv_b_AufzeichnungStarten is true, so the flag must already be set before the start, otherwise
 * the thread exits at once. Each pass requests channels whose cycle time has elapsed and sends
 * setpoints for outputs whose function changed state. ÜberwachungsThreadStoppen clears the flag
 * and waits for the thread. The database menu handler authenticates a user, asks for the server
 * address, connects on a separate thread and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DatenbankVerbindungShared;
using FehlerBerichtErstattung;
using KanalBeschreibung;
using KommunikationShared;
using Lokalisierung.Properties;
using NetzwerkVerbindungShared;
using SchaltFunktionShared;
using SplashScreen;
using uiModulBaumStruktur;
using WerteTypen;
using f_PasswortEingabeFeld;
using uiModul_GUI_Konfiguration;

namespace netLog
{
    /// <summary>
    ///     Programm Datensammler
    /// </summary>
    public partial class f_netLog : Form
    {
        /// <summary>
        ///     Thread Kanäle Überwachen
        /// </summary>
        private void ÜberwachungsThreadStarten()
        {
            // This first pass asks every channel marked for recording once, independent of its
            // cycle timer, before the timed loop starts.
            try
            {
                // Immer erst Anfragen
                for (short i16_ComputerZähler = 0;
                    i16_ComputerZähler < priv_ComputerListe.Count;
                    i16_ComputerZähler++)
                    if (priv_ComputerListe[i16_ComputerZähler].MACAdresse == MACAdresse)
                    {
                        // Only interfaces of the computer matching MACAdresse are visited here.
                        for (short i16_SchnittstellenZähler = 0;
                            i16_SchnittstellenZähler < priv_ComputerListe[i16_ComputerZähler].Schnittstellen.Count;
                            i16_SchnittstellenZähler++)
                        {
                            iKommunikation oPlugin = null;
                            // Linear search: if several plugins share the name, the first wins; if
                            // none matches, oPlugin stays null and the whole interface is skipped.
                            for (short i16_PluginZähler = 0;
                                i16_PluginZähler < KommunikationsPlugins.Count;
                                i16_PluginZähler++)
                            {
                                if (KommunikationsPlugins[i16_PluginZähler].SchnittstellenName ==
                                    priv_ComputerListe[i16_ComputerZähler].Schnittstellen[i16_SchnittstellenZähler]
                                        .SchnittstellenName)
                                {
                                    oPlugin = KommunikationsPlugins[i16_PluginZähler];
                                    // Sleep(0) gives the rest of the time slice to other ready
                                    // threads before the search is left.
                                    Thread.Sleep(0);
                                    break;
                                }
                            }
                            if (oPlugin != null)
                            {
                                for (short i16_ModulZähler = 0;
                                    i16_ModulZähler <
                                    priv_ComputerListe[i16_ComputerZähler].Schnittstellen[i16_SchnittstellenZähler]
                                        .Module.Count;
                                    i16_ModulZähler++)
                                {
                                    for (short
                                        i16_KanalZähler = 0;
                                        i16_KanalZähler <
                                        priv_ComputerListe[i16_ComputerZähler].Schnittstellen[i16_SchnittstellenZähler]
                                            .Module[i16_ModulZähler].Kanäle
                                            .Count;
                                        i16_KanalZähler++)
                                    {
                                        // The channel is reached through the nesting computer,
                                        // interface, module and channel list.
                                        KanalBeschreibung.KanalBeschreibung.Kanal oKanal =
                                            priv_ComputerListe[i16_ComputerZähler].Schnittstellen[
                                                i16_SchnittstellenZähler].Module[i16_ModulZähler].Kanäle[
                                                i16_KanalZähler];
                                        // VerwendeKanalInAufzeichnung is nullable and null counts
                                        // as not recorded, so only channels explicitly set to true
                                        // are asked. If SerienNummer has no value, Value throws
                                        // and the catch below ends the method before the thread is
                                        // created.
                                        if (oKanal != null)
                                            if (oKanal.VerwendeKanalInAufzeichnung != null)
                                                if ((bool) oKanal.VerwendeKanalInAufzeichnung)
                                                    oPlugin.WertAnfordern(oKanal.SerienNummer.Value,
                                                        oKanal.KanalNummer, WerteTypen.WerteTyp.Unbekannt, null);
                                    }
                                }
                            }
                        }
                    }
                // An existing Thread object is reused; ÜberwachungsThreadStoppen sets the field to
                // null, so a new one is built after a stop.
                if (thKanäleÜberwachen == null)
                    thKanäleÜberwachen = new Thread(thfKanäleÜberwachen);

                // As a background thread it does not keep the process running after the main form
                // has closed.
                thKanäleÜberwachen.IsBackground = true;
                thKanäleÜberwachen.Priority = ThreadPriority.AboveNormal;
                // Once started, the thread exits immediately and logs its end if
                // priv_b_AufzeichnungStarten is false at this point.
                thKanäleÜberwachen.Start();
            }
            catch (Exception Ex)
            {
                // Any exception in the request pass or the thread setup is reported here, and the
                // method returns without writing the success entry below.
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null,
                    GetType(), MethodInfo.GetCurrentMethod(), Ex);
                return;
            }

            // Reached only when the first pass and the start both finished without an exception.
            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(
                "Kanal Überwachungs Thread gestartet", GetType(), MethodInfo.GetCurrentMethod(),

                EventLogEntryType.SuccessAudit);
        }

        /// <summary>
        ///     Thread für Kanalüberwachung Stoppen
        /// </summary>
        private void ÜberwachungsThreadStoppen()
        {
            // Clearing this flag is the only stop signal: the loop tests it at the top of each
            // pass, so the thread first finishes its current pass and its 250 ms pause.
            priv_b_AufzeichnungStarten = false;
            if (thKanäleÜberwachen != null)
            {
                // Waits at most 5000 ms for the loop to end on its own.
                thKanäleÜberwachen.Join(5000);
                if (thKanäleÜberwachen.IsAlive)
                {
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(
                        "Kanal Überwachungs Thread nach 5 Sekunden nicht beendet", GetType(),
                        MethodInfo.GetCurrentMethod(),
                        EventLogEntryType.FailureAudit);

                    // If the thread is still running after the timeout, a failure entry is written
                    // before it is aborted.
                    thKanäleÜberwachen.Abort();
                }
            }
            // Reset to null so the next start creates a new Thread object.
            thKanäleÜberwachen = null;

            // The end entry is written in all cases, also after an abort or when no thread
            // existed.
            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(
                "Kanal Überwachungs Thread beendet", GetType(), MethodInfo.GetCurrentMethod(),
                EventLogEntryType.SuccessAudit);
        }

        /// <summary>
        ///     Kanäle Werte Überwachungsthread (abfragen)
        /// </summary>
        private void thfKanäleÜberwachen()
        {
            // The flag is read once per pass; a change made during a pass takes effect only at the
            // next check.
            while (priv_b_AufzeichnungStarten)
            {
                // The try is inside the loop, so an exception in one pass is reported and the next
                // pass still runs after the pause.
                try
                {
                    for (short i16_ComputerZähler = 0;
                        i16_ComputerZähler < priv_ComputerListe.Count;
                        i16_ComputerZähler++)
                        if (priv_ComputerListe[i16_ComputerZähler].MACAdresse == MACAdresse)
                        {
                            for (short i16_SchnittstellenZähler = 0;
                                i16_SchnittstellenZähler <
                                priv_ComputerListe[i16_ComputerZähler].Schnittstellen.Count;
                                i16_SchnittstellenZähler++)
                            {
                                iKommunikation oPlugin = null;
                                // Same plugin lookup as in the first pass, without the yield.
                                for (short i16_PluginZähler = 0;
                                    i16_PluginZähler < KommunikationsPlugins.Count;
                                    i16_PluginZähler++)
                                {
                                    if (KommunikationsPlugins[i16_PluginZähler].SchnittstellenName ==
                                        priv_ComputerListe[i16_ComputerZähler].Schnittstellen[i16_SchnittstellenZähler]
                                            .SchnittstellenName)
                                    {
                                        oPlugin = KommunikationsPlugins[i16_PluginZähler];
                                        break;
                                    }
                                }
                                if (oPlugin != null)
                                {
                                    #region Abfrage Messkanäle

                                    // Measurement channels are checked once per pass, so a channel
                                    // is asked no sooner than the next pass after its cycle time
                                    // expired, and the 250 ms pause limits how quickly that
                                    // happens.
                                    for (short i16_ModulZähler = 0;
                                        i16_ModulZähler <
                                        priv_ComputerListe[i16_ComputerZähler].Schnittstellen[i16_SchnittstellenZähler]
                                            .Module.Count;
                                        i16_ModulZähler++)
                                    {
                                        for (short
                                            i16_KanalZähler = 0;
                                            i16_KanalZähler <
                                            priv_ComputerListe[i16_ComputerZähler].Schnittstellen[
                                                i16_SchnittstellenZähler].Module[i16_ModulZähler].Kanäle.Count;
                                            i16_KanalZähler++)
                                        {
                                            KanalBeschreibung.KanalBeschreibung.Kanal oKanal =
                                                priv_ComputerListe[i16_ComputerZähler].Schnittstellen[
                                                    i16_SchnittstellenZähler].Module[i16_ModulZähler].Kanäle[
                                                    i16_KanalZähler];
                                            // Unlike the first pass, VerwendeKanalInAufzeichnung
                                            // is not checked here: every non-null channel whose
                                            // cycle time has expired is asked.
                                            if (oKanal != null)
                                                // Zyklus Zeit abgelaufen?
                                                if (oKanal.ZyklusZeitAbgelaufen)
                                                {
                                                    oPlugin.WertAnfordern(oKanal.SerienNummer.Value, oKanal.KanalNummer,
                                                        WerteTyp.Unbekannt, null);

                                                    // The timer is reset on the same object as oKanal,
                                                    // right after the request, so it starts counting
                                                    // again from this pass.
                                                    priv_ComputerListe[i16_ComputerZähler].Schnittstellen[
                                                        i16_SchnittstellenZähler].Module[i16_ModulZähler].Kanäle[
                                                        i16_KanalZähler].ZyklusZeitTimerZurücksetzen();
                                                }
                                        }
                                    }

                                    #endregion

                                    #region Abfrage SchaltAusgänge / Sollwerte

                                    // Switching modules are handled on the same interface and
                                    // plugin as the measurement channels.
                                    for (short
                                        i16_SchaltModulZähler = 0;
                                        i16_SchaltModulZähler <
                                        priv_ComputerListe[i16_ComputerZähler].Schnittstellen[i16_SchnittstellenZähler]
                                            .SchaltModule.Count;
                                        i16_SchaltModulZähler++)
                                    {
                                        KanalBeschreibung.KanalBeschreibung.SchaltModul oSchaltModul =
                                            priv_ComputerListe[i16_ComputerZähler].Schnittstellen[
                                                i16_SchnittstellenZähler].SchaltModule[i16_SchaltModulZähler];
                                        if (oSchaltModul != null)
                                            for (short
                                                i16_SchaltkanalZähler = 0;
                                                i16_SchaltkanalZähler < oSchaltModul.SchaltAusgänge.Count;
                                                i16_SchaltkanalZähler++)
                                            {
                                                // The as-cast gives null for an output with no
                                                // assigned function or one that is not an
                                                // iSchaltFunktion, and such outputs are skipped.
                                                iSchaltFunktion oSchaltFunktion =
                                                    oSchaltModul.SchaltAusgänge[i16_SchaltkanalZähler]
                                                        .ZugewieseneSchaltFunktion as iSchaltFunktion;
                                                if (oSchaltFunktion != null)
                                                {
                                                    double dReal = 0;
                                                    // FunktionAuswerten writes the value to send into
                                                    // dReal; the 0 set before is overwritten through the
                                                    // out parameter.
                                                    oSchaltFunktion.FunktionAuswerten(out dReal);
                                                    // A value is sent only when the function reports a
                                                    // changed state, so unchanged outputs cause no
                                                    // traffic on each 250 ms pass.
                                                    if (oSchaltFunktion.KanalZustandHatSichGeändert())
                                                    {
                                                        // The position of the output in SchaltAusgänge is
                                                        // passed as the output number, together with the
                                                        // module's serial number.
                                                        oPlugin.SchaltAusgangSetzen(oSchaltModul.SerienNummer.Value,
                                                            i16_SchaltkanalZähler,
                                                            WerteTyp.SchaltAusgangDigitalSollWert,
                                                            dReal);
                                                    }
                                                }
                                            }
                                    }

                                    #endregion
                                }
                            }
                        }
                }
                catch (Exception Ex)
                {
                    // The exception is reported and the loop goes on with the next pass.
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null,
                        GetType(), MethodInfo.GetCurrentMethod(), Ex);
                }
                finally
                {
                    // The pause is in finally, so it also happens after an exception and a pass
                    // that keeps failing repeats only every 250 ms.
                    Thread.Sleep(250);
                }
            }


            // Written once the loop has seen the cleared flag and ended.
            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen("Kanal Überwachung beendet", GetType(),
                MethodInfo.GetCurrentMethod(), EventLogEntryType.SuccessAudit);
        }


        #region FormEvents

        /// <summary>
        /// Menu handler that lets an authenticated user choose a new database server; the
        /// connection is made asynchronously, and the form closes after the address dialog.
        /// </summary>
        private void tsmi_DatenbankÄndern_Click(object sender, EventArgs e)
        {
            #region Datensammler nur einmal verwenden

            // While recording runs, the database cannot be changed; the handler shows a message
            // and returns.
            if (priv_b_AufzeichnungStarten)
            {
                MessageBox.Show(Resources.MeldungsTexte_ProgrammWirdNichtBeendetDaEineAufzeichnungLäuft, Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            #endregion

            var sTitel = string.Format(Resources.MeldungsTexte_AuthentifizierenAn, Resources.Labels_Datensammler);

            var oPasswordForm = new Form1();
            oPasswordForm.BeschreibungsText = string.Format(
                Resources.MeldungsTexte_PasswortUndBenutzerNamenFürXEingeben, Resources.Labels_Datensammler);
            oPasswordForm.Text = sTitel;
            // Cancelling the password dialog ends the handler without any change.
            if (oPasswordForm.ShowDialog() == DialogResult.OK)
            {
                Authentifizierung oDatenbankZugang = oPasswordForm.Authentifizierung;

                bool bDarfEinstellungenVerändern;
                bool bDarfAufzeichnungVerändern;
                bool bDarfInitialisieren;


                // Datenbank benutzern testen, ob diese aktiv ist
                var iResult = Datenbank_AuthentifizierungPrüfen(oDatenbankZugang,
                    out bDarfEinstellungenVerändern,
                    out bDarfAufzeichnungVerändern,
                    out bDarfInitialisieren);
                // A negative result means authentication failed, and the permission flags are then
                // not used.
                if (iResult < 0)
                {
                    var sInformation =
                        string.Format(
                            Resources.MeldungsTexte_AuthentifizierenFehlgeschlagen,
                            Resources.Labels_Datensammler);

                    // Code -666 shows the message that the user does not exist, -333 shows wrong
                    // password or missing user, and any other negative value shows the message
                    // that the user is a machine account.
                    switch (iResult)
                    {
                        case -666:
                            MessageBox.Show(
                                string.Format(Resources.MeldungsTexte_BenutzerXExistiertNicht,
                                    oDatenbankZugang.BenutzerName), sInformation,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                        case -333:
                            MessageBox.Show(
                                string.Format(Resources.MeldungsTexte_FalschesPasswortOderFehlenderBenutzerX,
                                    oDatenbankZugang.BenutzerName), sInformation,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                        default:
                            MessageBox.Show(
                                string.Format(Resources.MeldungsTexte_BenutzerXIstEinMaschinenZugang,
                                    oDatenbankZugang.BenutzerName), sInformation, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            break;
                    }
                    return;
                }

                // This holds when at least one of the access flags is true. It is false when none
                // is set, and then nothing happens at all.
                if (bDarfEinstellungenVerändern || bDarfInitialisieren || bDarfAufzeichnungVerändern)
                {
                    var oDatenbankVerbindungHerstellen = new f_DatenbankVerbindungHerstellen();

                    // default IP 127.0.0.1 port 5432
                    {
                        oDatenbankVerbindungHerstellen.Sprache = Sprache;
                        oDatenbankVerbindungHerstellen.IPAdresse = IPAddress.Loopback;
                        // Loopback and 5432 are only prefilled; the user can change both in the
                        // dialog.
                        oDatenbankVerbindungHerstellen.PortNummer = 5432;

                        var sBeschreibung =
                            string.Format("{0}{1}{2}", Resources.MeldungsTexte_VerbindungZurDatenbankHerstellen,
                                Environment.NewLine,
                                Resources.MeldungsTexte_IPAdresseLokalhostInformation);

                        oDatenbankVerbindungHerstellen.BeschreibungsText = sBeschreibung;
                        // TopMost keeps the address dialog in front of the main form.
                        oDatenbankVerbindungHerstellen.TopMost = true;
                        if (
                            oDatenbankVerbindungHerstellen.ShowDialog() ==
                            DialogResult.OK)
                        {
                            Exception Ex;
                            // A connection is tried only when the ping succeeds and returns no
                            // exception; if it fails, nothing is connected but the form is still
                            // closed below.
                            if (NetzwerkInformationen.Ping(
                                oDatenbankVerbindungHerstellen.IPAdresse.ToString(), out Ex))
                                if (Ex == null)
                                {
                                    // The connection attempt runs in this delegate so that the
                                    // dialog thread is not blocked by it.
                                    var VerbindungAufbauen = new MethodInvoker(delegate
                                    {
                                        try
                                        {
                                            if (Initialisierung_DatenbankVerbindungAufbauen(
                                                oDatenbankVerbindungHerstellen.IPAdresse,
                                                oDatenbankVerbindungHerstellen.PortNummer) == DatenBankStatus.Success)
                                            {
                                                // The status update is handed to the UI thread,
                                                // because it changes tssl_StatusText.
                                                var oMet = new MethodInvoker(delegate
                                                {
                                                    tssl_StatusText.Text = string.Format("{0} {1}",
                                                        Resources.Labels_DatenbankVerbindung,
                                                        Resources.Labels_OK);
                                                    if (tssl_StatusText.Visible == false)
                                                        tssl_StatusText.Visible = true;
                                                });
                                                // BeginInvoke on the form posts the status update to
                                                // the UI thread and does not wait for it.
                                                BeginInvoke(oMet);

                                                // Address and port are stored only after a
                                                // successful connection, so a failed attempt leaves
                                                // the previous values in place.
                                                priv_IPAdresseDerDatenbank = oDatenbankVerbindungHerstellen.IPAdresse;
                                                priv_PortNummerDerDatenbank = oDatenbankVerbindungHerstellen.PortNummer;
                                            }
                                        }
                                        catch (Exception oEx)
                                        {
                                            // Exceptions on the background thread are reported
                                            // here, because nothing waits for the delegate's
                                            // result.
                                            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null,
                                                GetType(), MethodInfo.GetCurrentMethod(),
                                                oEx);
                                        }
                                    });
                                    // BeginInvoke on the delegate runs it asynchronously on a
                                    // thread-pool thread, with no callback and no state.
                                    VerbindungAufbauen.BeginInvoke(null, null);
                                }
                            // Close runs right after the asynchronous attempt is queued, without
                            // waiting for its result.
                            Close();
                        }
                        else
                        {
                            // Cancelling the address dialog closes the form as well.
                            Close();
                        }
                    }
                }
            }
        }

        #endregion

        #region sonst. Felder und Eigenschaften

        /// <summary>
        ///     Geladene Assemblies
        /// </summary>
        public static Queue<string> AssemblyLoaded = new Queue<string>();

        #endregion
    }
}
