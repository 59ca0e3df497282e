using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using static MimesisVR.Tests.Script;

namespace MimesisVR.Tests
{
    /// <summary>The mod's jobs as the game stand-in sees them: controller input through the launcher,
    /// the game's reactions in its "[game]" log lines.</summary>
    public class GameTests
    {
        static string[] Lines(string log, string start) =>
            log.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(start)).ToArray();

        [Fact]
        public void BoundButtonReachesTheGameAndThePromptShowsItsVrLabel()
        {
            // The hand points away from the item and back, so the prompt shows again once VR runs.
            string log = Launch.Run("20 right pose 0.2 1.3 -0.3 60 0 0\n30 right pose 0.2 1.3 -0.3 0 0 0\n"
                + Press(40, "right", "squeeze/value"), 90);
            Assert.Contains("[MimesisVR] Game input patches installed.", log);
            // Interact is on the right grip: the prompt names it, and the grip picks the item up.
            Assert.Contains("[game] prompt [RG] take Battery(Clone)", log);
            Assert.Contains("[game] picked up Battery into slot 4", log);
        }

        [Fact]
        public void StandardLayoutDrivesEachGameAction()
        {
            string script = Press(30, "right", "a/click") + Press(45, "left", "x/click") + Press(60, "left", "squeeze/value")
                + Press(75, "right", "thumbstick/click") + Press(90, "left", "trigger/value") + Press(105, "right", "trigger/value")
                + Press(130, "left", "y/click") + Press(145, "right", "b/click");
            string log = Launch.Run(script, 170);
            foreach (string reaction in new[]
            {
                "[game] jump", "[game] status screen shown", "[game] voice on", "[game] voice off", "[game] reload",
                "[game] secondary action: Shovel", "[game] swing Shovel", "[game] emote wheel shown", "[game] dropped Shovel",
            })
                Assert.Contains(reaction, log);
            // The wheel keeps the cursor captured in VR, so no menu panel opens for it.
            Assert.DoesNotContain("[game] menu", log);
        }

        [Fact]
        public void StickWalksWhereTheHeadTurnedTheBody()
        {
            // Yaw -90 turns the head to the right; the body follows it, and forward on the stick walks along +x.
            string log = Launch.Run("20 head 0 1.6 0 -90 0 0\n40 left thumbstick 0 1\n130 left thumbstick 0 0\n", 160);
            string last = Lines(log, "[game] avatar at").Last();
            float[] n = last.Replace("[game] avatar at (", "").Replace(")", "").Replace(" yaw", ",")
                .Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            Assert.InRange(n[3], 89f, 91f);
            Assert.True(n[0] > 1.5f, last);
            Assert.InRange(n[2], -0.2f, 0.2f);
            Assert.Contains("[game] puppet: walk", log);
        }

        [Fact]
        public void SwingingTheShovelHitsTheDummyAndTheHandFeelsIt()
        {
            // A fast forward jab of the right hand (0.3 m in one frame) is a swing.
            string log = Launch.Run("40 right pose 0.2 1.3 -0.2 0 0 0\n41 right pose 0.2 1.3 -0.5 0 0 0\n", 120);
            Assert.Contains("[MimesisVR] Swing: hit started", log);
            Assert.Contains("[MimesisVR] Item action by hand", log);
            Assert.Contains("[game] swing Shovel", log);
            Assert.Contains("[game] hit result for actor 7: 1 target(s)", log);
            Assert.Contains("[MimesisVR] Hit landed on 1 target(s)", log);
            Assert.Contains("[xr] haptic right", log);
        }

        [Fact]
        public void MenuIsSteppedByTheStickAndPressedWithAAndB()
        {
            string script = Press(30, "left", "menu/click")
                // Down: Settings; eased to 0.5 and pushed again it stays latched, at 0.3 it re-arms.
                + "50 left thumbstick 0 -1\n54 left thumbstick 0 -0.5\n58 left thumbstick 0 -1\n62 left thumbstick 0 -0.3\n"
                + Press(65, "right", "a/click")                     // opens Settings
                + Press(80, "left", "thumbstick", "1 0", "0 0")      // right: Graphics
                + Press(95, "right", "b/click")                     // back to the pause menu
                + Press(110, "left", "menu/click");                 // leaves the menus
            string log = Launch.Run(script, 140);
            string[] game = Lines(log, "[game] menu");
            Assert.Equal(new[]
            {
                "[game] menu PauseMenu opened, selected Resume", "[game] menu PauseMenu: selected Settings",
                "[game] menu PauseMenu: pressed Settings", "[game] menu Settings opened, selected Sound",
                "[game] menu Settings: selected Graphics", "[game] menu Settings: back", "[game] menu Settings closed",
                "[game] menu PauseMenu closed",
            }, game);
            Assert.Contains("[MimesisVR] Game menu: menus closed by the menu button.", log);
            Assert.EndsWith("[game] cursor captured (Locked)", Lines(log, "[game] cursor").Last());
        }

        [Fact]
        public void MenuButtonsArePressedByTheLaserAndTheGrip()
        {
            // The menu panel is 1.25 m wide, 0.9 m ahead and 8 cm below the eyes; the right aim points
            // straight at a button from 40 cm in front of it: "Settings", then "Graphics", then at nothing.
            string script = Press(30, "left", "menu/click") + "40 right pose 0 1.5526 -0.5 0 0 0\n" + Press(50, "right", "squeeze/value")
                + "60 right pose 0.136 1.585 -0.5 0 0 0\n" + Press(70, "right", "squeeze/value")
                + "80 right pose 0.2 1.3 -0.3 0 60 0\n" + Press(90, "right", "squeeze/value");
            string[] game = Lines(Launch.Run(script, 110), "[game] menu");
            Assert.Equal(new[]
            {
                "[game] menu PauseMenu opened, selected Resume", "[game] menu PauseMenu: pressed Settings",
                "[game] menu Settings opened, selected Sound", "[game] menu Settings: pressed Graphics",
            }, game);
        }

        [Fact]
        public void EmoteWheelPicksByTheHandAndByTheOtherStick()
        {
            // Y held, the left hand 8 cm up, Y released; later the right stick pushed down while Y is held.
            string log = Launch.Run("30 left y/click 1\n40 left pose -0.2 1.38 -0.3 0 0 0\n50 left y/click 0\n"
                + "400 left y/click 1\n410 right thumbstick 0 -1\n420 left y/click 0\n425 right thumbstick 0 0\n", 440);
            Assert.Equal(new[] { "[game] emote wheel closed: Wave", "[game] emote wheel closed: Dance" }, Lines(log, "[game] emote wheel closed"));
            Assert.Contains("[game] emote Wave plays", log);
        }

        [Fact]
        public void HazardHurtsWhileStoodInAndKillsIntoTheDeathScreen()
        {
            // Walk into the hazard (z 2..3), back out, key 2 as a marker, in again until dead; then stick and A.
            string script = "30 left thumbstick 0 1\n120 left thumbstick 0 0\n250 left thumbstick 0 -1\n290 left thumbstick 0 0\n"
                + "395 key Alpha2\n400 left thumbstick 0 1\n440 left thumbstick 0 0\n600 left thumbstick 0 1\n" + Press(610, "right", "a/click");
            string log = Run("[ui]\nDarkScreens2 = 5\n", script, 640, out _);
            int marker = log.IndexOf("[game] slot 2"), died = log.IndexOf("[game] avatar died");
            Assert.Equal(new[] { "[game] hurt, health 0.70", "[game] hurt, health 0.60", "[game] hurt, health 0.50", "[game] hurt, health 0.40" },
                Lines(log[..marker], "[game] hurt"));
            Assert.Contains("[xr] haptic left 0.120 s", log[..marker]);
            Assert.Contains("[MimesisVR] Screen effect 'UIScreenEffect_Blood'", log);
            Assert.True(died > marker, log);
            Assert.Contains("[MimesisVR] Dark full-screen UI 'Dark' (parent 'UIPrefab_Death(Clone)') - opacity capped to 0.25 in VR.", log);
            Assert.DoesNotContain("[game] avatar at", log[died..]);
            Assert.DoesNotContain("[game] jump", log[died..]);
        }

        [Fact]
        public void TurnStickSwitchesTheSlotAndSnapsOncePerPush()
        {
            // Snap: pushed, eased to 0.5 (still latched), pushed again, at 0.3 re-armed, pushed: two snaps.
            string log = Launch.Run(Stick(40, "0 -1") + Stick(60, "0 -1") + Stick(80, "0 1") + "100 right thumbstick 1 0\n"
                + "105 right thumbstick 0.5 0\n110 right thumbstick 1 0\n115 right thumbstick 0.3 0\n120 right thumbstick 1 0\n125 right thumbstick 0 0\n", 160);
            Assert.Equal(new[] { "[game] slot 2: Flashlight", "[game] slot 3: Scrap", "[game] slot 2: Flashlight" },
                Lines(log, "[game] slot"));
            Assert.EndsWith("yaw 90.00", Lines(log, "[game] avatar at").Last());
        }

        [Fact]
        public void OtherGraphicsApiWritesBootConfigAndKeepsVrOff()
        {
            string game = Launch.NewGameDir();
            string[] vulkan = { "--gfx", "Vulkan" };
            string log = Launch.Run("", 10, game, vulkan);
            string boot = Path.Combine(game, "MIMESIS_Data", "boot.config");
            Assert.Contains("VR needs Direct3D 11", log);
            Assert.Contains("force-d3d11=1", File.ReadAllText(boot));
            Assert.DoesNotContain("[xr] session", log);
            // A second start finds a force-d3d11 line (any value, case or indent), leaves the file
            // as it is and asks for the launch option instead.
            File.WriteAllText(boot, "a=1\n  Force-D3D11=0");
            Assert.Contains("-force-d3d11", Launch.Run("", 5, game, vulkan));
            Assert.Equal("a=1\n  Force-D3D11=0", File.ReadAllText(boot));
        }
    }
}
