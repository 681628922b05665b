using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SplashScreen
{
    /// <summary>
    /// Startbild während der Initialisierung: Logo, Infotext und die Liste der geladenen Assemblies.
    /// InfoTextSetzen und NeueAssemblyGeladen dürfen von jedem Thread aus gesetzt werden.
    /// </summary>
    public class f_SplashScreen : Form
    {
        private PictureBox pb_Logo;
        private Label l_InfoText;
        private ListBox lb_Assemblies;

        private readonly object priv_objLock = new object();
        private readonly List<string> priv_GeladeneAssemblies = new List<string>();
        private string priv_str_InfoText = "";

        public f_SplashScreen()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            pb_Logo = new PictureBox();
            l_InfoText = new Label();
            lb_Assemblies = new ListBox();
            SuspendLayout();

            pb_Logo.Name = "pb_Logo";
            pb_Logo.Dock = DockStyle.Left;
            pb_Logo.Width = 160;
            pb_Logo.SizeMode = PictureBoxSizeMode.Zoom;

            l_InfoText.Name = "l_InfoText";
            l_InfoText.Dock = DockStyle.Top;
            l_InfoText.Height = 40;
            l_InfoText.TextAlign = ContentAlignment.MiddleLeft;

            lb_Assemblies.Name = "lb_Assemblies";
            lb_Assemblies.Dock = DockStyle.Fill;
            lb_Assemblies.IntegralHeight = false;

            Controls.Add(lb_Assemblies);
            Controls.Add(l_InfoText);
            Controls.Add(pb_Logo);

            Name = "f_SplashScreen";
            ClientSize = new Size(520, 220);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ControlBox = false;
            ResumeLayout(false);
        }

        /// <summary>Hintergrundfarbe als Farbname (z. B. "LightPink").</summary>
        public string HintergrundFarbe
        {
            set { BackColor = Color.FromName(value); }
        }

        public Image Logo
        {
            set { pb_Logo.Image = value; }
        }

        /// <summary>Zeigt den Text in der Infozeile; wird auf den Thread des Fensters umgeleitet.</summary>
        public string InfoTextSetzen
        {
            set
            {
                lock (priv_objLock)
                    priv_str_InfoText = value;
                priv_AufFensterThreadAusführen(priv_AnzeigeAktualisieren);
            }
        }

        /// <summary>Merkt sich den vollständigen Namen der Assembly und zeigt ihn in der Liste.</summary>
        public Assembly NeueAssemblyGeladen
        {
            set
            {
                if (value == null)
                    return;
                string _str_Name = value.FullName;
                lock (priv_objLock)
                    priv_GeladeneAssemblies.Add(_str_Name);
                priv_AufFensterThreadAusführen(priv_AnzeigeAktualisieren);
            }
        }

        public string[] GeladeneAssemblies
        {
            get
            {
                lock (priv_objLock)
                    return priv_GeladeneAssemblies.ToArray();
            }
        }

        /// <summary>
        /// Ohne Fensterhandle werden nur die Daten gemerkt; OnHandleCreated zeigt sie dann an.
        /// </summary>
        private void priv_AufFensterThreadAusführen(MethodInvoker in_mi)
        {
            if (IsDisposed || Disposing || !IsHandleCreated)
                return;
            try
            {
                if (InvokeRequired)
                    BeginInvoke(in_mi);
                else
                    in_mi();
            }
            catch (InvalidOperationException)
            {
                // Das Fenster wurde zwischen Prüfung und Aufruf geschlossen.
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            priv_AnzeigeAktualisieren();
        }

        /// <summary>Bringt Infozeile und Liste auf den Stand der gemerkten Daten (nur im Fenster-Thread).</summary>
        private void priv_AnzeigeAktualisieren()
        {
            lock (priv_objLock)
            {
                l_InfoText.Text = priv_str_InfoText;
                while (lb_Assemblies.Items.Count < priv_GeladeneAssemblies.Count)
                    lb_Assemblies.Items.Add(priv_GeladeneAssemblies[lb_Assemblies.Items.Count]);
            }
        }
    }
}
