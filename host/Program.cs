// The start: does what Unity does when it opens the app: loads the scene and runs its frames. Each line on
// standard input is a button press, "Component.Method [argument]", called on the active object holding that
// component; "Escape" is the back key; "Pick <file>" names the file the image picker hands back next; "Screen" prints
// the texts on screen (the renderer's stand-in).
// The backend is found through ASKSTEVE_API_URL.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    static UIState shown = UIState.None;

    public static void Main(string[] args)
    {
        Engine.LoadLevelHandler = level => { Engine.Reset(); Scene.Load(); };
        Scene.Load();
        Settle();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            try { Press(line.Trim()); }
            catch (Exception e) { Console.WriteLine("Error: " + (e.InnerException ?? e).Message); }
            Settle();
        }
        Engine.Quit();
    }

    /// <summary>Presses a button: "Component.Method [argument]" or "Escape".</summary>
    public static void Press(string line)
    {
        if (line == "Escape") { Engine.QueueKey(KeyCode.Escape); return; }
        if (line.StartsWith("Pick ")) { ElicitIce.ImagePicker.NextPickedFile = line.Substring(5); return; }
        // "Screen": the renderer's plain stand-in, the texts on screen now by object path
        if (line == "Screen")
        {
            foreach (var c in Scene.Root.GetComponentsInChildren<Component>())
                if (c is UnityEngine.UI.Text t && t.isActiveAndEnabled && t.text.Length > 0) Console.WriteLine(Path(c.transform) + ": " + t.text);
                else if (c is UnityEngine.UI.InputField f && f.isActiveAndEnabled) Console.WriteLine(Path(c.transform) + ": " + f.text);
            return;
        }
        string[] parts = line.Split(new[] { ' ' }, 2);
        int dot = parts[0].LastIndexOf('.');
        // "Component#n.Method" presses the n-th of several on screen (category tiles, answers, list rows)
        string[] name = parts[0].Substring(0, dot).Split('#');
        Type type = typeof(Game).Assembly.GetTypes().FirstOrDefault(t => t.Name == name[0])
            ?? throw new ArgumentException("no component " + name[0]);
        var target = (name.Length > 1 ? Scene.Root.GetComponentsInChildren<Component>().Where(type.IsInstanceOfType).ElementAtOrDefault(int.Parse(name[1]) - 1)
            : UnityEngine.Object.FindObjectOfType(type)) ?? throw new ArgumentException("no active " + parts[0].Substring(0, dot));
        int count = parts.Length > 1 ? 1 : 0;
        var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == parts[0].Substring(dot + 1) && m.GetParameters().Length >= count).ToList();
        MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOptional) <= count)
            // no argument given: a lone string one is left empty, as a button's
            ?? methods.FirstOrDefault(m => count == 0 && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string))
            ?? throw new ArgumentException("no method " + parts[0]);
        object[] arguments = method.GetParameters().Select((p, i) => i < count ? Convert(parts[1], p.ParameterType) : p.IsOptional ? p.DefaultValue : "").ToArray();
        method.Invoke(method.IsStatic ? null : target, arguments);
    }

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    static object Convert(string text, Type type) =>
        type.IsEnum ? Enum.Parse(type, text) : System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Runs frames until no transition or request is under way for a while (at most a minute of app time).</summary>
    public static void Settle()
    {
        int quiet = 0;
        for (int frame = 0; frame < 1800 && quiet < 45 && !Engine.QuitRequested; frame++)
        {
            Engine.Step();
            var ui = UIController.Instance;
            bool busy = Engine.RequestsInFlight || (ui && ui.inTransition);
            quiet = busy ? 0 : quiet + 1;
            if (ui && ui.CurrentState != shown) Console.WriteLine("State: " + (shown = ui.CurrentState));
        }
    }
}
