/*
 * Builds, in code, a dialog that assigns threshold switch functions to the outputs of one switch
 * module and changes that module object directly; there is no change event. Setting SchaltModul
 * fills the drop-down with one entry per output and selects the first one, which makes
 * cb_Ausgang_SelectedIndexChanged show that output's function. "Zuweisen" parses the three boxes,
 * builds a new GrenzwertSchaltFunktion with the database connection known at that moment, and
 * stores it in the selected output, creating the output first if its slot is null. Closing raises
 * evh_FensterWirdGeschlossen with the window handle.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SchaltFunktionShared;

namespace GUIModulKonfiguration
{
    /// <summary>
    /// Schaltfunktionen eines Schaltmoduls: ein Ausgang wird gewählt und bekommt eine
    /// GrenzwertSchaltFunktion (Kanal aus Seriennummer und Kanalnummer, Grenzwert).
    /// Beim Schließen kommt evh_FensterWirdGeschlossen mit dem Fenster-Handle.
    /// </summary>
    public class f_SchaltModulKonfiguration : Form
    {
        public delegate void FensterWirdGeschlossenEventHandler(object sender, FensterWirdGeschlossenEventArgs e);

        public class FensterWirdGeschlossenEventArgs : EventArgs
        {
            private IntPtr priv_WindowHandle;

            public FensterWirdGeschlossenEventArgs(IntPtr in_WindowHandle)
            {
                priv_WindowHandle = in_WindowHandle;
            }

            /// <summary>Handle des Fensters; Control.FromHandle liefert das Fenster noch.</summary>
            public IntPtr WindowHandle { get { return priv_WindowHandle; } }
        }

        public event FensterWirdGeschlossenEventHandler evh_FensterWirdGeschlossen;

        private KanalBeschreibung.KanalBeschreibung.SchaltModul priv_SchaltModul;
        /// <summary>
        /// Passed to every function created by "Zuweisen"; setting it later does not reach
        /// functions that were already assigned.
        /// </summary>
        private DatenbankVerbindungShared.iDatenbankVerbindung priv_DatenbankVerbindung;

        private Label l_SchaltModul;
        private ComboBox cb_Ausgang;
        private TextBox tb_SerienNummer;
        private TextBox tb_KanalNummer;
        private TextBox tb_Grenzwert;
        private Button b_Zuweisen;
        private Button b_Schließen;
        private Label l_Meldung;

        public f_SchaltModulKonfiguration()
        {
            l_SchaltModul = new Label();
            l_SchaltModul.SetBounds(12, 12, 356, 18);

            cb_Ausgang = new ComboBox();
            cb_Ausgang.Name = "cb_Ausgang";
            // A drop-down list allows no free text, so SelectedIndex is either -1 or a valid
            // output index.
            cb_Ausgang.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_Ausgang.SelectedIndexChanged += new EventHandler(cb_Ausgang_SelectedIndexChanged);
            tb_SerienNummer = new TextBox();
            tb_SerienNummer.Name = "tb_SerienNummer";
            tb_KanalNummer = new TextBox();
            tb_KanalNummer.Name = "tb_KanalNummer";
            tb_Grenzwert = new TextBox();
            tb_Grenzwert.Name = "tb_Grenzwert";

            // Two parallel arrays in the same order. Row i puts its label at y = 43 + 28·i and its
            // input at 40 + 28·i, so the label text lines up with the input: for i = 3 the label
            // is at 127 and the input at 124. The message row at 154 and the buttons at 180 follow
            // below.
            string[] str_Beschriftungen = { "Ausgang", "Seriennummer", "Kanalnummer", "Grenzwert" };
            Control[] Eingaben = { cb_Ausgang, tb_SerienNummer, tb_KanalNummer, tb_Grenzwert };
            for (int i = 0; i < Eingaben.Length; i++)
            {
                Label l_Beschriftung = new Label();
                l_Beschriftung.Text = str_Beschriftungen[i];
                l_Beschriftung.SetBounds(12, 43 + 28 * i, 100, 18);
                Eingaben[i].SetBounds(118, 40 + 28 * i, 250, 21);
                Controls.Add(l_Beschriftung);
                Controls.Add(Eingaben[i]);
            }

            l_Meldung = new Label();
            l_Meldung.Name = "l_Meldung";
            l_Meldung.SetBounds(12, 154, 356, 18);
            b_Zuweisen = new Button();
            b_Zuweisen.Name = "b_Zuweisen";
            b_Zuweisen.Text = "Zuweisen";
            b_Zuweisen.SetBounds(12, 180, 100, 26);
            b_Zuweisen.Click += new EventHandler(b_Zuweisen_Click);
            b_Schließen = new Button();
            b_Schließen.Text = "Schließen";
            b_Schließen.SetBounds(268, 180, 100, 26);
            b_Schließen.Click += new EventHandler(b_Schließen_Click);
            Controls.AddRange(new Control[] { l_SchaltModul, l_Meldung, b_Zuweisen, b_Schließen });

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 218);
            Text = "Schaltmodul";
        }

        /// <summary>Das Schaltmodul, dessen Ausgänge bearbeitet werden.</summary>
        public KanalBeschreibung.KanalBeschreibung.SchaltModul SchaltModul
        {
            set
            {
                priv_SchaltModul = value;
                // Cleared before the null check, so a null module leaves an empty list.
                cb_Ausgang.Items.Clear();
                if (value == null) return;
                l_SchaltModul.Text = value.Identifikation + "  (" + value.SerienNummer + ")";
                // Each entry's text is its zero-based index, so the combo index is also the index
                // into SchaltAusgänge; four outputs give "0" to "3".
                for (int i = 0; i < value.SchaltAusgänge.Count; i++)
                    cb_Ausgang.Items.Add(i.ToString());
                // Setting index 0 after the clear raises SelectedIndexChanged, which fills the
                // boxes. A module without outputs gets no selection, and the boxes keep their old
                // text.
                if (cb_Ausgang.Items.Count > 0) cb_Ausgang.SelectedIndex = 0;
            }
        }

        /// <summary>Die Datenbankverbindung, aus der eine zugewiesene Funktion ihren Kanalwert liest.</summary>
        public DatenbankVerbindungShared.iDatenbankVerbindung DatenbankVerbindung
        {
            set { priv_DatenbankVerbindung = value; }
        }

        public CultureInfo Sprache
        {
            // Only the shared language is set; nothing in this form is reloaded, and the title
            // stays fixed.
            set { global::Lokalisierung.Lokalisierung.Sprache = value; }
        }

        /// <summary>Zeigt die Einstellungen der Funktion des gewählten Ausgangs.</summary>
        private void cb_Ausgang_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An output slot may be null.
            KanalBeschreibung.KanalBeschreibung.SchaltAusgang _Ausgang = priv_SchaltModul.SchaltAusgänge[cb_Ausgang.SelectedIndex];
            // Only a GrenzwertSchaltFunktion fills the boxes. Another function type leaves them
            // empty, yet the message below stays empty because a function does exist.
            GrenzwertSchaltFunktion _Funktion = _Ausgang == null ? null : _Ausgang.ZugewieseneSchaltFunktion as GrenzwertSchaltFunktion;
            tb_SerienNummer.Text = _Funktion == null ? "" : _Funktion.SerienNummer.ToString();
            tb_KanalNummer.Text = _Funktion == null ? "" : _Funktion.KanalNummer.ToString();
            tb_Grenzwert.Text = _Funktion == null ? "" : _Funktion.Grenzwert.ToString();
            // The note appears only when the slot is null or holds no function.
            l_Meldung.Text = _Ausgang == null || _Ausgang.ZugewieseneSchaltFunktion == null ? "Keine Funktion zugewiesen" : "";
        }

        /// <summary>Weist dem gewählten Ausgang eine neue GrenzwertSchaltFunktion zu.</summary>
        private void b_Zuweisen_Click(object sender, EventArgs e)
        {
            // Without a module or a selection the click does nothing.
            if (priv_SchaltModul == null || cb_Ausgang.SelectedIndex < 0) return;

            decimal dec_SerienNummer;
            short i16_KanalNummer;
            double dbl_Grenzwert;
            // The serial number must be a whole number (NumberStyles.Integer allows only a sign
            // and surrounding whitespace), so "12.5" fails. The channel number must fit a short,
            // -32768 to 32767, so "40000" fails. The threshold is parsed as a float in the current
            // culture. Any failure leaves the output unchanged.
            if (!decimal.TryParse(tb_SerienNummer.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out dec_SerienNummer)
                || !short.TryParse(tb_KanalNummer.Text.Trim(), out i16_KanalNummer)
                || !double.TryParse(tb_Grenzwert.Text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out dbl_Grenzwert))
            {
                l_Meldung.Text = "Ungültige Eingabe";
                return;
            }

            // Each click creates a new function that replaces the previous one; nothing from the
            // old function is carried over.
            GrenzwertSchaltFunktion _Funktion = new GrenzwertSchaltFunktion(dec_SerienNummer, i16_KanalNummer, dbl_Grenzwert);
            // The connection is set before the function is stored, so the output never holds a
            // function without it.
            _Funktion.DatenbankVerbindung = priv_DatenbankVerbindung;

            int i32_Ausgang = cb_Ausgang.SelectedIndex;
            // An empty slot gets a new output object so that there is something to assign the
            // function to.
            if (priv_SchaltModul.SchaltAusgänge[i32_Ausgang] == null)
                priv_SchaltModul.SchaltAusgänge[i32_Ausgang] = new KanalBeschreibung.KanalBeschreibung.SchaltAusgang();
            priv_SchaltModul.SchaltAusgänge[i32_Ausgang].ZugewieseneSchaltFunktion = _Funktion;
            // The boxes keep the typed values; selecting the output again re-reads them from the
            // stored function.
            l_Meldung.Text = "Zugewiesen";
        }

        private void b_Schließen_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>Meldet das Schließen, solange das Handle noch gilt.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base call comes first so a handler can cancel, and the event reports only a
            // close that goes ahead, while Handle is still valid.
            base.OnFormClosing(e);
            if (!e.Cancel && evh_FensterWirdGeschlossen != null)
                evh_FensterWirdGeschlossen(this, new FensterWirdGeschlossenEventArgs(Handle));
        }
    }
}
