/*
 * Handles commands arriving over the network that concern this computer's interfaces, channels,
 * switch modules and recording state. Each handler finds the entry in priv_ComputerListe whose
 * MACAdresse equals Computer.MACAdresse, then the interface by SchnittstellenName or the channel
 * or switch module by serial number. Changes go into that local list, into the matching plugins in
 * KommunikationsPlugins and, for channels and switch modules, into the database. The result is
 * packed into a NetzwerkObjekt, serialized with ByteArray.AusObjektErzeugen and sent through
 * NetzwerkPlugins[0], either to the requesting address or with no target address. Most exceptions
 * go to FehlerBerichtErstattung.Erzeugen and are not rethrown.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Media;
using System.Collections.Generic;
using System.Reflection;
using System.Net;

using KanalBeschreibung;
using KanalBeschreibung.KanalBeschreibung;
using MeldungsAusgabe;
using KommunikationShared;
using uiModulBaumStruktur;
using DatenbankVerbindungShared;
using NetzwerkVerbindungShared;
using Serialisierung;
using WerteTypen;
using Logging;
using SchaltFunktionShared;

using ProgrammStatusAnzeige = uiModulBaumStruktur.uc_BaumStruktur.ProgrammStatusAnzeige;
using FehlerBerichtErstattung;
using GUIModulKonfiguration;

namespace netLog
{
	public partial class f_netLog : Form
	{ 
        #region Netzwerk Events

        /// <summary>
        /// Applies a new interface configuration in three steps. First it overwrites the stored
        /// interface with the same name. Then it reconciles KommunikationsPlugins: a plugin with
        /// the same name and type is closed, re-identified, reopened and its new state sent, while
        /// a plugin with the same name but another type is detached, closed, removed and announced
        /// with NetzwerkclientHandlerBeenden. Finally, if no plugin of the same name and type was
        /// found, a new one is created, subscribed and opened.
        /// </summary>
        private void Netzwerk_SchnittstellenKonfigurationÄndern(Schnittstelle in_Schnittstelle)
        {
            // While recording runs, interface reconfiguration is refused and the method returns
            // without any action or reply.
            if (priv_b_AufzeichnungStarten == false)
            {
                Int16 i;
                Int16 z;
                // zaehler counts the plugins the foreach finishes without breaking. After the loop
                // it is used as an index into KommunikationsPlugins to pass on the language
                // setting.
                Int16 zaehler;

                // First pass: only the stored configuration is replaced here, so the later plugin
                // steps read the already updated entry. An exception here is reported, and the
                // plugin handling below still runs.
                try
                {
                    for (i = 0; i < priv_ComputerListe.Count; i++)
                    {
                        if (priv_ComputerListe[i].MACAdresse == Computer.MACAdresse)
                        {
                            for (z = 0; z < priv_ComputerListe[i].Schnittstellen.Count; z++)
                            {
                                  // Interfaces are matched by name only; the first match is
                                  // replaced and the inner loop ends.
                                  if (in_Schnittstelle.SchnittstellenName == priv_ComputerListe[i].Schnittstellen[z].SchnittstellenName)
                                  {
                                      priv_ComputerListe[i].Schnittstellen[z] = in_Schnittstelle;
                                      break;
                                  }
                            }
                            // Only the first computer entry with this computer's MAC address is
                            // updated.
                            break;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                }

                string SchnittstellenName = in_Schnittstelle.SchnittstellenName;
                Type PluginTyp = in_Schnittstelle.PluginType;
    
                // Without a plugin type, only the stored configuration changes and no plugin is
                // started, stopped or reconfigured.
                if (PluginTyp != null)
                {
                    // Set only when a running plugin has both the same interface name and exactly
                    // the requested runtime type. When it ends up false, a new plugin instance is
                    // created further down.
                    Boolean PluginSchonGestartet = false;
                    zaehler = 0;
                    try
                    {
                        foreach (iKommunikation Kommunikation in KommunikationsPlugins) 
                        {
                            if (Kommunikation.SchnittstellenName == in_Schnittstelle.SchnittstellenName)
                            {
                                // GetType() compares the exact runtime type, so a plugin of a
                                // derived or related type counts as a different type and goes to
                                // the teardown branch.
                                if (Kommunikation.GetType() == PluginTyp)
                                {
                                    PluginSchonGestartet = true;
                                     for (i = 0; i < priv_ComputerListe.Count; i++)
                                     {
                                         if (priv_ComputerListe[i].MACAdresse == Computer.MACAdresse)
                                         {
                                             try
                                             {
                                                 for (z = 0; z < priv_ComputerListe[i].Schnittstellen.Count; z++)
                                                 {
                                                     try
                                                     {
                                                         if (in_Schnittstelle.SchnittstellenName == priv_ComputerListe[i].Schnittstellen[z].SchnittstellenName)
                                                         {
                                                             try
                                                             {
                                                                 // An open plugin is closed first. The wait loops
                                                                 // poll StatusAnfordern, and Thread.Sleep(0) only
                                                                 // gives up the rest of the time slice. There is no
                                                                 // timeout: each loop ends only when the awaited
                                                                 // status or KonnteNichtÖffnen is reported.
                                                                 if (Kommunikation.StatusAnfordern() != Schnittstelle.Status.Offline)
                                                                 {
                                                                     Kommunikation.VerbindungSchliessen();
                                                                     while (Kommunikation.StatusAnfordern() != Schnittstelle.Status.Offline)
                                                                     {
                                                                         Thread.Sleep(0);
                                                                         if (Kommunikation.StatusAnfordern() == Schnittstelle.Status.KonnteNichtÖffnen)
                                                                             break;
                                                                     }
                                                                 }

                                                                 // The module tree entries for this interface are
                                                                 // cleared before the plugin is re-identified with
                                                                 // the interface name and this computer's MAC address
                                                                 // and then reopened.
                                                                 uc_BaumStruktur1.AlleModuleLöschen(MACAdresse, in_Schnittstelle.SchnittstellenName);
                                                                 Kommunikation.SchnittstellenIdentifikation(in_Schnittstelle.SchnittstellenName, MACAdresse);

                                                                 // A plugin reporting KonnteNichtÖffnen after
                                                                 // re-identification is not reopened. Its status is
                                                                 // still stored and sent below.
                                                                 if (Kommunikation.StatusAnfordern() != Schnittstelle.Status.KonnteNichtÖffnen)
                                                                 {
                                                                     Kommunikation.VerbindungÖffnen();
                                                                     while (Kommunikation.StatusAnfordern() != Schnittstelle.Status.Verbunden)
                                                                     {
                                                                         Thread.Sleep(0);
                                                                         if (Kommunikation.StatusAnfordern() == Schnittstelle.Status.KonnteNichtÖffnen)
                                                                             break;
                                                                     }
                                                                 }
                                                                 
                                                                 // The stored interface is replaced by the incoming
                                                                 // one, and its status is taken from the plugin after
                                                                 // the wait. This status may be Verbunden,
                                                                 // KonnteNichtÖffnen or any state present when the
                                                                 // reopen step was skipped.
                                                                 priv_ComputerListe[i].Schnittstellen[z] = in_Schnittstelle;
                                                                 priv_ComputerListe[i].Schnittstellen[z].SchnittstellenStatus = Kommunikation.StatusAnfordern();
                                                                 // This reply authenticates with the form's Name and
                                                                 // the connection name of the first database plugin.
                                                                 // It is sent without a target address.
                                                                 NetzwerkObjekt SchnittstellenÄnderung = new NetzwerkObjekt(new Authentifizierung(this.Name, DatenbankPlugins[0].DatenbankVerbindungsName()), NetzwerkKommandos.SchnittstellenKonfigurationÄndern, priv_ComputerListe[i].Schnittstellen[z]);
                                                                 Byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(SchnittstellenÄnderung);
                                                                 NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ);
                                                                 // Leaves the interface loop once the matching
                                                                 // interface has been handled.
                                                                 break;
                                                             }
                                                             catch (Exception Ex)
                                                             {
                                                                 FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                                                             }
                                                         }
                                                     }
                                                     catch (Exception Ex)
                                                     {
                                                         FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                                                     }
                                                 }
                                                 // Leaves the computer loop after this computer's
                                                 // entry is processed. The foreach over plugins
                                                 // continues with the next plugin, and zaehler is
                                                 // incremented.
                                                 break;
                                             }
                                             catch (Exception Ex)
                                             {
                                                 FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                                                 break;
                                             }
                                         }
                                     }
                                 }
                                 else
                                 {
                                     // Same interface name but different plugin type: the old
                                     // plugin is torn down. PluginSchonGestartet stays false, so
                                     // an instance of the requested type is created afterwards.
                                     PluginSchonGestartet = false;
                                     // The form's handlers are detached before closing, so status
                                     // changes raised during shutdown no longer reach them.
                                     Kommunikation.evh_SchnittstellenStatusGeändert -= new SchnittstellenStatusGeändertEventHandler(_Plugin_evh_SchnittstellenStatusGeändert);
                                     Kommunikation.evh_ModulGefunden -= new ModulGefundenEventHandler(_Plugin_evh_ModulGefunden);
                                     Kommunikation.evh_KanalGefunden -= new KanalGefundenEventHandler(_Plugin_evh_KanalGefunden);
                                     Kommunikation.evh_WertAngekommen -= new ÜbertragungEventHandler(_Plugin_evh_WertAngekommen);
                                     Kommunikation.evh_SchnittstelleGefunden -= new SchnittstelleGefundenEventHandler(_Plugin_evh_SchnittstelleGefunden);
                                     
                                     Kommunikation.VerbindungSchliessen();

                                    // Same polling wait as above, ending on Offline or
                                    // KonnteNichtÖffnen.
                                    while (Kommunikation.StatusAnfordern() != Schnittstelle.Status.Offline)
                                    {
                                        Thread.Sleep(0);
                                        if (Kommunikation.StatusAnfordern() == Schnittstelle.Status.KonnteNichtÖffnen)
                                            break;
                                    }

                                    uc_BaumStruktur1.AlleModuleLöschen(MACAdresse, in_Schnittstelle.SchnittstellenName);

                                    // The incoming interface's content is cleared and the plugin
                                    // is removed from KommunikationsPlugins. The break below must
                                    // follow immediately, because continuing a foreach after
                                    // modifying a standard .NET collection makes the enumerator
                                    // throw.
                                    in_Schnittstelle.AllesLöschen();
                                    KommunikationsPlugins.Remove(Kommunikation);

                                    // The cleared interface is sent with
                                    // NetzwerkclientHandlerBeenden, without a target address.
                                    NetzwerkObjekt SchnittstellenÄnderung = new NetzwerkObjekt(new Authentifizierung("service_user", "<SERVICE_PASSWORD>"), NetzwerkKommandos.NetzwerkclientHandlerBeenden, in_Schnittstelle);
                                    Byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(SchnittstellenÄnderung);
                                    NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ);
                                    break;
                                }

                            }
                            zaehler++;
                        }
                    }
                    catch (Exception Ex)
                    {
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                    }

                    try
                    {
                        // A new plugin is created only when no running plugin matched both name
                        // and type.
                        if (!PluginSchonGestartet)
                        {
                            try
                            {
                                // The type must be a concrete class that implements
                                // iKommunikation. Otherwise an InvalidCastException carrying the
                                // type name is thrown and reported by the catch below, and no
                                // plugin is added.
                                if (!PluginTyp.IsClass || PluginTyp.IsAbstract || !typeof(iKommunikation).IsAssignableFrom(PluginTyp))
                                    throw new InvalidCastException(PluginTyp.ToString());
                                // This Activator.CreateInstance overload takes an assembly name
                                // and a full type name and returns an ObjectHandle. Here the
                                // type's short Name is passed as the assembly name, so the plugin
                                // type is found only if its assembly loads under that name.
                                iKommunikation neuerPlugin = Activator.CreateInstance(PluginTyp.Name, PluginTyp.ToString()).Unwrap() as iKommunikation;
                                // The plugin is identified by interface name and MAC address, and
                                // its events and language are wired, before VerbindungÖffnen is
                                // called.
                                neuerPlugin.SchnittstellenIdentifikation(in_Schnittstelle.SchnittstellenName, MACAdresse);
                                neuerPlugin.evh_SchnittstellenStatusGeändert += new SchnittstellenStatusGeändertEventHandler(_Plugin_evh_SchnittstellenStatusGeändert);
                                neuerPlugin.evh_ModulGefunden += new ModulGefundenEventHandler(_Plugin_evh_ModulGefunden);
                                neuerPlugin.evh_KanalGefunden += new KanalGefundenEventHandler(_Plugin_evh_KanalGefunden);
                                neuerPlugin.evh_WertAngekommen += new ÜbertragungEventHandler(_Plugin_evh_WertAngekommen);
                                neuerPlugin.evh_SchnittstelleGefunden += new SchnittstelleGefundenEventHandler(_Plugin_evh_SchnittstelleGefunden);
                                neuerPlugin.Sprache(Sprache);

                                // The plugin joins KommunikationsPlugins before opening, so it
                                // stays in the list even if opening ends with KonnteNichtÖffnen.
                                KommunikationsPlugins.Add(neuerPlugin);
                                neuerPlugin.VerbindungÖffnen();

                                // Waits until the new plugin reports Verbunden or
                                // KonnteNichtÖffnen, with no timeout.
                                while (neuerPlugin.StatusAnfordern() != Schnittstelle.Status.Verbunden)
                                {
                                    Thread.Sleep(0);
                                    if (neuerPlugin.StatusAnfordern() == Schnittstelle.Status.KonnteNichtÖffnen)
                                        break;
                                }
                            }
                            catch (Exception Ex)
                            {
                                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                    }

                    try
                    {
                        // The language is passed only when zaehler is a valid index. For example,
                        // with three plugins and no early break, zaehler is 3, which equals Count,
                        // so nothing is called.
                        if (!(KommunikationsPlugins.Count <= zaehler || zaehler < 0) )
                            if(!(KommunikationsPlugins[zaehler] == null))
                                KommunikationsPlugins[zaehler].Sprache(Sprache);
                    }
                    catch (Exception Ex)
                    {
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels a running module search. It looks for the first plugin with the same runtime
        /// type and interface name, calls SucheAbbrechen and reports ModulsucheAbbrechen. If
        /// checking one plugin throws, the error is reported and the loop moves on to the next
        /// plugin.
        /// </summary>
        private void Netzwerk_ModulSucheAbbrechen(Schnittstelle in_Schnittstelle)
        {
            // Ignored while recording runs.
            if (priv_b_AufzeichnungStarten == false)
            {
                Type PluginTyp = in_Schnittstelle.PluginType;

                foreach (iKommunikation Kommunikation in KommunikationsPlugins)
                {
                    try
                    {
                        if (Kommunikation.GetType() == PluginTyp && Kommunikation.SchnittstellenName == in_Schnittstelle.SchnittstellenName)
                        {
                            Kommunikation.SucheAbbrechen();

                            // Defaults to the interface received from the network, in case the
                            // tree yields no owning computer or no interface of that name.
                            Schnittstelle AbgebrocheneSchnittstelle = in_Schnittstelle;

                            Computer comp;
                            // The owning computer is looked up in the module tree. When one is
                            // found, its own interface instance with the same name is sent instead
                            // of the received one.
                            uc_BaumStruktur1.ZugehörigenComputerErmitteln(in_Schnittstelle, out comp);

                            if (comp != null)
                            {
                                foreach (Schnittstelle s in comp.Schnittstellen)
                                {
                                    if (s.SchnittstellenName == AbgebrocheneSchnittstelle.SchnittstellenName)
                                    {
                                        AbgebrocheneSchnittstelle = s;
                                        break;
                                    }
                                }
                            }

                            NetzwerkObjekt SchnittstellenStatus = new NetzwerkObjekt(new Authentifizierung("service_user", "<SERVICE_PASSWORD>"), NetzwerkKommandos.ModulsucheAbbrechen, AbgebrocheneSchnittstelle);
                            Byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(SchnittstellenStatus);
                            NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ);
                            // Only the first matching plugin is cancelled and reported.
                            break;

				        }
                    }
                    catch (Exception Ex)
                    {
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a module search on one interface of this computer. The stored interface with the
        /// same name is located, then the plugin whose runtime type equals the incoming PluginType
        /// and whose name matches. The tree and the interface content are cleared,
        /// ModulsucheStarten is sent with the cleared interface, and then the plugin searches.
        /// </summary>
        private void Netzwerk_ModulSucheStarten(Schnittstelle in_Schnittstelle)
        {
            // Ignored while recording runs.
            if (priv_b_AufzeichnungStarten == false)
            {
                Int16 i;
                Int16 z;

                for (i = 0; i < priv_ComputerListe.Count; i++)
                {
                    if (priv_ComputerListe[i].MACAdresse == Computer.MACAdresse)
                    {
                        for (z = 0; z < priv_ComputerListe[i].Schnittstellen.Count; z++)
                        {
                              if (priv_ComputerListe[i].Schnittstellen[z].SchnittstellenName == in_Schnittstelle.SchnittstellenName)
                              {
                                  // The plugin type is read from the incoming interface, not from
                                  // the stored one, while the name is matched against the stored
                                  // interface.
                                  Type PluginTyp = in_Schnittstelle.PluginType;

                                  if (PluginTyp != null)
                                  {
                                      try
                                      {
                                          foreach (iKommunikation Kommunikation in KommunikationsPlugins)
                                          {
                                              if (Kommunikation.GetType() == PluginTyp && Kommunikation.SchnittstellenName == priv_ComputerListe[i].Schnittstellen[z].SchnittstellenName)
                                              {
                                                  try
                                                  {
                                                      // Clearing happens before the message is sent, so
                                                      // receivers get the interface without modules before
                                                      // any modules are rediscovered.
                                                      uc_BaumStruktur1.AlleModuleLöschen(MACAdresse, priv_ComputerListe[i].Schnittstellen[z].SchnittstellenName);
                                                      priv_ComputerListe[i].Schnittstellen[z].AllesLöschen();
                              
                                                      NetzwerkObjekt ModulSuche = new NetzwerkObjekt(new Authentifizierung("service_user", "<SERVICE_PASSWORD>"), NetzwerkKommandos.ModulsucheStarten, priv_ComputerListe[i].Schnittstellen[z]);
                                                      Byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(ModulSuche);
                                                      NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ);

                                                      // The search starts only after the announcement has
                                                      // been sent.
                                                      Kommunikation.VorhandeneModuleErmitteln(false);
                                                  }
                                                  catch (Exception Ex)
                                                  {
                                                      FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                                                  }

                                                  // When function logging is on, a status line is
                                                  // written with local time, the search label, the
                                                  // interface name and the plugin type.
                                                  if (priv_b_FunktionsLoggingAktiviert)
                                                      this.StatusUndMeldungsTextAnzeigen(String.Format("{0} {1} {2}({3})", KorrigierteUniverselleUhrzeit.ToLocalTime(), Lokalisierung.Properties.Resources.Labels_ModuleSuchen, in_Schnittstelle.SchnittstellenName, in_Schnittstelle.PluginType.ToString()));
                                                  break;
                                              }
                                          }
                                      }
                                      catch (Exception Ex)
                                      {
                                          FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodInfo.GetCurrentMethod(), Ex);
                                          // After an exception in the plugin loop, the interface
                                          // loop continues with the next index instead of reaching
                                          // the break below.
                                          continue;
                                      }
                                      // Stops scanning interfaces once the one with the matching
                                      // name has been handled, whether or not a plugin matched it.
                                      break;
                                  }
                              }
                        }
                    }
                }
            }
        }

	    /// <summary>
	    /// Answers a request for one channel's configuration, sending it only to the requesting
	    /// address. It searches this computer's interfaces in order for the serial and channel
	    /// number. Nothing is sent if none of them holds the channel.
	    /// </summary>
	    private void Netzwerk_KanalAnzeigeAnfordern(Kanal in_Kanal, IPAddress in_EntfernteIPAdresse, Authentifizierung in_Authentifizierung)
	    {
	        // SerienNummer is a nullable value here, and .Value throws InvalidOperationException
	        // when it has none. No exception handling surrounds this method.
	        decimal SerienNummer = in_Kanal.SerienNummer.Value;
	        Int16 KanalNummer = in_Kanal.KanalNummer;

	        Int16 i, z;
	        Schnittstelle sch;
	        Kanal AktKanal;

	        for (i = 0; i < priv_ComputerListe.Count; i++)
	        {
	            if (priv_ComputerListe[i].MACAdresse == Computer.MACAdresse)
	            {
                    for (z = 0; z < priv_ComputerListe[i].Schnittstellen.Count; z++)
                    {
                        sch = priv_ComputerListe[i].Schnittstellen[z];
                        
                        AktKanal = sch.KanalSuchen(SerienNummer, KanalNummer);

                        if (AktKanal != null)
	                    {
	                        // The reply reuses the caller's authentication and carries the local
	                        // channel object found in the interface.
	                        NetzwerkObjekt KanalKonfiguration = new NetzwerkObjekt(in_Authentifizierung, NetzwerkKommandos.KanalKonfiguration, AktKanal);
	                        Byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(KanalKonfiguration);
	                        NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ, in_EntfernteIPAdresse);
	                        return;
	                    }
                    }
                    // Returns after this computer's interfaces have been searched, so other
                    // entries in the list are never examined.
                    return;
	            }
	        }
        }

		/// <summary>
		/// Applies an incoming channel configuration. It first writes it to the database, then
		/// locates the channel on this computer's interfaces and detects changes in recording use
		/// or cycle time. It pushes changed alarm values to the plugins serving that interface,
		/// stores the settings, logs an event if needed, updates switch channels and sends the
		/// resulting local channel to all peers.
		/// </summary>
		private void Netzwerk_KanalKonfigurationÄndern(Kanal in_Kanal, DateTime in_ÄnderungsZeitpunkt, Authentifizierung in_Authentifizierung)
		{
		    // The database write happens before and independently of the local lookup. It runs
		    // even when no local interface knows the channel.
		    Datenbank_KanalKonfigurationÄndern(in_Kanal, in_ÄnderungsZeitpunkt, in_Authentifizierung);

		    Int16 i, z;
		    Schnittstelle sch;
		    Kanal LokalerKanal;

		    for (i = 0; i < priv_ComputerListe.Count; i++)
		    {
		        if (priv_ComputerListe[i].MACAdresse == Computer.MACAdresse)
		        {
		            for (z = 0; z < priv_ComputerListe[i].Schnittstellen.Count; z++)
		            {
		                sch = priv_ComputerListe[i].Schnittstellen[z];
		                Boolean ZyklusZeitGeändert = false;
		                Boolean NameGeändert = false;

		                LokalerKanal = sch.KanalSuchen((Decimal)in_Kanal.SerienNummer, in_Kanal.KanalNummer);

		                if (LokalerKanal != null)
		                {
		                    // ZyklusZeitGeändert also covers a change of recording use. For
		                    // example, local null and incoming true counts as changed, local true
		                    // and incoming false counts as changed, and local true with incoming
		                    // null counts as unchanged.
		                    if (LokalerKanal.VerwendeKanalInAufzeichnung.HasValue && in_Kanal.VerwendeKanalInAufzeichnung.HasValue)
		                    {
		                        if (LokalerKanal.VerwendeKanalInAufzeichnung != in_Kanal.VerwendeKanalInAufzeichnung)
		                            ZyklusZeitGeändert = true;
		                    }
		                    else if (in_Kanal.VerwendeKanalInAufzeichnung.HasValue)
		                    {
		                        ZyklusZeitGeändert = true;
		                    }

		                    // Cycle time is compared only if recording use did not already mark a
		                    // change.
		                    if (ZyklusZeitGeändert == false)
		                        if (LokalerKanal.ZyklusZeit != in_Kanal.ZyklusZeit)
		                            ZyklusZeitGeändert = true;

		                    if (in_Kanal.BeschreibungName != LokalerKanal.BeschreibungName)
		                        NameGeändert = true;
		                    if (NameGeändert == false)
		                        if (in_Kanal.BeschreibungText != LokalerKanal.BeschreibungText)
		                            NameGeändert = true;

		                    // The empty branch means plugins are touched only when at least one of
		                    // the three alarm values differs.
		                    if (in_Kanal.AlarmMinWert == LokalerKanal.AlarmMinWert &&
		                        in_Kanal.AlarmMaxWert == LokalerKanal.AlarmMaxWert &&
		                        in_Kanal.AlarmVerzögerung == LokalerKanal.AlarmVerzögerung)
		                    {
		                    }
		                    else
		                    {
		                        if (KommunikationsPlugins != null && KommunikationsPlugins.Count > 0)
		                        {
		                            foreach(iKommunikation pl in KommunikationsPlugins)
		                            {
		                                // Only plugins serving the interface that holds this
		                                // channel receive the values.
		                                if (pl != null && pl.SchnittstellenName == sch.SchnittstellenName)
		                                {
		                                    // Each alarm value is written separately, and only
		                                    // when it differs and the incoming value is not null.
		                                    // For example, local min 5 and incoming min 10 with
		                                    // max and delay unchanged gives one WertSetzen call
		                                    // with 10. Clearing a value to null writes nothing to
		                                    // the device.
		                                    if (in_Kanal.AlarmMinWert != LokalerKanal.AlarmMinWert)
		                                    {
		                                        if (in_Kanal.AlarmMinWert != null)
                                                    pl.WertSetzen((Decimal) LokalerKanal.SerienNummer, LokalerKanal.KanalNummer,
		                                                              WerteTypen.WerteTyp.Double, (Double) in_Kanal.AlarmMinWert);
		                                    }
                                            if(in_Kanal.AlarmMaxWert != LokalerKanal.AlarmMaxWert)
                                            {
                                                if (in_Kanal.AlarmMaxWert != null)
                                                {
                                                    pl.WertSetzen((Decimal) LokalerKanal.SerienNummer, LokalerKanal.KanalNummer,
		                                                              WerteTypen.WerteTyp.Single, (Double) in_Kanal.AlarmMaxWert);
                                                }
                                            }
                                            if (in_Kanal.AlarmVerzögerung != LokalerKanal.AlarmVerzögerung)
                                            {
                                                if (in_Kanal.AlarmVerzögerung != null)
                                                {
                                                    pl.WertSetzen((Decimal) LokalerKanal.SerienNummer, LokalerKanal.KanalNummer,
		                                                              WerteTypen.WerteTyp.UInt16, (Double) in_Kanal.AlarmVerzögerung);
                                                }
                                            }
                                        }
		                            }
		                        }
		                    }

		                    // The channel is looked up again after KanalEinstellungenÄndern, so
		                    // the event log, switch update and reply below use the updated local
		                    // object.
		                    sch.KanalEinstellungenÄndern(in_Kanal);
		                    LokalerKanal = sch.KanalSuchen((Decimal) in_Kanal.SerienNummer, in_Kanal.KanalNummer);

		                    // A change in recording use or cycle time is logged as a measurement
		                    // record with value 0 at the corrected UTC time. The _SollWert event
		                    // code is used only when the updated channel is used in recording and
		                    // recording is currently running; otherwise the plain event code is
		                    // written.
		                    if (ZyklusZeitGeändert == true)
		                    {
		                        Int64 Event;
		                        if (LokalerKanal.VerwendeKanalInAufzeichnung == true)
		                        {
		                            Event = (Int64) EventLog.KonfigurationEinesKanalsWurdeGeändert;
		                            if (priv_b_AufzeichnungStarten == true)
		                                Event = (Int64) EventLog.KonfigurationEinesKanalsWurdeGeändert_SollWert;

		                            Datenbank_NeuenMesswertSchreiben((Decimal) LokalerKanal.SerienNummer, LokalerKanal.KanalNummer, Event,
		                                                             0, KorrigierteUniverselleUhrzeit, 0,
		                                                             this.MACAdresse,
		                                                             new Authentifizierung("service_user",
		                                                                                   "<SERVICE_PASSWORD>"));
		                        }
		                        else
		                        {
		                            Event = (Int64) EventLog.KonfigurationEinesKanalsWurdeGeändert;

		                            Datenbank_NeuenMesswertSchreiben((Decimal) LokalerKanal.SerienNummer, LokalerKanal.KanalNummer, Event,
		                                                             0, KorrigierteUniverselleUhrzeit, 0,
		                                                             this.MACAdresse,
		                                                             new Authentifizierung("service_user",
		                                                                                   "<SERVICE_PASSWORD>"));
		                        }
		                    }
                            // Switch channels are refreshed with the updated channel, whether or
                            // not anything changed.
                            SchaltKanäleUpdaten(LokalerKanal);
                            
                            // The change is sent without a target address and with the caller's
                            // authentication.
                            NetzwerkObjekt KanalÄnderung = new NetzwerkObjekt(in_Authentifizierung, NetzwerkKommandos.KanalÄnderungEintreffend, LokalerKanal);
		                    Byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(KanalÄnderung);
		                    NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ);

		                    // Only the first interface that holds the channel is updated.
		                    return;
		                }
		            }
		            // Returns after this computer's entry, whether or not the channel was found.
		            return;
		        }
		    }
        }

		/// <summary>
		/// Answers a request for one switch module, found by serial number on this computer's
		/// interfaces in order. The reply goes only to the requesting address, and nothing is sent
		/// if no interface holds the module.
		/// </summary>
		private void Netzwerk_SchaltModulAnzeigeAnfordern(SchaltModul in_SchaltModul, IPAddress in_EntfernteIPAdresse, Authentifizierung in_Authentifizierung)
		{
		    // Throws InvalidOperationException when the incoming serial number has no value.
		    decimal SerienNummer = in_SchaltModul.SerienNummer.Value;

		    Int16 i, z;
		    Schnittstelle sch;
		    SchaltModul AktSchaltModul;

		    for (i = 0; i < priv_ComputerListe.Count; i++)
		    {
		        if (priv_ComputerListe[i].MACAdresse == Computer.MACAdresse)
		        {
		            for (z = 0; z < priv_ComputerListe[i].Schnittstellen.Count; z++)
		            {
		                sch = priv_ComputerListe[i].Schnittstellen[z];
		                        
		                AktSchaltModul = sch.SchaltModulSuchen(SerienNummer);

		                if (AktSchaltModul != null)
		                {
		                    NetzwerkObjekt SchaltModulKonfiguration = new NetzwerkObjekt(in_Authentifizierung, NetzwerkKommandos.SchaltModulKonfiguration, AktSchaltModul);
		                    Byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(SchaltModulKonfiguration);
		                    NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ, in_EntfernteIPAdresse);
		                    return;
		                }
		            }
		            // Returns once this computer's entry has been searched.
		            return;
		        }
		    }
        }

        /// <summary>
        /// Applies an incoming switch module configuration on the first interface of this computer
        /// that holds the module. It first attaches the first database plugin to every assigned
        /// switch function of the incoming module. It stores a new configuration record unless the
        /// last stored one is identical, applies data and settings locally, then sends the
        /// resulting local module to all peers.
        /// </summary>
        private void Netzwerk_SchaltModulKonfigurationÄndern(SchaltModul in_SchaltModul, DateTime in_ÄnderungsZeitpunkt, Authentifizierung in_Authentifizierung)
		{
		    SchaltModul LokalerSchaltModul = null;

		    Int16 i, z;
		    Schnittstelle sch;
            iSchaltFunktion fkt;

		    for (i = 0; i < priv_ComputerListe.Count; i++)
		    {
		        if (priv_ComputerListe[i].MACAdresse == Computer.MACAdresse)
		        {
		            for (z = 0; z < priv_ComputerListe[i].Schnittstellen.Count; z++)
		            {
		                sch = priv_ComputerListe[i].Schnittstellen[z];
		                LokalerSchaltModul = sch.SchaltModulSuchen((Decimal)in_SchaltModul.SerienNummer);

						
		                if (LokalerSchaltModul != null)
		                {
                            // The database connection is attached to the incoming module's
                            // functions, the object that SchaltModulDatenÄndern and
                            // SchaltModulEinstellungenÄndern receive.
                            for (Int16 s = 0; s < in_SchaltModul.SchaltAusgänge.Count; s++)
                            {
                                if (in_SchaltModul.SchaltAusgänge[s].ZugewieseneSchaltFunktion != null)
                                {
                                    fkt = (in_SchaltModul.SchaltAusgänge[s].ZugewieseneSchaltFunktion as iSchaltFunktion);
                                    fkt.DatenbankVerbindung = DatenbankPlugins[0];
                                }
                            }
                            // The outputs are compared in serialized form against the last
                            // configuration read from the database.
                            string AusgängeStr = in_SchaltModul.SchaltAusgängeSerialisieren;
                            bool SollDerDatensatzAngelegtWerden = true;
                            string LetzteKonfigurationAusDB;
                            DateTime ÄnderungsZeitPunktKonfiguration;
                            // The record is skipped only when the read returns 0 or more and the
                            // stored string is non-empty and identical. A negative result, an
                            // empty or null stored value, or any difference leads to a new record
                            // stamped with the corrected UTC time.
                            if (DatenbankPlugins[0].LetzteSchaltModulKonfigurationLesen("service_user", "<SERVICE_PASSWORD>", MACAdresse, (decimal)in_SchaltModul.SerienNummer, out ÄnderungsZeitPunktKonfiguration, out LetzteKonfigurationAusDB) >= 0)
                            {
                                if (LetzteKonfigurationAusDB != null && LetzteKonfigurationAusDB != "")
                                {
                                    if(LetzteKonfigurationAusDB == AusgängeStr)
                                        SollDerDatensatzAngelegtWerden = false;
                                }
                            }

                            if (SollDerDatensatzAngelegtWerden == true)
                                DatenbankPlugins[0].SchaltModulKonfigurationSpeichern("service_user", "<SERVICE_PASSWORD>", MACAdresse, (decimal)in_SchaltModul.SerienNummer, KorrigierteUniverselleUhrzeit, AusgängeStr);

                            // Data is applied before settings, and then the module is read back so
                            // that the reply carries the merged local state.
                            sch.SchaltModulDatenÄndern(in_SchaltModul);
		                    sch.SchaltModulEinstellungenÄndern(in_SchaltModul);
		                    
                            LokalerSchaltModul = sch.SchaltModulSuchen((Decimal)in_SchaltModul.SerienNummer);
		                    
		                    NetzwerkObjekt SchaltModulÄnderung = new NetzwerkObjekt(in_Authentifizierung, NetzwerkKommandos.SchaltModulÄnderungEintreffend, LokalerSchaltModul);
		                    Byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(SchaltModulÄnderung);
		                    NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ);
                            // Exits only the interface loop; the computer loop still runs over the
                            // remaining entries.
                            break;
		                }
				    }
				}
		    }
        }

		/// <summary>
		/// The authentication argument is not used; starting is handed to AufzeichnungStarten.
		/// </summary>
		private void Netzwerk_AufzeichnungStarten(Authentifizierung in_Authentifizierung)
		{
            AufzeichnungStarten();
		}

		/// <summary>
		/// The authentication argument is not used; stopping is handed to AufzeichnungStoppen.
		/// </summary>
		private void Netzwerk_AufzeichnungStoppen(Authentifizierung in_Authentifizierung)
		{
            AufzeichnungStoppen();
		}

        /// <summary>
        /// Sends this computer's entry to the requesting address as an object array of computer,
        /// recording flag and language. The receiver must read these three elements in that order.
        /// </summary>
        private void Netzwerk_ComputerAnzeigeAnfordern(IPAddress in_EntfernteIPAdresse, Authentifizierung in_Authentifizierung)
        {
            for (Int16 i = 0; i < priv_ComputerListe.Count; i++)
            {
                if (priv_ComputerListe[i].MACAdresse == Computer.MACAdresse)
                {
                    if (priv_ComputerListe[i] == null)
                        break;
                    NetzwerkObjekt ComputerAnzeige = new NetzwerkObjekt(in_Authentifizierung, NetzwerkKommandos.LogStartInMiritec, new object[] { priv_ComputerListe[i], priv_b_AufzeichnungStarten ,Sprache});
                    byte[] AntwortOBJ = ByteArray.AusObjektErzeugen(ComputerAnzeige);
                    NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(AntwortOBJ, in_EntfernteIPAdresse);
                    // Returns after the first entry with this computer's MAC address, so at most
                    // one reply is sent.
                    return;
                }
            }
        }

        #endregion
    }
}
