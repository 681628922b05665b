/*
 * Defines the event data and delegate types that the tree control raises when a node is clicked or
 * an interface context-menu item is chosen. Each args class carries the model object stored in the
 * clicked node's Tag, or the TreeNode itself when the node has no matching model object. The three
 * interface variants share one abstract base holding the interface plus the owning computer's IP
 * and MAC address, so the event type alone tells a handler which action was requested.
 */
using System;
using System.Net;
using System.Windows.Forms;
using KanalBeschreibung.KanalBeschreibung;

namespace uiModulBaumStruktur
{
    /// <summary>
    /// uc_BaumStruktur raises each of these events with itself as the sender.
    /// </summary>
    public delegate void ComputerAngeklicktEventHandler(object sender, ComputerAngeklicktEventArgs e);
    public delegate void SchnittstelleAngeklicktEventHandler(object sender, SchnittstelleAngeklicktEventArgs e);
    public delegate void SchnittstelleLöschenEventHandler(object sender, SchnittstelleLöschenEventArgs e);
    public delegate void SchnittstelleFreigebenEventHandler(object sender, SchnittstelleFreigebenEventArgs e);
    public delegate void ModulAngeklicktEventHandler(object sender, ModulAngeklicktEventArgs e);
    public delegate void KnotenAngeklicktEventHandler(object sender, KnotenAngeklicktEventArgs e);
    public delegate void KanalAngeklicktEventHandler(object sender, KanalAngeklicktEventArgs e);
    public delegate void SchaltModulAngeklicktEventHandler(object sender, SchaltModulAngeklicktEventArgs e);
    public delegate void SchaltAusgangAngeklicktEventHandler(object sender, SchaltAusgangAngeklicktEventArgs e);
    public delegate void VirtuellenKanalAngeklicktEventHandler(object sender, VirtuellenKanalAngeklicktEventArgs e);

    public class ComputerAngeklicktEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the Computer taken from the Tag of a top-level node; properties are only set in
        /// constructors, so the args are read-only to handlers.
        /// </summary>
        public ComputerAngeklicktEventArgs(Computer in_Computer) { Computer = in_Computer; }
        public Computer Computer { get; private set; }
    }

    /// <summary>Eine Schnittstelle mit Adresse und MAC-Adresse des Rechners, zu dem sie gehört.</summary>
    public abstract class SchnittstellenEventArgs : EventArgs
    {
        /// <summary>
        /// Protected, so instances come only from the three derived classes; the address values are
        /// taken from the parent node's Computer when the event is raised, not looked up again
        /// later.
        /// </summary>
        protected SchnittstellenEventArgs(Schnittstelle in_Schnittstelle, IPAddress in_IPAdresse, string in_str_MACAdresse)
        {
            Schnittstelle = in_Schnittstelle;
            IPAdresse = in_IPAdresse;
            MACAdresse = in_str_MACAdresse;
        }
        public Schnittstelle Schnittstelle { get; private set; }
        public IPAddress IPAdresse { get; private set; }
        public string MACAdresse { get; private set; }
    }

    /// <summary>
    /// Raised by a left click on an interface node.
    /// </summary>
    public class SchnittstelleAngeklicktEventArgs : SchnittstellenEventArgs
    {
        public SchnittstelleAngeklicktEventArgs(Schnittstelle in_Schnittstelle, IPAddress in_IPAdresse, string in_str_MACAdresse)
            : base(in_Schnittstelle, in_IPAdresse, in_str_MACAdresse) { }
    }

    /// <summary>
    /// Raised from the delete menu item; the tree itself removes no node here, that is left to
    /// whoever handles the event.
    /// </summary>
    public class SchnittstelleLöschenEventArgs : SchnittstellenEventArgs
    {
        public SchnittstelleLöschenEventArgs(Schnittstelle in_Schnittstelle, IPAddress in_IPAdresse, string in_str_MACAdresse)
            : base(in_Schnittstelle, in_IPAdresse, in_str_MACAdresse) { }
    }

    /// <summary>
    /// Raised from the release menu item, under the same conditions as the delete variant.
    /// </summary>
    public class SchnittstelleFreigebenEventArgs : SchnittstellenEventArgs
    {
        public SchnittstelleFreigebenEventArgs(Schnittstelle in_Schnittstelle, IPAddress in_IPAdresse, string in_str_MACAdresse)
            : base(in_Schnittstelle, in_IPAdresse, in_str_MACAdresse) { }
    }

    public class ModulAngeklicktEventArgs : EventArgs
    {
        public ModulAngeklicktEventArgs(Modul in_Modul) { Modul = in_Modul; }
        public Modul Modul { get; private set; }
    }

    /// <summary>Ein Knoten ohne eigenes Modellobjekt wurde angeklickt.</summary>
    public class KnotenAngeklicktEventArgs : EventArgs
    {
        public KnotenAngeklicktEventArgs(TreeNode in_Knoten) { Knoten = in_Knoten; }
        public TreeNode Knoten { get; private set; }
    }

    public class KanalAngeklicktEventArgs : EventArgs
    {
        /// <summary>
        /// Used for channel nodes below modules; a Tag that is a VirtuellerKanal raises
        /// VirtuellenKanalAngeklicktEventArgs instead, since the click handler tests that type
        /// first.
        /// </summary>
        public KanalAngeklicktEventArgs(Kanal in_Kanal) { Kanal = in_Kanal; }
        public Kanal Kanal { get; private set; }
    }

    public class SchaltModulAngeklicktEventArgs : EventArgs
    {
        public SchaltModulAngeklicktEventArgs(SchaltModul in_SchaltModul) { SchaltModul = in_SchaltModul; }
        public SchaltModul SchaltModul { get; private set; }
    }

    public class SchaltAusgangAngeklicktEventArgs : EventArgs
    {
        /// <summary>
        /// Output nodes built from a null list entry have a null Tag and raise KnotenAngeklickt
        /// instead of this event.
        /// </summary>
        public SchaltAusgangAngeklicktEventArgs(SchaltAusgang in_SchaltAusgang) { SchaltAusgang = in_SchaltAusgang; }
        public SchaltAusgang SchaltAusgang { get; private set; }
    }

    public class VirtuellenKanalAngeklicktEventArgs : EventArgs
    {
        public VirtuellenKanalAngeklicktEventArgs(VirtuellerKanal in_VirtuellerKanal) { VirtuellerKanal = in_VirtuellerKanal; }
        public VirtuellerKanal VirtuellerKanal { get; private set; }
    }
}
