/*
 * Exercises the PostgreSQL plug-in, loaded by file path from the Plugins folder, against a server
 * on loopback port 5432. Verbinden asserts a working connection before a test uses the interface,
 * while Sql opens its own connection for setup and clean-up steps that the tests do not run
 * through the interface. The tests derive their user names, serial number and MAC from the shared
 * Eindeutig value and remove their rows or table in a finally block. The wrong-password case runs
 * in a separate application domain, so that a different configuration file supplies the password.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Reflection;
using DatenbankVerbindungShared;
using Xunit;

namespace netLog.Tests
{
    /// <summary>The database plug-in, created from bin/Plugins/ as the program creates it, against the local PostgreSQL.</summary>
    public class DatenbankVerbindungTests
    {
        private static readonly string PluginPfad = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "DatenbankVerbindung.dll");
        /// <summary>
        /// Computed once per domain and shared by all tests of the class; the different prefixes
        /// and the serial number offset keep their data apart.
        /// </summary>
        private static readonly string Eindeutig = DateTime.UtcNow.Ticks.ToString();

        internal static iDatenbankVerbindung PluginErzeugen()
        {
            // CreateInstanceFrom loads the assembly from the path and returns an ObjectHandle;
            // Unwrap yields the instance created from the type name.
            return (iDatenbankVerbindung)Activator.CreateInstanceFrom(PluginPfad, "DatenbankVerbindung.PostgreSQLVerbindung").Unwrap();
        }

        private static iDatenbankVerbindung Verbinden()
        {
            iDatenbankVerbindung Db = PluginErzeugen();
            Assert.Equal(DatenBankStatus.DatenbankVerbindungOK, Db.VerbindungHerstellen(IPAddress.Loopback, 5432));
            return Db;
        }

        /// <summary>Direct SQL for setup and clean-up, through the plug-in's own Npgsql.</summary>
        internal static object Sql(string Befehl, string Parameter)
        {
            Type Typ = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(PluginPfad), "Npgsql.dll")).GetType("Npgsql.NpgsqlConnection");
            // The password comes from the DatenbankPasswort appSetting, the same key the
            // wrong-password test replaces in its own domain.
            using (DbConnection Verbindung = (DbConnection)Activator.CreateInstance(Typ, "Host=127.0.0.1;Port=5432;Username=postgres;Database=datensammler;Password="
                + ConfigurationManager.AppSettings["DatenbankPasswort"]))
            {
                Verbindung.Open();
                DbCommand Kommando = Verbindung.CreateCommand();
                Kommando.CommandText = Befehl;
                // Every command gets one parameter named p, written as @p in the SQL; commands
                // that do not use it, such as the DROP below, pass an empty string.
                DbParameter Wert = Kommando.CreateParameter();
                Wert.ParameterName = "p";
                Wert.Value = Parameter;
                Kommando.Parameters.Add(Wert);
                // ExecuteScalar returns the first column of the first row, or null for a statement
                // without a result set.
                return Kommando.ExecuteScalar();
            }
        }

        /// <summary>Runs in its own application domain, whose configuration holds a wrong password.
        /// Called through reflection and answering with the status name: under Mono that domain may
        /// bind the plug-in to another copy of KanalBeschreibung (the runner's shadow copy).</summary>
        public class FalschesPasswortHelfer : MarshalByRefObject
        {
            public string Verbinden()
            {
                object Db = Activator.CreateInstanceFrom(PluginPfad, "DatenbankVerbindung.PostgreSQLVerbindung").Unwrap();
                return Db.GetType().GetMethod("VerbindungHerstellen").Invoke(Db, new object[] { IPAddress.Loopback, 5432 }).ToString();
            }
        }

        [Fact]
        public void VerbindungHerstellen_FalschesPasswort_KeinErfolg()
        {
            string Konfiguration = Path.GetTempFileName();
            File.WriteAllText(Konfiguration, "<configuration><appSettings><add key=\"DatenbankPasswort\" value=\"falsch\"/></appSettings></configuration>");
            // Static fields belong to each application domain, so PluginPfad is computed again in
            // the new domain; setting ApplicationBase to the current base directory keeps it
            // pointing at the same DLL.
            AppDomain Domäne = AppDomain.CreateDomain("FalschesPasswort", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Konfiguration });
            try
            {
                FalschesPasswortHelfer Helfer = (FalschesPasswortHelfer)Domäne.CreateInstanceAndUnwrap(
                    typeof(FalschesPasswortHelfer).Assembly.FullName, typeof(FalschesPasswortHelfer).FullName);
                Assert.Equal(DatenBankStatus.EsKonnteKeineVerbindungZurDatenbankHergestelltWerden.ToString(), Helfer.Verbinden());
            }
            finally
            {
                AppDomain.Unload(Domäne);
                File.Delete(Konfiguration);
            }
        }

        [Fact]
        public void AuthentifizierungPrüfen_LiefertDieCodes()
        {
            iDatenbankVerbindung Db = Verbinden();
            string Name = "test_" + Eindeutig;
            bool R1, R2, R3;
            try
            {
                Db.BenutzerSpeichern(Name, "geheim", true, false, true);
                Assert.True(Db.AuthentifizierungPrüfen(Name, "geheim", out R1, out R2, out R3) >= 0);
                Assert.Equal(new[] { true, false, true }, new[] { R1, R2, R3 });
                // The test expects -333 for a wrong password on an existing name and -666 for a
                // name that does not exist.
                Assert.Equal(-333, Db.AuthentifizierungPrüfen(Name, "falsch", out R1, out R2, out R3));
                Assert.Equal(-666, Db.AuthentifizierungPrüfen("fehlt_" + Eindeutig, "geheim", out R1, out R2, out R3));

                // An empty password keeps the old one; the rights change.
                Db.BenutzerSpeichern(Name, "", false, true, false);
                Assert.True(Db.AuthentifizierungPrüfen(Name, "geheim", out R1, out R2, out R3) >= 0);
                Assert.Equal(new[] { false, true, false }, new[] { R1, R2, R3 });

                // The maschinenzugang column is set directly in the table; after that the check
                // must fail with a negative code that is neither -333 nor -666.
                Sql("UPDATE benutzer SET maschinenzugang = true WHERE name = @p", Name);
                long Code = Db.AuthentifizierungPrüfen(Name, "geheim", out R1, out R2, out R3);
                Assert.True(Code < 0 && Code != -333 && Code != -666);
            }
            finally
            {
                Db.BenutzerLöschen(Name);
            }
            // After deletion the name counts as unknown again.
            Assert.Equal(-666, Db.AuthentifizierungPrüfen(Name, "geheim", out R1, out R2, out R3));
        }

        [Fact]
        public void Messwert_GeschriebenUndGelesen_OhneEreigniszeilen()
        {
            iDatenbankVerbindung Db = Verbinden();
            // Adding the run's ticks gives a serial number that no earlier run used, so its
            // channel table starts empty; the m suffix makes the literal a decimal, because it is
            // too large for long.
            decimal SerienNummer = 18446744069414584321m + decimal.Parse(Eindeutig);
            DateTime Zeit = new DateTime(2020, 1, 2, 3, 4, 5);
            DateTime Gelesen;
            double? Wert;
            try
            {
                // Nothing has been written for this serial number yet, so reading reports false.
                Assert.False(Db.LetztenMesswertLesen(SerienNummer, 2, out Gelesen, out Wert));
                Db.NeuenMesswertSchreiben(SerienNummer, 2, 0, 7, Zeit, 21.5, "00-11-22-33-44-55");
                // A later recording-stop event row is no measured value.
                Db.NeuenMesswertSchreiben(SerienNummer, 2, (long)Lokalisierung.Lokalisierung.FehlerMeldungen._enum.AufzeichnungBeendet, 0, Zeit.AddSeconds(1), 0, "00-11-22-33-44-55");
                // Reading must return the first row's time and 21.5, not the later event row.
                Assert.True(Db.LetztenMesswertLesen(SerienNummer, 2, out Gelesen, out Wert));
                Assert.Equal(Zeit, Gelesen);
                Assert.Equal(21.5, Wert);
            }
            finally
            {
                // The channel table is named kanal_<serial>_<channel>; dropping it removes
                // everything the test wrote.
                Sql("DROP TABLE IF EXISTS kanal_" + SerienNummer + "_2", "");
            }
        }

        [Fact]
        public void SchaltModulKonfiguration_RundReise()
        {
            iDatenbankVerbindung Db = Verbinden();
            string Mac = "test_" + Eindeutig;
            DateTime Zeit;
            string Xml;
            try
            {
                // Before any save, reading returns a negative code, DateTime.MinValue and a null
                // XML string.
                Assert.True(Db.LetzteSchaltModulKonfigurationLesen("Benutzer", "Passwort", Mac, 42, out Zeit, out Xml) < 0);
                Assert.Equal(DateTime.MinValue, Zeit);
                Assert.Null(Xml);
                Db.SchaltModulKonfigurationSpeichern("Benutzer", "Passwort", Mac, 42, new DateTime(2021, 5, 6, 7, 8, 9), "<alt/>");
                // The two saves are one second apart, and the read below must return the later
                // one.
                Db.SchaltModulKonfigurationSpeichern("Benutzer", "Passwort", Mac, 42, new DateTime(2021, 5, 6, 7, 8, 10), "<neu/>");
                Assert.True(Db.LetzteSchaltModulKonfigurationLesen("Benutzer", "Passwort", Mac, 42, out Zeit, out Xml) >= 0);
                Assert.Equal(new DateTime(2021, 5, 6, 7, 8, 10), Zeit);
                Assert.Equal("<neu/>", Xml);
            }
            finally
            {
                Sql("DELETE FROM schaltmodulkonfigurationen WHERE mac = @p", Mac);
            }
        }
    }
}
