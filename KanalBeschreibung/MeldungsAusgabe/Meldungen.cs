/*
 * Event-argument types for messages to the user form one inheritance chain. The base class stamps
 * the UTC time, the kind and the interface name, the parameter level adds an object array, and
 * StatusEventArgs and MeldungenEventArgs each add one long code. Every value is set once in a
 * constructor and is only read through properties afterwards. All are marked Serializable, but
 * BinaryFormatter can handle them only if the parameter objects are serializable as well.
 */
using System;

namespace MeldungsAusgabe
{
    /// <summary>Art einer Meldung an den Benutzer.</summary>
    public enum ArtDerMeldung
    {
        Warnung,
        StatusInfo,
        Fehler
    }

    /// <summary>Zeitpunkt (UTC), Art und Schnittstelle einer Meldung.</summary>
    [Serializable]
    public class MeldungenBaseEventArgs : EventArgs
    {
        private DateTime priv_ZeitpunktDerMeldung;
        private ArtDerMeldung priv_ArtDerMeldung;
        private string priv_str_SchnittstellenName;

        public MeldungenBaseEventArgs(ArtDerMeldung in_ArtDerMeldung, string in_SchnittstellenName)
        {
            // The time is taken when the object is built, not when a handler reads it, and it is
            // in UTC, so showing it in local time needs a conversion.
            priv_ZeitpunktDerMeldung = DateTime.UtcNow;
            priv_ArtDerMeldung = in_ArtDerMeldung;
            priv_str_SchnittstellenName = in_SchnittstellenName;
        }

        public DateTime ZeitpunktDerMeldung { get { return priv_ZeitpunktDerMeldung; } }
        public ArtDerMeldung ArtDerMeldung { get { return priv_ArtDerMeldung; } }
        public string SchnittstellenName { get { return priv_str_SchnittstellenName; } }
    }

    /// <summary>Meldung mit Parametern; Element 0 ist meist der betroffene Kanal.</summary>
    [Serializable]
    public class MeldungenParameterEventArgs : MeldungenBaseEventArgs
    {
        private object[] priv_Parameter;

        public MeldungenParameterEventArgs(object[] in_Parameter, ArtDerMeldung in_ArtDerMeldung, string in_SchnittstellenName)
            : base(in_ArtDerMeldung, in_SchnittstellenName)
        {
            // The array is kept by reference, not copied, so changing its elements after the event
            // is raised changes what handlers read.
            priv_Parameter = in_Parameter;
        }

        public object[] Parameter { get { return priv_Parameter; } }
    }

    /// <summary>Statusänderung eines Kanals oder einer Schnittstelle.</summary>
    [Serializable]
    public class StatusEventArgs : MeldungenParameterEventArgs
    {
        /// <summary>
        /// StatusCode and MeldungsCode are plain longs, and nothing here checks them against a list
        /// of codes.
        /// </summary>
        private long priv_i64_StatusCode;

        public StatusEventArgs(long in_StatusCode, object[] in_Parameter, ArtDerMeldung in_ArtDerMeldung, string in_SchnittstellenName)
            : base(in_Parameter, in_ArtDerMeldung, in_SchnittstellenName)
        {
            priv_i64_StatusCode = in_StatusCode;
        }

        public long StatusCode { get { return priv_i64_StatusCode; } }
    }

    /// <summary>Warnung oder Fehler eines Kanals.</summary>
    [Serializable]
    public class MeldungenEventArgs : MeldungenParameterEventArgs
    {
        private long priv_i64_MeldungsCode;

        public MeldungenEventArgs(long in_MeldungsCode, object[] in_Parameter, ArtDerMeldung in_ArtDerMeldung, string in_SchnittstellenName)
            : base(in_Parameter, in_ArtDerMeldung, in_SchnittstellenName)
        {
            priv_i64_MeldungsCode = in_MeldungsCode;
        }

        public long MeldungsCode { get { return priv_i64_MeldungsCode; } }
    }
}
