/*
 * Declares the control fields and private state of a Windows Forms main window, along with its
 * Dispose override. The controls include buttons, combo boxes, rich text views, labels, a tree
 * view control, a split layout, a status strip and a menu strip. The state fields hold the local
 * network identity, the time-server state and counters. They also hold reflection handles, a
 * worker thread and two timers, one per instance and one static. Dispose releases the components
 * container only when managed resources are being disposed, and then hands off to the base Form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net;
using System.Text;							//für Encoding
using SNTP;

namespace netLog
{
    public partial class f_netLog : Form
    {
        /// <summary>
        /// Container for components owned by the form. Dispose releases it only when it is
        /// non-null, so it can stay unassigned without failing on close.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button b_Sysinit;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button b_WerteUpdaten;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Button b_MitDatenBankVerbinden;
        private System.Windows.Forms.Button b_DatenbankBefehlAusführen;
        private System.Windows.Forms.RichTextBox rtb_DatenBankBefehl;
        private System.Windows.Forms.Button b_TCPListenerAktivieren;
        private System.Windows.Forms.Button b_WerteZyklischLesen;
        private System.Windows.Forms.Button b_DatenAusDatenbankHolen;
        private System.Windows.Forms.Button b_TimeServerAbfragen;
        private System.Windows.Forms.Label l_ServerZeit;
        private System.Windows.Forms.Label l_RechnerZeit;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private uiModulBaumStruktur.uc_BaumStruktur uc_BaumStruktur1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.ComboBox cb_Sprache;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label l_MACAdresse;
        private System.Windows.Forms.RichTextBox richTextBox2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button b_UserManagement;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripProgressBar tss_Fortschrittsbalken;
        private System.Windows.Forms.ToolStripStatusLabel tssl_StatusText;
        private System.Windows.Forms.Label ls_ZeitServer;
        private System.Windows.Forms.Label ls_MACAdresse;
        private System.Windows.Forms.ToolStripStatusLabel tssl_AufzeichnungsStatus;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem tsmi_Sprache;
        private System.Windows.Forms.ToolStripComboBox tscb_Sprache;
        private System.Windows.Forms.ToolStripMenuItem sucheNeuToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmiVirtuellerKanalToolStripMenuItem;
        private System.Windows.Forms.Label l_ZeitServer;
        private System.Windows.Forms.ToolStripMenuItem tsmiSpezialFunktionenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmi_AutomatischeModulsuche;
        private System.Windows.Forms.ToolStripMenuItem tsmi_AutomatischKenndatenLesen;
        private System.Windows.Forms.ToolStripMenuItem tsmiNetzwerkFunktionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmi_Datenbank;
        private System.Windows.Forms.ToolStripMenuItem tsmi_DatenbankÄndern;

        /// <summary>
        /// Static, so a single lock object is shared by every instance of the form and by static
        /// code. Any lock taken on it serializes across all of them, not just within one window.
        /// </summary>
        private static object privObjLock = new object();
        private bool priv_b_NetzwerkLoggingAktiviert = false;
        private bool priv_b_FunktionsLoggingAktiviert = false;
        private SplashScreen.f_SplashScreen priv_SplashScreen;              // SplashScreen für die anzeige während der Initialisierung
        private EventHandler priv_EreignisBehandlung1;

        private bool priv_b_DatenbankVerbindungHergestellt;

        private List<KanalBeschreibung.KanalBeschreibung.Computer> priv_ComputerListe;     // Beinhaltet alle lokalen Computer mit ip-Adresse

        public  String[]  InterfaceNames;                                // Liste der vorhandenen Interfaces

        private bool priv_b_AufzeichnungStarten = false;

        private String priv_str_MACAdresse;
        private System.Net.IPAddress priv_IPAdresse;
        private System.Net.IPAddress priv_IPAdresseDerDatenbank;

        private KanalBeschreibung.KanalBeschreibung.Computer priv_Computer;

        private string priv_str_RegistryKey;                                // Registry Key für den Typ der Netzwerkkarte
        private string priv_str_GUID;                                       // GUID der Netzwerkkarte
        private string priv_str_Hersteller;                                 // Hersteller der Netzwerkkarte
        private EventHandler priv_EreignisBehandlung2;

        /// <summary>
        /// DateTime.MinValue stands for "no server time fetched yet". Compare against that value
        /// before computing an offset, or the difference spans the whole calendar range.
        /// </summary>
        private DateTime LetzteUniverselleServerZeit = DateTime.MinValue;  // letzte Abgeholte Netzwerkzeit vom Zeitserver

        private SNTP.Client SNTPClient;

        /// <summary>
        /// Created during field initialization with a 1000 ms interval. A System.Timers.Timer
        /// raises Elapsed on a thread-pool thread unless SynchronizingObject is set. Any control
        /// update from that handler must therefore be marshalled to the UI thread, for example with
        /// Invoke.
        /// </summary>
        private System.Timers.Timer priv_ZeitUpdate = new System.Timers.Timer(1000);    // Timer für das update der Zeit, wird jede Sekunde ausgelöst

        private String priv_ServerName;
        private int priv_TimeCounter;

        private int priv_i32_AnzahlDerPluginsDieNachSchnittstellenSuchen;

        /// <summary>
        /// As an Int16 this counter holds at most 32767. In the default unchecked context,
        /// incrementing 32767 wraps it to -32768 instead of throwing.
        /// </summary>
        private Int16 _i16_WerteZähler = 0;
        private int priv_i32_SchaltAusgangSetzenZähler = 0;

        /// <summary>
        /// These three fields hold an assembly, an instance typed only as object, and a
        /// System.Type. Members of that instance can therefore be reached only through reflection,
        /// not through compile-time calls.
        /// </summary>
        private System.Reflection.Assembly priv_VirtuelleKanalBerechnung;
        private object priv_o_VirtuelleKanalBerechnung;
        private System.Type priv_t_VirtuelleKanalBerechnung;

        /// <summary>
        /// Static, so this timer is shared by all instances of the form and is not stopped or
        /// released by Dispose. It outlives any single window unless it is stopped explicitly.
        /// </summary>
        private static System.Timers.Timer privstMessTimer;

        private bool priv_b_AlleVorhandenenModuleSuchen;

        /// <summary>
        /// Static thread reference shared across instances. Dispose does not touch it, so the
        /// thread keeps running after the form closes unless it is ended separately.
        /// </summary>
        private static Thread thKanäleÜberwachen;

        /// <summary>
        /// Bereinigten. Das Ereignis wird von <see cref="System.Windows.Forms.Form.Close"/> aufgerufen.
        /// </summary>
        /// <param name="disposing">true, wenn verwaltete Ressourcen gelöscht werden sollen, andernfalls false.</param>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose. When disposing is false,
            // managed objects may already be finalized and must not be touched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Called in both branches and after the owned components, so the base Form always
            // releases its own handle and child controls last.
            base.Dispose(disposing);
        }

    }
}
