/*
 * Drives two Windows Forms dialogs by filling their controls by name and clicking buttons in code,
 * then checks the effect outside the dialog. The user dialog test works against a live database
 * plug-in from DatenbankVerbindungTests.PluginErzeugen and checks each step with
 * AuthentifizierungPrüfen. The switch-module test reads the assigned function from the SchaltModul
 * object after the dialog is gone.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DatenbankVerbindungShared;
using GUIModulKonfiguration;
using KanalBeschreibung.KanalBeschreibung;
using SchaltFunktionShared;
using Xunit;

namespace netLog.Tests
{
    /// <summary>Benutzerkonten- und Schaltmodul-Dialog (unter Xvfb).</summary>
    [Collection("Forms")]
    public class BenutzerkontenUndSchaltModulTests
    {
        /// <summary>
        /// Searches all nested child controls for the name and takes the first match. A missing
        /// name throws IndexOutOfRangeException and a wrong type throws InvalidCastException, so a
        /// renamed control fails the test at this call.
        /// </summary>
        private static T Finden<T>(Control in_Control, string in_str_Name) where T : Control
        {
            return (T)in_Control.Controls.Find(in_str_Name, true)[0];
        }

        [Fact]
        public void Benutzerkonten_AngelegterBenutzerMeldetSichAn_GelöschterNicht()
        {
            iDatenbankVerbindung Db = DatenbankVerbindungTests.PluginErzeugen();
            Assert.Equal(DatenBankStatus.DatenbankVerbindungOK, Db.VerbindungHerstellen(IPAddress.Loopback, 5432));
            // Ticks make the user name unique per run, so leftovers from an aborted run cannot
            // collide with it.
            string Name = "dialog_" + DateTime.UtcNow.Ticks;
            bool R1, R2, R3;
            using (var Dialog = new UserManagement.Form1())
            {
                Dialog.DatenbankVerbindung = Db;
                Dialog.Show();
                try
                {
                    Finden<TextBox>(Dialog, "tb_Benutzer").Text = Name;
                    Finden<TextBox>(Dialog, "tb_Passwort").Text = "geheim";
                    Finden<CheckBox>(Dialog, "cb_Aufzeichnung").Checked = true;
                    Finden<Button>(Dialog, "b_Speichern").PerformClick();

                    // An empty message label is the test's sign that saving reported no error.
                    Assert.Equal("", Finden<Label>(Dialog, "l_Meldung").Text);
                    Assert.Contains(Name, Finden<ListBox>(Dialog, "lb_Benutzer").Items.Cast<object>().Select(o => o.ToString()));
                    Assert.True(Db.AuthentifizierungPrüfen(Name, "geheim", out R1, out R2, out R3) >= 0);
                    // Only the recording checkbox was ticked, and the test expects it to set the
                    // second of the three rights flags.
                    Assert.Equal(new[] { false, true, false }, new[] { R1, R2, R3 });

                    Finden<Button>(Dialog, "b_Löschen").PerformClick();
                    // -666 is the code for a name that does not exist, so this shows the delete
                    // button removed the account.
                    Assert.Equal(-666, Db.AuthentifizierungPrüfen(Name, "geheim", out R1, out R2, out R3));
                }
                finally
                {
                    // Deleting in finally also removes the account when an assertion failed before
                    // the delete click.
                    Db.BenutzerLöschen(Name);
                    Dialog.Close();
                }
            }
        }

        [Fact]
        public void SchaltModulKonfiguration_WeistFunktionZu_MeldetSchließenMitLebendemHandle()
        {
            var Modul = new SchaltModul(99, "Schalter", 2);
            Form Geschlossen = null;
            using (var Dialog = new f_SchaltModulKonfiguration())
            {
                Dialog.SchaltModul = Modul;
                // Control.FromHandle finds the form only while its window handle still exists, so
                // Assert.Same below proves the event is raised before the handle is destroyed.
                Dialog.evh_FensterWirdGeschlossen += (o, e) => Geschlossen = Control.FromHandle(e.WindowHandle) as Form;
                Dialog.Show();
                // Index 1 targets the second output; the first output is checked below to stay
                // without a function.
                Finden<ComboBox>(Dialog, "cb_Ausgang").SelectedIndex = 1;
                Finden<TextBox>(Dialog, "tb_SerienNummer").Text = "4711";
                Finden<TextBox>(Dialog, "tb_KanalNummer").Text = "3";
                Finden<TextBox>(Dialog, "tb_Grenzwert").Text = "30";
                Finden<Button>(Dialog, "b_Zuweisen").PerformClick();
                Dialog.Close();
                Assert.Same(Dialog, Geschlossen);
            }

            Assert.Null(Modul.SchaltAusgänge[0].ZugewieseneSchaltFunktion);
            var Funktion = Assert.IsType<GrenzwertSchaltFunktion>(Modul.SchaltAusgänge[1].ZugewieseneSchaltFunktion);
            Assert.Equal(4711m, Funktion.SerienNummer);
            Assert.Equal(3, Funktion.KanalNummer);
            Assert.Equal(30d, Funktion.Grenzwert);
        }
    }
}
