// Stand-in for MelonLoader's host side and the game's start. It makes a game folder, loads the mod the way
// MelonLoader does, calls its callbacks in MelonLoader's order, loads the game stand-in's level, ticks the
// engine stand-in's frames and replays an input script (keys here, controller and head lines to the OpenXR
// runtime stand-in). Everything is printed to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using UnityEngine.Rendering;

static class Program
{
    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int SetEnv(string name, string value, int overwrite);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void XrInput([MarshalAs(UnmanagedType.LPStr)] string line);

    static int Main(string[] args)
    {
        int frames = 300;
        string input = null, game = Path.Combine(Path.GetTempPath(), "MimesisVR-game"), gfx = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[i + 1]); break;
                case "--input": input = args[i + 1]; break;
                case "--game": game = Path.GetFullPath(args[i + 1]); break;
                case "--gfx": gfx = args[i + 1]; break;
                // The game keeps its language in PlayerPrefs "language".
                case "--lang": PlayerPrefs.SetString("language", args[i + 1]); break;
                default: Console.WriteLine("usage: Launcher [--frames N] [--input FILE] [--game DIR] [--gfx API] [--lang CODE]"); return 2;
            }
        }

        // The loader reads the runtime's manifest from the process environment, which a managed
        // SetEnvironmentVariable does not reach on Linux.
        string baseDir = AppContext.BaseDirectory;
        string manifest = Environment.GetEnvironmentVariable("XR_RUNTIME_JSON") ?? Path.Combine(baseDir, "xrstub.json");
        SetEnv("XR_RUNTIME_JSON", manifest, 1);

        string mods = Path.Combine(game, "Mods");
        Directory.CreateDirectory(Path.Combine(mods, "MimesisVR"));
        Directory.CreateDirectory(Path.Combine(game, "UserData"));
        Directory.CreateDirectory(Path.Combine(game, "MIMESIS_Data"));
        File.Copy(Path.Combine(baseDir, "mod", "MimesisVR.dll"), Path.Combine(mods, "MimesisVR.dll"), true);
        // The graphics helper sits beside the mod, where the mod's native imports look first.
        File.Copy(Path.Combine(baseDir, "libUnityGraphicsHelper.so"), Path.Combine(mods, "libUnityGraphicsHelper.so"), true);
        MelonEnvironment.GameRootDirectory = game;
        MelonEnvironment.ModsDirectory = mods;
        MelonEnvironment.UserDataDirectory = Path.Combine(game, "UserData");
        Application.dataPath = Path.Combine(game, "MIMESIS_Data");
        if (gfx != null) SystemInfo.graphicsDeviceType = Enum.Parse<GraphicsDeviceType>(gfx);
        Console.WriteLine($"[Launcher] Game folder {game}, graphics {SystemInfo.graphicsDeviceType}");

        // MelonLoader creates the type that MelonInfo names, for a mod whose MelonGame fits the game.
        Assembly asm = Assembly.LoadFrom(Path.Combine(mods, "MimesisVR.dll"));
        var info = asm.GetCustomAttribute<MelonInfoAttribute>();
        if (!asm.GetCustomAttributes<MelonGameAttribute>().Any(g => g.Name == null || g.Name == "MIMESIS"))
        {
            Console.WriteLine("[Launcher] The mod is not for this game.");
            return 1;
        }
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        Console.WriteLine($"[Launcher] Loaded {info.Name} {info.Version} by {info.Author}");

        mod.OnEarlyInitializeMelon();
        mod.OnInitializeMelon();
        mod.OnLateInitializeMelon();
        GameStandIn.Level.Load();
        mod.OnSceneWasLoaded(1, "Level");
        mod.OnSceneWasInitialized(1, "Level");
        EngineLoop.Updated += mod.OnUpdate;
        EngineLoop.LateUpdated += mod.OnLateUpdate;
        EngineLoop.GUI += mod.OnGUI;

        var script = new Dictionary<int, List<string>>();
        if (input != null)
        {
            foreach (string raw in File.ReadAllLines(input))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || !int.TryParse(parts[0], out int f))
                {
                    Console.WriteLine("[Launcher] Input line ignored: " + raw);
                    continue;
                }
                if (!script.TryGetValue(f, out var list)) script[f] = list = new List<string>();
                list.Add(parts[1]);
            }
        }
        XrInput xrInput = null;

        for (int n = 0; n < frames; n++)
        {
            if (script.TryGetValue(Time.frameCount + 1, out var lines))
            {
                foreach (string line in lines)
                {
                    if (line.StartsWith("key "))
                        Input.Press(Enum.Parse<KeyCode>(line.Substring(4).Trim()));
                    else if (line.StartsWith("mouse "))
                        Input.SendEvent(Mouse(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)));
                    else
                        (xrInput ??= LoadRuntimeInput(manifest))(line);
                }
            }
            EngineLoop.Frame();
        }

        mod.OnApplicationQuit();
        EngineLoop.Quit();
        Console.WriteLine($"[Launcher] Quit after {Time.frameCount} frames");
        return 0;
    }

    // "mouse x y left|right" clicks, "mouse x y wheel d" scrolls, at a point of the game window (GUI pixels).
    private static Event Mouse(string[] m)
    {
        var pos = new Vector2(float.Parse(m[1], CultureInfo.InvariantCulture), float.Parse(m[2], CultureInfo.InvariantCulture));
        return m[3] == "wheel"
            ? new Event { type = EventType.ScrollWheel, mousePosition = pos, delta = new Vector2(0f, float.Parse(m[4], CultureInfo.InvariantCulture)) }
            : new Event { type = EventType.MouseDown, mousePosition = pos, button = m[3] == "right" ? 1 : 0 };
    }

    // The same library the OpenXR loader opens, so both see one input state.
    private static XrInput LoadRuntimeInput(string manifest)
    {
        using var doc = JsonDocument.Parse(File.ReadAllText(manifest));
        string lib = doc.RootElement.GetProperty("runtime").GetProperty("library_path").GetString();
        string path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifest)), lib));
        IntPtr fn = NativeLibrary.GetExport(NativeLibrary.Load(path), "xrstub_input");
        return Marshal.GetDelegateForFunctionPointer<XrInput>(fn);
    }
}
