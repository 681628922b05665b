/*
 * A small fixed-size tool window for one computer that shows its address, MAC address and database
 * name and offers three actions. The label text is built once in the Load handler from fields that
 * the caller fills through write-only properties beforehand. Starting and stopping recording share
 * one event whose argument carries the choice, while rescanning interfaces has its own event. Each
 * action button closes the window before raising its event; the close button and Escape end the
 * window without any event.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Windows.Forms;

namespace GUIModulKonfiguration
{
    /// <summary>
    /// Kleines Menü des Computers: Aufzeichnung starten oder stoppen, Schnittstellen neu einlesen.
    /// Jede Wahl wird als Ereignis gemeldet und schließt das Menü.
    /// </summary>
    public class f_ComputerEinstellungenKontextMenü : Form
    {
        /// <summary>
        /// Subscribers receive this form as the sender of both handler types.
        /// </summary>
        public delegate void AufzeichnungStartenOderStoppenEventHandler(object sender, AufzeichnungStartenOderStoppenAngeklicktEventArgs e);
        public delegate void SchnittstellenNeuEinlesenEventHandler(object sender, SchnittstellenNeuEinlesenAngeklicktEventArgs e);

        /// <summary>
        /// One arguments class serves both recording buttons; only the flag passed to the
        /// constructor tells start from stop.
        /// </summary>
        public class AufzeichnungStartenOderStoppenAngeklicktEventArgs : EventArgs
        {
            private bool priv_b_AufzeichnungStarten;

            public AufzeichnungStartenOderStoppenAngeklicktEventArgs(bool in_b_AufzeichnungStarten)
            {
                priv_b_AufzeichnungStarten = in_b_AufzeichnungStarten;
            }

            /// <summary>true: starten, false: stoppen.</summary>
            public bool AufzeichnungStarten { get { return priv_b_AufzeichnungStarten; } }
        }

        /// <summary>
        /// Carries no data; the event itself is the request.
        /// </summary>
        public class SchnittstellenNeuEinlesenAngeklicktEventArgs : EventArgs
        {
        }

        public event AufzeichnungStartenOderStoppenEventHandler evh_AufzeichnungStartenOderStoppen;
        public event SchnittstellenNeuEinlesenEventHandler evh_SchnittstellenNeuEinlesen;

        /// <summary>
        /// Read only in Load to get the connection name; null leaves the database line empty.
        /// </summary>
        private DatenbankVerbindungShared.iDatenbankVerbindung priv_DatenbankVerbindung;
        private IPAddress priv_IPAdresse;
        private string priv_str_MACAdresse;

        private Label l_Computer;
        private Button b_AufzeichnungStarten;
        private Button b_AufzeichnungStoppen;
        private Button b_SchnittstellenNeuEinlesen;
        private Button b_Schließen;

        public f_ComputerEinstellungenKontextMenü()
        {
            l_Computer = new Label();
            l_Computer.SetBounds(8, 8, 264, 48);

            // The action buttons sit at y 60, 90 and 120 with height 26, a 4-pixel gap. The close
            // button at 156 ends at 182, and the 8-pixel margin gives the client height of 190; 8
            // + 264 + 8 gives the width of 280.
            b_AufzeichnungStarten = new Button();
            b_AufzeichnungStarten.SetBounds(8, 60, 264, 26);
            b_AufzeichnungStarten.Click += new EventHandler(b_AufzeichnungStarten_Click);
            b_AufzeichnungStoppen = new Button();
            b_AufzeichnungStoppen.SetBounds(8, 90, 264, 26);
            b_AufzeichnungStoppen.Click += new EventHandler(b_AufzeichnungStoppen_Click);
            b_SchnittstellenNeuEinlesen = new Button();
            b_SchnittstellenNeuEinlesen.SetBounds(8, 120, 264, 26);
            b_SchnittstellenNeuEinlesen.Text = "Schnittstellen neu einlesen";
            b_SchnittstellenNeuEinlesen.Click += new EventHandler(b_SchnittstellenNeuEinlesen_Click);
            b_Schließen = new Button();
            b_Schließen.SetBounds(8, 156, 264, 26);
            b_Schließen.Text = "Schließen";
            // DialogResult Cancel together with CancelButton lets Escape or this button close the
            // window; no event is raised.
            b_Schließen.DialogResult = DialogResult.Cancel;

            Controls.AddRange(new Control[] { l_Computer, b_AufzeichnungStarten, b_AufzeichnungStoppen, b_SchnittstellenNeuEinlesen, b_Schließen });
            CancelButton = b_Schließen;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(280, 190);

            // Called here and again from the Sprache setter. Only the title and the two recording
            // buttons are localized; the other two button texts stay fixed.
            TexteSetzen();
            Load += new EventHandler(f_ComputerEinstellungenKontextMenü_Load);
        }

        /// <summary>
        /// Like IPAdresse and MACAdresse, this is write-only and read only in Load, so set all
        /// three before the window loads; later changes do not update the label.
        /// </summary>
        public DatenbankVerbindungShared.iDatenbankVerbindung DatenbankVerbindung
        {
            set { priv_DatenbankVerbindung = value; }
        }

        public CultureInfo Sprache
        {
            set
            {
                // Sets the culture on the shared localization class, not on this form, then
                // reloads the resource texts so they follow the new culture.
                global::Lokalisierung.Lokalisierung.Sprache = value;
                TexteSetzen();
            }
        }

        public IPAddress IPAdresse
        {
            set { priv_IPAdresse = value; }
        }

        public string MACAdresse
        {
            set { priv_str_MACAdresse = value; }
        }

        private void TexteSetzen()
        {
            Text = global::Lokalisierung.Properties.Resources.Labels_Einstellungen;
            b_AufzeichnungStarten.Text = global::Lokalisierung.Properties.Resources.Labels_AufzeichnungStarten;
            b_AufzeichnungStoppen.Text = global::Lokalisierung.Properties.Resources.Labels_AufzeichnungStoppen;
        }

        /// <summary>Zeigt Adresse, MAC-Adresse und Datenbank des Computers.</summary>
        private void f_ComputerEinstellungenKontextMenü_Load(object sender, EventArgs e)
        {
            // Starts empty so a null connection or a failed name lookup still shows the label,
            // with an empty database entry.
            string str_Datenbank = "";
            try
            {
                if (priv_DatenbankVerbindung != null) str_Datenbank = priv_DatenbankVerbindung.DatenbankVerbindungsName();
            }
            catch (Exception ex)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, GetType(), System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
            // A null IP address concatenates as an empty string, leaving the first line blank.
            l_Computer.Text = priv_IPAdresse + Environment.NewLine
                + global::Lokalisierung.Properties.Resources.Labels_MACAdresse + ": " + priv_str_MACAdresse + Environment.NewLine
                + global::Lokalisierung.Properties.Resources.Labels_Datenbank + ": " + str_Datenbank;
        }

        private void b_AufzeichnungStarten_Click(object sender, EventArgs e)
        {
            // Close runs before the event, so handlers run after the menu has started closing and
            // should not rely on it staying open.
            Close();
            if (evh_AufzeichnungStartenOderStoppen != null)
                evh_AufzeichnungStartenOderStoppen(this, new AufzeichnungStartenOderStoppenAngeklicktEventArgs(true));
        }

        private void b_AufzeichnungStoppen_Click(object sender, EventArgs e)
        {
            Close();
            if (evh_AufzeichnungStartenOderStoppen != null)
                evh_AufzeichnungStartenOderStoppen(this, new AufzeichnungStartenOderStoppenAngeklicktEventArgs(false));
        }

        private void b_SchnittstellenNeuEinlesen_Click(object sender, EventArgs e)
        {
            Close();
            if (evh_SchnittstellenNeuEinlesen != null)
                evh_SchnittstellenNeuEinlesen(this, new SchnittstellenNeuEinlesenAngeklicktEventArgs());
        }
    }
}
