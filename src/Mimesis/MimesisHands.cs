/*
 * Drives the local player's character from VR tracking once per rendered frame, after Ensure hooks
 * OnBeforeRender into Unity's before-render callback. Each frame first checks the mode, VR state,
 * death and emotes; in any of those off cases it restores arm sizes and the body placement and
 * stops. Otherwise it turns the actor to the head's heading, binds the puppet's bones (found by
 * reflection and by bone name), moves and tilts the puppet, shifts hips and spine and straightens
 * the spine chain. Then, per tracked controller, it derives a hand pose, keeps it out of walls,
 * sizes the arm, solves the two-bone IK, rolls the twist bones and curls the fingers. The shared
 * _bound flag is cleared by Rebind, by any exception and by a lost finger bone, so the next frame
 * rebinds; 120 failures in a row switch the mode to bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mimic;
using Mimic.Actors;
using UnityEngine;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// Puts your own arms on the live Mimesis body: a 2-bone IK drives each upper arm / lower arm / hand
    /// chain from the tracked controllers, the fingers follow the controller's trigger, grip and touch input,
    /// and the body can be moved, tilted and straightened. Runs before rendering.
    /// </summary>
    internal static class MimesisHands
    {
        /// <summary>
        /// Only Character turns on the bone work, through CharacterArms; with the other values
        /// OnBeforeRender restores sizes and body placement and returns.
        /// </summary>
        public enum Mode
        {
            Bars = 0,
            Character = 1,
            None = 2,
        }

        /// <summary>
        /// Per-arm state rebuilt by Bind: the three bones found by name, their rest offsets to
        /// their parents (bind pose when available), the unwrapped forearm twist carried between
        /// frames, the smoothed shoulder for ShoulderMode 2, and the twist and finger bones with
        /// their rest poses.
        /// </summary>
        private sealed class Arm
        {
            public Transform Upper;
            public Transform Lower;
            public Transform Hand;
            public Vector3 UpperRest;
            public Vector3 LowerRest;
            public Vector3 HandRest;
            /// <summary>
            /// Unwrapped forearm twist in degrees; it may pass ±180 so a roll across the wrap keeps
            /// turning the same way. TwistInit is cleared in Bind so the first measurement is taken
            /// as is.
            /// </summary>
            public float Twist;
            public bool TwistInit;
            /// <summary>
            /// Shoulder position in body space, used only when ShoulderMode is 2; ShoulderInit
            /// false makes the next frame take the raw value.
            /// </summary>
            public Vector3 ShoulderLocal;
            public bool ShoulderInit;
            /// <summary>
            /// The hand's rest rotation relative to the lower arm; ApplyTwist and Forearm compare
            /// the hand with Lower.rotation * HandRestRot to measure the twist.
            /// </summary>
            public Quaternion HandRestRot = Quaternion.identity;
            /// <summary>
            /// Finger "base" bones with their bind rotation; Curl writes these rotations back every
            /// frame.
            /// </summary>
            public readonly List<(Transform t, Quaternion rot)> Bases = new List<(Transform t, Quaternion rot)>();
            /// <summary>
            /// Twist bones with rest position, rest rotation and w, their share of the way along
            /// the bone, from 0 to 1.
            /// </summary>
            public readonly List<(Transform t, Vector3 pos, Quaternion rot, float w)> LowerTwist = new List<(Transform t, Vector3 pos, Quaternion rot, float w)>();
            public readonly List<(Transform t, Vector3 pos, Quaternion rot, float w)> UpperTwist = new List<(Transform t, Vector3 pos, Quaternion rot, float w)>();
            /// <summary>
            /// Spread factor is set only on a finger's root segment: 1 index, 0.35 middle, -0.35
            /// ring, -1 pinky; deeper segments and thumbs get 0.
            /// </summary>
            public readonly List<(Transform t, Quaternion rot, float spread)> Index = new List<(Transform t, Quaternion rot, float spread)>();
            public readonly List<(Transform t, Quaternion rot, float spread)> Thumb = new List<(Transform t, Quaternion rot, float spread)>();
            public readonly List<(Transform t, Quaternion rot, float spread)> Others = new List<(Transform t, Quaternion rot, float spread)>();
        }

        private static Mode _mode = Mode.Character;
        public static Mode HandMode
        {
            get { return _mode; }
            // Switching into Character from another mode clears the binding and the failure count,
            // so the next frame rebinds from scratch, for example after the automatic fall back to
            // bars.
            set
            {
                if (value == Mode.Character && _mode != Mode.Character)
                {
                    _bound = false;
                    _fails = 0;
                }
                _mode = value;
            }
        }

        /// <summary>
        /// Extra Euler offsets in degrees applied to the grip in HandRotation; Yaw and Roll are
        /// negated for the left hand so both hands stay mirrored.
        /// </summary>
        public static float Pitch = 0.0f;
        public static float Roll = 0.0f;
        public static float Yaw = 0.0f;
        /// <summary>Grip lengthwise: how far through the hand the controller sits (the solver targets this point, pointing stays along the hand).</summary>
        public static float WristBack = 0.07f;
        /// <summary>
        /// Multiplies every curl angle in Curl, so its sign picks the bending direction about each
        /// finger bone's local X.
        /// </summary>
        public static float CurlSign = -1f;
        /// <summary>
        /// Curl in degrees with no input; the thumb uses half of it.
        /// </summary>
        public static float FingerRest = 25.0f;
        /// <summary>Finger rest rotations from the model's bind pose instead of the current animation pose.</summary>
        public static bool FingerBaseFromModel = true;
        /// <summary>Where the item socket gets its pose from: 0 = the socket's rest pose from the model, 1 = the socket pose frozen shortly after an item is taken, 2 = the game's own socket, left alone.</summary>
        public static int SocketBase = 0;
        /// <summary>
        /// Degrees about the controller's local X, applied in AdjustGrip after the position offset
        /// so it does not turn that offset.
        /// </summary>
        public static float GripTilt = 50.0f;
        /// <summary>
        /// Offsets in meters along the controller's own axes; GripX is mirrored for the left hand.
        /// </summary>
        public static float GripX = 0f;
        public static float GripY = 0f;
        public static float GripZ = 0f;
        /// <summary>Arm thickness: scales the arm bones; the bone lengths and the hand size are compensated.</summary>
        public static float ArmThickness = 1f;
        /// <summary>
        /// Factors on the rest distances upper-to-lower arm and lower-arm-to-hand; ApplySize
        /// divides them by the thickness because the upper arm's scale also scales its children.
        /// </summary>
        public static float UpperLength = 1f;
        public static float LowerLength = 1f;
        public static float HandSize = 1f;
        /// <summary>Shoulder offset, relative to the body: up/forward/out.</summary>
        public static float ShoulderUp = 0f;
        public static float ShoulderForward = 0f;
        public static float ShoulderOut = 0f;
        /// <summary>
        /// Curl used for all four finger inputs when an item is in hand and GameGripFingers is off.
        /// </summary>
        public static float HoldSqueeze = 0.7f;
        /// <summary>
        /// Scales the maximum curl angles (70° index, 80° other fingers, 35° thumb); values below
        /// 0.1 are treated as 0.1.
        /// </summary>
        public static float FingerMax = 1f;
        /// <summary>
        /// Degrees of sideways spread, multiplied by each root segment's spread factor; SpreadPer
        /// adds a per-finger amount on top.
        /// </summary>
        public static float FingerSpread = 0f;
        public static readonly float[] SpreadPer = new float[4]; // index 0..3 = Index, Middle, Ring, Pinky
        /// <summary>
        /// Share of the measured hand twist given to the forearm twist bones, further scaled by
        /// each bone's w.
        /// </summary>
        public static float ForearmTwist = 0.6f;
        /// <summary>Where the shoulder comes from: 0 = the model's shoulder, 1 = placed from our head pose, 2 = the model's shoulder, smoothed in body space.</summary>
        public static int ShoulderMode = 0;
        /// <summary>
        /// Rate per second of the exponential shoulder smoothing in ShoulderMode 2; values below
        /// 0.5 are raised to 0.5.
        /// </summary>
        public static float ShoulderSmooth = 6f;
        /// <summary>Leave the fingers in the game's held-item pose while an item is in hand; when off they are squeezed by HoldSqueeze.</summary>
        public static bool GameGripFingers = true;
        public static bool HideItemInTransit = true;
        /// Move the model relative to the body: forward and up.
        public static float BodyForward = 0f;
        public static float BodyUp = 0f;
        public static float BodyTilt = 0f; // degrees backward (positive) or forward (negative), around the camera root
        /// <summary>
        /// The puppet's rotation relative to the body, taken the first time a puppet is seen; body
        /// offsets are rebuilt from it each frame.
        /// </summary>
        private static Quaternion _bodyRestRot = Quaternion.identity;
        /// <summary>
        /// Yaw-only frame for the elbow hint and head-placed shoulders, set each frame before the
        /// arms are solved: the head's heading or the body's yaw.
        /// </summary>
        private static Quaternion _frame = Quaternion.identity;
        public static float LegsForward = 0f; // hips forward, the spine moved back by the same amount
        public static bool TouchFingers = true;
        /// <summary>
        /// Straighten the spine chain toward the model's up, composed after the game's animation.
        /// 0 = fully the game's lean, 1 = upright.
        /// </summary>
        public static float TorsoUpright = 0.8f;
        /// <summary>
        /// Keep the feet on the ground while the body tilt is applied: the model is moved up
        /// just enough that the lowest foot bone keeps the height it has without the tilt.
        /// </summary>
        public static bool BodyAutoLift = true;
        /// <summary>
        /// When off, KeepHandOut and KeepOutOfWalls return their target unchanged.
        /// </summary>
        public static bool BlockByWalls = true;
        /// <summary>
        /// Spine-to-head bones in order, each found below the previous one; the last one is the
        /// head used by EmoteCamera.
        /// </summary>
        private static readonly List<Transform> _chain = new List<Transform>();
        /// <summary>
        /// Foot and toe bones whose lowest height drives the auto lift under BodyTilt.
        /// </summary>
        private static readonly List<Transform> _feet = new List<Transform>();
        /// <summary>
        /// The model's up after the tilt; ApplyUpright straightens the spine toward it.
        /// </summary>
        private static Vector3 _modelUp = Vector3.up;
        public static bool CharacterArms { get { return HandMode == Mode.Character; } }
        public static bool ShoulderFromHead { get { return ShoulderMode == 1; } }
        public static bool LocalDead { get { return _deadSkip; } }
        public static bool LocalEmote { get { return _emoteSkip; } }

        /// <summary>
        /// Invoked, when set, each active frame before the rig is read, and each frame while an
        /// emote plays.
        /// </summary>
        public static Action Refollow;
        /// <summary>
        /// Transform in which the controller and head poses are given; assigned from outside.
        /// </summary>
        public static Transform Rig;
        private static Component _puppet;
        private static bool _hooked;
        /// <summary>
        /// Reflection handle for ProtoActor's non-public "puppet" field, looked up once and then
        /// reused.
        /// </summary>
        private static FieldInfo _puppetField;

        /// <summary>
        /// Instance id of the puppet whose rest offset is stored; a different puppet makes
        /// ApplyBodyOffset take new rest values.
        /// </summary>
        private static int _bodyFor;
        private static Transform _hips;
        private static Transform _spine;
        /// <summary>
        /// Local positions written to hips and spine last frame; ApplyLegs compares with them to
        /// tell its own write from a new game pose.
        /// </summary>
        private static Vector3 _hipsWritten;
        private static Vector3 _spineWritten;
        private static Vector3 _hipsBase;
        private static Vector3 _spineBase;
        private static bool _legsInit;
        private static Vector3 _bodyRestLocal;
        private static bool _bodyMoved;
        /// <summary>
        /// Meters the auto lift added this frame, within ±0.5.
        /// </summary>
        private static float _lift;
        private static float _nextLiftLog;

        private static readonly Arm _left = new Arm();
        private static readonly Arm _right = new Arm();
        private static bool _bound;
        /// <summary>
        /// Smoothed copies of the controller axes, eased toward the raw values at rate 14 per
        /// second.
        /// </summary>
        private static float _curlL, _curlR, _gripL, _gripR;
        /// <summary>
        /// Consecutive frames that threw; reset by a successful frame.
        /// </summary>
        private static int _fails;
        private static float _nextFailLog;
        /// <summary>
        /// First child of the right hand whose name starts with "Weapon" (any case); the held
        /// item's pose is changed through it.
        /// </summary>
        private static Transform _weaponR;
        private static Quaternion _weaponRestRot = Quaternion.identity;
        private static Vector3 _weaponRestPos;
        private static string _lastItemName;
        private static string _notInHandLogged;
        /// <summary>
        /// Instance id of the item whose socket pose is being frozen under SocketBase 1; 0 means
        /// none.
        /// </summary>
        private static int _frozenItem;
        private static float _frozenAt;
        private static bool _frozen;
        private static Vector3 _frozenPos;
        private static Quaternion _frozenRot = Quaternion.identity;

        private static float _nextWallLog;
        private static float _nextDeadLog;
        /// <summary>
        /// Counters for the 10 second report in Diag.
        /// </summary>
        private static int _shortFrames;
        private static int _skipFrames;
        private static int _frames;
        private static float _shortMax;
        private static float _nextDiag;
        private static string _skipReason;
        /// <summary>
        /// Reused hit buffer: at most 16 hits of one sphere cast are looked at.
        /// </summary>
        private static readonly RaycastHit[] _wallHits = new RaycastHit[16];
        /// <summary>
        /// The renderers switched off here, so only those are switched back on.
        /// </summary>
        private static readonly List<Renderer> _hiddenDead = new List<Renderer>();
        /// <summary>
        /// Smoothed touch values: slot 0 left thumb, 1 right thumb, 2 left index, 3 right index.
        /// </summary>
        private static readonly float[] _touchT = new float[4];

        /// <summary>
        /// While an emote plays with EmoteView 0, EmoteCamOffset follows the head's horizontal
        /// drift from its place at emote start, eased at rate 12; otherwise it eases back to zero
        /// at rate 8. At 90 fps the rate 12 moves about 12.5% of the remaining gap per frame.
        /// </summary>
        private static void EmoteCamera(ProtoActor actor, bool playing)
        {
            Transform head = _chain.Count > 0 ? _chain[_chain.Count - 1] : null;
            if (playing && EmoteView == 0 && head != null && actor != null)
            {
                Vector3 rel = head.position - actor.transform.position;
                // Height is dropped so only horizontal drift moves the camera.
                rel.y = 0f;
                // The first emote frame sets the baseline, so the offset starts at zero.
                if (!_emoteHeadSet)
                {
                    _emoteHead0 = rel;
                    _emoteHeadSet = true;
                }
                Vector3 target = rel - _emoteHead0;
                EmoteCamOffset = Vector3.Lerp(EmoteCamOffset, target, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 12f));
            }
            else
            {
                // Forgetting the baseline makes the next emote take a new one.
                if (!playing) _emoteHeadSet = false;
                // Below 1 cm (squared 1e-8 is 0.1 mm squared... magnitude 1e-4 m) the offset is
                // snapped to zero and the easing stops.
                if (EmoteCamOffset.sqrMagnitude < 1e-8f)
                {
                    EmoteCamOffset = Vector3.zero;
                    return;
                }
                EmoteCamOffset = Vector3.Lerp(EmoteCamOffset, Vector3.zero, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 8f));
            }
            if (playing) Refollow?.Invoke();
        }
        /// <summary>
        /// Moves the grip point along the controller's own axes, with X mirrored for the left hand,
        /// then tilts the rotation. Example: GripZ 0.05 moves the point 5 cm along the controller's
        /// forward.
        /// </summary>
        public static void AdjustGrip(ref Vector3 pos, ref Quaternion rot, bool right)
        {
            pos += rot * new Vector3(right ? GripX : -GripX,
                                     GripY,
                                     GripZ);
            if (GripTilt != 0f) rot *= Quaternion.Euler(GripTilt, 0f, 0f);
        }
        /// <summary>
        /// Hooks the before-render callback once; later calls return at once.
        /// </summary>
        public static void Ensure()
        {
            if (_hooked) return;
            _hooked = true;
            Application.onBeforeRender += OnBeforeRender;
        }
        public static void Rebind() { _bound = false; } // next frame re-reads the bones
        /// <summary>
        /// True if item is parented below the character's right hand: the game decides such poses.
        /// </summary>
        public static bool ItemFollowsHand(Transform item)
        {
            // Requiring _bound makes sure the hand checked belongs to the currently bound puppet.
            return item != null && _bound && _right.Hand != null && item.IsChildOf(_right.Hand);
        }
        /// <summary>Find by name, first match, walking the body top-down (child list order).</summary>
        private static Transform Find(Transform root, string name)
        {
            if (root.name == name) return root;
            foreach (Transform child in root)
            {
                var hit = Find(child, name);
                if (hit != null) return hit;
            }
            return null;
        }
        /// <summary>
        /// Bone to bind-pose matrix, all taken from one chosen skinned mesh.
        /// </summary>
        private static readonly Dictionary<Transform, Matrix4x4> _bindPose = new Dictionary<Transform, Matrix4x4>();
        /// <summary>
        /// Root finger segments (parent is the hand or a base bone) to SpreadPer slot: index 0,
        /// middle 1, ring 2, any other name 3.
        /// </summary>
        private static readonly Dictionary<Transform, int> _fingerOf = new Dictionary<Transform, int>();
        /// <summary>
        /// Remember the puppet's bind poses for local-to-local bone solves. One mesh must supply every
        /// bone used by the formula, otherwise different bones can come from differently oriented meshes.
        /// </summary>
        private static void ReadBindPose(Transform puppetRoot)
        {
            _bindPose.Clear();
            try
            {
                // The mesh with the most bones wins; on a tie the earlier one is kept.
                SkinnedMeshRenderer chosen = null;
                foreach (var smr in puppetRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    if (smr == null || smr.sharedMesh == null || smr.bones == null) continue;
                    if (chosen == null || smr.bones.Length > chosen.bones.Length) chosen = smr;
                }
                if (chosen == null) return;

                var bones = chosen.bones;
                var bindPoses = chosen.sharedMesh.bindposes;
                // Bones and bind poses are paired by index up to the shorter array; null bones are
                // skipped.
                for (int i = 0; i < bones.Length && i < bindPoses.Length; i++)
                    if (bones[i] != null)
                        _bindPose[bones[i]] = bindPoses[i];
            }
            catch (Exception e) { VRModCore.LogWarning("[MimesisVR] Bind pose read failed: " + e.Message); }
        }
        /// <summary>A bone's offset relative to its parent, from the neutral bind poses, not the current posed hierarchy.</summary>
        private static bool BindLocal(Transform t, out Vector3 pos, out Quaternion rot)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            if (t == null || t.parent == null) return false;
            Matrix4x4 bp, parentBp;
            if (!_bindPose.TryGetValue(t, out bp) || !_bindPose.TryGetValue(t.parent, out parentBp)) return false;
            Matrix4x4 m = parentBp * bp.inverse;
            pos = m.GetColumn(3);
            rot = m.rotation;
            return true;
        }

        // Finger bones: everything under the hand except sockets and weapon roots (their subtrees belong to the weapon),
        // split into finger bases, the index finger, the thumb and the other fingers.
        private static void Fingers(Arm a)
        {
            a.Index.Clear();
            a.Thumb.Clear();
            a.Others.Clear();
            a.Bases.Clear();
            if (a.Hand == null) return;
            int fromModel = 0;
            int fromAnim = 0;
            void Walk(Transform p)
            {
                foreach (Transform c in p)
                {
                    string n = c.name.ToLowerInvariant();
                    // Skipping also skips the children, so a whole socket or weapon subtree is
                    // left out.
                    if (n.Contains("socket") || n.StartsWith("weapon")) continue;
                    // Once a bind pose exists, bones absent from it are left out together with
                    // their subtrees.
                    if (_bindPose.Count > 0 && !_bindPose.ContainsKey(c)) continue;
                    // A base bone is kept only with bind data; its rest rotation is written back
                    // in Curl but it is never curled.
                    if (n.Contains("base"))
                    {
                        if (BindLocal(c, out _, out Quaternion baseRot)) a.Bases.Add((c, baseRot));
                    }
                    else
                    {
                        Quaternion rest = c.localRotation;
                        if (FingerBaseFromModel && BindLocal(c, out _, out Quaternion bindRot))
                        {
                            rest = bindRot;
                            fromModel++;
                        }
                        else
                            fromAnim++;
                        // A root segment hangs directly under the hand or under a base bone; only
                        // these get spread and a SpreadPer slot.
                        bool root = c.parent == a.Hand || c.parent.name.ToLowerInvariant().Contains("base");
                        float spread = !root ? 0f
                            : n.Contains("index") ? 1f
                            : n.Contains("middle") ? 0.35f
                            : n.Contains("ring") ? -0.35f
                            : n.Contains("pinky") || n.Contains("little") ? -1f
                            : 0f;
                        if (root)
                            _fingerOf[c] = n.Contains("index") ? 0 : n.Contains("middle") ? 1 : n.Contains("ring") ? 2 : 3;
                        // Bones whose names match none of the finger words are walked through but
                        // not driven.
                        if (n.Contains("index"))
                            a.Index.Add((c, rest, spread));
                        else if (n.Contains("thumb"))
                            a.Thumb.Add((c, rest, 0f));
                        else if (n.Contains("middle") || n.Contains("ring") || n.Contains("pinky") || n.Contains("little"))
                            a.Others.Add((c, rest, spread));
                    }
                    Walk(c);
                }
            }
            Walk(a.Hand);
            VRModCore.Log(string.Format("[MimesisVR] Fingers {0}: index {1}, thumb {2}, other {3}; rest pose from model {4}, from animation {5}.",
                a.Hand.name, a.Index.Count, a.Thumb.Count, a.Others.Count, fromModel, fromAnim));
        }

        /// <summary>
        /// Collects the twist bones under the lower and upper arm, with their rest pose and
        /// their share of the way along the bone.
        /// </summary>
        private static void Twists(Arm a)
        {
            // w is the twist bone's distance from its parent divided by the bone's length.
            // Example: a twist bone 0.12 m along a 0.24 m forearm gets w 0.5; a length under 0.1
            // mm gives 0.5.
            void Collect(Transform bone, List<(Transform t, Vector3 pos, Quaternion rot, float w)> list, float len)
            {
                foreach (Transform child in bone)
                {
                    // Only direct children with "twist" in the name are taken.
                    if (child.name.IndexOf("twist", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    var pos = child.localPosition;
                    var rot = child.localRotation;
                    if (BindLocal(child, out Vector3 bp, out Quaternion br)) { pos = bp; rot = br; }
                    float w = len > 0.0001f ? Mathf.Clamp01(pos.magnitude / len) : 0.5f;
                    list.Add((child, pos, rot, w));
                }
            }
            a.LowerTwist.Clear();
            a.UpperTwist.Clear();
            // The forearm length is the hand's rest offset and the upper arm length the lower
            // arm's rest offset, so ArmRest must have run first, as Bind does.
            Collect(a.Lower, a.LowerTwist, a.HandRest.magnitude);
            Collect(a.Upper, a.UpperTwist, a.LowerRest.magnitude);
            VRModCore.Log("[MimesisVR] Twist bones " + a.Hand.name + ": forearm "
                + string.Join(", ", a.LowerTwist.Select(x => x.t.name + " " + x.w.ToString("F2")))
                + "; upper arm " + string.Join(", ", a.UpperTwist.Select(x => x.t.name + " " + x.w.ToString("F2"))));
        }

        /// <summary>
        /// Roll the forearm twist bones about the bone axis by the hand's twist against the lower arm,
        /// weighted by each bone's share along the forearm; the upper arm twist bones keep their rest rotation.
        /// Both are moved along their bone with the length settings.
        /// </summary>
        private static void ApplyTwist(Arm a)
        {
            if (a.LowerTwist.Count > 0)
            {
                // The hand's rotation relative to where it would sit untwisted under the current
                // lower arm.
                Quaternion fromRest = Quaternion.Inverse(a.Lower.rotation * a.HandRestRot) * a.Hand.rotation;
                // Twist about local Y, the bone axis, from the swing-twist split 2·atan2(y, w),
                // wrapped to ±180°. Example: a pure 90° turn about Y has y = w = 0.707, so atan2
                // gives 45° and the twist 90°.
                float raw = Mathf.DeltaAngle(0f, 2f * Mathf.Atan2(fromRest.y, fromRest.w) * Mathf.Rad2Deg);
                // Adds the shortest step from last frame's value: going from 170° to a raw -170°
                // gives 190°, not a jump back.
                float unwrapped = a.TwistInit ? a.Twist + Mathf.DeltaAngle(a.Twist, raw) : raw;
                if (Mathf.Abs(unwrapped) > 270f) unwrapped = raw; // wild flip: restart the unwrap from the raw measurement
                a.Twist = unwrapped;
                a.TwistInit = true;
                foreach ((Transform t, Vector3 pos, Quaternion rot, float w) in a.LowerTwist)
                {
                    if (t == null) continue;
                    // Position along the bone in proportion to its new length.
                    t.localPosition = pos * (LowerLength / Mathf.Max(0.2f, ArmThickness));
                    // The share turns about the lower arm's Y axis before the rest rotation.
                    // Example: twist 100°, ForearmTwist 0.6 and w 0.5 give 30°.
                    t.localRotation = Quaternion.AngleAxis(unwrapped * ForearmTwist * w, Vector3.up) * rot;
                }
            }
            foreach ((Transform t, Vector3 pos, Quaternion rot, float w) in a.UpperTwist)
            {
                if (t == null) continue;
                // Dividing by the thickness cancels the upper arm's scale, so only UpperLength
                // changes the world distance.
                t.localPosition = pos * (UpperLength / Mathf.Max(0.2f, ArmThickness));
                t.localRotation = rot;
            }
        }
        /// <summary>Bind rotation of the hand and the rest distances of our arm bones.</summary>
        private static void ArmRest(Arm a)
        {
            a.HandRestRot = BindLocal(a.Hand, out _, out Quaternion br) ? br : a.Hand.localRotation;
            a.UpperRest = BindLocal(a.Upper, out Vector3 u, out _) ? u : a.Upper.localPosition;
            a.LowerRest = BindLocal(a.Lower, out Vector3 l, out _) ? l : a.Lower.localPosition;
            a.HandRest = BindLocal(a.Hand, out Vector3 h, out _) ? h : a.Hand.localPosition;
        }
        /// <summary>Arm size: upper/lower bone distances by scale factor, thickness around the bone center, hand at the wrist.</summary>
        private static void ApplySize(Arm a, bool right, Transform body)
        {
            // The floor of 0.2 keeps the divisions below bounded. Example: thickness 1.25 with
            // UpperLength 1 sets the lower arm to 0.8 of its rest offset, which the 1.25 scale
            // brings back to the rest distance.
            float t = Mathf.Max(0.2f, ArmThickness);
            a.Upper.localScale = Vector3.one * t;
            // Shoulder offset in body axes, X mirrored for the left side.
            Vector3 offset = body.rotation * new Vector3(right ? ShoulderOut : -ShoulderOut,
                                                         ShoulderUp,
                                                         ShoulderForward);
            Transform parent = a.Upper.parent;
            if (ShoulderFromHead && Rig != null)
            {
                // Head-placed shoulders sit 0.17 m out, 0.22 m down and 0.06 m back from the
                // tracked head, turned by _frame, plus the offset settings.
                Vector3 head = Rig.TransformPoint(MimesisInput.HeadLocalPos);
                a.Upper.position = head
                    + _frame * new Vector3(right ? 0.17f + ShoulderOut : -0.17f - ShoulderOut, -0.22f + ShoulderUp, -0.06f + ShoulderForward);
            }
            else
            {
                // The offset is turned into the parent's local space and divided by the x part of
                // the parent's world scale, used for all axes.
                a.Upper.localPosition = a.UpperRest
                    + (parent != null ? Quaternion.Inverse(parent.rotation) * offset / Mathf.Max(1e-4f, parent.lossyScale.x) : offset);
                if (ShoulderMode == 2)
                {
                    // Model shoulder smoothed in body space; a large jump is taken at once.
                    Vector3 raw = body.InverseTransformPoint(a.Upper.position);
                    // A squared distance of 0.25 is a 0.5 m jump, which is taken at once instead
                    // of smoothed.
                    if (!a.ShoulderInit || (raw - a.ShoulderLocal).sqrMagnitude > 0.25f)
                    {
                        a.ShoulderLocal = raw;
                        a.ShoulderInit = true;
                    }
                    else
                        a.ShoulderLocal = Vector3.Lerp(a.ShoulderLocal, raw, 1f - Mathf.Exp(-Mathf.Max(0.5f, ShoulderSmooth) * Time.unscaledDeltaTime));
                    a.Upper.position = body.TransformPoint(a.ShoulderLocal);
                }
            }
            // The lower arm keeps scale one and so inherits the upper arm's thickness; the hand's
            // scale HandSize / t gives it world size HandSize.
            a.Lower.localScale = Vector3.one;
            a.Lower.localPosition = a.LowerRest * (UpperLength / t);
            a.Hand.localPosition = a.HandRest * (LowerLength / t);
            a.Hand.localScale = Vector3.one * (Mathf.Max(0.2f, HandSize) / t);
            // Tells the off paths of OnBeforeRender that RestoreSize has something to undo.
            _sizeApplied = true;
        }

        private static bool _sizeApplied;
        /// <summary>
        /// Rebuilds the puppet's pose each frame from its rest offset to the body plus the
        /// settings, so offsets never add up over frames. When every offset is zero but the puppet
        /// was moved, it runs once more to write the rest pose, after which _bodyMoved is false and
        /// the game's pose is left alone. It also sets _modelUp.
        /// </summary>
        private static void ApplyBodyOffset(Transform body)
        {
            if (_puppet == null) return;
            var t = _puppet.transform;
            if (t == body) return; // the puppet component sits on the root itself - offsetting it would move everything
            int id = t.GetInstanceID();
            if (id != _bodyFor)
            {
                _bodyFor = id;
                _bodyRestLocal = t.parent == body ? t.localPosition : body.InverseTransformPoint(t.position);
                _bodyRestRot = Quaternion.Inverse(body.rotation) * t.rotation;
            }
            _modelUp = body.up;
            // Zero offsets with _bodyMoved set fall through to write the rest pose once.
            if (BodyForward == 0f && BodyUp == 0f && BodyTilt == 0f && !_bodyMoved) return;
            Vector3 pos = body.TransformPoint(_bodyRestLocal + new Vector3(0f, 0f, BodyForward));
            Quaternion rot = body.rotation * _bodyRestRot;
            // tilt after the forward shift, around the camera root (or eye height when there is none)
            _lift = 0f;
            if (BodyTilt != 0f)
            {
                ProtoActor la = MimesisInput.LocalActor;
                Vector3 hinge = la != null && la.FpvCameraRoot != null
                    ? la.FpvCameraRoot.position : (body.position + body.up * 1.6f);
                // The same rotation turns the position about the hinge and the puppet's rotation,
                // so the model swings as a whole.
                Quaternion m = Quaternion.AngleAxis(-BodyTilt, body.right);
                pos = hinge + m * (pos - hinge);
                rot = m * rot;
                _modelUp = m * body.up;
                // Lift so the feet keep their height: compare the lowest foot bone's height
                // without and with the tilt and move the body up by the difference.
                if (BodyAutoLift && _feet.Count > 0)
                {
                    Vector3 pivRest = body.TransformPoint(_bodyRestLocal);
                    Quaternion rotRest = body.rotation * _bodyRestRot;
                    Vector3 s = t.lossyScale;
                    float before = float.MaxValue, after = float.MaxValue;
                    foreach (Transform f in _feet)
                    {
                        if (f == null) continue;
                        // Each foot is taken into the puppet's local space and rescaled by its
                        // world scale, so the rest and the tilted rotation can place it without
                        // scale. Example: lowest foot 0.02 m before the tilt and -0.08 m after
                        // gives a lift of 0.10 m.
                        Vector3 local = Vector3.Scale(t.InverseTransformPoint(f.position), s);
                        before = Mathf.Min(before, Vector3.Dot(pivRest + rotRest * local, body.up));
                        after = Mathf.Min(after, Vector3.Dot(pos + rot * local, body.up));
                    }
                    if (before < float.MaxValue && after < float.MaxValue)
                    {
                        // The lift is limited to 0.5 m either way.
                        _lift = Mathf.Clamp(before - after, -0.5f, 0.5f);
                        pos += body.up * _lift;
                        if (Time.unscaledTime >= _nextLiftLog)
                        {
                            _nextLiftLog = Time.unscaledTime + 30f;
                            VRModCore.Log("[MimesisVR] Body tilt " + BodyTilt.ToString("F0") + "°: feet kept on the ground, model moved "
                                + (_lift * 100f).ToString("+0;-0;0") + " cm (plus 'Body: down/up' " + (BodyUp * 100f).ToString("+0;-0;0") + " cm).");
                        }
                    }
                }
            }
            pos += body.up * BodyUp;
            t.SetPositionAndRotation(pos, rot);
            _bodyMoved = BodyForward != 0f || BodyUp != 0f || BodyTilt != 0f;
        }
        /// <summary>
        /// The left arm's forearm pose with no twist follow change and no shift along the forearm.
        /// </summary>
        public static bool LeftForearm(Transform rig, out Vector3 pos, out Quaternion rot)
                => Forearm(false, rig, out pos, out rot);
        /// Where an arm's forearm sits, for gloves: 55% of the way from the lower arm bone to the hand,
        /// pushed out a little along the hand's roll, turned by part of the forearm twist. Character arms only.
        public static bool Forearm(bool right, Transform rig, out Vector3 pos, out Quaternion rot,
            float twistFollow = 1f, float alongShift = 0f)
        {
            pos = default(Vector3);
            rot = Quaternion.identity;
            var a = right ? _right : _left;
            // Off when the arms are not ours this frame: other modes, no binding, death or an
            // emote.
            if (!CharacterArms || !_bound || rig == null || a.Lower == null || a.Hand == null
                || _deadSkip || _emoteSkip)
                return false;
            Vector3 elbow = a.Lower.position;
            Vector3 wrist = a.Hand.position;
            Vector3 step = wrist - elbow;
            float stepLen = step.magnitude;
            if (stepLen < 0.001f) return false;
            step /= stepLen;
            // The hand's orientation with no twist relative to the lower arm; its forward is
            // compared with the actual hand's forward.
            Quaternion gr = a.Lower.rotation * a.HandRestRot;
            Vector3 gamePerp = gr * Vector3.forward;
            Vector3 ctrlPerp = a.Hand.rotation * Vector3.forward;
            // Removing the forearm-axis part leaves both directions across the forearm, where the
            // twist angle between them is measured.
            gamePerp -= Vector3.Project(gamePerp, step);
            ctrlPerp -= Vector3.Project(ctrlPerp, step);
            Vector3 perp;
            // When one direction runs along the forearm, the other is used as is.
            if (gamePerp.sqrMagnitude < 1e-6f) perp = ctrlPerp;
            else if (ctrlPerp.sqrMagnitude < 1e-6f) perp = gamePerp;
            else
            {
                // Fraction along the forearm for the twist share: 0.55 plus the shift in forearm
                // lengths. Example: a 0.05 m shift on a 0.25 m forearm gives 0.75.
                float along = Mathf.Clamp01(0.55f + alongShift / stepLen);
                // Example: ForearmTwist 0.6, along 0.75 and twistFollow 1 give 0.45 of the twist;
                // the product is held within 0 to 1.5.
                float w = Mathf.Clamp(ForearmTwist * along * twistFollow, 0f, 1.5f);
                var twist = Quaternion.AngleAxis(
                    (a.TwistInit ? a.Twist : Vector3.SignedAngle(gamePerp, ctrlPerp, gr * Vector3.up)) * w,
                    gr * Vector3.up);
                var tp = twist * gamePerp;
                tp -= Vector3.Project(tp, step);
                perp = tp;
            }
            if (perp.sqrMagnitude < 1e-6f) return false;
            perp.Normalize();
            // The point is fixed at 55% from elbow to wrist, 3.5 cm out along the twisted
            // direction.
            Vector3 mid = Vector3.Lerp(elbow, wrist, 0.55f) + perp * 0.035f;
            // Forward points into the forearm and up along it toward the wrist.
            Quaternion world = Quaternion.LookRotation(-perp, step);
            // Returned in rig space.
            pos = rig.InverseTransformPoint(mid);
            rot = Quaternion.Inverse(rig.rotation) * world;
            return true;
        }

        /// <summary>The head's heading on the ground plane, corrected for head pitch.</summary>
        private static Quaternion HeadYaw(Transform rig)
        {
            Quaternion head = rig.rotation * MimesisInput.HeadLocalRot;
            Vector3 fwd = head * Vector3.forward;
            Vector3 up = head * Vector3.up;
            // Subtracting the up vector's flat part scaled by fwd.y keeps a heading when looking
            // down. Example: looking straight down, fwd is (0,-1,0) and up (0,0,1), so flat
            // becomes (0,0,1), the direction the face points.
            Vector3 flat = new Vector3(fwd.x, 0f, fwd.z) - new Vector3(up.x, 0f, up.z) * fwd.y;
            // Written as a negated comparison so a NaN length also falls back to the rig's yaw.
            if (!(flat.sqrMagnitude > 1e-6f))
                return Quaternion.Euler(0f, rig.eulerAngles.y, 0f);
            return Quaternion.LookRotation(flat.normalized, Vector3.up);
        }

        /// <summary>Keep the fingertips and then the grip point out of walls.</summary>
        private static Vector3 KeepHandOut(Vector3 gp, Quaternion handRot, Transform rig, ProtoActor actor, Transform item)
        {
            if (!BlockByWalls) return gp;
            // The fingertip is taken as 0.17 m times HandSize along the hand's up, its bone axis;
            // the grip moves by as much as the tip was pulled back, then is checked itself.
            Vector3 tip = gp + handRot * Vector3.up * (0.17f * HandSize);
            Vector3 kept = KeepOutOfWalls(tip, rig, actor, item);
            gp += kept - tip;
            return KeepOutOfWalls(gp, rig, actor, item);
        }

        /// <summary>Stop a hand target at the first static wall between the head and the target.</summary>
        private static Vector3 KeepOutOfWalls(Vector3 target, Transform rig, ProtoActor actor, Transform item)
        {
            if (!BlockByWalls || rig == null || actor == null) return target;
            Vector3 head = rig.TransformPoint(MimesisInput.HeadLocalPos);
            Vector3 dir = target - head;
            float dist = dir.magnitude;
            if (dist < 0.05f) return target;
            dir /= dist;
            // A 3.5 cm sphere is cast from the head to the target, ignoring trigger colliders.
            int count = Physics.SphereCastNonAlloc(head, 0.035f, dir, _wallHits, dist, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            float nearest = dist;
            Collider wall = null;
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = _wallHits[i];
                Collider col = hit.collider;
                // Hits with distance 0, colliders already touching the sphere at the head, are
                // ignored.
                if (col == null || hit.distance <= 0f) continue;
                Transform ct = col.transform;
                // The own actor, the puppet, the held item and moving (non-kinematic) rigid bodies
                // do not stop the hand; static and kinematic colliders do.
                if (ct.IsChildOf(actor.transform)) continue;
                if (_puppet != null && ct.IsChildOf(_puppet.transform)) continue;
                if (item != null && ct.IsChildOf(item)) continue;
                Rigidbody rb = col.attachedRigidbody;
                if (rb != null && !rb.isKinematic) continue;
                if (hit.distance < nearest)
                {
                    nearest = hit.distance;
                    wall = col;
                }
            }
            if (wall == null) return target;
            if (Time.unscaledTime >= _nextWallLog)
            {
                _nextWallLog = Time.unscaledTime + 20f;
                VRModCore.Log(string.Format("[MimesisVR] Hand stopped by '{0}' (layer {1}), {2:F0} cm short.",
                    wall.name, LayerMask.LayerToName(wall.gameObject.layer), (dist - nearest) * 100f));
            }
            // The target becomes the sphere center at the nearest hit along the head-to-target
            // ray.
            return head + dir * nearest;
        }

        /// <summary>
        /// Hiding happens once per hidden period: with renderers already listed it returns, and
        /// renderers already off are not listed, so showing again turns on only what was turned off
        /// here. Exceptions are swallowed.
        /// </summary>
        private static void HideOwnBody(ProtoActor actor, bool hide)
        {
            try
            {
                if (hide)
                {
                    if (_hiddenDead.Count > 0 || actor == null) return;
                    foreach (Renderer r in actor.GetComponentsInChildren<Renderer>(true))
                    {
                        if (r == null || r.forceRenderingOff) continue;
                        r.forceRenderingOff = true;
                        _hiddenDead.Add(r);
                    }
                    VRModCore.Log(string.Format("[MimesisVR] Dead: own body hidden in your view ({0} renderers).", _hiddenDead.Count));
                }
                else
                {
                    foreach (Renderer r in _hiddenDead)
                        if (r != null) r.forceRenderingOff = false;
                    _hiddenDead.Clear();
                }
            }
            catch { }
        }

        /// <summary>
        /// Logs the death camera and rig positions once a second for the first 10 seconds after
        /// death; _deadSince below zero starts a new period.
        /// </summary>
        private static void DeadDiag(ProtoActor actor)
        {
            if (_deadSince < 0f)
            {
                _deadSince = Time.unscaledTime;
                _nextDeadLog = 0f;
            }
            if (Time.unscaledTime - _deadSince > 10f || Time.unscaledTime < _nextDeadLog) return;
            _nextDeadLog = Time.unscaledTime + 1f;
            try
            {
                Transform cam = MimesisInput.GameCamera;
                Transform camRoot = actor.FpvCameraRoot;
                VRModCore.Log(string.Format("[MimesisVR] Death camera +{0:F0}s: camera '{1}' at {2}, ",
                        Time.unscaledTime - _deadSince,
                        cam != null ? cam.name : "-",
                        cam != null ? cam.position.ToString("F2") : "-")
                    + string.Format("actor at {0:F2}, camera root {1}, rig {2}, height offset {3:F2}.",
                        actor.transform.position,
                        camRoot != null ? camRoot.position.ToString("F2") : "-",
                        Rig != null ? Rig.position.ToString("F2") : "-",
                        MimesisSettings.HeightOffset));
            }
            catch { }
        }

        /// <summary>
        /// Each chain bone except the last is turned so the direction to the next bone moves toward
        /// the model's up by TorsoUpright. Children move with their parents, so later bones are
        /// measured after the earlier ones turned. Example: weight 0.8 turns a 20° lean into 4°.
        /// </summary>
        private static void ApplyUpright()
        {
            if (TorsoUpright <= 0f || _chain.Count < 2) return;
            Vector3 up = _modelUp.sqrMagnitude > 1e-6f ? _modelUp.normalized : Vector3.up;
            float weight = Mathf.Clamp01(TorsoUpright);
            for (int i = 0; i < _chain.Count - 1; i++)
            {
                Transform bone = _chain[i];
                Transform next = _chain[i + 1];
                if (bone == null || next == null) continue;
                Vector3 dir = next.position - bone.position;
                if (dir.sqrMagnitude < 1e-8f) continue;
                Quaternion straighten = Quaternion.FromToRotation(dir, up);
                bone.rotation = Quaternion.Slerp(Quaternion.identity, straighten, weight) * bone.rotation;
            }
        }

        /// <summary>
        /// Moves the hips forward and the spine back by LegsForward along the body's forward in
        /// world space, starting each frame from the game's pose so shifts do not build up.
        /// </summary>
        private static void ApplyLegs(Transform body)
        {
            if (_hips == null || _spine == null) return;
            if (!_legsInit)
            {
                _hipsBase = _hips.localPosition;
                _spineBase = _spine.localPosition;
                _legsInit = true;
                // A NaN x never compares equal, so the first frame takes the bone's live position
                // as the game's pose.
                _hipsWritten = new Vector3(float.NaN, 0f, 0f);
            }
            // a bone still holding what we wrote last frame is taken back to its base, anything else is the game's new pose
            Vector3 hips = _hips.localPosition == _hipsWritten ? _hipsBase : _hips.localPosition;
            Vector3 spine = _spine.localPosition == _spineWritten ? _spineBase : _spine.localPosition;
            // The base follows the game's pose each frame, so animation changes are kept.
            _hipsBase = hips;
            _spineBase = spine;
            if (LegsForward == 0f)
            {
                _hips.localPosition = hips;
                _spine.localPosition = spine;
                _hipsWritten = hips;
                _spineWritten = spine;
                return;
            }
            _hips.localPosition = hips;
            _spine.localPosition = spine;
            Vector3 shift = body.forward * LegsForward;
            _hips.position += shift;
            _spine.position -= shift;
            _hipsWritten = _hips.localPosition;
            _spineWritten = _spine.localPosition;
        }

        /// <summary>
        /// Undoes the leg shift and the puppet offset that the body code wrote; called whenever the
        /// arms are off this frame.
        /// </summary>
        private static void RestoreBody()
        {
            if (_legsInit && _hips != null && _spine != null && LegsForward != 0f)
            {
                _hips.localPosition = _hipsBase;
                _spine.localPosition = _spineBase;
                _legsInit = false;
            }
            if (!_bodyMoved || _puppet == null) return;
            Transform t = _puppet.transform;
            // The rest values are relative to the body (the local actor, as ApplyBodyOffset took
            // them), which need not be the puppet's parent; a root-level puppet is not written.
            ProtoActor la = MimesisInput.LocalActor;
            if (t.parent != null && la != null)
                t.SetPositionAndRotation(la.transform.TransformPoint(_bodyRestLocal), la.transform.rotation * _bodyRestRot);
            _bodyMoved = false;
        }

        /// <summary>
        /// Puts both arms back to scale one, their rest offsets and their twist bones' rest poses,
        /// and the weapon socket back to scale one.
        /// </summary>
        private static void RestoreSize()
        {
            foreach (Arm a in new[] { _left, _right })
            {
                if (a.Upper == null || a.Lower == null || a.Hand == null) continue;
                a.Upper.localScale = Vector3.one;
                a.Lower.localScale = Vector3.one;
                a.Hand.localScale = Vector3.one;
                a.Upper.localPosition = a.UpperRest;
                a.Lower.localPosition = a.LowerRest;
                a.Hand.localPosition = a.HandRest;
                foreach ((Transform t, Vector3 pos, Quaternion rot, float w) in a.LowerTwist)
                {
                    if (t == null) continue;
                    t.localPosition = pos;
                    t.localRotation = rot;
                }
                foreach ((Transform t, Vector3 pos, Quaternion rot, float w) in a.UpperTwist)
                {
                    if (t == null) continue;
                    t.localPosition = pos;
                    t.localRotation = rot;
                }
            }
            if (_weaponR != null) _weaponR.localScale = Vector3.one;
            _sizeApplied = false;
        }

        /// <summary>
        /// Returns at once when this puppet is already bound. ReadBindPose runs before ArmRest,
        /// Fingers and Twists because all of them read bind poses through BindLocal. _bound needs
        /// all six arm bones; spine chain and feet are found regardless.
        /// </summary>
        private static bool Bind(Component puppet)
        {
            if (puppet == _puppet && _bound) return true;
            _puppet = puppet;
            _bound = false;
            if (puppet == null) return false;
            Transform root = puppet.transform;
            _hips = Find(root, "Hips");
            _spine = Find(root, "Spine");
            _legsInit = false;
            _chain.Clear();
            // Each chain bone is searched below the previous one found, keeping Spine to Head in
            // order; missing names are skipped.
            Transform from = _hips != null ? _hips : root;
            foreach (string boneName in new[] { "Spine", "Chest", "UpperChest", "Neck", "Head" })
            {
                Transform bone = Find(from, boneName);
                if (bone != null)
                {
                    _chain.Add(bone);
                    from = bone;
                }
            }
            _feet.Clear();
            foreach (string boneName in new[] { "LeftFoot", "RightFoot", "LeftToes", "RightToes" })
            {
                Transform foot = Find(root, boneName);
                if (foot != null) _feet.Add(foot);
            }
            // Without the standard foot names, any bone under the hips with "foot" or "toe" in its
            // name, except sockets, counts as a foot.
            if (_feet.Count == 0 && _hips != null)
            {
                foreach (Transform t in _hips.GetComponentsInChildren<Transform>(true))
                {
                    string n = t.name.ToLowerInvariant();
                    if ((n.Contains("foot") || n.Contains("toe")) && !n.Contains("socket"))
                        _feet.Add(t);
                }
            }
            VRModCore.Log("[MimesisVR] Body: spine chain " + string.Join("/", _chain.Select(x => x.name))
                + ", feet " + string.Join(", ", _feet.Select(x => x.name)) + ".");
            _left.Upper = Find(root, "LeftUpperArm");
            _left.Lower = Find(root, "LeftLowerArm");
            _left.Hand = Find(root, "LeftHand");
            _right.Upper = Find(root, "RightUpperArm");
            _right.Lower = Find(root, "RightLowerArm");
            _right.Hand = Find(root, "RightHand");
            _bound = _left.Hand != null && _right.Hand != null && _left.Upper != null && _right.Upper != null
                && _left.Lower != null && _right.Lower != null;
            ReadBindPose(root);
            if (_bound)
            {
                ArmRest(_left);
                ArmRest(_right);
                // The finger slot map is cleared so Fingers fills it for this puppet only.
                _fingerOf.Clear();
            }
            // New bones restart the twist unwrap and the shoulder smoothing.
            _left.TwistInit = _right.TwistInit = false;
            _left.ShoulderInit = _right.ShoulderInit = false;
            Fingers(_left);
            Fingers(_right);
            if (_bound)
            {
                Twists(_left);
                Twists(_right);
            }
            _weaponR = null;
            if (_right.Hand != null)
            {
                foreach (Transform child in _right.Hand)
                {
                    if (child.name.StartsWith("Weapon", StringComparison.OrdinalIgnoreCase))
                    {
                        _weaponR = child;
                        break;
                    }
                }
            }
            string restFrom = "none";
            if (_weaponR != null)
            {
                // The socket's rest comes from the bind pose when both it and its parent have one,
                // otherwise from its current local pose.
                if (BindLocal(_weaponR, out _weaponRestPos, out _weaponRestRot))
                    restFrom = "model bind pose";
                else
                {
                    _weaponRestPos = _weaponR.localPosition;
                    _weaponRestRot = _weaponR.localRotation;
                    restFrom = "current pose";
                }
            }
            VRModCore.Log(string.Format("[MimesisVR] Character arms: bones {0} on '{1}', bind pose bones {2}; ",
                    _bound ? "found" : "NOT found", puppet.name, _bindPose.Count)
                + string.Format("weapon socket '{0}' rest from {1}: pos {2} rot {3}",
                    _weaponR != null ? _weaponR.name : "-", restFrom, _weaponRestPos, _weaponRestRot.eulerAngles)
                + (_weaponR != null ? string.Format(" (now pos {0} rot {1})", _weaponR.localPosition, _weaponR.localRotation.eulerAngles) : ""));
            return _bound;
        }

        /// <summary>
        /// Runs once before each render, so the pose written here is the one drawn. The order
        /// matters: the actor yaw is set before the body offset and _frame read it, the body and
        /// spine before the arms, and each arm's size before its solve.
        /// </summary>
        private static void OnBeforeRender()
        {
            MimesisWatches.Watchdog();
            // With the arms off or VR off, anything written earlier is undone and nothing else
            // runs.
            if (!CharacterArms || !MimesisInput.VrActive)
            {
                if (_sizeApplied)
                {
                    // A failing restore clears its flag, so it is not retried every frame.
                    try { RestoreSize(); } catch { _sizeApplied = false; }
                }
                try { RestoreBody(); } catch { _bodyMoved = false; }
                return;
            }
            ProtoActor actor = MimesisInput.LocalActor;
            XrControllerInput input = MimesisInput.Controllers;
            bool dead = false;
            // An exception while reading the dead state counts as alive.
            try { dead = actor != null && actor.dead; } catch { }
            if (dead != _deadSkip)
            {
                _deadSkip = dead;
                VRModCore.Log(dead
                    ? "[MimesisVR] Local player dead: arms and body offsets off (the game's death camera is left alone)."
                    : "[MimesisVR] Local player alive again: arms and body back.");
            }
            if (dead)
            {
                if (_sizeApplied)
                {
                    try { RestoreSize(); } catch { _sizeApplied = false; }
                }
                try { RestoreBody(); } catch { _bodyMoved = false; }
                HideOwnBody(actor, true);
                DeadDiag(actor);
                return;
            }
            // Marks the player alive, so the next death starts a new 10 second log period.
            _deadSince = -1f;
            bool emote = MimesisBinds.LocalEmote(actor);
            // The hidden body is shown again unless an emote with EmoteView 2 is playing.
            if (_hiddenDead.Count > 0 && (!emote || EmoteView != 2))
                HideOwnBody(actor, false);
            if (emote != _emoteSkip)
            {
                _emoteSkip = emote;
                VRModCore.Log(emote
                    ? "[MimesisVR] Emote playing: arms and body follow the animation."
                    : "[MimesisVR] Emote over: arms and body back.");
            }
            if (emote)
            {
                if (_sizeApplied)
                {
                    try { RestoreSize(); } catch { _sizeApplied = false; }
                }
                try { RestoreBody(); } catch { _bodyMoved = false; }
                EmoteCamera(actor, true);
                if (EmoteView == 2) HideOwnBody(actor, true);
                return;
            }
            EmoteCamera(actor, false);
            if (actor == null || input == null || !input.Ready)
            {
                Diag(actor == null ? "no local actor" : "controllers not ready");
                return;
            }
            // The frame's time in this method is reported to MimesisPerf at the end, also on
            // failure.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                Refollow?.Invoke();
                Transform rig = Rig;
                if (rig == null)
                {
                    Diag("no rig");
                    return;
                }
                // The actor is turned to the head's heading before anything reads its rotation.
                if (MimesisInput.HeadValid)
                    actor.transform.rotation = HeadYaw(rig);
                if (_puppetField == null)
                    _puppetField = typeof(ProtoActor).GetField("puppet", BindingFlags.Instance | BindingFlags.NonPublic);
                if (!Bind(_puppetField?.GetValue(actor) as Component))
                {
                    Diag("bones not bound");
                    return;
                }
                Transform body = actor.transform;
                ApplyBodyOffset(body);
                _frame = ShoulderFromHead ? HeadYaw(rig) : Quaternion.Euler(0f, body.eulerAngles.y, 0f);
                ApplyLegs(body);
                ApplyUpright();
                Diag(input.RightPoseValid && input.LeftPoseValid ? null : "controller not tracked");
                // Eases the axes at rate 14: at 90 fps about 16% of the gap per frame. Axes 0 and
                // 1 drive the left and right index curl, 2 and 3 the left and right grip.
                float k = Time.unscaledDeltaTime * 14f;
                _curlR = Mathf.Lerp(_curlR, input.Axes[1], Mathf.Clamp01(k));
                _gripR = Mathf.Lerp(_gripR, input.Axes[3], Mathf.Clamp01(k));
                _curlL = Mathf.Lerp(_curlL, input.Axes[0], Mathf.Clamp01(k));
                _gripL = Mathf.Lerp(_gripL, input.Axes[2], Mathf.Clamp01(k));
                if (input.RightPoseValid)
                {
                    Transform item = null;
                    try
                    {
                        InventoryItem held = actor.GetHandheldItem();
                        if (held != null) item = held.Transform;
                    }
                    catch { }
                    // An item counts as in hand only while it is parented under the right hand
                    // bone.
                    bool inHand = item != null && item.IsChildOf(_right.Hand);
                    Vector3 gripPos = rig.TransformPoint(input.RightPos);
                    Quaternion gripRot = rig.rotation * input.RightRot;
                    AdjustGrip(ref gripPos, ref gripRot, true);
                    Quaternion handRot = HandRotation(gripRot, true);
                    gripPos = KeepHandOut(gripPos, handRot, rig, actor, item);
                    ApplySize(_right, true, body);
                    // The wrist target sits WristBack times HandSize back from the grip along the
                    // hand's bone axis. Example: 0.07 and hand size 1 give 7 cm. ApplySize runs
                    // first because Solve measures the bone lengths from the current positions.
                    Solve(_right, gripPos - handRot * Vector3.up * (WristBack * HandSize), handRot, body, true);
                    // Twist runs after Solve because it compares the solved hand with the solved
                    // lower arm.
                    ApplyTwist(_right);
                    if (inHand)
                    {
                        string key = MimesisItemGrips.KeyOf(item);
                        MimesisItemGrips.Current = key;
                        if (key != _lastItemName)
                        {
                            _lastItemName = key;
                            if (_weaponR != null)
                                VRModCore.Log(string.Format("[MimesisVR] In hand '{0}' (parent '{1}'): weapon socket from game pos {2} rot {3}, rest pos {4} rot {5}",
                                    key, item.parent?.name, _weaponR.localPosition, _weaponR.localRotation.eulerAngles, _weaponRestPos, _weaponRestRot.eulerAngles));
                        }
                        // SocketBase 0 uses the rest pose read in Bind.
                        Vector3 restPos = _weaponRestPos;
                        Quaternion restRot = _weaponRestRot;
                        if (_weaponR != null && SocketBase == 1)
                        {
                            int id = item.GetInstanceID();
                            // A different item restarts the freeze.
                            if (id != _frozenItem)
                            {
                                _frozenItem = id;
                                _frozenAt = Time.unscaledTime;
                                _frozen = false;
                            }
                            if (!_frozen)
                            {
                                _frozenPos = _weaponR.localPosition;
                                _frozenRot = _weaponR.localRotation;
                                // The live socket pose is copied for 0.6 s after the item appears,
                                // then kept.
                                if (Time.unscaledTime - _frozenAt > 0.6f)
                                {
                                    _frozen = true;
                                    VRModCore.Log(string.Format("[MimesisVR] Socket pose frozen for '{0}': pos {1} rot {2}", key, _frozenPos, _frozenRot.eulerAngles));
                                }
                            }
                            restPos = _frozenPos;
                            restRot = _frozenRot;
                        }
                        // While the freeze is pending, the socket is left to the game.
                        bool waitingForFreeze = SocketBase == 1 && !_frozen;
                        if (_weaponR != null && MimesisVrExtras.ItemFollowsController && SocketBase != 2 && !waitingForFreeze)
                        {
                            MimesisItemGrips.Grip g = MimesisItemGrips.Get(key);
                            // toGrip is the controller's rotation seen from the hand; turning by
                            // it on both sides makes the item's pitch, yaw and roll act about the
                            // controller's axes.
                            Quaternion toGrip = Quaternion.Inverse(handRot) * gripRot;
                            Quaternion turn = toGrip * Quaternion.Euler(g.Pitch, g.Yaw, g.Roll) * Quaternion.Inverse(toGrip);
                            _weaponR.localRotation = turn * restRot;
                            float size = Mathf.Max(0.2f, HandSize);
                            // The offset, in controller axes, is divided by the hand size because
                            // the socket sits under the scaled hand; the scale 1 / size keeps the
                            // item's world size. Example: HandSize 1.25 gives scale 0.8.
                            _weaponR.localPosition = restPos + toGrip * new Vector3(g.X, g.Y, g.Z) / size;
                            _weaponR.localScale = Vector3.one / size;
                        }
                        if (!GameGripFingers)
                            Curl(_right, HoldSqueeze, HoldSqueeze, HoldSqueeze, HoldSqueeze, true);
                    }
                    else
                    {
                        if (item != null)
                        {
                            string key = MimesisItemGrips.KeyOf(item);
                            if (key != _notInHandLogged)
                            {
                                _notInHandLogged = key;
                                VRModCore.Log("[MimesisVR] Held item '" + key + "' is not under the right hand (parent '" + item.parent?.name + "') - left where the game puts it.");
                            }
                        }
                        // Clearing the item state makes the next pickup log again and freeze its
                        // socket anew.
                        MimesisItemGrips.Current = null;
                        _lastItemName = null;
                        _frozenItem = 0;
                        if (_weaponR != null) _weaponR.localScale = Vector3.one;
                        Curl(_right, _curlR, _gripR, Touch(input, true, true), Touch(input, true, false), true);
                    }
                }
                // The left hand has no item handling; it always follows the controller input.
                if (input.LeftPoseValid)
                {
                    Vector3 gripPos = rig.TransformPoint(input.LeftPos);
                    Quaternion gripRot = rig.rotation * input.LeftRot;
                    AdjustGrip(ref gripPos, ref gripRot, false);
                    Quaternion handRot = HandRotation(gripRot, false);
                    gripPos = KeepHandOut(gripPos, handRot, rig, actor, null);
                    ApplySize(_left, false, body);
                    Solve(_left, gripPos - handRot * Vector3.up * (WristBack * HandSize), handRot, body, false);
                    ApplyTwist(_left);
                    Curl(_left, _curlL, _gripL, Touch(input, false, true), Touch(input, false, false), false);
                }
                // Reached only when the whole frame ran without throwing.
                _fails = 0;
            }
            catch (Exception e)
            {
                // The next frame rebinds; the error is logged at most every 5 seconds, and at 120
                // failures in a row the mode is set straight to bars, bypassing the setter.
                _bound = false;
                _fails++;
                if (Time.unscaledTime >= _nextFailLog)
                {
                    _nextFailLog = Time.unscaledTime + 5f;
                    VRModCore.LogError(string.Format("[MimesisVR] Arm IK failed ({0} in a row), re-binding:", _fails), e);
                }
                if (_fails >= 120)
                {
                    VRModCore.LogError("[MimesisVR] Arm IK keeps failing, switching to bars (choose 'Character arms' in settings to retry).", null);
                    _mode = Mode.Bars;
                    _fails = 0;
                }
            }
            MimesisPerf.AddHands((float)watch.Elapsed.TotalMilliseconds);
        }

        /// <summary>The hand's rotation from the grip: bone up along the controller's forward, mirrored for the left hand.</summary>
        private static Quaternion HandRotation(Quaternion grip, bool right)
        {
            // Yaw and Roll are negated for the left hand to keep both hands mirrored.
            Quaternion h = grip * Quaternion.Euler(Pitch, right ? Yaw : -Yaw, right ? Roll : -Roll);
            Vector3 fwd = h * Vector3.forward;
            Vector3 up = h * Vector3.up;
            // The bone's local up follows the controller's forward; its local forward is built
            // across it from the controller's up, negated for the left hand, so the two hands are
            // mirror images.
            Vector3 side = right ? up : -up;
            return Quaternion.LookRotation(Vector3.Cross((side - Vector3.Project(side, fwd)).normalized, fwd), fwd);
        }

        /// <summary>
        /// 1 while the touch button is set, else 0; 0 when TouchFingers is off or there is no
        /// controller.
        /// </summary>
        private static float Touch(XrControllerInput c, bool right, bool thumb)
        {
            if (!TouchFingers || c == null) return 0f;
            XrControllerInput.B button = thumb
                ? (right ? XrControllerInput.B.ThumbTouchR : XrControllerInput.B.ThumbTouchL)
                : (right ? XrControllerInput.B.TriggerTouchR : XrControllerInput.B.TriggerTouchL);
            return c.Buttons[(int)button] ? 1f : 0f;
        }

        /// <summary>
        /// Degrees of spread: FingerSpread times the factor, plus SpreadPer for root segments.
        /// Example: FingerSpread 10, index root factor 1 and SpreadPer[0] 2 give 12°; deeper
        /// segments give 0.
        /// </summary>
        private static float Spread(Transform t, float factor)
        {
            if (factor == 0f && !_fingerOf.ContainsKey(t)) return 0f;
            float angle = FingerSpread * factor;
            if (_fingerOf.TryGetValue(t, out int finger)) angle += SpreadPer[finger];
            return angle;
        }

        /// <summary>
        /// Each finger bone gets rest rotation, then spread about Z, then curl about X. Example:
        /// index input 0.5, FingerRest 25 and FingerMax 1 give Lerp(25, 70, 0.5) = 47.5°, times
        /// CurlSign. A touched index alone curls 25% of the way; the thumb takes the largest of
        /// grip, half the index input and 60% of its touch.
        /// </summary>
        private static void Curl(Arm a, float index, float grip, float thumbTouch, float indexTouch, bool right)
        {
            float max = Mathf.Max(0.1f, FingerMax);
            float indexMax = 70f * max;
            float otherMax = 80f * max;
            float thumbMax = 35f * max;
            float rest = FingerRest;
            // Touch values ease at rate 12 per second.
            float k = Mathf.Clamp01(Time.unscaledDeltaTime * 12f);
            int thumbSlot = right ? 1 : 0;
            int indexSlot = right ? 3 : 2;
            _touchT[thumbSlot] = Mathf.Lerp(_touchT[thumbSlot], thumbTouch, k);
            _touchT[indexSlot] = Mathf.Lerp(_touchT[indexSlot], indexTouch, k);
            float indexCurl = Mathf.Max(index, _touchT[indexSlot] * 0.25f);
            float thumbCurl = Mathf.Max(grip, Mathf.Max(index * 0.5f, _touchT[thumbSlot] * 0.6f));
            float side = right ? 1f : -1f;
            bool lost = false;
            foreach ((Transform t, Quaternion rot) in a.Bases)
            {
                if (t == null) { lost = true; continue; }
                t.localRotation = rot;
            }
            foreach ((Transform t, Quaternion rot, float spread) in a.Index)
            {
                if (t == null) { lost = true; continue; }
                t.localRotation = rot * Quaternion.Euler(0f, 0f, side * Spread(t, spread))
                    * Quaternion.Euler(CurlSign * Mathf.Lerp(rest, indexMax, indexCurl), 0f, 0f);
            }
            foreach ((Transform t, Quaternion rot, float spread) in a.Others)
            {
                if (t == null) { lost = true; continue; }
                t.localRotation = rot * Quaternion.Euler(0f, 0f, side * Spread(t, spread))
                    * Quaternion.Euler(CurlSign * Mathf.Lerp(rest, otherMax, grip), 0f, 0f);
            }
            foreach ((Transform t, Quaternion rot, float spread) in a.Thumb)
            {
                if (t == null) { lost = true; continue; }
                t.localRotation = rot * Quaternion.Euler(CurlSign * Mathf.Lerp(rest * 0.5f, thumbMax, thumbCurl), 0f, 0f);
            }
            // A destroyed finger bone makes the next frame rebind the arms.
            if (lost)
            {
                _bound = false;
                VRModCore.LogWarning("[MimesisVR] A finger bone disappeared - re-binding the arms.");
            }
        }

        /// <summary>Two-bone IK: the elbow bends down, outward and back relative to the body frame.</summary>
        private static void Solve(Arm a, Vector3 wristPos, Quaternion handRot, Transform body, bool right)
        {
            Vector3 shoulder = a.Upper.position;
            // Lengths are measured from the current bone positions, so they include ApplySize's
            // length settings.
            float upperLen = Vector3.Distance(a.Upper.position, a.Lower.position);
            float lowerLen = Vector3.Distance(a.Lower.position, a.Hand.position);
            Vector3 toWrist = wristPos - shoulder;
            float dist = toWrist.magnitude;
            if (dist < 0.0001f || upperLen < 0.0001f || lowerLen < 0.0001f) return;
            Vector3 dir = toWrist / dist;
            // Reach is clamped so a triangle always exists; an out-of-reach target straightens the
            // arm toward it and stops short.
            float reach = Mathf.Clamp(dist, Mathf.Abs(upperLen - lowerLen) + 0.001f, upperLen + lowerLen - 0.001f);
            // Only a shortfall over 3 cm is counted for the Diag report.
            float shortBy = dist - (upperLen + lowerLen);
            if (shortBy > 0.03f)
            {
                _shortFrames++;
                _shortMax = Mathf.Max(_shortMax, shortBy);
            }
            Vector3 up = _frame * Vector3.up;
            Vector3 sideAxis = _frame * Vector3.right;
            Vector3 fwd = _frame * Vector3.forward;
            // The elbow hint points down, 0.6 out to the arm's side and 0.3 back, in the yaw
            // frame.
            Vector3 hint = -up + (right ? sideAxis : -sideAxis) * 0.6f - fwd * 0.3f;
            Vector3 bend = hint - Vector3.Project(hint, dir);
            if (bend.sqrMagnitude < 1e-6f) bend = -up;
            bend.Normalize();
            // Law of cosines for the shoulder angle. Example: upper 0.3, lower 0.25 and reach 0.4
            // give cos = (0.09 + 0.16 - 0.0625) / 0.24 = 0.78, about 39°.
            float cos = Mathf.Clamp((upperLen * upperLen + reach * reach - lowerLen * lowerLen) / (2f * upperLen * reach), -1f, 1f);
            float sin = Mathf.Sqrt(1f - cos * cos);
            Vector3 elbow = shoulder + dir * (upperLen * cos) + bend * (upperLen * sin);
            // The bones point along their local up, so each is turned to point its up at the next
            // joint.
            a.Upper.rotation = Quaternion.FromToRotation(a.Upper.rotation * Vector3.up, elbow - shoulder) * a.Upper.rotation;
            Vector3 wrist = shoulder + dir * reach;
            // The lower arm is aimed after the upper arm, since turning the upper arm moved the
            // elbow.
            a.Lower.rotation = Quaternion.FromToRotation(a.Lower.rotation * Vector3.up, wrist - a.Lower.position) * a.Lower.rotation;
            // The hand is set last in world space, so the arm rotations above do not change it.
            a.Hand.rotation = handRot;
        }

        /// <summary>
        /// Counts frames and skipped frames; every 10 seconds it logs when anything was skipped or
        /// short, then resets all counters.
        /// </summary>
        private static void Diag(string skip)
        {
            _frames++;
            if (skip != null)
            {
                _skipFrames++;
                _skipReason = skip;
            }
            if (Time.unscaledTime < _nextDiag) return;
            _nextDiag = Time.unscaledTime + 10f;
            if (_shortFrames > 0 || _skipFrames > 0)
                VRModCore.Log(string.Format("[MimesisVR] Arms 10s: {0} frames, could not reach the controller in {1} (max {2:F0} cm short), IK skipped in {3}{4}.",
                    _frames, _shortFrames, _shortMax * 100f, _skipFrames, _skipReason != null ? " (last: " + _skipReason + ")" : ""));
            _shortFrames = 0;
            _skipFrames = 0;
            _frames = 0;
            _shortMax = 0f;
            _skipReason = null;
        }

        private static bool _deadSkip;
        private static bool _emoteSkip;
        /// <summary>
        /// 0 lets the camera follow the head's drift during an emote; 2 hides the own body during
        /// an emote.
        /// </summary>
        public static int EmoteView;
        /// <summary>
        /// Below zero means not dead; DeadDiag sets it when death starts.
        /// </summary>
        private static float _deadSince = -1f;
        /// <summary>
        /// World-space horizontal camera offset written by EmoteCamera.
        /// </summary>
        public static UnityEngine.Vector3 EmoteCamOffset;
        private static UnityEngine.Vector3 _emoteHead0; private static bool _emoteHeadSet;
    }
}
