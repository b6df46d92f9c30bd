// Stand-in for the Unity engine: Application, Handheld, Debug, Resources, JsonUtility and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { Android, IPhonePlayer }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

    public static class Application
    {
        static string dataPath;

        /// <summary>
        /// Fixed values here, where Unity reports the build's settings and the platform it runs on.
        /// </summary>
        public static string identifier => "com.asksteve.app";
        public static string version => "1.0";
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Settable here (stand-in) so tests can take the network away.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>Stand-in only: the last URL given to OpenURL.</summary>
        public static string LastOpenedURL { get; private set; }

        /// <summary>ASKSTEVE_DATA_DIR if set, else ~/.asksteve; the folder is created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("ASKSTEVE_DATA_DIR");
                    dataPath = !string.IsNullOrEmpty(env) ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".asksteve");
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }

        /// <summary>Stand-in only: points persistentDataPath elsewhere and makes PlayerPrefs reload from there.</summary>
        public static void SetPersistentDataPath(string path)
        {
            dataPath = path;
            PlayerPrefs.ResetCache();
        }

        public static void LoadLevel(int index) => Engine.LoadLevelHandler?.Invoke(index);

        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
            Engine.Write("OpenURL: " + url);
        }

        /// <summary>
        /// Only sets a flag, so the process goes on running; Unity's Quit ends the player.
        /// </summary>
        public static void Quit()
        {
            Engine.Write("Application.Quit");
            Engine.QuitRequested = true;
        }

        internal static void ResetState()
        {
            LastOpenedURL = null;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            targetFrameRate = -1;
        }
    }

    public static class Handheld
    {
        /// <summary>Settable here (stand-in) so tests can have a movie fail to play.</summary>
        public static bool moviePlays = true;

        public static bool PlayFullScreenMovie(string path, Color bgColor = default, FullScreenMovieControlMode controlMode = FullScreenMovieControlMode.Full,
            FullScreenMovieScalingMode scalingMode = FullScreenMovieScalingMode.AspectFit) => moviePlays;

        public static void StopActivityIndicator() { }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Write(message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Engine.Write("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Engine.Write("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Engine.Write("Exception: " + exception);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// Stand-in only: makes Load(path) find this object. A registered GameObject (and its children) is an
        /// asset, as a prefab is: out of the scene, no messages, not found by FindObjectOfType; Instantiate
        /// copies it into the scene. Register before adding components so that none of them wakes up.
        /// </summary>
        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject go) go.isAsset = true;
            else if (asset is Component c) c.gameObject.isAsset = true;
        }

        public static Object Load(string path) => assets.TryGetValue(path, out var o) && o ? o : null;

        public static T Load<T>(string path) where T : Object
        {
            var o = Load(path);
            if (o is T t) return t;
            if (o is GameObject go) return go.GetComponent<T>();
            if (o is Component c) return c.gameObject.GetComponent<T>();
            return null;
        }

        internal static void Clear() => assets.Clear();
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Public properties are filled as well as fields here; Unity's JsonUtility fills only
        /// serializable fields.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}
