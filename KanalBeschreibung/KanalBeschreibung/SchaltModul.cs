/*
 * SchaltModul holds a switching module's outputs, whose list index is the output number, and keeps
 * the last measured value with its error code. SchaltAusgängeSerialisieren writes each output to
 * XML, with any assigned function as its runtime type name and XmlSerializer content.
 * SchaltAusgängeDeSerialisieren reads that same format back, resolving the type with Type.GetType.
 * It then replaces the whole list through AusgängeÜbernehmen. Serialization and replacement both
 * lock the output list, so a reader never enumerates it while it is being replaced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using WerteTypen;

namespace KanalBeschreibung.KanalBeschreibung
{
    /// <summary>Ein Schaltausgang; der Index in SchaltModul.SchaltAusgänge ist die Ausgangsnummer.</summary>
    [Serializable]
    public class SchaltAusgang
    {
        /// <summary>Die zugewiesene Schaltfunktion (ein SchaltFunktionShared.iSchaltFunktion) oder null.</summary>
        public object ZugewieseneSchaltFunktion { get; set; }
    }

    /// <summary>Ein Schaltmodul an einer Schnittstelle mit seinen Schaltausgängen.</summary>
    [Serializable]
    public class SchaltModul
    {
        /// <summary>
        /// Nullable, but the constructor always sets it.
        /// </summary>
        private decimal? priv_SerienNummer;
        private List<SchaltAusgang> priv_SchaltAusgänge = new List<SchaltAusgang>();
        private double? priv_dbl_Messwert;
        private DateTime priv_dt_MesswertZeitpunkt;
        private long priv_i64_FehlerCode;

        /// <summary>
        /// An output count of zero or less leaves the list empty; otherwise the outputs are
        /// numbered 0 to count minus one.
        /// </summary>
        public SchaltModul(decimal in_SerienNummer, string in_str_Identifikation, int in_i32_AnzahlAusgänge)
        {
            priv_SerienNummer = in_SerienNummer;
            Identifikation = in_str_Identifikation;
            for (int i = 0; i < in_i32_AnzahlAusgänge; i++)
                priv_SchaltAusgänge.Add(new SchaltAusgang());
        }

        public decimal? SerienNummer { get { return priv_SerienNummer; } }
        public string Identifikation { get; private set; }
        public List<SchaltAusgang> SchaltAusgänge { get { return priv_SchaltAusgänge; } }

        public double? Messwert { get { return priv_dbl_Messwert; } }
        public DateTime MesswertZeitpunkt { get { return priv_dt_MesswertZeitpunkt; } }
        public long FehlerCode { get { return priv_i64_FehlerCode; } }

        public void IdentifikationÄndern(string in_str_Identifikation)
        {
            Identifikation = in_str_Identifikation;
        }

        /// <summary>Speichert den Messwert des Moduls (null bei einem Fehler) mit dem Fehlercode.</summary>
        public void WertSetzen(WerteTyp in_WerteTyp, DateTime in_Zeitpunkt, double? in_Wert, long in_FehlerCode)
        {
            // The error code is stored for every value type, but the value only for the two
            // measurement types, so a call with AlarmMinWert updates FehlerCode and leaves
            // Messwert unchanged.
            priv_i64_FehlerCode = in_FehlerCode;
            if (in_WerteTyp == WerteTyp.AnalogerMesswert || in_WerteTyp == WerteTyp.DigitalerMesswert)
            {
                priv_dbl_Messwert = in_Wert;
                priv_dt_MesswertZeitpunkt = in_Zeitpunkt;
            }
        }

        /// <summary>
        /// Die Ausgänge als XML: &lt;SchaltAusgänge&gt; mit einem &lt;SchaltAusgang/&gt; je Ausgang;
        /// eine zugewiesene Funktion steht darin als &lt;SchaltFunktion Typ="Namensraum.Klasse, Assembly"&gt;
        /// mit ihren öffentlichen Eigenschaften (XmlSerializer).
        /// </summary>
        public string SchaltAusgängeSerialisieren
        {
            get
            {
                // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding
                // xmlns:xsi and xmlns:xsd attributes to each function element.
                XmlSerializerNamespaces LeereNamensräume = new XmlSerializerNamespaces();
                LeereNamensräume.Add("", "");
                XmlWriterSettings Einstellungen = new XmlWriterSettings();
                // Without a declaration the string starts directly with the SchaltAusgänge
                // element.
                Einstellungen.OmitXmlDeclaration = true;
                StringBuilder sb = new StringBuilder();
                using (XmlWriter w = XmlWriter.Create(sb, Einstellungen))
                {
                    w.WriteStartElement("SchaltAusgänge");
                    // Held for the whole loop, so a concurrent AusgängeÜbernehmen cannot change
                    // the list during enumeration.
                    lock (priv_SchaltAusgänge)
                    {
                        foreach (SchaltAusgang Ausgang in priv_SchaltAusgänge)
                        {
                            w.WriteStartElement("SchaltAusgang");
                            // A null output or one with no function still gets an empty
                            // SchaltAusgang element, so positions and output numbers stay aligned.
                            object Funktion = Ausgang == null ? null : Ausgang.ZugewieseneSchaltFunktion;
                            if (Funktion != null)
                            {
                                Type t = Funktion.GetType();
                                w.WriteStartElement("SchaltFunktion");
                                // Full type name plus assembly short name, e.g. "Ns.Klasse, Asm",
                                // the form Type.GetType accepts in SchaltAusgängeDeSerialisieren.
                                w.WriteAttributeString("Typ", t.FullName + ", " + t.Assembly.GetName().Name);
                                new XmlSerializer(t).Serialize(w, Funktion, LeereNamensräume);
                                w.WriteEndElement();
                            }
                            w.WriteEndElement();
                        }
                    }
                    w.WriteEndElement();
                }
                return sb.ToString();
            }
        }

        /// <summary>Baut die Ausgänge und ihre Funktionen aus dem XML von SchaltAusgängeSerialisieren
        /// neu auf. Eine Funktion, deren Typ sich nicht laden lässt, bleibt null.</summary>
        public void SchaltAusgängeDeSerialisieren(string in_str_Xml)
        {
            XmlDocument Dokument = new XmlDocument();
            // Malformed XML throws here, before anything is replaced, so the current outputs stay
            // as they were.
            Dokument.LoadXml(in_str_Xml);
            List<SchaltAusgang> Neu = new List<SchaltAusgang>();
            foreach (XmlNode Knoten in Dokument.DocumentElement.ChildNodes)
            {
                XmlElement AusgangElement = Knoten as XmlElement;
                // Skips text, whitespace and foreign elements; the new output count is the number
                // of SchaltAusgang elements.
                if (AusgangElement == null || AusgangElement.Name != "SchaltAusgang")
                    continue;
                SchaltAusgang Ausgang = new SchaltAusgang();
                XmlElement FunktionElement = AusgangElement["SchaltFunktion"];
                if (FunktionElement != null)
                {
                    // Type.GetType returns null for a type it cannot load, which leaves the
                    // function null.
                    Type t = Type.GetType(FunktionElement.GetAttribute("Typ"));
                    XmlElement Inhalt = null;
                    // The first child element is the serialized function object itself.
                    foreach (XmlNode k in FunktionElement.ChildNodes)
                        if ((Inhalt = k as XmlElement) != null)
                            break;
                    if (t != null && Inhalt != null)
                        Ausgang.ZugewieseneSchaltFunktion = new XmlSerializer(t).Deserialize(new XmlNodeReader(Inhalt));
                }
                // Added even without a function, so later outputs keep their index.
                Neu.Add(Ausgang);
            }
            AusgängeÜbernehmen(Neu);
        }

        internal void AusgängeÜbernehmen(List<SchaltAusgang> in_Ausgänge)
        {
            // The array is taken before Clear, so passing this module's own list does not empty
            // it; only references are copied, so the SchaltAusgang objects are shared with the
            // source.
            SchaltAusgang[] Kopie = in_Ausgänge.ToArray();
            lock (priv_SchaltAusgänge)
            {
                priv_SchaltAusgänge.Clear();
                priv_SchaltAusgänge.AddRange(Kopie);
            }
        }
    }
}
