/*
 * Handles network commands about virtual channels, interfaces, user rights and program information
 * on the form, and sends each answer through the first network plugin. Most handlers look up a
 * virtual channel by GUID across every computer in priv_ComputerListe and keep that model and the
 * tree view uc_BaumStruktur1 in step. They then wrap the result in a NetzwerkObjekt with a command
 * code, serialize it with Serialisierung.ByteArray.AusObjektErzeugen and pass the bytes to
 * NetzwerkPlugins[0]. Replies to one client use the send overload that takes the client's IP
 * address and reuse the client's own authentication; every other message uses the overload without
 * an address and an authentication built from the form's Name and the first database plugin's
 * connection name. Values computed by virtual channels come back through
 * _VirtuellerKanal_evh_BerechneterWertHatSichGeändert and are written to the database, and both
 * plugin lists need an element at index 0 before any of these methods run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using Lokalisierung.Properties;
using FehlerBerichtErstattung;
using Serialisierung;

namespace netLog
{
    public partial class f_netLog : Form
    {
        /// <summary>
        /// Registers a virtual channel that arrives over the network on this machine's computer
        /// entry, hooks it up for database logging and announces it to the other participants.
        /// </summary>
        private void Netzwerk_VirtuellerKanalNeuErstellen(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal, IPAddress in_EntfernteIPAdresse, NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung)
        {
            // The database table for the channel's GUID is created before the existence check, so
            // it is requested on every call, even when the channel is already known; the caller's
            // authentication is passed along for that.
            Datenbank_KanalTabelleAnlegen(in_VirtuellerKanal.GUID, in_Authentifizierung);

            // Set by the search below when any computer in the list already holds a channel with
            // the same GUID; a known GUID makes the rest of the method a no-op, so a repeated
            // request never adds the channel or its event handler twice.
            bool b_KanalExistiert = false;
            for (Int16 i16_Computer = 0; i16_Computer < priv_ComputerListe.Count; i16_Computer++)
                for (Int16 i16_Kanal = 0; i16_Kanal < priv_ComputerListe[i16_Computer].VirtuelleKanäle.Count; i16_Kanal++)
                {
                    KanalBeschreibung.KanalBeschreibung.VirtuellerKanal virtuellerKanal = priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal];

                    if (virtuellerKanal.GUID == in_VirtuellerKanal.GUID)
                    {
                        b_KanalExistiert = true;
                        // Leaves only the inner loop; the outer loop keeps going through the
                        // remaining computers, but the flag stays true once set.
                        break;
                    }
                }

            // Only the entry whose MAC address equals this machine's MACAdresse receives the
            // channel; if no such computer is in the list, nothing is added or sent.
            if (!b_KanalExistiert)
            {
                // suchen des Computers dem der virtuelle Kanal angehängt werden soll
                for (Int16 i16_Computer = 0; i16_Computer < priv_ComputerListe.Count; i16_Computer++)
                {
                    // der richtige Computer gefunden
                    if (priv_ComputerListe[i16_Computer].MACAdresse == this.MACAdresse)
                    {
                        // The model is updated first and the tree view second, both keyed by this
                        // machine's MAC address.
                        priv_ComputerListe[i16_Computer].VirtuellenKanalHinzufügen(in_VirtuellerKanal);
                        uc_BaumStruktur1.VirtuellenKanalHinzufügen(this.MACAdresse, in_VirtuellerKanal);

                        // Looks the channel up again by GUID in the computer's list, so the event
                        // handler and the network payload use the entry as the computer holds it
                        // after VirtuellenKanalHinzufügen.
                        for (Int16 i16_Kanal = 0; i16_Kanal < priv_ComputerListe[i16_Computer].VirtuelleKanäle.Count; i16_Kanal++)
                        {
                            KanalBeschreibung.KanalBeschreibung.VirtuellerKanal virtuellerKanal = priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal];
                            if (virtuellerKanal.GUID == in_VirtuellerKanal.GUID)
                            {
                                // Every computed value of this channel from now on is routed to
                                // _VirtuellerKanal_evh_BerechneterWertHatSichGeändert and stored
                                // in the database.
                                virtuellerKanal.evh_BerechneterWertHatSichGeändert += new EventHandler(_VirtuellerKanal_evh_BerechneterWertHatSichGeändert);
                                // The authentication of outgoing messages uses the form's Name as
                                // user name and the connection name of DatenbankPlugins[0]; the
                                // same pattern recurs in the other sending methods.
                                NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                                    new NetzwerkVerbindungShared.Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                                    NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanal_Hinzugefügt, virtuellerKanal);
                                Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
                                // Sent with the overload that takes no target address, unlike the
                                // replies to a single client further down.
                                this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray);
                                // Ends the whole method after the first match, leaving both loops
                                // at once.
                                return;
                            }
                        }
                        // Also ends the method when the local computer was found but the channel
                        // could not be found again in its list.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one value computed by a virtual channel into the database, with its timestamp
        /// corrected by AufZeitunterschiedKorrigieren.
        /// </summary>
        private void _VirtuellerKanal_evh_BerechneterWertHatSichGeändert(object sender, EventArgs e)
        {
            object[] berechneterWert;

            // The sender is expected to be an object array of at least three elements: index 0 the
            // timestamp as DateTime, index 1 the value as nullable double, index 2 the channel
            // GUID; any other sender makes the following indexing fail.
            berechneterWert = sender as object[];
            Guid guid = (Guid)berechneterWert[2];
            double? dbl_Wert = berechneterWert[1] as double?;

            DateTime dt_Zeitpunkt = AufZeitunterschiedKorrigieren((DateTime)berechneterWert[0]);
            // The two zeros are passed in the positions before the timestamp, the MAC address is
            // always this machine's, and an authentication with empty name and connection is used,
            // because the value comes from a local calculation rather than from a client request.
            Datenbank_NeuenMesswertSchreiben(guid, 0, 0, dt_Zeitpunkt, dbl_Wert.Value, this.MACAdresse, new NetzwerkVerbindungShared.Authentifizierung(string.Empty, string.Empty));
        }

        private void Netzwerk_VirtuellerKanalHinzugefügt(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal)
        {
        }

        /// <summary>
        /// Deletes a virtual channel identified by GUID and tells the other participants about it
        /// before the local copies are dropped.
        /// </summary>
        private void Netzwerk_VirtuellerKanalLöschen(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal, IPAddress in_EntfernteIPAdresse, NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung)
        {
            // The search runs across every computer, and the break below leaves only the inner
            // loop, so a matching GUID on a later computer is handled in the same way.
            for (Int16 i16_Computer = 0; i16_Computer < priv_ComputerListe.Count; i16_Computer++)
                for (Int16 i16_Kanal = 0; i16_Kanal < priv_ComputerListe[i16_Computer].VirtuelleKanäle.Count; i16_Kanal++)
                {
                    KanalBeschreibung.KanalBeschreibung.VirtuellerKanal virtuellerKanal = priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal];
                    if (virtuellerKanal.GUID == in_VirtuellerKanal.GUID)
                    {
                        // The removal notice carries the channel object while it still exists in
                        // the computer's list, before it is deleted below.
                        NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                            new NetzwerkVerbindungShared.Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                            NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanal_Entfernt, virtuellerKanal);
                        Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
                        this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray);

                        // The tree view entry is always removed under this machine's MAC address,
                        // whichever computer the channel was found on.
                        uc_BaumStruktur1.VirtuellenKanalEntfernen(MACAdresse, in_VirtuellerKanal.GUID);
                        // The model is changed after the tree view; both removals happen only when
                        // a matching GUID was found, otherwise the call sends nothing and changes
                        // nothing.
                        priv_ComputerListe[i16_Computer].VirtuellenKanalLöschen(virtuellerKanal);
                        break;
                    }
                }
        }

        private void Netzwerk_VirtuellerKanalEntfernt(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal)
        {
        }

        /// <summary>
        /// Answers a display request for a virtual channel by sending the locally held channel with
        /// the command VirtuellerKanal_AnzeigeAnzeigen.
        /// </summary>
        private void Netzwerk_VirtuellerKanalAnzeigeAnfordern(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal, IPAddress in_EntfernteIPAdresse, NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung)
        {
            for (Int16 i16_Computer = 0; i16_Computer < priv_ComputerListe.Count; i16_Computer++)
                for (Int16 i16_Kanal = 0; i16_Kanal < priv_ComputerListe[i16_Computer].VirtuelleKanäle.Count; i16_Kanal++)
                {
                    KanalBeschreibung.KanalBeschreibung.VirtuellerKanal virtuellerKanal = priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal];
                    // When no channel matches the GUID, nothing is sent; the reply goes through
                    // the overload without an address even though the requester's IP address is
                    // passed in.
                    if (virtuellerKanal.GUID == in_VirtuellerKanal.GUID)
                    {
                        NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                            new NetzwerkVerbindungShared.Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                            NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanal_AnzeigeAnzeigen, virtuellerKanal);
                        Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
                        this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray);
                        break;
                    }
                }
        }

        private void Netzwerk_VirtuellerKanalAnzeigeAnzeigen(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal)
        {
        }

        /// <summary>
        /// Applies a changed configuration from the network to the matching local virtual channel
        /// and confirms the result.
        /// </summary>
        private void Netzwerk_VirtuellerKanalKonfigurationÄndern(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal, DateTime in_ZeitpunktDerÄnderung, NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung)
        {
            for (Int16 i16_Computer = 0; i16_Computer < priv_ComputerListe.Count; i16_Computer++)
                for (Int16 i16_Kanal = 0; i16_Kanal < priv_ComputerListe[i16_Computer].VirtuelleKanäle.Count; i16_Kanal++)
                {
                    if (priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal].GUID == in_VirtuellerKanal.GUID)
                    {
                        // Data first, then settings, are copied from the received channel into the
                        // stored one; the stored object is kept and updated rather than replaced.
                        priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal].KanalDatenÄndern(in_VirtuellerKanal);
                        priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal].KanalEinstellungenÄndern(in_VirtuellerKanal);
                        // The confirmation carries the stored channel after both updates, not the
                        // received object, so receivers see the state this machine actually holds.
                        NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                            new NetzwerkVerbindungShared.Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                            NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanal_KonfigurationÄnderungenBestätigen, priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal]);
                        Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
                        this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray);
                        break;
                    }
                }
        }

        private void Netzwerk_VirtuellerKanalKonfigurationÄnderungenBestätigt(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal)
        {
        }

        private void Netzwerk_VirtuellerKanalKonfigurationDatenGeändert(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal, DateTime in_ZeitpunktDerÄnderung)
        {
        }

        /// <summary>
        /// Replaces the monitored channels and the user code of a virtual channel, recompiles it
        /// and confirms the change.
        /// </summary>
        private void Netzwerk_VirtuellerKanalFunktionÄndern(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal, String in_str_UserCodeFragment, DateTime in_ZeitpunktDerÄnderung, NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung)
        {
            for (Int16 i16_Computer = 0; i16_Computer < priv_ComputerListe.Count; i16_Computer++)
                for (Int16 i16_Kanal = 0; i16_Kanal < priv_ComputerListe[i16_Computer].VirtuelleKanäle.Count; i16_Kanal++)
                {
                    KanalBeschreibung.KanalBeschreibung.VirtuellerKanal virtuellerKanalAktualisieren = priv_ComputerListe[i16_Computer].VirtuelleKanäle[i16_Kanal];
                    if (virtuellerKanalAktualisieren.GUID == in_VirtuellerKanal.GUID)
                    {
                        // The monitored list is cleared before the received entries are added one
                        // by one, so after this block it matches
                        // in_VirtuellerKanal.ZuÜberwachendenKanäle exactly; an empty received list
                        // leaves the channel with none.
                        virtuellerKanalAktualisieren.AlleZuÜberwachendenKanäleEntfernen();

                        for (Int16 i16_Zkanal = 0; i16_Zkanal < in_VirtuellerKanal.ZuÜberwachendenKanäle.Count; i16_Zkanal++)
                        {
                            virtuellerKanalAktualisieren.ZuÜberwachendenKanalHinzufügen(in_VirtuellerKanal.ZuÜberwachendenKanäle[i16_Zkanal]);
                        }

                        // KompilationFreigeben runs before Kompilieren with the new code fragment;
                        // the steps clear, add, release, compile and confirm run in this order on
                        // the same stored channel.
                        virtuellerKanalAktualisieren.KompilationFreigeben();
                        virtuellerKanalAktualisieren.Kompilieren(in_str_UserCodeFragment);

                        // The confirmation is sent after compiling, so it carries the channel as
                        // it stands once Kompilieren has returned.
                        NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                            new NetzwerkVerbindungShared.Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                            NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanal_FunktionÄnderungenBestätigen, virtuellerKanalAktualisieren);
                        Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
                        this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray);
                        break;
                    }
                }
        }

        private void Netzwerk_VirtuellerKanalFunktionÄnderungenBestätigt(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal)
        {
        }

        private void Netzwerk_VirtuellerKanalFunktionDatenGeändert(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal, DateTime in_ZeitpunktDerÄnderung)
        {
        }

        private void Netzwerk_SchnittstelleGefunden(KanalBeschreibung.KanalBeschreibung.Schnittstelle in_Schnittstelle, string in_MACAdresse)
        {
        }

        private void Netzwerk_SchnittstellenAnzeigeAnzeigen(KanalBeschreibung.KanalBeschreibung.Schnittstelle in_Schnittstelle, String in_MACAdresse, IPAddress in_EntfernteIPAdresse)
        {
        }

        /// <summary>
        /// Sends the description of one interface of this machine to the client that asked for it,
        /// identified by the interface name.
        /// </summary>
        private void Netzwerk_SchnittstelleAnzeigeAnfordern(KanalBeschreibung.KanalBeschreibung.Schnittstelle in_Schnittstelle, IPAddress in_EntfernteIPAdresse, NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung)
        {
            // While priv_b_AufzeichnungStarten is true the request is ignored and no answer is
            // sent.
            if (!priv_b_AufzeichnungStarten) 
                for (Int16 i16_Computer = 0; i16_Computer < priv_ComputerListe.Count; i16_Computer++)
                    if (priv_ComputerListe[i16_Computer].MACAdresse == this.Computer.MACAdresse)
                    {
                        for (Int16 i16_Schnittstelle = 0; i16_Schnittstelle < priv_ComputerListe[i16_Computer].Schnittstellen.Count; i16_Schnittstelle++)
                        {
                            KanalBeschreibung.KanalBeschreibung.Schnittstelle schnittstelle = priv_ComputerListe[i16_Computer].Schnittstellen[i16_Schnittstelle];
                            // Interfaces are matched by SchnittstellenName only; the first match
                            // wins.
                            if (in_Schnittstelle.SchnittstellenName == schnittstelle.SchnittstellenName)
                            {
                                // The reply reuses the requester's own authentication and goes
                                // only to the requester's IP address.
                                NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                                    in_Authentifizierung,
                                    NetzwerkVerbindungShared.NetzwerkKommandos.Schnittstelle_AnzeigeAnzeigen, schnittstelle);
                                Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
                                this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray, in_EntfernteIPAdresse);
                                return;
                            }
                        }
                        // After the local computer has been checked, the method ends whether or
                        // not an interface matched, so other computers in the list are never
                        // searched.
                        return;
                    }
        }

        private void Netzwerk_SchnittstelleStatusGeändert(KanalBeschreibung.KanalBeschreibung.Schnittstelle in_Schnittstelle, String in_MACAdresse)
        {
        }

        private void Netzwerk_ModulGefunden(KanalBeschreibung.KanalBeschreibung.Modul in_Modul, String in_MACAdresse, String in_SchnittstellenBezeichnung, double in_dbl_Fortschritt)
        {
        }

        private void Netzwerk_SchaltModulGefunden(KanalBeschreibung.KanalBeschreibung.SchaltModul in_SchaltModul, String in_MACAdresse, String in_SchnittstellenBezeichnung, double in_dbl_Fortschritt)
        {
        }

        private void Netzwerk_KeinModulGefunden(String in_MACAdresse, string in_SchnittstellenBezeichnung, double in_dbl_Fortschritt)
        {
        }

        private void Netzwerk_KanalAnzeigeAnzeigen(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal)
        {
        }

        private void Netzwerk_KanalKonfigurationDatenGeändert(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal, DateTime in_ZeitpunktDerÄnderung)
        {
        }

        private void Netzwerk_KanalKonfigurationÄnderungenBestätigt(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal)
        {
        }

        private void Netzwerk_MACAdresseEingegangen(IPAddress in_EntfernteIPAdresse, string in_MACAdresse)
        {

        }

        private void Netzwerk_StatusMeldungEingegangen(MeldungsAusgabe.StatusEventArgs in_StatusMeldung)
        {
        }

        private void Netzwerk_StatusMeldungEingegangen(MeldungsAusgabe.MeldungenEventArgs in_SystemMeldung)
        {
        }

        private void Netzwerk_SchaltModulAnzeigeAnzeigen(KanalBeschreibung.KanalBeschreibung.SchaltModul in_SchaltModul)
        {
        }

        private void Netzwerk_SchaltModulKonfigurationDatenGeändert(KanalBeschreibung.KanalBeschreibung.SchaltModul in_SchaltModul, DateTime in_ZeitpunktDerÄnderung)
        {
        }

        private void Netzwerk_SchaltModulKonfigurationÄnderungenBestätigt(KanalBeschreibung.KanalBeschreibung.SchaltModul in_SchaltModul)
        {
        }

        /// <summary>
        /// Sends general information about this instance to the network as a five-element object
        /// array.
        /// </summary>
        private void Netzwerk_Informationen()
        {
            // Receivers read the array by position: 0 product version, 1 database port, 2 database
            // IP address, 3 database connection name, 4 current SNTP server address.
            NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                            new NetzwerkVerbindungShared.Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                NetzwerkVerbindungShared.NetzwerkKommandos.InformationenAnzeigen, new object[] { Application.ProductVersion, this.priv_PortNummerDerDatenbank, this.priv_IPAdresseDerDatenbank, this.DatenbankPlugins[0].DatenbankVerbindungsName(), SNTPClient.AktuelleServerAdresse });
            Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
            this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray);
        }

        /// <summary>
        /// Tells a single client which rights it has, using the client's own authentication and the
        /// client's IP address as target.
        /// </summary>
        private void Netzwerk_FehlendeRechte(NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung, bool in_b_DarfInitialisieren, bool in_b_DarfEinstellungenVerändern, bool in_b_DarfAufzeichnungVerändern, IPAddress in_IPAdresseDesClients)
        {
            // The flag order in the payload is initialise, change settings, change recording;
            // Netzwerk_Authentifizieren sends its flags in a different order.
            NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                in_Authentifizierung, NetzwerkVerbindungShared.NetzwerkKommandos.ZugriffsrechteHinzufügen, new object[] { in_b_DarfInitialisieren, 
                in_b_DarfEinstellungenVerändern, in_b_DarfAufzeichnungVerändern });
            Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
            this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray, in_IPAdresseDesClients);
        }

        /// <summary>
        /// Tells a single client whether a recording is running, as a one-element object array
        /// holding the flag.
        /// </summary>
        private void Netzwerk_AufzeichnungLäuft(NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung, bool in_b_AufzeichnungLäuft, IPAddress in_IPAdresseDesClients)
        {
            NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                in_Authentifizierung, NetzwerkVerbindungShared.NetzwerkKommandos.AufzeichnungLäuft, new object[] { in_b_AufzeichnungLäuft });
            Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
            this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray, in_IPAdresseDesClients);
        }

        /// <summary>
        /// Checks a client's credentials against the database, sends the result to that client and
        /// shows it in the form's status text.
        /// </summary>
        private void Netzwerk_Authentifizieren(NetzwerkVerbindungShared.Authentifizierung in_Authentifizierung, IPAddress in_IPAdresseDesClients)
        {
            bool b_DarfEinstellungenVerändern = false;
            bool b_DarfAufzeichnungVerändern = false;
            bool b_DarfInitialisieren = false;
            // The returned user ID doubles as the success indicator: zero or more means the
            // credentials were accepted, a negative value means access denied; the three out flags
            // hold the rights found for the user.
            Int64 i64_UserID = this.Datenbank_AuthentifizierungPrüfen(in_Authentifizierung, out b_DarfEinstellungenVerändern, out b_DarfAufzeichnungVerändern, out b_DarfInitialisieren);

            // Payload order is user ID, change settings, initialise, change recording, which
            // differs from the order used by Netzwerk_FehlendeRechte; receivers must read it by
            // this position.
            NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                in_Authentifizierung, NetzwerkVerbindungShared.NetzwerkKommandos.BenutzerAuthentifizieren, new object[] { i64_UserID, b_DarfEinstellungenVerändern,b_DarfInitialisieren,b_DarfAufzeichnungVerändern});
            Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
            // The reply is sent whatever the outcome, so a refused client also gets its answer,
            // with a negative ID.
            NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray, in_IPAdresseDesClients);

            // The status text is built in a delegate because it touches the form's controls.
            MethodInvoker invoker = delegate
            {
                // Example: an ID of 5 shows the time, the user label, the user name, the
                // authenticate label and OK; an ID of -1 shows the time, the user label, the user
                // name and the access-denied label with an exclamation mark.
                if (i64_UserID >= 0)
                    StatusUndMeldungsTextAnzeigen(string.Format("{0} {1}:{2} {3} {4}",
                    KorrigierteUniverselleUhrzeit.ToLocalTime(), Resources.Labels_Benutzer, in_Authentifizierung.BenutzerName, Resources.Labels_Authentifizieren, Resources.Labels_OK));
                else
                    StatusUndMeldungsTextAnzeigen(string.Format("{0} {1}:{2} {3}!",
                    KorrigierteUniverselleUhrzeit.ToLocalTime(), Resources.Labels_Benutzer, in_Authentifizierung.BenutzerName, Resources.Labels_ZugriffVerweigert));
            };
            // BeginInvoke queues the delegate on the thread that owns the form's handle and
            // returns at once, so this method does not wait for the status text to be shown.
            BeginInvoke(invoker);
        }

        /// <summary>
        /// Starts a fresh search for interfaces: announces the search, empties the tree view and
        /// the local model, lets every available communication plugin list its interfaces and then
        /// announces the virtual channels that remain.
        /// </summary>
        private void Netzwerk_SchnittstellenAuflisten()
        {
            // While priv_b_AufzeichnungStarten is true the whole search is skipped.
            if (!priv_b_AufzeichnungStarten)
            {
                try
                {
                    NetzwerkVerbindungShared.NetzwerkObjekt netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                    new NetzwerkVerbindungShared.Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                        NetzwerkVerbindungShared.NetzwerkKommandos.SchnittstellenAuflisten, MACAdresse);
                    Byte[] byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
                    // The request carrying this machine's MAC address goes out before any local
                    // state is cleared.
                    NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray);

                    // When the tree view holds no computer yet, one entry for this machine is
                    // created from its IP and MAC address and added to both the model list and the
                    // tree, so both start from the same computer object.
                    if (uc_BaumStruktur1.ComputerListe.Count <= 0)
                    {
                        KanalBeschreibung.KanalBeschreibung.Computer computer = new KanalBeschreibung.KanalBeschreibung.Computer(this.IPAdresse, this.MACAdresse);
                        priv_ComputerListe.Add(computer);
                        uc_BaumStruktur1.ComputerHinzufügen(computer);
                    }

                    // The tree is cleared in three steps: interfaces and virtual channels of this
                    // machine first, then everything that remains.
                    uc_BaumStruktur1.AlleSchnittstellenEntfernen(MACAdresse);
                    uc_BaumStruktur1.AlleVirtuellenKanäleEntfernen(MACAdresse);
                    uc_BaumStruktur1.AllesEntfernen();

                    // AllesLöschen empties each computer's contents, but the computers themselves
                    // stay in priv_ComputerListe.
                    for (Int16 i16_Computer = 0; i16_Computer < priv_ComputerListe.Count; i16_Computer++)
                        priv_ComputerListe[i16_Computer].AllesLöschen();

                    // A missing list is replaced by a new empty one; an existing empty list is
                    // also replaced, which leaves it empty.
                    if (KommunikationsPlugins == null || KommunikationsPlugins.Count == 0)
                        KommunikationsPlugins = new List<KommunikationShared.iKommunikation>();

                    // Set to the number of plugin types before any of them is started, so it also
                    // counts types whose creation fails in the loop below.
                    priv_i32_AnzahlDerPluginsDieNachSchnittstellenSuchen = VorhandeneKommunikationsPlugins.Count;

                    KommunikationShared.iKommunikation plugin;
                    foreach (Type type in VorhandeneKommunikationsPlugins)
                        try
                        {
                            // Each type is created with type.Name passed as the assembly name and
                            // type.ToString() as the type name, and the unwrapped instance is cast
                            // to iKommunikation; a failed cast yields null, and the next line then
                            // throws and lands in the catch below.
                            plugin = Activator.CreateInstance(type.Name, type.ToString()).Unwrap() as KommunikationShared.iKommunikation;
                            // The handler is attached before VerfügbareSchnittstellenAuflisten is
                            // called, so interfaces reported during that call already reach
                            // _Plugin_evh_SchnittstelleGefunden.
                            plugin.evh_SchnittstelleGefunden += new KommunikationShared.SchnittstelleGefundenEventHandler(_Plugin_evh_SchnittstelleGefunden);
                            plugin.VerfügbareSchnittstellenAuflisten();
                        }
                        catch (Exception ex)
                        {
                            // A failure is reported for this plugin type only; the loop then goes
                            // on with the next type.
                            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), ex);
                        }

                    // Every virtual channel still listed under the tree view's computers after the
                    // clearing above is announced again with VirtuellerKanal_Hinzugefügt, one
                    // message per channel.
                    foreach (KanalBeschreibung.KanalBeschreibung.Computer computer in uc_BaumStruktur1.ComputerListe)
						foreach (KanalBeschreibung.KanalBeschreibung.VirtuellerKanal virtuellerKanal in computer.VirtuelleKanäle)
                        {
                            netzwerkObjekt = new NetzwerkVerbindungShared.NetzwerkObjekt(
                                new NetzwerkVerbindungShared.Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()),
                                NetzwerkVerbindungShared.NetzwerkKommandos.VirtuellerKanal_Hinzugefügt, virtuellerKanal);
                            byteArray = Serialisierung.ByteArray.AusObjektErzeugen(netzwerkObjekt);
                            NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(byteArray);
                        }
                }
                catch (Exception ex)
                {
                    // Any other error in the search is reported here, and the steps after the
                    // failing one are skipped.
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), ex);
                }
            }
        }
    }
}
