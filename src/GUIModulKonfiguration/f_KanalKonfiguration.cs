/*
 * Builds, entirely in code, a fixed-size dialog that edits one channel object. The constructor
 * stacks rows with ZeileHinzufügen, which keeps the next row's y position in priv_i32_NächsteZeile
 * and regrows the window after each row, so a subclass constructor can keep adding rows below
 * these. Assigning Kanal copies the channel's values into the inputs. "Übernehmen" runs the
 * virtual ÄnderungenÜbernehmen, which checks every number before it writes anything, and raises
 * evh_ÄnderungenAmKanalVorgenommen only when that succeeds. OnFormClosing raises
 * evh_FensterWirdGeschlossen only if the close was not cancelled.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace GUIModulKonfiguration
{
    /// <summary>
    /// Einstellungen eines Kanals: Name, Beschreibung, Zykluszeit, Aufzeichnung und Alarmgrenzen.
    /// "Übernehmen" schreibt sie in den übergebenen Kanal und meldet evh_ÄnderungenAmKanalVorgenommen;
    /// beim Schließen kommt evh_FensterWirdGeschlossen mit dem Fenster-Handle.
    /// </summary>
    public class f_KanalKonfiguration : Form
    {
        public delegate void ÄnderungenAmKanalVorgenommenEventHandler(object sender, ÄnderungenAmKanalVorgenommenEventArgs e);
        public delegate void FensterWirdGeschlossenEventHandler(object sender, FensterWirdGeschlossenEventArgs e);

        public class ÄnderungenAmKanalVorgenommenEventArgs : EventArgs
        {
            private KanalBeschreibung.KanalBeschreibung.Kanal priv_Kanal;

            public ÄnderungenAmKanalVorgenommenEventArgs(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal)
            {
                priv_Kanal = in_Kanal;
            }

            /// <summary>Der geänderte Kanal (bei einem virtuellen Kanal der VirtuellerKanal).</summary>
            public KanalBeschreibung.KanalBeschreibung.Kanal Kanal { get { return priv_Kanal; } }
        }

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

        public event ÄnderungenAmKanalVorgenommenEventHandler evh_ÄnderungenAmKanalVorgenommen;
        public event FensterWirdGeschlossenEventHandler evh_FensterWirdGeschlossen;

        private KanalBeschreibung.KanalBeschreibung.Kanal priv_Kanal;
        /// <summary>
        /// Y position in pixels of the next row, starting below a 12 px top margin; each
        /// ZeileHinzufügen call adds the row height plus a 6 px gap.
        /// </summary>
        private int priv_i32_NächsteZeile = 12;

        private Label l_Identität;
        private TextBox tb_BeschreibungName;
        private TextBox tb_BeschreibungText;
        private TextBox tb_ZyklusZeit;
        private CheckBox cb_VerwendeKanalInAufzeichnung;
        private TextBox tb_AlarmMinWert;
        private TextBox tb_AlarmMaxWert;
        private TextBox tb_AlarmVerzögerung;
        private Label l_Meldung;
        private Button b_Übernehmen;
        private Button b_Schließen;

        public f_KanalKonfiguration()
        {
            // Button strip docked to the bottom, 40 px high; ZeileHinzufügen reserves 46 px below
            // the last row so the rows are not hidden behind it.
            Panel pnl_Knöpfe = new Panel();
            pnl_Knöpfe.Dock = DockStyle.Bottom;
            pnl_Knöpfe.Height = 40;
            b_Übernehmen = new Button();
            b_Übernehmen.Name = "b_Übernehmen";
            b_Übernehmen.Text = "Übernehmen";
            b_Übernehmen.SetBounds(12, 7, 100, 26);
            b_Übernehmen.Click += new EventHandler(b_Übernehmen_Click);
            b_Schließen = new Button();
            b_Schließen.Text = "Schließen";
            b_Schließen.SetBounds(118, 7, 100, 26);
            b_Schließen.Click += new EventHandler(b_Schließen_Click);
            pnl_Knöpfe.Controls.Add(b_Übernehmen);
            pnl_Knöpfe.Controls.Add(b_Schließen);
            Controls.Add(pnl_Knöpfe);

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            l_Identität = new Label();
            // An empty caption makes the identity label span the full 456 px width instead of
            // sitting in the input column.
            ZeileHinzufügen("", l_Identität, 20);
            tb_BeschreibungName = new TextBox();
            tb_BeschreibungName.Name = "tb_BeschreibungName";
            ZeileHinzufügen("Name", tb_BeschreibungName, 20);
            tb_BeschreibungText = new TextBox();
            ZeileHinzufügen("Beschreibung", tb_BeschreibungText, 20);
            tb_ZyklusZeit = new TextBox();
            tb_ZyklusZeit.Name = "tb_ZyklusZeit";
            ZeileHinzufügen("Zykluszeit [s]", tb_ZyklusZeit, 20);
            cb_VerwendeKanalInAufzeichnung = new CheckBox();
            cb_VerwendeKanalInAufzeichnung.Name = "cb_VerwendeKanalInAufzeichnung";
            ZeileHinzufügen("Aufzeichnen", cb_VerwendeKanalInAufzeichnung, 20);
            tb_AlarmMinWert = new TextBox();
            ZeileHinzufügen("Alarm Min", tb_AlarmMinWert, 20);
            tb_AlarmMaxWert = new TextBox();
            ZeileHinzufügen("Alarm Max", tb_AlarmMaxWert, 20);
            tb_AlarmVerzögerung = new TextBox();
            ZeileHinzufügen("Alarmverzögerung", tb_AlarmVerzögerung, 20);
            l_Meldung = new Label();
            l_Meldung.Name = "l_Meldung";
            l_Meldung.ForeColor = Color.DarkRed;
            // The message row comes last in the base layout; subclass rows are placed below it.
            ZeileHinzufügen("", l_Meldung, 20);

            // No channel is set yet, so the title is only the resource label.
            TexteSetzen();
        }

        /// <summary>Der Kanal, der bearbeitet wird.</summary>
        public KanalBeschreibung.KanalBeschreibung.Kanal Kanal
        {
            set
            {
                // Null is stored but leaves the inputs showing their previous text;
                // ÄnderungenÜbernehmen then returns false because no channel is set.
                priv_Kanal = value;
                if (value == null) return;
                l_Identität.Text = value.Identifikation + "  (" + value.SerienNummer + " / " + value.KanalNummer + ")";
                tb_BeschreibungName.Text = value.BeschreibungName;
                tb_BeschreibungText.Text = value.BeschreibungText;
                // Formatted in the current culture, which ZahlLesen also uses, so the text reads
                // back unchanged: 2.5 s shows as "2,5" under a German culture and is parsed as 2.5
                // again.
                tb_ZyklusZeit.Text = value.ZyklusZeit.TotalSeconds.ToString();
                // A null value shows as unchecked and is written back as an explicit false on
                // apply.
                cb_VerwendeKanalInAufzeichnung.Checked = value.VerwendeKanalInAufzeichnung.GetValueOrDefault();
                // If these values are nullable, an unset value shows as an empty box, which
                // ZahlLesen turns back into null on apply.
                tb_AlarmMinWert.Text = value.AlarmMinWert.ToString();
                tb_AlarmMaxWert.Text = value.AlarmMaxWert.ToString();
                tb_AlarmVerzögerung.Text = value.AlarmVerzögerung.ToString();
                // Refreshes the title so it includes the channel's name.
                TexteSetzen();
            }
        }

        public CultureInfo Sprache
        {
            set
            {
                // Sets the process-wide language in Lokalisierung, so it affects more than this
                // form; TexteSetzen then reloads the title from the resources.
                global::Lokalisierung.Lokalisierung.Sprache = value;
                TexteSetzen();
            }
        }

        /// <summary>Setzt eine Zeile aus Beschriftung und Eingabe unter die vorigen und passt die Fenstergröße an.</summary>
        protected void ZeileHinzufügen(string in_str_Beschriftung, Control in_Control, int in_i32_Höhe)
        {
            // Rows with a caption place a 120 px label at x = 12 (3 px lower so it lines up with
            // the text) and the input at x = 136, 332 px wide; rows without one start the input at
            // x = 12, 456 px wide. Both end at x = 468, leaving 12 px in the 480 px window.
            if (in_str_Beschriftung != "")
            {
                Label l_Beschriftung = new Label();
                l_Beschriftung.Text = in_str_Beschriftung;
                l_Beschriftung.SetBounds(12, priv_i32_NächsteZeile + 3, 120, 18);
                Controls.Add(l_Beschriftung);
                in_Control.SetBounds(136, priv_i32_NächsteZeile, 332, in_i32_Höhe);
            }
            else
            {
                in_Control.SetBounds(12, priv_i32_NächsteZeile, 456, in_i32_Höhe);
            }
            Controls.Add(in_Control);
            // Example: the first row starts at y = 12 and is 20 px high, so the next row starts at
            // 38. After the nine rows of the constructor it reaches 246, and the window height
            // becomes 292.
            priv_i32_NächsteZeile += in_i32_Höhe + 6;
            ClientSize = new Size(480, priv_i32_NächsteZeile + 46);
        }

        /// <summary>Zeigt eine Meldung (leer = keine) unter den Eingaben.</summary>
        protected void MeldungAnzeigen(string in_str_Meldung)
        {
            // An empty string clears the previous message.
            l_Meldung.Text = in_str_Meldung;
        }

        private void TexteSetzen()
        {
            // The title uses the stored channel, not the text box, so a newly typed name appears
            // only after a successful apply.
            Text = global::Lokalisierung.Properties.Resources.Labels_Kanal
                + (priv_Kanal != null && !string.IsNullOrEmpty(priv_Kanal.BeschreibungName) ? ": " + priv_Kanal.BeschreibungName : "");
        }

        /// <summary>Leer wird null; sonst eine Zahl in der Sprache der Oberfläche.</summary>
        private static bool ZahlLesen(TextBox in_TextBox, out double? out_Wert)
        {
            // Three outcomes: blank or whitespace-only text returns true with null, unparsable
            // text returns false, and anything else returns true with the value.
            // NumberStyles.Float allows a sign, a decimal point and an exponent but no thousands
            // separator, so "1e3" gives 1000, while "1,5" fails under an English culture.
            out_Wert = null;
            string str_Text = in_TextBox.Text.Trim();
            if (str_Text == "") return true;
            double dbl_Wert;
            if (!double.TryParse(str_Text, NumberStyles.Float, CultureInfo.CurrentCulture, out dbl_Wert)) return false;
            out_Wert = dbl_Wert;
            return true;
        }

        /// <summary>
        /// Prüft die Eingaben und schreibt sie in den Kanal. Bei einer ungültigen Eingabe bleibt der
        /// Kanal unverändert und es kommt false.
        /// </summary>
        protected virtual bool ÄnderungenÜbernehmen()
        {
            // Without a channel there is nothing to write, and the caller raises no event.
            if (priv_Kanal == null) return false;

            double? dbl_ZyklusZeit, dbl_AlarmMin, dbl_AlarmMax, dbl_AlarmVerzögerung;
            // The cycle time is required and must be greater than zero. A blank box gives null and
            // is rejected, and so are "0" and "-5". The alarm fields, unlike this one, may be
            // blank.
            if (!ZahlLesen(tb_ZyklusZeit, out dbl_ZyklusZeit) || dbl_ZyklusZeit == null || dbl_ZyklusZeit.Value <= 0)
            {
                MeldungAnzeigen("Ungültige Zykluszeit");
                return false;
            }
            // The three alarm fields are all checked before anything is assigned. Evaluation stops
            // at the first failure, so one bad entry leaves the channel completely unchanged.
            if (!ZahlLesen(tb_AlarmMinWert, out dbl_AlarmMin) || !ZahlLesen(tb_AlarmMaxWert, out dbl_AlarmMax) || !ZahlLesen(tb_AlarmVerzögerung, out dbl_AlarmVerzögerung))
            {
                MeldungAnzeigen("Ungültiger Alarmwert");
                return false;
            }

            // Writes happen only after every check has passed, so the channel is never left
            // half-updated. Name and description are stored as typed, without trimming.
            priv_Kanal.BeschreibungName = tb_BeschreibungName.Text;
            priv_Kanal.BeschreibungText = tb_BeschreibungText.Text;
            priv_Kanal.ZyklusZeit = TimeSpan.FromSeconds(dbl_ZyklusZeit.Value);
            priv_Kanal.VerwendeKanalInAufzeichnung = cb_VerwendeKanalInAufzeichnung.Checked;
            priv_Kanal.AlarmMinWert = dbl_AlarmMin;
            priv_Kanal.AlarmMaxWert = dbl_AlarmMax;
            priv_Kanal.AlarmVerzögerung = dbl_AlarmVerzögerung;
            // Clears any error left over from an earlier failed attempt.
            MeldungAnzeigen("");
            TexteSetzen();
            return true;
        }

        private void b_Übernehmen_Click(object sender, EventArgs e)
        {
            // The event fires only after a successful apply. Because ÄnderungenÜbernehmen is
            // virtual, a subclass's extra writes are also done before subscribers see the channel.
            if (ÄnderungenÜbernehmen() && evh_ÄnderungenAmKanalVorgenommen != null)
                evh_ÄnderungenAmKanalVorgenommen(this, new ÄnderungenAmKanalVorgenommenEventArgs(priv_Kanal));
        }

        private void b_Schließen_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>Meldet das Schließen, solange das Handle noch gilt.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base call runs first so FormClosing handlers can still cancel. The event fires
            // only for a close that will go ahead, while the window, and therefore Handle, still
            // exists.
            base.OnFormClosing(e);
            if (!e.Cancel && evh_FensterWirdGeschlossen != null)
                evh_FensterWirdGeschlossen(this, new FensterWirdGeschlossenEventArgs(Handle));
        }
    }
}
