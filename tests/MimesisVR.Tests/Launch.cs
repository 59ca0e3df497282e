using System;
using System.Diagnostics;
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

        /// <summary>The launcher's whole output for the input script; a new game folder unless one is given.</summary>
        public static string Run(string script = "", int frames = 120, string game = null, params string[] args)
        {
            game ??= NewGameDir();
            string input = Path.Combine(game, "input.txt");
            File.WriteAllText(input, script);
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string a in new[] { Path.Combine(Dir, "Launcher.dll"), "--frames", frames.ToString(), "--input", input, "--game", game }.Concat(args))
                psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output + err.Result;
        }
    }
}
