using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using KanalBeschreibung.KanalBeschreibung;
using NetzwerkVerbindungShared;
using Serialisierung;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace netLog.Tests
{
    /// <summary>
    /// The program as a user runs it: netLog's main form in its own process (tests/Treiber) in
    /// bin/, under the test's X display, with the plug-ins in bin/Plugins/ (the bus stand-in, the
    /// database and network plug-ins), PostgreSQL and chrony started by dienste.sh.
    /// </summary>
    public sealed class Programm : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string MAC = NetzwerkInformationen.MACAdresseDesComputersBestimmen();
        /// <summary>The file in which the program keeps this computer with the database address.</summary>
        public static readonly string AdressDatei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Computer_" + MAC + ".PCL");

        public static readonly string BusDatei = Path.Combine(Path.GetTempPath(), "SimulierterBus.txt");

        private readonly Process priv_Prozess;

        /// <summary>Starts the program; with in_b_Adresse true the database address is already
        /// stored, so it connects without asking; false removes it, null keeps the file.</summary>
        public Programm(bool? in_b_Adresse = true, string in_str_Programm = "netLog.Treiber.exe")
        {
            if (in_b_Adresse == true)
            {
                Computer Gespeichert = new Computer(IPAddress.Loopback, MAC);
                Gespeichert.IPAdresseDerDatenbank = IPAddress.Loopback;
                Gespeichert.PortNummerDerDatenbank = 5432;
                ByteArray.InDateiSchreiben(AdressDatei, Gespeichert);
            }
            else if (in_b_Adresse == false)
                File.Delete(AdressDatei);
            ProcessStartInfo Start = new ProcessStartInfo("mono", in_str_Programm)
            {
                WorkingDirectory = Bin,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            Start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The bus stand-in writes set values into its file: each start gets a fresh copy.
            File.Copy(Path.Combine(Bin, "Plugins", "SimulierterBus.txt"), BusDatei, true);
            Start.EnvironmentVariables["SIMULIERTERBUS_DATEI"] = BusDatei;
            priv_Prozess = Process.Start(Start);
        }

        /// <summary>Sets a value under the program's registry key in Mono's file registry
        /// directly: a Registry.SetValue of this process would reach the file only later.</summary>
        public static void RegistryWertSetzen(string in_str_Schlüssel, string in_str_Name, string in_str_Wert)
        {
            string Datei = "/etc/mono/registry/LocalMachine/" + in_str_Schlüssel.Substring(in_str_Schlüssel.IndexOf('\\') + 1).Replace('\\', '/').ToLowerInvariant() + "/values.xml";
            System.Xml.XmlDocument Werte = new System.Xml.XmlDocument();
            Werte.Load(Datei);
            System.Xml.XmlElement Wert = (System.Xml.XmlElement)Werte.DocumentElement.SelectSingleNode("value[@name='" + in_str_Name + "']");
            if (Wert == null)
            {
                Wert = (System.Xml.XmlElement)Werte.DocumentElement.AppendChild(Werte.CreateElement("value"));
                Wert.SetAttribute("name", in_str_Name);
                Wert.SetAttribute("type", "string");
            }
            Wert.InnerText = in_str_Wert;
            Werte.Save(Datei);
        }

        /// <summary>The program's database plug-in, connected, for setting up users.</summary>
        public static DatenbankVerbindungShared.iDatenbankVerbindung Datenbank()
        {
            DatenbankVerbindungShared.iDatenbankVerbindung Db = DatenbankVerbindungTests.PluginErzeugen();
            Db.VerbindungHerstellen(IPAddress.Loopback, 5432);
            return Db;
        }

        /// <summary>Waits for an open form of that type and returns its path root, or null.</summary>
        public string FormWarten(string in_str_Typ, int in_i32_Sekunden = 30)
        {
            string Wurzel = null;
            for (int i = 0; i < in_i32_Sekunden * 4 && Wurzel == null; i++, Thread.Sleep(250))
                Wurzel = Form(in_str_Typ);
            return Wurzel;
        }

        public bool Beendet(int in_i32_Sekunden)
        {
            return priv_Prozess.WaitForExit(in_i32_Sekunden * 1000);
        }

        /// <summary>True once the main window is closed (under Mono the process may linger a little).</summary>
        public bool Geschlossen(int in_i32_Sekunden)
        {
            return Beendet(in_i32_Sekunden) || Warten("get f.IsDisposed", A => A == "True" || A.Contains("handle"), 1) != "False";
        }

        /// <summary>One command of the driver (see Treiber.cs); returns its answer or throws.</summary>
        public string Befehl(string in_str_Befehl)
        {
            priv_Prozess.StandardInput.WriteLine(in_str_Befehl);
            string Zeile;
            do
            {
                Zeile = priv_Prozess.StandardOutput.ReadLine();
                if (Zeile == null)
                    throw new InvalidOperationException("program ended at: " + in_str_Befehl);
            } while (!Zeile.StartsWith("= ") && !Zeile.StartsWith("! "));
            if (Zeile.StartsWith("! "))
                throw new InvalidOperationException(in_str_Befehl + ": " + Zeile);
            return Zeile.Substring(2);
        }

        /// <summary>Repeats a read until it gives the expected text or the time is up.</summary>
        public string Warten(string in_str_Befehl, Func<string, bool> in_Bedingung, int in_i32_Sekunden = 60)
        {
            string Antwort = null;
            for (int i = 0; i < in_i32_Sekunden * 4; i++)
            {
                try
                {
                    Antwort = Befehl(in_str_Befehl);
                    if (in_Bedingung(Antwort))
                        return Antwort;
                }
                catch (InvalidOperationException Ex)
                {
                    Antwort = Ex.Message;
                }
                Thread.Sleep(250);
            }
            return Antwort;
        }

        /// <summary>The path root ("F" and its window handle) of an open form of that type, or null.</summary>
        public string Form(string in_str_Typ)
        {
            foreach (string Eintrag in Befehl("formen").Split(';'))
                if (Eintrag.Split(':')[1] == in_str_Typ)
                    return "F" + Eintrag.Split(':')[0];
            return null;
        }

        public void Dispose()
        {
            if (!priv_Prozess.HasExited)
                priv_Prozess.Kill();
            priv_Prozess.WaitForExit();
        }
    }

    /// <summary>One running program, connected and with its interfaces searched, for the tests
    /// that do not need a start of their own.</summary>
    public sealed class LaufendesProgramm : IDisposable
    {
        public readonly Programm Programm = new Programm();

        public LaufendesProgramm()
        {
            Programm.Warten("get f.priv_b_DatenbankVerbindungHergestellt", A => A == "True");
            Programm.Warten("get f.priv_ComputerListe[0].Schnittstellen[0].Module[0].Kanäle.Count", A => A == "4");
        }

        public void Dispose()
        {
            Programm.Dispose();
        }
    }

    [CollectionDefinition("Programm")]
    public class ProgrammSammlung : ICollectionFixture<LaufendesProgramm>
    {
    }
}
