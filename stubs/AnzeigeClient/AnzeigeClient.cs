// STAND-IN: this is not the real display client. The real one is a separate program and is not
// rebuilt here. This small console program only exists to talk to the data collector the same way
// the real client would: it uses exactly the network plug-in's framing (4 bytes little-endian
// length, then a NetzwerkObjekt serialized with Serialisierung.ByteArray).
//
// Aufruf: mono AnzeigeClient.exe <host> <port> <benutzer> <passwort> [argument] ...
//   Kommando              ein NetzwerkKommandos-Name; die Nutzlast ist das zuletzt vom Server
//                         empfangene Objekt des nötigen Typs (Schnittstelle, Kanal, SchaltModul,
//                         VirtuellerKanal, ...), z. B. ein Kanal aus dem Computer der Antwort auf ComputerAnzeigeAnfordern
//   Kommando:Name=Wert    ändert vorher eine Eigenschaft dieses Objekts ("null" für null)
//   VirtuellerKanalFunktionÄndern:<Code>   sendet object[]{VirtuellerKanal, Code}
//   warte=<ms>            wartet zusätzlich
// Nach jedem Kommando wartet der Client 1 s, nach dem letzten weitere 3 s, dann endet er. Jede empfangene
// Nachricht wird als "<Kommando> <Kurzform der Nutzlast>" in eine Zeile geschrieben.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

using KanalBeschreibung.KanalBeschreibung;
using MeldungsAusgabe;
using NetzwerkVerbindungShared;
using Serialisierung;

namespace AnzeigeClient
{
    internal static class Programm
    {
        private static readonly string[] priv_Kennungen = { "SchnittstellenName", "SchnittstellenStatus", "MACAdresse", "SerienNummer", "KanalNummer", "BeschreibungName", "GUID", "StatusCode", "MeldungsCode" };
        private static readonly string[] priv_Listen = { "Schnittstellen", "VirtuelleKanäle", "Module", "SchaltModule", "Kanäle" };

        private static readonly object privObjLock = new object();
        private static readonly Dictionary<Type, object> priv_LetzteObjekte = new Dictionary<Type, object>();
        private static readonly ManualResetEvent priv_Identifiziert = new ManualResetEvent(false);
        private static readonly ManualResetEvent priv_Getrennt = new ManualResetEvent(false);
        private static NetworkStream priv_Strom;
        private static Authentifizierung priv_Authentifizierung;

        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Aufruf: AnzeigeClient.exe <host> <port> <benutzer> <passwort> [Kommando[:Name=Wert] | warte=<ms>] ...");
                return 2;
            }
            AppDomain.CurrentDomain.AssemblyResolve += PluginLaden;
            try
            {
                TcpClient Client = new TcpClient();
                Client.Connect(args[0], int.Parse(args[1]));
                priv_Strom = Client.GetStream();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Keine Verbindung: " + ex.Message);
                return 1;
            }
            priv_Authentifizierung = new Authentifizierung(args[2], args[3]);
            Thread Empfang = new Thread(Empfangen);
            Empfang.IsBackground = true;
            Empfang.Start();

            // Der Server fragt zuerst nach der Identifizierung; die Antwort gibt der Empfangs-Thread.
            priv_Identifiziert.WaitOne(5000);
            Senden(NetzwerkKommandos.Authentifizieren, null);
            if (priv_Getrennt.WaitOne(1000))
                return 0;

            for (int i = 4; i < args.Length; i++)
            {
                if (args[i].StartsWith("warte="))
                {
                    if (priv_Getrennt.WaitOne(int.Parse(args[i].Substring(6))))
                        return 0;
                    continue;
                }
                int i32_Trenner = args[i].IndexOf(':');
                string str_Kommando = i32_Trenner < 0 ? args[i] : args[i].Substring(0, i32_Trenner);
                string str_Zusatz = i32_Trenner < 0 ? null : args[i].Substring(i32_Trenner + 1);
                try
                {
                    NetzwerkKommandos Kommando = (NetzwerkKommandos)Enum.Parse(typeof(NetzwerkKommandos), str_Kommando);
                    object NutzObjekt;
                    if (NutzObjektBestimmen(Kommando, str_Zusatz, out NutzObjekt))
                        Senden(Kommando, NutzObjekt);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! {0}: {1}", args[i], ex.Message);
                }
                if (priv_Getrennt.WaitOne(1000))
                    return 0;
            }
            priv_Getrennt.WaitOne(3000);
            return 0;
        }

        /// <summary>Die Nutzlast, die der Server für dieses Kommando erwartet; false, wenn das nötige Objekt fehlt.</summary>
        private static bool NutzObjektBestimmen(NetzwerkKommandos in_Kommando, string in_str_Zusatz, out object out_NutzObjekt)
        {
            string str_Name = in_Kommando.ToString();
            Type Typ = null;
            if (str_Name.StartsWith("VirtuellerKanal")) Typ = typeof(VirtuellerKanal);
            else if (str_Name.StartsWith("SchaltModul")) Typ = typeof(SchaltModul);
            else if (str_Name.StartsWith("Kanal")) Typ = typeof(Kanal);
            else if (str_Name.StartsWith("Schnittstelle") || in_Kommando == NetzwerkKommandos.ModulSucheAbbrechen) Typ = typeof(Schnittstelle);
            else if (in_Kommando == NetzwerkKommandos.ModulGefunden || in_Kommando == NetzwerkKommandos.ModulGefundenAnzeigen) Typ = typeof(Modul);
            else if (in_Kommando == NetzwerkKommandos.StatusMeldung) Typ = typeof(StatusEventArgs);

            out_NutzObjekt = null;
            if (in_Kommando == NetzwerkKommandos.vomServerGibMirMACAdresse)
                out_NutzObjekt = NetzwerkInformationen.MACAdresseDesComputersBestimmen();
            if (Typ == null)
                return true;

            lock (privObjLock)
            {
                priv_LetzteObjekte.TryGetValue(Typ, out out_NutzObjekt);
            }
            if (out_NutzObjekt == null)
            {
                Console.WriteLine("! {0}: noch kein {1} empfangen, nicht gesendet", in_Kommando, Typ.Name);
                return false;
            }
            if (in_Kommando == NetzwerkKommandos.VirtuellerKanalFunktionÄndern)
                out_NutzObjekt = new object[] { out_NutzObjekt, in_str_Zusatz ?? "" };
            else if (Typ == typeof(Modul))
                out_NutzObjekt = new object[] { out_NutzObjekt, "", 0d };
            else if (in_str_Zusatz != null)
                EigenschaftSetzen(out_NutzObjekt, in_str_Zusatz);
            return true;
        }

        /// <summary>Setzt eine Eigenschaft (oder ihr privates Feld priv_..._Name) aus "Name=Wert".</summary>
        private static void EigenschaftSetzen(object in_Ziel, string in_str_Zuweisung)
        {
            int i32_Gleich = in_str_Zuweisung.IndexOf('=');
            string str_Name = in_str_Zuweisung.Substring(0, i32_Gleich);
            string str_Wert = in_str_Zuweisung.Substring(i32_Gleich + 1);
            const BindingFlags Alle = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

            for (Type Typ = in_Ziel.GetType(); Typ != null; Typ = Typ.BaseType)
            {
                PropertyInfo Eigenschaft = Typ.GetProperty(str_Name, Alle);
                if (Eigenschaft != null && Eigenschaft.GetSetMethod(true) != null)
                {
                    Eigenschaft.SetValue(in_Ziel, WertWandeln(str_Wert, Eigenschaft.PropertyType), null);
                    return;
                }
                foreach (FieldInfo Feld in Typ.GetFields(Alle))
                    if (Feld.Name == str_Name || Feld.Name.EndsWith("_" + str_Name))
                    {
                        Feld.SetValue(in_Ziel, WertWandeln(str_Wert, Feld.FieldType));
                        return;
                    }
            }
            throw new MissingMemberException(in_Ziel.GetType().Name, str_Name);
        }

        private static object WertWandeln(string in_str_Wert, Type in_Typ)
        {
            if (in_str_Wert == "null")
                return null;
            Type Typ = Nullable.GetUnderlyingType(in_Typ) ?? in_Typ;
            if (Typ == typeof(TimeSpan)) return TimeSpan.Parse(in_str_Wert, CultureInfo.InvariantCulture);
            if (Typ == typeof(Guid)) return Guid.Parse(in_str_Wert);
            if (Typ.IsEnum) return Enum.Parse(Typ, in_str_Wert);
            return Convert.ChangeType(in_str_Wert, Typ, CultureInfo.InvariantCulture);
        }

        private static void Senden(NetzwerkKommandos in_Kommando, object in_NutzObjekt)
        {
            byte[] Daten = ByteArray.AusObjektErzeugen(new NetzwerkObjekt(priv_Authentifizierung, in_Kommando, in_NutzObjekt));
            byte[] Rahmen = new byte[4 + Daten.Length];
            BitConverter.GetBytes(Daten.Length).CopyTo(Rahmen, 0);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(Rahmen, 0, 4);
            Daten.CopyTo(Rahmen, 4);
            lock (priv_Strom)
            {
                priv_Strom.Write(Rahmen, 0, Rahmen.Length);
            }
            Console.WriteLine("> {0} {1}", in_Kommando, Kurzform(in_NutzObjekt));
        }

        private static void Empfangen()
        {
            try
            {
                byte[] Kopf = new byte[4];
                while (Lesen(Kopf))
                {
                    byte[] Daten = new byte[Kopf[0] | (Kopf[1] << 8) | (Kopf[2] << 16) | (Kopf[3] << 24)];
                    if (!Lesen(Daten))
                        break;
                    NetzwerkObjekt Objekt;
                    try
                    {
                        Objekt = (NetzwerkObjekt)ByteArray.InObjektWandeln(Daten);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("? nicht lesbar: {0}", ex.Message);
                        continue;
                    }
                    Console.WriteLine("{0} {1}", Objekt.Kommando, Kurzform(Objekt.NutzObjekt));
                    Merken(Objekt.NutzObjekt);
                    if (Objekt.Kommando == NetzwerkKommandos.IdentifizierungAnfordern)
                    {
                        Senden(NetzwerkKommandos.vomServerGibMirMACAdresse, NetzwerkInformationen.MACAdresseDesComputersBestimmen());
                        priv_Identifiziert.Set();
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Console.WriteLine("-- Verbindung getrennt");
            priv_Getrennt.Set();
        }

        private static bool Lesen(byte[] in_Puffer)
        {
            for (int i32_Gelesen = 0; i32_Gelesen < in_Puffer.Length; )
            {
                int i32_Anzahl = priv_Strom.Read(in_Puffer, i32_Gelesen, in_Puffer.Length - i32_Gelesen);
                if (i32_Anzahl <= 0)
                    return false;
                i32_Gelesen += i32_Anzahl;
            }
            return true;
        }

        /// <summary>Merkt das Objekt (und was Computer, Schnittstelle und Modul enthalten) als letztes seines Typs.</summary>
        private static void Merken(object in_Objekt)
        {
            if (in_Objekt is object[])
            {
                foreach (object Element in (object[])in_Objekt)
                    Merken(Element);
                return;
            }
            if (in_Objekt == null || in_Objekt.GetType().Assembly != typeof(NetzwerkObjekt).Assembly)
                return;
            lock (privObjLock)
            {
                priv_LetzteObjekte[in_Objekt.GetType()] = in_Objekt;
            }
            foreach (string str_Liste in priv_Listen)
            {
                PropertyInfo Eigenschaft = in_Objekt.GetType().GetProperty(str_Liste);
                IEnumerable Liste = Eigenschaft == null ? null : Eigenschaft.GetValue(in_Objekt, null) as IEnumerable;
                if (Liste != null)
                    foreach (object Element in Liste)
                        Merken(Element);
            }
        }

        /// <summary>Typname mit den kennzeichnenden Eigenschaften und Listenlängen, die das Objekt hat.</summary>
        private static string Kurzform(object in_Objekt)
        {
            if (in_Objekt == null)
                return "-";
            if (in_Objekt is object[])
                return "[" + string.Join(", ", Array.ConvertAll((object[])in_Objekt, Kurzform)) + "]";
            Type Typ = in_Objekt.GetType();
            if (Typ.Assembly != typeof(NetzwerkObjekt).Assembly)
                return Convert.ToString(in_Objekt, CultureInfo.InvariantCulture);

            string str_Text = Typ.Name;
            foreach (string str_Name in priv_Kennungen)
            {
                PropertyInfo Eigenschaft = Typ.GetProperty(str_Name);
                if (Eigenschaft != null)
                    str_Text += string.Format(CultureInfo.InvariantCulture, " {0}={1}", str_Name, Eigenschaft.GetValue(in_Objekt, null));
            }
            foreach (string str_Name in priv_Listen)
            {
                PropertyInfo Eigenschaft = Typ.GetProperty(str_Name);
                ICollection Liste = Eigenschaft == null ? null : Eigenschaft.GetValue(in_Objekt, null) as ICollection;
                if (Liste != null)
                    str_Text += string.Format(" {0}={1}", str_Name, Liste.Count);
            }
            return str_Text;
        }

        /// <summary>Die Nutzlasten nennen Typen der Bus-Plugins (Schnittstelle.PluginType): aus Plugins/ neben der exe laden.</summary>
        private static Assembly PluginLaden(object sender, ResolveEventArgs args)
        {
            string str_Pfad = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"), new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(str_Pfad) ? Assembly.LoadFrom(str_Pfad) : null;
        }
    }
}
