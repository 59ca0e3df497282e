using System;
using System.Reflection;
using HarmonyLib;
using Mimic.Actors;
using UnityEngine;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// Item actions follow the hand instead of the gaze (ProtoActor.MyPosWithAngle
    /// is patched). The VR camera is also kept steady while jumping and walking.
    /// </summary>
    internal static class MimesisActions
    {
        // Direct items along the hand (default) instead of the gaze.
        public static bool ByHand = true;

        // Multiplier on the camera jump lift in VR (1 = vanilla).
        public static float JumpLift = 0.45f;

        // No head-bob pitch coupling in VR (FPSCameraInterpolation.Update).
        public static bool NoPitchShift = true;

        private static int _logged;

        public static void Install(Harmony h)
        {
            MethodInfo am = AccessTools.Method(typeof(ProtoActor), "MyPosWithAngle");
            // Without it only the hand direction is lost; the jump and pitch patches below stand
            // on their own.
            if (am == null)
            {
                VRModCore.LogWarning(
                    "[MimesisVR] ProtoActor.MyPosWithAngle not found - actions stay by gaze.");
            }
            else
            {
                h.Patch(am, postfix: new HarmonyMethod(
                    typeof(MimesisActions), "MyPosWithAngle_Postfix"));
                VRModCore.Log("[MimesisVR] Item actions follow the hand (MyPosWithAngle patched).");
            }

            // Camera jump lift: scale jumpHeightScale in VR before the jump
            // offset is started.
            MethodInfo sj = AccessTools.Method(typeof(FPSCameraInterpolation), "StartJumpOffset");
            if (sj != null)
            {
                h.Patch(sj, prefix: new HarmonyMethod(
                    typeof(MimesisActions), nameof(StartJumpOffset_Prefix)));
                VRModCore.Log("[MimesisVR] Jump camera lift patched.");
            }

            // Camera pitch shift: reset the camera root's local Y/Z right
            // after the vanilla update so the VR view stays put.
            try
            {
                // FieldRefAccess throws if a field is missing. The refs are built before Update is
                // patched, so on failure the postfix is never installed and the other patches stay
                // active.
                _yOrigin = AccessTools.FieldRefAccess<FPSCameraInterpolation, float>("yOrigin");
                _zOrigin = AccessTools.FieldRefAccess<FPSCameraInterpolation, float>("zOrigin");
                _jumpY = AccessTools.FieldRefAccess<FPSCameraInterpolation, float>("currentJumpYOffset");
                _camRoot = AccessTools.FieldRefAccess<FPSCameraInterpolation, GameObject>("cameraRoot");
                MethodInfo fu = AccessTools.Method(typeof(FPSCameraInterpolation), "Update");
                if (fu != null)
                {
                    h.Patch(fu, postfix: new HarmonyMethod(
                        typeof(MimesisActions), nameof(CamUpdate_Postfix)));
                    VRModCore.Log("[MimesisVR] Camera pitch shift patched.");
                }
            }
            catch (Exception ce)
            {
                VRModCore.LogWarning("[MimesisVR] Camera pitch shift patch failed: " + ce.Message);
            }
        }

        /// <summary>Item actions (hits, shots, throws) start at the right hand's aim and go
        /// where it points, instead of the gaze.</summary>
        private static void MyPosWithAngle_Postfix(ProtoActor __instance, ref PosWithAngle __result)
        {
            // Errors are swallowed so a failure here leaves the game's gaze result.
            try
            {
                // Without a valid aim (menu open, hand not tracked) the gaze stays. Other actors
                // keep the game's result.
                if (!ByHand || !MimesisInput.VrActive || !MimesisInput.AimValid) return;
                if (!__instance.AmIAvatar()) return;
                Vector3 dir = MimesisInput.AimDir;
                __result.pos = MimesisInput.AimOrigin;
                // The game reads the angle back as Euler degrees: pitch and yaw of the aim, no roll.
                __result.angle = Quaternion.LookRotation(dir).eulerAngles;
                if (_logged < 1)
                {
                    _logged++;
                    VRModCore.Log($"[MimesisVR] Item action by hand: from {__result.pos} toward {dir}.");
                }
            }
            catch { }
        }

        private static AccessTools.FieldRef<FPSCameraInterpolation, float> _yOrigin;
        private static AccessTools.FieldRef<FPSCameraInterpolation, float> _zOrigin;
        private static AccessTools.FieldRef<FPSCameraInterpolation, float> _jumpY;
        private static AccessTools.FieldRef<FPSCameraInterpolation, GameObject> _camRoot;

        /// <summary>Keep the cameraRoot localPosition at its origin plus the jump
        /// offset - x is left as the game set it, Y/Z shifts that move the whole
        /// VR view are removed.</summary>
        private static void CamUpdate_Postfix(FPSCameraInterpolation __instance)
        {
            // Errors are swallowed so a failure here never interrupts the game's own Update.
            try
            {
                // Checked every frame, so toggling NoPitchShift or VR takes effect at once.
                if (!NoPitchShift || !MimesisInput.VrActive) return;
                GameObject cam = _camRoot(__instance);
                if (cam == null) return;
                Transform t = cam.transform;
                // Z gets no jump offset. With yOrigin 1.6 and a jump offset of 0.2, Y becomes 1.8.
                t.localPosition = new Vector3(t.localPosition.x,
                    _yOrigin(__instance) + _jumpY(__instance), _zOrigin(__instance));
            }
            catch { }
        }

        private static FieldInfo _jumpScale;
        /// <summary>
        /// Negative means the original has not been read yet, so this relies on the game's value
        /// being zero or more.
        /// </summary>
        private static float _jumpScaleOrig = -1f;

        private static void StartJumpOffset_Prefix(FPSCameraInterpolation __instance)
        {
            try
            {
                if (_jumpScale == null)
                    _jumpScale = AccessTools.Field(typeof(FPSCameraInterpolation), "jumpHeightScale");
                if (_jumpScale == null) return;
                // Read once, on the first jump and before any scaling, so repeated jumps never
                // compound: an original of 1.0 gives 0.45 on every jump, not 0.2025 on the second.
                // The one value is then shared by all instances.
                if (_jumpScaleOrig < 0f) _jumpScaleOrig = (float)_jumpScale.GetValue(__instance);
                // Outside VR the original is written back, so leaving VR restores the vanilla jump
                // lift.
                _jumpScale.SetValue(__instance,
                    MimesisInput.VrActive ? _jumpScaleOrig * JumpLift : _jumpScaleOrig);
            }
            catch { }
        }
    }
}
