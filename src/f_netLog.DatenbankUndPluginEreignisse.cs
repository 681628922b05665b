using System;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

using KanalBeschreibung;
using KommunikationShared;
using DatenbankVerbindungShared;
using NetzwerkVerbindungShared;
using Serialisierung;
using uiModulBaumStruktur;

namespace netLog
{
    public partial class f_netLog
    {
        #region Datenbank

        /// <summary>
        /// Verbindet das erste Datenbank-Plugin mit dem Server; es legt fehlende Tabellen an.
        /// Ohne Verbindung wird das Programm mit einer Meldung beendet.
        /// </summary>
        private DatenBankStatus Initialisierung_DatenbankVerbindungAufbauen(IPAddress in_IPAdresse, int in_i32_PortNummer)
        {
            // Starts as a failure so that an exception thrown by the plugin is treated like a
            // refused connection.
            DatenBankStatus _Status = DatenBankStatus.EsKonnteKeineVerbindungZurDatenbankHergestelltWerden;
            try
            {
                lock (privObjLock)
                {
                    _Status = DatenbankPlugins[0].VerbindungHerstellen(in_IPAdresse, in_i32_PortNummer);
                }
            }
            catch (Exception Ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), Ex);
            }
            if (_Status == DatenBankStatus.DatenbankVerbindungOK)
                priv_b_DatenbankVerbindungHergestellt = true;
            else
                KeineDatenbankVerbindungProgrammBeenden(DatenBankStatus.EsKonnteKeineVerbindungZurDatenbankHergestelltWerden);
            return _Status;
        }

        /// <summary>
        /// Prüft Benutzer und Passwort gegen die Benutzertabelle: ≥0 Benutzer-ID, −666 unbekannter
        /// Benutzer, −333 falsches Passwort, andere negative Werte ein Maschinenzugang.
        /// </summary>
        private long Datenbank_AuthentifizierungPrüfen(Authentifizierung in_Authentifizierung, out bool out_b_DarfEinstellungenVerändern, out bool out_b_DarfAufzeichnungVerändern, out bool out_b_DarfInitialisieren)
        {
            // The out flags must be set before the try, because the catch path returns without the
            // plugin assigning them. On any failure all rights stay false.
            out_b_DarfEinstellungenVerändern = out_b_DarfAufzeichnungVerändern = out_b_DarfInitialisieren = false;
            try
            {
                lock (privObjLock)
                {
                    return DatenbankPlugins[0].AuthentifizierungPrüfen(in_Authentifizierung.BenutzerName, in_Authentifizierung.Passwort, out out_b_DarfEinstellungenVerändern, out out_b_DarfAufzeichnungVerändern, out out_b_DarfInitialisieren);
                }
            }
            catch (Exception Ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), Ex);
                // An exception is answered like a wrong password, so the caller grants no access
                // and no rights.
                return -333;
            }
        }

        private void Datenbank_KanalTabelleAnlegen(Guid in_GUID, Authentifizierung in_Authentifizierung)
        {
            DatenbankAufrufen(MethodBase.GetCurrentMethod(), delegate { DatenbankPlugins[0].KanalTabelleAnlegen(in_GUID); });
        }

        private void Datenbank_KanalTabelleAnlegen(decimal in_SerienNummer, short in_KanalNummer, Authentifizierung in_Authentifizierung)
        {
            DatenbankAufrufen(MethodBase.GetCurrentMethod(), delegate { DatenbankPlugins[0].KanalTabelleAnlegen(in_SerienNummer, in_KanalNummer); });
        }

        private void Datenbank_NeuenMesswertSchreiben(Guid in_GUID, long in_FehlerCode, long in_StatusCode, DateTime in_Zeitpunkt, object in_Wert, string in_str_MACAdresse, Authentifizierung in_Authentifizierung)
        {
            DatenbankAufrufen(MethodBase.GetCurrentMethod(), delegate { DatenbankPlugins[0].NeuenMesswertSchreiben(in_GUID, in_FehlerCode, in_StatusCode, in_Zeitpunkt, WertAlsDouble(in_Wert), in_str_MACAdresse); });
        }

        private void Datenbank_NeuenMesswertSchreiben(decimal in_SerienNummer, short in_KanalNummer, long in_FehlerCode, long in_StatusCode, DateTime in_Zeitpunkt, object in_Wert, string in_str_MACAdresse, Authentifizierung in_Authentifizierung)
        {
            DatenbankAufrufen(MethodBase.GetCurrentMethod(), delegate { DatenbankPlugins[0].NeuenMesswertSchreiben(in_SerienNummer, in_KanalNummer, in_FehlerCode, in_StatusCode, in_Zeitpunkt, WertAlsDouble(in_Wert), in_str_MACAdresse); });
        }

        /// <summary>Ruft das Datenbank-Plugin unter privObjLock auf; ein Fehler wird berichtet, nicht weitergegeben.</summary>
        private void DatenbankAufrufen(MethodBase in_Methode, MethodInvoker in_Aufruf)
        {
            // Every plugin call runs under privObjLock, so database writes never overlap with each
            // other or with the tree updates made under the same lock. The caller passes its own
            // MethodBase so the report names the calling method rather than this helper.
            try
            {
                lock (privObjLock)
                {
                    in_Aufruf();
                }
            }
            catch (Exception Ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), in_Methode, Ex);
            }
        }

        private static double? WertAlsDouble(object in_Wert)
        {
            // A null value stays null and is written as an empty measurement. Anything else must
            // be convertible to double.
            return in_Wert == null ? (double?)null : Convert.ToDouble(in_Wert);
        }

        private void Datenbank_NeuenZustandSchreiben(decimal in_SerienNummer, short in_KanalNummer, long in_FehlerCode, long in_StatusCode, DateTime in_Zeitpunkt)
        {
            DatenbankAufrufen(MethodBase.GetCurrentMethod(), delegate { DatenbankPlugins[0].NeuenZustandSchreiben(in_SerienNummer, in_KanalNummer, in_FehlerCode, in_StatusCode, in_Zeitpunkt); });
        }

        private void Datenbank_ModulEigenschaftenÄndern(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal, Authentifizierung in_Authentifizierung)
        {
            // The time stamp is KorrigierteUniverselleUhrzeit, read when the delegate runs.
            // KanalKonfigurationÄndern instead uses the time the caller passes.
            DatenbankAufrufen(MethodBase.GetCurrentMethod(), delegate { DatenbankPlugins[0].ModulEigenschaftenSpeichern(in_Kanal, KorrigierteUniverselleUhrzeit); });
        }

        private void Datenbank_KanalKonfigurationÄndern(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal, DateTime in_Zeitpunkt, Authentifizierung in_Authentifizierung)
        {
            DatenbankAufrufen(MethodBase.GetCurrentMethod(), delegate { DatenbankPlugins[0].KanalKonfigurationSpeichern(in_Kanal, in_Zeitpunkt); });
        }

        #endregion Datenbank

        #region Plugin Events

        /// <summary>
        /// Nimmt eine gefundene Schnittstelle in diesen Computer, den Baum und die Clients auf.
        /// Wenn jedes auflistende Plugin fertig ist, werden die Schnittstellen geöffnet und ihre
        /// Module gesucht.
        /// </summary>
        private void _Plugin_evh_SchnittstelleGefunden(object sender, SchnittstelleGefundenEventArgs e)
        {
            try
            {
                bool _b_AlleGemeldet = false;
                lock (privObjLock)
                {
                    if (e.Schnittstelle != null)
                    {
                        KanalBeschreibung.KanalBeschreibung.Schnittstelle _Schnittstelle = null;
                        // Only the entry for this computer's own MACAdresse is searched. If the
                        // list has no such entry, nothing is added, shown or sent, but the
                        // finished count below still counts down.
                        foreach (KanalBeschreibung.KanalBeschreibung.Computer _Computer in priv_ComputerListe)
                        {
                            if (_Computer.MACAdresse != MACAdresse)
                                continue;
                            foreach (KanalBeschreibung.KanalBeschreibung.Schnittstelle _Vorhandene in _Computer.Schnittstellen)
                                if (_Vorhandene.SchnittstellenName == e.Schnittstelle.SchnittstellenName)
                                    _Schnittstelle = _Vorhandene;
                            // An interface already known by name is reused, so a second plugin
                            // reporting the same name adds no duplicate.
                            if (_Schnittstelle == null)
                            {
                                _Schnittstelle = e.Schnittstelle;
                                _Computer.Schnittstellen.Add(_Schnittstelle);
                            }
                        }
                        if (_Schnittstelle != null)
                        {
                            // Records each reporting plugin type once, so an interface can list
                            // several plugins that may serve it.
                            if (!_Schnittstelle.GültigePlugins.Contains(sender.GetType()))
                                _Schnittstelle.GültigePlugins.Add(sender.GetType());
                            uc_BaumStruktur1.SchnittstelleÄndern(MACAdresse, _Schnittstelle);
                            NetzwerkObjekt _NetzwerkObjekt = new NetzwerkObjekt(new Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                                NetzwerkKommandos.SchnittstelleGefunden, _Schnittstelle);
                            NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(ByteArray.AusObjektErzeugen(_NetzwerkObjekt));
                        }
                    }
                    // The count only goes down while it is above zero, so extra "search finished"
                    // reports cannot make it negative. Only the report that brings it to zero
                    // starts the module search.
                    if (e.SucheBeendet && priv_i32_AnzahlDerPluginsDieNachSchnittstellenSuchen > 0)
                        _b_AlleGemeldet = --priv_i32_AnzahlDerPluginsDieNachSchnittstellenSuchen == 0;
                }
                // Runs after privObjLock is released and at most once for each time the count
                // reaches zero.
                if (_b_AlleGemeldet)
                    SystemeEinlesenUndVorhandeneModuleSuchen(true);
            }
            catch (Exception Ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), Ex);
            }
        }

        /// <summary>Die Schnittstelle, die ein Plugin-Ereignis mit MAC-Adresse und Namen meint, oder null.</summary>
        private KanalBeschreibung.KanalBeschreibung.Schnittstelle SchnittstelleSuchen(string in_str_MACAdresse, string in_str_SchnittstellenName)
        {
            foreach (KanalBeschreibung.KanalBeschreibung.Computer _Computer in priv_ComputerListe)
                if (_Computer.MACAdresse == in_str_MACAdresse)
                    foreach (KanalBeschreibung.KanalBeschreibung.Schnittstelle _Schnittstelle in _Computer.Schnittstellen)
                        if (_Schnittstelle.SchnittstellenName == in_str_SchnittstellenName)
                            return _Schnittstelle;
            return null;
        }

        private void _Plugin_evh_SchnittstellenStatusGeändert(object sender, SchnittstellenStatusGeändertEventArgs e)
        {
            try
            {
                KanalBeschreibung.KanalBeschreibung.Schnittstelle _Schnittstelle = SchnittstelleSuchen(e.EindeutigeComputerIdentifikation, e.EindeutigeSchnittstellenIdentifikation);
                // Events for an interface not in priv_ComputerListe are dropped without notifying
                // clients.
                if (_Schnittstelle == null)
                    return;
                _Schnittstelle.SchnittstellenStatus = e.Status;
                uc_BaumStruktur1.SchnittstellenStatusÄndern(e.EindeutigeComputerIdentifikation, e.EindeutigeSchnittstellenIdentifikation, e.Status);
                NetzwerkObjekt _NetzwerkObjekt = new NetzwerkObjekt(new Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                    NetzwerkKommandos.SchnittstelleStatusGeändert, _Schnittstelle);
                NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(ByteArray.AusObjektErzeugen(_NetzwerkObjekt));
            }
            catch (Exception Ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), Ex);
            }
        }

        /// <summary>Nimmt ein gefundenes Modul in die Schnittstelle, den Baum und die Clients auf.</summary>
        private void _Plugin_evh_ModulGefunden(object sender, ModulGefundenEventArgs e)
        {
            try
            {
                KanalBeschreibung.KanalBeschreibung.Schnittstelle _Schnittstelle = SchnittstelleSuchen(e.EindeutigeComputerIdentifikation, e.EindeutigeSchnittstellenIdentifikation);
                if (_Schnittstelle == null)
                    return;
                // A null module or serial number 0 is not stored. The message below is still sent,
                // so clients get the progress value even then.
                if (e.Modul != null && e.Modul.SerienNummer != 0)
                {
                    lock (privObjLock)
                    {
                        // Modules are told apart by serial number only, and a repeated report
                        // keeps the first object.
                        if (!_Schnittstelle.Module.Exists(delegate(KanalBeschreibung.KanalBeschreibung.Modul _Modul) { return _Modul.SerienNummer == e.Modul.SerienNummer; }))
                            _Schnittstelle.Module.Add(e.Modul);
                    }
                    uc_BaumStruktur1.SchnittstelleÄndern(e.EindeutigeComputerIdentifikation, _Schnittstelle);
                }
                NetzwerkObjekt _NetzwerkObjekt = new NetzwerkObjekt(new Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                    NetzwerkKommandos.ModulGefunden, new object[] { e.Modul, e.EindeutigeSchnittstellenIdentifikation, e.Fortschritt });
                NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(ByteArray.AusObjektErzeugen(_NetzwerkObjekt));
            }
            catch (Exception Ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), Ex);
            }
        }

        /// <summary>
        /// Nimmt einen gefundenen Kanal in sein Modul auf, gibt ihm seine zuletzt gespeicherte
        /// Konfiguration, legt seine Tabelle an und zeigt ihn im Baum.
        /// </summary>
        private void _Plugin_evh_KanalGefunden(object sender, KanalGefundenEventArgs e)
        {
            try
            {
                KanalBeschreibung.KanalBeschreibung.Schnittstelle _Schnittstelle = SchnittstelleSuchen(e.EindeutigeComputerIdentifikation, e.EindeutigeSchnittstellenIdentifikation);
                // A channel without a serial number cannot be assigned to a module or a table and
                // is ignored.
                if (_Schnittstelle == null || e.Kanal == null || e.Kanal.SerienNummer == null)
                    return;
                decimal _SerienNummer = e.Kanal.SerienNummer.Value;
                lock (privObjLock)
                {
                    // A new channel is added only to the module with the same serial number. If
                    // none matches, it is not stored, but the saved configuration and its table
                    // are still handled below.
                    if (_Schnittstelle.KanalSuchen(_SerienNummer, e.Kanal.KanalNummer) == null)
                        foreach (KanalBeschreibung.KanalBeschreibung.Modul _Modul in _Schnittstelle.Module)
                            if (_Modul.SerienNummer == _SerienNummer)
                            {
                                _Modul.Kanäle.Add(e.Kanal);
                                break;
                            }
                    // The last saved configuration is applied even to a channel that was already
                    // known. This overwrites its current settings with the stored ones.
                    KanalBeschreibung.KanalBeschreibung.Kanal _Gespeichert = DatenbankPlugins[0].LetzteKanalKonfigurationLesen(_SerienNummer, e.Kanal.KanalNummer);
                    if (_Gespeichert != null)
                        _Schnittstelle.KanalEinstellungenÄndern(_Gespeichert);
                }
                // DatenbankAufrufen takes privObjLock itself. A failure here is reported and the
                // tree is still updated.
                Datenbank_KanalTabelleAnlegen(_SerienNummer, e.Kanal.KanalNummer, new Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()));
                uc_BaumStruktur1.SchnittstelleÄndern(e.EindeutigeComputerIdentifikation, _Schnittstelle);
            }
            catch (Exception Ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodBase.GetCurrentMethod(), Ex);
            }
        }

        #endregion Plugin Events

        private void uc_BaumStruktur1_evh_SchnittstelleFreigeben(object sender, SchnittstelleFreigebenEventArgs e)
        {
            // All four values must be present; otherwise the request is ignored without a message.
            if (e != null && e.IPAdresse != null && e.MACAdresse != null && e.Schnittstelle != null)
            {
                SystemFreigeben(e.Schnittstelle);
            }
        }
    }
}
