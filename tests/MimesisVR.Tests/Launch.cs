using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MimesisVR.Tests
{
    /// <summary>Runs the launcher, as the README's start command does, in a process of its own.</summary>
    public static class Launch
    {
        static readonly string Dir = typeof(Launch).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "LauncherDir").Value;

        public static string NewGameDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "mvr-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>The launcher's whole output for the input script, options and environment; a new game folder unless one is given.</summary>
        public static string Run(string script = "", int frames = 120, string game = null, string[] args = null, (string, string) env = default)
        {
            game ??= NewGameDir();
            string input = Path.Combine(game, "input.txt");
            File.WriteAllText(input, script);
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string a in new[] { Path.Combine(Dir, "Launcher.dll"), "--frames", frames.ToString(), "--input", input, "--game", game }.Concat(args ?? []))
                psi.ArgumentList.Add(a);
            if (env.Item1 != null) psi.Environment[env.Item1] = env.Item2;
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output + err.Result;
        }
    }

    /// <summary>
    /// Input-script pieces. The settings gear (GearPlace 0, beside the left hand) is pressed with the
    /// right hand, tabs and rows are pointed at with the right aim ray. With the head at (0, 1.6, 0)
    /// the panel is 0.8 x 0.6 m, 0.6 m ahead and 12 cm below the eyes, drawn on 1024 x 768 px (tabs at
    /// x 8..248, y 64 + 48 i; rows at x 256.., y 64 + 44 k, 40 high). Poses are OpenXR's (-z ahead).
    /// </summary>
    public static class Script
    {
        public const string Gear0 = "[watchR]\nGearPlace = 0\n";
        // Left hand straight ahead, so LeftPanelPose's gear point is 16 cm above it and 5 cm further.
        public const string OpenGear = "20 left pose 0 1.3 -0.3 0 0 0\n30 right pose 0 1.46 -0.35 0 0 0\n";

        /// <summary>Right aim pose 40 cm in front of the panel pixel (x, y), pointing straight at it.</summary>
        public static string Aim(int f, float x, float y) => string.Format(CultureInfo.InvariantCulture,
            "{0} right pose {1:F4} {2:F4} -0.2 0 0 0\n", f, (x / 1024f - 0.5f) * 0.8f, 1.48f + (0.5f - y / 768f) * 0.6f);

        // The right hand turned up and away from the panel, so the ray points at nothing.
        public static string Away(int f) => $"{f} right pose 0.2 1.3 -0.3 0 60 0\n";
        public static string Press(int f, string hand, string input, string on = "1", string off = "0") => $"{f} {hand} {input} {on}\n{f + 3} {hand} {input} {off}\n";
        public static string Trigger(int f) => Press(f, "right", "trigger/value");
        public static string Stick(int f, string xy) => Press(f, "right", "thumbstick", xy, "0 0");
        public static string Tab(int f, int i) => Aim(f, 128, 86 + 48 * i) + Trigger(f + 2);
        public static string Row(int f, int k) => Aim(f, 636, 84 + 44 * k);

        public static string Dir(string game) => Path.Combine(game, "UserData", "MimesisVR");
        public static string Cfg(string game) => File.ReadAllText(Path.Combine(Dir(game), "MimesisVR.cfg"));
        public static string[] Panels(string log) => log.Split('\n').Where(l => l.Contains("Settings panel: ")).ToArray();

        /// <summary>A run in a new game folder whose settings file starts as <paramref name="cfg"/>.</summary>
        public static string Run(string cfg, string script, int frames, out string game, string[] args = null)
        {
            game = Launch.NewGameDir();
            Directory.CreateDirectory(Dir(game));
            File.WriteAllText(Path.Combine(Dir(game), "MimesisVR.cfg"), cfg);
            return Launch.Run(script, frames, game, args);
        }
    }
}
