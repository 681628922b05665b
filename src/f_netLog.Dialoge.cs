/*
 * Handles the events of the main form's dialogs, tree view and communication plugins, and forwards
 * most changes to other clients. Status events are turned into a localized text line, shown
 * locally, and sent as a serialized NetzwerkObjekt over the first network plugin. Interface dialog
 * events find the matching communication plugin by type and interface name, then start or abort a
 * module search or create and wire up a new plugin. Tree clicks open configuration windows through
 * BeginInvoke, and their close events unsubscribe again. A button compiles user code, shows it
 * with syntax highlighting, loads the recorded channels into the compiled class by reflection,
 * runs it and times it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Runtime.Serialization.Formatters.Binary;

using uiModulBaumStruktur;
using SplashScreen;
using KommunikationShared;
using DatenbankVerbindungShared;
using NetzwerkVerbindungShared;
using KanalBeschreibung;
using GUIModulKonfiguration;
using SNTP;
using MeldungsAusgabe;
using Serialisierung;
using WerteTypen;
using Lokalisierung;
using FehlerBerichtErstattung;

namespace netLog
{
  public partial class f_netLog : Form
  {
    /// <summary>
    /// Builds one status line from the event, shows it and forwards the unchanged event arguments
    /// to the network. Any exception, including a null or missing first parameter, ends in the
    /// error report at the end.
    /// </summary>
    private void _Plugin_evh_StatusAusgeben(object sender, StatusEventArgs e)
    {
      try
      {
        KanalBeschreibung.KanalBeschreibung.Kanal Kanal;

        // Sets the shared language before any GetText call, so the status text uses this form's
        // language.
        Lokalisierung.Lokalisierung.Sprache = this.Sprache;
        this.AufZeitunterschiedKorrigieren(e.ZeitpunktDerMeldung);

        string Meldung = "";
        // The type test is exact, so a subclass of Kanal falls through to the plain format without
        // channel details.
        if (e.Parameter[0].GetType() == typeof(KanalBeschreibung.KanalBeschreibung.Kanal))
        {
          Kanal = e.Parameter[0] as KanalBeschreibung.KanalBeschreibung.Kanal;
          if (Kanal != null)
          {
            // A non-empty description name is shown in quotes with the identification in brackets,
            // e.g. time, interface name, "Pump" (Id) then the channel label directly followed by
            // the channel number, then the status text. Without a name, the device type and
            // identification are joined by a dash instead.
            if (Kanal.BeschreibungName != null && Kanal.BeschreibungName != "")
            {
              Meldung = string.Format("{0} {1} \"{2}\" ({3}) {4}{5} {6}",
                  e.ZeitpunktDerMeldung.ToLocalTime(),
                  e.SchnittstellenName,
                  Kanal.BeschreibungName,
                  Kanal.Identifikation,
                  Lokalisierung.Properties.Resources.Labels_Kanal,
                  Kanal.KanalNummer,
                  Lokalisierung.Lokalisierung.FehlerMeldungen.GetText(e.StatusCode)
                  );
            }
            else
            {
              Meldung = string.Format("{0} {1} {2} - {3} {4}{5} {6}",
                  e.ZeitpunktDerMeldung.ToLocalTime(),
                  e.SchnittstellenName,
                  Kanal.GeräteType,
                  Kanal.Identifikation,
                  Lokalisierung.Properties.Resources.Labels_Kanal,
                  Kanal.KanalNummer,
                  Lokalisierung.Lokalisierung.FehlerMeldungen.GetText(e.StatusCode)
                  );
            }
          }
        }
        else
        {
          // Parameters that are not channels give the short form: time, interface name and status
          // text only.
          Meldung = string.Format("{0} {1} {2}",
                    e.ZeitpunktDerMeldung.ToLocalTime(),
                    e.SchnittstellenName,
                    Lokalisierung.Lokalisierung.FehlerMeldungen.GetText(e.StatusCode)
                    );
        }
        // Skips the display when no text was built.
        if (Meldung != "")
        {
          this.StatusUndMeldungsTextAnzeigen(Meldung);
        }

        // Forwarding runs whether or not a line was shown. The whole event object is sent, so
        // other clients receive the raw status code rather than the formatted text.
        NetzwerkObjekt NetzwerkStatusWeitergabe = new NetzwerkObjekt(new Authentifizierung("SERVICE_USER", "SERVICE_PASSWORD"), NetzwerkKommandos.StatusWeitergeben, e);
        byte[] Datenpaket = ByteArray.AusObjektErzeugen(NetzwerkStatusWeitergabe);
        this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(Datenpaket);
      }
      catch (Exception ex)
      {
        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), ex);
      }
    }

    private void _SchnittstellenKonfiguration_evh_ModulSucheAngeklickt(object sender, KommunikationShared.f_SchnittstellenKonfiguration.ModuleSuchenAngeklicktEventArgs e)
    {
    }

    /// <summary>
    /// Applies confirmed interface changes: it finds or creates the plugin for the interface,
    /// refreshes the tree, resets the plugin language and tells the other clients. There is no
    /// try/catch here, so failures reach the caller.
    /// </summary>
    private void _Konfiguration_evh_SchnittstelleÄnderungenVorgenommen(object sender, KommunikationShared.f_SchnittstellenKonfiguration.ModuleSuchenAngeklicktEventArgs e)
    {
      // A plugin matches only when both its exact runtime type and its interface name equal those
      // in the event.
      bool SchnittstelleVorhanden = false;
      short SchnittstellenIndex = 0;
      foreach (iKommunikation Plugin in this.KommunikationsPlugins)
      {
        if (Plugin.GetType() == e.PluginType &&
          Plugin.SchnittstellenName == e.Schnittstelle.SchnittstellenName)
        {
          SchnittstelleVorhanden = true;
          break;
        }

        // The index counts the plugins passed over, so after the loop it is either the position of
        // the match or the list count.
        SchnittstellenIndex++;
      }

      if (!SchnittstelleVorhanden)
      {
        // Creates the plugin by assembly name and full type name, then unwraps the handle into a
        // live object. Identification is set before the connection is opened, and the plugin's
        // events are bound to this form's handlers before it joins the list.
        iKommunikation Plugin = Activator.CreateInstance(e.PluginType.Name, e.PluginType.ToString()).Unwrap() as iKommunikation;
        Plugin.SchnittstellenIdentifikation(e.Schnittstelle.SchnittstellenName, this.MACAdresse);
        Plugin.VerbindungÖffnen();
        Plugin.evh_ModulGefunden += new KommunikationShared.ModulGefundenEventHandler(this._Plugin_evh_ModulGefunden);
        Plugin.evh_KanalGefunden += new KommunikationShared.KanalGefundenEventHandler(this._Plugin_evh_KanalGefunden);
        Plugin.evh_WertAngekommen += new KommunikationShared.ÜbertragungEventHandler(this._Plugin_evh_WertAngekommen);
        Plugin.evh_SchnittstelleGefunden += new KommunikationShared.SchnittstelleGefundenEventHandler(this._Plugin_evh_SchnittstelleGefunden);
        Plugin.Sprache(this.Sprache);

        this.KommunikationsPlugins.Add(Plugin);
      }

      if (this.uc_BaumStruktur1 != null)
      {
        this.uc_BaumStruktur1.SchnittstelleÄndern(this.Computer.MACAdresse, e.Schnittstelle);
      }

      // Works for both cases: with three plugins and no match the index ends at 3, and the new
      // plugin was just added at position 3.
      this.KommunikationsPlugins[SchnittstellenIndex].Sprache(this.Sprache);

      // Tells the other clients to set up the interface again, passing along the same event data.
      NetzwerkObjekt NetzwerkSchnittstelleGeändert = new NetzwerkObjekt(new Authentifizierung("SERVICE_USER", "SERVICE_PASSWORD"), NetzwerkKommandos.StelleSchnittstelleNeu, e);
      byte[] Datenpaket = ByteArray.AusObjektErzeugen(NetzwerkSchnittstelleGeändert);
      this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(Datenpaket);
    }

    /// <summary>
    /// Aborts the module search only on the first plugin whose type and interface name match, then
    /// refreshes that interface in the tree. If nothing matches, nothing happens.
    /// </summary>
    private void _Konfiguration_evh_ModulSucheAbbrechenAngeklickt(object sender, KommunikationShared.f_SchnittstellenKonfiguration.ModuleSuchenAngeklicktEventArgs e)
    {
      foreach (iKommunikation Plugin in this.KommunikationsPlugins)
      {
        if (Plugin.GetType() == e.PluginType &&
          Plugin.SchnittstellenName == e.Schnittstelle.SchnittstellenName)
        {
          Plugin.SucheAbbrechen();

          if (this.uc_BaumStruktur1 != null)
          {
            this.uc_BaumStruktur1.SchnittstelleÄndern(this.Computer.MACAdresse, e.Schnittstelle);
          }

          break;
        }
      }
    }

    /// <summary>
    /// Starts a new module search on the first matching plugin after clearing its modules from the
    /// tree, refreshes the tree and sends the start command to the other clients.
    /// </summary>
    private void _Konfiguration_evh_ModulSucheStartenAngeklickt(object sender, KommunikationShared.f_SchnittstellenKonfiguration.ModuleSuchenAngeklicktEventArgs e)
    {
      foreach (iKommunikation Plugin in this.KommunikationsPlugins)
      {
        if (Plugin.GetType() == e.PluginType &&
          Plugin.SchnittstellenName == e.Schnittstelle.SchnittstellenName)
        {
          // Alle anderen Knoten und Module löschen, und an alle anderen Clients senden
          this.uc_BaumStruktur1.AlleModuleLöschen(this.MACAdresse, e.Schnittstelle.SchnittstellenName);
          Plugin.VorhandeneModuleErmitteln(false);

          if (this.uc_BaumStruktur1 != null)
          {
            this.uc_BaumStruktur1.SchnittstelleÄndern(this.Computer.MACAdresse, e.Schnittstelle);
          }

          // The command carries the same event data, so the receivers can find the interface by
          // type and name in the same way.
          NetzwerkObjekt NetzwerkStarteModulSuche = new NetzwerkObjekt(new Authentifizierung("SERVICE_USER", "SERVICE_PASSWORD"), NetzwerkKommandos.StarteModuleSuchen, e);
          byte[] Datenpaket = ByteArray.AusObjektErzeugen(NetzwerkStarteModulSuche);
          this.NetzwerkPlugins[0].ByteArrayÜberNetzwerkSenden(Datenpaket);

          break;
        }
      }
    }

    private void _KanalÄnderungsFenster_evh_ÄnderungenAmKanalVorgenommen(object sender, GUIModulKonfiguration.f_KanalKonfiguration.ÄnderungenAmKanalVorgenommenEventArgs e)
    {
    }

    /// <summary>
    /// Writes the display decimal point only when a value is given and differs from the stored one
    /// or none is stored. Example: stored 2 with input 2 makes no write, input 3 stores 3, and null
    /// leaves the channel untouched.
    /// </summary>
    private void AnzeigeDezimalpunktPositionSetzen(ref KanalBeschreibung.KanalBeschreibung.Kanal ref_Kanal, short? in_i16_DezimalpunktPosition)
    {
      if (in_i16_DezimalpunktPosition != null &&
        (ref_Kanal.AnzeigeDezimalPunktPosition == null || ref_Kanal.AnzeigeDezimalPunktPosition.Value != in_i16_DezimalpunktPosition.Value))
      {
        ref_Kanal.AnzeigeDezimalPunktPosition = in_i16_DezimalpunktPosition.Value;
      }
    }

    /// <summary>
    /// Same rule as the display setter, applied to the measurement decimal point.
    /// </summary>
    private void MessDezimalpunktPositionSetzen(ref KanalBeschreibung.KanalBeschreibung.Kanal ref_Kanal, short? in_i16_DezimalpunktPosition)
    {
      if (in_i16_DezimalpunktPosition != null &&
        (ref_Kanal.MessDezimalPunktPosition == null || ref_Kanal.MessDezimalPunktPosition.Value != in_i16_DezimalpunktPosition.Value))
      {
        ref_Kanal.MessDezimalPunktPosition = in_i16_DezimalpunktPosition.Value;
      }
    }

    private void uc_BaumStruktur1_evh_SchnittstelleAngeklickt(object sender, SchnittstelleAngeklicktEventArgs e)
    {
      foreach (iKommunikation Plugin in this.KommunikationsPlugins)
      {
        if (e.Schnittstelle.SchnittstellenName == Plugin.SchnittstellenName)
        {
          break;
        }
      }

      // Opens the interface dialog with the interface's valid plugins, current plugin type and the
      // addresses from the click. Its search and change events go to the handlers above.
      f_SchnittstellenKonfiguration f = new f_SchnittstellenKonfiguration(e.Schnittstelle, e.Schnittstelle.GültigePlugins, e.Schnittstelle.PluginType, e.IPAdresse, e.MACAdresse);

      f.evh_ModulSucheStartenAngeklickt += new KommunikationShared.f_SchnittstellenKonfiguration.ModuleSuchenAngeklicktEventHandler(this._Konfiguration_evh_ModulSucheStartenAngeklickt);
      f.evh_ModulSucheAbbrechenAngeklickt += new KommunikationShared.f_SchnittstellenKonfiguration.ModuleSuchenAngeklicktEventHandler(this._Konfiguration_evh_ModulSucheAbbrechenAngeklickt);
      f.evh_SchnittstelleÄnderungenVorgenommen += new KommunikationShared.f_SchnittstellenKonfiguration.ModuleSuchenAngeklicktEventHandler(this._Konfiguration_evh_SchnittstelleÄnderungenVorgenommen);

      f.FensterBezeichnung = e.Schnittstelle.SchnittstellenName;
      f.Schnittstelle = e.Schnittstelle;
      // ShowDialog blocks until the window closes, so the handlers run while it is open. Dispose
      // and the tree refresh only follow after closing.
      f.ShowDialog();
      f.Dispose();

      if (this.uc_BaumStruktur1 != null)
      {
        this.uc_BaumStruktur1.SchnittstelleÄndern(this.Computer.MACAdresse, e.Schnittstelle);
      }
    }

    private void uc_BaumStruktur1_evh_ModulAngeklickt(object sender, ModulAngeklicktEventArgs e)
    {
    }

    private void uc_BaumStruktur1_evh_KnotenAngeklickt(object sender, KnotenAngeklicktEventArgs e)
    {
    }

    /// <summary>
    /// Clicks without a channel are ignored.
    /// </summary>
    private void uc_BaumStruktur1_evh_KanalAngeklickt(object sender, KanalAngeklicktEventArgs e)
    {
      if (e.Kanal != null)
      {
        // BeginInvoke posts the window creation to the UI message loop, so it runs after this
        // click handler has returned. Show is non-modal, so several channel windows can be open at
        // once. Each one removes its own handlers when it closes.
        this.BeginInvoke((MethodInvoker)delegate { 
          f_KanalKonfiguration f = new f_KanalKonfiguration();
          f.Kanal = e.Kanal;
          f.evh_ÄnderungenAmKanalVorgenommen += new f_KanalKonfiguration.ÄnderungenAmKanalVorgenommenEventHandler(this._KanalÄnderungsFenster_evh_ÄnderungenAmKanalVorgenommen);
          f.evh_FensterWirdGeschlossen += new f_KanalKonfiguration.FensterWirdGeschlossenEventHandler(this._KanalÄnderungsFenster_evh_FensterWirdGeschlossen);
          f.Sprache = this.Sprache;
          f.Show();
        });
      }
    }

    private void uc_BaumStruktur1_evh_SchaltAusgangAngeklickt(object sender, SchaltAusgangAngeklicktEventArgs e)
    {
    }

    private void uc_BaumStruktur1_evh_SchaltModulAngeklickt(object sender, SchaltModulAngeklicktEventArgs e)
    {
      // Opens a non-modal switching-module window that is given the first database plugin as its
      // connection. When it closes, the switching output is set again.
      this.BeginInvoke((MethodInvoker)delegate {
        f_SchaltModulKonfiguration f = new f_SchaltModulKonfiguration();
        f.SchaltModul = e.SchaltModul;
        f.DatenbankVerbindung = DatenbankPlugins[0];
        f.evh_FensterWirdGeschlossen += new f_SchaltModulKonfiguration.FensterWirdGeschlossenEventHandler(this._SchaltModulKonfiguration_evh_FensterWirdGeschlossen);
        f.Sprache = this.Sprache;
        f.Show();
      });
    }

    private void uc_BaumStruktur1_evh_VirtuellenKanalAngeklickt(object sender, VirtuellenKanalAngeklicktEventArgs e)
    {
      // Opens a non-modal virtual channel window. Its recompile request is forwarded by the
      // handler below.
      this.BeginInvoke((MethodInvoker)delegate
      {
        f_VirtuellerKanalKonfiguration f = new f_VirtuellerKanalKonfiguration();
        f.VirtuellerKanal = e.VirtuellerKanal;
        f.evh_FensterWirdGeschlossen += new f_KanalKonfiguration.FensterWirdGeschlossenEventHandler(this.VirtuellerKanalKonfiguration_evh_FensterWirdGeschlossen);
        f.evh_CodeNeuKompilieren += new f_VirtuellerKanalKonfiguration.CodeNeuKompilierenEventHandler(this.VirtuellerKanalKonfiguration_evh_CodeNeuKompilieren);
        f.Sprache = this.Sprache;
        f.Show();
      });
    }

    private void VirtuellerKanalKonfiguration_evh_CodeNeuKompilieren(object sender, f_VirtuellerKanalKonfiguration.CodeNeuKompilierenEventArgs e)
    {
      // Passes the channel and the user's code fragment, stamped with the corrected universal
      // time, on to Netzwerk_VirtuellerKanalFunktionÄndern.
      this.Netzwerk_VirtuellerKanalFunktionÄndern(e.VirtuellerKanal, e.UserCodeFragment, this.KorrigierteUniverselleUhrzeit, new Authentifizierung("", ""));
    }

    private void VirtuellerKanalKonfiguration_evh_FensterWirdGeschlossen(object sender, f_KanalKonfiguration.FensterWirdGeschlossenEventArgs e)
    {

    }

    private void _SchaltModulKonfiguration_evh_FensterWirdGeschlossen(object sender, f_SchaltModulKonfiguration.FensterWirdGeschlossenEventArgs e)
    {
      // Gets the closing window back from its handle. Removing a new delegate works because
      // delegates compare equal by target and method.
      f_SchaltModulKonfiguration f = Control.FromHandle(e.WindowHandle) as f_SchaltModulKonfiguration;
      f.evh_FensterWirdGeschlossen -= new f_SchaltModulKonfiguration.FensterWirdGeschlossenEventHandler(this._SchaltModulKonfiguration_evh_FensterWirdGeschlossen);

      // Sets the switching output after the module window closes, so changes made in it take
      // effect.
      this.SchaltAusgangSetzen(true);
    }

    private void _KanalÄnderungsFenster_evh_FensterWirdGeschlossen(object sender, f_KanalKonfiguration.FensterWirdGeschlossenEventArgs e)
    {
      // Gets the channel window back from its handle and removes both subscriptions made when it
      // was opened.
      f_KanalKonfiguration f = Control.FromHandle(e.WindowHandle) as f_KanalKonfiguration;
      f.evh_ÄnderungenAmKanalVorgenommen -= new f_KanalKonfiguration.ÄnderungenAmKanalVorgenommenEventHandler(this._KanalÄnderungsFenster_evh_ÄnderungenAmKanalVorgenommen);
      f.evh_FensterWirdGeschlossen -= new f_KanalKonfiguration.FensterWirdGeschlossenEventHandler(this._KanalÄnderungsFenster_evh_FensterWirdGeschlossen);

    }

    private void button1_Click_1(object sender, EventArgs e)
    {
      try
      {
        // Raises an exception and passes it straight to the same error-report call that the other
        // handlers use in their catch blocks.
        throw new Exception("blablubb");
      }
      catch (Exception ex)
      {
        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), ex);
      }
      string txt = Lokalisierung.Lokalisierung.Einheiten.Ohm;
      string txt2 = Lokalisierung.Lokalisierung.FehlerMeldungen.EchodatenUnvollstaendig;
    }

    private void _KanalKonfiguration_evh_FensterWirdGeschlossen(object sender, f_KanalKonfiguration.FensterWirdGeschlossenEventArgs e)
    {

    }

    private void _KanalKonfiguration_evh_ÄnderungenAmKanalVorgenommen(object sender, f_KanalKonfiguration.ÄnderungenAmKanalVorgenommenEventArgs e)
    {

    }

    private void button2_Click_1(object sender, EventArgs e)
    {
    }    

    private void button3_Click_1(object sender, EventArgs e)
    {
      // Compiling and rendering happen only while no compiled result is held. Later clicks reuse
      // the existing instance and only run it again and rebind the event.
      try
      {
        // The start time is taken on entry, so on the first click the reported duration also
        // includes compiling and highlighting.
        DateTime _dt_StartZeit = this.KorrigierteUniverselleUhrzeit;
        richTextBox2.Text = "";
        if (priv_VirtuelleKanalBerechnung == null)
        {
          
          CompilerErrorCollection compilerErrors = null;
          string ProgrammCode = null;

          // Compiles the text of the command box. The full generated program and the compiler
          // errors come back through the out parameters, and the errors are listed in the first
          // text box as "number in line,column: text".
          priv_VirtuelleKanalBerechnung = CompileCode(this.rtb_DatenBankBefehl.Text, out ProgrammCode, out compilerErrors);
          richTextBox1.Text = "";

          foreach (CompilerError err in compilerErrors)
          {
            richTextBox1.Text += string.Format("{0} in {1},{2}: {3}", err.ErrorNumber, err.Line, err.Column, err.ErrorText) + Environment.NewLine;
          }
          

          // Splits the generated program into lines, so each line can be compared with the line
          // number of a compiler error.
          Regex _rx_Split_NewLine = new Regex(Environment.NewLine);
          string[] zeilen = _rx_Split_NewLine.Split(ProgrammCode);
          // Words are compared exactly and with case, so "If" or "String" stay black.
          string[] keywords = {  "namespace", 
                                "using", 
                                "public", 
                                "private", 
                                "virtual", 
                                "friend", 
                                "static", 
                                "class", 
                                "enum", 
                                "struct", 
                                "void", 
                                "new", 
                                "null", 
                                "this", 
                                "double", 
                                "float", 
                                "int", 
                                "string", 
                                "bool", 
                                "boolean", 
                                "true", 
                                "false", 
                                "delegate", 
                                "event", 
                                "foreach", 
                                "if", 
                                "else", 
                                "try", 
                                "catch",
                                "exception",
                                "in",
                                "for", 
                                "case", 
                                "break" };

          // Counts from 1, matching the line numbers the compiler reports.
          int iZeile = 0;
          foreach (string zeile in zeilen)
          {
            iZeile++;

            bool fehler = false;
            string fehlermeldung = "";
            if (compilerErrors != null)
            {
              foreach (CompilerError err in compilerErrors)
              {
                if (err.Line == iZeile)
                {
                  fehlermeldung += string.Format("{0} in {1},{2}: {3}", err.ErrorNumber, err.Line, err.Column, err.ErrorText) + Environment.NewLine;
                  fehler = true;
                }
              }
            }

            // Lines without errors are printed word by word. A line with errors shows its messages
            // in large red bold italic, followed by the line itself small and struck through.
            if (!fehler)
            {
              // The capturing group makes Split keep the delimiters, so spaces and punctuation are
              // printed too. Example: "if (x)" becomes "if", " ", "", "(", "x", ")", "", and only
              // "if" is drawn blue and bold.
              Regex _rx_Split_WhiteSpace = new Regex("([ \\t{}(),.:;!?^])");
              string[] woerter = _rx_Split_WhiteSpace.Split(zeile);
              foreach (string wort in woerter)
              {
                // Font and color are reset to black regular before each word, because the
                // selection format otherwise carries over from the previous keyword.
                richTextBox2.SelectionFont = new Font("Courier New", 10, FontStyle.Regular);
                richTextBox2.SelectionColor = Color.Black;

                foreach (string subwort in keywords)
                {
                  if (subwort == wort)
                  {
                    richTextBox2.SelectionColor = Color.Blue;
                    richTextBox2.SelectionFont = new Font("Courier New", 10, FontStyle.Bold);
                    break;
                  }
                }

                // Assigning SelectedText inserts at the caret and moves it past the new text, so
                // successive words append in order.
                richTextBox2.SelectedText = wort;
              }
            }
            else
            {
              richTextBox2.SelectionFont = new Font("Courier New", 12, FontStyle.Bold | FontStyle.Italic);
              richTextBox2.SelectionColor = Color.Red;
              richTextBox2.SelectedText = fehlermeldung;

              richTextBox2.SelectionFont = new Font("Courier New", 8, FontStyle.Italic | FontStyle.Strikeout);
              richTextBox2.SelectionColor = Color.Red;
              richTextBox2.SelectedText = zeile;
            }

            // A line break is added after every line, whether it had errors or not.
            richTextBox2.SelectedText = Environment.NewLine;
          }
          

          // Creates the class the compiled code must define under this exact name and keeps its
          // type for the reflection calls below.
          this.priv_o_VirtuelleKanalBerechnung = priv_VirtuelleKanalBerechnung.CreateInstance("VirtuellerKanal.Code.Berechnung");
          this.priv_t_VirtuelleKanalBerechnung = priv_o_VirtuelleKanalBerechnung.GetType();

          // Walks every computer, interface, module and channel. Only channels whose recording
          // flag is set and true are collected, and a null flag counts as not recorded.
          List<KanalBeschreibung.KanalBeschreibung.Kanal> VirtuelleKanalBerechnungKanäle = new List<KanalBeschreibung.KanalBeschreibung.Kanal>();
          for (short iComputer = 0; iComputer < priv_ComputerListe.Count; iComputer++)
          {
            for (short iSchnittstelle = 0; iSchnittstelle < priv_ComputerListe[iComputer].Schnittstellenzahl; iSchnittstelle++)
            {
              for (short iModul = 0; iModul < priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].Module.Count; iModul++)
              {
                for (short iKanal = 0; iKanal < priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].Module[iModul].Kanäle.Count; iKanal++)
                {
                  KanalBeschreibung.KanalBeschreibung.Kanal Kanal = priv_ComputerListe[iComputer].Schnittstellen[iSchnittstelle].Module[iModul].Kanäle[iKanal];
                  if (Kanal.VerwendeKanalInAufzeichnung != null && Kanal.VerwendeKanalInAufzeichnung.Value)
                  {
                    VirtuelleKanalBerechnungKanäle.Add(Kanal);
                  }
                }
              }
            }
          }
          // The compiled class must offer public methods named AlleKanäleEntfernen and
          // KanalHinzufügen. Clearing first means the channel list always matches the current
          // selection, without entries left over from earlier calls.
          MethodInfo AlleKanäleEntfernen = priv_t_VirtuelleKanalBerechnung.GetMethod("AlleKanäleEntfernen");
          AlleKanäleEntfernen.Invoke(priv_o_VirtuelleKanalBerechnung, null);
          MethodInfo KanalHinzufügen = priv_t_VirtuelleKanalBerechnung.GetMethod("KanalHinzufügen");
          foreach (KanalBeschreibung.KanalBeschreibung.Kanal Kanal in VirtuelleKanalBerechnungKanäle)
          {
            KanalHinzufügen.Invoke(priv_o_VirtuelleKanalBerechnung, new object[] { Kanal });
          }
        }
        if (priv_VirtuelleKanalBerechnung != null)
        {
          // Runs the calculation by reflection on every click.
          MethodInfo VirtuelleKanalBerechnungAusführen = priv_t_VirtuelleKanalBerechnung.GetMethod("Ausführen");
          object VirtuelleKanalBerechnungAusführenResult = VirtuelleKanalBerechnungAusführen.Invoke(priv_o_VirtuelleKanalBerechnung, null);

          // The delegate runs later on the UI thread and measures the time only then. If it runs
          // 250 ms after the start, the box shows "Berechnung: result, 250 ms".
          MethodInvoker f = delegate() {
            TimeSpan Dauer = this.KorrigierteUniverselleUhrzeit - _dt_StartZeit;
            richTextBox1.Text = string.Format("{0}: {1}, {2} ms", VirtuelleKanalBerechnungAusführen.DeclaringType.Name, VirtuelleKanalBerechnungAusführenResult, Dauer.TotalMilliseconds);
          };
          this.BeginInvoke(f);

          // Binds the compiled class's value-changed event to this form's public handler. The
          // handler is removed before it is added, so repeated clicks leave a single subscription.
          EventInfo ev = this.priv_t_VirtuelleKanalBerechnung.GetEvent("evh_MesswertGeändert");
          Type t = ev.EventHandlerType;
          MethodInfo m = this.GetType().GetMethod("f_netLog_evh_MesswertGeändert");
          Delegate d = Delegate.CreateDelegate(t, this, m.Name);
          MethodInfo add = ev.GetAddMethod();
          object[] parms = { d };
          ev.GetRemoveMethod().Invoke(priv_o_VirtuelleKanalBerechnung, parms);
          add.Invoke(priv_o_VirtuelleKanalBerechnung, parms);                    
        }
      }
      catch (Exception ex)
      {
        FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), ex);
      }
    }

    /// <summary>
    /// Must stay public, because GetMethod without binding flags finds only public methods and the
    /// event binding above looks this handler up by name.
    /// </summary>
    public void f_netLog_evh_MesswertGeändert(object sender, EventArgs e)
    {
    }
        
  }
}
