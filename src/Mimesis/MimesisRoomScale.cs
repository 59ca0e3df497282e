using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Mimic.Actors;
using Mimic.Animation;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// ROOM-SCALE walking. Move the character with the headset in a way the game
    /// itself understands, so its own animation comes with it.
    ///
    /// The headset's horizontal offset from the recentre point is turned into a
    /// per-frame move (at most 0.5 m) and applied with CharacterController.Move, so
    /// the body collides with the world. Whatever the body actually moved is folded
    /// back into the recentre point on the next step.
    /// </summary>
    internal static class MimesisRoomScale
    {
        public static bool Enabled = true;

        // While room-scale is moving the body, a Harmony prefix on PuppetScript.Stop
        // replaces the stop with PuppetScript.Move along the recent velocity, so the
        // walk animation keeps playing instead of snapping back to idle.
        public static bool WalkAnimation = true;
        static int _lastFrame = -1;
        static Vector3 _vel;
        static float _velTime;

        // Cached reflection (set up on first use in Stop_Prefix).
        static FieldInfo _puppetField;
        static PropertyInfo _walkProp, _runProp;

        public static void Install(Harmony h)
        {
            var stop = AccessTools.Method(typeof(PuppetScript), "Stop");
            if (stop == null)
            {
                VRModCore.LogWarning("[MimesisVR] PuppetScript.Stop not found - no walk animation for room-scale.");
                return;
            }
            h.Patch(stop, prefix: new HarmonyMethod(typeof(MimesisRoomScale), "Stop_Prefix"));
            VRModCore.Log("[MimesisVR] Room-scale walk animation patched (PuppetScript.Stop).");
        }

        // Returning false skips the game's own Stop.
        static bool Stop_Prefix(PuppetScript __instance)
        {
            try
            {
                if (!WalkAnimation || !Enabled || !MimesisInput.VrActive) return true;     // game decides to stop

                // Decay also refreshes _velTime, so while the velocity is fading only the 0.05
                // threshold ends the walk. At rate 4, fading from 1 m/s to 0.05 m/s takes about
                // 0.75 s.
                bool moving = Time.unscaledTime - _velTime <= 0.35f && _vel.magnitude >= 0.05f;
                if (!moving) return true;                                      // nobody walking: let it stop

                ProtoActor a = MimesisInput.LocalActor;
                if (a == null) return true;
                if (_puppetField == null)
                    _puppetField = typeof(ProtoActor).GetField("puppet",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                // Puppets other than the local actor's stop as the game intends.
                if (_puppetField?.GetValue(a) != __instance) return true;      // only this actor's puppet
                // The actor's own walk and run speeds, with fallbacks.
                if (_walkProp == null)
                    _walkProp = typeof(ProtoActor).GetProperty("walkSpeed",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (_runProp == null)
                    _runProp = typeof(ProtoActor).GetProperty("runSpeed",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                // The fallback is used when the property is missing, isn't a float, or is 0.1 or
                // less.
                float walk = (_walkProp?.GetValue(a) is float wf && wf > 0.1f) ? wf : 2.5f;
                float run  = (_runProp?.GetValue(a) is float rf && rf > 0.1f) ? rf : 5f;

                __instance.Move(_vel, walk, run, true);
                return false;
            }
            catch { return true; }
        }

        // Let the smoothed velocity fade toward zero when nothing is being moved.
        static void Decay()
        {
            float dt = Mathf.Max(0.001f, Time.unscaledDeltaTime);
            _vel = Vector3.Lerp(_vel, Vector3.zero, 1f - Mathf.Exp(-dt * 4f));
            _velTime = Time.unscaledTime;
        }

        // Diagnostic: how the described motion and the body's own movement add up.
        static int _wantFrames, _moveFrames, _noCc, _pausedFrames;
        static float _nextDiag;
        static string _pauseWhy;
        static void Diag()
        {
            if (Time.unscaledTime < _nextDiag) return;
            _nextDiag = Time.unscaledTime + 10f;
            if (_wantFrames > 0 || _pausedFrames > 0 || _noCc > 0)
                VRModCore.Log($"[MimesisVR] Room-scale 10s: asked to move in {_wantFrames} frames, moved in {_moveFrames}, no controller {_noCc}, paused {_pausedFrames}{(_pauseWhy != null ? " (" + _pauseWhy + ")" : "")}.");
            _wantFrames = _moveFrames = _noCc = _pausedFrames = 0; _pauseWhy = null;
        }

        /// <summary>
        /// Called once per frame. Folds what the body moved last time into the
        /// recentre point, then records how far the headset has come from it
        /// (rotated into the rig's frame) as the move to apply.
        /// </summary>
        // Instance id of the camera whose pause was last logged.
        static int _loggedAnchor;

        public static void Step(Transform anchor, Quaternion rigRot, float scale,
                                ref Vector3 recenterHeadLocal, Vector3 head)
        {
            // A second call in the same frame returns here, so the fold and the new move happen at
            // most once per frame.
            if (Time.frameCount == _lastFrame) return;
            _lastFrame = Time.frameCount;

            // Always account for what the body already moved, even if room-scale
            // is now off.
            if (_moved.sqrMagnitude > 0f)                                   // what the game moved
            {
                // _moved is in world space, so it is turned back into the rig's frame and divided
                // by scale to get headset units. With scale 2, a 0.3 m body move adds 0.15 m to
                // the recentre point. The 0.0001 floor avoids a divide by zero.
                Vector3 local = Quaternion.Inverse(rigRot) * _moved / Mathf.Max(0.0001f, scale);
                // Advancing the recentre point by what the body actually moved stops the next
                // offset from asking for the same distance again. Any part cut off by the 0.5 m
                // cap or blocked by collision stays in the offset for later frames.
                recenterHeadLocal += new Vector3(local.x, 0f, local.z);
                _moved = Vector3.zero;
            }

            // Cleared on every step, so MoveNow only moves when this frame produced a request.
            _hasWant = false;
            if (!Enabled || anchor == null) return;

            ProtoActor body = MimesisInput.LocalActor;
            if (body == null) return;
            try { if (body.dead) return; } catch { }
            Diag();

            Transform actorCam = body.FpvCameraRoot;
            Vector3 camFromBody = anchor.position - body.transform.position;
            camFromBody.y = 0f;
            // -1 means there is no camera root, and the check below treats that as apart.
            float headGap = actorCam != null ? (anchor.position - actorCam.position).magnitude : -1f;
            // More than 1 m from the character and not near its camera root: the
            // camera has come apart from the body, so don't drive the body toward it.
            if (camFromBody.magnitude > 1f && (headGap < 0f || headGap > 0.6f))
            {
                _pausedFrames++;
                _pauseWhy = $"camera '{anchor.name}' {camFromBody.magnitude:F2} m from the character, {headGap:F2} m from its camera root";
                if (anchor.GetInstanceID() != _loggedAnchor)
                {
                    _loggedAnchor = anchor.GetInstanceID();
                    VRModCore.Log("[MimesisVR] Room-scale paused: " + _pauseWhy);
                }
                return;
            }
            // Cleared once the camera is back with the body, so a later pause on the same camera
            // is logged again.
            _loggedAnchor = 0;

            Vector3 headOffset = head - recenterHeadLocal;
            headOffset.y = 0f;
            // Offsets under 1 cm request no move.
            if (headOffset.sqrMagnitude < 0.0001f) return;

            _want = rigRot * (headOffset * scale);
            if (_want.magnitude > 0.5f) _want = _want.normalized * 0.5f;   // no lurching
            _hasWant = true;
            _wantFrames++;
        }

        /// <summary>
        /// Move the local body with CharacterController.Move() so it collides with
        /// the world, using the move recorded by Step.
        /// </summary>
        public static void MoveNow()
        {
            float dt = Mathf.Max(0.001f, Time.unscaledDeltaTime);
            // With nothing requested, the velocity decays so the prefix stops overriding Stop.
            if (!_hasWant) { Decay(); return; }
            _hasWant = false;
            // A body playing an emote is not moved by room-scale.
            if (MimesisHands.LocalEmote) { Decay(); return; }

            ProtoActor body = MimesisInput.LocalActor;
            if (body == null || !MimesisInput.VrActive)
            {
                // Not in VR (or no actor): nothing to move.
                return;
            }
            try
            {
                var cc = body.GetComponent<CharacterController>();
                if (cc == null || !cc.enabled) { Decay(); _noCc++; return; }
                Vector3 before = body.transform.position;
                cc.Move(_want);                                              // collides, like walking
                Vector3 got = body.transform.position - before; got.y = 0f;
                // The factor 1 - exp(-8·dt) keeps the smoothing the same at any frame rate. The dt
                // floor keeps got / dt finite.
                _vel = Vector3.Lerp(_vel, got / dt, 1f - Mathf.Exp(-dt * 8f));
                _velTime = Time.unscaledTime;
                // Blocked or zero moves still feed the velocity above, so a body stuck against a
                // wall lets the walk animation fade.
                if (got.sqrMagnitude < 1e-8f) return;
                _moved += got;

                _moveFrames++;
                _movedTotal += got.magnitude;
                if (Time.unscaledTime >= _nextLog)
                {
                    _nextLog = Time.unscaledTime + 30f;
                    VRModCore.Log($"[MimesisVR] Room-scale: character moved {_movedTotal:F2} m by walking in the room (last 30 s).");
                    _movedTotal = 0f;
                }
            }
            catch (Exception e)
            {
                if (Time.unscaledTime >= _nextLog)
                { _nextLog = Time.unscaledTime + 30f; VRModCore.LogWarning("[MimesisVR] Room-scale move failed: " + e.Message); }
            }
        }

        // The move requested by Step, and what the body actually moved since.
        static Vector3 _want, _moved;
        static bool _hasWant;
        static float _movedTotal, _nextLog;
    }
}
