#region

using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using NetzwerkVerbindungShared;
using SNTP;
using Serialisierung;

#endregion

namespace netLog
{
    public partial class f_netLog : Form
    {
        /// <summary>
        ///     ist aufzurufen, wenn die aktuelle Aufrufzeit beim SNTP-Server eingegangen ist, stellt die Zeit synchron zum Server ein
        /// </summary>
        /// <param name="sender">sender von diesem Event</param>
        /// <param name="e">über DieSynchronisierteUhrzeitIstEingegangen geliefert</param>
        private void SNTPClient_evh_SynchronisierteUhrzeitEingegangen(object sender, SynchronisierteUhrzeitEventArgs e)
        {
            MethodInvoker Anzeigen;

            try
            {
                // The server time and address are stored before the plugin and the display are
                // updated, so those steps work from the latest result.
                LetzteUniverselleServerZeit = e.ServerZeitInUTC;
                priv_ServerName = e.ServerAdresse;

                //den Ermittelten Zeitunterschied an das (erste) Plugin (direkte Datenbankverbindung) weitergeben
                //diese Funktion kümmert sich im Plugin um den korrespondierenden Wert des Zeitstempels
                if (NetzwerkPlugins.Count > 0 && NetzwerkPlugins[0] != null)
                    NetzwerkPlugins[0].ZeitOffsetZumZeitNormal(e.Abweichung, e.ServerAdresse);

                //Ergebnis anzeigen und die nächste Zeitabfrage starten
                Anzeigen = () =>
                {
                    // The status line shows SNTPClient.LetzterServer, while the label below shows
                    // the address from the event, so the two can differ.
                    tssl_StatusText.Text = string.Format("{0}: {1}", Lokalisierung.Properties.Resources.Labels_ZeitServer,
                                            this.SNTPClient.LetzterServer);
                    l_ZeitServer.Text = e.ServerAdresse;
                    // Removing the handler before adding it keeps exactly one subscription,
                    // however many sync results arrive. Otherwise each result would add another
                    // handler and each timer tick would run the next query several times.
                    priv_ZeitUpdate.Elapsed -= priv_ZeitUpdate_Elapsed;
                    priv_ZeitUpdate.Elapsed += priv_ZeitUpdate_Elapsed;
                    priv_ZeitUpdate.Start();
                };

                // The SNTP event can arrive off the UI thread, so control updates and the timer
                // restart are posted to the form's thread. BeginInvoke returns at once, so the
                // catch below does not see errors raised inside the delegate.
                BeginInvoke(Anzeigen);
            }
            catch (Exception E)
            {
                //Fehlerbericht erzeugen
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodInfo.GetCurrentMethod(), E);
            }
        }

        #region Datenbankonfiguration und Plugins

        /// <summary>
        ///     baut die Listenverbindung über das erste Netzwerk-Plugin auf
        /// </summary>
        private void Initialisierung_NetzwerkListenVerbindungAufbauen(int in_i32_PortDerNetzwerkVerbindung)
        {
            // Only plugin 0 opens the port, and it is indexed without a count check. With no
            // plugins loaded, the exception is reported and no listening connection exists.
            try
            {
                //Netzwerkverbindung öffnen
                NetzwerkPlugins[0].VerbindungÖffnen(in_i32_PortDerNetzwerkVerbindung);
            }
            catch (Exception e)
            {
                //Fehlerbericht erzeugen
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), MethodInfo.GetCurrentMethod(), e);
            }
        }

        #endregion

        #region NetzwerkPlugins

        /// <summary>
        ///     wird aufgerufen, wenn sich ein Client über das Netzwerk bei diesem Dienst angemeldet hat
        /// </summary>
        /// <param name="sender">das auslösende Plugin</param>
        /// <param name="e">Kenndaten des Client</param>
        private void _Plugin_evh_VerbindungHergestellt(object sender, VerbindungEventArgs e)
        {
            //Sprache der Meldung an die eingestellte Sprache anpassen
            Lokalisierung.Lokalisierung.Sprache = Sprache;

            //Ereignis in Statuszeile anzeigen
            StatusUndMeldungsTextAnzeigen(string.Format("{0} {1} {2} {3}", e.Zeitpunkt.ToLocalTime(), Lokalisierung.Properties.Resources.Labels_AnzeigeClient,
                                                        e.EndPoint, Lokalisierung.Properties.Resources.Labels_VerbindungHerstellen));

            //eingehende Adresse separieren
            var endPointString = e.EndPoint.ToString();
            var iPAdresse = IPAddress.Parse(endPointString.Remove(endPointString.LastIndexOf(":")));

            //Ereignis im Systemlog speichern
            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(string.Format("Verbindung zu {0} ({1}) hergestellt",
                                                          Lokalisierung.Properties.Resources.Labels_AnzeigeClient,
                                                          e.EndPoint), GetType(), MethodInfo.GetCurrentMethod(), EventLogEntryType.SuccessAudit);

            // Anmeldeinformationen senden
            NetzwerkObjekt identifizierungsAnfrage = new NetzwerkObjekt(new Authentifizierung("Benutzer", "Passwort"), NetzwerkKommandos.IdentifizierungAnfordern, MACAdresse);

            // The identification request is serialised and sent through the first plugin only, to
            // the client address with no port, so any other plugins never receive it.
            NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(ByteArray.AusObjektErzeugen(identifizierungsAnfrage), iPAdresse);
        }

        /// <summary>
        ///     wird aufgerufen, wenn sich ein Client über das Netzwerk bei diesem Dienst abgemeldet hat
        /// </summary>
        /// <param name="sender">Das auslösende Plugin</param>
        /// <param name="e">Kenndaten des Client</param>
        private void _Plugin_evh_VerbindungGetrennt(object sender, VerbindungEventArgs e)
        {
            //Sprache der Meldung an die eingestellte Sprache anpassen
            Lokalisierung.Lokalisierung.Sprache = Sprache;

            // Disconnects are only shown, not logged to the event log, unlike connects.
            StatusUndMeldungsTextAnzeigen(string.Format("{0} {1} {2} {3}", e.Zeitpunkt.ToLocalTime(), Lokalisierung.Properties.Resources.Labels_AnzeigeClient,
                                                        e.EndPoint, Lokalisierung.Properties.Resources.Labels_VerbindungGetrennt));
        }

        #endregion
    }
}
