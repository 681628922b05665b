using System.Resources;

// Die Texte im Hauptassembly sind englisch; en-GB und de-DE liegen als Satelliten daneben.
[assembly: NeutralResourcesLanguage("en")]
