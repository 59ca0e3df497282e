/*
 * Runs the launcher once and then tests three helpers in-process: the settings file, camera
 * identifier strings, and the camera dump. The ConfigFile tests bind entries, set values and read
 * the raw file text, then open a second ConfigFile on the same path to see the values come back.
 * The camera dump writes to the console, so its test swaps Console.Out for a StringWriter and
 * restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityVRMod.Cfg;
using UnityVRMod.Features.Util;
using Xunit;

namespace MimesisVR.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherStartsTheModWithItsFoldersAndLogsMissingNatives()
        {
            string game = Launch.NewGameDir();
            // An empty script for 5 frames in a fresh folder without native DLLs: both helpers are
            // logged as missing, yet the run still reaches its quit line.
            string log = Launch.Run("", 5, game);
            Assert.Contains("[Launcher] Loaded MimesisVR", log);
            Assert.Contains($"Config: {Path.Combine(game, "UserData", "MimesisVR")}", log);
            Assert.Contains("Native helper not found: " + Path.Combine(game, "Mods", "MimesisVR", "UnityGraphicsHelper.dll"), log);
            Assert.Contains("Native helper not found: " + Path.Combine(game, "Mods", "MimesisVR", "MimesisVRNative.dll"), log);
            Assert.True(Directory.Exists(Path.Combine(game, "UserData", "MimesisVR")));
            Assert.Contains("[Launcher] Quit after 5 frames", log);
        }
    }

    public class ConfigFileTests
    {
        /// <summary>
        /// The "sub" folder does not exist yet, and BindSaveReloadRoundTrip reads the file there
        /// without creating it first.
        /// </summary>
        static string NewPath() => Path.Combine(Launch.NewGameDir(), "sub", "test.cfg");

        [Fact]
        public void BindSaveReloadRoundTrip()
        {
            string path = NewPath();
            var cfg = new ConfigFile(path, true);
            // A two-line description is written as two "## " lines.
            var f = cfg.Bind("video", "Scale", 1.25f, "Render scale\nsecond line");
            var e = cfg.Bind("video", "Mode", DayOfWeek.Monday);
            f.Value = 0.1f;
            e.Value = DayOfWeek.Friday;
            // The file is read right after the values are set, so setting a value is what saved
            // it.
            string text = File.ReadAllText(path);
            // Carriage returns are stripped so the check holds for either line ending.
            Assert.Contains("## Render scale\n## second line", text.Replace("\r", ""));
            Assert.Contains("Scale = 0.1", text);

            var again = new ConfigFile(path, false);
            // The defaults passed here differ from the saved values, so equality shows that the
            // file's value won.
            Assert.Equal(0.1f, again.Bind("video", "Scale", 1f).Value);
            Assert.Equal(DayOfWeek.Friday, again.Bind("video", "Mode", DayOfWeek.Sunday).Value);
        }

        [Fact]
        public void ValueInFileIsKeptUntilBoundAndBadValueKeepsDefault()
        {
            string path = NewPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "[a]\nLater = 7\nBad = seven\nEq = x=y\n");
            var cfg = new ConfigFile(path, true);
            // Opening the file keeps the not-yet-bound Later entry in it.
            Assert.Contains("Later = 7", File.ReadAllText(path));
            Assert.Equal(7, cfg.Bind("a", "Later", 1).Value);
            // "seven" cannot be read as an int, so the default 3 is returned.
            Assert.Equal(3, cfg.Bind("a", "Bad", 3).Value);
            // Only the first '=' splits the key from the value.
            Assert.Equal("x=y", cfg.Bind("a", "Eq", "").Value);
            // Once bound, Later is no longer listed among the orphaned entries.
            Assert.False(cfg.OrphanedEntries.ContainsKey(new ConfigDefinition("a", "Later")));
        }

        [Fact]
        public void StringsAreEscapedAndRestored()
        {
            string path = NewPath();
            var cfg = new ConfigFile(path, true);
            cfg.Bind("s", "Text", "").Value = "a\\b \"q\"\n\tend";
            // Backslash, quote, newline and tab are each written as a backslash escape; the line
            // below reads back the original string.
            Assert.Contains("Text = a\\\\b \\\"q\\\"\\n\\tend", File.ReadAllText(path));
            Assert.Equal("a\\b \"q\"\n\tend", new ConfigFile(path, false).Bind("s", "Text", "").Value);
        }
    }

    public class CameraIdentifierTests
    {
        [Fact]
        public void ParseDropsEntriesWithTwoBarsAndKeepsBlankOnes()
        {
            // Pieces are split on ';' and trimmed, and "Main | Cam" gives scene Main, path Cam;
            // "a|b|c" has two bars and is dropped, and of the two blank pieces one remains as ("",
            // "").
            var ids = CameraIdentifierHelper.Parse(" Main | Cam ;UI/Cam;a|b|c;  ;");
            Assert.Equal(3, ids.Count);
            Assert.Equal(("Cam", "Main"), (ids[0].Path, ids[0].Scene));
            Assert.Equal(("UI/Cam", ""), (ids[1].Path, ids[1].Scene));
            Assert.Equal(("", ""), (ids[2].Path, ids[2].Scene));
            // Input holding only whitespace gives an empty list.
            Assert.Empty(CameraIdentifierHelper.Parse("  "));
        }

        [Fact]
        public void StringifySkipsBlankPathsAndEmptyScenes()
        {
            var ids = new List<CameraIdentifier> { new("Cam", "Main"), new(" ", "X"), new("UI/Cam", "") };
            // The " " path is skipped, an empty scene is written without a bar, and entries are
            // joined with "; ".
            Assert.Equal("Main|Cam; UI/Cam", CameraIdentifierHelper.Stringify(ids));
            Assert.Equal(2, CameraIdentifierHelper.Parse(CameraIdentifierHelper.Stringify(ids)).Count);
        }
    }

    public class DiagnosticsTests
    {
        [Fact]
        public void DumpCamerasListsTheGameCamerasButNotTheModsOwn()
        {
            var player = new GameObject("Player");
            var cam = new GameObject("Cam").AddComponent<Camera>();
            cam.transform.SetParent(player.transform, false);
            // No camera named XrVrCamera_Left may appear in the dump.
            new GameObject("XrVrCamera_Left").AddComponent<Camera>();
            var writer = new StringWriter();
            var old = Console.Out;
            // Console.Out is restored in finally so that a throw does not leave later output going
            // into writer.
            Console.SetOut(writer);
            try { MimesisDiagnostics.DumpCameras(cam); }
            finally { Console.SetOut(old); }
            string log = writer.ToString();
            Assert.Contains("Main: Player/Cam", log);
            Assert.Contains("-- Camera 'Player/Cam'", log);
            Assert.DoesNotContain("XrVrCamera_Left", log);
            Assert.Contains("===== END DUMP =====", log);
        }
    }
}
