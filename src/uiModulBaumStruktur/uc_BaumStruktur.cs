/*
 * Shows computers, their interfaces, modules, channels, switch modules with outputs, and virtual
 * channels as a TreeView, and turns clicks and context-menu choices into typed events. Public
 * change methods can be called from any thread; each wraps its tree work in a delegate that
 * priv_Ausführen runs directly on the UI thread, posts with BeginInvoke, or drops when no handle
 * exists. Nodes are found by Name keys unique among siblings, so every lookup walks down from the
 * computer node. ComputerListe and the model lists are read through priv_Kopie under their own
 * lock, and OnHandleCreated rebuilds the whole tree from ComputerListe.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using KanalBeschreibung.KanalBeschreibung;

namespace uiModulBaumStruktur
{
    /// <summary>
    /// Baum der Rechner mit ihren Schnittstellen (mit Status), Modulen und Kanälen (mit aktuellem
    /// Wert), Schaltmodulen und Schaltausgängen sowie den virtuellen Kanälen.
    /// Die Änderungsmethoden werden auch von Plugin-Threads aufgerufen; sie leiten sich selbst auf
    /// den Thread des Steuerelements um. Solange es kein Fensterhandle gibt, wird nur ComputerListe
    /// gepflegt; beim Erzeugen des Handles wird der Baum aus den Rechnern neu aufgebaut.
    /// Der Baum zeigt das Modell nur an: er ändert keine Computer, Schnittstellen oder Kanäle.
    /// </summary>
    public class uc_BaumStruktur : UserControl
    {
        /// <summary>Besteht, weil f_netLog.NetzwerkKonfiguration.cs einen Alias auf diesen Typ setzt.</summary>
        public enum ProgrammStatusAnzeige
        {
        }

        private TreeView tv_Baum;
        private ContextMenuStrip cms_Schnittstelle;
        private ToolStripMenuItem tsmi_SchnittstelleLöschen;
        private ToolStripMenuItem tsmi_SchnittstelleFreigeben;

        /// <summary>
        /// Same instance that ComputerListe returns; it doubles as the lock object, matching the
        /// lock taken in ComputerHinzufügen and in priv_Kopie.
        /// </summary>
        private readonly List<Computer> priv_ComputerListe = new List<Computer>();
        /// <summary>
        /// Formats measured values and tooltip timestamps; starts as the culture current when the
        /// control is constructed.
        /// </summary>
        private CultureInfo priv_Sprache = CultureInfo.CurrentCulture;
        /// <summary>
        /// Written through AufzeichnungLäuft without marshalling and read by the menu handlers on
        /// the UI thread; volatile makes each read see the latest write.
        /// </summary>
        private volatile bool priv_b_AufzeichnungLäuft;

        public event ComputerAngeklicktEventHandler evh_ComputerAngeklickt;
        public event SchnittstelleAngeklicktEventHandler evh_SchnittstelleAngeklickt;
        public event SchnittstelleLöschenEventHandler evh_SchnittstelleLöschen;
        public event SchnittstelleFreigebenEventHandler evh_SchnittstelleFreigeben;
        public event ModulAngeklicktEventHandler evh_ModulAngeklickt;
        public event KnotenAngeklicktEventHandler evh_KnotenAngeklickt;
        public event KanalAngeklicktEventHandler evh_KanalAngeklickt;
        public event SchaltModulAngeklicktEventHandler evh_SchaltModulAngeklickt;
        public event SchaltAusgangAngeklicktEventHandler evh_SchaltAusgangAngeklickt;
        public event VirtuellenKanalAngeklicktEventHandler evh_VirtuellenKanalAngeklickt;

        public uc_BaumStruktur()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tree's ContextMenuStrip is cms_Schnittstelle, so every right click in the tree goes
        /// through cms_Schnittstelle_Opening, which decides whether the menu appears; HideSelection
        /// false keeps the selected node highlighted when focus leaves.
        /// </summary>
        private void InitializeComponent()
        {
            tv_Baum = new TreeView();
            cms_Schnittstelle = new ContextMenuStrip();
            tsmi_SchnittstelleLöschen = new ToolStripMenuItem();
            tsmi_SchnittstelleFreigeben = new ToolStripMenuItem();
            SuspendLayout();

            tsmi_SchnittstelleLöschen.Name = "tsmi_SchnittstelleLöschen";
            tsmi_SchnittstelleLöschen.Click += new EventHandler(tsmi_SchnittstelleLöschen_Click);
            tsmi_SchnittstelleFreigeben.Name = "tsmi_SchnittstelleFreigeben";
            tsmi_SchnittstelleFreigeben.Click += new EventHandler(tsmi_SchnittstelleFreigeben_Click);

            cms_Schnittstelle.Name = "cms_Schnittstelle";
            cms_Schnittstelle.Items.Add(tsmi_SchnittstelleLöschen);
            cms_Schnittstelle.Items.Add(tsmi_SchnittstelleFreigeben);
            cms_Schnittstelle.Opening += new System.ComponentModel.CancelEventHandler(cms_Schnittstelle_Opening);

            tv_Baum.Name = "tv_Baum";
            tv_Baum.Dock = DockStyle.Fill;
            tv_Baum.HideSelection = false;
            tv_Baum.ShowNodeToolTips = true;
            tv_Baum.ContextMenuStrip = cms_Schnittstelle;
            tv_Baum.NodeMouseClick += new TreeNodeMouseClickEventHandler(tv_Baum_NodeMouseClick);

            Controls.Add(tv_Baum);
            Name = "uc_BaumStruktur";
            ResumeLayout(false);
            priv_TexteSetzen();
        }

        #region Eigenschaften

        /// <summary>Die angezeigten Rechner (dieselben Objekte, die der Aufrufer hält).</summary>
        public List<Computer> ComputerListe
        {
            get { return priv_ComputerListe; }
        }

        /// <summary>Während einer Aufzeichnung lassen sich Schnittstellen nicht löschen oder freigeben.</summary>
        public bool AufzeichnungLäuft
        {
            set { priv_b_AufzeichnungLäuft = value; }
        }

        /// <summary>Sprache der Zahlen- und Zeitdarstellung; die Menütexte folgen beim Öffnen
        /// Lokalisierung.Sprache.</summary>
        public CultureInfo Sprache
        {
            set
            {
                // A null value is ignored, so the previous culture stays in effect.
                if (value != null)
                    priv_Sprache = value;
            }
        }

        #endregion

        #region Änderungen (von jedem Thread aus)

        /// <summary>
        /// A null computer is ignored; Contains uses the type's equality, so adding the same
        /// computer twice keeps one list entry.
        /// </summary>
        public void ComputerHinzufügen(Computer in_Computer)
        {
            if (in_Computer == null)
                return;
            lock (priv_ComputerListe)
            {
                if (!priv_ComputerListe.Contains(in_Computer))
                    priv_ComputerListe.Add(in_Computer);
            }
            // The list is updated even without a handle, so OnHandleCreated shows this computer
            // later; if its node already exists it is left as is, and interface changes need
            // SchnittstelleÄndern.
            priv_Ausführen(delegate { priv_ComputerKnoten(in_Computer.MACAdresse); });
        }

        public void AlleSchnittstellenEntfernen(string in_str_MACAdresse)
        {
            // Removes every direct child of the computer node whose Tag is a Schnittstelle
            // (subclasses included), together with its modules; virtual channel nodes stay.
            priv_Ausführen(delegate { priv_UnterknotenEntfernen(in_str_MACAdresse, typeof(Schnittstelle)); });
        }

        public void AlleVirtuellenKanäleEntfernen(string in_str_MACAdresse)
        {
            priv_Ausführen(delegate { priv_UnterknotenEntfernen(in_str_MACAdresse, typeof(VirtuellerKanal)); });
        }

        /// <summary>Leert den Baum; ComputerListe bleibt erhalten.</summary>
        public void AllesEntfernen()
        {
            // A later ComputerHinzufügen or SchnittstelleÄndern recreates the node of a listed
            // computer from the model.
            priv_Ausführen(delegate { tv_Baum.Nodes.Clear(); });
        }

        /// <summary>Entfernt Module und Schaltmodule unter der Schnittstelle.</summary>
        public void AlleModuleLöschen(string in_str_MACAdresse, string in_str_SchnittstellenName)
        {
            // Only the interface's children are cleared; the interface node and its status text
            // remain.
            priv_Ausführen(delegate
            {
                TreeNode _Knoten = priv_SchnittstellenKnoten(in_str_MACAdresse, in_str_SchnittstellenName);
                if (_Knoten != null)
                    _Knoten.Nodes.Clear();
            });
        }

        /// <summary>
        /// Unknown computer or interface names make this a no-op; the model is not changed, so a
        /// rebuild in OnHandleCreated shows the interface again if Computer.Schnittstellen still
        /// holds it.
        /// </summary>
        public void SchnittstelleEntfernen(string in_str_MACAdresse, string in_str_SchnittstellenName)
        {
            priv_Ausführen(delegate
            {
                TreeNode _Knoten = priv_SchnittstellenKnoten(in_str_MACAdresse, in_str_SchnittstellenName);
                if (_Knoten != null)
                    _Knoten.Remove();
            });
        }

        /// <summary>Baut den Knoten der Schnittstelle samt Modulen und Schaltmodulen neu auf oder fügt ihn ein.</summary>
        public void SchnittstelleÄndern(string in_str_MACAdresse, Schnittstelle in_Schnittstelle)
        {
            if (in_Schnittstelle == null)
                return;
            priv_Ausführen(delegate
            {
                // priv_ComputerKnoten can create the computer node here from the model; if the
                // model already contains this interface, its new node is then found and refilled,
                // so no duplicate appears.
                TreeNode _ComputerKnoten = priv_ComputerKnoten(in_str_MACAdresse);
                if (_ComputerKnoten == null)
                    return;
                TreeNode _Knoten = priv_KindSuchen(_ComputerKnoten, priv_Schlüssel(in_Schnittstelle));
                if (_Knoten == null)
                    _ComputerKnoten.Nodes.Add(priv_SchnittstellenKnotenErzeugen(in_Schnittstelle));
                else
                    priv_SchnittstellenKnotenFüllen(_Knoten, in_Schnittstelle);
            });
        }

        public void SchnittstellenStatusÄndern(string in_str_MACAdresse, string in_str_SchnittstellenName, Schnittstelle.Status in_Status)
        {
            priv_Ausführen(delegate
            {
                TreeNode _Knoten = priv_SchnittstellenKnoten(in_str_MACAdresse, in_str_SchnittstellenName);
                // Only the label is rewritten through priv_SchnittstellenText; child nodes and the
                // Tag keep their content.
                if (_Knoten != null)
                    _Knoten.Text = priv_SchnittstellenText(in_str_SchnittstellenName, in_Status);
            });
        }

        public void SchaltModulHinzufügen(string in_str_MACAdresse, string in_str_SchnittstellenName, SchaltModul in_SchaltModul)
        {
            if (in_SchaltModul == null)
                return;
            priv_Ausführen(delegate
            {
                TreeNode _SchnittstellenKnoten = priv_SchnittstellenKnoten(in_str_MACAdresse, in_str_SchnittstellenName);
                if (_SchnittstellenKnoten == null)
                    return;
                TreeNode _Neu = priv_SchaltModulKnotenErzeugen(in_SchaltModul);
                // The new node is built first so its key ("SM:" plus serial number) can be used
                // for the lookup.
                TreeNode _Alt = priv_KindSuchen(_SchnittstellenKnoten, _Neu.Name);
                if (_Alt == null)
                    _SchnittstellenKnoten.Nodes.Add(_Neu);
                else
                {
                    // Reinserting at the old index keeps the switch module's place among its
                    // siblings; the replacement node starts collapsed.
                    int i = _Alt.Index;
                    _Alt.Remove();
                    _SchnittstellenKnoten.Nodes.Insert(i, _Neu);
                }
            });
        }

        /// <summary>Zeigt den neuen Messwert des Kanals.</summary>
        public void KanalDatenÄndern(Kanal in_Kanal, DateTime in_Zeitpunkt)
        {
            if (in_Kanal == null)
                return;
            priv_Ausführen(delegate
            {
                // Find with searchAllChildren true visits the whole tree, so every node carrying
                // this channel's key is updated, wherever it sits.
                foreach (TreeNode _Knoten in tv_Baum.Nodes.Find(priv_Schlüssel(in_Kanal), true))
                {
                    _Knoten.Text = priv_KanalText(in_Kanal);
                    // The tooltip holds the measurement time formatted with priv_Sprache;
                    // KanalEinstellungenÄndern leaves it unchanged.
                    _Knoten.ToolTipText = in_Zeitpunkt.ToString(priv_Sprache);
                }
            });
        }

        /// <summary>Zeigt die geänderten Einstellungen (Name) und den Wert des Kanals.</summary>
        public void KanalEinstellungenÄndern(Kanal in_Kanal)
        {
            if (in_Kanal == null)
                return;
            priv_Ausführen(delegate
            {
                foreach (TreeNode _Knoten in tv_Baum.Nodes.Find(priv_Schlüssel(in_Kanal), true))
                    _Knoten.Text = priv_KanalText(in_Kanal);
            });
        }

        public void VirtuellenKanalHinzufügen(string in_str_MACAdresse, VirtuellerKanal in_VirtuellerKanal)
        {
            if (in_VirtuellerKanal == null)
                return;
            priv_Ausführen(delegate
            {
                TreeNode _ComputerKnoten = priv_ComputerKnoten(in_str_MACAdresse);
                if (_ComputerKnoten == null)
                    return;
                // An existing node keeps its position; only Tag and text are refreshed, so a new
                // object with the same GUID replaces the old one in later click events.
                TreeNode _Knoten = priv_KindSuchen(_ComputerKnoten, priv_Schlüssel(in_VirtuellerKanal));
                if (_Knoten == null)
                    _ComputerKnoten.Nodes.Add(priv_VirtuellerKanalKnotenErzeugen(in_VirtuellerKanal));
                else
                {
                    _Knoten.Tag = in_VirtuellerKanal;
                    _Knoten.Text = priv_VirtuellerKanalText(in_VirtuellerKanal);
                }
            });
        }

        public void VirtuellenKanalEntfernen(string in_str_MACAdresse, Guid in_GUID)
        {
            priv_Ausführen(delegate
            {
                // Unlike VirtuellenKanalHinzufügen this looks the computer node up directly and
                // never creates it.
                TreeNode _ComputerKnoten = priv_KindSuchen(tv_Baum.Nodes, "C:" + in_str_MACAdresse);
                if (_ComputerKnoten == null)
                    return;
                TreeNode _Knoten = priv_KindSuchen(_ComputerKnoten, "V:" + in_GUID.ToString());
                if (_Knoten != null)
                    _Knoten.Remove();
            });
        }

        /// <summary>Sucht in ComputerListe den Rechner, zu dem die Schnittstelle gehört (gleiches
        /// Objekt oder gleicher Name); sonst null.</summary>
        public bool ZugehörigenComputerErmitteln(Schnittstelle in_Schnittstelle, out Computer out_Computer)
        {
            out_Computer = null;
            if (in_Schnittstelle == null)
                return false;
            // Runs on the caller's thread and reads only snapshots taken under each list's lock.
            // The first match in list order wins, so a match by SchnittstellenName alone can
            // return another computer that has an interface of the same name.
            foreach (Computer _Computer in priv_Kopie(priv_ComputerListe))
            {
                if (_Computer == null)
                    continue;
                foreach (Schnittstelle _Schnittstelle in priv_Kopie(_Computer.Schnittstellen))
                {
                    if (_Schnittstelle != null &&
                        (_Schnittstelle == in_Schnittstelle || _Schnittstelle.SchnittstellenName == in_Schnittstelle.SchnittstellenName))
                    {
                        out_Computer = _Computer;
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Umleitung auf den Thread des Steuerelements

        private void priv_Ausführen(MethodInvoker in_mi)
        {
            // Without a handle the work is dropped, not queued; what the tree shows later comes
            // from the model through OnHandleCreated.
            if (IsDisposed || !IsHandleCreated)
                return;
            try
            {
                // BeginInvoke returns at once, so the caller does not wait for the tree change,
                // and posted delegates run in posting order; on the UI thread the delegate runs
                // synchronously.
                if (InvokeRequired)
                    BeginInvoke(in_mi);
                else
                    in_mi();
            }
            catch (InvalidOperationException)
            {
                // Das Handle wurde zwischen Prüfung und Aufruf zerstört (Programmende).
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Clearing first keeps a recreated handle from duplicating nodes; each computer node
            // is then built with its interfaces and virtual channels from the current model.
            tv_Baum.Nodes.Clear();
            foreach (Computer _Computer in priv_Kopie(priv_ComputerListe))
                if (_Computer != null)
                    priv_ComputerKnoten(_Computer.MACAdresse);
        }

        /// <summary>Kopiert eine Modellliste unter ihrer Sperre (andere Threads ändern sie unter lock (Liste)).</summary>
        private static T[] priv_Kopie<T>(List<T> in_Liste)
        {
            // A null model list counts as empty, so the node builders need no null check for it.
            if (in_Liste == null)
                return new T[0];
            // The returned array is a snapshot; changes to the list during a later iteration over
            // it do not affect that iteration.
            lock (in_Liste)
                return in_Liste.ToArray();
        }

        #endregion

        #region Knoten (nur im Thread des Steuerelements)

        // Schlüssel (TreeNode.Name): C:<MAC>, S:<Name>, M:<Seriennr>, K:<Seriennr>:<Kanal>,
        // SM:<Seriennr>, A:<Ausgang>, V:<GUID>
        private static string priv_Schlüssel(Schnittstelle in_Schnittstelle) { return "S:" + in_Schnittstelle.SchnittstellenName; }
        /// <summary>
        /// Includes the serial number so equal channel numbers on different modules get different
        /// keys; serial 1234, channel 2 gives "K:1234:2".
        /// </summary>
        private static string priv_Schlüssel(Kanal in_Kanal) { return "K:" + in_Kanal.SerienNummer + ":" + in_Kanal.KanalNummer; }
        private static string priv_Schlüssel(VirtuellerKanal in_VirtuellerKanal) { return "V:" + in_VirtuellerKanal.GUID.ToString(); }

        private static TreeNode priv_KindSuchen(TreeNode in_Knoten, string in_str_Schlüssel)
        {
            return priv_KindSuchen(in_Knoten.Nodes, in_str_Schlüssel);
        }

        /// <summary>
        /// Checks direct children only and returns the first match; keys are unique only within one
        /// parent, e.g. "A:0" occurs under each switch module.
        /// </summary>
        private static TreeNode priv_KindSuchen(TreeNodeCollection in_Knoten, string in_str_Schlüssel)
        {
            foreach (TreeNode _Knoten in in_Knoten)
                if (_Knoten.Name == in_str_Schlüssel)
                    return _Knoten;
            return null;
        }

        /// <summary>Liefert den Knoten des Rechners; fehlt er, wird er aus dem Rechner in ComputerListe
        /// (mit Schnittstellen und virtuellen Kanälen) erzeugt. null, wenn der Rechner unbekannt ist.</summary>
        private TreeNode priv_ComputerKnoten(string in_str_MACAdresse)
        {
            TreeNode _Knoten = priv_KindSuchen(tv_Baum.Nodes, "C:" + in_str_MACAdresse);
            if (_Knoten != null)
                return _Knoten;

            Computer _Computer = null;
            foreach (Computer c in priv_Kopie(priv_ComputerListe))
                if (c != null && c.MACAdresse == in_str_MACAdresse)
                {
                    _Computer = c;
                    break;
                }
            if (_Computer == null)
                return null;

            // Label is "MAC (IP)"; interfaces are added before virtual channels, and the node is
            // expanded after insertion so its first level is visible.
            _Knoten = new TreeNode(string.Format("{0} ({1})", _Computer.MACAdresse, _Computer.IPAdresse));
            _Knoten.Name = "C:" + in_str_MACAdresse;
            _Knoten.Tag = _Computer;
            foreach (Schnittstelle s in priv_Kopie(_Computer.Schnittstellen))
                if (s != null)
                    _Knoten.Nodes.Add(priv_SchnittstellenKnotenErzeugen(s));
            foreach (VirtuellerKanal v in priv_Kopie(_Computer.VirtuelleKanäle))
                if (v != null)
                    _Knoten.Nodes.Add(priv_VirtuellerKanalKnotenErzeugen(v));
            tv_Baum.Nodes.Add(_Knoten);
            _Knoten.Expand();
            return _Knoten;
        }

        private TreeNode priv_SchnittstellenKnoten(string in_str_MACAdresse, string in_str_SchnittstellenName)
        {
            TreeNode _ComputerKnoten = priv_KindSuchen(tv_Baum.Nodes, "C:" + in_str_MACAdresse);
            // Does not create a missing computer node, so changes for an unknown or not yet shown
            // computer are ignored.
            return _ComputerKnoten == null ? null : priv_KindSuchen(_ComputerKnoten, "S:" + in_str_SchnittstellenName);
        }

        private void priv_UnterknotenEntfernen(string in_str_MACAdresse, Type in_Typ)
        {
            TreeNode _ComputerKnoten = priv_KindSuchen(tv_Baum.Nodes, "C:" + in_str_MACAdresse);
            if (_ComputerKnoten == null)
                return;
            // Walks backwards so RemoveAt does not shift indices still to be visited; nodes with a
            // null Tag are kept.
            for (int i = _ComputerKnoten.Nodes.Count - 1; i >= 0; i--)
                if (_ComputerKnoten.Nodes[i].Tag != null && in_Typ.IsInstanceOfType(_ComputerKnoten.Nodes[i].Tag))
                    _ComputerKnoten.Nodes.RemoveAt(i);
        }

        private TreeNode priv_SchnittstellenKnotenErzeugen(Schnittstelle in_Schnittstelle)
        {
            TreeNode _Knoten = new TreeNode();
            _Knoten.Name = priv_Schlüssel(in_Schnittstelle);
            // Filling sets Tag, label and children; the Name set just before is what later key
            // lookups match.
            priv_SchnittstellenKnotenFüllen(_Knoten, in_Schnittstelle);
            return _Knoten;
        }

        private void priv_SchnittstellenKnotenFüllen(TreeNode in_Knoten, Schnittstelle in_Schnittstelle)
        {
            in_Knoten.Tag = in_Schnittstelle;
            in_Knoten.Text = priv_SchnittstellenText(in_Schnittstelle.SchnittstellenName, in_Schnittstelle.SchnittstellenStatus);
            // Clearing first makes a refill replace, not append to, the existing modules and
            // switch modules.
            in_Knoten.Nodes.Clear();
            foreach (Modul _Modul in priv_Kopie(in_Schnittstelle.Module))
            {
                if (_Modul == null)
                    continue;
                // Module label is "<Identifikation> <SerienNummer>"; each channel below gets the
                // key that KanalDatenÄndern searches for.
                TreeNode _ModulKnoten = new TreeNode(string.Format("{0} {1}", _Modul.Identifikation, _Modul.SerienNummer));
                _ModulKnoten.Name = "M:" + _Modul.SerienNummer;
                _ModulKnoten.Tag = _Modul;
                foreach (Kanal _Kanal in priv_Kopie(_Modul.Kanäle))
                {
                    if (_Kanal == null)
                        continue;
                    TreeNode _KanalKnoten = new TreeNode(priv_KanalText(_Kanal));
                    _KanalKnoten.Name = priv_Schlüssel(_Kanal);
                    _KanalKnoten.Tag = _Kanal;
                    _ModulKnoten.Nodes.Add(_KanalKnoten);
                }
                in_Knoten.Nodes.Add(_ModulKnoten);
            }
            // Switch modules are listed after all regular modules.
            foreach (SchaltModul _SchaltModul in priv_Kopie(in_Schnittstelle.SchaltModule))
                if (_SchaltModul != null)
                    in_Knoten.Nodes.Add(priv_SchaltModulKnotenErzeugen(_SchaltModul));
        }

        private TreeNode priv_SchaltModulKnotenErzeugen(SchaltModul in_SchaltModul)
        {
            TreeNode _Knoten = new TreeNode(string.Format("{0} {1}", in_SchaltModul.Identifikation, in_SchaltModul.SerienNummer));
            _Knoten.Name = "SM:" + in_SchaltModul.SerienNummer;
            _Knoten.Tag = in_SchaltModul;
            // Outputs are numbered by their position in the snapshot, starting at 0: the third
            // output is "Ausgang 2" with key "A:2". A null entry still gets a node, with a null
            // Tag.
            SchaltAusgang[] _Ausgänge = priv_Kopie(in_SchaltModul.SchaltAusgänge);
            for (int i = 0; i < _Ausgänge.Length; i++)
            {
                TreeNode _AusgangsKnoten = new TreeNode(string.Format("Ausgang {0}", i));
                _AusgangsKnoten.Name = "A:" + i;
                _AusgangsKnoten.Tag = _Ausgänge[i];
                _Knoten.Nodes.Add(_AusgangsKnoten);
            }
            return _Knoten;
        }

        private TreeNode priv_VirtuellerKanalKnotenErzeugen(VirtuellerKanal in_VirtuellerKanal)
        {
            TreeNode _Knoten = new TreeNode(priv_VirtuellerKanalText(in_VirtuellerKanal));
            _Knoten.Name = priv_Schlüssel(in_VirtuellerKanal);
            _Knoten.Tag = in_VirtuellerKanal;
            return _Knoten;
        }

        private static string priv_SchnittstellenText(string in_str_Name, Schnittstelle.Status in_Status)
        {
            return string.Format("{0} [{1}]", in_str_Name, in_Status);
        }

        private string priv_KanalText(Kanal in_Kanal)
        {
            // A name, if present, is preceded by a space: channel 3 named Druck with value 1.5
            // under de-DE gives "<Labels_Kanal> 3 Druck: 1,5", without a name "<Labels_Kanal> 3:
            // 1,5".
            string _str_Name = string.IsNullOrEmpty(in_Kanal.BeschreibungName) ? "" : " " + in_Kanal.BeschreibungName;
            return string.Format("{0} {1}{2}: {3}", Lokalisierung.Properties.Resources.Labels_Kanal, in_Kanal.KanalNummer, _str_Name,
                priv_WertText(in_Kanal.Messwert));
        }

        private string priv_VirtuellerKanalText(VirtuellerKanal in_VirtuellerKanal)
        {
            // Shows the description name and the calculated value, e.g. "Summe: -" while
            // BerechneterWert has no value.
            return string.Format("{0}: {1}", in_VirtuellerKanal.BeschreibungName, priv_WertText(in_VirtuellerKanal.BerechneterWert));
        }

        private string priv_WertText(double? in_Wert)
        {
            // A missing value shows as "-"; a present one uses the default number format of
            // priv_Sprache.
            return in_Wert.HasValue ? in_Wert.Value.ToString(priv_Sprache) : "-";
        }

        /// <summary>
        /// Called at construction and again each time the menu opens, so the release text follows
        /// the current resource culture.
        /// </summary>
        private void priv_TexteSetzen()
        {
            tsmi_SchnittstelleLöschen.Text = "Löschen";
            tsmi_SchnittstelleFreigeben.Text = Lokalisierung.Properties.Resources.Labels_Freigeben;
        }

        #endregion

        #region Klicks

        private void tv_Baum_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Selects the node for every mouse button, so a right click sets the SelectedNode that
            // the context menu checks; only left clicks raise events.
            tv_Baum.SelectedNode = e.Node;
            if (e.Button != MouseButtons.Left)
                return;

            // The Tag chooses the event; VirtuellerKanal is tested before Kanal, so a Tag of both
            // types raises only the virtual-channel event, and a Tag matching none of the types,
            // including null, raises KnotenAngeklickt.
            object _Objekt = e.Node.Tag;
            if (_Objekt is Computer)
            {
                if (evh_ComputerAngeklickt != null)
                    evh_ComputerAngeklickt(this, new ComputerAngeklicktEventArgs((Computer)_Objekt));
            }
            else if (_Objekt is Schnittstelle)
            {
                if (evh_SchnittstelleAngeklickt != null)
                {
                    // An interface node's parent is its computer node, whose Tag supplies the IP
                    // and MAC address.
                    Computer _Computer = e.Node.Parent.Tag as Computer;
                    evh_SchnittstelleAngeklickt(this, new SchnittstelleAngeklicktEventArgs((Schnittstelle)_Objekt, _Computer.IPAdresse, _Computer.MACAdresse));
                }
            }
            else if (_Objekt is Modul)
            {
                if (evh_ModulAngeklickt != null)
                    evh_ModulAngeklickt(this, new ModulAngeklicktEventArgs((Modul)_Objekt));
            }
            else if (_Objekt is VirtuellerKanal)
            {
                if (evh_VirtuellenKanalAngeklickt != null)
                    evh_VirtuellenKanalAngeklickt(this, new VirtuellenKanalAngeklicktEventArgs((VirtuellerKanal)_Objekt));
            }
            else if (_Objekt is Kanal)
            {
                if (evh_KanalAngeklickt != null)
                    evh_KanalAngeklickt(this, new KanalAngeklicktEventArgs((Kanal)_Objekt));
            }
            else if (_Objekt is SchaltModul)
            {
                if (evh_SchaltModulAngeklickt != null)
                    evh_SchaltModulAngeklickt(this, new SchaltModulAngeklicktEventArgs((SchaltModul)_Objekt));
            }
            else if (_Objekt is SchaltAusgang)
            {
                if (evh_SchaltAusgangAngeklickt != null)
                    evh_SchaltAusgangAngeklickt(this, new SchaltAusgangAngeklicktEventArgs((SchaltAusgang)_Objekt));
            }
            else if (evh_KnotenAngeklickt != null)
            {
                evh_KnotenAngeklickt(this, new KnotenAngeklicktEventArgs(e.Node));
            }
        }

        /// <summary>Das Menü öffnet sich nur über einer Schnittstelle und nicht während einer Aufzeichnung.</summary>
        private void cms_Schnittstelle_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            priv_TexteSetzen();
            // Uses the cursor position because the menu can open before any click selected a node;
            // with the cursor over no node the previous selection counts.
            TreeNode _Knoten = tv_Baum.GetNodeAt(tv_Baum.PointToClient(Cursor.Position));
            if (_Knoten != null)
                tv_Baum.SelectedNode = _Knoten;
            // Cancelling hides the menu, so its items are only reachable on an interface node
            // outside a recording.
            e.Cancel = priv_b_AufzeichnungLäuft || tv_Baum.SelectedNode == null || !(tv_Baum.SelectedNode.Tag is Schnittstelle);
        }

        private void tsmi_SchnittstelleLöschen_Click(object sender, EventArgs e)
        {
            // true selects the delete variant, so the cast to SchnittstelleLöschenEventArgs
            // matches the object built.
            SchnittstellenEventArgs _Args = priv_GewählteSchnittstelle(true);
            if (_Args != null && evh_SchnittstelleLöschen != null)
                evh_SchnittstelleLöschen(this, (SchnittstelleLöschenEventArgs)_Args);
        }

        private void tsmi_SchnittstelleFreigeben_Click(object sender, EventArgs e)
        {
            SchnittstellenEventArgs _Args = priv_GewählteSchnittstelle(false);
            if (_Args != null && evh_SchnittstelleFreigeben != null)
                evh_SchnittstelleFreigeben(this, (SchnittstelleFreigebenEventArgs)_Args);
        }

        /// <summary>Argumente zur gewählten Schnittstelle, oder null (keine Schnittstelle gewählt, Aufzeichnung läuft).</summary>
        private SchnittstellenEventArgs priv_GewählteSchnittstelle(bool in_b_Löschen)
        {
            TreeNode _Knoten = tv_Baum.SelectedNode;
            // Repeats the checks of the Opening handler because a recording can start while the
            // menu is already open.
            if (priv_b_AufzeichnungLäuft || _Knoten == null || !(_Knoten.Tag is Schnittstelle))
                return null;
            Schnittstelle _Schnittstelle = (Schnittstelle)_Knoten.Tag;
            Computer _Computer = (Computer)_Knoten.Parent.Tag;
            if (in_b_Löschen)
                return new SchnittstelleLöschenEventArgs(_Schnittstelle, _Computer.IPAdresse, _Computer.MACAdresse);
            return new SchnittstelleFreigebenEventArgs(_Schnittstelle, _Computer.IPAdresse, _Computer.MACAdresse);
        }

        #endregion
    }
}
