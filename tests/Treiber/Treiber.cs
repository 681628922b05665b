using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace netLog.Tests
{
    /// <summary>
    /// Starts the main form as Program.Main does (without the single-instance mutex) and answers
    /// one command per line on standard input, run on the form's thread:
    ///   get &lt;pfad&gt;             value of a field, property or indexed element
    ///   set &lt;pfad&gt; &lt;wert&gt;      sets it
    ///   ruf &lt;pfad&gt; [arg ...]    calls a method and waits for it
    ///   los &lt;pfad&gt; [arg ...]    calls a method without waiting (e.g. one that shows a dialog)
    ///   formen                  the open forms: window handle, type, text
    /// A path starts at f (the main form) or F&lt;handle&gt; (an open form) and follows .Name and [i].
    /// Arguments: "-" is null, "e" is EventArgs.Empty, "keys:A,B" a KeyEventArgs, "knoten:Name" a
    /// click on the tree node of that name, else text
    /// converted to the parameter type. Each answer is one line: "= wert" or "! fehler".
    /// </summary>
    public static class Treiber
    {
        private static Form Haupt;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Haupt = new f_netLog();
            new Thread(Lesen) { IsBackground = true }.Start();
            Application.Run(Haupt);
        }

        private static void Lesen()
        {
            string Zeile;
            while ((Zeile = Console.ReadLine()) != null)
            {
                string Antwort;
                try
                {
                    string[] Teile = Zeile.Split(' ');
                    bool Warten = Teile[0] != "los";
                    Func<object> Arbeit = () => Ausführen(Teile);
                    if (Warten)
                        Antwort = "= " + Haupt.Invoke(Arbeit);
                    else
                    {
                        Haupt.BeginInvoke(Arbeit);
                        Antwort = "= ";
                    }
                }
                catch (Exception Ex)
                {
                    Exception Innen = Ex is TargetInvocationException && Ex.InnerException != null ? Ex.InnerException : Ex;
                    Antwort = "! " + Innen.GetType().Name + ": " + Innen.Message;
                }
                Console.WriteLine(Antwort.Replace("\r", "").Replace("\n", "\\n"));
            }
        }

        private static object Ausführen(string[] Teile)
        {
            switch (Teile[0])
            {
                case "formen":
                    return string.Join(";", Application.OpenForms.Cast<Form>().Select(F => F.Handle + ":" + F.GetType().FullName + ":" + F.Text));
                case "get":
                    return Wert(Teile[1]);
                case "set":
                    object Ziel;
                    MemberInfo Glied = Auflösen(Teile[1], out Ziel);
                    Type Typ = Glied is FieldInfo ? ((FieldInfo)Glied).FieldType : ((PropertyInfo)Glied).PropertyType;
                    object Neu = Umwandeln(string.Join(" ", Teile.Skip(2)), Typ);
                    if (Glied is FieldInfo) ((FieldInfo)Glied).SetValue(Ziel, Neu); else ((PropertyInfo)Glied).SetValue(Ziel, Neu, null);
                    return Neu;
                default:
                    int Punkt = Teile[1].LastIndexOf('.');
                    object Objekt = Wert(Teile[1].Substring(0, Punkt));
                    string Name = Teile[1].Substring(Punkt + 1);
                    string[] Argumente = Teile.Skip(2).ToArray();
                    MethodInfo Methode = null;
                    for (Type T = Objekt.GetType(); Methode == null; T = T.BaseType)
                        Methode = T.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(M => M.Name == Name && M.GetParameters().Length == Argumente.Length);
                    ParameterInfo[] Parameter = Methode.GetParameters();
                    return Methode.Invoke(Objekt, Argumente.Select((A, I) => Umwandeln(A, Parameter[I].ParameterType)).ToArray());
            }
        }

        private static object Umwandeln(string Text, Type Typ)
        {
            if (Text == "-") return null;
            if (Text == "e") return EventArgs.Empty;
            if (Text.StartsWith("knoten:"))
                return new TreeNodeMouseClickEventArgs(Application.OpenForms.Cast<Form>().SelectMany(F => F.Controls.Find("tv_Baum", true))
                    .Cast<TreeView>().Select(T => T.Nodes.Find(Text.Substring(7), true)).First(N => N.Length > 0)[0], MouseButtons.Left, 1, 0, 0);
            if (Text.StartsWith("keys:"))
                return new KeyEventArgs(Text.Substring(5).Split(',').Select(K => (Keys)Enum.Parse(typeof(Keys), K)).Aggregate((A, B) => A | B));
            Type Basis = Nullable.GetUnderlyingType(Typ) ?? Typ;
            if (Basis.IsEnum) return Enum.Parse(Basis, Text);
            return Convert.ChangeType(Text, Basis, CultureInfo.InvariantCulture);
        }

        private static object Wert(string Pfad)
        {
            object Ziel;
            MemberInfo Glied = Auflösen(Pfad, out Ziel);
            if (Glied == null) return Ziel;
            return Glied is FieldInfo ? ((FieldInfo)Glied).GetValue(Ziel) : ((PropertyInfo)Glied).GetValue(Ziel, null);
        }

        /// <summary>Follows the path up to its last member and returns that member with its owner.</summary>
        private static MemberInfo Auflösen(string Pfad, out object Ziel)
        {
            string[] Glieder = Pfad.Split('.');
            Ziel = Glieder[0] == "f" ? Haupt : Control.FromHandle(new IntPtr(long.Parse(Glieder[0].Substring(1))));
            MemberInfo Letztes = null;
            for (int I = 1; I < Glieder.Length; I++)
            {
                if (Letztes != null)
                    Ziel = Letztes is FieldInfo ? ((FieldInfo)Letztes).GetValue(Ziel) : ((PropertyInfo)Letztes).GetValue(Ziel, null);
                string Name = Glieder[I];
                int Index = -1;
                if (Name.EndsWith("]"))
                {
                    Index = int.Parse(Name.Substring(Name.IndexOf('[') + 1).TrimEnd(']'));
                    Name = Name.Substring(0, Name.IndexOf('['));
                }
                Letztes = Glied(Ziel.GetType(), Name);
                if (Index >= 0)
                {
                    Ziel = Letztes is FieldInfo ? ((FieldInfo)Letztes).GetValue(Ziel) : ((PropertyInfo)Letztes).GetValue(Ziel, null);
                    Ziel = ((IList)Ziel)[Index];
                    Letztes = null;
                }
            }
            return Letztes;
        }

        private static MemberInfo Glied(Type Typ, string Name)
        {
            for (Type T = Typ; T != null; T = T.BaseType)
            {
                MemberInfo[] Treffer = T.GetMember(Name, MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (Treffer.Length > 0) return Treffer[0];
            }
            throw new MissingMemberException(Typ.FullName, Name);
        }
    }
}
