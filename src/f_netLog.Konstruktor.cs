/*
 * Sets up and starts the main window of a data logger. The constructor draws the icon, shows a
 * splash screen and restores the language and feature switches from the registry. It then loads
 * the DLLs in the Plugins folder and sorts their classes into communication types, database
 * connections and network connections, according to which of three interfaces they implement. It
 * ends by raising a form-ready event asynchronously; that handler loads settings, opens a network
 * listener, lists interfaces when the database is connected, starts the program, closes the splash
 * screen and lays out the form by recording state. Until then, AssemblyLoad events are passed to
 * the splash screen and the log, and the time members read an SNTP client for corrected UTC and
 * offsets, falling back to the local clock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;
using NetzwerkVerbindungShared;
using SNTP;

namespace netLog
{
    public partial class f_netLog : Form
    {
        #region Private Attributes
        /// <summary>
        /// Feature switches start true, but the constructor overwrites them with registry values or
        /// defaults before the menu check marks are synchronised from them.
        /// </summary>
        private bool priv_b_NetzwerkFunktionalität = true;
        private bool priv_b_ZyklusZeitMeldungenAnzeigen = true;
        private bool priv_b_AutomatischeModulsucheAktiviert = true;
        private bool priv_b_AutomatischerParameterCheck = true;

        private string[] Assemblies = new string[0];

        /// <summary>
        /// Listening port handed to Initialisierung_NetzwerkListenVerbindungAufbauen in the
        /// form-ready handler.
        /// </summary>
        private int priv_PortNummerDerNetzwerkVerbindung = 50661;
        private int priv_PortNummerDerDatenbank = 5432;
        private CultureInfo priv_CultureInfo = Application.CurrentCulture;
        #endregion  Private Attributes

        #region Public Attributes
        public List<KommunikationShared.iKommunikation> KommunikationsPlugins = new List<KommunikationShared.iKommunikation>();
        /// <summary>
        /// Holds plugin types rather than instances: for each communication class the constructor
        /// records the Type and lists it in comboBox1 as "Name - AssemblyQualifiedName".
        /// </summary>
        public List<Type> VorhandeneKommunikationsPlugins = new List<Type>();
        /// <summary>
        /// Filled with database plugin instances during the plugin scan; the computer settings
        /// dialog takes entry 0, so at least one database plugin must have loaded before that
        /// dialog opens.
        /// </summary>
        public List<DatenbankVerbindungShared.iDatenbankVerbindung> DatenbankPlugins = new List<DatenbankVerbindungShared.iDatenbankVerbindung>();
        /// <summary>
        /// Network plugin instances; their data, disconnect and connect events are wired to this
        /// form's handlers before they are added here.
        /// </summary>
        public List<NetzwerkVerbindungShared.iNetzwerkVerbindung> NetzwerkPlugins = new List<NetzwerkVerbindungShared.iNetzwerkVerbindung>();
        public List<KommunikationShared.iKommunikation> AktuelleKommunikationsPlugins = new List<KommunikationShared.iKommunikation>();

        /// <summary>
        /// Wenn diese Eigenschaft true ist, hat das Programm es geschafft die Datenbankverbindung herzustellen.
        /// </summary>
        private bool DatenbankVerbindungHergestellt { get { return priv_b_DatenbankVerbindungHergestellt; } }

        /// <summary>
        /// Diese Eigenschaft enthält eine Liste der Computer.
        /// </summary>
        public List<KanalBeschreibung.KanalBeschreibung.Computer> ComputerListe { get { return priv_ComputerListe; } }

        /// <summary>
        /// Diese Eigenschaft gibt die Anzahl der gesuchten Plugin-Schnittstellen an.
        /// </summary>
        public int PluginCount { get { return InterfaceNames.Length; } }
        #endregion Public Attributes

        #region Events
        /// <summary>
        /// Raised asynchronously at the end of the constructor; it is unsubscribed again when the
        /// splash screen closes.
        /// </summary>
        private event EventHandler priv_evh_InitializingFinished;

        /// <summary>
        /// Raised through delegate BeginInvoke once the handle exists, so its handler runs off the
        /// UI thread and must marshal every UI action.
        /// </summary>
        private event EventHandler evh_FormErfolgreichAufgebaut;
        #endregion Events

        #region Hilfsmethoden
        /// <summary>
        /// Gibt die MAC-Adresse des Computers zurück, auf dem das aktuelle Programm ausgeführt wird.
        /// </summary>
        public string MACAdresse
        {
            // The MAC address is looked up lazily. A null or empty cached value triggers a new
            // lookup, so an empty result is retried on the next read. Each lookup also writes the
            // value into l_MACAdresse.
            get
            {

                if ((priv_str_MACAdresse == null) || (priv_str_MACAdresse.Length <= 0))
                {
                    priv_str_MACAdresse = NetzwerkVerbindungShared.NetzwerkInformationen.MACAdresseDesComputersBestimmen();

                    MethodInvoker _Method = new MethodInvoker(delegate()
                    {
                        l_MACAdresse.Text = priv_str_MACAdresse;
                    });

                    // From a worker thread the label update is only queued with BeginInvoke, and
                    // the getter returns without waiting for it; on the UI thread the label is set
                    // directly.
                    if (InvokeRequired)
                        BeginInvoke(_Method);
                    else
                        _Method();
                }
                return priv_str_MACAdresse;
            }
        }

        /// <summary>
        /// Gibt die IP-Adresse des Computers zurück, auf dem das aktuelle Programm ausgeführt wird.
        /// </summary>
        public IPAddress IPAdresse
        {
            get
            {
                // The IP address is cached after the first non-null lookup; a null result is
                // looked up again on the next read.
                if (priv_IPAdresse == null)
                {
                    priv_IPAdresse = NetzwerkVerbindungShared.NetzwerkInformationen.IPAdresseDesComputersBestimmen();
                }
                return priv_IPAdresse;
            }
        }
        #endregion Hilfsmethoden

        #region Private Eigenschaften
        /// <summary>
        /// Gibt den Computer zurück, auf dem das aktuelle Programm ausgeführt wird.
        /// </summary>
        private KanalBeschreibung.KanalBeschreibung.Computer Computer
        {
            get
            {
                // Built once from IPAdresse and MACAdresse, so the first read of Computer can also
                // trigger the MAC lookup and its label update.
                if (priv_Computer == null)
                    priv_Computer = new KanalBeschreibung.KanalBeschreibung.Computer(IPAdresse, MACAdresse);
                return priv_Computer;
            }
        }
        #endregion Private Eigenschaften

        #region Konstruktor
        /// <summary>
        /// Initialisiert eine neue Instanz von f_netLog.
        /// </summary>
        public f_netLog()
        {
            // These two identifiers are combined into the registry key path used below for all
            // stored settings.
            priv_str_GUID = "3926eaa4-cdc4-4632-b810-17a888b8ac0c";
            priv_str_Hersteller = "Dortaren electronic GmbH";
            // The doubled braces in the format string produce literal braces, so the GUID appears
            // wrapped in braces as one key segment under
            // HKEY_LOCAL_MACHINE\SOFTWARE\<manufacturer>.
            priv_str_RegistryKey = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\{0}\{{{1}}}\EASYControl netLog", priv_str_Hersteller, priv_str_GUID);

            // An exception anywhere in this block is logged and skips the rest of the setup, but
            // the statements after the catch still run: the finished event is raised and the
            // language is handed on.
            try
            {
                try
                {
                    // The application image is drawn onto a 300x300 bitmap with bicubic
                    // interpolation and turned into the window icon through an icon handle. A
                    // failure here is only logged, so the form continues without that icon.
                    System.Drawing.Bitmap _Bitmap = new System.Drawing.Bitmap(300, 300);
                    System.Drawing.Graphics _Graphics = System.Drawing.Graphics.FromImage(_Bitmap);

                    _Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    _Graphics.DrawImage(Lokalisierung.Lokalisierung.Images.netLog, 0, 0, 300, 300);
                    _Graphics.Flush();

                    Icon = System.Drawing.Icon.FromHandle(_Bitmap.GetHicon());
                }
                catch (Exception Error)
                {
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
                }

                // Reset before plugins are loaded and the form is shown, so later code starts with
                // no module search requested, no database connection and a zero value counter.
                priv_b_AlleVorhandenenModuleSuchen = false;

                priv_b_DatenbankVerbindungHergestellt = false;

                _i16_WerteZähler = 0;

                // The main form stays hidden while the splash screen is up; the form-ready handler
                // shows it again after the splash screen closes.
                Hide();
                // The splash screen is placed at screen position 400,400 and kept topmost. Update
                // forces it to paint immediately, because no message loop is running yet while the
                // constructor executes.
                MethodInvoker _SplashScreenAnzeigen = new MethodInvoker(delegate()
                {
                    priv_SplashScreen = new SplashScreen.f_SplashScreen();
                    priv_SplashScreen.Text = Lokalisierung.Properties.Resources.Labels_Datensammler;
                    priv_SplashScreen.StartPosition = FormStartPosition.Manual;
                    priv_SplashScreen.Location = new System.Drawing.Point(400, 400);
                    priv_SplashScreen.HintergrundFarbe = System.Drawing.KnownColor.LightPink.ToString();
                    priv_SplashScreen.Logo = Lokalisierung.Lokalisierung.Images.netLog;
                    priv_SplashScreen.Show();
                    priv_SplashScreen.TopMost = true;
                    priv_SplashScreen.Update();
                }
                );

                // The handle does not exist yet during construction, so on the creating thread
                // this check is false and the splash screen is built directly.
                if (InvokeRequired)
                    BeginInvoke(_SplashScreenAnzeigen);
                else
                    _SplashScreenAnzeigen();

                // Subscribed before any plugin DLL is loaded, so every assembly loaded during the
                // scan is reported to the splash screen and the log; the form-ready handler
                // removes it.
                AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);

                priv_evh_InitializingFinished += new EventHandler(f_netLog_priv_evh_InitializingFinished);

                priv_b_DatenbankVerbindungHergestellt = false;

                // The order of these names fixes the scan passes: pass 0 finds communication
                // types, pass 1 database plugins, pass 2 network plugins.
                InterfaceNames = new string[]{
                                            typeof(KommunikationShared.iKommunikation).Name, 
                                            typeof(DatenbankVerbindungShared.iDatenbankVerbindung).Name,
                                            typeof(NetzwerkVerbindungShared.iNetzwerkVerbindung).Name
                                            };

                // Controls such as tscb_Sprache and the combo boxes exist only after this call, so
                // nothing above may touch them.
                InitializeComponent();

                // Hinzufügen der Sprachen, für die die Lokalisierung vorhanden ist
                tscb_Sprache.Items.Clear();
                // Each startup subfolder that contains a Lokalisierung.resources.dll is taken as a
                // culture name, and the native name of its parent culture is offered once. For
                // example, folder de-DE gives parent de and the entry "Deutsch". A folder name
                // that is not a culture throws, and only that folder is skipped.
                foreach (string Ordner in System.IO.Directory.GetDirectories(System.Windows.Forms.Application.StartupPath))
                {
                    try
                    {
                        if (System.IO.File.Exists(Ordner + "\\Lokalisierung.resources.dll"))
                        {
                            // Removing the startup path and the separator leaves only the folder
                            // name, which is then parsed as a culture.
                            string _str_Ordner = Ordner.Replace(System.Windows.Forms.Application.StartupPath + System.IO.Path.DirectorySeparatorChar, "");
                            CultureInfo _CultureInfo = new CultureInfo(_str_Ordner);
                            if (!tscb_Sprache.Items.Contains(_CultureInfo.Parent.NativeName)) tscb_Sprache.Items.Add(_CultureInfo.Parent.NativeName);
                        }
                    }
                    catch (Exception Error)
                    {
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
                    }
                }

                try
                {
                    // A missing value falls back to en-GB. If the key itself is missing, GetValue
                    // returns null and ToString throws; the catch below then selects en-GB.
                    string _str_Sprache = Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "Sprache", "en-GB").ToString();
                    CultureInfo _CultureInfo = new CultureInfo(_str_Sprache);
                    Sprache = _CultureInfo;
                    // Selection goes by the parent culture's native name, so it matches the
                    // entries added from the satellite folders.
                    tscb_Sprache.SelectedItem = _CultureInfo.Parent.NativeName;
                }
                catch (Exception Error)
                {
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error, false);
                    tscb_Sprache.SelectedItem = new CultureInfo("en-GB").Parent.NativeName;
                    Sprache = new CultureInfo("en-GB");
                }

                priv_b_AutomatischeModulsucheAktiviert = true;
                priv_b_AutomatischerParameterCheck = true;

                bool _b_SpezialFunktionenAktivieren = false;
                // Convert.ToString turns a missing value into an empty string, and TryParse then
                // leaves false, so special functions stay off unless the registry holds a parsable
                // "True".
                bool.TryParse(Convert.ToString(Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "SpezialFunktionenAktivieren", false)), out _b_SpezialFunktionenAktivieren);
                // These three menu entries are only visible when special functions are enabled.
                tsmiSpezialFunktionenToolStripMenuItem.Visible = _b_SpezialFunktionenAktivieren;
                tsmi_AutomatischKenndatenLesen.Visible = _b_SpezialFunktionenAktivieren;
                tsmi_AutomatischeModulsuche.Visible = _b_SpezialFunktionenAktivieren;

                // Only with special functions enabled are the four switches read from the
                // registry. TryParse writes false into a field whose value is missing or
                // unparsable, so a missing entry switches that feature off. Otherwise the module
                // search, parameter check and cycle-time message switches are set true.
                if (_b_SpezialFunktionenAktivieren)
                {
                    bool.TryParse(Convert.ToString(Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "AutomatischeModulsucheAktiv", false)), out priv_b_AutomatischeModulsucheAktiviert);
                    bool.TryParse(Convert.ToString(Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "AutomatischerParameterCheck", false)), out priv_b_AutomatischerParameterCheck);
                    bool.TryParse(Convert.ToString(Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "NetzwerkFunktion", false)), out priv_b_NetzwerkFunktionalität);
                    bool.TryParse(Convert.ToString(Microsoft.Win32.Registry.GetValue(priv_str_RegistryKey, "ZyklusZeitMeldungen", false)), out priv_b_ZyklusZeitMeldungenAnzeigen);
                }
                else
                {
                    priv_b_AutomatischeModulsucheAktiviert = true;
                    priv_b_AutomatischerParameterCheck = true;
                    priv_b_NetzwerkLoggingAktiviert = true;
                    priv_b_ZyklusZeitMeldungenAnzeigen = true;
                }

                //Die Menüpunkte werden mit den zugehörigen Werten synchronisiert.
                this.tsmi_AutomatischeModulsuche.Checked = priv_b_AutomatischeModulsucheAktiviert;
                // These Checked values are set before the CheckedChanged handlers are attached
                // further down, so the synchronisation does not fire those handlers.
                this.tsmi_AutomatischKenndatenLesen.Checked = priv_b_AutomatischerParameterCheck;
                this.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.Checked = priv_b_ZyklusZeitMeldungenAnzeigen;
                this.tsmiNetzwerkFunktionToolStripMenuItem.Checked = priv_b_NetzwerkFunktionalität;

                UpdateUI();

                // Starts empty; ComputerListe exposes this list.
                priv_ComputerListe = new List<KanalBeschreibung.KanalBeschreibung.Computer>();

                //Hole die DLLs des Plugins aus dem arbeitsverzeichnis
                string[] _str_AssemblyStrings = Directory.GetFiles(Application.StartupPath + "\\Plugins");

                // Every DLL is scanned once per interface name, and in pass j each class is tested
                // only against InterfaceNames[j], so the three kinds of plugin are collected in
                // that order.
                for (int j = 0; j < PluginCount; j++)
                {
                    //Die DLL mit allen Klassen des Programmes durchsuchen
                    foreach (string AssemblyString in _str_AssemblyStrings)
                    {
                        // Only paths containing ".dll" are loaded, minus three listed library
                        // files that are skipped by name.
                        if (AssemblyString.Contains(".dll") && !AssemblyString.Contains("C1.Win.C1Chart.2.dll") && !AssemblyString.Contains("policy.2.0.Npgsql.dll") && !AssemblyString.Contains("Mono.Security.dll"))
                        {
                            try
                            {
                                // A load or GetTypes failure is caught by the outer catch for this
                                // file, so the whole assembly is skipped and the scan continues
                                // with the next file.
                                Assembly _Assembly = Assembly.LoadFile(AssemblyString);
                                foreach (Type _Type in _Assembly.GetTypes())
                                {
                                    try
                                    {
                                        if (_Type.IsClass)
                                        {
                                            // GetInterface matches by simple name. A same-named
                                            // interface from another namespace would pass this
                                            // test, but none of the Equals checks below would
                                            // match it, so such a class is ignored.
                                            Type _InterfaceType = _Type.GetInterface(InterfaceNames[j]);
                                            if (_InterfaceType != null)
                                            {
                                                if (_InterfaceType.Equals(typeof(KommunikationShared.iKommunikation)))
                                                {
                                                    try
                                                    {
                                                        // A communication instance is created only to pass
                                                        // it the language. Just its Type is kept and listed.
                                                        // If the cast yields null, the Sprache call throws,
                                                        // the catch logs it, and the type is not recorded.
                                                        KommunikationShared.iKommunikation _Kommunikation = Activator.CreateInstance(_Type.Name,
                                                            _Type.ToString()).Unwrap() as
                                                            KommunikationShared.iKommunikation;

                                                        _Kommunikation.Sprache(Sprache);

                                                        VorhandeneKommunikationsPlugins.Add(_Type);
                                                        comboBox1.Items.Add(_Type.Name + " - " + _Type.AssemblyQualifiedName);
                                                    }
                                                    catch (Exception Error)
                                                    {
                                                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
                                                    }
                                                }
                                                else if (_InterfaceType.Equals(typeof(DatenbankVerbindungShared.iDatenbankVerbindung)))
                                                {
                                                    try
                                                    {
                                                        // The instance is created from the DLL path and the
                                                        // full type name, stored in DatenbankPlugins and
                                                        // listed in comboBox2 by its simple name, in the
                                                        // same order as the list.
                                                        DatenbankVerbindungShared.iDatenbankVerbindung _DBVerbindung = Activator.CreateInstanceFrom(AssemblyString,
                                                            _Type.ToString()).Unwrap() as
                                                            DatenbankVerbindungShared.iDatenbankVerbindung;
                                                        DatenbankPlugins.Add(_DBVerbindung);
                                                        comboBox2.Items.Add(_Type.Name);
                                                    }
                                                    catch (Exception Error)
                                                    {
                                                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
                                                    }
                                                }
                                                else if (_InterfaceType.Equals(typeof(NetzwerkVerbindungShared.iNetzwerkVerbindung)))
                                                {
                                                    try
                                                    {
                                                        NetzwerkVerbindungShared.iNetzwerkVerbindung _NetzwerkVerbindung = Activator.CreateInstanceFrom(AssemblyString,
                                                            _Type.ToString()).Unwrap() as
                                                            NetzwerkVerbindungShared.iNetzwerkVerbindung;

                                                        // The data, disconnect and connect handlers are
                                                        // attached before the plugin is stored, so no event
                                                        // raised after registration is missed.
                                                        _NetzwerkVerbindung.evh_NetzwerkDatenAngekommen += new NetzwerkDatenEventHandler(_Plugin_evh_NetzwerkDatenAngekommen);
                                                        _NetzwerkVerbindung.evh_VerbindungGetrennt += new BestehendeVerbindungGetrenntEventHandler(_Plugin_evh_VerbindungGetrennt);
                                                        _NetzwerkVerbindung.evh_VerbindungHergestellt += new NeueVerbindungHergestelltEventHandler(_Plugin_evh_VerbindungHergestellt);

                                                        NetzwerkPlugins.Add(_NetzwerkVerbindung);
                                                    }
                                                    catch (Exception Error)
                                                    {
                                                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception Error)
                                    {
                                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
                                    }
                                }
                            }
                            catch (Exception Error)
                            {
                                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
                            }
                        }
                    }
                }

                // Pre-selecting the first entry gives each combo box a default choice whenever at
                // least one plugin was found; an empty combo box keeps no selection.
                if (comboBox1.Items.Count > 0) comboBox1.SelectedIndex = 0;

                if (comboBox2.Items.Count > 0) comboBox2.SelectedIndex = 0;

                // The tree view reports release and delete requests for interfaces to this form.
                uc_BaumStruktur1.evh_SchnittstelleFreigeben += new uiModulBaumStruktur.SchnittstelleFreigebenEventHandler(uc_BaumStruktur1_evh_SchnittstelleFreigeben);
                uc_BaumStruktur1.evh_SchnittstelleLöschen += new uiModulBaumStruktur.SchnittstelleLöschenEventHandler(uc_BaumStruktur1_evh_SchnittstelleLöschen);

                // Attached only after the initial Checked values were set from the settings, so
                // only user changes reach these handlers.
                tsmi_AutomatischeModulsuche.CheckedChanged += new EventHandler(tsmi_AutomatischeModulsuche_CheckedChanged);
                tsmi_AutomatischKenndatenLesen.CheckedChanged += new EventHandler(tsmi_AutomatischKenndatenLesen_CheckedChanged);
                tsmiNetzwerkFunktionToolStripMenuItem.CheckedChanged += new EventHandler(tsmiNetzwerkFunktionToolStripMenuItem_CheckedChanged);
                tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.CheckedChanged += new EventHandler(tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem_CheckedChanged);

                tsmiNetzwerkFunktionToolStripMenuItem.CheckedChanged += new EventHandler(tsmiNetzwerkFunktionToolStripMenuItem_CheckedChanged);
                tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.CheckedChanged += new EventHandler(tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem_CheckedChanged);

                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

                evh_FormErfolgreichAufgebaut += new EventHandler(f_netLog_evh_FormErfolgreichAufgebaut);

                // The handle must exist so that InvokeRequired and BeginInvoke in the form-ready
                // handler can marshal to this form. That handler then runs on a thread-pool thread
                // through asynchronous delegate invocation; with no callback, its outcome is not
                // observed here, and it catches its own exceptions.
                CreateHandle();
                evh_FormErfolgreichAufgebaut.BeginInvoke(null, null, null, null);

                splitContainer1.Dock = DockStyle.Fill;
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
            }

            // Outside the try, so this runs even when setup failed part way. The handler attached
            // above is empty; raising it asynchronously does not delay the constructor.
            if (priv_evh_InitializingFinished != null)
                priv_evh_InitializingFinished.BeginInvoke(this, null, null, null);
            // The current language is passed to the tree control and the localisation layer last,
            // after the registry value or the en-GB fallback was applied.
            uc_BaumStruktur1.Sprache = Sprache;
            Lokalisierung.Lokalisierung.Sprache = Sprache;
        }

        /// <summary>
        /// Called for every assembly loaded into the domain while subscribed. The splash screen
        /// receives the assembly directly on the loading thread, while the log entry is marshalled
        /// to the UI thread once the handle exists.
        /// </summary>
        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            try
            {
                if (priv_SplashScreen != null)
                {
                    priv_SplashScreen.NeueAssemblyGeladen = args.LoadedAssembly;
                }
                MethodInvoker _Method = new MethodInvoker(delegate()
                {
                    try
                    {
                        Assembly _Assembly = args.LoadedAssembly;
                        AssemblyName _AssemblyName = _Assembly.GetName();

                        // Placeholders: {0} location, {1} assembly name, {2} version, {3} a line
                        // break; the entry is written as a success audit.
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(string.Format(@"Assemblie {1} erfolgreich aus {0} geladen.{3}{1} Version: {2}",
                            _Assembly.Location, _AssemblyName, _AssemblyName.Version, Environment.NewLine), this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), System.Diagnostics.EventLogEntryType.SuccessAudit);
                    }
                    catch (System.Security.SecurityException Error)
                    {
                        // Security exceptions are reported with the extra false argument, unlike
                        // all other exceptions, which use the default call below.
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error, false);
                    }
                    catch (Exception Error)
                    {
                        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
                    }
                });

                if (InvokeRequired)
                    BeginInvoke(_Method);
                else
                    _Method();
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
            }
        }

        /// <summary>
        /// Intentionally empty; the subscription only ensures the event is non-null when the
        /// constructor raises it.
        /// </summary>
        private void f_netLog_priv_evh_InitializingFinished(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Diese Methode wird aufgerufen, wenn alle Komponenten des Programmes geladen wurden. 
        /// </summary>
        /// <param name="sender">Das Objekt, von dem dieser EventHandler aufgerufen wurde.</param>
        /// <param name="e">Argumente, die zusätzlich übergeben wurden.</param>
        void f_netLog_evh_FormErfolgreichAufgebaut(object sender, EventArgs e)
        {
            // Runs on a pool thread. UI work is queued to the UI thread, while Load and the
            // listener setup run here between those steps. So the database check inside _Starten
            // sees the state after Load and the listener setup.
            try
            {
                MethodInvoker _Verstecken = new MethodInvoker(delegate() { Hide(); });

                if (InvokeRequired)
                    BeginInvoke(_Verstecken);
                else
                    _Verstecken();

                Load();

                // Opens the network listener on the configured port, 50661 by default.
                Initialisierung_NetzwerkListenVerbindungAufbauen(priv_PortNummerDerNetzwerkVerbindung);

                // Interfaces are listed only when the database connection flag is set at the
                // moment this delegate runs; ProgrammStart runs in either case.
                MethodInvoker _Starten = new MethodInvoker(delegate()
                {
                    //Wenn eine Datenbankverbindung besteht, werden die Ports ausgelesen.
                    if (DatenbankVerbindungHergestellt)
                        Netzwerk_SchnittstellenAuflisten();
                    ProgrammStart();
                }
                );

                if (InvokeRequired)
                    BeginInvoke(_Starten);
                else
                    _Starten();

                // Detaches the finished and AssemblyLoad handlers, removes and disposes the splash
                // screen, then shows the main form. The splash screen was created on the UI
                // thread, so this is queued behind _Starten and runs after it.
                MethodInvoker _SplashScreenSchließen = new MethodInvoker(delegate()
                {
                    // Removing a newly created delegate works because delegates compare equal by
                    // target and method, so the instance attached in the constructor is removed.
                    priv_evh_InitializingFinished -= new EventHandler(f_netLog_priv_evh_InitializingFinished);
                    AppDomain.CurrentDomain.AssemblyLoad -= new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);

                    priv_SplashScreen.Hide();
                    priv_SplashScreen.Close();
                    priv_SplashScreen.Dispose();
                    priv_SplashScreen = null;

                    Show();

                    // The layout step is queued again so it runs after Show has completed, and
                    // only if the form is still visible and not disposed.
                    if (!this.Disposing && !this.IsDisposed && this.Visible)
                        this.BeginInvoke(new MethodInvoker(delegate()
                        {
                            // While recording, the tree is hidden and the left panel collapses to
                            // 0 pixels; otherwise the tree is shown and the panel is set to 250
                            // pixels, with the matching status text.
                            if (priv_b_AufzeichnungStarten)
                            {
                                uc_BaumStruktur1.Visible = false;
                                splitContainer1.Panel1MinSize = 0;
                                splitContainer1.SplitterDistance = 0;

                                AufzeichnungsStatusÄndern(Lokalisierung.Properties.Resources.Labels_AufzeichnungLäuft);
                            }
                            else
                            {
                                uc_BaumStruktur1.Visible = true;
                                splitContainer1.Panel1MinSize = 250;
                                splitContainer1.SplitterDistance = 250;

                                AufzeichnungsStatusÄndern(Lokalisierung.Properties.Resources.Labels_AufzeichnungBeendet);
                            }
                        }));
                });

                if (priv_SplashScreen.InvokeRequired)
                    priv_SplashScreen.BeginInvoke(_SplashScreenSchließen);
                else
                    _SplashScreenSchließen();
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
            }
        }
        #endregion Konstruktor

        /// <summary>
        /// Öffnet ein Formular zur Veränderung der Computereinstellungen.
        /// </summary>
        /// <param name="sender">Das Objekt, von dem dieser EventHandler aufgerufen wurde.</param>
        /// <param name="e">Argumente, die zusätzlich übergeben wurden.</param>
        private void uc_BaumStruktur1_evh_ComputerAngeklickt(object sender, uiModulBaumStruktur.ComputerAngeklicktEventArgs e)
        {
            // Opens the computer settings dialog at the main form's top-left corner. It is handed
            // the first database plugin, the language and this computer's addresses; ShowDialog
            // blocks until it is closed.
            GUIModulKonfiguration.f_ComputerEinstellungenKontextMenü _Menu = new GUIModulKonfiguration.f_ComputerEinstellungenKontextMenü();
            _Menu.StartPosition = FormStartPosition.Manual;
            _Menu.Top = this.Top;
            _Menu.Left = this.Left;

            _Menu.evh_AufzeichnungStartenOderStoppen += new GUIModulKonfiguration.f_ComputerEinstellungenKontextMenü.AufzeichnungStartenOderStoppenEventHandler(_ComputerEinstellungen_evh_AufzeichnungStartenOderStoppen);
            _Menu.evh_SchnittstellenNeuEinlesen += new GUIModulKonfiguration.f_ComputerEinstellungenKontextMenü.SchnittstellenNeuEinlesenEventHandler(_ComputerEinstellungen_evh_SchnittstellenNeuEinlesen);

            // Requires at least one loaded database plugin; with an empty list, indexing 0 throws
            // ArgumentOutOfRangeException.
            _Menu.DatenbankVerbindung = DatenbankPlugins[0];
            _Menu.Sprache = this.Sprache;
            _Menu.IPAdresse = this.IPAdresse;
            _Menu.MACAdresse = this.MACAdresse;


            _Menu.ShowDialog();
        }

        /// <summary>
        /// Wird aufgerufen, wenn vom Nutzer gewünscht wird, dass die vorhandenen Schnittstellen neu eingelesen werden.
        /// </summary>
        /// <param name="sender">Das Objekt, von dem dieser EventHandler aufgerufen wurde.</param>
        /// <param name="e">Argumente, die zusätzlich übergeben wurden.</param>
        private void _ComputerEinstellungen_evh_SchnittstellenNeuEinlesen(object sender, GUIModulKonfiguration.f_ComputerEinstellungenKontextMenü.SchnittstellenNeuEinlesenAngeklicktEventArgs e)
        {
            // Re-reads the interfaces on request from the settings dialog.
            Netzwerk_SchnittstellenAuflisten();
        }

        /// <summary>
        /// Wird aufgerufen, wenn vom Nutzer gewünscht wird, dass die Aufzeichnung gestartet oder gestoppt werden soll.
        /// </summary>
        /// <param name="sender">Das Objekt, von dem dieser EventHandler aufgerufen wurde.</param>
        /// <param name="e">Argumente, die zusätzlich übergeben wurden.</param>
        private void _ComputerEinstellungen_evh_AufzeichnungStartenOderStoppen(object sender, GUIModulKonfiguration.f_ComputerEinstellungenKontextMenü.AufzeichnungStartenOderStoppenAngeklicktEventArgs e)
        {
            // The dialog's flag chooses between starting and stopping the recording.
            if (e.AufzeichnungStarten)
                AufzeichnungStarten();
            else
                AufzeichnungStoppen();
        }

        #region SNTP Zeit
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Initialisiert die Verbindung zu einem Zeit-Server.
        /// </summary>
        /// <param name="in_str_AdresseDesZeitServers">Die URL des Zeit-Servers, der verwendet werden soll.</param>
        /// <param name="in_i32_AbfrageZyklus">Der Zyklus in Millisekunden, in dem der Zeitserver abgefragt wird.</param>
        private void Initialisierung_ZeitServerVerbindungHerstellen(string in_str_AdresseDesZeitServers, int in_i32_AbfrageZyklus)
        {
            // Any previous timer is detached and disposed before a new one is created. A new SNTP
            // client replaces the old one on every call, with the given server as its only list
            // entry.
            try
            {
                if (priv_ZeitUpdate != null)
                {
                    priv_ZeitUpdate.Elapsed -= new ElapsedEventHandler(priv_ZeitUpdate_Elapsed);
                    priv_ZeitUpdate.Dispose();
                }

                priv_ZeitUpdate = new System.Timers.Timer();
                // The interval is in milliseconds, as passed in by the caller.
                priv_ZeitUpdate.Interval = in_i32_AbfrageZyklus;

                SNTPClient = new SNTP.Client();
                SNTPClient.ServerZurListeHinzufügen(in_str_AdresseDesZeitServers);
                SNTPClient.evh_SynchronisierteUhrzeitEingegangen += new SynchronisierteUhrzeitEventHandler(SNTPClient_evh_SynchronisierteUhrzeitEingegangen);

                // The synchronised time arrives later through the event attached above, not as a
                // return value of this call.
                SNTPClient.ServerAbfragen();
            }
            catch (Exception e)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Gibt den zurzeit bestimmten Zeitunterschied zu der Systemuhr zurück.
        /// </summary>
        private TimeSpan ZeitUnterschied
        {
            get
            {
                try
                {
                    if (SNTPClient != null)
                    {
                        // Offset equals SNTP time minus local UTC. For example, server 10:00:01.5
                        // and local 10:00:00 give +1.5 s. Without a client, or on an error, it is
                        // TimeSpan.Zero, so corrections then change nothing.
                        return SNTPClient.Jetzt - DateTime.Now.ToUniversalTime();
                    }
                }
                catch (Exception e)
                {
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), e);
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Gibt die universelle Zeit zurück, die korrigiert wurde.
        /// </summary>
        public DateTime KorrigierteUniverselleUhrzeit
        {
            get
            {
                try
                {
                    if (SNTPClient != null)
                    {
                        // Without an SNTP client, or when reading it fails, the uncorrected local
                        // clock converted to UTC is returned.
                        return SNTPClient.Jetzt;
                    }
                }
                catch (Exception e)
                {
                    FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), e);
                }
                return DateTime.Now.ToUniversalTime();
            }
        }

        /// <summary>
        /// Korrigiert eine angegebene Uhrzeit um den bestimmten Zeitunterschied zum SNTP-Server.
        /// </summary>
        /// <param name="in_NichtKorrigierteZeit">Die zu korrigierende Uhrzeit.</param>
        public DateTime AufZeitunterschiedKorrigieren(DateTime in_NichtKorrigierteZeit)
        {
            // The offset is added to the given time, e.g. 10:00:00 + 1.5 s = 10:00:01.5.
            return in_NichtKorrigierteZeit + ZeitUnterschied;
        }
        /// <summary>
        /// Schneidet die Millisekunden einer Uhrzeit ab.
        /// </summary>
        /// <param name="in_dt_ZeitPunkt">Der Zeitpunkt, der verändert werden soll.</param>
        /// <param name="in_ts_ZyklusZeit">Die Zykluszeit.</param>
        public DateTime AufZyklusZeitRunden(DateTime in_dt_ZeitPunkt, TimeSpan in_ts_ZyklusZeit)
        {
            // Removes only the millisecond component: 10:00:01.734 becomes 10:00:01.000. Ticks
            // below one millisecond remain unchanged.
            return in_dt_ZeitPunkt.AddMilliseconds(-in_dt_ZeitPunkt.Millisecond);
        }
        /// <summary>
        /// Aktualisiert die angezeigte Uhrzeit.
        /// </summary>
        /// <param name="sender">Das ausführende Objekt, von dem der EventHandler aufgerufen wurde.</param>
        /// <param name="e">Argumente, die zusätzlich mitgeschickt wurden.</param>
        private void priv_ZeitUpdate_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The handler detaches itself and stops the timer first, so each subscription
                // handles at most one tick.
                priv_ZeitUpdate.Elapsed -= new ElapsedEventHandler(priv_ZeitUpdate_Elapsed);
                priv_ZeitUpdate.Stop();

                // Labels are only updated while the form is visible and not being disposed, so a
                // late tick after closing does nothing.
                if (Visible && !IsDisposed && !Disposing)
                {
                    MethodInvoker _Method = new MethodInvoker(delegate()
                    {
                        // The long time pattern plus ".f" adds tenths of a second, for example
                        // "14:03:27.4 - Lokal" under a 24-hour culture.
                        l_RechnerZeit.Text = (DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.LongTimePattern + ".f") + " - Lokal");
                        // The server time is the corrected UTC converted to local time and
                        // labelled with the stored server name.
                        l_ServerZeit.Text = (KorrigierteUniverselleUhrzeit.ToLocalTime().ToString(System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.LongTimePattern + ".f") + " - " + priv_ServerName);
                    });

                    if (InvokeRequired)
                        BeginInvoke(_Method, null);
                    else
                        _Method();
                }
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod(), Error);
            }
        }

        #endregion SNTP Zeit
    }
}
