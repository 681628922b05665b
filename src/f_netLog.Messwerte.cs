/*
 * Handles each value that a communication plugin reports for the local computer. It finds the
 * matching interface and channel, stores the value and any changed channel settings, and checks
 * the channel's cycle time. It writes measurements and state changes to the database and sends
 * changed channels and switch-module values to the frontend through the first network plugin.
 * While recording is started, analog values and every 125th value also schedule
 * SchaltAusgangSetzen, which evaluates each assigned switching function on the UI thread and
 * passes the result to the communication plugin of the same interface. Warnings and errors go
 * through _Plugin_evh_MeldungAusgeben, which builds a localized text and also sends the message
 * over the network.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FehlerBerichtErstattung;
using KanalBeschreibung;
using KommunikationShared;
using Lokalisierung;
using MeldungsAusgabe;
using NetzwerkVerbindungShared;
using SchaltFunktionShared;
using Serialisierung;
using uiModulBaumStruktur;
using UserManagement;
using WerteTypen;
#endregion

namespace netLog
  {
  public partial class f_netLog : Form
    {
    #region Private Events

    #region _Plugin_evh_WertAngekommen

    /// <summary>
    /// Finds the channel through three levels: the computer entry whose MAC address matches the
    /// local computer, then the interface with the same name, then the channel with that serial and
    /// channel number. Once a channel is found and processed, a break leaves the interface loop, so
    /// the switch-module lookup below runs only when no channel matched. The computer loop still
    /// goes on over the rest of the list. Any exception is caught at the end and reported through
    /// FehlerBerichtErstattung.
    /// </summary>
    void _Plugin_evh_WertAngekommen(object sender, ÜbertragungEventArgs e)
      {
      // Posted with BeginInvoke, so the switch-channel update and SchaltAusgangSetzen(false) start
      // from the UI thread rather than from the plugin thread that raised the event.
      MethodInvoker SchaltAusgabeAktualisierenStarten = null;

      try
        {
        // While network functionality is off, every incoming value is ignored entirely, including
        // the value counter.
        if (priv_b_NetzwerkFunktionalität)
          {
          if (SchaltAusgabeAktualisierenStarten == null)
            {
            SchaltAusgabeAktualisierenStarten = delegate
            {
            SchaltKanäleUpdaten();
            SchaltAusgangSetzen(false);
            };
            }

          // Throttles the periodic switching-output refresh. For example, after 124 values the
          // counter stands at 124; the 125th value raises it to 125, resets it to 0 and posts the
          // delegate once.
          _i16_WerteZähler++;

          if (_i16_WerteZähler == 125)
            {
            _i16_WerteZähler = 0;
            try
              {
              // BeginInvoke needs a window handle, so values that arrive before the form's handle
              // exists do not schedule anything.
              if (IsHandleCreated)
                {
                BeginInvoke(SchaltAusgabeAktualisierenStarten);
                }
              }
            catch (Exception)
              {
              // Hat das Fenster vom Program ist gerade geschlossen werden, dann können Methodenaufrufe im BackgroundWorker
              // Probleme auslösen.
              }
            }

          // Holds at most one status line for the UI. Only the cycle-time warning below sets it,
          // and the switch-module branch clears it. It is shown after all loops only if it has at
          // least four characters.
          string Text = null;

          // Cast once so that the settings check after the switch can compare the incoming code
          // with OK and KeineMessungMöglich.
          Lokalisierung.Lokalisierung.FehlerMeldungen._enum MeldungsCode = (Lokalisierung.Lokalisierung.FehlerMeldungen._enum)e.FehlerCode;

          for (Int16 iComputer = 0; iComputer < priv_ComputerListe.Count; iComputer++)
            {
            if (priv_ComputerListe[iComputer].MACAdresse == Computer.MACAdresse)
              {
              for (Int16 iSchnittstelle = 0; iSchnittstelle < priv_ComputerListe[iComputer].Schnittstellen.Count; iSchnittstelle++)
                {
                if (priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchnittstellenName == e.SchnittstellenBezeichnung)
                  {
                  // Zeitpunkt evt. wegen Zeitdifferenz zwischen NTP und Rechneruhr reparieren
                  DateTime Zeitpunkt = AufZeitunterschiedKorrigieren(e.Zeitpunkt);

                  #region Suchen nach dem entsprechenden Kanal

                  // A null result means this interface has no channel with that serial and channel
                  // number, and the code then looks for a switch module with the serial number
                  // instead.
                  KanalBeschreibung.KanalBeschreibung.Kanal Kanal = priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].KanalSuchen(e.SerienNummer, e.KanalNummer);

                  #endregion

                  #region Kontrollieren ob dieser Kanal verwendet wird

                  if (Kanal != null)
                    {
                    // Set by the settings cases of the switch when the incoming value differs from
                    // the stored one. It later controls the database update of module properties
                    // and the network broadcast.
                    Boolean ÄnderungImAlarmBereich = false;
                    // The execution status code is stored only for error-free values, and before
                    // the type-specific value is set.
                    if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                      {
                      Kanal.WertSetzen(WerteTyp.AusführungsStatusCode, Zeitpunkt, e.StatusCode, e.FehlerCode, e.Lesen);
                      }

                    #region Werte entsprechend dem Wertetyp in Kanalbeschreibung setzen

                    // Analog measurements get the full path of cycle check, storage, database,
                    // switching and messages. Settings types only compare, set the change flag and
                    // store. Module identification types are ignored.
                    switch (e.WerteTyp)
                      {
                      case WerteTyp.AnalogerMesswert:
                        // The cycle check runs only for channels used in recording;
                        // GetValueOrDefault treats an unset flag as false.
                        if (Kanal.VerwendeKanalInAufzeichnung.GetValueOrDefault())
                          {
                          // zusätzlich kontrollieren ob die Zyklusdauer (Zyklusdauer + 125%) dieses Kanals
                          // eingehalten wird
                          TimeSpan ZeitIstwert = Kanal.ZyklusZeitTimerZurücksetzen();
                          // The result is the excess over the configured cycle. Example: with a 10
                          // s cycle and 25 s returned, the excess is 15 s, which is more than 12.5
                          // s and raises a warning. With 20 s returned, the excess of 10 s raises
                          // none.
                          ZeitIstwert -= Kanal.ZyklusZeit;

                          if (ZeitIstwert.TotalMilliseconds > (Kanal.ZyklusZeit.TotalMilliseconds * 1.25d))
                            {
                            // The channel and the excess TimeSpan are passed in this order,
                            // because the warning branch of _Plugin_evh_MeldungAusgeben reads
                            // Parameter[1] as a TimeSpan.
                            _Plugin_evh_MeldungAusgeben(this, new MeldungsAusgabe.MeldungenEventArgs(
                                (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.ZyklusdauerWurdeÜberschritten,
                                new object[] { Kanal, ZeitIstwert },
                                ArtDerMeldung.Warnung,
                                e.SchnittstellenBezeichnung));
                            // Uses the local time and shows the excess in seconds with two
                            // decimals, in the current culture's number format.
                            Text = String.Format("{0} Seriennummer {1} Zykluszeit überschritten um: {2:0.00}", Zeitpunkt.ToLocalTime(),
                                    Kanal.Identifikation, ZeitIstwert.TotalSeconds);
                            }
                          }

                        if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                          {
                          Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode, e.Lesen);

                          // The display decimal position is taken over only with an error-free
                          // value.
                          if (e.DezimalpunktPosition != null)
                            {
                            AnzeigeDezimalpunktPositionSetzen(ref Kanal, e.DezimalpunktPosition);
                            }
                          }
                        else
                          {
                          Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, null, e.FehlerCode, e.Lesen);
                          }

                        SchaltKanäleUpdaten(Kanal);

                        // In DatenbankSpeichern
                        if ((priv_b_AufzeichnungStarten &&
                            (Kanal.VerwendeKanalInAufzeichnung!=null)&&Kanal.VerwendeKanalInAufzeichnung.Value == true) ||
                            e.FehlerCode >= (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.Auswertung_Kanal_0)
                          {
                          // Written when recording is started and the channel is marked for
                          // recording, or, whatever the recording state, when the error code is at
                          // or beyond Auswertung_Kanal_0 in enum order.
                          Datenbank_NeuenMesswertSchreiben(e.SerienNummer, e.KanalNummer, e.FehlerCode, e.StatusCode, Zeitpunkt, e.Wert, this.MACAdresse,
                              new Authentifizierung("ServiceUser", "<service-password>"));
                          }
                        // Every analog value triggers a re-evaluation of the switching outputs.
                        // False means only changed outputs are sent, except on every 26th run.
                        SchaltAusgangSetzen(false);

                        // Änderung in der Gui anzeigen
                        if (Kanal.StatusCodeHatSichGeändert )
                          {
                          // zuerst das Setzen des Schaltausganges ausführen
                          if (Kanal.FehlerCode(e.WerteTyp) == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                            {
                            SchaltKanäleUpdaten(Kanal);
                            }
                        if (Kanal.VerwendeKanalInAufzeichnung!=null)
                          {
                          if (Kanal.VerwendeKanalInAufzeichnung.Value==true)
                            {
                            // The status event is raised only for channels marked for recording,
                            // with the interface name taken from the matched interface.
                            _Plugin_evh_StatusAusgeben(this, new MeldungsAusgabe.StatusEventArgs(e.StatusCode, new object[] { Kanal },
                                ArtDerMeldung.StatusInfo,
                                priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchnittstellenName));
                            }
                          }
                          }

                        // Änderung in der Gui anzeigen
                        if (Kanal.FehlerCodeGeändert(e.WerteTyp))
                          {
                          // zuerst das Setzen des Schaltausganges ausführen
                          SchaltKanäleUpdaten(Kanal);
                        if (Kanal.VerwendeKanalInAufzeichnung!=null)
                          {
                          if (Kanal.VerwendeKanalInAufzeichnung.Value==true)
                            {
                            // A changed error code becomes a message of kind Fehler, again only
                            // for channels marked for recording.
                            _Plugin_evh_MeldungAusgeben(this, new MeldungsAusgabe.MeldungenEventArgs(e.FehlerCode, new object[] { Kanal },
                                ArtDerMeldung.Fehler,
                                priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchnittstellenName));
                          }}
                          }
                        break;
                      case WerteTyp.AlarmMinWert:
                        // A setting counts as changed when no value is stored yet or when the
                        // stored value differs. The new value is stored even when FehlerCode is
                        // not OK, and only the decimal position depends on OK.
                        if (!Kanal.AlarmMinWert.HasValue || Kanal.AlarmMinWert.Value != Convert.ToDouble(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }

                        if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                          {
                          if (e.DezimalpunktPosition != null)
                            {
                            AnzeigeDezimalpunktPositionSetzen(ref Kanal, e.DezimalpunktPosition);
                            }
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.AlarmMaxWert:
                        // Same rule as the minimum alarm value, applied to the maximum alarm
                        // value.
                        if (!Kanal.AlarmMaxWert.HasValue || Kanal.AlarmMaxWert.Value != Convert.ToDouble(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }

                        if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                          {
                          if (e.DezimalpunktPosition != null)
                            {
                            AnzeigeDezimalpunktPositionSetzen(ref Kanal, e.DezimalpunktPosition);
                            }
                          }

                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.AlarmVerzögerung:
                        // The alarm delay has no decimal position, so it is compared and stored
                        // directly.
                        if (!Kanal.AlarmVerzögerung.HasValue || Kanal.AlarmVerzögerung.Value != Convert.ToDouble(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.AnzeigeBereichMinWert:
                        // Display range limits follow the same pattern and count as a change in
                        // the alarm range as well.
                        if (!Kanal.AnzeigeBereichMinWert.HasValue ||
                          Kanal.AnzeigeBereichMinWert.Value != Convert.ToDouble(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }
                        if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                          {
                          if (e.DezimalpunktPosition != null)
                            {
                            AnzeigeDezimalpunktPositionSetzen(ref Kanal, e.DezimalpunktPosition);
                            }
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.AnzeigeBereichMaxWert:
                        if (!Kanal.AnzeigeBereichMaxWert.HasValue ||
                          Kanal.AnzeigeBereichMaxWert.Value != Convert.ToDouble(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }
                        if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                          {
                          if (e.DezimalpunktPosition != null)
                            {
                            AnzeigeDezimalpunktPositionSetzen(ref Kanal, e.DezimalpunktPosition);
                            }
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.AnzeigeEinheit:
                        // Only the numeric unit code is compared and stored.
                        if (!Kanal.AnzeigeEinheit.HasValue ||
                           Kanal.AnzeigeEinheit.Value != Convert.ToInt32(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToInt32(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.AnzeigeMessart:
                        // The measurement kind shown is handled like the unit, as an integer code.
                        if (!Kanal.AnzeigeMessart.HasValue ||
                        Kanal.AnzeigeMessart.Value != Convert.ToInt32(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToInt32(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.MessBereichMaxWert:
                        if (!Kanal.MessBereichMaxWert.HasValue ||
                          Kanal.MessBereichMaxWert.Value != Convert.ToDouble(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }
                        if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                          {
                          if (e.DezimalpunktPosition != null)
                            {
                            // Measuring range limits use MessDezimalpunktPositionSetzen, while
                            // alarm limits and display ranges use
                            // AnzeigeDezimalpunktPositionSetzen.
                            MessDezimalpunktPositionSetzen(ref Kanal, e.DezimalpunktPosition);
                            }
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.MessBereichMinWert:
                        if (!Kanal.MessBereichMinWert.HasValue ||
                        Kanal.MessBereichMinWert.Value != Convert.ToDouble(e.Wert))
                          {
                          ÄnderungImAlarmBereich = true;
                          }
                        if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                          {
                          if (e.DezimalpunktPosition != null)
                            {
                            MessDezimalpunktPositionSetzen(ref Kanal, e.DezimalpunktPosition);
                            }
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.MessEinheit:
                        // The negated form gives the same result as the other cases: a change when
                        // no unit is stored or when it differs.
                        if (!(Kanal.MessEinheit.HasValue && Kanal.MessEinheit.Value == Convert.ToInt32(e.Wert)))
                          {
                          ÄnderungImAlarmBereich = true;
                          }
                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToInt32(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      case WerteTyp.MessMessart:
                        if (!(Kanal.MessMessart.HasValue && Kanal.MessMessart.Value == Convert.ToInt32(e.Wert)))
                          {
                          ÄnderungImAlarmBereich = true;
                          }

                        Kanal.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToInt32(e.Wert), e.FehlerCode, e.Lesen);
                        break;
                      // Module identification values are accepted here but leave the channel
                      // unchanged.
                      case WerteTyp.ModulIdentifikation:
                        break;
                      case WerteTyp.ModulNummer:
                        break;
                      case WerteTyp.ModulVersion:
                        break;
                      case WerteTyp.ModulWerkNummer:
                        break;
                      case WerteTyp.ModulAnzKanäle:
                        break;
                      default:
                        break;
                      }

                    #endregion

                    if (ÄnderungImAlarmBereich == true)
                      {
                      // Changed settings reach the database only when the value arrived with OK or
                      // KeineMessungMöglich. With other codes the channel in memory holds the new
                      // value, but the stored module properties stay as they were.
                      if (MeldungsCode == Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK || MeldungsCode == Lokalisierung.Lokalisierung.FehlerMeldungen._enum.KeineMessungMöglich)
                        {
                        Datenbank_ModulEigenschaftenÄndern(Kanal, new Authentifizierung("ServiceUser", "<service-password>"));
                        }
                      }

                    // Status und Leitungsfehler Änderung in Datenbank melden
                    if (Kanal.FehlerCodeGeändert(e.WerteTyp) ||
                      Kanal.StatusCodeHatSichGeändert)
                      {
                      // State changes are written only for channels marked for recording.
                      // SerienNummer.Value throws when no serial number is set, and the outer
                      // catch reports that.
                      if (Kanal.VerwendeKanalInAufzeichnung.GetValueOrDefault())
                        {
                        Datenbank_NeuenZustandSchreiben(Kanal.SerienNummer.Value,
                                            Kanal.KanalNummer,
                                            e.FehlerCode,
                                            e.StatusCode,
                                            Zeitpunkt);

                        SchaltKanäleUpdaten(Kanal);
                        }
                      // im Frontend melden
                      if (this.uc_BaumStruktur1.Visible)
                        {
                        uc_BaumStruktur1.KanalEinstellungenÄndern(Kanal);
                        }
                      }

                    // Every virtual channel of this computer is told about each processed channel,
                    // whether or not anything changed.
                    foreach (KanalBeschreibung.KanalBeschreibung.VirtuellerKanal VK in priv_ComputerListe[iComputer].VirtuelleKanäle)
                      {
                      VK.ZuÜberwachendeKanäleUpdaten(Kanal);
                      }
                    // Broadcasts on a status change, on a changed error code of the analog
                    // measurement, or on a settings change.
                    if (Kanal.StatusCodeHatSichGeändert ||
                         Kanal.FehlerCodeGeändert(WerteTyp.AnalogerMesswert) ||
                         ÄnderungImAlarmBereich)
                      {
                      // Änderung über Netzwerk bekannt geben
                      NetzwerkObjekt NO = new NetzwerkObjekt(
                        new Authentifizierung("ServiceUser", "<service-password>"),
                        NetzwerkKommandos.Kanaldaten, Kanal);

                      // The serialized object goes out only through the first network plugin.
                      Byte[] ByteArray = Serialisierung.ByteArray.AusObjektErzeugen(NO);

                      // an das Frontend senden
                      NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(ByteArray);

                      // Änderung in der Gui anzeigen
                      if (uc_BaumStruktur1.Visible == true)
                        {
                        // The tree view receives the timestamp as it arrived, not the corrected
                        // Zeitpunkt used elsewhere.
                        uc_BaumStruktur1.KanalDatenÄndern(Kanal, e.Zeitpunkt);
                        }
                      }

                    // Kanal gefunden, keine weitere Schnittstelle durchsuchen
                    break;
                    }

          #endregion

                  #region die gefundenen Messdaten in die Datenbank eintragen

                  // Switch modules are looked up by serial number alone, and only when no channel
                  // matched.
                  var BasisSchaltModul = priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchaltModulSuchen(e.SerienNummer);
                  if (BasisSchaltModul != null)
                    {
                    switch (e.WerteTyp)
                      {
                      case(WerteTyp.AnalogerMesswert):
                        // Clears any pending status text. Unlike channel values, analog values of
                        // a switch module are written to the database and sent to the frontend on
                        // every arrival, without checking the recording state or any change.
                        Text = null;
                        if (e.FehlerCode == (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.OK)
                        {
                        BasisSchaltModul.WertSetzen(e.WerteTyp, Zeitpunkt, Convert.ToDouble(e.Wert), e.FehlerCode);
                        }
                        else
                        {
                        BasisSchaltModul.WertSetzen(e.WerteTyp, Zeitpunkt, null, e.FehlerCode);
                        }

                        // mit den aktuellen Messwerten in die Datenbank schreiben
                        Datenbank_NeuenMesswertSchreiben(e.SerienNummer, e.KanalNummer, e.FehlerCode, e.StatusCode, Zeitpunkt, e.Wert, this.MACAdresse,
                          new Authentifizierung("ServiceUser", "<service-password>"));

                        // an das Frontend senden
                        NetzwerkObjekt NO = new NetzwerkObjekt(new Authentifizierung("ServiceUser", "<service-password>"),
                            NetzwerkKommandos.Kanaldaten, BasisSchaltModul);

                        Byte[] ByteArray = Serialisierung.ByteArray.AusObjektErzeugen(NO);
                        NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(ByteArray);
                      break;
                      default:
                        break;
                      }
                    }

                  #endregion
                  }
                }
              }
            }

          // Statusinformationen im UI anzeigen
          if (Text != null && Text.Length >= 4)
            {
            // Shown once, after all computers and interfaces have been searched.
            StatusUndMeldungsTextAnzeigen(Text);
            }
          }
        }
      catch (Exception Err)
        {
        // den Fehlerbericht erstellen
        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen("_Plugin_evh_WertAngekommen", this.GetType(),
          MethodBase.GetCurrentMethod(), Err, false);
        } // catch

      } // _Plugin_evh_WertAngekommen

    #endregion _Plugin_evh_WertAngekommen

    #region SchaltAusgangSetzen
    /// <summary>
    /// Does nothing until recording is started. Otherwise it posts a pass over all switch modules
    /// to the UI thread. Each output with a switching function is evaluated there and sent when its
    /// channel state changed, when in_b_SofortSetzen is true, or on the periodic full resend.
    /// </summary>
    void SchaltAusgangSetzen(Boolean in_b_SofortSetzen)
    {
      MethodInvoker AlleSchaltAusgängeSetzen = null;

      if (priv_b_AufzeichnungStarten)
      {
                        if (AlleSchaltAusgängeSetzen == null)
                          {
                          AlleSchaltAusgängeSetzen = delegate
                            {
                              // Counts runs atomically. Runs 1 to 25 send only changed outputs. On
                              // the run that brings the counter to 26 the test "> 25" sends every
                              // output, and the check after the loops resets the counter to 0.
                              Interlocked.Increment(ref priv_i32_SchaltAusgangSetzenZähler);
                              for (Int16 iComputer = 0; iComputer < priv_ComputerListe.Count; iComputer++)
                              {
                                for (Int16 iSchnittstelle = 0; iSchnittstelle < priv_ComputerListe[iComputer].Schnittstellenzahl; iSchnittstelle++)
                                {
                                  for (Int16 iSchaltModul = 0; iSchaltModul < priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchaltModule.Count; iSchaltModul++)
                                  {
                                    // Null entries in the module list are skipped.
                                    if (priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchaltModule[iSchaltModul] != null)
                                    {
                                      var SchaltModul = priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchaltModule[iSchaltModul];

                                      for (Int16 iSchaltAusgang = 0; iSchaltAusgang < priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchaltModule[iSchaltModul].SchaltAusgänge.Count; iSchaltAusgang++)
                                      {
                                        // Überprüfen ob der Setzdatensatz für den Schaltausgang OK ist
                                        iSchaltFunktion SchaltFunktion = priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchaltModule[iSchaltModul].SchaltAusgänge[iSchaltAusgang].ZugewieseneSchaltFunktion as iSchaltFunktion;
                                        // Outputs without an assigned function, or whose function
                                        // is not an iSchaltFunktion, are left alone.
                                        if (SchaltFunktion != null)
                                        {
                                          Double Schaltausgang;
                                          // The function is evaluated on every run, before the
                                          // decision whether to send its result.
                                          SchaltFunktion.FunktionAuswerten(out Schaltausgang);

                                          if (SchaltFunktion.KanalZustandHatSichGeändert() ||
                                              priv_i32_SchaltAusgangSetzenZähler > 25 || in_b_SofortSetzen)
                                          {
                                            // The result goes to every communication plugin whose
                                            // interface name matches. The output is addressed by
                                            // the module's serial number and the output's position
                                            // in SchaltAusgänge, and the value is sent as
                                            // DigitalerMesswert.
                                            for (Int16 i = 0; i < KommunikationsPlugins.Count; i++)
                                            {
                                              if (KommunikationsPlugins[i].SchnittstellenName == priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].SchnittstellenName )
                                              {
                                                KommunikationsPlugins[i].SchaltAusgangSetzen(
                                                    SchaltModul.SerienNummer.Value,
                                                    iSchaltAusgang,
                                                    WerteTyp.DigitalerMesswert,
                                                    Schaltausgang);
                                              }
                                            }
                                          }
                                        }
                                      }
                                    }
                                  }
                                }
                              }
                              if (priv_i32_SchaltAusgangSetzenZähler >= 26)
                              {
                                priv_i32_SchaltAusgangSetzenZähler = 0;
                              }
                          };
                          }

                        // Not posted while the form is being disposed or after it has been
                        // disposed, because BeginInvoke then fails.
                        if (!this.Disposing && !this.IsDisposed)
                          {
                          this.BeginInvoke(AlleSchaltAusgängeSetzen);
                          }
                        } // b_AufzeichnungStarten
                        } // SchaltAusgangSetzen

    #endregion SchaltAusgangSetzen

    #region SchaltKanäleUpdaten
    void SchaltKanäleUpdaten()
    {
    }


    void SchaltKanäleUpdaten(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal)
    {
    }

    #endregion SchaltKanäleUpdaten

    #region _Plugin_evh_MeldungAusgeben

    /// <summary>
    /// zeigt die empfangene Meldung an und sendet sie über das Netzwerk.
    /// </summary>
    private void _Plugin_evh_MeldungAusgeben(object sender, MeldungsAusgabe.MeldungenEventArgs e)
      {
      try
        {
        // Sets the global language before FehlerMeldungen.GetText is called below.
        Lokalisierung.Lokalisierung.Sprache = Sprache;

        // Zeitpunkt evt. wegen Zeitdifferenz zwischen NTP und Rechneruhr reparieren
        DateTime Zeitpunkt = AufZeitunterschiedKorrigieren(e.ZeitpunktDerMeldung);

        // Bereich über die Parameter holen und prüfen ob dieser von der Art Kanal ist
        KanalBeschreibung.KanalBeschreibung.Kanal Kanal = e.Parameter[0] as KanalBeschreibung.KanalBeschreibung.Kanal;
        // Parameter[0] must be a Kanal. Otherwise Kanal is null, building the text throws, the
        // catch reports it, and nothing is sent over the network.
        String MeldungsText = "";

        // überprüfen ob es sich um eine Warnung handelt
        if (e.ArtDerMeldung == ArtDerMeldung.Warnung)
          {
          // Kontrollieren ob die Meldung den benötigten Umfang hat
          if (e.Parameter.Length >= 2)
            {
            // Wert im Parameter enthalten
            TimeSpan IstWert = (TimeSpan)e.Parameter[1];

            // Meldungstext zusammen bauen
            if (Kanal.BeschreibungName != null && Kanal.BeschreibungName != "")
              {
              // A warning needs a TimeSpan in Parameter[1], and the cast throws otherwise. The
              // text holds the local time, the interface, the quoted description name, the
              // identification in parentheses, the channel label directly followed by the number,
              // the message text and the time value.
              MeldungsText = String.Format("{0} {1} \"{2}\" ({3}) {4}{5} {6} {7}",
                  e.ZeitpunktDerMeldung.ToLocalTime(), e.SchnittstellenName, Kanal.BeschreibungName,
                  Kanal.Identifikation, Lokalisierung.Properties.Resources.Labels_Kanal,
                  Kanal.KanalNummer,
                  Lokalisierung.Lokalisierung.FehlerMeldungen.GetText(e.MeldungsCode),
                  IstWert);
              }
            else
              {
              // Without a description name, the device type and a dash take the place of the
              // quoted name and the parentheses.
              MeldungsText = String.Format("{0} {1} {2} - {3} {4}{5} {6} {7}",
                 e.ZeitpunktDerMeldung.ToLocalTime(), e.SchnittstellenName, Kanal.GeräteType,
                  Kanal.Identifikation, Lokalisierung.Properties.Resources.Labels_Kanal,
                  Kanal.KanalNummer,
                  Lokalisierung.Lokalisierung.FehlerMeldungen.GetText(e.MeldungsCode),
                  IstWert);
              }
            }
          }
        else
          {
          if (Kanal.BeschreibungName != null && Kanal.BeschreibungName != "")
            {
            // Non-warnings use the same layout without a time value, so Parameter[1] is not read.
            MeldungsText = String.Format("{0} {1} \"{2}\" ({3}) {4}{5} {6}",
                e.ZeitpunktDerMeldung.ToLocalTime(), e.SchnittstellenName, Kanal.BeschreibungName,
                Kanal.Identifikation, Lokalisierung.Properties.Resources.Labels_Kanal,
                Kanal.KanalNummer,
                Lokalisierung.Lokalisierung.FehlerMeldungen.GetText(e.MeldungsCode));
            }
          else
            {
            MeldungsText = String.Format("{0} {1} {2} - {3} {4}{5} {6}",
                 e.ZeitpunktDerMeldung.ToLocalTime(), e.SchnittstellenName, Kanal.GeräteType,
                  Kanal.Identifikation, Lokalisierung.Properties.Resources.Labels_Kanal,
                  Kanal.KanalNummer,
                  Lokalisierung.Lokalisierung.FehlerMeldungen.GetText(e.MeldungsCode));
            }
          }

        // The text stays empty only for a warning with fewer than two parameters. Such a message
        // is not shown, but it is still sent below. The whole MeldungenEventArgs is sent, not only
        // the text, so receivers get the code, kind, parameters and interface name.
        if (MeldungsText != "")
          {
          StatusUndMeldungsTextAnzeigen(MeldungsText);
          }

        // Nachricht bauen
        NetzwerkObjekt NO = new NetzwerkObjekt(new Authentifizierung("ServiceUser", "<service-password>"),
          NetzwerkKommandos.Meldung, e);

        // Nachricht in ein ByteArray umwandeln
        Byte[] ByteArray = Serialisierung.ByteArray.AusObjektErzeugen(NO);

        // Nachricht über Netzwerk senden
        NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(ByteArray);
        }
      catch (Exception Err)
        {
        // den Fehlerbericht erstellen
        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(),
          MethodBase.GetCurrentMethod(), Err);
        } // catch
      } // _Plugin_evh_MeldungAusgeben

    #endregion _Plugin_evh_MeldungAusgeben

    #endregion Private Events
    }
  }
