/*
 * Handles the recording side of the main form: a runtime compiler for calculated channels,
 * starting and stopping recording, shutdown checks and the periodic polling of the communication
 * plugins. Starting, stopping, program start and shutdown all pass through AufzeichnungÄndern,
 * which writes marker values for this computer's channels to the database, drops interfaces whose
 * plugin is gone, switches the layout and sets the shared flag priv_b_AufzeichnungStarten.
 * privstMessTimer_Elapsed reads that flag to pick its next interval and to decide whether idle
 * parameter reads may run. Both methods take the timer's Elapsed handler off while they work and
 * put it back in their finally blocks. Byte-array file helpers round out the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Data.SqlClient;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO.Ports;

using SNTP;


using KommunikationShared;
using DatenbankVerbindungShared;
using KanalBeschreibung;
using NetzwerkVerbindungShared;

using Lokalisierung;
using System.Net.Sockets;
using WerteTypen;

namespace netLog
{
    public partial class f_netLog : Form
    {
        /// <summary>
        /// Wraps a user expression in a generated class VirtuellerKanal.Code.Berechnung and
        /// compiles it in memory, returning the assembly or null when the compiler reports errors.
        /// The generated class keeps a list of channels, updates a matching channel and evaluates
        /// the expression in Ausführen. The full source comes back through out_str_ProgrammCode and
        /// the diagnostics through out_CompilerErrors, so a caller can show both even when null is
        /// returned.
        /// </summary>
        public static Assembly CompileCode(String inputCode, out string out_str_ProgrammCode, out CompilerErrorCollection out_CompilerErrors)
        {
            // Both out values are set before any work, so an exception thrown later still leaves
            // the caller with an empty string and a null error collection.
            out_str_ProgrammCode = "";
            out_CompilerErrors = null;

            // compile the assembly
            CodeDomProvider _CodeDomProvider = CodeDomProvider.CreateProvider("CSharp");
            CompilerParameters _CompilerParameters = new CompilerParameters();

            // configure the compiler
            _CompilerParameters.ReferencedAssemblies.Add("System.dll");
            // The generated code uses KanalBeschreibung types in its field and method signatures,
            // so this assembly must be resolvable by the compiler or every compile fails.
            _CompilerParameters.ReferencedAssemblies.Add("KanalBeschreibung.dll");
            // Builds a library with no entry point and keeps it in memory, so only the source text
            // below is written to disk.
            _CompilerParameters.CompilerOptions = "/t:library";
            _CompilerParameters.GenerateInMemory = true;

            // generate the code    
            StringBuilder _s_ProgrammCode = new StringBuilder();

            _s_ProgrammCode.AppendLine("using System;");
            _s_ProgrammCode.AppendLine("using System.Collections.Generic;");
            _s_ProgrammCode.AppendLine("namespace VirtuellerKanal.Code");
            _s_ProgrammCode.AppendLine("{");
            _s_ProgrammCode.AppendLine("\tpublic class Berechnung");
            _s_ProgrammCode.AppendLine("\t{");

            // The channel list is private to each Berechnung instance and is filled only through
            // KanalHinzufügen; the expression in Ausführen can read it.
            _s_ProgrammCode.AppendLine("\t\tprivate System.Collections.Generic.List<KanalBeschreibung.KanalBeschreibung.Kanal> priv_ListeAllerKanäle = new List<KanalBeschreibung.KanalBeschreibung.Kanal>();");
            _s_ProgrammCode.AppendLine("\t\tpublic event EventHandler evh_MesswertGeändert;");
            // Generated KanalUpdaten: a channel matches only when both serial number and channel
            // number are equal. Every match is updated with the current UTC time and the new
            // settings, not just the first. The expression is evaluated once afterwards, and null
            // is returned when nothing matched.
            _s_ProgrammCode.AppendLine("\t\tpublic double? KanalUpdaten(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal)");
            _s_ProgrammCode.AppendLine("\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\tif (this.priv_ListeAllerKanäle != null)");
            _s_ProgrammCode.AppendLine("\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\tbool _b_KanalWurdeGeändert = false;");
            _s_ProgrammCode.AppendLine("\t\t\t\tforeach (KanalBeschreibung.KanalBeschreibung.Kanal _Kanal in this.priv_ListeAllerKanäle)");
            _s_ProgrammCode.AppendLine("\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\tif (_Kanal.SerienNummer == in_Kanal.SerienNummer)");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\tif (_Kanal.KanalNummer == in_Kanal.KanalNummer)");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t\t_Kanal.KanalDatenÄndern(in_Kanal, System.DateTime.Now.ToUniversalTime());");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t\t_Kanal.KanalEinstellungenÄndern(in_Kanal);");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t\t_b_KanalWurdeGeändert = true;");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t\tif (_b_KanalWurdeGeändert == true)");
            _s_ProgrammCode.AppendLine("\t\t\t\t{");
            // Re-evaluation happens only after at least one stored channel was updated, so updates
            // for unknown channels cost no calculation.
            _s_ProgrammCode.AppendLine("\t\t\t\t\treturn this.Ausführen();");
            _s_ProgrammCode.AppendLine("\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\treturn null;");
            _s_ProgrammCode.AppendLine("\t\t}");

            // Generated KanalHinzufügen appends without any duplicate check; a channel added twice
            // gets updated twice by KanalUpdaten.
            _s_ProgrammCode.AppendLine("\t\tpublic void KanalHinzufügen(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal)");
            _s_ProgrammCode.AppendLine("\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\tthis.priv_ListeAllerKanäle.Add(in_Kanal);");
            _s_ProgrammCode.AppendLine("\t\t}");

            // Generated AlleKanäleEntfernen replaces the list with a new empty one rather than
            // clearing it.
            _s_ProgrammCode.AppendLine("\t\tpublic void AlleKanäleEntfernen()");
            _s_ProgrammCode.AppendLine("\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\tthis.priv_ListeAllerKanäle = new List<KanalBeschreibung.KanalBeschreibung.Kanal>();");
            _s_ProgrammCode.AppendLine("\t\t}");


            // Generated Ausführen assigns the user expression to a nullable double, raises
            // evh_MesswertGeändert for non-null results and returns the value. It returns null
            // when the expression yields null or throws, because the catch swallows the exception.
            _s_ProgrammCode.AppendLine("\t\tpublic double? Ausführen()");
            _s_ProgrammCode.AppendLine("\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\tdouble? _dbl_Messwert = null;");
            _s_ProgrammCode.AppendLine("\t\t\ttry");
            _s_ProgrammCode.AppendLine("\t\t\t{");
            // The user text is spliced directly after "_dbl_Messwert = ", so it must finish a
            // valid statement, including its semicolon. The two-character sequence backslash-t
            // becomes a real tab, and each newline becomes CRLF plus indentation to keep the
            // generated source readable. For example, "a\nb" becomes a, CRLF, five tabs, b.
            _s_ProgrammCode.AppendLine("\t\t\t\t_dbl_Messwert = " + inputCode.Replace("\\t","\t").Replace("\n","\r\n\t\t\t\t\t"));
            _s_ProgrammCode.AppendLine("\t\t\t\tif (_dbl_Messwert != null)");
            _s_ProgrammCode.AppendLine("\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\tif (this.evh_MesswertGeändert != null)");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t{");
            // The event passes an object array holding the value as sender and null as event args,
            // so subscribers must unpack the value from sender.
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\tthis.evh_MesswertGeändert(new object[] { _dbl_Messwert }, null);");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\tcatch (Exception exc)");
            _s_ProgrammCode.AppendLine("\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\treturn _dbl_Messwert;");

            _s_ProgrammCode.AppendLine("\t\t}");
            _s_ProgrammCode.AppendLine("\t}");
            _s_ProgrammCode.AppendLine("}");
            out_str_ProgrammCode = _s_ProgrammCode.ToString();
            // The generated source is written to VirtuellerKanal.cs in the temp folder on each
            // call, overwriting the previous one, so the last compiled version can be inspected.
            using (StreamWriter file = new System.IO.StreamWriter(Path.Combine(Path.GetTempPath(), "VirtuellerKanal.cs")))
                file.Write(_s_ProgrammCode.ToString());
            // compile the code        
            CompilerResults _CompilerResults = _CodeDomProvider.CompileAssemblyFromSource(_CompilerParameters, _s_ProgrammCode.ToString());

            // The error collection is returned even on success, because it may still hold
            // warnings.
            out_CompilerErrors = _CompilerResults.Errors;
            if (_CompilerResults.Errors.HasErrors)
            {
                // Only the first error's text is written to the console; the rest are available
                // through out_CompilerErrors.
                Console.WriteLine(_CompilerResults.Errors[0].ErrorText);
                return null;
            }

            return _CompilerResults.CompiledAssembly;
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void button2_Click(object sender, EventArgs e)
        {
        }

        private void button3_Click(object sender, EventArgs e)
        {
        }

        private void button4_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the connection of the first network plugin on the configured port; this needs at
        /// least one network plugin to be loaded.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            NetzwerkPlugins[0].VerbindungÖffnen(priv_PortNummerDerNetzwerkVerbindung);
        }

        /// <summary>
        /// Toggles recording based on priv_b_AufzeichnungStarten. Any exception from starting or
        /// stopping is reported here instead of reaching the WinForms event loop.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            try
            {
                if (priv_b_AufzeichnungStarten == false)
                {
                    AufzeichnungStarten();
                }
                else
                {
                    AufzeichnungStoppen();
                }
            }
            catch (Exception err)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), err);
            }
        }

        /// <summary>
        /// Starts recording, updates the tree control and the menu, stores a resume flag in the
        /// registry and tells network peers the new state. It returns the recording flag as it
        /// stands after the attempt.
        /// </summary>
        private bool AufzeichnungStarten()
        {
            // The guard keeps a second start from writing another set of start markers while
            // recording already runs; the steps below still run in that case.
            if (priv_b_AufzeichnungStarten == false)
            {
                AufzeichnungÄndern(true, false, false, false);
            }
            if (uc_BaumStruktur1 != null)
            {
                uc_BaumStruktur1.AufzeichnungLäuft = true;
            }

            // The menu item is changed through BeginInvoke, so this works from any thread and does
            // not wait for the UI thread.
            this.BeginInvoke(new MethodInvoker(delegate
            {
                tsmi_Datenbank.Enabled = false;

            }));
            // Records in the registry that recording was running. Nothing in this method clears
            // the value, so it is still set after a later stop.
            Microsoft.Win32.Registry.SetValue(priv_str_RegistryKey, "AufzeichnungFortsetzen", "true");

            // The message carries the current value of priv_b_AufzeichnungStarten, which is true
            // only if AufzeichnungÄndern got far enough to set it, with an empty authentication.
            // It goes out through the first network plugin.
            NetzwerkObjekt _NetzwerkObjekt = new NetzwerkObjekt(new Authentifizierung("", ""), NetzwerkKommandos.Befehl_AufzeichnungStarten, priv_b_AufzeichnungStarten);
            byte[] _ByteArray = Serialisierung.ByteArray.AusObjektErzeugen(_NetzwerkObjekt);
            NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(_ByteArray);


            return priv_b_AufzeichnungStarten;
        }
        /// <summary>
        /// Stops recording: clears the pending command queues of this computer's plugins, writes
        /// stop markers through AufzeichnungÄndern, re-enables the UI and announces the new state.
        /// </summary>
        private bool AufzeichnungStoppen()
        {
            if (priv_b_AufzeichnungStarten == true)
            {
                // Only the entry whose MAC address equals this computer's is handled, because
                // plugins exist only for local interfaces.
                for (short _int_ComputerIndex = 0; _int_ComputerIndex < this.priv_ComputerListe.Count; _int_ComputerIndex++)
                {
                    if (priv_ComputerListe[_int_ComputerIndex].MACAdresse == this.Computer.MACAdresse)
                    {
                        for (short _int_SchnittstellenIndex = 0; _int_SchnittstellenIndex < priv_ComputerListe[_int_ComputerIndex].Schnittstellen.Count; _int_SchnittstellenIndex++)
                        {
                            foreach (KommunikationShared.iKommunikation _Plugin in KommunikationsPlugins)
                            {
                                // A plugin belongs to an interface only when both its runtime type
                                // and its interface name match. The break clears at most one
                                // plugin per interface.
                                if (_Plugin.GetType() == priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].PluginType && _Plugin.SchnittstellenName == priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].SchnittstellenName)
                                {
                                    _Plugin.AlleBefehleEntfernen();
                                    break;
                                }
                            }
                        }
                    }
                }
                // Stop flag only: this writes AufzeichnungBeendet markers and resets
                // priv_b_AufzeichnungStarten to false.
                AufzeichnungÄndern(false, true, false, false);
            }
            if (uc_BaumStruktur1 != null)
            {
                uc_BaumStruktur1.AufzeichnungLäuft = false;
            }

            this.BeginInvoke(new MethodInvoker(delegate
            {
                tsmi_Datenbank.Enabled = true;

            }));

            // Uses the same command code as starting. The receiver tells start from stop by the
            // boolean flag, which is false here once the stop has succeeded.
            NetzwerkObjekt _NetzwerkObjekt = new NetzwerkObjekt(new Authentifizierung("", ""), NetzwerkKommandos.Befehl_AufzeichnungStarten, priv_b_AufzeichnungStarten);
            byte[] _ByteArray = Serialisierung.ByteArray.AusObjektErzeugen(_NetzwerkObjekt);
            NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(_ByteArray);
            return priv_b_AufzeichnungStarten;
        }
        /// <summary>
        /// Called at program start: with only the start-up flag set, it creates channel tables,
        /// writes program-start markers and leaves the recording flag false.
        /// </summary>
        private bool ProgrammStart()
        {
            return AufzeichnungÄndern(false, false, true, false);
        }
        /// <summary>
        /// Decides whether the program may close. Returns false while recording runs, when the
        /// password dialog is cancelled, when authentication fails or when the user has none of the
        /// three rights. Otherwise it returns the result of AufzeichnungÄndern, which writes the
        /// stop and end markers and closes the ports.
        /// </summary>
        private bool ProgrammBeendet()
        {
            string _str_AuthentifizierenAn = String.Format(Lokalisierung.Properties.Resources.MeldungsTexte_AuthentifizierenAn, Lokalisierung.Properties.Resources.Labels_Datensammler);
            if (priv_b_AufzeichnungStarten == true)
            {
                MessageBox.Show(Lokalisierung.Properties.Resources.MeldungsTexte_ProgrammWirdNichtBeendetDaEineAufzeichnungLäuft, 
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                // Closing is refused outright while recording; no password is asked.
                return false;
            }
            else
            {
                f_PasswortEingabeFeld.Form1 _Form1 = new f_PasswortEingabeFeld.Form1();
                _Form1.BeschreibungsText = String.Format(Lokalisierung.Properties.Resources.MeldungsTexte_PasswortUndBenutzerNamenFürXEingeben, Lokalisierung.Properties.Resources.Labels_Datensammler);
                _Form1.Text = _str_AuthentifizierenAn;
                if (_Form1.ShowDialog() == DialogResult.OK)
                {
                    NetzwerkVerbindungShared.Authentifizierung _Authentifizierung = _Form1.Authentifizierung;

                    bool _b_DarfEinstellungenVerändern;
                    bool _b_DarfAufzeichnungVerändern;
                    bool _b_DarfInitialisieren;
                    // A negative result means authentication failed, and the three out flags carry
                    // the user's rights otherwise.
                    long _l_Ergebnis = Datenbank_AuthentifizierungPrüfen(_Authentifizierung, out _b_DarfEinstellungenVerändern, out _b_DarfAufzeichnungVerändern, out _b_DarfInitialisieren);

                    if (_l_Ergebnis < 0)
                    {
                        String _str_AuthentifizierenFehlgeschlagen = String.Format(Lokalisierung.Properties.Resources.MeldungsTexte_AuthentifizierenFehlgeschlagen, Lokalisierung.Properties.Resources.Labels_Datensammler);
                        // -666 and -333 each select their own message, and every other negative
                        // value shows the machine-access message.
                        if (_l_Ergebnis == -666)
                        {
                            MessageBox.Show(String.Format(Lokalisierung.Properties.Resources.MeldungsTexte_BenutzerXExistiertNicht, _Authentifizierung.BenutzerName),
                                _str_AuthentifizierenFehlgeschlagen,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                        }
                        else if (_l_Ergebnis == -333)
                        {
                            MessageBox.Show(String.Format(Lokalisierung.Properties.Resources.MeldungsTexte_FalschesPasswortOderFehlenderBenutzerX, _Authentifizierung.BenutzerName),
                                _str_AuthentifizierenFehlgeschlagen,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show(String.Format(Lokalisierung.Properties.Resources.MeldungsTexte_BenutzerXIstEinMaschinenZugang, _Authentifizierung.BenutzerName),
                             _str_AuthentifizierenFehlgeschlagen,
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Exclamation);
                        }
                        return false;
                    }
                    // Any one of the three rights is enough to allow closing.
                    if (_b_DarfEinstellungenVerändern || _b_DarfInitialisieren || _b_DarfAufzeichnungVerändern)
                    {
                        // Stop and program-end flags together: channels used in recording get an
                        // AufzeichnungBeendet marker at the current time and a ProgrammBeendet
                        // marker 500 ms later, and all plugin connections are closed.
                        return AufzeichnungÄndern(false, true, false, true);
                    }
                    else
                    {
                        MessageBox.Show(String.Format(Lokalisierung.Properties.Resources.MeldungsTexte_BenuterXDarfDasProgrammNichtBeenden, _Authentifizierung.BenutzerName, this.Text), 
                            Lokalisierung.Properties.Resources.Labels_AufzeichnungLäuft,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Central state change behind start, stop, program start and program end; the flags select
        /// which markers are written and which follow-up steps run. Returns true once the database
        /// loop over all computers has finished. Exceptions are reported rather than thrown, so a
        /// failure inside that loop returns false. A failure in the later UI, thread or port steps
        /// still returns true.
        /// </summary>
        private bool AufzeichnungÄndern(bool in_b_AufzeichnungStarten, bool in_b_AufzeichnungStoppen, bool in_b_ProgrammWirdGestartet, bool in_b_ProgrammWirdBeendet)
        {
            bool _b_ProzessAbgeschlossen = false;
            try
            {
                // The timer handler is detached for the duration, so polling ticks do not issue
                // requests while markers are written and interfaces are removed; finally
                // re-attaches it.
                if (privstMessTimer != null)
                {
                    privstMessTimer.Elapsed -= new System.Timers.ElapsedEventHandler(privstMessTimer_Elapsed);
                }
                if (in_b_AufzeichnungStarten == true)
                {
                    AufzeichnungsStatusÄndern(Lokalisierung.Properties.Resources.Labels_AufzeichnungStarten + "...");
                }
                else if (in_b_AufzeichnungStoppen == true)
                {
                    AufzeichnungsStatusÄndern(Lokalisierung.Properties.Resources.Labels_AufzeichnungStoppen + "...");
                }

                // Program markers are shifted away from the current time: if the corrected time is
                // t, a start marker gets t minus 500 ms and an end marker t plus 500 ms. In a
                // shutdown call the end marker therefore sorts after the stop marker written at t.
                DateTime _dtm_UniverselleUhrzeit = this.KorrigierteUniverselleUhrzeit;
                if (in_b_ProgrammWirdGestartet == true)
                {
                    _dtm_UniverselleUhrzeit = this.KorrigierteUniverselleUhrzeit.AddMilliseconds(-500);
                }
                else if (in_b_ProgrammWirdBeendet == true)
                {
                    _dtm_UniverselleUhrzeit = this.KorrigierteUniverselleUhrzeit.AddMilliseconds(500);
                }
                for (short _int_ComputerIndex = 0; _int_ComputerIndex < this.priv_ComputerListe.Count; _int_ComputerIndex++)
                {
                    // Start and stop markers use this unshifted timestamp, read once per computer
                    // entry so all channels of one computer share it.
                    DateTime _dtm_AufzeichnungsZeitpunkt = KorrigierteUniverselleUhrzeit;
                    // Interfaces to delete are only collected here and removed after the index
                    // loop, because deleting inside it would shift the indices still being walked.
                    ArrayList _ArrayList_SchnittstellenDieEntferntWerdenMüssen = new ArrayList();
                    if (priv_ComputerListe[_int_ComputerIndex].MACAdresse == this.Computer.MACAdresse)
                    {
                        for (short _int_SchnittstellenIndex = 0;
                                   _int_SchnittstellenIndex < priv_ComputerListe[_int_ComputerIndex].Schnittstellen.Count;
                                   _int_SchnittstellenIndex++)
                        {
                            bool _b_PluginWurdeEntfernt = false;

                            foreach (KommunikationShared.iKommunikation _Plugin in KommunikationsPlugins)
                            {
                                // The first plugin with the same interface name decides. If it
                                // reports nichtVorhanden, the interface is marked for removal and
                                // its channels are skipped. If no plugin matches, the interface is
                                // kept and its channels are processed.
                                if (_Plugin.SchnittstellenName == priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].SchnittstellenName)
                                {
                                    if (_Plugin.StatusAnfordern() == KanalBeschreibung.KanalBeschreibung.Schnittstelle.Status.nichtVorhanden)
                                    {
                                        _ArrayList_SchnittstellenDieEntferntWerdenMüssen.Add(priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].SchnittstellenName);
                                        _b_PluginWurdeEntfernt = true;
                                    }
                                    break;
                                }                               
                            }
                            if (_b_PluginWurdeEntfernt == false)
                            {
                                for (short _int_ModulIndex = 0;
                                          _int_ModulIndex < priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].Module.Count;
                                          _int_ModulIndex++)
                                {
                                    for (short _int_KanalIndex = 0;
                                              _int_KanalIndex < priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].Module[_int_ModulIndex].Kanäle.Count;
                                              _int_KanalIndex++)
                                    {
                                        KanalBeschreibung.KanalBeschreibung.Kanal _Kanal = priv_ComputerListe[_int_ComputerIndex]
                                                                                 .Schnittstellen[_int_SchnittstellenIndex]
                                                                                 .Module[_int_ModulIndex]
                                                                                 .Kanäle[_int_KanalIndex];
                                        if (_Kanal != null)
                                        {
                                            if (_Kanal.SerienNummer != null)
                                            {
                                                // Channel tables are created only at program start
                                                // and only for channels with a serial number. Each
                                                // failure is reported per channel so the remaining
                                                // channels still get their tables.
                                                if (in_b_ProgrammWirdGestartet == true)
                                                {
                                                    try
                                                    {
                                                        this.Datenbank_KanalTabelleAnlegen(_Kanal.SerienNummer.Value,_Kanal.KanalNummer,
                                                            new NetzwerkVerbindungShared.Authentifizierung("svc_datalogger", "<SERVICE_PASSWORD>"));
                                                    }
                                                    catch (Exception err)
                                                    {
                                                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(
                                                            null, this.GetType(),
                                                            MethodBase.GetCurrentMethod(),
                                                            err);
                                                    }
                                                }
                                            }
                                            // Markers are written only for channels flagged for
                                            // recording and having a serial number. The flags are
                                            // checked independently, so one call can write several
                                            // markers for the same channel.
                                            if (_Kanal.VerwendeKanalInAufzeichnung != null && _Kanal.SerienNummer != null)
                                            {
                                                if (_Kanal.VerwendeKanalInAufzeichnung.Value == true)
                                                {
                                                    if (in_b_AufzeichnungStarten == true)
                                                    {
                                                        Int64 _Wert = (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.AufzeichnungGestartet;
                                                        this.Datenbank_NeuenMesswertSchreiben(_Kanal.SerienNummer.Value, _Kanal.KanalNummer, _Wert, 0, _dtm_AufzeichnungsZeitpunkt, 0, this.MACAdresse,
                                                            new NetzwerkVerbindungShared.Authentifizierung("svc_datalogger", "<SERVICE_PASSWORD>"));
                                                    }
                                                    if (in_b_AufzeichnungStoppen == true)
                                                    {
                                                        Int64 _Wert = (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.AufzeichnungBeendet;

                                                        this.Datenbank_NeuenMesswertSchreiben(_Kanal.SerienNummer.Value, _Kanal.KanalNummer, _Wert, 0, _dtm_AufzeichnungsZeitpunkt, 0, this.MACAdresse,
                                                            new NetzwerkVerbindungShared.Authentifizierung("svc_datalogger", "<SERVICE_PASSWORD>"));
                                                    }
                                                    if (in_b_ProgrammWirdBeendet == true)
                                                    {
                                                        Int64 _Programmende = (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.ProgrammBeendet;

                                                        this.Datenbank_NeuenMesswertSchreiben(_Kanal.SerienNummer.Value, _Kanal.KanalNummer, _Programmende, 0, _dtm_UniverselleUhrzeit, 0, this.MACAdresse,
                                                            new NetzwerkVerbindungShared.Authentifizierung("svc_datalogger", "<SERVICE_PASSWORD>"));
                                                    }
                                                    if (in_b_ProgrammWirdGestartet == true)
                                                    {
                                                        Int64 _Programmstart = (Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.ProgrammGestartet;
                                                        this.Datenbank_NeuenMesswertSchreiben( _Kanal.SerienNummer.Value, _Kanal.KanalNummer, _Programmstart, 0, _dtm_UniverselleUhrzeit, 0, this.MACAdresse,
                                                            new NetzwerkVerbindungShared.Authentifizierung("svc_datalogger", "<SERVICE_PASSWORD>"));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Each marked interface is removed from three places: the tree view, the
                        // tree control's first computer entry and this form's list. They have to
                        // stay in step.
                        if (_ArrayList_SchnittstellenDieEntferntWerdenMüssen.Count > 0)
                        {
                            foreach (object _object in _ArrayList_SchnittstellenDieEntferntWerdenMüssen)
                            {
                                String _str_SchnittstellenName = Convert.ToString(_object);
                                foreach (KanalBeschreibung.KanalBeschreibung.Schnittstelle _Schnittstelle in priv_ComputerListe[_int_ComputerIndex].Schnittstellen)
                                {
                                    if (_Schnittstelle.SchnittstellenName == _str_SchnittstellenName)
                                    {
                                        this.uc_BaumStruktur1.SchnittstelleEntfernen(priv_ComputerListe[_int_ComputerIndex].MACAdresse, _str_SchnittstellenName);
                                        this.uc_BaumStruktur1.ComputerListe[0].SchnittstelleLöschen(_Schnittstelle);
                                        priv_ComputerListe[_int_ComputerIndex].SchnittstelleLöschen(_Schnittstelle);
                                        // Stops enumerating right after the deletion, so the loop
                                        // never continues over the changed collection.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                _b_ProzessAbgeschlossen = true;

                // Every call that does not start recording clears the flag, including program
                // start and shutdown.
                priv_b_AufzeichnungStarten = in_b_AufzeichnungStarten;
                if (priv_b_AufzeichnungStarten == true)
                {
                    // The layout is changed only while the form exists and is visible. BeginInvoke
                    // posts the work to the UI thread without waiting.
                    if (!this.Disposing && !this.IsDisposed && this.Visible)
                    {
                        this.BeginInvoke(new MethodInvoker(
                            delegate
                            {
                                this.uc_BaumStruktur1.Visible = false;
                                this.splitContainer1.Panel1MinSize = 0;
                                this.splitContainer1.Panel2MinSize = 250;
                                this.splitContainer1.Panel1Collapsed = true;
                                return;
                            }));
                    }
                    AufzeichnungsStatusÄndern(Lokalisierung.Properties.Resources.Labels_AufzeichnungLäuft);
                    // The switching output is turned on, then the method waits one second before
                    // the monitoring thread starts.
                    this.SchaltAusgangSetzen(true);
                    System.Threading.Thread.Sleep(1000);

                    this.ÜberwachungsThreadStarten();
                }
                else
                {
                    if (!this.Disposing && !this.IsDisposed && this.Visible)
                    {
                        this.BeginInvoke(new MethodInvoker(delegate
                        {
                            this.uc_BaumStruktur1.Visible = true;
                            this.splitContainer1.Panel1MinSize = 0;
                            this.splitContainer1.Panel2MinSize = 250;
                            this.splitContainer1.Panel1Collapsed = false;
                            return;
                        }));
                    }
                    AufzeichnungsStatusÄndern(Lokalisierung.Properties.Resources.Labels_AufzeichnungBeendet);
                    this.ÜberwachungsThreadStoppen();
                }

                // On shutdown, every communication plugin's connection is closed. The inner loop
                // runs once per local interface, so each plugin is closed as many times as this
                // computer has interfaces.
                if (in_b_ProgrammWirdBeendet == true)
                {
                    // Alle Kommunikationsports schließen
                    for (short _int_ComputerIndex = 0; _int_ComputerIndex < this.priv_ComputerListe.Count; _int_ComputerIndex++)
                    {
                        if (priv_ComputerListe[_int_ComputerIndex].MACAdresse == this.MACAdresse)
                        {
                            for (short _int_SchnittstellenIndex = 0;
                            _int_SchnittstellenIndex < priv_ComputerListe[_int_ComputerIndex].Schnittstellen.Count;
                            _int_SchnittstellenIndex++)
                            {
                                KommunikationShared.iKommunikation _Plugin = null;
                                for (short _int_PluginIndex = 0; _int_PluginIndex < this.KommunikationsPlugins.Count; _int_PluginIndex++)
                                {
                                    _Plugin = this.KommunikationsPlugins[_int_PluginIndex];
                                    _Plugin.VerbindungSchliessen();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(),
                    MethodBase.GetCurrentMethod(),
                    err);
            }
            finally
            {
                // Removing before adding leaves exactly one subscription, since removing a handler
                // that is not attached does nothing. A second add without the removal would run
                // the handler twice per tick.
                if (privstMessTimer != null)
                {
                    privstMessTimer.Elapsed -= new System.Timers.ElapsedEventHandler(privstMessTimer_Elapsed);
                    privstMessTimer.Elapsed += new System.Timers.ElapsedEventHandler(privstMessTimer_Elapsed);
                }
            }
            return _b_ProzessAbgeschlossen;
        }
        private void _Kanal_evh_ZyklusZeitÜberschritten(object sender, EventArgs e)
        {
        }

        private void button7_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Reads the time server address from the registry, falling back to a built-in default host
        /// when the value is missing. It then connects to that server and shows the address in the
        /// label.
        /// </summary>
        private void b_TimeServerAbfragen_Click(object sender, EventArgs e)
        {
            string _str_AdresseDesZeitServers = (Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "ZeitServer", null) ?? "nist1-ny.ustiming.org").ToString();
            
            this.Initialisierung_ZeitServerVerbindungHerstellen(_str_AdresseDesZeitServers,500);

            System.Windows.Forms.MethodInvoker _Invoker = new System.Windows.Forms.MethodInvoker(delegate
            {
                l_ZeitServer.Text = _str_AdresseDesZeitServers;
            });
            // The label may only be set on the UI thread, so the update is posted when called from
            // another thread and run directly otherwise.
            if (this.InvokeRequired == true)
            {
                this.BeginInvoke(_Invoker);
            }
            else
            {
                _Invoker.Invoke();
            }
        }
        
        /// <summary>
        /// Logs the timer's disposal as a warning, because polling stops for good once it happens.
        /// </summary>
        private void privstMessTimer_Disposed(object sender, EventArgs e)
        {
            FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen("privstMessTimer Disposed", this.GetType(), MethodBase.GetCurrentMethod(), EventLogEntryType.Warning);
        }
        /// <summary>
        /// Polling tick: for each local interface not operated by a third party, it asks the
        /// matching plugin for one idle parameter value when the plugin's queue is short. It clears
        /// the queue with a warning when more than 500 commands are waiting. The timer is stopped
        /// during the work and restarted in finally, so ticks never overlap.
        /// </summary>
        private void privstMessTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (privstMessTimer != null)
                {
                    privstMessTimer.Elapsed -= new System.Timers.ElapsedEventHandler(privstMessTimer_Elapsed);
                    privstMessTimer.Stop();

                    // Without a database connection the tick does nothing but reschedule itself.
                    if (this.priv_b_DatenbankVerbindungHergestellt == true)
                    {
                        //Gegebenenfalls aufzeichnungsrelevante Messewerte schreiben
                        for (short _int_ComputerIndex = 0; _int_ComputerIndex < this.priv_ComputerListe.Count; _int_ComputerIndex++)
                        {
                            if (priv_ComputerListe[_int_ComputerIndex].MACAdresse == this.Computer.MACAdresse)
                            {
                                for (short _int_SchnittstellenIndex = 0; _int_SchnittstellenIndex < priv_ComputerListe[_int_ComputerIndex].Schnittstellen.Count; _int_SchnittstellenIndex++)
                                {
                                    if (priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].SchnittstellenStatus != KanalBeschreibung.KanalBeschreibung.Schnittstelle.Status.inBedienungdurchDritte)
                                    {                                        
                                        foreach (KommunikationShared.iKommunikation _Plugin in KommunikationsPlugins)
                                        {
                                            if (_Plugin != null)
                                            {
                                                try
                                                {
                                                    if (_Plugin.SchnittstellenName == priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].SchnittstellenName)
                                                    {
                                                        // Shifting right by 4 divides by 16, discarding the
                                                        // remainder. At 160 commands per second a new
                                                        // request is added only while 10 or fewer are
                                                        // queued. Between that limit and 500 nothing happens
                                                        // on this tick.
                                                        if (_Plugin.AnzahlDerVorhandenenBefehle <= (_Plugin.BefehleProSekunde >> 4))
                                                        {
                                                            decimal? _decimal_SerienNummer = null;
                                                            Int16? _int16_KanalNummer = null;
                                                            // The starting value is only a default; the call
                                                            // below overwrites it through its out parameter
                                                            // before it is used.
                                                            WerteTyp? _enum_DatenWerteTyp = WerteTyp.Without;
                                                            int _int_ModulNummer = 0;
                                                            int _int_KanalNummer = 0;
                                                            bool _b_ParameterGültig = false;
                                                            // Idle parameter reads run only when automatic
                                                            // parameter checking is enabled or no recording is
                                                            // running.
                                                            if (this.priv_b_AutomatischerParameterCheck == true || this.priv_b_AufzeichnungStarten == false)
                                                            {
                                                                if (priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].IdleSerienNummerUndKanalZahlBestimmen(out _decimal_SerienNummer, out _int16_KanalNummer, out _enum_DatenWerteTyp, out _int_ModulNummer, out _int_KanalNummer) == true)
                                                                {
                                                                    // Negative module or channel indices are accepted
                                                                    // without a lookup. Non-negative indices need an
                                                                    // existing channel at that position.
                                                                    if (_int_ModulNummer >= 0 && _int_KanalNummer >= 0)
                                                                    {
                                                                        if (priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].Module[_int_ModulNummer].Kanäle[_int_KanalNummer] != null)
                                                                        {
                                                                            _b_ParameterGültig = true;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        _b_ParameterGültig = true;
                                                                    }
                                                                }
                                                            }

                                                            if (_b_ParameterGültig == true && _decimal_SerienNummer.HasValue && _int16_KanalNummer.HasValue && _enum_DatenWerteTyp.HasValue)
                                                            {
                                                                // Negative indices or the digital output type switch
                                                                // the request to serial number 0 and channel -1.
                                                                // That happens only when automatic module search is
                                                                // on or no recording runs. Otherwise the break
                                                                // leaves the plugin loop, so this interface gets no
                                                                // request this tick.
                                                                if (_int_ModulNummer < 0 || _int_KanalNummer < 0 || _enum_DatenWerteTyp == WerteTyp.DigitaleAusgänge)
                                                                {
                                                                    if (this.priv_b_AutomatischeModulsucheAktiviert == true || this.priv_b_AufzeichnungStarten == false)
                                                                    {
                                                                        _decimal_SerienNummer = 0;
                                                                        _int16_KanalNummer = -1;
                                                                    }
                                                                    else
                                                                    {
                                                                        break;
                                                                    }
                                                                }
                                                                if (_int_ModulNummer >= 0 && _int_KanalNummer >= 0)
                                                                {
                                                                    // The channel is looked up again, so a request with
                                                                    // real indices goes out only for an existing
                                                                    // channel. After the switch above this also covers
                                                                    // digital output channels, which are then requested
                                                                    // with serial 0 and channel -1.
                                                                    if (priv_ComputerListe[_int_ComputerIndex].Schnittstellen[_int_SchnittstellenIndex].Module[_int_ModulNummer].Kanäle[_int_KanalNummer] != null)
                                                                    {
                                                                        _Plugin.WertAnfordern((decimal)_decimal_SerienNummer, _int16_KanalNummer.Value, _enum_DatenWerteTyp.Value, null);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    _Plugin.WertAnfordern((decimal)_decimal_SerienNummer, _int16_KanalNummer.Value, _enum_DatenWerteTyp.Value, null);
                                                                }
                                                            }
                                                        }
                                                        else if (_Plugin.AnzahlDerVorhandenenBefehle > 500)
                                                        {
                                                            // Reports the queue length as a warning for this
                                                            // interface and then drops every pending command of
                                                            // this plugin.
                                                            this._Plugin_evh_StatusAusgeben(this, new MeldungsAusgabe.StatusEventArgs((Int64)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.BefehlsWarteschlangeZuLang, new object[] { _Plugin.AnzahlDerVorhandenenBefehle }, MeldungsAusgabe.ArtDerMeldung.Warnung, _Plugin.SchnittstellenName));
                                                            _Plugin.AlleBefehleEntfernen();
                                                        }
                                                        // Only the first plugin with the interface's name is
                                                        // handled.
                                                        break;
                                                    }
                                                }
                                                catch (Exception err)
                                                {
                                                    // Errors are caught per plugin, so one failing
                                                    // interface does not stop the polling of the others.
                                                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(
                                                        null, this.GetType(),
                                                        MethodBase.GetCurrentMethod(),
                                                        err);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(
                    null, this.GetType(), 
                    MethodBase.GetCurrentMethod(), 
                    err);
            }
            finally
            {
                if (privstMessTimer != null)
                {
                    // Reattaches exactly one handler and restarts the timer: every 1000 ms while
                    // not recording and every 5000 ms while recording. The flag is read after this
                    // tick's work, so a change takes effect from the next interval.
                    privstMessTimer.Elapsed -= new System.Timers.ElapsedEventHandler(privstMessTimer_Elapsed);
                    privstMessTimer.Elapsed += new System.Timers.ElapsedEventHandler(privstMessTimer_Elapsed);
                    Int64 _Zeitintervall = 5000;
                    if (this.priv_b_AufzeichnungStarten == false)
                    {
                        _Zeitintervall = 1000;
                    }
                    else
                    {
                        _Zeitintervall = 5000;
                    }
                    privstMessTimer.Interval = _Zeitintervall;
                    privstMessTimer.Start();
                }
            }
        }

        private void dataGridView1_NewRowNeeded(object sender, DataGridViewRowEventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Writes the bytes to the file, creating it or replacing its contents, with no sharing
        /// while open. Errors are reported rather than thrown, so the caller cannot tell whether
        /// the write succeeded.
        /// </summary>
        private static void SaveFile(byte[] in_ByteArray, String in_FileName)
        {
            Stream _MyFileStream = null;
            try
            {
                // Create a file
                _MyFileStream = new FileStream(in_FileName,
                                        FileMode.Create,
                                        FileAccess.Write,
                                        FileShare.None);
                _MyFileStream.Write(in_ByteArray, 0, in_ByteArray.Length);
            }
            catch (Exception err)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, typeof(f_netLog),
                    MethodBase.GetCurrentMethod(),
                    err);
            }
            finally
            {
                // Close file.
                if (_MyFileStream != null)
                {
                    // Closing in finally releases the exclusive lock even when the write failed.
                    _MyFileStream.Close();
                }
            }
        }
        /// <summary>
        /// Reads the whole file into a new array. Returns null on any error, such as a missing file
        /// or one longer than int.MaxValue bytes, where the conversion to Int32 throws.
        /// </summary>
        private static byte[] LoadFile(string fileName)
        {
            Stream _MyFileStream = null;
            byte[] _ByteArray = null;

            try
            {
                // Open file
                _MyFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                int _int_FileLength = Convert.ToInt32(_MyFileStream.Length);
                _ByteArray = new byte[_int_FileLength];

                // read file to byte[]
                _MyFileStream.Read(_ByteArray, 0, _ByteArray.Length);
            }
            catch (Exception err)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, typeof(f_netLog),
                    MethodBase.GetCurrentMethod(),
                    err);
            }
            finally
            {
                // Close file.
                if (_MyFileStream != null)
                {
                    _MyFileStream.Close();
                }
            }
            // The array is sized from the stream length before the read, so an empty file yields
            // an empty array, not null.
            return _ByteArray;
        }
    }
}
