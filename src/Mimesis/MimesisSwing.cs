using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    // Vibration + swing-to-attack. The game reads the trigger as an axis (no button edges), so the
    // swing fires a hold-and-release pulse: hold the trigger while the hand is fast, release on
    // the next frame. One press per swing, cooldown while blocked.
    internal static class MimesisSwing
    {
        public static int Mode = 2;          // 0 off, 1 hold RT (block), 2 swing to attack (melee)
        public static float Threshold = 1.8f; // hand speed m/s for a swing
        public static bool Haptics = true;

        // Right-controller pulses play back-to-back
        private static readonly Queue<(float sec, float amp)> _pulses = new Queue<(float, float)>();
        private static float _pulseFree;
        public static void PulseSwing() { Pulse(0.06f, 0.5f); }
        public static void PulseHit()   { Pulse(0.08f, 1.0f, 3); }   // 3 quick strong pulses: attack succeeded
        public static void PulseMiss()  { Pulse(0.08f, 0.55f, 2); }  // 2 medium pulses: no hit
        public static void PulseReady() { Pulse(0.04f, 0.3f); }      // 1 short pulse: you can attack again
        private static void Pulse(float sec, float amp, int count = 1)
        {
            for (var i = 0; i < count; i++) _pulses.Enqueue((sec, amp));
        }

        private static float _swingAt = -1f;
        private static float _hitDelay = 0.6f;
        private static bool _impactDone = true;

        // Vibration test: four pulses on the right controller at different frequencies, the last one the shortest
        private static readonly List<(float at, float sec, float amp, float freq, string name)> _test =
            new List<(float, float, float, float, string)>();

        public static void StartVibrationTest()
        {
            _test.Clear();
            _test.Add((0f, 0.4f, 1f, 0f, "1: 0.4 s, default frequency"));
            _test.Add((0.9f, 0.4f, 1f, 160f, "2: 0.4 s, 160 Hz"));
            _test.Add((1.8f, 0.4f, 1f, 320f, "3: 0.4 s, 320 Hz"));
            _test.Add((2.7f, -1f, 1f, 0f, "4: shortest pulse"));
            _testStart = Time.unscaledTime;
            var c = MimesisInput.Controllers;
            if (c != null) c._hapticLogged = 0;
            VRModCore.Log("[MimesisVR] Vibration test started (right controller): 4 pulses.");
        }
        private static float _testStart;

        public static void Update()
        {
            if (_pulses.Count > 0 && Time.unscaledTime >= _pulseFree)
            {
                var cc = MimesisInput.Controllers;
                var p = _pulses.Dequeue();
                cc?.Vibrate(true, p.sec, p.amp);
                // The next queued pulse waits until this one has ended plus a 0.12 s gap, and only
                // one pulse is taken per Update. For example, PulseHit's three 0.08 s pulses start
                // 0.2 s apart.
                _pulseFree = Time.unscaledTime + p.sec + 0.12f;
            }

            if (_test.Count == 0) return;
            var c = MimesisInput.Controllers;
            // The test is dropped if the controllers disappear.
            if (c == null) { _test.Clear(); return; }
            var t = Time.unscaledTime - _testStart;
            // Every pulse whose start time has passed fires in the same frame. These calls bypass
            // the pulse queue, so they can overlap queued pulses.
            while (_test.Count > 0 && t >= _test[0].at)
            {
                var p = _test[0]; _test.RemoveAt(0);
                VRModCore.Log($"[MimesisVR] Vibration test pulse {p.name}");
                c.Vibrate(true, p.sec, p.amp, p.freq);
            }
        }

        public static void Install(Harmony h)
        {
            // Hit confirmation = ResolvePacket_HitTargetSig on the actor, patched directly.
            var m = AccessTools.Method(typeof(Mimic.Actors.ProtoActor), "ResolvePacket_HitTargetSig");
            // Without this patch _impactDone is only set by the timeout, so every swing ends with
            // the miss pulse.
            if (m == null) { VRModCore.LogWarning("[MimesisVR] ResolvePacket_HitTargetSig not found - no vibration on impact."); return; }
            h.Patch(m, postfix: new HarmonyMethod(typeof(MimesisSwing), "Hit_Postfix"));
        }
        private static void Hit_Postfix(HitTargetSig sig)
        {
            try
            {
                if (!Haptics || sig == null || sig.targetHitInfos == null || sig.targetHitInfos.Count == 0) return;
                var p = MimesisInput.LocalActor;
                // Only hits made by the local actor count.
                if (p == null || ((ReluProtocol.IActorMsg)sig).actorID != p.ActorID) return;
                PulseHit();
                // _swingAt starts at -1, meaning no swing has happened yet.
                if (_swingAt > 0f && !_impactDone)
                {
                    var dt = Time.unscaledTime - _swingAt;
                    // Only hits arriving 0.1 to 2 s after the swing tune the expected impact time.
                    // Each one moves it halfway toward the measured delay, so 0.6 followed by a
                    // hit at 0.4 gives 0.5.
                    if (dt > 0.1f && dt < 2f) _hitDelay = Mathf.Lerp(_hitDelay, dt, 0.5f);
                }
                _impactDone = true;
                // Hit and swing logging share _logged, so the two caps of 40 and 20 count
                // together.
                if (_logged < 40) { _logged++; VRModCore.Log($"[MimesisVR] Hit landed on {sig.targetHitInfos.Count} target(s), {Time.unscaledTime - _swingAt:F2} s after the swing."); }
            }
            catch { }
        }

        public static bool MeleeInHand { get; private set; }
        public static bool BlockButton => Mode == 1 && MeleeInHand;

        private static Vector3 _prevPos;
        private static bool _hasPrev;
        private static bool _releaseNext;
        private static bool _wasBlocked;
        private static bool _waitingReady;
        private static float _cooldownUntil;
        private static float _speed;
        private static int _logged;

        // Returns whether to synthesize a press (first frame) and release (next frame) on RT.
        public static void Tick(out bool press, out bool release)
        {
            press = false;
            release = false;
            // The release is decided before any early return, so a synthesized press is always
            // followed by a release on the next tick, even if tracking drops.
            if (_releaseNext) { _releaseNext = false; release = true; }

            var p = MimesisInput.LocalActor;
            var c = MimesisInput.Controllers;
            MeleeInHand = false;
            if (p == null || c == null || !c.Ready || !c.RightPoseValid || !MimesisInput.VrActive)
            {
                // Forgetting the previous position makes the first valid frame after a gap read
                // speed 0 instead of a jump across the gap.
                _hasPrev = false;
                return;
            }

            try
            {
                var item = p.GetHandheldItem();
                if (item != null && item.TryCastMasterInfo<Bifrost.Cooked.ItemEquipmentInfo>(out var eq) &&
                    eq != null && eq.WeaponType == Bifrost.ConstEnum.WeaponType.Blunt)
                    MeleeInHand = true;
            }
            catch { }

            // The floor keeps the division finite when the frame delta is zero.
            var dt = Mathf.Max(0.001f, Time.unscaledDeltaTime);
            var pos = c.RightPos;
            var rawSpeed = _hasPrev ? (pos - _prevPos).magnitude / dt : 0f;
            _prevPos = pos;
            _hasPrev = true;
            // Half old speed plus half new sample. From rest, one 4 m/s frame reads 2.0, which
            // already passes the default 1.8 threshold.
            _speed = Mathf.Lerp(_speed, rawSpeed, 0.5f);

            // Attack state in this game is InputBlockReason.TemporaryAllAction: during a swing it
            // no longer lets new inputs through. After the expected impact time without a hit:
            // 2 medium pulses = miss. When the block ends: 1 short pulse = ready again.
            var busy = false;
            try { busy = p.IsInputBlocked(Mimic.Actors.InputBlockReason.TemporaryAllAction); }
            catch { }
            // The miss window closes at the expected impact time plus 0.1 s, which is 0.7 s after
            // the swing with the default 0.6. Setting _impactDone gives one miss per swing. A hit
            // arriving later still pulses but no longer tunes the delay.
            if (!_impactDone && _swingAt > 0f && Time.unscaledTime - _swingAt >= _hitDelay + 0.1f)
            {
                _impactDone = true;                    // the window is over, no hit: miss
                if (Haptics) PulseMiss();
            }
            // The ready pulse needs a blocked state seen on an earlier tick that has now ended.
            // _wasBlocked holds the previous tick's state.
            if (_waitingReady && _wasBlocked && !busy)
            {
                _waitingReady = false;
                if (Haptics) PulseReady();
            }
            _wasBlocked = busy;

            if (!MeleeInHand || Mode == 0 || MimesisInput.PanelVisible || MimesisSettingsUI.BlockGame) return;
            // No new swing while the attack block is active or within 0.5 s of the last one.
            if (busy || Time.unscaledTime < _cooldownUntil) return;

            if (_speed >= Threshold)
            {
                press = true;
                _releaseNext = true;
                _cooldownUntil = Time.unscaledTime + 0.5f;
                _waitingReady = true;
                _swingAt = Time.unscaledTime;
                _impactDone = false;
                if (Haptics) PulseSwing();
                if (_logged < 20) { _logged++; VRModCore.Log($"[MimesisVR] Swing: hit started at hand speed {_speed:F1} m/s."); }
            }
        }
    }
}
