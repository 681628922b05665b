/*
 * Stores users, channel values, states and configurations in PostgreSQL for the
 * iDatenbankVerbindung contract. VerbindungHerstellen must succeed first, because it publishes the
 * connection string that every other method reads through priv_VerbindungÖffnen, which throws
 * until then. Each channel gets its own value table, named from the serial and channel number or
 * from a virtual channel's Guid, and that table is created on first use and remembered in a cache
 * that each reconnect clears. The user and connect methods catch errors, report them through
 * FehlerBerichtErstattung and return a neutral value, while the value, state and configuration
 * methods let exceptions reach the caller. Passwords are stored as the SHA-256 of a random salt
 * followed by the UTF-8 password.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DatenbankVerbindungShared;
using Npgsql;
using Kanal = KanalBeschreibung.KanalBeschreibung.Kanal;

namespace DatenbankVerbindung
{
    /// <summary>
    /// Datenbank-Plugin für PostgreSQL: meldet sich als Benutzer postgres an (Passwort aus der
    /// Einstellung DatenbankPasswort der Programmkonfiguration), legt die Datenbank datensammler
    /// und ihre Tabellen an, wenn sie fehlen, und öffnet je Aufruf eine Verbindung aus dem Pool.
    /// </summary>
    public class PostgreSQLVerbindung : iDatenbankVerbindung
    {
        /// <summary>
        /// Every connection logs in as this single role, and the application's own users are rows
        /// in the benutzer table, not database roles.
        /// </summary>
        private const string priv_str_Benutzer = "postgres";
        private const string priv_str_Datenbank = "datensammler";
        /// <summary>
        /// This is passed as the Npgsql Timeout, in seconds, for establishing a connection, and it
        /// does not limit how long a statement runs.
        /// </summary>
        private const int priv_i32_VerbindungsZeitLimitSekunden = 5;

        // Ereigniscodes, die mit in die Wertetabellen geschrieben werden und keine Messwerte sind:
        // Aufzeichnung Start/Stopp, Programm Start/Ende, Konfiguration geändert (Logging.EventLog).
        private static readonly long[] priv_i64_EreignisCodes = { 1000, 1001, 1100, 1101,
            (long)Logging.EventLog.KonfigurationEinesKanalsWurdeGeändert,
            (long)Logging.EventLog.KonfigurationEinesKanalsWurdeGeändert_SollWert };

        /// <summary>
        /// All fixed tables use IF NOT EXISTS, so running this on every connect changes nothing in
        /// an existing database. For the same reason, columns added here would not reach a table
        /// that already exists. The per-channel value tables are not part of this text, because
        /// priv_WerteTabelleSicherstellen creates them on demand.
        /// </summary>
        private const string priv_str_TabellenAnlegen =
            "CREATE TABLE IF NOT EXISTS benutzer (id serial PRIMARY KEY, name text NOT NULL UNIQUE, salz bytea NOT NULL, passwort_hash bytea NOT NULL, " +
            "recht_einstellungen boolean NOT NULL, recht_aufzeichnung boolean NOT NULL, recht_initialisieren boolean NOT NULL, maschinenzugang boolean NOT NULL DEFAULT false);" +
            "CREATE TABLE IF NOT EXISTS zustaende (seriennummer numeric NOT NULL, kanalnummer smallint NOT NULL, fehlercode bigint, statuscode bigint, zeitpunkt timestamp);" +
            "CREATE TABLE IF NOT EXISTS kanalkonfigurationen (id bigserial PRIMARY KEY, seriennummer numeric NOT NULL, kanalnummer smallint NOT NULL, zeitpunkt timestamp NOT NULL, kanal bytea NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS moduleigenschaften (seriennummer numeric NOT NULL, kanalnummer smallint NOT NULL, zeitpunkt timestamp NOT NULL, " +
            "alarmminwert double precision, alarmmaxwert double precision, alarmverzoegerung double precision, anzeigebereichminwert double precision, anzeigebereichmaxwert double precision, " +
            "messbereichminwert double precision, messbereichmaxwert double precision, anzeigeeinheit integer, anzeigemessart integer, messeinheit integer, messmessart integer);" +
            "CREATE TABLE IF NOT EXISTS schaltmodulkonfigurationen (id bigserial PRIMARY KEY, mac text, seriennummer numeric NOT NULL, zeitpunkt timestamp NOT NULL, xml text);";

        /// <summary>
        /// Guards priv_str_VerbindungsText and priv_AngelegteTabellen together, so a reconnect
        /// replaces the string and clears the cache as one step for other threads.
        /// </summary>
        private readonly object priv_obj_Lock = new object();
        /// <summary>
        /// Holds the names of value tables already ensured against the current connection string.
        /// It saves one CREATE statement per write and is emptied on each successful reconnect,
        /// because the new server may lack those tables.
        /// </summary>
        private readonly HashSet<string> priv_AngelegteTabellen = new HashSet<string>();
        /// <summary>
        /// Stays null until VerbindungHerstellen first succeeds, and priv_VerbindungÖffnen throws
        /// while it is null.
        /// </summary>
        private string priv_str_VerbindungsText;
        /// <summary>
        /// Holds display text only, which nothing uses to connect, and stays empty until the first
        /// successful connect.
        /// </summary>
        private string priv_str_VerbindungsName = string.Empty;

        static PostgreSQLVerbindung()
        {
            // Npgsql und seine Pakete verweisen untereinander auf verschiedene Versionen derselben
            // Assembly (System.Memory, System.Buffers, ...); ohne Binding-Redirects in der
            // Programmkonfiguration scheitert das Laden. Dann gilt die Datei neben diesem Plugin.
            AppDomain.CurrentDomain.AssemblyResolve += priv_evh_AssemblyAuflösen;
        }

        /// <summary>
        /// Uses only the simple name, so whichever version of that file lies next to this plugin is
        /// loaded, regardless of the version requested. If no such file exists, returning null lets
        /// the runtime fail the load as it would without the handler.
        /// </summary>
        private static Assembly priv_evh_AssemblyAuflösen(object sender, ResolveEventArgs e)
        {
            string _str_Pfad = Path.Combine(Path.GetDirectoryName(typeof(PostgreSQLVerbindung).Assembly.Location),
                new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(_str_Pfad) ? Assembly.LoadFrom(_str_Pfad) : null;
        }

        public string DatenbankVerbindungsName()
        {
            return priv_str_VerbindungsName;
        }

        /// <summary>
        /// Works in two stages. It first connects to the maintenance database postgres, because
        /// datensammler may not exist yet, and creates datensammler if pg_database has no entry for
        /// it. It then connects to datensammler and creates the fixed tables. Any failure in either
        /// stage is reported and turned into the error status.
        /// </summary>
        public DatenBankStatus VerbindungHerstellen(IPAddress ipAdresse, int portNummer)
        {
            try
            {
                NpgsqlConnectionStringBuilder _Builder = new NpgsqlConnectionStringBuilder();
                _Builder.Host = ipAdresse.ToString();
                _Builder.Port = portNummer;
                _Builder.Username = priv_str_Benutzer;
                // A missing DatenbankPasswort key yields null.
                _Builder.Password = ConfigurationManager.AppSettings["DatenbankPasswort"];
                _Builder.Timeout = priv_i32_VerbindungsZeitLimitSekunden;
                _Builder.Database = "postgres";

                using (NpgsqlConnection _Verbindung = new NpgsqlConnection(_Builder.ConnectionString))
                {
                    _Verbindung.Open();
                    NpgsqlCommand _Befehl = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @name", _Verbindung);
                    _Befehl.Parameters.AddWithValue("name", priv_str_Datenbank);
                    // The name is passed as a parameter in this query, but CREATE DATABASE cannot
                    // take parameters, so the constant name is concatenated into that statement.
                    if (Convert.ToInt64(_Befehl.ExecuteScalar()) == 0)
                        new NpgsqlCommand("CREATE DATABASE " + priv_str_Datenbank, _Verbindung).ExecuteNonQuery();
                }

                _Builder.Database = priv_str_Datenbank;
                using (NpgsqlConnection _Verbindung = new NpgsqlConnection(_Builder.ConnectionString))
                {
                    _Verbindung.Open();
                    new NpgsqlCommand(priv_str_TabellenAnlegen, _Verbindung).ExecuteNonQuery();
                }

                // Erst nach Erfolg übernehmen: ein gescheiterter Versuch lässt die alte Verbindung stehen.
                lock (priv_obj_Lock)
                {
                    priv_str_VerbindungsText = _Builder.ConnectionString;
                    priv_AngelegteTabellen.Clear();
                }
                // Builds the display form user@address:port/database with the invariant culture,
                // so the port gets no group separator.
                priv_str_VerbindungsName = string.Format(CultureInfo.InvariantCulture, "{0}@{1}:{2}/{3}",
                    priv_str_Benutzer, ipAdresse, portNummer, priv_str_Datenbank);
                return DatenBankStatus.DatenbankVerbindungOK;
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), Error);
                return DatenBankStatus.EsKonnteKeineVerbindungZurDatenbankHergestelltWerden;
            }
        }

        /// <summary>
        /// Returns the user's id on success and a negative code otherwise: -666 when no row has the
        /// name, -333 for a wrong password or any exception, and -1 when maschinenzugang is set.
        /// The rights are filled in for -1 as well as for a normal login, but they stay false on
        /// the other failures. A null name is looked up as the empty string.
        /// </summary>
        public long AuthentifizierungPrüfen(string benutzer, string passwort, out bool rechtEinstellungen, out bool rechtAufzeichnung, out bool rechtInitialisieren)
        {
            rechtEinstellungen = rechtAufzeichnung = rechtInitialisieren = false;
            try
            {
                using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
                {
                    NpgsqlCommand _Befehl = new NpgsqlCommand("SELECT id, salz, passwort_hash, recht_einstellungen, recht_aufzeichnung, recht_initialisieren, maschinenzugang " +
                        "FROM benutzer WHERE name = @name", _Verbindung);
                    _Befehl.Parameters.AddWithValue("name", benutzer ?? string.Empty);
                    using (NpgsqlDataReader _Leser = _Befehl.ExecuteReader())
                    {
                        if (!_Leser.Read())
                            return -666;
                        // The stored salt in column 1 is hashed with the given password, and the
                        // result is compared with the stored hash in column 2.
                        if (!priv_b_GleicheBytes(priv_byte_PasswortHash((byte[])_Leser[1], passwort), (byte[])_Leser[2]))
                            return -333;
                        rechtEinstellungen = _Leser.GetBoolean(3);
                        rechtAufzeichnung = _Leser.GetBoolean(4);
                        rechtInitialisieren = _Leser.GetBoolean(5);
                        if (_Leser.GetBoolean(6))
                            return -1;
                        // id is a serial, which is a 32-bit integer, so GetInt32 fits, and the
                        // value widens to the long return type.
                        return _Leser.GetInt32(0);
                    }
                }
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), Error);
                return -333;
            }
        }

        /// <summary>
        /// Names come back sorted in the database's collation. Any error gives an empty array, so
        /// an empty result does not by itself mean there are no users.
        /// </summary>
        public string[] BenutzerAuflisten()
        {
            try
            {
                List<string> _Namen = new List<string>();
                using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
                using (NpgsqlDataReader _Leser = new NpgsqlCommand("SELECT name FROM benutzer ORDER BY name", _Verbindung).ExecuteReader())
                {
                    while (_Leser.Read())
                        _Namen.Add(_Leser.GetString(0));
                }
                return _Namen.ToArray();
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), Error);
                return new string[0];
            }
        }

        /// <summary>
        /// Returns true only when the user exists and the query succeeded, and otherwise all three
        /// rights stay false.
        /// </summary>
        public bool BenutzerRechteLesen(string benutzer, out bool rechtEinstellungen, out bool rechtAufzeichnung, out bool rechtInitialisieren)
        {
            rechtEinstellungen = rechtAufzeichnung = rechtInitialisieren = false;
            try
            {
                using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
                {
                    NpgsqlCommand _Befehl = new NpgsqlCommand("SELECT recht_einstellungen, recht_aufzeichnung, recht_initialisieren FROM benutzer WHERE name = @name", _Verbindung);
                    _Befehl.Parameters.AddWithValue("name", benutzer ?? string.Empty);
                    using (NpgsqlDataReader _Leser = _Befehl.ExecuteReader())
                    {
                        if (!_Leser.Read())
                            return false;
                        rechtEinstellungen = _Leser.GetBoolean(0);
                        rechtAufzeichnung = _Leser.GetBoolean(1);
                        rechtInitialisieren = _Leser.GetBoolean(2);
                        return true;
                    }
                }
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), Error);
                return false;
            }
        }

        /// <summary>
        /// Errors are reported, not thrown, so a caller cannot tell from this method whether the
        /// user was saved.
        /// </summary>
        public void BenutzerSpeichern(string benutzer, string passwort, bool rechtEinstellungen, bool rechtAufzeichnung, bool rechtInitialisieren)
        {
            try
            {
                using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
                {
                    NpgsqlCommand _Befehl = new NpgsqlCommand();
                    _Befehl.Connection = _Verbindung;
                    _Befehl.Parameters.AddWithValue("name", benutzer);
                    _Befehl.Parameters.AddWithValue("r1", rechtEinstellungen);
                    _Befehl.Parameters.AddWithValue("r2", rechtAufzeichnung);
                    _Befehl.Parameters.AddWithValue("r3", rechtInitialisieren);
                    if (string.IsNullOrEmpty(passwort))
                    {
                        // Ohne Passwort bleibt das alte stehen; nur ein neuer Benutzer bekommt das leere.
                        _Befehl.CommandText = "UPDATE benutzer SET recht_einstellungen = @r1, recht_aufzeichnung = @r2, recht_initialisieren = @r3 WHERE name = @name";
                        // A row count of 0 means the name is unknown, and the code then falls
                        // through to the insert below, which stores the hash of the empty
                        // password.
                        if (_Befehl.ExecuteNonQuery() > 0)
                            return;
                    }
                    // Each password change gets a new random 16-byte salt, so equal passwords of
                    // different users give different hashes.
                    byte[] _Salz = new byte[16];
                    using (RNGCryptoServiceProvider _Zufall = new RNGCryptoServiceProvider())
                        _Zufall.GetBytes(_Salz);
                    _Befehl.Parameters.AddWithValue("salz", _Salz);
                    _Befehl.Parameters.AddWithValue("hash", priv_byte_PasswortHash(_Salz, passwort));
                    // The upsert replaces the salt, hash and rights of an existing name.
                    // maschinenzugang is not in the list, so a new user gets its default of false
                    // and an existing user keeps the stored value.
                    _Befehl.CommandText = "INSERT INTO benutzer (name, salz, passwort_hash, recht_einstellungen, recht_aufzeichnung, recht_initialisieren) " +
                        "VALUES (@name, @salz, @hash, @r1, @r2, @r3) ON CONFLICT (name) DO UPDATE SET salz = EXCLUDED.salz, passwort_hash = EXCLUDED.passwort_hash, " +
                        "recht_einstellungen = EXCLUDED.recht_einstellungen, recht_aufzeichnung = EXCLUDED.recht_aufzeichnung, recht_initialisieren = EXCLUDED.recht_initialisieren";
                    _Befehl.ExecuteNonQuery();
                }
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), Error);
            }
        }

        /// <summary>
        /// Deleting an unknown name affects no row and is not an error.
        /// </summary>
        public void BenutzerLöschen(string benutzer)
        {
            try
            {
                using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
                {
                    NpgsqlCommand _Befehl = new NpgsqlCommand("DELETE FROM benutzer WHERE name = @name", _Verbindung);
                    _Befehl.Parameters.AddWithValue("name", benutzer ?? string.Empty);
                    _Befehl.ExecuteNonQuery();
                }
            }
            catch (Exception Error)
            {
                FehlerBerichtErstattung.FehlerBerichtErstattung.Erzeugen(null, this.GetType(), MethodBase.GetCurrentMethod(), Error);
            }
        }

        /// <summary>
        /// Only makes sure the value table exists, without writing a row.
        /// </summary>
        public void KanalTabelleAnlegen(decimal serienNummer, short kanalNummer)
        {
            priv_WerteTabelleSicherstellen(priv_str_KanalTabelle(serienNummer, kanalNummer));
        }

        public void KanalTabelleAnlegen(Guid guid)
        {
            priv_WerteTabelleSicherstellen(priv_str_KanalTabelle(guid));
        }

        /// <summary>
        /// The table is chosen by serial and channel number, while the Guid overload below chooses
        /// it by virtual channel, and both tables share the same row layout.
        /// </summary>
        public void NeuenMesswertSchreiben(decimal serienNummer, short kanalNummer, long fehlerCode, long statusCode, DateTime zeitpunkt, double? wert, string macAdresse)
        {
            priv_MesswertSchreiben(priv_str_KanalTabelle(serienNummer, kanalNummer), fehlerCode, statusCode, zeitpunkt, wert, macAdresse);
        }

        public void NeuenMesswertSchreiben(Guid guid, long fehlerCode, long statusCode, DateTime zeitpunkt, double? wert, string macAdresse)
        {
            priv_MesswertSchreiben(priv_str_KanalTabelle(guid), fehlerCode, statusCode, zeitpunkt, wert, macAdresse);
        }

        /// <summary>
        /// Has no error handling, so any exception, including the one for a missing connection,
        /// reaches the caller. States go to the single shared zustaende table, not to the
        /// per-channel tables.
        /// </summary>
        public void NeuenZustandSchreiben(decimal serienNummer, short kanalNummer, long fehlerCode, long statusCode, DateTime zeitpunkt)
        {
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                NpgsqlCommand _Befehl = new NpgsqlCommand("INSERT INTO zustaende (seriennummer, kanalnummer, fehlercode, statuscode, zeitpunkt) VALUES (@sn, @kn, @fc, @sc, @zp)", _Verbindung);
                _Befehl.Parameters.AddWithValue("sn", serienNummer);
                _Befehl.Parameters.AddWithValue("kn", kanalNummer);
                _Befehl.Parameters.AddWithValue("fc", fehlerCode);
                _Befehl.Parameters.AddWithValue("sc", statusCode);
                _Befehl.Parameters.AddWithValue("zp", zeitpunkt);
                _Befehl.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the newest row that has a value, skipping rows whose fehlercode is one of the
        /// event codes, so an event row never stands in for a measurement. It returns false, with
        /// MinValue and null in the outs, when the table is empty, holds only such rows, or does
        /// not exist yet.
        /// </summary>
        public bool LetztenMesswertLesen(decimal serienNummer, short kanalNummer, out DateTime zeitpunkt, out double? wert)
        {
            zeitpunkt = DateTime.MinValue;
            wert = null;
            string _str_Tabelle = priv_str_KanalTabelle(serienNummer, kanalNummer);
            // Opening the connection happens outside the try, so a missing or failed connection
            // throws instead of returning false.
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                NpgsqlCommand _Befehl = new NpgsqlCommand("SELECT zeitpunkt, wert FROM " + _str_Tabelle +
                    " WHERE wert IS NOT NULL AND fehlercode <> ALL(@ereignisse) ORDER BY zeitpunkt DESC LIMIT 1", _Verbindung);
                // The long array is sent as one bigint[] parameter, and <> ALL is true only when
                // fehlercode differs from every element.
                _Befehl.Parameters.AddWithValue("ereignisse", priv_i64_EreignisCodes);
                try
                {
                    using (NpgsqlDataReader _Leser = _Befehl.ExecuteReader())
                    {
                        if (!_Leser.Read())
                            return false;
                        zeitpunkt = _Leser.GetDateTime(0);
                        // The WHERE clause excludes null values, so GetDouble never meets a null
                        // here.
                        wert = _Leser.GetDouble(1);
                        return true;
                    }
                }
                catch (PostgresException Error) when (Error.SqlState == "42P01")
                {
                    // Tabelle fehlt: der Kanal hat noch keinen Wert.
                    return false;
                }
            }
        }

        /// <summary>
        /// Each call appends a new row holding the BinaryFormatter bytes of the whole Kanal, and
        /// older rows are kept. SerienNummer.Value throws if the channel has no serial number.
        /// </summary>
        public void KanalKonfigurationSpeichern(Kanal kanal, DateTime zeitpunkt)
        {
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                NpgsqlCommand _Befehl = new NpgsqlCommand("INSERT INTO kanalkonfigurationen (seriennummer, kanalnummer, zeitpunkt, kanal) VALUES (@sn, @kn, @zp, @kanal)", _Verbindung);
                _Befehl.Parameters.AddWithValue("sn", kanal.SerienNummer.Value);
                _Befehl.Parameters.AddWithValue("kn", kanal.KanalNummer);
                _Befehl.Parameters.AddWithValue("zp", zeitpunkt);
                _Befehl.Parameters.AddWithValue("kanal", Serialisierung.ByteArray.AusObjektErzeugen(kanal));
                _Befehl.ExecuteNonQuery();
            }
        }

        public Kanal LetzteKanalKonfigurationLesen(decimal serienNummer, short kanalNummer)
        {
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                // id breaks ties between rows with the same zeitpunkt, so the last row inserted
                // wins.
                NpgsqlCommand _Befehl = new NpgsqlCommand("SELECT kanal FROM kanalkonfigurationen WHERE seriennummer = @sn AND kanalnummer = @kn ORDER BY zeitpunkt DESC, id DESC LIMIT 1", _Verbindung);
                _Befehl.Parameters.AddWithValue("sn", serienNummer);
                _Befehl.Parameters.AddWithValue("kn", kanalNummer);
                byte[] _Daten = _Befehl.ExecuteScalar() as byte[];
                // Returns null when no row exists, and also when the stored bytes deserialize to a
                // type other than Kanal.
                return _Daten == null ? null : Serialisierung.ByteArray.InObjektWandeln(_Daten) as Kanal;
            }
        }

        /// <summary>
        /// Appends one row per call, and each nullable property without a value is written as NULL.
        /// </summary>
        public void ModulEigenschaftenSpeichern(Kanal kanal, DateTime zeitpunkt)
        {
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                NpgsqlCommand _Befehl = new NpgsqlCommand("INSERT INTO moduleigenschaften (seriennummer, kanalnummer, zeitpunkt, alarmminwert, alarmmaxwert, alarmverzoegerung, " +
                    "anzeigebereichminwert, anzeigebereichmaxwert, messbereichminwert, messbereichmaxwert, anzeigeeinheit, anzeigemessart, messeinheit, messmessart) " +
                    "VALUES (@sn, @kn, @zp, @amin, @amax, @avz, @abmin, @abmax, @mbmin, @mbmax, @ae, @am, @me, @mm)", _Verbindung);
                _Befehl.Parameters.AddWithValue("sn", kanal.SerienNummer.Value);
                _Befehl.Parameters.AddWithValue("kn", kanal.KanalNummer);
                _Befehl.Parameters.AddWithValue("zp", zeitpunkt);
                // Casting to object boxes a nullable without a value as null, which the ?? then
                // turns into DBNull.Value, the form Npgsql uses for SQL NULL.
                _Befehl.Parameters.AddWithValue("amin", (object)kanal.AlarmMinWert ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("amax", (object)kanal.AlarmMaxWert ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("avz", (object)kanal.AlarmVerzögerung ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("abmin", (object)kanal.AnzeigeBereichMinWert ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("abmax", (object)kanal.AnzeigeBereichMaxWert ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("mbmin", (object)kanal.MessBereichMinWert ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("mbmax", (object)kanal.MessBereichMaxWert ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("ae", (object)kanal.AnzeigeEinheit ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("am", (object)kanal.AnzeigeMessart ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("me", (object)kanal.MessEinheit ?? DBNull.Value);
                _Befehl.Parameters.AddWithValue("mm", (object)kanal.MessMessart ?? DBNull.Value);
                _Befehl.ExecuteNonQuery();
            }
        }

        /// <summary>Benutzer und Passwort sind nur Angaben des Aufrufers und entscheiden nichts.</summary>
        public int LetzteSchaltModulKonfigurationLesen(string benutzer, string passwort, string macAdresse, decimal serienNummer, out DateTime zeitpunkt, out string xml)
        {
            // Returns -1, with MinValue and null in the outs, when no configuration exists for
            // this MAC and serial number, and otherwise returns the row id.
            zeitpunkt = DateTime.MinValue;
            xml = null;
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                NpgsqlCommand _Befehl = new NpgsqlCommand("SELECT id, zeitpunkt, xml FROM schaltmodulkonfigurationen WHERE mac = @mac AND seriennummer = @sn " +
                    "ORDER BY zeitpunkt DESC, id DESC LIMIT 1", _Verbindung);
                // A null MAC is matched as the empty string, the same substitution
                // SchaltModulKonfigurationSpeichern makes when storing, so a configuration saved
                // without a MAC is found again.
                _Befehl.Parameters.AddWithValue("mac", macAdresse ?? string.Empty);
                _Befehl.Parameters.AddWithValue("sn", serienNummer);
                using (NpgsqlDataReader _Leser = _Befehl.ExecuteReader())
                {
                    if (!_Leser.Read())
                        return -1;
                    zeitpunkt = _Leser.GetDateTime(1);
                    xml = _Leser.IsDBNull(2) ? null : _Leser.GetString(2);
                    return (int)_Leser.GetInt64(0);
                }
            }
        }

        /// <summary>Benutzer und Passwort sind nur Angaben des Aufrufers und entscheiden nichts.</summary>
        public void SchaltModulKonfigurationSpeichern(string benutzer, string passwort, string macAdresse, decimal serienNummer, DateTime zeitpunkt, string xml)
        {
            // Always inserts a new row, so earlier configurations stay, and the reader picks the
            // newest by zeitpunkt and id.
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                NpgsqlCommand _Befehl = new NpgsqlCommand("INSERT INTO schaltmodulkonfigurationen (mac, seriennummer, zeitpunkt, xml) VALUES (@mac, @sn, @zp, @xml)", _Verbindung);
                _Befehl.Parameters.AddWithValue("mac", macAdresse ?? string.Empty);
                _Befehl.Parameters.AddWithValue("sn", serienNummer);
                _Befehl.Parameters.AddWithValue("zp", zeitpunkt);
                _Befehl.Parameters.AddWithValue("xml", (object)xml ?? DBNull.Value);
                _Befehl.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies the string under the lock and opens the connection outside it, so a slow connect
        /// never blocks other threads' access to the cache. The caller owns the returned open
        /// connection and disposes it, which with Npgsql pooling returns it to the pool.
        /// </summary>
        private NpgsqlConnection priv_VerbindungÖffnen()
        {
            string _str_VerbindungsText;
            lock (priv_obj_Lock)
                _str_VerbindungsText = priv_str_VerbindungsText;
            if (_str_VerbindungsText == null)
                throw new InvalidOperationException("Keine Datenbankverbindung hergestellt.");
            NpgsqlConnection _Verbindung = new NpgsqlConnection(_str_VerbindungsText);
            _Verbindung.Open();
            return _Verbindung;
        }

        private void priv_MesswertSchreiben(string in_str_Tabelle, long in_i64_FehlerCode, long in_i64_StatusCode, DateTime in_dtm_Zeitpunkt, double? in_dbl_Wert, string in_str_MACAdresse)
        {
            // The table is ensured first because the INSERT names it directly and would fail for a
            // channel that has never been written.
            priv_WerteTabelleSicherstellen(in_str_Tabelle);
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                NpgsqlCommand _Befehl = new NpgsqlCommand("INSERT INTO " + in_str_Tabelle + " (zeitpunkt, fehlercode, statuscode, wert, mac) VALUES (@zp, @fc, @sc, @wert, @mac)", _Verbindung);
                _Befehl.Parameters.AddWithValue("zp", in_dtm_Zeitpunkt);
                _Befehl.Parameters.AddWithValue("fc", in_i64_FehlerCode);
                _Befehl.Parameters.AddWithValue("sc", in_i64_StatusCode);
                // The type is given explicitly because a DBNull value alone carries no type for
                // Npgsql to infer.
                _Befehl.Parameters.Add(new NpgsqlParameter("wert", NpgsqlTypes.NpgsqlDbType.Double) { Value = (object)in_dbl_Wert ?? DBNull.Value });
                _Befehl.Parameters.AddWithValue("mac", (object)in_str_MACAdresse ?? DBNull.Value);
                _Befehl.ExecuteNonQuery();
            }
        }

        /// <summary>Legt die Wertetabelle an, falls sie in dieser Sitzung noch nicht angelegt wurde.</summary>
        private void priv_WerteTabelleSicherstellen(string in_str_Tabelle)
        {
            // The lock covers only the cache lookup and the final Add, and the CREATE runs
            // unlocked, so two threads may both issue it. IF NOT EXISTS makes a repeat for an
            // already existing table a no-op.
            lock (priv_obj_Lock)
                if (priv_AngelegteTabellen.Contains(in_str_Tabelle))
                    return;
            using (NpgsqlConnection _Verbindung = priv_VerbindungÖffnen())
            {
                // The index on zeitpunkt serves the newest-first query in LetztenMesswertLesen,
                // and its name is the table name with _zeitpunkt appended.
                new NpgsqlCommand("CREATE TABLE IF NOT EXISTS " + in_str_Tabelle +
                    " (zeitpunkt timestamp NOT NULL, fehlercode bigint NOT NULL, statuscode bigint NOT NULL, wert double precision NULL, mac text);" +
                    "CREATE INDEX IF NOT EXISTS " + in_str_Tabelle + "_zeitpunkt ON " + in_str_Tabelle + " (zeitpunkt)", _Verbindung).ExecuteNonQuery();
            }
            // The name is added only after the statement succeeded, so a failed CREATE is tried
            // again on the next write.
            lock (priv_obj_Lock)
                priv_AngelegteTabellen.Add(in_str_Tabelle);
        }

        /// <summary>Tabellenname aus den typisierten Werten: nur Ziffern, nie Text des Aufrufers.</summary>
        private static string priv_str_KanalTabelle(decimal in_dec_SerienNummer, short in_i16_KanalNummer)
        {
            // Rejects negative or fractional serial numbers and negative channel numbers, so the
            // name holds only digits. For example, serial 1234 and channel 3 give kanal_1234_3.
            if (in_dec_SerienNummer < 0 || in_dec_SerienNummer != decimal.Truncate(in_dec_SerienNummer) || in_i16_KanalNummer < 0)
                throw new ArgumentOutOfRangeException("in_dec_SerienNummer", "Seriennummer und Kanalnummer müssen ganze Zahlen ab 0 sein.");
            // The format "0" on a whole decimal writes all its digits with no decimal point or
            // group separator.
            return "kanal_" + in_dec_SerienNummer.ToString("0", CultureInfo.InvariantCulture) + "_" + in_i16_KanalNummer.ToString(CultureInfo.InvariantCulture);
        }

        private static string priv_str_KanalTabelle(Guid in_Guid)
        {
            // Format N writes the 32 hex digits without hyphens, giving vkanal_ followed by 32
            // characters.
            return "vkanal_" + in_Guid.ToString("N");
        }

        private static byte[] priv_byte_PasswortHash(byte[] in_byte_Salz, string in_str_Passwort)
        {
            // A null password counts as the empty password, so it hashes like an empty string.
            byte[] _Passwort = Encoding.UTF8.GetBytes(in_str_Passwort ?? string.Empty);
            // The hash input is the salt followed by the UTF-8 password. For example, a 16-byte
            // salt and the password abc give 19 bytes, which SHA-256 hashes to 32 bytes.
            byte[] _Daten = new byte[in_byte_Salz.Length + _Passwort.Length];
            Buffer.BlockCopy(in_byte_Salz, 0, _Daten, 0, in_byte_Salz.Length);
            Buffer.BlockCopy(_Passwort, 0, _Daten, in_byte_Salz.Length, _Passwort.Length);
            using (SHA256 _Sha = SHA256.Create())
                return _Sha.ComputeHash(_Daten);
        }

        private static bool priv_b_GleicheBytes(byte[] in_byte_A, byte[] in_byte_B)
        {
            // Arrays of different lengths never match, which includes a stored hash of unexpected
            // size. Otherwise the method returns false at the first differing byte.
            if (in_byte_A.Length != in_byte_B.Length)
                return false;
            for (int i = 0; i < in_byte_A.Length; i++)
                if (in_byte_A[i] != in_byte_B[i])
                    return false;
            return true;
        }
    }
}
