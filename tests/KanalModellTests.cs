/*
 * Checks the channel model in memory: lookups on an interface, how a channel keeps values and
 * change flags per value type, its cycle timer, the idle cursor that walks each channel's value
 * types, the round trip of switch outputs with a limit function, virtual channels compiled from an
 * expression, and a computer surviving byte-array serialization. Several tests build their objects
 * through SchnittstelleMitKanal, so the channel with serial 1005 and number 2 is the one their
 * lookups and cursor assertions expect. FalscheDatenbank feeds the limit function without a real
 * database.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DatenbankVerbindungShared;
using KanalBeschreibung.KanalBeschreibung;
using SchaltFunktionShared;
using WerteTypen;
using Xunit;

namespace netLog.Tests
{
    public class KanalModellTests
    {
        /// <summary>
        /// Builds an interface with one measuring module holding a single channel, and one switch
        /// module with two outputs; the channel is handed out so tests can check that lookups
        /// return this very instance.
        /// </summary>
        private static Schnittstelle SchnittstelleMitKanal(out Kanal kanal)
        {
            Schnittstelle s = new Schnittstelle("COM3");
            Modul m = new Modul(1005m, "Modul 1005");
            kanal = new Kanal(1005m, 2, "1005", "Temperatur");
            m.Kanäle.Add(kanal);
            s.Module.Add(m);
            s.SchaltModule.Add(new SchaltModul(2001m, "Relais", 2));
            return s;
        }

        [Fact]
        public void Suchen_LiefertDasLebendeObjektOderNull()
        {
            Kanal kanal;
            Schnittstelle s = SchnittstelleMitKanal(out kanal);

            // Assert.Same rather than Equal: the lookup returns the stored object itself, so
            // values set on the result reach the interface; a matching serial with another channel
            // number, or another serial, both give null.
            Assert.Same(kanal, s.KanalSuchen(1005m, 2));
            Assert.Null(s.KanalSuchen(1005m, 3));
            Assert.Null(s.KanalSuchen(1006m, 2));
            Assert.Same(s.SchaltModule[0], s.SchaltModulSuchen(2001m));
            // The switch-module lookup searches only SchaltModule, so a serial that exists as a
            // measuring module still yields null.
            Assert.Null(s.SchaltModulSuchen(1005m));
        }

        [Fact]
        public void WertSetzen_SpeichertJedenWertetypUndDieÄnderungsmerkerBleibenBeimLesen()
        {
            Kanal k = new Kanal(1005m, 2, "1005", "Temperatur");
            DateTime t = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);

            // Each value type lands in its own property; the value travels as object, so a long, a
            // double and an int are passed in the form they are stored.
            k.WertSetzen(WerteTyp.AusführungsStatusCode, t, 7L, 0L, true);
            k.WertSetzen(WerteTyp.AnalogerMesswert, t, 21.5, 0L, true);
            k.WertSetzen(WerteTyp.AlarmMinWert, t, 3.25, 0L, true);
            k.WertSetzen(WerteTyp.MessEinheit, t, 4, 0L, true);
            Assert.Equal(21.5, k.Messwert);
            Assert.Equal(t, k.MesswertZeitpunkt);
            Assert.Equal(3.25, k.AlarmMinWert);
            Assert.Equal(4, k.MessEinheit);
            Assert.Equal(7L, k.StatusCode);
            // weder Lesen noch WertSetzen anderer Typen setzen den Statusmerker zurück
            Assert.True(k.StatusCodeHatSichGeändert);
            Assert.True(k.StatusCodeHatSichGeändert);
            // Writing the same status code 7 again clears the flag, so the flag compares with the
            // previous value of that type rather than staying set until read.
            k.WertSetzen(WerteTyp.AusführungsStatusCode, t, 7L, 0L, true);
            Assert.False(k.StatusCodeHatSichGeändert);

            // A null value with error code 42 empties Messwert and stores the error per value
            // type; the flag for AlarmMinWert stays false because this call touched only the
            // measured value's error code.
            k.WertSetzen(WerteTyp.AnalogerMesswert, t, null, 42L, true);
            Assert.Null(k.Messwert);
            Assert.Equal(42L, k.FehlerCode(WerteTyp.AnalogerMesswert));
            Assert.True(k.FehlerCodeGeändert(WerteTyp.AnalogerMesswert));
            Assert.True(k.FehlerCodeGeändert(WerteTyp.AnalogerMesswert));
            Assert.False(k.FehlerCodeGeändert(WerteTyp.AlarmMinWert));
            // Repeating the same error code turns the flag off, the same rule as for the status
            // code above.
            k.WertSetzen(WerteTyp.AnalogerMesswert, t, null, 42L, true);
            Assert.False(k.FehlerCodeGeändert(WerteTyp.AnalogerMesswert));
        }

        [Fact]
        public void ZyklusZeit_LäuftAbUndZurücksetzenLiefertDenAbstand()
        {
            Kanal k = new Kanal(1005m, 2, "1005", "Temperatur");
            // A fresh channel counts as expired even with a one-hour cycle, since its timer was
            // never reset; the first reset therefore returns TimeSpan.Zero instead of a distance.
            k.ZyklusZeit = TimeSpan.FromHours(1);

            Assert.True(k.ZyklusZeitAbgelaufen);
            Assert.Equal(TimeSpan.Zero, k.ZyklusZeitTimerZurücksetzen());
            Assert.False(k.ZyklusZeitAbgelaufen);
            Thread.Sleep(60);
            // The cycle time is compared when ZyklusZeitAbgelaufen is read, so shortening it after
            // the 60 ms sleep makes the timer expired at once; the reset then reports at least 50
            // ms, and lengthening the cycle back to an hour makes the same timer unexpired.
            k.ZyklusZeit = TimeSpan.FromMilliseconds(50);
            Assert.True(k.ZyklusZeitAbgelaufen);
            Assert.True(k.ZyklusZeitTimerZurücksetzen() >= TimeSpan.FromMilliseconds(50));
            k.ZyklusZeit = TimeSpan.FromHours(1);
            Assert.False(k.ZyklusZeitAbgelaufen);
        }

        [Fact]
        public void IdleCursor_DurchläuftKenndatenJedesKanalsUndDannEinenSuchlauf()
        {
            Kanal kanal;
            Schnittstelle s = SchnittstelleMitKanal(out kanal);
            // An empty module at index 0 has to be skipped: every cursor step below lands on
            // module index 1, the one with the channel.
            s.Module.Insert(0, new Modul(1000m, "leer"));
            decimal? sn; short? kn; WerteTyp? typ; int mi, ki;

            HashSet<WerteTyp> typen = new HashSet<WerteTyp>();
            // Eleven calls hit the same channel with eleven distinct value types, so the cursor
            // runs through all of one channel's types before moving on.
            for (int i = 0; i < 11; i++)
            {
                Assert.True(s.IdleSerienNummerUndKanalZahlBestimmen(out sn, out kn, out typ, out mi, out ki));
                Assert.Same(kanal, s.Module[mi].Kanäle[ki]);
                Assert.Equal(1005m, sn);
                Assert.Equal((short)2, kn);
                typen.Add(typ.Value);
            }
            Assert.Equal(11, typen.Count);
            // After the last type the cursor yields one search pass, marked by module index -1,
            // serial 0 and channel number -1, still with a value type and a true result.
            Assert.True(s.IdleSerienNummerUndKanalZahlBestimmen(out sn, out kn, out typ, out mi, out ki));
            Assert.Equal(-1, mi);
            Assert.Equal(0m, sn);
            Assert.Equal((short)-1, kn);
            Assert.True(typ.HasValue);
            // The next call wraps around to the first module with channels, index 1 here because
            // index 0 is empty.
            Assert.True(s.IdleSerienNummerUndKanalZahlBestimmen(out sn, out kn, out typ, out mi, out ki));
            Assert.Equal(1, mi);

            // With everything deleted the call still returns true but reports channel index -1, so
            // the return value alone does not show that a channel was found.
            s.AllesLöschen();
            Assert.True(s.IdleSerienNummerUndKanalZahlBestimmen(out sn, out kn, out typ, out mi, out ki));
            Assert.Equal(-1, ki);
        }

        [Fact]
        public void SchaltAusgänge_XmlMitFunktionZurückUndFunktionFolgtDemGrenzwert()
        {
            SchaltModul original = new SchaltModul(2001m, "Relais", 2);
            // Only output 1 gets a function; output 0 stays empty, so the round trip must keep a
            // missing assignment as null.
            original.SchaltAusgänge[1].ZugewieseneSchaltFunktion = new GrenzwertSchaltFunktion(1005m, 2, 10.5);

            // Created with zero outputs: the two outputs after loading come from the serialized
            // text alone, so deserializing rebuilds the list.
            SchaltModul geladen = new SchaltModul(2001m, "Relais", 0);
            geladen.SchaltAusgängeDeSerialisieren(original.SchaltAusgängeSerialisieren);

            Assert.Equal(2, geladen.SchaltAusgänge.Count);
            Assert.Null(geladen.SchaltAusgänge[0].ZugewieseneSchaltFunktion);
            GrenzwertSchaltFunktion f = Assert.IsType<GrenzwertSchaltFunktion>(geladen.SchaltAusgänge[1].ZugewieseneSchaltFunktion);
            Assert.Equal(1005m, f.SerienNummer);
            Assert.Equal((short)2, f.KanalNummer);
            Assert.Equal(10.5, f.Grenzwert);

            // FalscheDatenbank answers only for serial 1005, channel 2, the channel the function
            // follows; any other database call throws.
            FalscheDatenbank db = new FalscheDatenbank();
            f.DatenbankVerbindung = db;
            double ausgang;
            // 12 is above the limit 10.5, so the output is 1 and the state counts as changed;
            // evaluating again with the same value keeps 1 and the change flag turns false.
            db.Wert = 12;
            f.FunktionAuswerten(out ausgang);
            Assert.Equal(1d, ausgang);
            Assert.True(f.KanalZustandHatSichGeändert());
            f.FunktionAuswerten(out ausgang);
            Assert.False(f.KanalZustandHatSichGeändert());
            // A missing reading keeps the last output, 1, instead of switching off; only 9, below
            // 10.5, switches to 0 and sets the change flag again.
            db.Wert = null;
            f.FunktionAuswerten(out ausgang);
            Assert.Equal(1d, ausgang);
            db.Wert = 9;
            f.FunktionAuswerten(out ausgang);
            Assert.Equal(0d, ausgang);
            Assert.True(f.KanalZustandHatSichGeändert());
        }

        /// <summary>
        /// The event carries its data in the sender as an object array of time, computed value and
        /// GUID, so the handler casts sender; the returned list fills each time the event fires.
        /// </summary>
        private static List<object[]> Abonnieren(VirtuellerKanal vk)
        {
            List<object[]> meldungen = new List<object[]>();
            vk.evh_BerechneterWertHatSichGeändert += (sender, e) => meldungen.Add((object[])sender);
            return meldungen;
        }

        [Fact]
        public void VirtuellerKanal_RechnetAusDemGespeistenKanalUndMeldetNurWerte()
        {
            // Guid.Empty as identifier makes the constructor assign a fresh GUID, which the next
            // assertion checks.
            VirtuellerKanal vk = new VirtuellerKanal("Virtueller Kanal 1", Guid.Empty, new decimal(1, -1, 0, false, 0), 1);
            Assert.NotEqual(Guid.Empty, vk.GUID);
            // The channel is registered through a separate instance; updates are matched by serial
            // and channel number, so the later instance lebend with the same pair is used while
            // channel 3 is ignored.
            vk.ZuÜberwachendenKanalHinzufügen(new Kanal(1005m, 2, "1005", "Temperatur"));
            // Compilation is released before each Kompilieren here; index [0] of
            // priv_ListeAllerKanäle is the only monitored channel, 1005/2.
            vk.KompilationFreigeben();
            vk.Kompilieren("priv_ListeAllerKanäle[0].Messwert * 2;");
            Assert.Null(vk.KompilierFehler);
            List<object[]> meldungen = Abonnieren(vk);

            Kanal lebend = new Kanal(1005m, 2, "1005", "Temperatur");
            lebend.WertSetzen(WerteTyp.AnalogerMesswert, DateTime.UtcNow, 21, 0, true);
            vk.ZuÜberwachendeKanäleUpdaten(new Kanal(1005m, 3, "1005", "Temperatur"));
            Assert.Empty(meldungen);
            // Measured 21 times 2 gives 42, reported once with a DateTime at index 0 and the
            // virtual channel's GUID at index 2.
            vk.ZuÜberwachendeKanäleUpdaten(lebend);
            Assert.Single(meldungen);
            Assert.IsType<DateTime>(meldungen[0][0]);
            Assert.Equal(42.0, meldungen[0][1] as double?);
            Assert.Equal(vk.GUID, (Guid)meldungen[0][2]);

            // An error with a null value produces no new message and leaves BerechneterWert null,
            // so only numbers are reported.
            lebend.WertSetzen(WerteTyp.AnalogerMesswert, DateTime.UtcNow, null, 5, true);
            vk.ZuÜberwachendeKanäleUpdaten(lebend);
            Assert.Single(meldungen);
            Assert.Null(vk.BerechneterWert);

            // A broken expression does not throw; the error is left in KompilierFehler.
            vk.KompilationFreigeben();
            vk.Kompilieren("gibtEsNicht;");
            Assert.NotNull(vk.KompilierFehler);
        }

        [Fact]
        public void Computer_MitAbonniertemVirtuellemKanal_ÜberstehtDieSerialisierung()
        {
            Kanal kanal;
            Computer c = new Computer(IPAddress.Loopback, "00:11:22:33:44:55");
            c.Schnittstellen.Add(SchnittstelleMitKanal(out kanal));
            c.IPAdresseDerDatenbank = IPAddress.Parse("10.0.0.5");
            c.PortNummerDerDatenbank = 5433;
            VirtuellerKanal vk = new VirtuellerKanal("V", Guid.NewGuid(), 1m, 1);
            vk.ZuÜberwachendenKanalHinzufügen(kanal);
            vk.KompilationFreigeben();
            vk.Kompilieren("priv_ListeAllerKanäle[0].Messwert + 1;");
            c.VirtuellenKanalHinzufügen(vk);
            // Subscribing before serializing tests the round trip with a handler attached; the
            // loaded copy is subscribed afresh below.
            Abonnieren(vk);

            Computer geladen = (Computer)Serialisierung.ByteArray.InObjektWandeln(Serialisierung.ByteArray.AusObjektErzeugen(c));
            // ReInit is called on the loaded computer before any use of its channels.
            geladen.ReInit();

            Assert.Equal("00:11:22:33:44:55", geladen.MACAdresse);
            Assert.Equal(IPAddress.Parse("10.0.0.5"), geladen.IPAdresseDerDatenbank);
            Assert.Equal(5433, geladen.PortNummerDerDatenbank);
            VirtuellerKanal vkGeladen = geladen.VirtuelleKanäle[0];
            Assert.Equal(vk.GUID, vkGeladen.GUID);
            List<object[]> meldungen = Abonnieren(vkGeladen);
            Kanal kanalGeladen = geladen.Schnittstellen[0].KanalSuchen(1005m, 2);
            kanalGeladen.WertSetzen(WerteTyp.AnalogerMesswert, DateTime.UtcNow, 4, 0, true);
            // Loaded value 4 plus 1 gives 5, so the loaded virtual channel still has its compiled
            // expression and its monitored channel.
            vkGeladen.ZuÜberwachendeKanäleUpdaten(kanalGeladen);
            Assert.Equal(5.0, meldungen[0][1] as double?);

            // AllesLöschen removes the interfaces but keeps the virtual channels.
            geladen.AllesLöschen();
            Assert.Equal(0, geladen.Schnittstellenzahl);
            Assert.Single(geladen.VirtuelleKanäle);
        }

        /// <summary>Liefert nur LetztenMesswertLesen; alles andere wird nicht gebraucht.</summary>
        private class FalscheDatenbank : iDatenbankVerbindung
        {
            /// <summary>
            /// The value served for channel 1005/2; null stands for a missing reading.
            /// </summary>
            public double? Wert;

            /// <summary>
            /// Returns true only when a value is present, so a missing reading shows both in the
            /// result and as a null value.
            /// </summary>
            public bool LetztenMesswertLesen(decimal serienNummer, short kanalNummer, out DateTime zeitpunkt, out double? wert)
            {
                zeitpunkt = DateTime.UtcNow;
                // nur der Kanal, dem die Funktion folgt, hat einen Wert
                wert = serienNummer == 1005m && kanalNummer == 2 ? Wert : null;
                return wert.HasValue;
            }

            /// <summary>
            /// Every other member throws NotSupportedException, so an unexpected database call
            /// during evaluation fails the test.
            /// </summary>
            public string DatenbankVerbindungsName() { throw new NotSupportedException(); }
            public DatenBankStatus VerbindungHerstellen(IPAddress ipAdresse, int portNummer) { throw new NotSupportedException(); }
            public long AuthentifizierungPrüfen(string b, string p, out bool r1, out bool r2, out bool r3) { throw new NotSupportedException(); }
            public string[] BenutzerAuflisten() { throw new NotSupportedException(); }
            public bool BenutzerRechteLesen(string b, out bool r1, out bool r2, out bool r3) { throw new NotSupportedException(); }
            public void BenutzerSpeichern(string b, string p, bool r1, bool r2, bool r3) { throw new NotSupportedException(); }
            public void BenutzerLöschen(string b) { throw new NotSupportedException(); }
            public void KanalTabelleAnlegen(decimal s, short k) { throw new NotSupportedException(); }
            public void KanalTabelleAnlegen(Guid g) { throw new NotSupportedException(); }
            public void NeuenMesswertSchreiben(decimal s, short k, long f, long st, DateTime z, double? w, string m) { throw new NotSupportedException(); }
            public void NeuenMesswertSchreiben(Guid g, long f, long st, DateTime z, double? w, string m) { throw new NotSupportedException(); }
            public void NeuenZustandSchreiben(decimal s, short k, long f, long st, DateTime z) { throw new NotSupportedException(); }
            public void KanalKonfigurationSpeichern(Kanal k, DateTime z) { throw new NotSupportedException(); }
            public Kanal LetzteKanalKonfigurationLesen(decimal s, short k) { throw new NotSupportedException(); }
            public void ModulEigenschaftenSpeichern(Kanal k, DateTime z) { throw new NotSupportedException(); }
            public int LetzteSchaltModulKonfigurationLesen(string b, string p, string m, decimal s, out DateTime z, out string x) { throw new NotSupportedException(); }
            public void SchaltModulKonfigurationSpeichern(string b, string p, string m, decimal s, DateTime z, string x) { throw new NotSupportedException(); }
        }
    }
}
