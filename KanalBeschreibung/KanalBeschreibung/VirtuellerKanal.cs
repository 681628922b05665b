using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text;

namespace KanalBeschreibung.KanalBeschreibung
{
    /// <summary>
    /// Ein berechneter Kanal: ein Code-Fragment des Benutzers (ein C#-Ausdruck mit Semikolon,
    /// der ein double? ergibt und die zu überwachenden Kanäle als priv_ListeAllerKanäle sieht)
    /// wird zur Laufzeit in die Klasse VirtuellerKanal.Code.Berechnung übersetzt, nach derselben
    /// Vorlage wie f_netLog.CompileCode. Jeder Wert eines überwachten Kanals löst eine Berechnung
    /// aus; ein Ergebnis ungleich null meldet evh_BerechneterWertHatSichGeändert mit
    /// sender = object[] { DateTime (UTC), double?, Guid }.
    /// Ereignis und übersetzter Code werden nicht serialisiert; nach dem Laden wird der Code bei
    /// der nächsten Berechnung neu übersetzt.
    /// </summary>
    [Serializable]
    public class VirtuellerKanal : Kanal
    {
        private Guid priv_GUID;
        private List<Kanal> priv_ZuÜberwachendenKanäle = new List<Kanal>();
        private string priv_str_UserCodeFragment;
        private string priv_str_KompilierFehler;
        private double? priv_dbl_BerechneterWert;

        [NonSerialized] private Func<double?> priv_Ausführen;
        [NonSerialized] private Action<Kanal> priv_KanalHinzufügen;
        [NonSerialized] private Action priv_AlleKanäleEntfernen;
        [NonSerialized] private bool priv_b_KompilierungVersucht;
        [NonSerialized] private bool priv_b_KompilationFreigegeben;

        [field: NonSerialized]
        public event EventHandler evh_BerechneterWertHatSichGeändert;

        /// <summary>Guid.Empty bekommt eine neue GUID.</summary>
        public VirtuellerKanal(string in_str_Name, Guid in_GUID, decimal in_SerienNummer, short in_i16_KanalNummer)
            : base(in_SerienNummer, in_i16_KanalNummer, in_str_Name, null)
        {
            priv_GUID = in_GUID == Guid.Empty ? Guid.NewGuid() : in_GUID;
            BeschreibungName = in_str_Name;
        }

        public Guid GUID { get { return priv_GUID; } }
        public List<Kanal> ZuÜberwachendenKanäle { get { return priv_ZuÜberwachendenKanäle; } }
        public string UserCodeFragment { get { return priv_str_UserCodeFragment; } }
        /// <summary>Die Fehler der letzten Übersetzung, eine Zeile je Fehler, oder null.</summary>
        public string KompilierFehler { get { return priv_str_KompilierFehler; } }
        /// <summary>Das Ergebnis der letzten Berechnung oder null.</summary>
        public double? BerechneterWert { get { return priv_dbl_BerechneterWert; } }

        #region Überwachte Kanäle

        public void AlleZuÜberwachendenKanäleEntfernen()
        {
            lock (priv_ZuÜberwachendenKanäle)
            {
                priv_ZuÜberwachendenKanäle.Clear();
                if (priv_AlleKanäleEntfernen != null)
                    priv_AlleKanäleEntfernen();
            }
        }

        public void ZuÜberwachendenKanalHinzufügen(Kanal in_Kanal)
        {
            lock (priv_ZuÜberwachendenKanäle)
            {
                priv_ZuÜberwachendenKanäle.Add(in_Kanal);
                if (priv_KanalHinzufügen != null)
                    priv_KanalHinzufügen(in_Kanal);
            }
        }

        /// <summary>
        /// Übernimmt Daten und Einstellungen des Kanals in jeden überwachten Kanal mit derselben
        /// Seriennummer und Kanalnummer, rechnet dann und meldet ein Ergebnis ungleich null.
        /// Ohne passenden Kanal oder ohne übersetzbaren Code geschieht nichts.
        /// </summary>
        public void ZuÜberwachendeKanäleUpdaten(Kanal in_Kanal)
        {
            if (in_Kanal == null)
                return;
            double? dbl_Wert;
            lock (priv_ZuÜberwachendenKanäle)
            {
                bool b_Gefunden = false;
                foreach (Kanal k in priv_ZuÜberwachendenKanäle)
                {
                    if (k != null && k.SerienNummer == in_Kanal.SerienNummer && k.KanalNummer == in_Kanal.KanalNummer)
                    {
                        k.KanalDatenÄndern(in_Kanal, DateTime.UtcNow);
                        k.KanalEinstellungenÄndern(in_Kanal);
                        b_Gefunden = true;
                    }
                }
                if (!b_Gefunden)
                    return;
                if (priv_Ausführen == null && !priv_b_KompilierungVersucht)
                    Übersetzen();
                if (priv_Ausführen == null)
                    return;
                dbl_Wert = priv_dbl_BerechneterWert = priv_Ausführen();
            }

            EventHandler Ereignis = evh_BerechneterWertHatSichGeändert;
            if (dbl_Wert != null && Ereignis != null)
                Ereignis(new object[] { DateTime.UtcNow, dbl_Wert, priv_GUID }, EventArgs.Empty);
        }

        #endregion

        #region Übersetzen

        /// <summary>Verwirft den übersetzten Code und erlaubt das nächste Kompilieren.</summary>
        public void KompilationFreigeben()
        {
            lock (priv_ZuÜberwachendenKanäle)
            {
                Verwerfen();
                priv_b_KompilierungVersucht = true;
                priv_b_KompilationFreigegeben = true;
            }
        }

        /// <summary>
        /// Übernimmt das Code-Fragment und übersetzt es, wenn KompilationFreigeben vorausging;
        /// rechnet einmal (BerechneterWert). Übersetzungsfehler stehen danach in KompilierFehler.
        /// </summary>
        public void Kompilieren(string in_str_UserCodeFragment)
        {
            lock (priv_ZuÜberwachendenKanäle)
            {
                if (!priv_b_KompilationFreigegeben)
                    return;
                priv_b_KompilationFreigegeben = false;
                priv_str_UserCodeFragment = in_str_UserCodeFragment;
                Übersetzen();
                priv_dbl_BerechneterWert = priv_Ausführen != null ? priv_Ausführen() : null;
            }
        }

        /// <summary>Nach dem Laden: der Code wird bei der nächsten Berechnung neu übersetzt.</summary>
        internal void ReInit()
        {
            lock (priv_ZuÜberwachendenKanäle)
            {
                Verwerfen();
                priv_b_KompilierungVersucht = false;
            }
        }

        private void Verwerfen()
        {
            priv_Ausführen = null;
            priv_KanalHinzufügen = null;
            priv_AlleKanäleEntfernen = null;
        }

        // unter lock (priv_ZuÜberwachendenKanäle)
        private void Übersetzen()
        {
            Verwerfen();
            priv_b_KompilierungVersucht = true;
            priv_str_KompilierFehler = null;
            if (string.IsNullOrEmpty(priv_str_UserCodeFragment))
                return;

            CodeDomProvider _CodeDomProvider = CodeDomProvider.CreateProvider("CSharp");
            CompilerParameters _CompilerParameters = new CompilerParameters();
            _CompilerParameters.ReferencedAssemblies.Add("System.dll");
            _CompilerParameters.ReferencedAssemblies.Add(typeof(Kanal).Assembly.Location);
            _CompilerParameters.CompilerOptions = "/t:library";
            _CompilerParameters.GenerateInMemory = true;

            CompilerResults _CompilerResults = _CodeDomProvider.CompileAssemblyFromSource(_CompilerParameters, ProgrammCode(priv_str_UserCodeFragment));
            if (_CompilerResults.Errors.HasErrors)
            {
                StringBuilder sb = new StringBuilder();
                foreach (CompilerError err in _CompilerResults.Errors)
                    if (!err.IsWarning)
                        sb.AppendLine(string.Format("{0} in {1},{2}: {3}", err.ErrorNumber, err.Line, err.Column, err.ErrorText));
                priv_str_KompilierFehler = sb.ToString();
                return;
            }

            object Berechnung = _CompilerResults.CompiledAssembly.CreateInstance("VirtuellerKanal.Code.Berechnung");
            Action<Kanal> KanalHinzufügen = (Action<Kanal>)Delegate.CreateDelegate(typeof(Action<Kanal>), Berechnung, "KanalHinzufügen");
            foreach (Kanal k in priv_ZuÜberwachendenKanäle)
                KanalHinzufügen(k);
            priv_KanalHinzufügen = KanalHinzufügen;
            priv_AlleKanäleEntfernen = (Action)Delegate.CreateDelegate(typeof(Action), Berechnung, "AlleKanäleEntfernen");
            priv_Ausführen = (Func<double?>)Delegate.CreateDelegate(typeof(Func<double?>), Berechnung, "Ausführen");
        }

        // dieselbe Vorlage wie f_netLog.CompileCode
        private static string ProgrammCode(string inputCode)
        {
            StringBuilder _s_ProgrammCode = new StringBuilder();
            _s_ProgrammCode.AppendLine("using System;");
            _s_ProgrammCode.AppendLine("using System.Collections.Generic;");
            _s_ProgrammCode.AppendLine("namespace VirtuellerKanal.Code");
            _s_ProgrammCode.AppendLine("{");
            _s_ProgrammCode.AppendLine("\tpublic class Berechnung");
            _s_ProgrammCode.AppendLine("\t{");
            _s_ProgrammCode.AppendLine("\t\tprivate System.Collections.Generic.List<KanalBeschreibung.KanalBeschreibung.Kanal> priv_ListeAllerKanäle = new List<KanalBeschreibung.KanalBeschreibung.Kanal>();");
            _s_ProgrammCode.AppendLine("\t\tpublic event EventHandler evh_MesswertGeändert;");
            _s_ProgrammCode.AppendLine("\t\tpublic double? KanalUpdaten(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal)");
            _s_ProgrammCode.AppendLine("\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\tif (this.priv_ListeAllerKanäle != null)");
            _s_ProgrammCode.AppendLine("\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\tbool _b_KanalWurdeGeändert = false;");
            _s_ProgrammCode.AppendLine("\t\t\t\tforeach (KanalBeschreibung.KanalBeschreibung.Kanal _Kanal in this.priv_ListeAllerKanäle)");
            _s_ProgrammCode.AppendLine("\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\tif (_Kanal.SerienNummer == in_Kanal.SerienNummer)");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\tif (_Kanal.KanalNummer == in_Kanal.KanalNummer)");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t\t_Kanal.KanalDatenÄndern(in_Kanal, System.DateTime.Now.ToUniversalTime());");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t\t_Kanal.KanalEinstellungenÄndern(in_Kanal);");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t\t_b_KanalWurdeGeändert = true;");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t\tif (_b_KanalWurdeGeändert == true)");
            _s_ProgrammCode.AppendLine("\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\treturn this.Ausführen();");
            _s_ProgrammCode.AppendLine("\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\treturn null;");
            _s_ProgrammCode.AppendLine("\t\t}");
            _s_ProgrammCode.AppendLine("\t\tpublic void KanalHinzufügen(KanalBeschreibung.KanalBeschreibung.Kanal in_Kanal)");
            _s_ProgrammCode.AppendLine("\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\tthis.priv_ListeAllerKanäle.Add(in_Kanal);");
            _s_ProgrammCode.AppendLine("\t\t}");
            _s_ProgrammCode.AppendLine("\t\tpublic void AlleKanäleEntfernen()");
            _s_ProgrammCode.AppendLine("\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\tthis.priv_ListeAllerKanäle = new List<KanalBeschreibung.KanalBeschreibung.Kanal>();");
            _s_ProgrammCode.AppendLine("\t\t}");
            _s_ProgrammCode.AppendLine("\t\tpublic double? Ausführen()");
            _s_ProgrammCode.AppendLine("\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\tdouble? _dbl_Messwert = null;");
            _s_ProgrammCode.AppendLine("\t\t\ttry");
            _s_ProgrammCode.AppendLine("\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t_dbl_Messwert = " + inputCode.Replace("\\t", "\t").Replace("\n", "\r\n\t\t\t\t\t"));
            _s_ProgrammCode.AppendLine("\t\t\t\tif (_dbl_Messwert != null)");
            _s_ProgrammCode.AppendLine("\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\tif (this.evh_MesswertGeändert != null)");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t\tthis.evh_MesswertGeändert(new object[] { _dbl_Messwert }, null);");
            _s_ProgrammCode.AppendLine("\t\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\tcatch (Exception exc)");
            _s_ProgrammCode.AppendLine("\t\t\t{");
            _s_ProgrammCode.AppendLine("\t\t\t}");
            _s_ProgrammCode.AppendLine("\t\t\treturn _dbl_Messwert;");
            _s_ProgrammCode.AppendLine("\t\t}");
            _s_ProgrammCode.AppendLine("\t}");
            _s_ProgrammCode.AppendLine("}");
            return _s_ProgrammCode.ToString();
        }

        #endregion

        #region Übernehmen aus der Kopie eines Clients

        /// <summary>Übernimmt die Messdaten der Kopie; GUID, Abonnenten und übersetzter Code bleiben.</summary>
        public void KanalDatenÄndern(VirtuellerKanal in_VirtuellerKanal)
        {
            if (in_VirtuellerKanal != null)
                KanalDatenÄndern(in_VirtuellerKanal, in_VirtuellerKanal.MesswertZeitpunkt);
        }

        /// <summary>Übernimmt die Einstellungen der Kopie; GUID, Abonnenten und übersetzter Code bleiben.</summary>
        public void KanalEinstellungenÄndern(VirtuellerKanal in_VirtuellerKanal)
        {
            KanalEinstellungenÄndern((Kanal)in_VirtuellerKanal);
        }

        #endregion
    }
}
