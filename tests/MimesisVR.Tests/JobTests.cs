/*
 * Drives the mod end to end through the launcher process. Each test writes a starting settings
 * file, feeds a frame-stamped input script built from Script's pieces, and then checks the
 * combined output log and the settings file the run leaves behind. Several tests run twice on the
 * same game folder, so a value saved when the first run quits must be read by the second run.
 * Checks search the log for exact line text and for the order in which lines appear, so the
 * wording of those log lines is part of what is tested.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static MimesisVR.Tests.Script;

namespace MimesisVR.Tests
{
    /// <summary>
    /// The mod's jobs run through the launcher, one short test each, and the settings rules they rest
    /// on; the settings panel is worked as Script describes.
    /// </summary>
    public class JobTests
    {

        [Fact]
        public void SettingsFileGetsEveryKeyAndAChangeIsThereOnTheNextRun()
        {
            // F1 turns the headset view on the monitor off; the file is written when the game quits.
            string log = Run(Gear0, "20 key F1\n", 40, out string game);
            // F1 at frame 20 of a 40-frame run; the settings file is checked only after the
            // process has quit and written it.
            Assert.Contains("[MimesisVR] Mirror to monitor: False", log);
            string cfg = Cfg(game);
            // The starting file holds only [watchR], so each of these section headers must have
            // been added when the file was written.
            foreach (string s in new[] { "General", "controls", "binds", "hands", "ui", "watchL", "watchR", "video", "perf", "comfort", "service", "items" })
                Assert.Contains($"[{s}]", cfg);
            Assert.Contains("Mirror = 0", cfg);
            Assert.Contains("GearPlace = 0", cfg);
            // Only a lower bound on the per-setting "# Setting type" notes is checked, not an
            // exact count.
            Assert.True(Regex.Matches(cfg, "# Setting type").Count > 150);

            // Second run in the same folder, so it starts from the file the first run wrote;
            // Tab(40, 6) is the seventh tab, which the panel line names Graphics.
            log = Launch.Run(OpenGear + Tab(40, 6), 60, game);
            Assert.Contains("Settings panel: Graphics: Headset view on monitor = Off", log);
            // With the mirror off, no "[window]" line may appear at all;
            // F1PutsTheHeadsetViewOnTheMonitor checks the opposite case.
            Assert.DoesNotContain("[window]", log);
        }

        [Fact]
        public void ItemGripIsKeptForEachItem()
        {
            // Hands tab; row 17 (Item in hand: back/forward) is reached by scrolling down from row 10.
            string s = OpenGear + Tab(40, 2) + Row(50, 10) + Away(55);
            // Seven stick-down presses at frames 60, 66 … 96, each released 3 frames later, step
            // the selection from row 10 to row 17.
            for (int i = 0; i < 7; i++) s += Stick(60 + 6 * i, "0 -1");
            // Stick right at 110 sets +1 cm for the Shovel and B at 120 closes the panel; stick
            // down at 130 switches to the Flashlight before the panel is reopened at 150.
            s += Stick(110, "1 0") + Press(120, "right", "b/click")
                // Flashlight, look at the row, back to the Shovel, look again.
                + Stick(130, "0 -1") + "150 right pose 0 1.46 -0.35 0 0 0\n" + Away(160) + Press(165, "right", "b/click")
                + Stick(175, "0 1") + "195 right pose 0 1.46 -0.35 0 0 0\n" + Away(205);
            string log = Run(Gear0, s, 225, out string game);
            Assert.Contains("[MimesisVR] Setting ItemGrip2 = +1 cm", log);
            // The log is cut at the Flashlight line so that the first panel line after it belongs
            // to the Flashlight, and the cut at the Shovel line gives the Shovel's.
            string afterFlash = log.Substring(log.IndexOf("In hand 'Flashlight'"));
            string flash = Panels(afterFlash).First(), shovel = Panels(afterFlash.Substring(afterFlash.IndexOf("In hand 'Shovel'"))).First();
            // "-?0" lets a zero shown as "-0 cm" pass as well.
            Assert.Matches("Item in hand: back/forward = -?0 cm$", flash.TrimEnd());
            Assert.EndsWith("Item in hand: back/forward = +1 cm", shovel.TrimEnd());
            // 1 cm appears as 0.01, the third of six comma-separated numbers for the Shovel's
            // entry.
            Assert.Contains("Grips = Shovel=0,0,0.01,0,0,0;", Cfg(game));
        }

        [Fact]
        public void HudPiecesAndTheRightWatchScreenAreQuadLayers()
        {
            // The right wrist turned toward the eyes shows the watch screen.
            string log = Launch.Run("20 right pose 0.2 1.3 -0.3 0 0 90\n", 60);
            // Only frame lines listing layers are kept, so a "quad WxH" match has to come from a
            // submitted frame and not from some other log line.
            string frames = string.Join("\n", log.Split('\n').Where(l => l.StartsWith("[xr] frame") && l.Contains("layers")));
            foreach (string piece in new[] { "Tips", "Pointer" })
            {
                // The captured cut size, for example "300x80" from "cut 10,20 300x80", must
                // reappear as a quad of exactly that size in the frames.
                Match m = Regex.Match(log, $@"HUD piece '{piece}' cut \d+,\d+ (\d+x\d+)");
                Assert.True(m.Success, piece);
                Assert.Contains($"[MimesisVR] HUD {piece} swapchain", log);
                Assert.Contains("quad " + m.Groups[1].Value, frames);
            }
            Assert.Contains("[MimesisVR] Right watch screen 480x300 px", log);
            Assert.Contains("quad 480x300", frames);
        }

        [Fact]
        public void GraphicsPresetSetsItsGroup()
        {
            // Performance tab, Preset (row 0) from High two steps left: Good, then Medium.
            string log = Run(Gear0, OpenGear + Tab(40, 7) + Row(50, 0) + Stick(55, "-1 0") + Stick(62, "-1 0"), 110, out string game);
            Assert.Contains("[MimesisVR] Setting Preset = Medium", log);
            Assert.Contains("Settings panel: Performance: Preset = Medium; Picture on the monitor = Off; Headset resolution = 80%; Anti-aliasing (MSAA) = x2", log);
            Assert.Contains("[xr] swapchain created: 1152x1267", log);
            Assert.Contains("[MimesisVR] Eye resolution 1152x1267 (render scale 0.80).", log);
            Assert.Contains("[MimesisVR] Shadow distance 38 (game 50)", log);
            Assert.Contains("[MimesisVR] Shadow map 1024 (game 2048)", log);
            // 8 is stored for the 0.80 render scale that the log line above shows.
            Assert.Contains("RenderScale2 = 8", Cfg(game));
        }

        [Fact]
        public void F1PutsTheHeadsetViewOnTheMonitor()
        {
            // The file starts with the mirror off, so F1 turns it on.
            string log = Run("[video]\nMirror = 0\n", "30 key F1\n", 50, out string game);
            int on = log.IndexOf("[MimesisVR] Mirror to monitor: True");
            Assert.True(on > 0, log);
            // The window's first picture must come after the toggle line, not merely somewhere in
            // the log.
            Assert.True(log.IndexOf("[window] first picture: 1440x1584") > on);
            Assert.Contains("Mirror = 1", Cfg(game));
        }

        [Fact]
        public void ServiceDumpWritesTheItemInHand()
        {
            // Service tab with the debug tools: row 2 writes the item in the right hand.
            string log = Run(Gear0 + "[service]\nDebug = 1\n", OpenGear + Tab(40, 9) + Row(50, 2) + Trigger(52), 70, out string game);
            // The dump folder is named after the item in the right hand.
            string dir = Path.Combine(game, "UserData", "MimesisVR_dump", "Shovel");
            Assert.Contains("[MimesisVR] Item model written to " + dir, log);
            Assert.StartsWith("v ", File.ReadAllText(Path.Combine(dir, "mesh0_Cube.obj")));
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(dir, "_MainTex_Shovel_albedo.png")).Take(4));
        }

        [Fact]
        public void LanguageTemplateFilledInRelabelsThePanelOnTheNextRun()
        {
            // Service tab with the debug tools: row 8 writes the template of the current language.
            string log = Run(Gear0 + "[service]\nDebug = 1\n", OpenGear + Tab(40, 9) + Row(50, 8) + Trigger(52), 70, out string game);
            string template = Path.Combine(Dir(game), "Lang", "en.template.txt");
            Assert.Contains("[MimesisVR] Language template written: " + template, log);
            string text = File.ReadAllText(template);
            // Each entry is an "@ key" line followed by a "= " line with an empty translation.
            Assert.Contains("\n@ Controls\n= \n", text);
            // Only two entries are filled in and saved as de.txt, which the next run reports as 2
            // lines.
            File.WriteAllText(Path.Combine(Dir(game), "Lang", "de.txt"), text
                .Replace("@ Controls\n= ", "@ Controls\n= Steuerung").Replace("@ Turning\n= ", "@ Turning\n= Drehen"));
            // The language is switched by editing the saved file between runs, not through the
            // panel.
            File.WriteAllText(Path.Combine(Dir(game), "MimesisVR.cfg"), Cfg(game).Replace("LanguageCode = auto", "LanguageCode = de"));

            log = Launch.Run(OpenGear, 50, game);
            Assert.Contains("[MimesisVR] Language file de.txt: 2 lines (new language).", log);
            // 4 languages here against 3 in
            // UnknownLanguageFallsBackToEnglishAndAnOldNumberIsCarried: de.txt adds one.
            Assert.Contains("language de -> de, 4 languages", log);
            Assert.Contains("Settings panel: Steuerung: Drehen = Snap;", log);
        }

        [Fact]
        public void BadValuesInTheFileAreClampedDefaultedOrCarriedOver()
        {
            // Out of range, unreadable, an old key (SnapAngle index 4 = 90°) and a later good line.
            string log = Run("[controls]\nTurnMode = 7\nDeadzone2 = fast\nSnapAngle = 4\n[perf]\nRenderScale2 = 8\n", "", 20, out string game);
            string cfg = Cfg(game);
            // 7 is clamped down to 1.
            Assert.Contains("TurnMode = 1", cfg);
            // "fast" cannot be read, so the default of 3 is written.
            Assert.Contains("Deadzone2 = 3", cfg);
            Assert.Contains("[MimesisVR] Setting SnapAngle -> SnapAngle2: kept value 90", log);
            Assert.Contains("SnapAngle2 = 17", cfg);
            // The later good line still takes effect: the per-eye size matches the 0.80 scale in
            // GraphicsPresetSetsItsGroup.
            Assert.Contains("[MimesisVR] OpenXR session created: 1152x1267 per eye", log);
        }

        [Fact]
        public void UnknownLanguageFallsBackToEnglishAndAnOldNumberIsCarried()
        {
            // An unknown code falls back to English.
            Assert.Contains("language xx -> en, 3 languages", Run("[General]\nLanguageCode = xx\n", "", 5, out _));
            // The old numeric Language key is carried over as the code ru and written back as
            // LanguageCode.
            string log = Run("[General]\nLanguage = 1\n", "", 5, out string game);
            Assert.Contains("[MimesisVR] Language setting carried over: ru.", log);
            Assert.Contains("language ru -> ru", log);
            Assert.Contains("LanguageCode = ru", Cfg(game));
        }
    }
}
