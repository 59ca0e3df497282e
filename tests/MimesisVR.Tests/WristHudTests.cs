using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static MimesisVR.Tests.Script;

namespace MimesisVR.Tests
{
    /// <summary>The own wrist panel through the launcher's level: 4 slots, Shovel, Flashlight, Scrap.</summary>
    public class WristHudTests
    {
        // The tuned defaults put the panel on the forearm; these runs keep it above the left controller.
        const string Controller = "[ui]\nWristPanelMount = 0\n";
        static readonly Vector3 Head = new Vector3(0f, 1.6f, 0f);

        /// <summary>The first "Wrist panel shown" line: texture px, size m, centre (rig-local), cells.</summary>
        internal static Match Shown(string log)
        {
            var m = Regex.Match(log, @"Wrist panel shown (?<where>[a-z ]+), \d+ slots, (?<W>\d+)x(?<H>\d+) px, (?<w>[\d.]+) x [\d.]+ m at \((?<x>[-\d.]+), (?<y>[-\d.]+), (?<z>[-\d.]+)\):(?<cells>[^\n]*)");
            Assert.True(m.Success, log);
            return m;
        }

        static float F(Match m, string g) => float.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture);

        /// <summary>
        /// The middle of a 88 px cell at panel pixels (px, py) from the top-left, rig-local. Above the
        /// controller the panel faces away from the head; its tilt turns it about its middle line,
        /// where the one row of cells lies.
        /// </summary>
        internal static Vector3 OnPanel(Match m, string px, string py)
        {
            var pos = new Vector3(F(m, "x"), F(m, "y"), F(m, "z"));
            float k = F(m, "w") / F(m, "W");
            return pos + Quaternion.LookRotation(pos - Head, Vector3.up)
                * new Vector3((float.Parse(px) + 44f - F(m, "W") * 0.5f) * k, (F(m, "H") * 0.5f - float.Parse(py) - 44f) * k, 0f);
        }

        /// <summary>A script pose from a rig-local point and look direction (OpenXR: -z forward, yaw left).</summary>
        internal static string Pose(Vector3 at, Vector3 dir)
        {
            dir = dir.normalized;
            float yaw = Mathf.Atan2(-dir.x, dir.z) * Mathf.Rad2Deg, pitch = Mathf.Asin(dir.y) * Mathf.Rad2Deg;
            return string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} {2:F4} {3:F2} {4:F2} 0", at.x, at.y, -at.z, yaw, pitch);
        }

        [Fact]
        public void ShowsTheLevelsItemsInTheirSlotsWithTheirNumbers()
        {
            string log = Run(Controller, "", 90, out _);
            Match m = Shown(log);
            Assert.Equal("above the left controller", m.Groups["where"].Value);
            Assert.Matches(@"^ \[1 Shovel \* @\d+,\d+\] \[2 Flashlight @\d+,\d+\] \[3 Scrap @\d+,\d+\] \[4 - @\d+,\d+\]", m.Groups["cells"].Value);
            // The panel is the wrist quad layer.
            Assert.Contains($"quad {m.Groups["W"].Value}x{m.Groups["H"].Value}", log);
        }

        [Fact]
        public void FollowsTheCurrentSlot()
        {
            string log = Run(Controller, "60 key Alpha3\n", 90, out _);
            int at = log.IndexOf("[game] slot 3: Scrap");
            Assert.True(at >= 0, log);
            Assert.Matches(@"\[1 Shovel @[^\]]+\] \[2 Flashlight @[^\]]+\] \[3 Scrap \* @", Shown(log.Substring(at)).Groups["cells"].Value);
        }

        [Fact]
        public void GoesToTheForearmAndBack()
        {
            // Forearm by default. The settings gear beside the left hand opens the panel; the
            // Interface tab, its bottom row pointed at, two rows down to "attached to", stick left.
            string log = Run(Gear0, OpenGear + Tab(40, 3) + Row(50, 10) + Stick(60, "0 -1") + Stick(66, "0 -1") + Stick(75, "-1 0"), 100, out _);
            int watch = log.IndexOf("Wrist panel shown on the left watch"), back = log.IndexOf("[MimesisVR] Setting WristPanelMount = Controller");
            Assert.True(watch >= 0 && back > watch, log);
            Assert.Contains("[MimesisVR] Wrist panel: on, above the left controller.", log.Substring(back));
            Assert.Equal("above the left controller", Shown(log.Substring(back)).Groups["where"].Value);
        }

        [Fact]
        public void ForearmPanelSitsOnTheArmThatReachesTheLeftController()
        {
            // Default settings: the panel on the left watch; the left controller's wrist at (-0.2, 1.3, 0.3).
            string log = Run("", "", 90, out _);
            Match m = Shown(log.Substring(log.IndexOf("Wrist panel shown on the left watch")));
            Assert.True(Vector3.Distance(new Vector3(F(m, "x"), F(m, "y"), F(m, "z")), new Vector3(-0.2f, 1.3f, 0.3f)) < 0.2f, m.Value);
        }

        [Fact]
        public void ScreenGrippedWithAStillHandKeepsItsTurn()
        {
            // Screen turned 60% to the eyes; "by hand" on (Left watch tab, first row), the panel
            // closed, the left hand back in place, the right on its screen (the wrist panel) gripped
            // and let go twice.
            string s = OpenGear + Tab(40, 4) + Row(50, 0) + Stick(55, "1 0") + Press(65, "right", "b/click")
                + "70 left pose -0.2 1.3 -0.3 0 0 0\n75 right pose -0.34 1.26 -0.19 0 0 0\n"
                + Press(90, "right", "squeeze/value") + Press(110, "right", "squeeze/value");
            string log = Run(Gear0 + "[watchL]\nFaceEyes = 12\n", s, 130, out _);
            var moved = Regex.Matches(log, @"Watch left screen moved by hand: .*; (turn .*)");
            Assert.Equal(2, moved.Count);
            // The angles set in the file (turn 90, tilt 0, sideways -2) hold no part of the turn to the eyes.
            foreach (Match m in moved) Assert.Equal("turn 90, tilt 0, sideways -2 deg.", m.Groups[1].Value.TrimEnd());
        }

        [Fact]
        public void FadesByGaze()
        {
            // Looking at the left hand, a hand above the controller, then ahead again.
            string log = Run(Controller, $"40 head {Pose(Head, new Vector3(-0.2f, -0.1f, 0.3f))}\n70 head 0 1.6 0 0 0 0\n", 110, out _);
            int idle = log.IndexOf("Wrist panel: not looked at"), seen = log.IndexOf("Wrist panel: looked at, fully shown.");
            Assert.True(idle >= 0 && seen > idle && log.LastIndexOf("Wrist panel: not looked at") > seen, log);
        }

        [Fact]
        public void SlotAtUvAndGearCellAgreeWithTheDrawing()
        {
            const string cfg = Controller + "[watchR]\nGearPlace = 4\n";
            Match m = Shown(Run(cfg, "", 90, out _));
            var slot2 = Regex.Match(m.Value, @"\[2 Flashlight @(\d+),(\d+)\]");
            var gear = Regex.Match(m.Value, @"gear @(\d+),(\d+) 88 px");
            Assert.True(slot2.Success && gear.Success, m.Value);
            Vector3 cell = OnPanel(m, slot2.Groups[1].Value, slot2.Groups[2].Value);
            // The right ray from the eyes through slot 2, then the right hand's tip on the gear.
            string log = Run(cfg, $"1 right aim/pose {Pose(Head, cell - Head)}\n40 right aim/pose {Pose(OnPanel(m, gear.Groups[1].Value, gear.Groups[2].Value), Vector3.forward)}\n", 90, out _);
            Assert.Contains("[MimesisVR] Wrist panel: pointing at slot 2 (cell 1).", log);
            Assert.Contains("[MimesisVR] Settings opened", log);
        }
    }
}
