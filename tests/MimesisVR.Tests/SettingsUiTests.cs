using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace MimesisVR.Tests
{
    /// <summary>
    /// The settings panel through the launcher's level: the gear (GearPlace 0, beside the left
    /// hand) is pressed with the right hand, rows are pointed at with the right aim ray.
    /// Geometry from MimesisSettingsUI: with the head at (0, 1.6, 0) looking ahead the panel is
    /// 0.8 x 0.6 m, 0.6 m ahead and 12 cm below the eyes, drawn on 1024 x 768 px (tabs at x 8..248,
    /// y 64 + 48 i; rows at x 256.., y 64 + 44 k, 40 high). Script poses are OpenXR's (-z ahead).
    /// </summary>
    public class SettingsUiTests
    {
        // Left hand straight ahead, so LeftPanelPose's gear point is 16 cm above it and 5 cm further.
        const string OpenGear = "20 left pose 0 1.3 -0.3 0 0 0\n30 right pose 0 1.46 -0.35 0 0 0\n";

        static string Run(string script, out string cfg, int frames = 200)
        {
            string game = Launch.NewGameDir();
            string dir = Path.Combine(game, "UserData", "MimesisVR");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "MimesisVR.cfg"), "[watchR]\nGearPlace = 0\n");
            string log = Launch.Run(OpenGear + script, frames, game);
            cfg = File.ReadAllText(Path.Combine(dir, "MimesisVR.cfg"));
            return log;
        }

        /// <summary>Right aim pose 40 cm in front of the panel pixel (x, y), pointing straight at it.</summary>
        static string Aim(int frame, float x, float y)
        {
            float lx = (x / 1024f - 0.5f) * 0.8f, ly = (0.5f - y / 768f) * 0.6f;
            return string.Format(CultureInfo.InvariantCulture, "{0} right pose {1:F4} {2:F4} -0.2 0 0 0\n", frame, lx, 1.48f + ly);
        }

        static string Trigger(int frame) => $"{frame} right trigger/value 1\n{frame + 3} right trigger/value 0\n";
        static string StickRight(int frame) => $"{frame} right thumbstick 1 0\n{frame + 3} right thumbstick 0 0\n";
        static string Tab(int frame, int i) => Aim(frame, 128, 86 + 48 * i) + Trigger(frame + 2);
        static string Row(int frame, int k) => Aim(frame, 636, 84 + 44 * k);

        static string LastPanel(string log) => log.Split('\n').Last(l => l.Contains("Settings panel: "));

        [Fact]
        public void GearOpensRayAndTriggerChangeTheOptionAndBClosesAndSaves()
        {
            string log = Run(Row(40, 0) + Trigger(45) + "60 right b/click 1\n63 right b/click 0\n", out string cfg);
            Assert.Contains("[MimesisVR] Settings opened", log);
            Assert.Contains("Settings panel: Controls: Turning = Snap", log);
            Assert.Contains("[MimesisVR] Setting TurnMode = Smooth", log);
            Assert.Contains("Settings panel: Controls: Turning = Smooth", log);
            Assert.True(log.IndexOf("Setting TurnMode = Smooth") < log.IndexOf("[MimesisVR] Settings closed"));
            Assert.Equal(1, Count(log, "Setting TurnMode = Smooth"));
            Assert.Contains("TurnMode = 1", cfg);
            // The open panel is a 1024 x 768 quad layer; after closing the layer set drops it again.
            Assert.Contains("quad 1024x768", log);
            Assert.DoesNotContain("quad 1024x768", log.Split('\n').Last(l => l.Contains(" layers (projection")));
        }

        [Fact]
        public void ActionRowShowsTheLayoutWithASharedButtonAndBack()
        {
            // Buttons tab; Jump (row 6) from A to B, where Drop already is; then "Show the layout".
            string s = Tab(40, 1) + Row(50, 6) + StickRight(52) + Row(60, 0) + Trigger(62)
                + Aim(75, 196, 674) + Trigger(77);
            string log = Run(s, out _);
            Assert.Contains("[MimesisVR] Setting B_Jump = B", log);
            Assert.Contains("[MimesisVR] Setting ShowLayout run", log);
            string layout = log.Split('\n').First(l => l.Contains("Settings panel: Left controller"));
            Assert.Contains("Trigger - Attack / use item", layout);
            Assert.Contains("Right controller", layout);
            Assert.Contains("B - Jump + Drop item in hand", layout);
            Assert.Contains("Menu - game menu", layout);
            Assert.Contains("Shared: B: Jump + Drop item in hand", layout);
            Assert.Contains("Settings panel: Buttons: Show the layout", LastPanel(log));
        }

        [Fact]
        public void DebugToolsShowAndHideTheDiagnosticRows()
        {
            // Service tab: Debug is row 1 without the tools, row 5 with them.
            string s = Tab(40, 9) + Row(50, 1) + Trigger(52) + Row(65, 5) + Trigger(67);
            string log = Run(s, out _);
            Assert.Contains("Settings panel: Service: Language = As the game; Debug tools = Off; Reset all settings", log);
            Assert.Contains("[MimesisVR] Setting Debug = On", log);
            Assert.Contains("Debug tools = On; Frame flip mode = Blit", log);
            Assert.Contains("[MimesisVR] Setting Debug = Off", log);
            Assert.DoesNotContain("Frame flip mode", LastPanel(log));
        }

        [Fact]
        public void LanguageChangeRelabelsTheRows()
        {
            string s = Tab(40, 9) + Row(50, 0) + StickRight(52) + StickRight(58);
            string log = Run(s, out string cfg);
            Assert.Contains("[MimesisVR] Setting Language = English", log);
            Assert.Contains("[MimesisVR] Setting Language = Русский", log);
            Assert.Contains("Settings panel: Служебное: Язык = Русский", log);
            Assert.Contains("LanguageCode = ru", cfg);
        }

        static int Count(string s, string part)
        {
            int n = 0;
            for (int i = s.IndexOf(part); i >= 0; i = s.IndexOf(part, i + 1)) n++;
            return n;
        }
    }
}
