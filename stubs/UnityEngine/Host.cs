// Stand-in for the game engine (not the engine itself): the world, the frame loop and the
// engine's static services (time, screen, input, application, resources, log, saved prefs).
// EngineHost is this stand-in's own host API, used only by the start program and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    internal static class World
    {
        internal static List<GameObject> Objects = new List<GameObject>();
        internal static List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static Dictionary<string, object> Assets = new Dictionary<string, object>();
    }

    public static class EngineHost
    {
        // Starts a fresh world: no objects, no assets, no pending input; saved prefs are read
        // back from their file.
        public static void NewWorld(int screenWidth = 1280, int screenHeight = 800)
        {
            foreach (GameObject go in World.Objects) go.m_destroyed = true;
            foreach (MonoBehaviour mb in World.Behaviours) mb.m_destroyed = true;
            World.Objects = new List<GameObject>();
            World.Behaviours = new List<MonoBehaviour>();
            World.Assets = new Dictionary<string, object>();
            Time.time = 0f;
            Time.realtimeSinceStartup = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Input.s_keysDown.Clear();
            Input.s_touches.Clear();
            Application.isQuitting = false;
            SetScreenSize(screenWidth, screenHeight);
            PlayerPrefs.LoadFromFile();
        }

        public static void RegisterAsset(string path, object asset) { World.Assets[path] = asset; }

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        public static void PressKey(KeyCode key) { Input.s_keysDown.Add(key); }

        public static void Touch(Vector2 position) { Input.s_touches.Add(new Touch { position = position, phase = TouchPhase.Began }); }

        // One frame: pending Starts, then Update of each live behaviour, then coroutines.
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Real time advances by the same step as game time here, not by the wall clock as in
            // the engine, so WaitForSecondsRealtime waits on frame steps.
            Time.realtimeSinceStartup += deltaTime;
            Time.frameCount++;
            List<MonoBehaviour> behaviours = World.Behaviours.ToList();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.IsLive && !mb.m_started)
                {
                    mb.m_started = true;
                    mb.SendMessageNow("Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                // Only Start and Update are sent each frame; FixedUpdate and LateUpdate are never
                // sent here.
                if (mb.IsLive && mb.m_started) mb.SendMessageNow("Update");
            }
            foreach (MonoBehaviour mb in behaviours) mb.StepCoroutines();
            Input.s_keysDown.Clear();
            // Each touch lasts one frame, in the Began phase only; the engine carries a held touch
            // on through Moved or Stationary to Ended.
            Input.s_touches.Clear();
        }

        // Sends an application message (OnApplicationPause, OnApplicationFocus, OnApplicationQuit)
        // to every behaviour that is awake.
        public static void SendApplicationMessage(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in World.Behaviours.ToList())
            {
                if (mb.m_awoken && !mb.m_destroyed) mb.SendMessageNow(message, args);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 800;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        internal static readonly List<Touch> s_touches = new List<Touch>();

        public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
        public static int touchCount { get { return s_touches.Count; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whatever machine runs the code; the engine reports the platform
        /// it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        // Set by Quit; the host ends the run when it sees it.
        public static bool isQuitting { get; internal set; }

        public static void OpenURL(string url) { Console.WriteLine("[open url] " + url); }

        /// <summary>
        /// OnApplicationQuit reaches behaviours only through EngineHost.SendApplicationMessage, and
        /// prefs are written only by PlayerPrefs.Save; the engine does both when it quits.
        /// </summary>
        public static void Quit() { isQuitting = true; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : class
        {
            return World.Assets.TryGetValue(path, out object asset) ? asset as T : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    // Kept in memory and written by Save to the file named by the PLAYERPREFS_FILE environment
    // variable (by default one under the user's local application data).
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_values = new Dictionary<string, string>();

        private static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                if (!string.IsNullOrEmpty(path)) return path;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "engine-stand-in", "playerprefs.json");
            }
        }

        internal static void LoadFromFile()
        {
            string path = FilePath;
            s_values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(s_values));
        }

        public static bool HasKey(string key) { return s_values.ContainsKey(key); }
        public static void DeleteKey(string key) { s_values.Remove(key); }

        public static void SetInt(string key, int value) { s_values[key] = "i:" + value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { s_values[key] = "f:" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { s_values[key] = "s:" + value; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(key, "i:", out string v) ? int.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Get(key, "f:", out string v) ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, "s:", out string v) ? v : defaultValue;
        }

        private static bool Get(string key, string prefix, out string value)
        {
            value = null;
            if (!s_values.TryGetValue(key, out string stored) || !stored.StartsWith(prefix)) return false;
            value = stored.Substring(prefix.Length);
            return true;
        }
    }
}
