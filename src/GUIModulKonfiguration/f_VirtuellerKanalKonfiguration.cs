/*
 * Extends the channel dialog with a choice of monitored channels and an editable calculation code.
 * The constructor runs after the base one, so its four rows are placed below the base rows through
 * ZeileHinzufügen, and the window grows to 592 px. Setting VirtuellerKanal also sets the base
 * Kanal and lists the channel's current monitored channels, all checked, keeping them in
 * priv_KanalAuswahl in the same order so that list positions match. Apply and "Kompilieren" both
 * rebuild the monitored set from the checked entries. "Kompilieren" then raises its event and
 * afterwards reads the error or the computed value from the channel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GUIModulKonfiguration
{
    /// <summary>
    /// Einstellungen eines virtuellen Kanals: die des Kanals, dazu die überwachten Kanäle und das
    /// Code-Fragment der Berechnung. "Kompilieren" übernimmt die Auswahl der Kanäle und meldet
    /// evh_CodeNeuKompilieren mit dem Code; danach zeigt der Dialog Fehler oder Ergebnis.
    /// </summary>
    public class f_VirtuellerKanalKonfiguration : f_KanalKonfiguration
    {
        public delegate void CodeNeuKompilierenEventHandler(object sender, CodeNeuKompilierenEventArgs e);

        public class CodeNeuKompilierenEventArgs : EventArgs
        {
            private KanalBeschreibung.KanalBeschreibung.VirtuellerKanal priv_VirtuellerKanal;
            private string priv_str_UserCodeFragment;

            public CodeNeuKompilierenEventArgs(KanalBeschreibung.KanalBeschreibung.VirtuellerKanal in_VirtuellerKanal, string in_str_UserCodeFragment)
            {
                priv_VirtuellerKanal = in_VirtuellerKanal;
                priv_str_UserCodeFragment = in_str_UserCodeFragment;
            }

            public KanalBeschreibung.KanalBeschreibung.VirtuellerKanal VirtuellerKanal { get { return priv_VirtuellerKanal; } }
            public string UserCodeFragment { get { return priv_str_UserCodeFragment; } }
        }

        /// <summary>
        /// Raised synchronously. The result text is read right after it returns, so a handler must
        /// have updated KompilierFehler or BerechneterWert by then.
        /// </summary>
        public event CodeNeuKompilierenEventHandler evh_CodeNeuKompilieren;

        /// <summary>
        /// The same object the base class holds, since the setter also assigns it to Kanal.
        /// </summary>
        private KanalBeschreibung.KanalBeschreibung.VirtuellerKanal priv_VirtuellerKanal;
        // Die Kanäle, unter denen gewählt wird (die beim Öffnen überwachten), in der Reihenfolge der Liste.
        private List<KanalBeschreibung.KanalBeschreibung.Kanal> priv_KanalAuswahl = new List<KanalBeschreibung.KanalBeschreibung.Kanal>();

        private CheckedListBox clb_ZuÜberwachendeKanäle;
        private TextBox tb_Code;
        private Button b_Kompilieren;
        private TextBox tb_Ergebnis;

        public f_VirtuellerKanalKonfiguration()
        {
            clb_ZuÜberwachendeKanäle = new CheckedListBox();
            clb_ZuÜberwachendeKanäle.Name = "clb_ZuÜberwachendeKanäle";
            // A single click toggles the check mark.
            clb_ZuÜberwachendeKanäle.CheckOnClick = true;
            ZeileHinzufügen("Überwachte Kanäle", clb_ZuÜberwachendeKanäle, 100);
            tb_Code = new TextBox();
            tb_Code.Name = "tb_Code";
            tb_Code.Multiline = true;
            tb_Code.AcceptsReturn = true;
            tb_Code.ScrollBars = ScrollBars.Both;
            tb_Code.Font = new Font(FontFamily.GenericMonospace, 9f);
            ZeileHinzufügen("Code", tb_Code, 100);
            b_Kompilieren = new Button();
            b_Kompilieren.Name = "b_Kompilieren";
            b_Kompilieren.Text = "Kompilieren";
            b_Kompilieren.Click += new EventHandler(b_Kompilieren_Click);
            // A single space counts as a caption, so the button sits in the input column behind an
            // empty label instead of spanning the full width.
            ZeileHinzufügen(" ", b_Kompilieren, 26);
            tb_Ergebnis = new TextBox();
            tb_Ergebnis.Name = "tb_Ergebnis";
            tb_Ergebnis.Multiline = true;
            tb_Ergebnis.ReadOnly = true;
            tb_Ergebnis.ScrollBars = ScrollBars.Vertical;
            ZeileHinzufügen("Ergebnis", tb_Ergebnis, 50);
        }

        /// <summary>Der virtuelle Kanal, der bearbeitet wird.</summary>
        public KanalBeschreibung.KanalBeschreibung.VirtuellerKanal VirtuellerKanal
        {
            set
            {
                priv_VirtuellerKanal = value;
                // Fills the base fields and the title as for an ordinary channel.
                Kanal = value;
                // Cleared before the null check, so null leaves an empty list, empty code and an
                // empty result.
                clb_ZuÜberwachendeKanäle.Items.Clear();
                priv_KanalAuswahl.Clear();
                tb_Code.Text = "";
                tb_Ergebnis.Text = "";
                if (value == null) return;

                // Only channels monitored when the dialog opens can be chosen. Null entries are
                // skipped in both the list and priv_KanalAuswahl, keeping their indices aligned.
                // Unchecked entries stay in priv_KanalAuswahl, so they can be checked again until
                // the setter runs again.
                foreach (KanalBeschreibung.KanalBeschreibung.Kanal _Kanal in value.ZuÜberwachendenKanäle)
                {
                    if (_Kanal == null) continue;
                    priv_KanalAuswahl.Add(_Kanal);
                    // Falls back to Identifikation when the name is empty; an entry reads like
                    // "12345 / 3  Temperatur".
                    string str_Name = !string.IsNullOrEmpty(_Kanal.BeschreibungName) ? _Kanal.BeschreibungName : _Kanal.Identifikation;
                    clb_ZuÜberwachendeKanäle.Items.Add(_Kanal.SerienNummer + " / " + _Kanal.KanalNummer + "  " + str_Name, true);
                }
                tb_Code.Text = value.UserCodeFragment;
            }
        }

        /// <summary>Setzt die angehakten Kanäle als überwachte Kanäle des virtuellen Kanals.</summary>
        private void KanalAuswahlÜbernehmen()
        {
            // Removes everything, then re-adds the checked entries in list order. With three
            // entries and the second one unchecked, the channel keeps the first and the third.
            priv_VirtuellerKanal.AlleZuÜberwachendenKanäleEntfernen();
            for (int i = 0; i < priv_KanalAuswahl.Count; i++)
            {
                if (clb_ZuÜberwachendeKanäle.GetItemChecked(i))
                    priv_VirtuellerKanal.ZuÜberwachendenKanalHinzufügen(priv_KanalAuswahl[i]);
            }
        }

        protected override bool ÄnderungenÜbernehmen()
        {
            // The base checks run first. If they fail, the monitored channels are left as they
            // were, and the base click handler raises no event.
            if (priv_VirtuellerKanal == null || !base.ÄnderungenÜbernehmen()) return false;
            KanalAuswahlÜbernehmen();
            return true;
        }

        private void b_Kompilieren_Click(object sender, EventArgs e)
        {
            // Only the channel selection is written here. Other edits in the base fields are not
            // checked or applied, and the code text goes out only through the event arguments.
            if (priv_VirtuellerKanal == null) return;
            KanalAuswahlÜbernehmen();
            if (evh_CodeNeuKompilieren != null)
                evh_CodeNeuKompilieren(this, new CodeNeuKompilierenEventArgs(priv_VirtuellerKanal, tb_Code.Text));

            // A non-empty error text takes precedence. Without a subscriber, the box shows
            // whatever the channel already held.
            tb_Ergebnis.Text = !string.IsNullOrEmpty(priv_VirtuellerKanal.KompilierFehler)
                ? priv_VirtuellerKanal.KompilierFehler
                : "Wert: " + priv_VirtuellerKanal.BerechneterWert;
        }
    }
}
