using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityVRMod.Core;

namespace UnityVRMod.Features.VRVisualization.OpenXR
{
    /// <summary>
    /// Both Touch controllers through one OpenXR action set: poses, triggers, grips, sticks,
    /// buttons and haptics. Sync runs once per frame before the game reads its input; poses are
    /// located in the rig's reference space and turned into Unity's left-handed axes, so they can
    /// be used as rig-local transforms directly.
    /// </summary>
    internal sealed class XrControllerInput
    {
        /// <summary>Indices into Buttons; MimesisInput keeps arrays of 11, so stay below 11.</summary>
        public enum B { A, B, X, Y, LStick, RStick, Menu, ThumbTouchL, ThumbTouchR, TriggerTouchL, TriggerTouchR }
        /// <summary>Indices into Axes.</summary>
        public enum F { LTrigger = 0, RTrigger = 1, LGrip = 2, RGrip = 3 }

        /// <summary>Frequency for all pulses in Hz; 0 lets the runtime choose.</summary>
        public static float HapticFrequency;

        public bool Ready;
        public bool LeftPoseValid, RightPoseValid;
        public Vector3 LeftPos, RightPos, LeftAimPos, RightAimPos;
        public Quaternion LeftRot = Quaternion.identity, RightRot = Quaternion.identity;
        public Quaternion LeftAimRot = Quaternion.identity, RightAimRot = Quaternion.identity;
        public Vector2 LeftStick, RightStick;
        public readonly bool[] Buttons = new bool[11];
        public readonly float[] Axes = new float[4];
        /// <summary>Haptic calls logged so far; MimesisSwing's vibration test resets it.</summary>
        public int _hapticLogged;

        const string Profile = "/interaction_profiles/oculus/touch_controller";
        readonly ulong _session, _space;
        ulong _set, _left, _right;
        ulong _grip, _aim, _trigger, _squeeze, _stick, _haptic;
        readonly ulong[] _gripSpace = new ulong[2], _aimSpace = new ulong[2];
        // Button actions by B index, each bound to one hand's path.
        readonly ulong[] _btn = new ulong[11];
        IntPtr _activeSet;

        public XrControllerInput(ulong instance, ulong session, ulong space)
        {
            _session = session; _space = space;
            try { Create(instance); }
            catch (Exception ex) { VRModCore.LogError("[MimesisVR] Controller actions failed:", ex); }
        }

        void Check(XrResult r, string what)
        {
            if (r != XrResult.XR_SUCCESS) throw new InvalidOperationException(what + " -> " + r);
        }

        ulong Path(ulong instance, string p)
        {
            Check(OpenXRAPI.xrStringToPath(instance, p, out ulong path), "xrStringToPath " + p);
            return path;
        }

        ulong Action(string name, XrActionType type, bool perHand)
        {
            // Per-hand actions carry both subaction paths so one action serves each side; the
            // button actions are single-hand and need none.
            var sub = new[] { _left, _right };
            var h = GCHandle.Alloc(sub, GCHandleType.Pinned);
            try
            {
                var ci = new XrActionCreateInfo
                {
                    type = XrStructureType.XR_TYPE_ACTION_CREATE_INFO,
                    actionName = name, localizedActionName = name, actionType = type,
                    countSubactionPaths = perHand ? 2u : 0u,
                    subactionPaths = perHand ? h.AddrOfPinnedObject() : IntPtr.Zero
                };
                Check(OpenXRAPI.xrCreateAction(_set, in ci, out ulong action), "xrCreateAction " + name);
                return action;
            }
            finally { h.Free(); }
        }

        void Create(ulong instance)
        {
            var si = new XrActionSetCreateInfo
            {
                type = XrStructureType.XR_TYPE_ACTION_SET_CREATE_INFO,
                actionSetName = "gameplay", localizedActionSetName = "Gameplay", priority = 0
            };
            Check(OpenXRAPI.xrCreateActionSet(instance, in si, out _set), "xrCreateActionSet");
            _left = Path(instance, "/user/hand/left");
            _right = Path(instance, "/user/hand/right");
            _grip = Action("grip_pose", XrActionType.XR_ACTION_TYPE_POSE_INPUT, true);
            _aim = Action("aim_pose", XrActionType.XR_ACTION_TYPE_POSE_INPUT, true);
            _trigger = Action("trigger", XrActionType.XR_ACTION_TYPE_FLOAT_INPUT, true);
            _squeeze = Action("squeeze", XrActionType.XR_ACTION_TYPE_FLOAT_INPUT, true);
            _stick = Action("thumbstick", XrActionType.XR_ACTION_TYPE_VECTOR2F_INPUT, true);
            _haptic = Action("haptic", XrActionType.XR_ACTION_TYPE_VIBRATION_OUTPUT, true);

            var b = new List<XrActionSuggestedBinding>();
            void Bind(ulong action, string path) => b.Add(new XrActionSuggestedBinding { action = action, binding = Path(instance, path) });
            foreach (var side in new[] { "left", "right" })
            {
                var hand = "/user/hand/" + side;
                Bind(_grip, hand + "/input/grip/pose");
                Bind(_aim, hand + "/input/aim/pose");
                Bind(_trigger, hand + "/input/trigger/value");
                Bind(_squeeze, hand + "/input/squeeze/value");
                Bind(_stick, hand + "/input/thumbstick");
                Bind(_haptic, hand + "/output/haptic");
            }
            // The button order follows B.
            var buttons = new[]
            {
                "right/input/a/click", "right/input/b/click", "left/input/x/click", "left/input/y/click",
                "left/input/thumbstick/click", "right/input/thumbstick/click", "left/input/menu/click",
                "left/input/thumbstick/touch", "right/input/thumbstick/touch",
                "left/input/trigger/touch", "right/input/trigger/touch"
            };
            for (int i = 0; i < buttons.Length; i++)
            {
                _btn[i] = Action("btn_" + ((B)i).ToString().ToLowerInvariant(), XrActionType.XR_ACTION_TYPE_BOOLEAN_INPUT, false);
                Bind(_btn[i], "/user/hand/" + buttons[i]);
            }

            var arr = b.ToArray();
            var h = GCHandle.Alloc(arr, GCHandleType.Pinned);
            try
            {
                var sb = new XrInteractionProfileSuggestedBinding
                {
                    type = XrStructureType.XR_TYPE_INTERACTION_PROFILE_SUGGESTED_BINDING,
                    interactionProfile = Path(instance, Profile),
                    countSuggestedBindings = (uint)arr.Length, suggestedBindings = h.AddrOfPinnedObject()
                };
                Check(OpenXRAPI.xrSuggestInteractionProfileBindings(instance, in sb), "xrSuggestInteractionProfileBindings");
            }
            finally { h.Free(); }

            var sets = new[] { _set };
            var hs = GCHandle.Alloc(sets, GCHandleType.Pinned);
            try
            {
                var ai = new XrSessionActionSetsAttachInfo
                { type = XrStructureType.XR_TYPE_SESSION_ACTION_SETS_ATTACH_INFO, countActionSets = 1, actionSets = hs.AddrOfPinnedObject() };
                Check(OpenXRAPI.xrAttachSessionActionSets(_session, in ai), "xrAttachSessionActionSets");
            }
            finally { hs.Free(); }

            for (int i = 0; i < 2; i++)
            {
                ulong sub = i == 0 ? _left : _right;
                // Identity offsets: the runtime's grip and aim poses are used as they are.
                var ci = new XrActionSpaceCreateInfo
                {
                    type = XrStructureType.XR_TYPE_ACTION_SPACE_CREATE_INFO, action = _grip, subactionPath = sub,
                    poseInActionSpace = new XrPosef { orientation = new XrQuaternionf { w = 1f } }
                };
                Check(OpenXRAPI.xrCreateActionSpace(_session, in ci, out _gripSpace[i]), "xrCreateActionSpace grip");
                ci.action = _aim;
                Check(OpenXRAPI.xrCreateActionSpace(_session, in ci, out _aimSpace[i]), "xrCreateActionSpace aim");
            }
            // Sync reads this every frame, so it lives in unmanaged memory for the session.
            _activeSet = Marshal.AllocHGlobal(Marshal.SizeOf<XrActiveActionSet>());
            Marshal.StructureToPtr(new XrActiveActionSet { actionSet = _set }, _activeSet, false);
            VRModCore.Log($"[MimesisVR] Controller actions bound ({arr.Length} bindings, {Profile}).");
        }

        /// <summary>Syncs the actions and reads every state; time is the frame's predicted display time.</summary>
        public void Sync(long time)
        {
            if (_activeSet == IntPtr.Zero) return;
            var si = new XrActionsSyncInfo { type = XrStructureType.XR_TYPE_ACTIONS_SYNC_INFO, countActiveActionSets = 1, activeActionSets = _activeSet };
            var r = OpenXRAPI.xrSyncActions(_session, in si);
            // Not focused means no input this frame (another app has it): release everything
            // rather than keep stale presses, and the hands keep their last pose.
            if (r != XrResult.XR_SUCCESS)
            {
                Array.Clear(Buttons, 0, Buttons.Length); Array.Clear(Axes, 0, Axes.Length);
                LeftStick = RightStick = Vector2.zero;
                if (r < 0 && _syncFails++ % 300 == 0) VRModCore.LogWarning("[MimesisVR] xrSyncActions -> " + r);
                Ready = false;
                return;
            }
            for (int i = 0; i < Buttons.Length; i++) Buttons[i] = GetBool(_btn[i], 0);
            Axes[(int)F.LTrigger] = GetFloat(_trigger, _left);
            Axes[(int)F.RTrigger] = GetFloat(_trigger, _right);
            Axes[(int)F.LGrip] = GetFloat(_squeeze, _left);
            Axes[(int)F.RGrip] = GetFloat(_squeeze, _right);
            LeftStick = GetStick(_left);
            RightStick = GetStick(_right);
            LeftPoseValid = Locate(_gripSpace[0], time, ref LeftPos, ref LeftRot) & Locate(_aimSpace[0], time, ref LeftAimPos, ref LeftAimRot);
            RightPoseValid = Locate(_gripSpace[1], time, ref RightPos, ref RightRot) & Locate(_aimSpace[1], time, ref RightAimPos, ref RightAimRot);
            Ready = true;
            LogFirstUse();
        }
        int _syncFails;

        // The first use of each input is logged once per session: enough to tell from a log
        // whether the controllers reach the mod, without a line per press.
        readonly bool[] _seen = new bool[19];
        readonly Vector3[] _firstPos = new Vector3[2];
        // Checked before the line is built, so a held input costs no string each frame.
        bool First(int i) => !_seen[i] && (_seen[i] = true);
        static void Seen(string what) => VRModCore.Log("[MimesisVR] Controller input: " + what);

        void LogFirstUse()
        {
            for (int i = 0; i < Buttons.Length; i++) if (Buttons[i] && First(i)) Seen(((B)i) + " pressed");
            for (int i = 0; i < Axes.Length; i++) if (Axes[i] > 0.5f && First(11 + i)) Seen($"{(F)i} {Axes[i]:F2}");
            if (LeftStick.sqrMagnitude > 0.25f && First(15)) Seen("left stick " + LeftStick.ToString("F2"));
            if (RightStick.sqrMagnitude > 0.25f && First(16)) Seen("right stick " + RightStick.ToString("F2"));
            // A pose counts once it moved 5 cm from where it was first tracked.
            for (int h = 0; h < 2; h++)
            {
                if (!(h == 0 ? LeftPoseValid : RightPoseValid)) continue;
                var p = h == 0 ? LeftPos : RightPos;
                if (_firstPos[h] == Vector3.zero) _firstPos[h] = p;
                else if ((p - _firstPos[h]).sqrMagnitude > 0.0025f && First(17 + h))
                    Seen($"{(h == 0 ? "left" : "right")} grip moved to {p.ToString("F2")}, aim {(h == 0 ? LeftAimPos : RightAimPos).ToString("F2")}");
            }
        }

        XrActionStateGetInfo Info(ulong action, ulong sub) =>
            new XrActionStateGetInfo { type = XrStructureType.XR_TYPE_ACTION_STATE_GET_INFO, action = action, subactionPath = sub };

        bool GetBool(ulong action, ulong sub)
        {
            var s = new XrActionStateBoolean { type = XrStructureType.XR_TYPE_ACTION_STATE_BOOLEAN };
            return OpenXRAPI.xrGetActionStateBoolean(_session, Info(action, sub), ref s) == XrResult.XR_SUCCESS
                   && s.isActive != 0 && s.currentState != 0;
        }

        float GetFloat(ulong action, ulong sub)
        {
            var s = new XrActionStateFloat { type = XrStructureType.XR_TYPE_ACTION_STATE_FLOAT };
            return OpenXRAPI.xrGetActionStateFloat(_session, Info(action, sub), ref s) == XrResult.XR_SUCCESS
                   && s.isActive != 0 ? Mathf.Clamp01(s.currentState) : 0f;
        }

        Vector2 GetStick(ulong sub)
        {
            var s = new XrActionStateVector2f { type = XrStructureType.XR_TYPE_ACTION_STATE_VECTOR2F };
            return OpenXRAPI.xrGetActionStateVector2f(_session, Info(_stick, sub), ref s) == XrResult.XR_SUCCESS
                   && s.isActive != 0 ? new Vector2(s.currentState.x, s.currentState.y) : Vector2.zero;
        }

        /// <summary>Keeps the last pose when tracking drops, so a hand freezes instead of jumping to the origin.</summary>
        bool Locate(ulong space, long time, ref Vector3 pos, ref Quaternion rot)
        {
            var loc = new XrSpaceLocation { type = XrStructureType.XR_TYPE_SPACE_LOCATION };
            if (OpenXRAPI.xrLocateSpace(space, _space, time, ref loc) != XrResult.XR_SUCCESS) return false;
            const ulong need = XrConst.ORIENTATION_VALID | XrConst.POSITION_VALID;
            if ((loc.locationFlags & need) != need) return false;
            pos = ToUnity(loc.pose.position);
            rot = ToUnity(loc.pose.orientation);
            return true;
        }

        /// <summary>OpenXR is right-handed with -Z forward, Unity left-handed with +Z forward: z is
        /// mirrored, and for the rotation x and y flip (written here as -z, -w, the same rotation).</summary>
        public static Vector3 ToUnity(XrVector3f v) => new Vector3(v.x, v.y, -v.z);
        public static Quaternion ToUnity(XrQuaternionf q) => new Quaternion(q.x, q.y, -q.z, -q.w);

        public void Vibrate(bool right, float seconds, float amplitude) => Vibrate(right, seconds, amplitude, HapticFrequency);

        /// <summary>seconds below 0 asks for the runtime's shortest pulse; frequency 0 for its default.</summary>
        public void Vibrate(bool right, float seconds, float amplitude, float frequencyHz)
        {
            if (_haptic == 0) return;
            var info = new XrHapticActionInfo { type = XrStructureType.XR_TYPE_HAPTIC_ACTION_INFO, action = _haptic, subactionPath = right ? _right : _left };
            var v = new XrHapticVibration
            {
                type = XrStructureType.XR_TYPE_HAPTIC_VIBRATION,
                duration = seconds < 0f ? XrConst.MIN_HAPTIC_DURATION : (long)(seconds * 1e9),
                frequency = Mathf.Max(0f, frequencyHz),
                amplitude = Mathf.Clamp01(amplitude)
            };
            var r = OpenXRAPI.xrApplyHapticFeedback(_session, in info, in v);
            // Pulses come many per second while holding things; the first few show that the
            // path works (or why not) without flooding the log.
            if (_hapticLogged < 5)
            {
                _hapticLogged++;
                VRModCore.Log($"[MimesisVR] Haptic {(right ? "right" : "left")} {seconds:F3} s amp {amplitude:F2} freq {frequencyHz:F0} Hz -> {r}");
            }
        }

        /// <summary>Destroying the action set also destroys its actions; the action spaces go first.</summary>
        public void Dispose()
        {
            Ready = false;
            foreach (var s in _gripSpace) if (s != 0) OpenXRAPI.xrDestroySpace(s);
            foreach (var s in _aimSpace) if (s != 0) OpenXRAPI.xrDestroySpace(s);
            if (_set != 0) OpenXRAPI.xrDestroyActionSet(_set);
            _set = 0; _haptic = 0;
            if (_activeSet != IntPtr.Zero) { Marshal.FreeHGlobal(_activeSet); _activeSet = IntPtr.Zero; }
        }
    }
}
