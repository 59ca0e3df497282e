using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static MimesisVR.Tests.Script;

namespace MimesisVR.Tests
{
    /// <summary>The settings panel through the launcher's level, worked as Script describes.</summary>
    public class SettingsUiTests
    {
        static string LastPanel(string log) => Panels(log).Last();

        [Fact]
        public void GearOpensRayAndTriggerChangeTheOptionAndBClosesAndSaves()
        {
            // A (jump) and X (status) while the panel is open, A again after B closed it.
            string s = Row(40, 0) + Trigger(45) + Press(50, "right", "a/click") + Press(55, "left", "x/click")
                + Press(60, "right", "b/click") + Press(75, "right", "a/click");
            string log = Run(Gear0, OpenGear + s, 200, out string game);
            Assert.Contains("[MimesisVR] Settings opened", log);
            Assert.Contains("Settings panel: Controls: Turning = Snap", log);
            Assert.Contains("[MimesisVR] Setting TurnMode = Smooth", log);
            Assert.Contains("Settings panel: Controls: Turning = Smooth", log);
            Assert.True(log.IndexOf("Setting TurnMode = Smooth") < log.IndexOf("[MimesisVR] Settings closed"));
            Assert.Equal(1, log.Split("Setting TurnMode = Smooth").Length - 1);
            Assert.Contains("TurnMode = 1", Cfg(game));
            // The open panel is a 1024 x 768 quad layer; after closing the layer set drops it again.
            Assert.Contains("quad 1024x768", log);
            Assert.DoesNotContain("quad 1024x768", log.Split('\n').Last(l => l.Contains(" layers (projection")));
            // The game gets no button while the panel is open.
            int closed = log.IndexOf("[MimesisVR] Settings closed");
            Assert.DoesNotContain("[game] jump", log[..closed]);
            Assert.DoesNotContain("[game] status screen", log[..closed]);
            Assert.Contains("[game] jump", log[closed..]);
        }

        [Fact]
        public void MouseWorksThePanelDrawnOnTheMonitor()
        {
            // The panel is drawn centred, 60 % of the 1920 x 1080 window wide: its pixel (636, 84), row 0,
            // is at (1099, 202). The right hand points away, so only the mouse works the panel.
            string s = Away(40) + "50 mouse 1099 202 left\n60 mouse 900 500 right\n";
            string log = Run(Gear0 + "[video]\nStreamUi = 1\n", OpenGear + s, 80, out _);
            Assert.Contains("[MimesisVR] Setting TurnMode = Smooth", log);
            Assert.Contains("[MimesisVR] Settings closed", log);
        }

        [Fact]
        public void ActionRowShowsTheLayoutWithASharedButtonAndBack()
        {
            // Buttons tab; Jump (row 6) from A to B, where Drop already is; then "Show the layout".
            string s = Tab(40, 1) + Row(50, 6) + Stick(52, "1 0") + Row(60, 0) + Trigger(62)
                + Aim(75, 196, 674) + Trigger(77);
            string log = Run(Gear0, OpenGear + s, 200, out _);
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
            string log = Run(Gear0, OpenGear + s, 200, out _);
            Assert.Contains("Settings panel: Service: Language = As the game; Debug tools = Off; Reset all settings", log);
            Assert.Contains("[MimesisVR] Setting Debug = On", log);
            Assert.Contains("Debug tools = On; Frame flip mode = Blit", log);
            Assert.Contains("[MimesisVR] Setting Debug = Off", log);
            Assert.DoesNotContain("Frame flip mode", LastPanel(log));
        }

        [Fact]
        public void LanguageChangeRelabelsTheRows()
        {
            string s = Tab(40, 9) + Row(50, 0) + Stick(52, "1 0") + Stick(58, "1 0");
            string log = Run(Gear0, OpenGear + s, 200, out string game);
            Assert.Contains("[MimesisVR] Setting Language = English", log);
            Assert.Contains("[MimesisVR] Setting Language = Русский", log);
            Assert.Contains("Settings panel: Служебное: Язык = Русский", log);
            Assert.Contains("LanguageCode = ru", Cfg(game));
        }

        [Fact]
        public void AutoLanguageFollowsTheGamesLanguage()
        {
            // The game set to Korean; the Performance tab holds a number list with a word in it.
            string log = Run(Gear0, OpenGear + Tab(40, 7), 60, out _, ["--lang", "ko"]);
            Assert.Contains("language auto -> ko", log);
            string perf = Panels(log).Last();
            Assert.Contains("Settings panel: 성능: ", perf);
            Assert.Contains("시야 거리 = 게임과 동일", perf);
            Assert.DoesNotMatch(@"\b(?!MSAA)[A-Za-z]{3,}", perf.Split("Settings panel: ")[1]);
        }

        [Fact]
        public void ClosingAfterMovingTheHandSwingsNothingButARealSwingStillHits()
        {
            // Shovel in hand. The right hand moves while the panel is open and rests before B; a
            // quick push after closing (30 cm in a frame) is the only swing.
            string s = "100 right pose 0.3 1.2 -0.3 0 60 0\n110 right pose 0.1 1.2 -0.5 0 60 0\n120 right pose 0.3 1.3 -0.3 0 0 0\n"
                + Press(150, "right", "b/click") + "260 right pose 0.3 1.3 -0.6 0 0 0\n";
            string log = Run(Gear0, OpenGear + s, 300, out _);
            string after = log[log.IndexOf("[MimesisVR] Settings closed")..];
            Assert.Equal(1, after.Split("[MimesisVR] Swing: hit started").Length - 1);
            Assert.Contains("[MimesisVR] Hit landed", after);
        }

        [Fact]
        public void GearWithNothingToSitOnGoesBesideTheLeftHand()
        {
            // The gear in the wrist panel's cell opens the panel; turning the wrist panel off (Interface,
            // row 9) moves it beside the left hand, where the right hand opens the panel again.
            const string cfg = "[ui]\nWristPanelMount = 0\n[watchR]\nGearPlace = 4\n";
            Match m = WristHudTests.Shown(Run(cfg, "", 90, out _));
            Match gear = Regex.Match(m.Value, @"gear @(\d+),(\d+) 88 px");
            string s = $"40 right aim/pose {WristHudTests.Pose(WristHudTests.OnPanel(m, gear.Groups[1].Value, gear.Groups[2].Value), Vector3.forward)}\n"
                + Tab(50, 3) + Row(60, 9) + Trigger(62) + Press(70, "right", "b/click")
                + "80 left pose 0 1.3 -0.3 0 0 0\n90 right pose 0 1.46 -0.35 0 0 0\n";
            string log = Run(cfg, s, 130, out _);
            Assert.Contains("[MimesisVR] Setting WristPanel = Off", log);
            Assert.Equal(2, log.Split("[MimesisVR] Settings opened").Length - 1);
            Assert.Contains("quad 128x128", log.Split('\n').Last(l => l.Contains(" layers (projection")));
        }
    }
}
