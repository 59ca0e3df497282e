using Xunit;

namespace MimesisVR.Tests
{
    /// <summary>The OpenXR core on the runtime stand-in, asserted on the mod's and the runtime's log.</summary>
    public class XrTests
    {
        [Fact]
        public void FramesAreBegunAndEndedWithTheProjectionLayer()
        {
            string log = Launch.Run("", 100);
            Assert.Contains("[xr] instance created: app 'MimesisVR'", log);
            Assert.Contains("extensions: XR_KHR_D3D11_enable", log);
            Assert.Contains("[MimesisVR] OpenXR runtime: MimesisVR stand-in runtime", log);
            Assert.Contains("[xr] swapchain created: 1440x1584 format 91", log);
            Assert.Contains("[MimesisVR] Session running.", log);
            Assert.Matches(@"\[xr\] frame 1: \d+ layers \(projection 2 views", log);
            Assert.Contains("[MimesisVR] First VR frame submitted", log);
            Assert.Contains("[xr] frame 90 ended", log);
            // Quit ends the session the OpenXR way and frees it.
            Assert.Contains("[MimesisVR] Session state: STOPPING", log);
            Assert.Contains("[xr] session ended after 100 frames", log);
            Assert.Contains("[xr] instance destroyed", log);
        }

        [Fact]
        public void HeadPoseReachesTheEyeCamerasAndRecenterPutsItOnTheGameCamera()
        {
            // Head 10 cm right, 10 cm up, 20 cm forward in the room, turned 30 degrees left.
            string log = Launch.Run("5 head 0.1 1.7 -0.2 30 0 0\n10 key F10\n", 20);
            // Unity's axes: z mirrored; the eyes 3.2 cm either side along the turned head's x.
            Assert.Contains("Recentered on the head at (0.100, 1.700, 0.200) in the room; eyes at (0.072, 1.700, 0.184) / (0.128, 1.700, 0.216)", log);
            // Recentering maps that head onto the game camera.
            Assert.Matches(@"eyes at \(0\.072.*head now at (\([-0-9., ]+\)), game camera at \1\.", log);
        }

        [Fact]
        public void TriggerStickAndGripPoseReachTheControllerInput()
        {
            string log = Launch.Run("10 right trigger/value 1\n12 left thumbstick 0 1\n14 right grip/pose 0.3 1.2 -0.5 0 0 0\n16 right a/click 1\n", 25);
            Assert.Contains("Controller actions bound", log);
            Assert.Contains("[MimesisVR] Controller input: RTrigger 1.00", log);
            Assert.Contains("[MimesisVR] Controller input: left stick (0.00, 1.00)", log);
            Assert.Contains("[MimesisVR] Controller input: right grip moved to (0.30, 1.20, 0.50)", log);
            Assert.Contains("[MimesisVR] Controller input: A pressed", log);
        }

        [Fact]
        public void AHapticPulseReachesTheRuntime()
        {
            // The trigger swings the shovel; the hit (or the miss) is felt in the right hand.
            string log = Launch.Run("10 right trigger/value 1\n12 right trigger/value 0\n", 150);
            Assert.Matches(@"\[xr\] haptic right 0\.080 s amp \d\.\d\d", log);
            Assert.Matches(@"\[MimesisVR\] Haptic right 0\.080 s amp \d\.\d\d freq 0 Hz -> XR_SUCCESS", log);
        }

        [Fact]
        public void QuadLayersGetTheirSwapchainsAndJoinTheFrame()
        {
            string log = Launch.Run("", 10);
            // The HUD is the game's 1920x1080 screen UI; XrQuadLayer makes its swapchain once.
            Assert.Contains("[xr] swapchain created: 1920x1080 format 91", log);
            Assert.Contains("[MimesisVR] HUD swapchain 1920x1080, 3 images.", log);
            Assert.Matches(@"\[xr\] frame 1: \d+ layers \(projection 2 views, quad 1920x1080", log);
        }

        [Fact]
        public void WithoutTheNativeHelperRtSubmitCopiesAndSubmitsOnTheMainThread()
        {
            string log = Launch.Run("", 5);
            Assert.Contains("Native helper not available", log);
            Assert.Contains("using main-thread submit (needs -force-gfx-direct)", log);
            Assert.Contains("main-thread submit.", log);
            // The eye copies went through UnityGraphicsHelper's direct copy, then the frame ended.
            Assert.Contains("[gfx] first DirectCopyResource (non-null dst, non-null src)", log);
            Assert.Matches(@"\[xr\] frame 1: \d+ layers", log);
        }

        [Fact]
        public void WithoutAHeadsetVrStaysOffAndTheGameStillRunsAndQuits()
        {
            string log = Launch.Run("60 key Alpha3\n", 90, env: ("XR_RUNTIME_JSON", "/nonexistent/openxr.json"));
            // One try, one error saying why; the game takes its keys and ends its frames.
            Assert.Contains("xrCreateInstance (no OpenXR runtime", Assert.Single(log.Split('\n'), l => l.StartsWith("[Error]")));
            Assert.DoesNotContain("[xr]", log);
            Assert.Contains("[game] slot 3: Scrap", log);
            Assert.Contains("[Launcher] Quit after 90 frames", log);
        }
    }
}
