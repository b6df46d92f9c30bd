using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs the app the way a user does: the backend replacement in-process, the host's scene, button presses.
/// </summary>
public static class App
{
    public static readonly ApiServer.Server Server = new ApiServer.Server();
    public static readonly List<string> Log = new List<string>();
    static string dataPath;

    static App()
    {
        Server.Start(0);
        Environment.SetEnvironmentVariable("ASKSTEVE_API_URL", Server.BaseUrl);
        Engine.LogHandler = line => { lock (Log) Log.Add(line); };
    }

    public static UIState State => UIController.Instance.CurrentState;

    /// <summary>Starts the app on a fresh phone (no saved data) and runs it until the first screen settles.</summary>
    public static void Launch()
    {
        dataPath = Path.Combine(Path.GetTempPath(), "asksteve-test-" + Guid.NewGuid().ToString("N"));
        Restart();
    }

    /// <summary>Quits the app and starts it again with what it saved.</summary>
    public static void Restart()
    {
        Engine.Quit();
        Engine.Reset();
        Application.SetPersistentDataPath(dataPath);
        lock (Log) Log.Clear();
        Scene.Load();
        Program.Settle();
    }

    /// <summary>Presses a button ("Component.Method [argument]" or "Escape") and waits until the UI settles.</summary>
    public static void Press(params string[] lines)
    {
        foreach (var line in lines)
        {
            Program.Press(line);
            Program.Settle();
        }
    }

    public static bool Logged(string text)
    {
        lock (Log) return Log.Exists(l => l.Contains(text));
    }

    public static ApiServer.User ServerUser(string email)
    {
        lock (Server.Store.Sync) return Server.Store.Users.Find(u => u.Email == email);
    }

    /// <summary>A made-up address no other test uses.</summary>
    public static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
}
