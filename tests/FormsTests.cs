/*
 * Runs the tree control, the password dialog and the database dialog in real forms under Xvfb and
 * drives them only through controls, events and menu items. Modell builds one computer with one
 * interface, one module and one channel, and the tree tests find their nodes by keys such as
 * "S:COM1" and "K:4711:2". Modal dialogs go through Bedienen, which starts the scripted input once
 * the dialog is shown and closes it after 10 seconds, so a broken test cannot hang the run.
 * Klicken raises a node click without a real mouse.
 */
using System;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using KanalBeschreibung.KanalBeschreibung;
using uiModulBaumStruktur;
using WerteTypen;
using Xunit;

namespace netLog.Tests
{
    /// <summary>Baum, Passwort- und Datenbankdialog (unter Xvfb).</summary>
    [Collection("Forms")]
    public class FormsTests
    {
        private static T Finden<T>(Control in_Control, string in_str_Name) where T : Control
        {
            return (T)in_Control.Controls.Find(in_str_Name, true)[0];
        }

        /// <summary>
        /// OnNodeMouseClick is not public, so reflection calls it to raise NodeMouseClick as a
        /// single left click at 0,0 would.
        /// </summary>
        private static void Klicken(TreeView in_Baum, TreeNode in_Knoten)
        {
            typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(in_Baum, new object[] { new TreeNodeMouseClickEventArgs(in_Knoten, MouseButtons.Left, 1, 0, 0) });
        }

        /// <summary>Zeigt den Dialog, führt die Bedienung nach dem Anzeigen aus; nach 10 s wird er zwangsweise geschlossen.</summary>
        private static DialogResult Bedienen(Form in_Form, Action in_Bedienung)
        {
            // The Windows Forms timer ticks on the UI thread, so Close runs inside the modal loop;
            // ShowDialog then returns Cancel and the test fails instead of hanging.
            var Notbremse = new System.Windows.Forms.Timer { Interval = 10000 };
            Notbremse.Tick += delegate { Notbremse.Stop(); in_Form.Close(); };
            // BeginInvoke queues the input, so it runs after the Shown handler returns, inside the
            // message loop that ShowDialog is running.
            in_Form.Shown += delegate { Notbremse.Start(); in_Form.BeginInvoke(in_Bedienung); };
            DialogResult Ergebnis = in_Form.ShowDialog();
            // Disposing the timer once ShowDialog has returned keeps it from ticking again later.
            Notbremse.Dispose();
            return Ergebnis;
        }

        private static Computer Modell(out Schnittstelle s, out Kanal k)
        {
            var c = new Computer(IPAddress.Parse("10.0.0.5"), "AA-BB");
            s = new Schnittstelle("COM1");
            var m = new Modul(4711, "Modul");
            k = new Kanal(4711, 2, "Kanal", "Typ");
            m.Kanäle.Add(k);
            s.Module.Add(m);
            c.Schnittstellen.Add(s);
            return c;
        }

        [Fact]
        public void Baum_ZeigtHinzugefügtesUndMeldetKlicks()
        {
            Schnittstelle s; Kanal k;
            Computer c = Modell(out s, out k);
            using (var Form = new Form())
            {
                // The invariant culture formats the value with a dot, matching the "23.5" asserted
                // below.
                var Baum = new uc_BaumStruktur { Dock = DockStyle.Fill, Sprache = CultureInfo.InvariantCulture };
                Form.Controls.Add(Baum);
                Form.Show();
                Baum.ComputerHinzufügen(c);
                Baum.SchnittstelleÄndern("AA-BB", s);

                TreeView tv = Finden<TreeView>(Baum, "tv_Baum");
                // Channel nodes are keyed as K:<serial>:<channel>.
                TreeNode Kanalknoten = tv.Nodes.Find("K:4711:2", true)[0];
                k.WertSetzen(WerteTyp.AnalogerMesswert, DateTime.UtcNow, 23.5, 0, true);
                Baum.KanalDatenÄndern(k, DateTime.UtcNow);
                Assert.Contains("23.5", Kanalknoten.Text);

                Kanal Angeklickt = null;
                SchnittstelleAngeklicktEventArgs SArgs = null;
                Baum.evh_KanalAngeklickt += (o, e) => Angeklickt = e.Kanal;
                Baum.evh_SchnittstelleAngeklickt += (o, e) => SArgs = e;
                Klicken(tv, Kanalknoten);
                // The channel node sits under its module node, which sits under the interface
                // node, so Parent.Parent is the interface node.
                Klicken(tv, Kanalknoten.Parent.Parent);
                Assert.Same(k, Angeklickt);
                Assert.Same(s, SArgs.Schnittstelle);
                Assert.Equal("AA-BB", SArgs.MACAdresse);
                Assert.Equal(IPAddress.Parse("10.0.0.5"), SArgs.IPAdresse);
            }
        }

        [Fact]
        public void Baum_LöschenPerKontextmenü_NichtWährendDerAufzeichnung()
        {
            Schnittstelle s; Kanal k;
            Computer c = Modell(out s, out k);
            using (var Form = new Form())
            {
                var Baum = new uc_BaumStruktur { Dock = DockStyle.Fill };
                Form.Controls.Add(Baum);
                Form.Show();
                Baum.ComputerHinzufügen(c);
                TreeView tv = Finden<TreeView>(Baum, "tv_Baum");
                // The test selects the interface node before clicking the menu item, so that the
                // delete item applies to it.
                tv.SelectedNode = tv.Nodes.Find("S:COM1", true)[0];
                int Gelöscht = 0;
                Baum.evh_SchnittstelleLöschen += (o, e) => { if (e.Schnittstelle == s && e.MACAdresse == "AA-BB") Gelöscht++; };
                ToolStripItem Löschen = tv.ContextMenuStrip.Items["tsmi_SchnittstelleLöschen"];

                // While recording runs, the delete item must not raise the event; after recording
                // stops, one click must raise it exactly once.
                Baum.AufzeichnungLäuft = true;
                Löschen.PerformClick();
                Assert.Equal(0, Gelöscht);
                Baum.AufzeichnungLäuft = false;
                Löschen.PerformClick();
                Assert.Equal(1, Gelöscht);
            }
        }

        [Fact]
        public void Baum_ÄnderungAusAnderemThread_NachAllesEntfernenNeuAufgebaut()
        {
            Schnittstelle s; Kanal k;
            Computer c = Modell(out s, out k);
            using (var Form = new Form())
            {
                var Baum = new uc_BaumStruktur { Dock = DockStyle.Fill };
                Form.Controls.Add(Baum);
                Form.Show();
                Baum.ComputerHinzufügen(c);
                TreeView tv = Finden<TreeView>(Baum, "tv_Baum");

                var s2 = new Schnittstelle("COM2");
                // The thread stands in for a plug-in that changes the tree from outside the UI
                // thread.
                var Plugin = new Thread(() =>
                {
                    Baum.AllesEntfernen();
                    c.Schnittstellen.Add(s2);
                    Baum.SchnittstelleÄndern("AA-BB", s2);
                });
                Plugin.Start();
                Plugin.Join();
                // Join waits for the thread to finish; DoEvents then handles what the control
                // queued for the UI thread before the asserts read the tree.
                Application.DoEvents();

                // The test expects the computer to be rebuilt exactly once, still holding COM1
                // with its channel and now also COM2.
                Assert.Single(Baum.ComputerListe);
                Assert.Single(tv.Nodes);
                Assert.Single(tv.Nodes.Find("S:COM2", true));
                Assert.Single(tv.Nodes.Find("K:4711:2", true));
            }
        }

        [Fact]
        public void PasswortDialog_LiefertDieEingaben()
        {
            using (var f = new f_PasswortEingabeFeld.Form1())
            {
                DialogResult r = Bedienen(f, delegate
                {
                    Finden<TextBox>(f, "tb_BenutzerName").Text = "anna";
                    Finden<TextBox>(f, "tb_Passwort").Text = "geheim";
                    Finden<Button>(f, "b_OK").PerformClick();
                });
                Assert.Equal(DialogResult.OK, r);
                Assert.Equal("anna", f.Authentifizierung.BenutzerName);
                Assert.Equal("geheim", f.Authentifizierung.Passwort);
            }
        }

        [Fact]
        public void DatenbankDialog_OKNurMitGültigemPort()
        {
            using (var f = new uiModul_GUI_Konfiguration.f_DatenbankVerbindungHerstellen())
            {
                // These starting values are overwritten through the text boxes below.
                f.IPAdresse = IPAddress.Loopback;
                f.PortNummer = 5432;
                bool OffenNachFehler = false;
                DialogResult r = Bedienen(f, delegate
                {
                    Finden<TextBox>(f, "tb_IPAdresse").Text = "192.168.1.20";
                    // 70000 is above 65535, the highest TCP port, so the test expects OK to leave
                    // the dialog open.
                    Finden<TextBox>(f, "tb_PortNummer").Text = "70000";
                    Finden<Button>(f, "b_OK").PerformClick();
                    // This is checked inside the action, because the form is no longer visible
                    // once ShowDialog has returned.
                    OffenNachFehler = f.Visible && f.DialogResult == DialogResult.None;
                    Finden<TextBox>(f, "tb_PortNummer").Text = "5433";
                    Finden<Button>(f, "b_OK").PerformClick();
                });
                Assert.True(OffenNachFehler);
                Assert.Equal(DialogResult.OK, r);
                Assert.Equal(IPAddress.Parse("192.168.1.20"), f.IPAdresse);
                Assert.Equal(5433, f.PortNummer);
            }
        }
    }
}
