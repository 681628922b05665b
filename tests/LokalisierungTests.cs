/*
 * Checks localization: setting the language switches the resource texts, error texts are found by
 * code with a fallback for unknown codes, and every satellite culture beside the tests holds every
 * neutral text and formats with two arguments.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using Xunit;
using L = Lokalisierung.Lokalisierung;

namespace netLog.Tests
{
    public class LokalisierungTests
    {
        [Theory]
        [InlineData("de-DE", "Sprache")]
        [InlineData("en-GB", "Language")]
        public void Sprache_WähltDieTexteDerKultur(string kultur, string erwartet)
        {
            // L.Sprache is static, so each case sets it before reading; the generated Resources
            // property then returns that culture's text.
            L.Sprache = new CultureInfo(kultur);
            Assert.Equal(erwartet, Lokalisierung.Properties.Resources.Labels_Sprache);
        }

        [Fact]
        public void GetText_BekannterUndUnbekannterCode()
        {
            L.Sprache = new CultureInfo("de-DE");
            Assert.Equal("Keine Messung möglich", L.FehlerMeldungen.GetText((long)L.FehlerMeldungen._enum.KeineMessungMöglich));
            // An unknown code does not throw; its number appears in the returned text.
            Assert.Contains("987654", L.FehlerMeldungen.GetText(987654));
        }

        [Fact]
        public void Sprachordner_ErgebenDeutschUndEnglish_MitAllenTexten()
        {
            // Wie das Sprachmenü: jeder Ordner mit Satellit, angezeigt als Parent.NativeName.
            string basis = System.AppDomain.CurrentDomain.BaseDirectory;
            var ordner = Directory.GetDirectories(basis)
                .Where(o => File.Exists(Path.Combine(o, "Lokalisierung.resources.dll")))
                .Select(o => new CultureInfo(Path.GetFileName(o))).ToList();
            var namen = ordner.Select(k => k.Parent.NativeName).ToList();
            Assert.Contains("Deutsch", namen);
            Assert.Contains("English", namen);

            // Jeder Satellit hat jeden Text; die Aufrufer füllen höchstens {0} und {1}.
            ResourceManager rm = Lokalisierung.Properties.Resources.ResourceManager;
            // tryParents false: a satellite missing a key gives null instead of falling back to
            // the neutral text, and the assertion names the culture and key.
            var neutral = rm.GetResourceSet(CultureInfo.InvariantCulture, true, false).Cast<DictionaryEntry>().ToList();
            foreach (CultureInfo kultur in ordner)
            {
                ResourceSet satellit = rm.GetResourceSet(kultur, true, false);
                foreach (DictionaryEntry eintrag in neutral)
                {
                    string text = satellit.GetString((string)eintrag.Key);
                    Assert.True(text != null, kultur.Name + ": " + eintrag.Key);
                    // Throws FormatException when a text uses a placeholder above {1} or has
                    // unbalanced braces.
                    string.Format(text, "x", "y");
                }
            }
        }
    }
}
