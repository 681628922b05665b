using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Serialisierung
{
    /// <summary>
    /// Wandelt einen Objektgraphen aus serialisierbaren Typen in Bytes und zurück, für das
    /// Netzwerk und für Dateien.
    /// </summary>
    public static class ByteArray
    {
        public static byte[] AusObjektErzeugen(object in_Objekt)
        {
            using (MemoryStream Strom = new MemoryStream())
            {
                new BinaryFormatter().Serialize(Strom, in_Objekt);
                return Strom.ToArray();
            }
        }

        public static object InObjektWandeln(byte[] in_Daten)
        {
            using (MemoryStream Strom = new MemoryStream(in_Daten))
            {
                return new BinaryFormatter().Deserialize(Strom);
            }
        }

        public static void InDateiSchreiben(string in_str_Pfad, object in_Objekt)
        {
            File.WriteAllBytes(in_str_Pfad, AusObjektErzeugen(in_Objekt));
        }

        /// <summary>Das Objekt aus der Datei, oder null, wenn sie fehlt oder nicht lesbar ist.</summary>
        public static object AusDateiLaden(string in_str_Pfad)
        {
            try
            {
                return InObjektWandeln(File.ReadAllBytes(in_str_Pfad));
            }
            catch
            {
                return null;
            }
        }
    }
}
