using System;
using System.Threading;
using SNTP;
using Xunit;

namespace netLog.Tests
{
    /// <summary>SNTP-Client gegen chrony auf 127.0.0.1:123 (stubs/chrony.conf).</summary>
    public class SntpTests
    {
        [Fact]
        public void Zeit_kommt_vom_ersten_Server_der_antwortet()
        {
            Client _Client = new Client();
            _Client.ServerZurListeHinzufügen("127.0.0.2");          // dort antwortet niemand
            _Client.ServerZurListeHinzufügen("127.0.0.1");
            SynchronisierteUhrzeitEventArgs _Ergebnis = null;
            // The event may be raised on another thread, so the test waits on this handle for at
            // most 10 seconds.
            ManualResetEvent _Eingegangen = new ManualResetEvent(false);
            _Client.evh_SynchronisierteUhrzeitEingegangen += delegate(object s, SynchronisierteUhrzeitEventArgs e) { _Ergebnis = e; _Eingegangen.Set(); };

            _Client.ServerAbfragen();

            Assert.True(_Eingegangen.WaitOne(10000), "keine Antwort von chrony auf 127.0.0.1");
            Assert.Equal("127.0.0.1", _Ergebnis.ServerAdresse);
            Assert.Equal("127.0.0.1", _Client.LetzterServer);
            // Both ends read the same clock, so the offset stays under one second.
            Assert.True(Math.Abs(_Ergebnis.Abweichung.TotalSeconds) < 1);     // dieselbe Uhr
            Assert.True(Math.Abs((_Ergebnis.ServerZeitInUTC - DateTime.UtcNow).TotalSeconds) < 5);
            // Jetzt must equal the local UTC time plus the measured offset, within one second.
            Assert.True(Math.Abs((_Client.Jetzt - DateTime.UtcNow - _Ergebnis.Abweichung).TotalSeconds) < 1);
        }
    }
}
