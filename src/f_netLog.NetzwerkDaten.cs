/*
 * Handles each message that a network plugin delivers to this form. The sender's Authentifizierung
 * is first checked against the database, which yields a user ID and three permission flags. An
 * authenticated message is then dispatched by its Kommando to one of the Netzwerk_* helpers.
 * Requests that change settings are gated twice: first by the matching permission flag, then by
 * priv_b_AufzeichnungStarten, because nothing may change while a recording runs. Refused requests
 * get a rights message, and for some commands the current interface state is also sent back so the
 * client can discard its pending edit. Every message is optionally logged to the status area.
 */
namespace netLog
{
    public partial class f_netLog
    {
        /// <summary>
        /// Event handler for incoming network objects. Every message passes through here, and no
        /// reply is sent from this method itself except the resends in the refusal branches and in
        /// the AuswertungStarten case.
        /// </summary>
        private void _Plugin_evh_NetzwerkDatenAngekommen(object sender, NetzwerkVerbindungShared.NetzwerkDatenEventArgs e)
        {
            // Everything, including the permission check and each helper call, sits inside one
            // try. A failure anywhere ends this message without a reply and is only reported
            // through the catch at the bottom.
            try
            {
                // The language of the localization library is set again on every message, before
                // any helper builds text. This way the rights, status and log texts follow the
                // language currently chosen on this form.
                Lokalisierung.Lokalisierung.Sprache = this.Sprache;

                // The three flags are filled by the out parameters of
                // Datenbank_AuthentifizierungPrüfen. They start as false, so a check that grants
                // nothing leaves every gated branch on its refusal path.
                bool darfEinstellungenVerändern = false;
                bool darfAufzeichnungVerändern = false;
                bool darfInitialisieren = false;

                // A non-negative ID means the credentials were accepted; a negative one sends the
                // message to the else branch near the end. The three flags are independent: for
                // example, a user may start a recording (darfAufzeichnungVerändern) but still be
                // refused a channel change (darfInitialisieren).
                long benutzerID = this.Datenbank_AuthentifizierungPrüfen(e.NetzwerkDatenObjekt.Authentifizierung, out darfEinstellungenVerändern, out darfAufzeichnungVerändern, out darfInitialisieren);

                if (benutzerID >= 0)
                {
                    // Cases that carry no permission check are notifications or answers from
                    // another computer, or they hand the Authentifizierung on to a helper that can
                    // do its own check. Cases that do check decide here and answer refusals here.
                    switch (e.NetzwerkDatenObjekt.Kommando)
                    {
                        // Needs darfEinstellungenVerändern. While a recording runs, the client
                        // gets Netzwerk_AufzeichnungLäuft instead of the listing. The refusal
                        // branch sends only the rights message, unlike AlleModuleAnfordern below.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.AlleSchnittstellenAnfordern:
                            {
                                if (darfEinstellungenVerändern)
                                {
                                    // Netzwerk_SchnittstellenAuflisten is called without the
                                    // requester's address, so this call does not choose the
                                    // receiver of the listing.
                                    if (!this.priv_b_AufzeichnungStarten) Netzwerk_SchnittstellenAuflisten();
                                    else
                                    {
                                        Netzwerk_AufzeichnungLäuft(e.NetzwerkDatenObjekt.Authentifizierung, this.priv_b_AufzeichnungStarten, e.EntfernteIPAdresse);
                                    }
                                }
                                else Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);
                            }
                            break;
                        // An announcement from another computer, so there is no permission check.
                        // The MAC address of the sender tells the helper which computer the
                        // interface belongs to. If the payload is not a Schnittstelle, the "as"
                        // cast passes null on to the helper.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleGefunden:
                            {
                                KanalBeschreibung.KanalBeschreibung.Schnittstelle schnittstelle = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Schnittstelle;

                                Netzwerk_SchnittstelleGefunden(schnittstelle, e.MACAdresse);
                            }
                            break;
                        // The same double gate as above, rights first and then recording state.
                        // The requester's IP and credentials go to the helper so that the answer
                        // can be sent back to this client alone.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleAnzeigeAnfordern:
                            {
                                if (darfEinstellungenVerändern)
                                {
                                    if (!this.priv_b_AufzeichnungStarten)
                                    {
                                        KanalBeschreibung.KanalBeschreibung.Schnittstelle schnittstelle = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Schnittstelle;

                                        Netzwerk_SchnittstelleAnzeigeAnfordern(schnittstelle, e.EntfernteIPAdresse, e.NetzwerkDatenObjekt.Authentifizierung);
                                    }
                                    else
                                    {
                                        Netzwerk_AufzeichnungLäuft(e.NetzwerkDatenObjekt.Authentifizierung, this.priv_b_AufzeichnungStarten, e.EntfernteIPAdresse);
                                    }
                                }
                                else Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);
                            }
                            break;
                        // The reply side of SchnittstelleAnzeigeAnfordern, arriving from the
                        // computer that owns the interface. It is shown without any permission
                        // check.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleAnzeigeAnzeigen:
                            {
                                KanalBeschreibung.KanalBeschreibung.Schnittstelle schnittstelle = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Schnittstelle;

                                Netzwerk_SchnittstellenAnzeigeAnzeigen(schnittstelle, e.MACAdresse, e.EntfernteIPAdresse);
                            }
                            break;
                        // A configuration change to an interface. It needs
                        // darfEinstellungenVerändern and is refused while recording, in which case
                        // the client gets the AufzeichnungLäuft message instead.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleKonfigurationÄndern:
                            {
                                if (darfEinstellungenVerändern)
                                {
                                    if (!this.priv_b_AufzeichnungStarten)
                                    {
                                        KanalBeschreibung.KanalBeschreibung.Schnittstelle schnittstelle = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Schnittstelle;
                                        Netzwerk_SchnittstellenKonfigurationÄndern(schnittstelle);
                                    }
                                    else
                                    {
                                        Netzwerk_AufzeichnungLäuft(e.NetzwerkDatenObjekt.Authentifizierung, this.priv_b_AufzeichnungStarten, e.EntfernteIPAdresse);
                                    }
                                }
                                else
                                {
                                    // On refusal, every interface of the first computer entry is
                                    // also resent to the requester as SchnittstelleGefunden, so
                                    // its view is reset to the stored state. This relies on
                                    // priv_ComputerListe holding at least one entry. An empty list
                                    // throws here, and the catch below handles it.
                                    Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);
                                    //in priv_ComputerListe[0].Schnittstellen sind wieder die neuesten konfigurationsnachrichten
                                    for (short n = 0; n < this.priv_ComputerListe[0].Schnittstellen.Count; n++)
                                    {
                                        // Each interface travels as its own serialized
                                        // NetzwerkObjekt. These replies carry a fixed service
                                        // Authentifizierung, not the requester's.
                                        NetzwerkVerbindungShared.NetzwerkObjekt objekt = new NetzwerkVerbindungShared.NetzwerkObjekt(new NetzwerkVerbindungShared.Authentifizierung("ServiceAccount", "SERVICE_PASSWORD_PLACEHOLDER"), NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleGefunden, this.priv_ComputerListe[0].Schnittstellen[n]);
                                        byte[] sendArray = Serialisierung.ByteArray.AusObjektErzeugen(objekt);

                                        // This send call takes the remote IP as its target, so
                                        // only the refused client receives the resend. Compare the
                                        // AuswertungStarten case, where the send call has no
                                        // address.
                                        NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(sendArray, e.EntfernteIPAdresse);
                                    }
                                }
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleStatusGeändert:
                            {
                                KanalBeschreibung.KanalBeschreibung.Schnittstelle schnittstelle = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Schnittstelle;

                                Netzwerk_SchnittstelleStatusGeändert(schnittstelle, e.MACAdresse);
                            }
                            break;
                        // Releasing an interface needs both darfAufzeichnungVerändern and
                        // darfEinstellungenVerändern. A user who holds only one of the two is
                        // refused and also gets the interface resend below.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleFreigabe:
                            {
                                if (darfAufzeichnungVerändern && darfEinstellungenVerändern)
                                {
                                    if (!this.priv_b_AufzeichnungStarten)
                                    {
                                        KanalBeschreibung.KanalBeschreibung.Schnittstelle schnittstelle = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Schnittstelle;

                                        SystemFreigeben(schnittstelle);
                                    }
                                    else
                                    {
                                        Netzwerk_AufzeichnungLäuft(e.NetzwerkDatenObjekt.Authentifizierung, this.priv_b_AufzeichnungStarten, e.EntfernteIPAdresse);
                                    }
                                }
                                else
                                {
                                    // The same refusal path as for
                                    // SchnittstelleKonfigurationÄndern: a rights message, then
                                    // every interface of priv_ComputerListe[0] sent to the
                                    // requester only.
                                    Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);
                                    //in priv_ComputerListe[0].Schnittstellen sind wieder die neuesten konfigurationsnachrichten
                                    for (short n = 0; n < this.priv_ComputerListe[0].Schnittstellen.Count; n++)
                                    {
                                        NetzwerkVerbindungShared.NetzwerkObjekt objekt = new NetzwerkVerbindungShared.NetzwerkObjekt(new NetzwerkVerbindungShared.Authentifizierung("ServiceAccount", "SERVICE_PASSWORD_PLACEHOLDER"), NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleGefunden, this.priv_ComputerListe[0].Schnittstellen[n]);
                                        byte[] sendArray = Serialisierung.ByteArray.AusObjektErzeugen(objekt);

                                        NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(sendArray, e.EntfernteIPAdresse);
                                    }
                                }
                            }
                            break;
                        // Cancelling a module search is gated like a settings change. A refused
                        // cancel is answered with the rights message and the stored interfaces.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.ModulSucheAbbrechen:
                            {
                                if (darfEinstellungenVerändern)
                                {
                                    if (!this.priv_b_AufzeichnungStarten)
                                    {
                                        KanalBeschreibung.KanalBeschreibung.Schnittstelle schnittstelle = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Schnittstelle;

                                        Netzwerk_ModulSucheAbbrechen(schnittstelle);
                                    }
                                    else
                                    {
                                        Netzwerk_AufzeichnungLäuft(e.NetzwerkDatenObjekt.Authentifizierung, this.priv_b_AufzeichnungStarten, e.EntfernteIPAdresse);
                                    }
                                }
                                else
                                {
                                    // The resend after a refused cancel gives the client the last
                                    // known interface state, including the state of the search.
                                    Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);

                                    //in priv_ComputerListe[0].Schnittstellen sind wieder die neuesten konfigurationsnachrichten
                                    for (short n = 0; n < this.priv_ComputerListe[0].Schnittstellen.Count; n++)
                                    {
                                        NetzwerkVerbindungShared.NetzwerkObjekt objekt = new NetzwerkVerbindungShared.NetzwerkObjekt(new NetzwerkVerbindungShared.Authentifizierung("ServiceAccount", "SERVICE_PASSWORD_PLACEHOLDER"), NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleGefunden, this.priv_ComputerListe[0].Schnittstellen[n]);
                                        byte[] sendArray = Serialisierung.ByteArray.AusObjektErzeugen(objekt);

                                        NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(sendArray, e.EntfernteIPAdresse);
                                    }
                                }
                            }
                            break;
                        // Handled exactly like AlleSchnittstellenAnfordern when allowed. Unlike
                        // that case, a refusal here also resends the interfaces of
                        // priv_ComputerListe[0].
                        case NetzwerkVerbindungShared.NetzwerkKommandos.AlleModuleAnfordern:
                            {
                                if (darfEinstellungenVerändern)
                                {
                                    if (!this.priv_b_AufzeichnungStarten) Netzwerk_SchnittstellenAuflisten();
                                    else
                                    {
                                        Netzwerk_AufzeichnungLäuft(e.NetzwerkDatenObjekt.Authentifizierung, this.priv_b_AufzeichnungStarten, e.EntfernteIPAdresse);
                                    }
                                }
                                else
                                {
                                    Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);

                                    //in priv_ComputerListe[0].Schnittstellen sind wieder die neuesten konfigurationsnachrichten
                                    for (short n = 0; n < this.priv_ComputerListe[0].Schnittstellen.Count; n++)
                                    {
                                        NetzwerkVerbindungShared.NetzwerkObjekt objekt = new NetzwerkVerbindungShared.NetzwerkObjekt(new NetzwerkVerbindungShared.Authentifizierung("ServiceAccount", "SERVICE_PASSWORD_PLACEHOLDER"), NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleGefunden, this.priv_ComputerListe[0].Schnittstellen[n]);
                                        byte[] sendArray = Serialisierung.ByteArray.AusObjektErzeugen(objekt);

                                        NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(sendArray, e.EntfernteIPAdresse);
                                    }
                                }
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.ModulGefunden:
                            {
                                object[] sObj = e.NetzwerkDatenObjekt.NutzObjekt as object[];

                                if (sObj[0] != null)
                                {
                                    // The check compares exact runtime types with GetType(). An
                                    // instance of a type derived from Modul or SchaltModul matches
                                    // neither branch and is dropped without any call.
                                    if (sObj[0].GetType() == typeof(KanalBeschreibung.KanalBeschreibung.Modul))
                                    {
                                        KanalBeschreibung.KanalBeschreibung.Modul modul = sObj[0] as KanalBeschreibung.KanalBeschreibung.Modul;
                                        string schnittstellenBezeichnung = sObj[1] as string;

                                        Netzwerk_ModulGefunden(modul, e.MACAdresse, schnittstellenBezeichnung, System.Convert.ToDouble(sObj[2]));
                                    }
                                    else if (sObj[0].GetType() == typeof(KanalBeschreibung.KanalBeschreibung.SchaltModul))
                                    {
                                        KanalBeschreibung.KanalBeschreibung.SchaltModul schaltModul = sObj[0] as KanalBeschreibung.KanalBeschreibung.SchaltModul;
                                        string schnittstellenBezeichnung = sObj[1] as string;

                                        Netzwerk_SchaltModulGefunden(schaltModul, e.MACAdresse, schnittstellenBezeichnung, System.Convert.ToDouble(sObj[2]));
                                    }
                                }
                                else
                                {
                                    string schnittstellenBezeichnung = sObj[1] as string;
                                    Netzwerk_KeinModulGefunden(e.MACAdresse, schnittstellenBezeichnung, System.Convert.ToDouble(sObj[2]));
                                }
                            }
                            break;
                        // Unpacked and dispatched the same way as ModulGefunden, down to the same
                        // three helpers. There is no separate display path for this command.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.ModulGefundenAnzeigen:
                            {
                                object[] sObj = e.NetzwerkDatenObjekt.NutzObjekt as object[];

                                if (sObj[0] != null)
                                {
                                    if (sObj[0].GetType() == typeof(KanalBeschreibung.KanalBeschreibung.Modul))
                                    {
                                        KanalBeschreibung.KanalBeschreibung.Modul modul = sObj[0] as KanalBeschreibung.KanalBeschreibung.Modul;
                                        string schnittstellenBezeichnung = sObj[1] as string;
                                        Netzwerk_ModulGefunden(modul, e.MACAdresse, schnittstellenBezeichnung, System.Convert.ToDouble(sObj[2]));
                                    }
                                    else if (sObj[0].GetType() == typeof(KanalBeschreibung.KanalBeschreibung.SchaltModul))
                                    {
                                        KanalBeschreibung.KanalBeschreibung.SchaltModul schaltModul = sObj[0] as KanalBeschreibung.KanalBeschreibung.SchaltModul;
                                        string schnittstellenBezeichnung = sObj[1] as string;

                                        Netzwerk_SchaltModulGefunden(schaltModul, e.MACAdresse, schnittstellenBezeichnung, System.Convert.ToDouble(sObj[2]));
                                    }
                                }
                                else
                                {
                                    string schnittstellenBezeichnung = sObj[1] as string;
                                    Netzwerk_KeinModulGefunden(e.MACAdresse, schnittstellenBezeichnung, System.Convert.ToDouble(sObj[2]));
                                }
                            }
                            break;
                        // No flag is checked here. The requester's IP and credentials go on to
                        // Netzwerk_KanalAnzeigeAnfordern for the reply.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.KanalAnzeigeAnfordern:
                            {
                                KanalBeschreibung.KanalBeschreibung.Kanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Kanal;
                                Netzwerk_KanalAnzeigeAnfordern(kanal, e.EntfernteIPAdresse, e.NetzwerkDatenObjekt.Authentifizierung);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.KanalAnzeigeAnzeigen:
                            {
                                KanalBeschreibung.KanalBeschreibung.Kanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Kanal;
                                Netzwerk_KanalAnzeigeAnzeigen(kanal);
                            }
                            break;
                        // Changing a channel needs darfInitialisieren, not
                        // darfEinstellungenVerändern. Unlike the interface commands above, it is
                        // not blocked while a recording runs.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.KanalKonfigurationÄndern:
                            {
                                KanalBeschreibung.KanalBeschreibung.Kanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Kanal;

                                if (darfInitialisieren) Netzwerk_KanalKonfigurationÄndern(kanal, e.Zeitpunkt, e.NetzwerkDatenObjekt.Authentifizierung);
                                else
                                {
                                    Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);

                                    // On refusal, this loop looks through the computer entries for
                                    // the one whose MAC equals Computer.MACAdresse. In that entry
                                    // it finds the stored version of the requested channel.
                                    for (short anz = 0; anz < this.priv_ComputerListe.Count; anz++)
                                    {
                                        if (this.priv_ComputerListe[anz].MACAdresse == Computer.MACAdresse)
                                        {
                                            for (short ind = 0; ind < this.priv_ComputerListe[anz].Schnittstellen.Count; ind++)
                                            {
                                                // KanalSuchen matches by serial number and channel
                                                // number and returns null when this interface does
                                                // not hold the channel. kanal.SerienNummer.Value
                                                // needs the incoming channel to carry a serial
                                                // number.
                                                KanalBeschreibung.KanalBeschreibung.Kanal gefunden = this.priv_ComputerListe[anz].Schnittstellen[ind].KanalSuchen(kanal.SerienNummer.Value, kanal.KanalNummer);
                                                if (gefunden == null) continue;
                                                // The incoming channel is replaced by the stored
                                                // one. The confirmation therefore tells the client
                                                // the unchanged configuration, not the edit it asked
                                                // for.
                                                kanal = gefunden;

                                                // This reply is signed with the form's Name and the
                                                // connection name of the first database plugin, not
                                                // with the service account used elsewhere.
                                                NetzwerkVerbindungShared.NetzwerkObjekt objekt = new NetzwerkVerbindungShared.NetzwerkObjekt(new NetzwerkVerbindungShared.Authentifizierung(this.Name, this.DatenbankPlugins[0].DatenbankVerbindungsName()), NetzwerkVerbindungShared.NetzwerkKommandos.KanalKonfigurationÄnderungenBestätigt, kanal);

                                                byte[] sendArray = Serialisierung.ByteArray.AusObjektErzeugen(objekt);

                                                this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(sendArray, e.EntfernteIPAdresse);
                                                // This break leaves only the inner loop, so each
                                                // matching computer entry answers at most once. The
                                                // outer loop still runs over the remaining entries.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.KanalKonfigurationDatenGeändert:
                            {
                                KanalBeschreibung.KanalBeschreibung.Kanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Kanal;

                                Netzwerk_KanalKonfigurationDatenGeändert(kanal, e.Zeitpunkt);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.KanalKonfigurationÄnderungenBestätigt:
                            {
                                KanalBeschreibung.KanalBeschreibung.Kanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.Kanal;

                                Netzwerk_KanalKonfigurationÄnderungenBestätigt(kanal);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchaltModulAnzeigeAnfordern:
                            {
                                KanalBeschreibung.KanalBeschreibung.SchaltModul schaltModul = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.SchaltModul;
                                Netzwerk_SchaltModulAnzeigeAnfordern(schaltModul, e.EntfernteIPAdresse, e.NetzwerkDatenObjekt.Authentifizierung);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchaltModulAnzeigeAnzeigen:
                            {
                                KanalBeschreibung.KanalBeschreibung.SchaltModul schaltModul = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.SchaltModul;

                                Netzwerk_SchaltModulAnzeigeAnzeigen(schaltModul);
                            }
                            break;
                        // The same darfInitialisieren gate as for channels. A refusal here sends
                        // only the rights message, with no resend of the stored switch module.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchaltModulKonfigurationÄndern:
                            {
                                KanalBeschreibung.KanalBeschreibung.SchaltModul schaltModul = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.SchaltModul;

                                if (darfInitialisieren) Netzwerk_SchaltModulKonfigurationÄndern(schaltModul, e.Zeitpunkt, e.NetzwerkDatenObjekt.Authentifizierung);
                                else
                                {
                                    Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);
                                }
                            }
                            break;
                        // A data-change notice from another computer. It is passed on with its
                        // timestamp and without any permission check.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchaltModulKonfigurationDatenGeändert:
                            {
                                KanalBeschreibung.KanalBeschreibung.SchaltModul schaltModul = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.SchaltModul;

                                Netzwerk_SchaltModulKonfigurationDatenGeändert(schaltModul, e.Zeitpunkt);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.SchaltModulKonfigurationÄnderungenBestätigt:
                            {
                                KanalBeschreibung.KanalBeschreibung.SchaltModul schaltModul = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.SchaltModul;

                                Netzwerk_SchaltModulKonfigurationÄnderungenBestätigt(schaltModul);
                            }
                            break;
                        // None of the virtual channel commands is gated here. Those that a client
                        // sends as requests pass the Authentifizierung and, where needed, the
                        // requester's IP on to their helper.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalNeuErstellen:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;
                                Netzwerk_VirtuellerKanalNeuErstellen(kanal, e.EntfernteIPAdresse, e.NetzwerkDatenObjekt.Authentifizierung);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalHinzufügen:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalHinzugefügt(kanal);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalLöschen:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalLöschen(kanal, e.EntfernteIPAdresse, e.NetzwerkDatenObjekt.Authentifizierung);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalEntfernt:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalEntfernt(kanal);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalAnzeigeAnfordern:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;
                                Netzwerk_VirtuellerKanalAnzeigeAnfordern(kanal, e.EntfernteIPAdresse, e.NetzwerkDatenObjekt.Authentifizierung);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalAnzeigeAnzeigen:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalAnzeigeAnzeigen(kanal);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalKonfigurationÄndern:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalKonfigurationÄndern(kanal, e.Zeitpunkt, e.NetzwerkDatenObjekt.Authentifizierung);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalKonfigurationÄnderungenBestätigt:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalKonfigurationÄnderungenBestätigt(kanal);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalKonfigurationDatenGeändert:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalKonfigurationDatenGeändert(kanal, e.Zeitpunkt);
                            }
                            break;
                        // The payload is an object array: [0] the virtual channel and [1] the user
                        // code fragment, turned into a string with Convert.ToString. A payload
                        // that is not an array throws into the catch.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalFunktionÄndern:
                            {
                                object[] sObj = e.NetzwerkDatenObjekt.NutzObjekt as object[];
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = sObj[0] as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;
                                string userCodeFragment = System.Convert.ToString(sObj[1]);

                                Netzwerk_VirtuellerKanalFunktionÄndern(kanal, userCodeFragment, e.Zeitpunkt, e.NetzwerkDatenObjekt.Authentifizierung);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalFunktionÄnderungenBestätigt:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalFunktionÄnderungenBestätigt(kanal);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanalFunktionDatenGeändert:
                            {
                                KanalBeschreibung.KanalBeschreibung.VirtuellerKanal kanal = e.NetzwerkDatenObjekt.NutzObjekt as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal;

                                Netzwerk_VirtuellerKanalFunktionDatenGeändert(kanal, e.Zeitpunkt);
                            }
                            break;
                        // Starting and stopping a recording need only darfAufzeichnungVerändern.
                        // Neither is checked against priv_b_AufzeichnungStarten here.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.AufzeichnungStarten:
                            {
                                if (darfAufzeichnungVerändern)
                                {
                                    Netzwerk_AufzeichnungStarten(e.NetzwerkDatenObjekt.Authentifizierung);
                                }
                                else Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);
                            }
                            break;
                        case NetzwerkVerbindungShared.NetzwerkKommandos.AufzeichnungStoppen:
                            {
                                if (darfAufzeichnungVerändern)
                                {
                                    Netzwerk_AufzeichnungStoppen(e.NetzwerkDatenObjekt.Authentifizierung);
                                }
                                else Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);
                            }
                            break;
                        // A request to display the computer needs darfInitialisieren. Without that
                        // flag, only the rights message is sent back.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.ComputerAnzeigeAnfordern:
                            {
                                if (darfInitialisieren)
                                {
                                    Netzwerk_ComputerAnzeigeAnfordern(e.EntfernteIPAdresse, e.NetzwerkDatenObjekt.Authentifizierung);
                                }
                                else Netzwerk_FehlendeRechte(e.NetzwerkDatenObjekt.Authentifizierung, darfEinstellungenVerändern, darfInitialisieren, darfAufzeichnungVerändern, e.EntfernteIPAdresse);
                            }
                            break;
                        // The payload is tested for each of the two event argument types in turn.
                        // The matching Netzwerk_StatusMeldungEingegangen overload is chosen by the
                        // cast type. Any other payload is ignored.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.StatusMeldung:
                            {
                                if (e.NetzwerkDatenObjekt.NutzObjekt is MeldungsAusgabe.StatusEventArgs)
                                {
                                    MeldungsAusgabe.StatusEventArgs statusMeldung = e.NetzwerkDatenObjekt.NutzObjekt as MeldungsAusgabe.StatusEventArgs;

                                    Netzwerk_StatusMeldungEingegangen(statusMeldung);
                                }
                                else if (e.NetzwerkDatenObjekt.NutzObjekt is MeldungsAusgabe.MeldungenEventArgs)
                                {
                                    MeldungsAusgabe.MeldungenEventArgs meldung = e.NetzwerkDatenObjekt.NutzObjekt as MeldungsAusgabe.MeldungenEventArgs;

                                    Netzwerk_StatusMeldungEingegangen(meldung);
                                }
                            }
                            break;
                        // An explicit login request. Reaching this case means the credentials
                        // already passed the check above, yet it goes to the same helper that
                        // handles failed checks in the else branch.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.Authentifizieren:
                            {
                                Netzwerk_Authentifizieren(e.NetzwerkDatenObjekt.Authentifizierung, e.EntfernteIPAdresse);
                            }
                            break;
                        // Only the sender's IP and MAC address are passed on; the payload is not
                        // used for this command.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.vomServerGibMirMACAdresse:
                            {
                                Netzwerk_MACAdresseEingegangen(e.EntfernteIPAdresse, e.MACAdresse);
                            }
                            break;
                        // Sends this computer's interfaces to every listener and then queues two
                        // broadcast status replies. Netzwerk_Informationen runs first, before
                        // anything is sent.
                        case NetzwerkVerbindungShared.NetzwerkKommandos.AuswertungStarten:
                            {
                                Netzwerk_Informationen();

                                for (short ind = 0; ind < this.priv_ComputerListe.Count; ind++)
                                {
                                    // MACAdresseDesComputersBestimmen is called again on every
                                    // comparison, whereas the channel case above compares against
                                    // Computer.MACAdresse.
                                    if (this.priv_ComputerListe[ind].MACAdresse == NetzwerkVerbindungShared.NetzwerkInformationen.MACAdresseDesComputersBestimmen())
                                    {
                                        for (short x = 0; x < this.priv_ComputerListe[ind].Schnittstellen.Count; x++)
                                        {
                                            // Sleep(0) yields the rest of the time slice. Sleep(5)
                                            // after each send spaces the messages about 5 ms
                                            // apart, so ten interfaces take at least 50 ms.
                                            System.Threading.Thread.Sleep(0);

                                            NetzwerkVerbindungShared.NetzwerkObjekt objekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                                                        new NetzwerkVerbindungShared.Authentifizierung("ServiceAccount", "SERVICE_PASSWORD_PLACEHOLDER")
                                                        , NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstelleGefunden
                                                        , this.priv_ComputerListe[ind].Schnittstellen[x]);
                                            byte[] sendArray = Serialisierung.ByteArray.AusObjektErzeugen(objekt);

                                            // This overload has no target address, unlike the
                                            // sends in the refusal branches, which name the
                                            // requester's IP.
                                            NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(sendArray);

                                            System.Threading.Thread.Sleep(5);
                                        }
                                        // Stops at the first computer entry with this machine's
                                        // MAC address, so its interfaces are sent only once.
                                        break;
                                    }
                                }

                                // The pause here separates the interface burst from the two status
                                // messages that follow.
                                System.Threading.Thread.Sleep(5);

                                // BeginInvoke queues the delegate on the form's UI thread and
                                // returns at once. The two delegates run in the order they were
                                // queued, AuswertungLäuft first. priv_b_AufzeichnungStarten is
                                // read when the delegate runs, not when it is queued.
                                this.BeginInvoke(new System.Windows.Forms.MethodInvoker(delegate
                                {
                                    System.Threading.Thread.Sleep(0);

                                    //Rückmeldung an den Client, dass Aufzeichnung läuft
                                    NetzwerkVerbindungShared.NetzwerkObjekt objekt2 = new NetzwerkVerbindungShared.NetzwerkObjekt(
                                                new NetzwerkVerbindungShared.Authentifizierung("ServiceAccount", "SERVICE_PASSWORD_PLACEHOLDER")
                                                , NetzwerkVerbindungShared.NetzwerkKommandos.AuswertungLäuft, this.priv_b_AufzeichnungStarten);
                                    byte[] sendArray2 = Serialisierung.ByteArray.AusObjektErzeugen(objekt2);

                                    NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(sendArray2);

                                    System.Threading.Thread.Sleep(5);

                                    // This return only ends the anonymous delegate; it has no
                                    // effect on the outer handler.
                                    return;
                                }));

                                // The second queued message sends AlleModuleAnfordern with a null
                                // payload to every listener. Its in-code note says it tells the
                                // client that the scan is still running.
                                this.BeginInvoke(new System.Windows.Forms.MethodInvoker(delegate
                                {
                                    System.Threading.Thread.Sleep(0);

                                    //Rückmeldung an den Client, dass Scan noch läuft
                                    NetzwerkVerbindungShared.NetzwerkObjekt objekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                                                new NetzwerkVerbindungShared.Authentifizierung("ServiceAccount", "SERVICE_PASSWORD_PLACEHOLDER")
                                                , NetzwerkVerbindungShared.NetzwerkKommandos.AlleModuleAnfordern, null);
                                    byte[] sendArray = Serialisierung.ByteArray.AusObjektErzeugen(objekt);

                                    NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(sendArray);

                                    System.Threading.Thread.Sleep(5);
                                    return;
                                }));
                            }
                            break;
                        // Unknown commands are ignored without a reply, but the logging below
                        // still records them.
                        default:
                            break;
                    } 
                }
                else
                {
                    // Whatever the command, a message whose check failed is answered only through
                    // Netzwerk_Authentifizieren. Nothing else from the switch runs.
                    Netzwerk_Authentifizieren(e.NetzwerkDatenObjekt.Authentifizierung, e.EntfernteIPAdresse);
                }

                #region Benutzeroberfläche aktualisieren

                // Logging runs for every message, authenticated or not, as long as network logging
                // is switched on. Example output: the local time, then "AufzeichnungStarten", then
                // the localized user label, then the user name in quotes.
                if (priv_b_NetzwerkLoggingAktiviert)
                {
                    // Zeitpunkt is converted with ToLocalTime before formatting. A value whose
                    // Kind is already Local stays unchanged, while a UTC value is shifted to local
                    // time.
                    StatusUndMeldungsTextAnzeigen(string.Format("{0} {1} {2}: \"{3}\""
                    , e.Zeitpunkt.ToLocalTime()
                    , e.NetzwerkDatenObjekt.Kommando.ToString()
                    , Lokalisierung.Properties.Resources.Labels_Benutzer
                    , e.NetzwerkDatenObjekt.Authentifizierung.BenutzerName));
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                // Any exception, from the unpacking or from a helper, is handed to the error
                // report with this type and method. The event handler then returns normally, and
                // the client gets no reply for this message.
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }
    }
}
