// The start: does what Unity does when it opens the app: loads the scene and runs its frames. Each line on
// standard input is a button press, "Component.Method [argument]", called on the active object holding that
// component; "Escape" is the back key. The backend is found through ASKSTEVE_API_URL.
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
        string[] parts = line.Split(new[] { ' ' }, 2);
        int dot = parts[0].LastIndexOf('.');
        Type type = typeof(Game).Assembly.GetTypes().FirstOrDefault(t => t.Name == parts[0].Substring(0, dot))
            ?? throw new ArgumentException("no component " + parts[0].Substring(0, dot));
        var target = UnityEngine.Object.FindObjectOfType(type) ?? throw new ArgumentException("no active " + type.Name);
        int count = parts.Length > 1 ? 1 : 0;
        var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Where(m => m.Name == parts[0].Substring(dot + 1)).ToList();
        MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOptional) <= count && m.GetParameters().Length >= count)
            // no argument for a string parameter: the button's string left empty, as Unity's inspector passes it
            ?? methods.FirstOrDefault(m => count == 0 && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string))
            ?? throw new ArgumentException("no method " + parts[0]);
        object[] arguments = method.GetParameters().Select((p, i) => i < count ? Convert(parts[1], p.ParameterType) : p.IsOptional ? p.DefaultValue : "").ToArray();
        method.Invoke(method.IsStatic ? null : target, arguments);
    }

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
