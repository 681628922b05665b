/*
 * Handles language switching and communication-plugin management for the data collector's main
 * form. Picking a language in the toolbar combo box maps an installed satellite resource folder to
 * a CultureInfo. The Sprache setter then passes it to every communication plugin, the thread and
 * application cultures and the form labels. A module search creates one plugin per
 * non-disconnecting interface of the local computer from its valid-plugin list; if that plugin's
 * search finds nothing, the next candidate is created, so searches chain through the list. Plugin
 * events then update the shared computer list, tree view, database and network plugins, and menu
 * handlers copy check states into flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using DatenbankVerbindungShared;
using FehlerBerichtErstattung;
using GUIModulKonfiguration;
using KanalBeschreibung;
using KommunikationShared;
using Lokalisierung;
using Microsoft.Win32.SafeHandles;
using MeldungsAusgabe;
using NetzwerkVerbindungShared;
using SchaltFunktionShared;
using SNTP;
using uiModulBaumStruktur;
using UserManagement;

namespace netLog
{
	public partial class f_netLog : Form
	{
		#region Properties

		#region Language

		/// <summary>
		/// Relabels the form for the current language. The work runs on the UI thread: it is posted
		/// with BeginInvoke when called from another thread, otherwise run directly.
		/// </summary>
		private void UpdateUI()
		{
			try
			{
				// The shared localisation language is set before any label text is read from the
				// resources.
				MethodInvoker method = delegate
				                       	{
				                       		Lokalisierung.Lokalisierung.Sprache = Sprache;

				                       		Text = global::Lokalisierung.Properties.Resources.Labels_Datensammler;
				                       		ls_MACAdresse.Text = global::Lokalisierung.Properties.Resources.Labels_MACAdresse;
				                       		ls_ZeitServer.Text = global::Lokalisierung.Properties.Resources.Labels_ZeitServer;
				                       		tsmi_Sprache.Text = global::Lokalisierung.Properties.Resources.Labels_Sprache;
				                       		tscb_Sprache.ToolTipText = global::Lokalisierung.Properties.Resources.Labels_Sprache;
				                       		b_UserManagement.Text = global::Lokalisierung.Properties.Resources.Labels_BenutzerKonten;
				                       		b_WerteZyklischLesen.Text = global::Lokalisierung.Properties.Resources.Labels_AufzeichnungStarten;
											tsmiSpezialFunktionenToolStripMenuItem.Text = global::Lokalisierung.Properties.Resources.SpezialFunktionen;
											tsmi_AutomatischKenndatenLesen.Text = global::Lokalisierung.Properties.Resources.AutomatischerParameterCheck;
											tsmi_AutomatischeModulsuche.Text =     global::Lokalisierung.Properties.Resources.AutomatischeModulSuche;
											tsmi_Datenbank.Text =global::Lokalisierung.Properties.Resources.Labels_Datenbank;
											tsmi_DatenbankÄndern.Text = global::Lokalisierung.Properties.Resources.Labels_DatenbankVerbindung;

				                       		// The recording status text follows
				                       		// priv_b_AufzeichnungStarten, so a language change
				                       		// keeps the running or stopped state and only changes
				                       		// its wording.
				                       		if (priv_b_AufzeichnungStarten)
				                       			AufzeichnungsStatusÄndern(global::Lokalisierung.Properties.Resources.Labels_AufzeichnungLäuft);
				                       		else
				                       			AufzeichnungsStatusÄndern(global::Lokalisierung.Properties.Resources.Labels_AufzeichnungBeendet);

				                       		// The time-server status line is rewritten only once
				                       		// the SNTP client exists and has a last server;
				                       		// otherwise the status text is left as it is.
				                       		if (SNTPClient != null && SNTPClient.LetzterServer != null)
				                       			tssl_StatusText.Text = String.Format
				                       				("{0}: {1}", global::Lokalisierung.Properties.Resources.Labels_ZeitServer, SNTPClient.LetzterServer);
				                       	};

				// With BeginInvoke the delegate runs later on the UI thread, so exceptions it
				// throws there are not caught by the surrounding try block.
				if (InvokeRequired) BeginInvoke(method);
				else method();
			}
			catch (Exception exce)
			{
				FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null,
				                                                         GetType(), MethodBase.GetCurrentMethod(),
				                                                         exce);
			}
		}

		/// <summary>
		/// Current UI language of the form. Reading returns the stored culture; setting passes the
		/// language on to plugins, threads and labels.
		/// </summary>
		public CultureInfo Sprache
		{
			get { return priv_CultureInfo; }
			set
			{
				// Every plugin gets the new language first, even when it equals the stored one, so
				// plugins created since the last change are also updated.
				try
				{
					// Ggf. Änderung an alle Kommunikationsplugins weiterleiten
					foreach (iKommunikation _Kommunikation in KommunikationsPlugins)
					{
						_Kommunikation.Sprache(value);
					}

					// The thread and application cultures are set on each call, whether or not the
					// stored culture changes.
					Thread.CurrentThread.CurrentUICulture = value;
					Thread.CurrentThread.CurrentCulture = value;
					Application.CurrentCulture = value;

					// CultureInfo does not overload !=, so this compares references. Label refresh
					// and output clearing run only when a different CultureInfo object is
					// assigned.
					if (Sprache != value)
					{
						priv_CultureInfo = value;
						UpdateUI();
						// This inner try keeps a failure in queuing the clearing step from
						// skipping the final localisation assignment below.
						try
						{
							// Clears the text output under a lock on the control and sets the
							// localisation language on the UI thread.
							MethodInvoker method = delegate
							                       	{
							                       		if (richTextBox1 != null)
							                       			lock (richTextBox1)
							                       			{
							                       				richTextBox1.Clear();

							                       				Lokalisierung.Lokalisierung.Sprache = value;
							                       			}
							                       	};
							if (this != null)
							{
								// BeginInvoke needs a live window handle, so the clearing step is
								// queued only while the form is visible and not disposed or being
								// disposed; otherwise the output is not cleared.
								if (this.Visible && !this.IsDisposed && !this.Disposing)
								{
									BeginInvoke(method);
								}
							}
						}
						catch (Exception Ex)
						{
							FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null,
							                                                         GetType(), MethodBase.GetCurrentMethod(), Ex);
						}
					}
					// Lokalisierung
					Lokalisierung.Lokalisierung.Sprache = value;
				}
				catch (Exception exce)
				{
					FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen
						(null, GetType(), MethodBase.GetCurrentMethod(), exce);
				}
			}
		}

		/// <summary>
		/// Maps the language text chosen in the toolbar combo box back to a culture. It checks each
		/// subfolder of the program folder that holds a Lokalisierung.resources.dll. The sender
		/// must be a ToolStripComboBox with a selected item.
		/// </summary>
		private void tscb_Sprache_SelectedIndexChanged(object sender, EventArgs e)
		{
			var AktuelleQuelle = sender as ToolStripComboBox;
			string SpracheAusToolstrip = AktuelleQuelle.SelectedItem.ToString();

			foreach (var _Verzeichnis in Directory.GetDirectories(Application.StartupPath))
			{
				try
				{
					if (File.Exists(_Verzeichnis + @"\" + "Lokalisierung.resources.dll"))
					{
						// The folder name without the program path is the culture name. For
						// example, a program folder C:\App with subfolder C:\App\en-US gives
						// "en-US".
						var verzeichnis = _Verzeichnis.Replace((Application.StartupPath + Path.DirectorySeparatorChar), "");
						CultureInfo lokalisierung = new CultureInfo(verzeichnis);
						// The combo box lists parent-language native names. For "en-US" the parent
						// is "en" with native name "English", and that text must match the
						// selected entry.
						if (tscb_Sprache.Items.Contains(lokalisierung.Parent.NativeName))
						{
							if (lokalisierung.Parent.NativeName == SpracheAusToolstrip)
							{
								if (Sprache != lokalisierung)
								{
									Sprache = lokalisierung;
								}
								// The scan stops at the first matching folder, whether or not the
								// language had to be changed.
								break;
							}
						}
					}
				}
				catch (Exception exce)
				{
					FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null,
					                                                         GetType(), MethodBase.GetCurrentMethod(), exce);
					// A folder whose name is not a valid culture causes an error report and a
					// reset to German. The loop then continues, so a later matching folder can
					// still override that reset.
					Sprache = new CultureInfo("de-DE"); // Programminitialisierungssprache
				}
			}
		}
		#endregion

		#endregion

		#region Methods

		#region Plugin-Handling

		/// <summary>
		/// Rebuilds the communication plugins for the local computer and starts automatic
		/// configuration on each one. The flag is stored so that follow-up plugins, created when a
		/// search finds nothing, search the same way.
		/// </summary>
		private void SystemeEinlesenUndVorhandeneModuleSuchen(bool in_b_AlleModuleSuchen)
		{
			priv_b_AlleVorhandenenModuleSuchen = in_b_AlleModuleSuchen;
			// Vorhandene Verbindungen aufräumen
			foreach (var item in KommunikationsPlugins)
			{
				// Existing plugins stop searching and close their connections before the list is
				// replaced. This keeps them from still reporting into the new search.
				item.SucheAbbrechen();
				item.VerbindungSchliessen();
			}
			KommunikationsPlugins = new List<iKommunikation>();
			// Suche
			for (short ComputerZähler = 0; ComputerZähler < priv_ComputerListe.Count; ComputerZähler++)
			{
				// Only the entry whose MAC address matches the local computer is searched; other
				// computers in the list are left untouched.
				if (priv_ComputerListe[ComputerZähler].MACAdresse == Computer.MACAdresse)
				{
					for (short SchnittstellenZähler = 0; SchnittstellenZähler < priv_ComputerListe[ComputerZähler].Schnittstellen.Count; SchnittstellenZähler++)
					{
						// Interfaces in status Trennend get no plugin. The others restart at
						// candidate 0 and have their modules removed from the tree first.
						if(priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchnittstellenStatus != KanalBeschreibung.KanalBeschreibung.Schnittstelle.Status.Trennend)
						{
							priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].PluginIndex = 0;
							int i32_PluginIndex = priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].PluginIndex;
							uc_BaumStruktur1.AlleModuleLöschen(Computer.MACAdresse, priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchnittstellenName);
							// Activator.CreateInstance(string, string) takes the first argument as
							// the assembly name and the second as the type name. The result is
							// unwrapped and cast, so a type that does not implement iKommunikation
							// gives null.
							var _Plugin =
							Activator.CreateInstance(
								priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].GültigePlugins[i32_PluginIndex].Name,
								priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].GültigePlugins[0].ToString()).Unwrap() as
							iKommunikation;
							// Identification and all event handlers are attached before
							// AutoKonfiguration starts the search. This way found modules,
							// channels and the end-of-search event reach this form.
							_Plugin.SchnittstellenIdentifikation(priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchnittstellenName, MACAdresse);
							_Plugin.evh_SchnittstellenStatusGeändert += _Plugin_evh_SchnittstellenStatusGeändert;
							_Plugin.evh_ModulGefunden += _Plugin_evh_ModulGefunden;
							_Plugin.evh_KanalGefunden += _Plugin_evh_KanalGefunden;
							_Plugin.evh_WertAngekommen += _Plugin_evh_WertAngekommen;
							_Plugin.evh_SchaltModulGefunden += _Plugin_evh_SchaltModulGefunden;
							_Plugin.evh_ModulSucheBeendet += _Plugin_evh_ModulSucheBeendet;
							_Plugin.evh_SchnittstelleGefunden += _Plugin_evh_SchnittstelleGefunden;
							_Plugin.evh_AufzeichnungsThreadBeendet += _Plugin_evh_AufzeichnungsThreadBeendet;
							_Plugin.Sprache(Sprache);
							KommunikationsPlugins.Add(_Plugin);
							// Plugin type and bus name are recorded on the interface so the
							// computer list shows which candidate is active.
							priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].PluginType = _Plugin.GetType();
							priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SystemName = _Plugin.BusName();
							_Plugin.AutoKonfiguration(in_b_AlleModuleSuchen);
						}
						// After its plugin step, each interface of the local computer is set to
						// status Trennend in the tree view.
						uc_BaumStruktur1.SchnittstellenStatusÄndern(MACAdresse, priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchnittstellenName, KanalBeschreibung.KanalBeschreibung.Schnittstelle.Status.Trennend);
					}
				}
			}
		}

		/// <summary>
		/// When a recording thread ends on its own, this handler closes and reopens the connection
		/// of the plugin for that interface. The file's own note gives the reason: this clears the
		/// bus-access in-use state. Threads stopped by the user are ignored.
		/// </summary>
		void _Plugin_evh_AufzeichnungsThreadBeendet(object sender, AufzeichnungsThreadBeendetEventArgs e)
		{
			if (e.VomBenutzerAbgebrochen == false)
			{
				// Verbindung schließen und wieder öffnen damit der Status des Buszugriffs-InUse gelöscht ist!
				try
				{
					for (short PluginZähler = 0; PluginZähler < KommunikationsPlugins.Count; PluginZähler++)
					{
						if (KommunikationsPlugins[PluginZähler].SchnittstellenName == e.EindeutigeSchnittstellenIdentifikation)
						{
							// Six handlers are detached before closing, so events raised while the
							// connection closes do not reach this form. Re-attaching afterwards
							// leaves each handler subscribed exactly once. SchnittstelleGefunden
							// and AufzeichnungsThreadBeendet stay attached throughout.
							KommunikationsPlugins[PluginZähler].evh_SchnittstellenStatusGeändert -= _Plugin_evh_SchnittstellenStatusGeändert;
							KommunikationsPlugins[PluginZähler].evh_ModulGefunden -= _Plugin_evh_ModulGefunden;
							KommunikationsPlugins[PluginZähler].evh_KanalGefunden -= _Plugin_evh_KanalGefunden;
							KommunikationsPlugins[PluginZähler].evh_WertAngekommen -= _Plugin_evh_WertAngekommen;
							KommunikationsPlugins[PluginZähler].evh_SchaltModulGefunden -= _Plugin_evh_SchaltModulGefunden;
							KommunikationsPlugins[PluginZähler].evh_ModulSucheBeendet -= _Plugin_evh_ModulSucheBeendet;

							KommunikationsPlugins[PluginZähler].VerbindungSchliessen();
							KommunikationsPlugins[PluginZähler].evh_SchnittstellenStatusGeändert += _Plugin_evh_SchnittstellenStatusGeändert;
							KommunikationsPlugins[PluginZähler].evh_ModulGefunden += _Plugin_evh_ModulGefunden;
							KommunikationsPlugins[PluginZähler].evh_KanalGefunden += _Plugin_evh_KanalGefunden;
							KommunikationsPlugins[PluginZähler].evh_WertAngekommen += _Plugin_evh_WertAngekommen;
							KommunikationsPlugins[PluginZähler].evh_SchaltModulGefunden += _Plugin_evh_SchaltModulGefunden;
							KommunikationsPlugins[PluginZähler].evh_ModulSucheBeendet += _Plugin_evh_ModulSucheBeendet;
							KommunikationsPlugins[PluginZähler].VerbindungÖffnen();
							// Only the first plugin whose interface name matches is restarted.
							break;
						}
					}
				}
				catch (Exception Ex)
				{
					// This is reported with the extra false argument, unlike the other error
					// reports in this file.
					FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen
						(null, GetType(), MethodBase.GetCurrentMethod(), Ex, false);
				}
			}
		}

		private void sucheNeuToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Hier wird die Suche auf vorhandene Knoten/Module/Kanäle eingegrenzt!
			SystemeEinlesenUndVorhandeneModuleSuchen(false);
		}

		/// <summary>
		/// Runs when a plugin finishes its module search. It finds the computer and interface named
		/// in the event and decides whether to keep the plugin or try the next candidate.
		/// </summary>
		private void _Plugin_evh_ModulSucheBeendet(object sender, ModulSucheBeendetEventArgs e)
		{
			try
			{
				Int16 ComputerZähler;

				for (ComputerZähler = 0; ComputerZähler < priv_ComputerListe.Count; ComputerZähler++)
				{
					if (priv_ComputerListe[ComputerZähler].MACAdresse == e.EindeutigeComputerIdentifikation)
					{
						Int16 SchnittstellenZähler;
						for (SchnittstellenZähler = 0; SchnittstellenZähler < priv_ComputerListe[ComputerZähler].Schnittstellen.Count;
						     SchnittstellenZähler++)
						{
							if (priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchnittstellenName == e.EindeutigeSchnittstellenIdentifikation)
							{
								long l_KnotenZahl = priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].Knotenzahl;
								long l_ModulZahl = priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].Modulzahl;
								long l_AnzahlDerVorhandenenKanäle = priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].AnzahlDerVorhandenenKanäle;
								long l_SchaltModulZahl = priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModulzahl;
								// Nothing was found only when nodes, modules, channels and switch
								// modules are all zero or less; any positive count keeps the
								// current plugin.
								if ((l_KnotenZahl <= 0) && (l_ModulZahl <= 0) && (l_AnzahlDerVorhandenenKanäle <= 0) && (l_SchaltModulZahl <= 0))
								{
									foreach (iKommunikation _Kommunikation in KommunikationsPlugins)
									{
										if (_Kommunikation.SchnittstellenName ==
										    e.EindeutigeSchnittstellenIdentifikation)
										{
											// Removing inside foreach is only allowed because the
											// loop breaks at once afterwards; continuing would
											// throw on the changed list.
											KommunikationsPlugins.Remove(_Kommunikation);
											break;
										}
									}
									priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].PluginType = null;
									// Candidates are tried in order. Example with
									// PluginIndexMaximum 3: index 0 finds nothing and becomes 1,
									// then 2; after 2 fails it becomes 3, which is not below 3.
									// The interface then keeps PluginType null.
									priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].PluginIndex ++;
									Int32 i32_PluginIndex = priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].PluginIndex;

									if (i32_PluginIndex < priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].PluginIndexMaximum)
									{
										// The next candidate is built and wired exactly like the
										// first plugin in
										// SystemeEinlesenUndVorhandeneModuleSuchen. Its own
										// ModulSucheBeendet event brings control back here, which
										// gives the chain.
										iKommunikation _Plugin = Activator.CreateInstance(
											priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].GültigePlugins[i32_PluginIndex].
												Name,
											priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].GültigePlugins[i32_PluginIndex].ToString())
											.Unwrap() as iKommunikation;
										_Plugin.SchnittstellenIdentifikation(priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchnittstellenName, MACAdresse);
										_Plugin.evh_SchnittstellenStatusGeändert += _Plugin_evh_SchnittstellenStatusGeändert;
										_Plugin.evh_ModulGefunden += _Plugin_evh_ModulGefunden;
										_Plugin.evh_KanalGefunden += _Plugin_evh_KanalGefunden;
										_Plugin.evh_WertAngekommen += _Plugin_evh_WertAngekommen;
										_Plugin.evh_SchaltModulGefunden += _Plugin_evh_SchaltModulGefunden;
										_Plugin.evh_ModulSucheBeendet += _Plugin_evh_ModulSucheBeendet;
										_Plugin.evh_SchnittstelleGefunden += _Plugin_evh_SchnittstelleGefunden;
										_Plugin.evh_AufzeichnungsThreadBeendet += _Plugin_evh_AufzeichnungsThreadBeendet;
										_Plugin.Sprache(Sprache);
										KommunikationsPlugins.Add(_Plugin);
										priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].PluginType = _Plugin.GetType();
										priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SystemName = _Plugin.BusName();
										// Uses the flag stored by the last
										// SystemeEinlesenUndVorhandeneModuleSuchen call, so every
										// candidate searches in the same mode.
										_Plugin.AutoKonfiguration(priv_b_AlleVorhandenenModuleSuchen);
									}

									// BaumStruktur aktualiseren
									if (uc_BaumStruktur1 != null)
									{
										MethodInvoker method =
											delegate
											{
											};

										// thread-sicherer Durchlauf des MethodInvokers
										if (uc_BaumStruktur1.InvokeRequired)
										{
											uc_BaumStruktur1.BeginInvoke(method);
										}
										else
										{
											method();
										}
									}
								}
								else
								{
									// If the search found something, the matching plugin reopens
									// its connection.
									foreach (iKommunikation _Kommunikation in KommunikationsPlugins)
									{
										if (_Kommunikation.SchnittstellenName ==	e.EindeutigeSchnittstellenIdentifikation)
										{
											_Kommunikation.VerbindungÖffnen();
											break;
										}
									}
								}
								// Only the first matching interface is handled; the method returns
								// after it.
								return;
							}
						}
					}
				}
			}
			catch (Exception Ex)
			{
				FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen
					(null, GetType(), MethodBase.GetCurrentMethod(), Ex);
			}
		}

		/// <summary>
		/// Handles a switch module reported by a plugin. It creates the channel table for the
		/// module's serial number and loads the last stored configuration from the first database
		/// plugin. Then it merges the module into the computer list: a known module only gets its
		/// outputs reloaded, a new one is also added to the tree and announced over the network.
		/// </summary>
		private void _Plugin_evh_SchaltModulGefunden(object sender, SchaltModulGefundenEventArgs e)
		{
			Datenbank_KanalTabelleAnlegen(e.SchaltModul.SerienNummer.Value, 1,
			                              new Authentifizierung("collector_service", "SERVICE_PASSWORD_PLACEHOLDER"));

			DateTime dtAktueller_Zeitstempel;
			string xmlAktuelles_XML;
			// Lesen der Schaltmodulkonfiguration
			DatenbankPlugins[0].LetzteSchaltModulKonfigurationLesen("collector_service", "SERVICE_PASSWORD_PLACEHOLDER", MACAdresse,
			                                          e.SchaltModul.SerienNummer.Value, out dtAktueller_Zeitstempel,
			                                          out xmlAktuelles_XML);

			for (Int16 ComputerZähler = 0; ComputerZähler < priv_ComputerListe.Count; ComputerZähler++)
			{
				if (priv_ComputerListe[ComputerZähler].MACAdresse == e.EindeutigeComputerIdentifikation)
				{
					for (Int16 SchnittstellenZähler = 0;
						 SchnittstellenZähler < priv_ComputerListe[ComputerZähler].Schnittstellen.Count;
						 SchnittstellenZähler++)
					{
						if (priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchnittstellenName ==
						    e.EindeutigeSchnittstellenIdentifikation)
						{
							// A serial number of 0 ends the handling for this interface without
							// adding or updating a module.
							if (e.SchaltModul.SerienNummer == 0)
							{
								break;
							}

							bool b_Gefunden = false;
							for (Int16 ModulZähler = 0;
								 ModulZähler < priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule.Count;
								 ModulZähler++)
							{
								if (e.SchaltModul.SerienNummer.Value == priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[ModulZähler].SerienNummer.Value)
								{
									KanalBeschreibung.KanalBeschreibung.SchaltModul _schaltModul = priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler]
										.SchaltModule[ModulZähler];
									b_Gefunden = true;
									// Outputs are restored only when the database returned a
									// non-empty configuration; otherwise the module keeps its
									// current outputs.
									if (xmlAktuelles_XML != null && xmlAktuelles_XML != "")
									{
										_schaltModul.SchaltAusgängeDeSerialisieren(xmlAktuelles_XML);
										if (_schaltModul.SchaltAusgänge != null && _schaltModul.SchaltAusgänge.Count > 0)
										{
											for(short i16_AusgangsZähler =0; i16_AusgangsZähler < _schaltModul.SchaltAusgänge.Count; i16_AusgangsZähler++)
											{
												// Every assigned switch function gets the first
												// database plugin as its connection, so it can use
												// the database once loaded.
												if(_schaltModul.SchaltAusgänge[i16_AusgangsZähler] != null && _schaltModul.SchaltAusgänge[i16_AusgangsZähler].ZugewieseneSchaltFunktion != null)
												{
													((iSchaltFunktion)_schaltModul.SchaltAusgänge[i16_AusgangsZähler].ZugewieseneSchaltFunktion).DatenbankVerbindung = DatenbankPlugins[0];
												}
											}
										}
									}
									// The first module with the same serial number ends the
									// search. A known module is not added to the tree again and
									// not sent over the network.
									break;
								}
							}
							// An unknown module is added at the end of the list, and index points
							// to it for the steps below.
							if (b_Gefunden == false)
							{
								priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule.Add(e.SchaltModul);
								int index = priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule.Count - 1;
								// Identifikation ändern
								if (e.SchaltModul.Identifikation != null)
									priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index].IdentifikationÄndern(e.SchaltModul.Identifikation);

								// XML geladen ändern
								if (xmlAktuelles_XML != null && xmlAktuelles_XML != "")
								{
									priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index].SchaltAusgängeDeSerialisieren(
										xmlAktuelles_XML);
									if (priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index].SchaltAusgänge != null &&
										priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index].SchaltAusgänge.Count > 0)
									{
										for (short i16_AusgangsZähler = 0; i16_AusgangsZähler < priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index].SchaltAusgänge.Count; i16_AusgangsZähler++)
										{
											if (priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index].SchaltAusgänge[i16_AusgangsZähler] != null && priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index].SchaltAusgänge[i16_AusgangsZähler].ZugewieseneSchaltFunktion != null)
											{
												((iSchaltFunktion)priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index].SchaltAusgänge[i16_AusgangsZähler].ZugewieseneSchaltFunktion).DatenbankVerbindung = DatenbankPlugins[0];
											}
										}
									}
								}
								// BaumStruktur aktualiseren
								uc_BaumStruktur1.SchaltModulHinzufügen(MACAdresse, e.EindeutigeSchnittstellenIdentifikation,
								                                       priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].
								                                       	SchaltModule[index]);

								// The new module and its interface name are packed under the
								// function ID, serialized to bytes and sent through the first
								// network plugin.
								NetzwerkObjekt no = new NetzwerkObjekt(new Authentifizierung("collector_service", "SERVICE_PASSWORD_PLACEHOLDER"), NetzwerkKommandos.EFunktionsID
									, new object[] { e.EindeutigeSchnittstellenIdentifikation, priv_ComputerListe[ComputerZähler].Schnittstellen[SchnittstellenZähler].SchaltModule[index]});
								byte[] ba = Serialisierung.ByteArray.AusObjektErzeugen(no);
								NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(ba);
							}
							break;
						}
					}
				}
			}
		}
		
		#endregion

		/// <summary>
		/// Erzeugt einen virtuellen Kanal und zeigt den zugehörigen Dialog an
		/// </summary>
		private void tsmiVirtuellerKanalToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Opens a non-modal editor for a new virtual channel. Every channel of every module,
			// interface and computer in the list is set up to be watched.
			GUIModulKonfiguration.f_VirtuellerKanalKonfiguration form = new f_VirtuellerKanalKonfiguration();
			KanalBeschreibung.KanalBeschreibung.VirtuellerKanal _virtuellerKanal = new KanalBeschreibung.KanalBeschreibung.VirtuellerKanal("Virtueller Kanal 1", Guid.Empty, new decimal(1, -1, 0, false, 0), 1);
			// The watch list is cleared first, so the channel holds only the channels added by the
			// loop below.
			_virtuellerKanal.AlleZuÜberwachendenKanäleEntfernen();

			foreach (KanalBeschreibung.KanalBeschreibung.Computer _computer in priv_ComputerListe)
			{
				foreach (KanalBeschreibung.KanalBeschreibung.Schnittstelle _schnittstelle in _computer.Schnittstellen)
				{
					foreach (KanalBeschreibung.KanalBeschreibung.Modul _modul in _schnittstelle.Module)
					{
						foreach (KanalBeschreibung.KanalBeschreibung.Kanal _kanal in _modul.Kanäle)
						{
							_virtuellerKanal.ZuÜberwachendenKanalHinzufügen(_kanal);
						}
					}
				}
			}
			form.VirtuellerKanal = _virtuellerKanal;
			// Edits made in the form come back through these two events, while the form stays open
			// next to the main window.
			form.evh_CodeNeuKompilieren += _VirtuellerKanalKonfiguration_evh_CodeNeuKompilieren;
			form.evh_ÄnderungenAmKanalVorgenommen += _VirtuellerKanalKonfiguration_evh_ÄnderungenAmKanalVorgenommen;
			form.Show();
		}

		private void _VirtuellerKanalKonfiguration_evh_ÄnderungenAmKanalVorgenommen(object sender, f_KanalKonfiguration.ÄnderungenAmKanalVorgenommenEventArgs e)
		{
			// The changed channel is passed on with this computer's IP address. The as cast yields
			// null for any channel that is not a VirtuellerKanal.
			Netzwerk_VirtuellerKanalNeuErstellen(e.Kanal as KanalBeschreibung.KanalBeschreibung.VirtuellerKanal, IPAdresse, null);
		}

		private void _VirtuellerKanalKonfiguration_evh_CodeNeuKompilieren(object sender, f_VirtuellerKanalKonfiguration.CodeNeuKompilierenEventArgs e)
		{
			// Compilation is released first, then the user code fragment is compiled into the
			// virtual channel.
			e.VirtuellerKanal.KompilationFreigeben();
			e.VirtuellerKanal.Kompilieren(e.UserCodeFragment);
		}

		#endregion

		private void tsmi_AutomatischKenndatenLesen_CheckedChanged(object sender, EventArgs e)
		{
			AutomatikfunktionenPrüfen();
		}

		private void tsmi_AutomatischeModulsuche_CheckedChanged(object sender, EventArgs e)
		{
			AutomatikfunktionenPrüfen();
		}

		/// <summary>
		/// Copies both menu check states into flags. Automatic module search may stay on only while
		/// the automatic parameter check is on. Example: module search on and parameter check off
		/// turns module search off; any other combination is kept.
		/// </summary>
		private void AutomatikfunktionenPrüfen()
		{
			priv_b_AutomatischerParameterCheck = tsmi_AutomatischKenndatenLesen.Checked;
			priv_b_AutomatischeModulsucheAktiviert = tsmi_AutomatischeModulsuche.Checked;

			if ((priv_b_AutomatischeModulsucheAktiviert != priv_b_AutomatischerParameterCheck) && priv_b_AutomatischeModulsucheAktiviert)
			{
				priv_b_AutomatischeModulsucheAktiviert = false;
				// Unchecking raises the module-search CheckedChanged event again, which calls this
				// method once more. That call finds both off and changes nothing.
				tsmi_AutomatischeModulsuche.Checked = false;
			}
		}

		/// <summary>
		/// Copies the network menu check state into the flag that controls network functions.
		/// </summary>
		private void tsmiNetzwerkFunktionToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
		{
			priv_b_NetzwerkFunktionalität = tsmiNetzwerkFunktionToolStripMenuItem.Checked;
		}

		/// <summary>
		/// Copies the menu check state into the flag that controls cycle-time exceeded messages.
		/// </summary>
		private void tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
		{
			priv_b_ZyklusZeitMeldungenAnzeigen = tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.Checked;
		}
	}
}
