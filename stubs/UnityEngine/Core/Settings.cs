// Stand-in for Unity's Application, Time, Screen, Cursor, SystemInfo, QualitySettings, PlayerPrefs and Debug;
// plain static state the launcher and tests may set (setters on read-only Unity properties are stand-in only).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CursorLockMode { None = 0, Locked = 1 }

    public enum SystemLanguage
    {
        English = 10, Korean = 23, Russian = 30, Ukrainian = 38,
    }

    public static partial class Application
    {
        public static string dataPath { get; set; } = "";
        public static string version { get; set; } = "0.4.2";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        public static event UnityAction onBeforeRender;
        public static event Action quitting;

        internal static void InvokeOnBeforeRender() => onBeforeRender?.Invoke();
        internal static void InvokeQuitting() => quitting?.Invoke();
    }

    public static partial class Time
    {
        public static int frameCount { get; set; }
        public static float time { get; set; }
        /// <summary>
        /// Stays at 1/90 s unless a caller sets it; Unity measures each frame's real duration and
        /// scales it by timeScale.
        /// </summary>
        public static float deltaTime { get; set; } = 1f / 90f;
        public static float unscaledTime { get; set; }
        public static float unscaledDeltaTime { get; set; } = 1f / 90f;
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static partial class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Direct3D11;
    }

    public static partial class QualitySettings
    {
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Linear;
        public static int globalTextureMipmapLimit { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static int vSyncCount { get; set; } = 1;
    }

    public static partial class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary for the process's lifetime; Unity's PlayerPrefs
        /// writes them to disk so they survive between runs.
        /// </summary>
        static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => s_strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => s_strings[key] = value;
    }

    // Prints to stdout, like a player log.
    public static partial class Debug
    {
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }
}
