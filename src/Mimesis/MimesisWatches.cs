/*
 * Poses two wrist objects each frame against a tracked forearm and draws the right one's live
 * vitals (heart trace, health, contamination, stamina) into a render texture that other code shows
 * or streams. Frame is the per-frame entry: Edit lets the opposite hand grab and move a watch in
 * edit mode, PlaceLid poses and shows the cover meshes, TrackDamage drives the hit flash and buzz,
 * and then the screen is posed, faded by how squarely it faces the head and redrawn. All state is
 * static and shared: L and R hold settings plus the lid pose cached by the last Frame, which
 * GearPose, GripBlocked and the next frame's Edit read. The cover mesh is looked up lazily, at
 * most once every 3 seconds until found. Watchdog hides everything when Frame stops being called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Experimental.Rendering;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;

namespace UnityVRMod.Mimesis
{
    /// The two wrists. The left one carries the game's compass cover;
    /// the right one carries a screen with the game's own health,
    /// contamination and stamina, sampled live every frame. A hit
    /// flashes the view red and, when enabled, buzzes both controllers.
    internal static class MimesisWatches
    {
        #region The two wrists

        /// One wrist. Along, Across and Height place the lid on the
        /// forearm, in metres; Roll, Tilt and Bank turn it. The S*
        /// values place the screen relative to the lid.
        public sealed class Side
        {
            /// <summary>
            /// Which forearm carries this side; Edit grabs it with the opposite hand.
            /// </summary>
            public bool Right;
            /// <summary>
            /// Lifts the lid off the forearm: Lid applies it as -z in forearm space.
            /// </summary>
            public float Height = 0.020f;
            /// <summary>
            /// Length and Width are the body size in metres, used as is unless Fit is 1, when
            /// BodySize derives them from the screen.
            /// </summary>
            public float Length = 0.090f;
            public float Width = 0.060f;
            /// The cover's thickness along its own outward normal.
            public float Thick = 0.008f;
            /// <summary>
            /// Whether the cover mesh is shown; with it off, the lid is neither placed nor
            /// grabbable, though the screen can still be.
            /// </summary>
            public bool Model;
            /// <summary>
            /// Along also goes to MimesisHands.Forearm, so it affects the forearm pose the lid
            /// hangs from, not only the offset.
            /// </summary>
            public float Along, Across;
            /// <summary>
            /// Degrees; Lid applies Roll about z first, then Tilt about x, then Bank about y.
            /// </summary>
            public float Roll, Tilt, Bank;
            /// <summary>
            /// Screen offsets from the lid's outer face, in metres; Edit clamps SAlong and SAcross
            /// to ±15 cm and SHeight to -3..10 cm.
            /// </summary>
            public float SAlong, SAcross, SHeight = 0.001f;
            public float SRoll, STilt, SBank;
            /// <summary>
            /// Screen size factor, floored at 0.1 by ScreenScale and ignored when Fit is 2.
            /// </summary>
            public float SScale = 1f;
            /// How the body is sized against the screen: 1 lets the
            /// body follow the screen, 2 fits the screen into the body.
            public int Fit;
            /// <summary>
            /// Opacity of the dark octagon drawn over the lid; at 0.01 or below it is hidden.
            /// </summary>
            public float Dial;
            /// <summary>
            /// Whether the cover mesh casts shadows; PlaceLid writes it to the renderer only when
            /// it changes.
            /// </summary>
            public bool Shadow;
            /// How far the screen turns itself towards your eyes:
            /// 0 keeps the lid's own plane, 1 faces the head fully.
            public float FaceEyes = 0.6f;
            /// <summary>
            /// Passed through to MimesisHands.Forearm together with Along.
            /// </summary>
            public float TwistFollow = 1f;
            /// <summary>
            /// Opacity of the screen's background panel; Draw reads it only from R and clamps it to
            /// 0..1.
            /// </summary>
            public float BgAlpha = 0.45f;

            /// <summary>
            /// Root made by EnsureLid: root, then the "Scale" child that sizes the body, then the
            /// "Lid" that holds the mesh.
            /// </summary>
            internal GameObject Go;
            /// <summary>
            /// Dark octagon under Go, made on first need by UpdateDial.
            /// </summary>
            internal GameObject DialGo;
            internal MeshRenderer Mr;
            /// <summary>
            /// Grabbing, Near and PrevDown are Edit's grab state; PrevDown lets a grab start only
            /// on the frame the grip is first pressed.
            /// </summary>
            internal bool Grabbing;
            internal bool Near;
            internal bool PrevDown;
            /// <summary>
            /// GrabPos and GrabRot are the grabbed object's offset in the hand's own frame, so it
            /// follows the hand rigidly while held.
            /// </summary>
            internal Vector3 GrabPos;
            internal Quaternion GrabRot = Quaternion.identity;
            /// <summary>
            /// EffW and EffL are the body size BodySize gave at the last visible PlaceLid;
            /// UpdateDial and GearPose use them.
            /// </summary>
            internal float EffW;
            internal float EffL;
            /// <summary>
            /// The "Scale" transform; its local scale maps the metre sizes onto the mesh's flat
            /// size _plate.
            /// </summary>
            internal Transform ScaleT;
            /// <summary>
            /// True only when PlaceLid placed the lid this frame; Edit reads it before PlaceLid
            /// runs, so there it still holds the previous frame's value.
            /// </summary>
            internal bool LidOk;
            /// <summary>
            /// Whether the current grab holds the screen (true) or the lid (false).
            /// </summary>
            internal bool GrabScreen;
            /// <summary>
            /// LidPos and LidRot are the lid pose in rig space; PlaceLid turns them into world
            /// space with the rig transform.
            /// </summary>
            internal Vector3 LidPos;
            internal Quaternion LidRot = Quaternion.identity;
        }

        /// <summary>
        /// Left wrist: a longer body and a screen turned 90 degrees at half size.
        /// </summary>
        public static readonly Side L = new Side
        {
            Right = false, Length = 0.130f, Width = 0.065f,
            SRoll = 90f, SScale = 0.5f
        };

        /// <summary>
        /// Right wrist: the vitals screen, turned -90 degrees and set 4 cm along the forearm and 6
        /// cm up.
        /// </summary>
        public static readonly Side R = new Side
        {
            Right = true, Length = 0.080f, Width = 0.055f,
            Along = 0.040f, Height = 0.06f, SRoll = -90f
        };

        #endregion

        /// <summary>
        /// One rising bubble in the contamination bar, in screen pixels with y growing downwards.
        /// </summary>
        private struct Bubble
        {
            public float X;
            public float Y;
            public float R;
            /// <summary>
            /// Rise speed in pixels per second.
            /// </summary>
            public float V;
            /// <summary>
            /// Sideways wobble phase in radians, advanced by UpdateBubbles.
            /// </summary>
            public float W;
            /// <summary>
            /// Seconds since spawning; Draw fades a bubble in over its first third of a second.
            /// </summary>
            public float Age;
        }

        /// <summary>
        /// Rig-space pose and metre size of the right screen; written only on frames that end with
        /// ScreenActive true, and otherwise left at their last values.
        /// </summary>
        public static Vector3 ScreenPos;
        public static Quaternion ScreenRot = Quaternion.identity;
        public static Vector2 ScreenSize;
        public static bool BagRow = true;

        /// <summary>
        /// Width of the right screen at scale 1; the height follows the pixel ratio, 0.06 × 300 /
        /// 480 = 0.0375 m.
        /// </summary>
        private const float NaturalWidth = 0.06f;
        /// <summary>
        /// PxW and PxH are the pixel size of both render targets and of the drawing coordinate
        /// system.
        /// </summary>
        private const int PxW = 480;
        private const int PxH = 300;
        /// <summary>
        /// Gap in metres between the body and what sits next to it, such as the gear or the dial's
        /// edge.
        /// </summary>
        private const float FitMargin = 0.004f;
        /// <summary>
        /// A hand whose tracked point is within 12 cm of the lid or screen centre counts as near.
        /// </summary>
        private const float GrabReach = 0.12f;
        /// <summary>
        /// Pixels taken off the right end of the trace area when the gear sits on the screen
        /// (GearPlace 2).
        /// </summary>
        private const float GearReservePx = 74f;
        public const float GearWatchSize = 0.03f;
        /// <summary>
        /// Samples per second of the heart trace, independent of frame rate.
        /// </summary>
        private const int Hz = 200;
        /// <summary>
        /// Trace buffer length; at 200 Hz it holds 5.12 s, of which Draw shows the newest 2.4 s.
        /// </summary>
        private const int Ring = 1024;

        /// <summary>
        /// Screen visibility from 0 to 1; it moves towards Facing at 6 per second, so a full fade
        /// takes about a sixth of a second.
        /// </summary>
        private static float _fade;
        /// <summary>
        /// Next time an error may be logged, so a failure repeating each frame logs once per 10
        /// seconds.
        /// </summary>
        private static float _nextErr;
        /// <summary>
        /// Starts far enough back that Watchdog treats the watches as stale until the first Frame
        /// call.
        /// </summary>
        private static int _lastFrame = -100;
        /// <summary>
        /// Cover mesh and its material, found once by FindCover and shared by both sides.
        /// </summary>
        private static Mesh _mesh;
        private static Material _mat;
        /// <summary>
        /// Earliest time FindCover may run again after a failed search.
        /// </summary>
        private static float _nextFind;
        /// <summary>
        /// _fixPos and _fixRot lay the cover mesh flat and centre it, with its outward face towards
        /// -z.
        /// </summary>
        private static Vector3 _fixPos;
        private static Quaternion _fixRot = Quaternion.identity;
        /// <summary>
        /// Flat size of the cover mesh after _fixRot, in metres; PlaceLid divides target sizes by
        /// it to get scale factors.
        /// </summary>
        private static Vector3 _plate = new Vector3(0.16f, 0.18f, 0.012f);
        public static bool EditMode;
        private static Material _glow;
        private static Material _glowStrong;
        /// <summary>
        /// Where the gear sits; GearPose handles places 1 to 5, and any other value puts it
        /// nowhere.
        /// </summary>
        public static int GearPlace = 1;
        private static Material _dialMat;
        private static Mesh _dialMesh;
        public static bool DamageFlash = true;
        public static bool DamageBuzz = true;
        /// <summary>
        /// Strength of the red damage vignette, 0 to 1, decaying at 1.4 per second.
        /// </summary>
        private static float _flash;
        /// <summary>
        /// HP at the last tracked frame, or -1 when there is none, so the first reading never
        /// counts as a hit.
        /// </summary>
        private static float _lastHp = -1f;
        private static Texture2D _vignette;
        private static Material _flashMat;
        /// <summary>
        /// HUD component found under the status panel; the cached images below belong to it and are
        /// cleared when it changes.
        /// </summary>
        private static UIPrefab_InGame _ig;
        /// <summary>
        /// Reflection handles to the HUD's private HP fields, looked up on first use.
        /// </summary>
        private static FieldInfo _hpField;
        private static FieldInfo _hasHpField;
        /// <summary>
        /// The game's own fill images whose colours the screen copies.
        /// </summary>
        private static Image _hpImg;
        private static Image _contaImg;
        private static Image _stamFill;
        private static Transform _stamRoot;
        /// <summary>
        /// _draw is the multisampled target drawn into; _out is the single-sample copy that is
        /// faded, streamed and shown.
        /// </summary>
        private static RenderTexture _draw;
        private static RenderTexture _out;
        /// <summary>
        /// Blends premultiplied colour (One, OneMinusSrcAlpha) with no depth test or culling.
        /// </summary>
        private static Material _drawMat;
        private static Material _fadeMat;
        /// <summary>
        /// Whether the project renders in linear colour space, read when the targets are made; P
        /// uses it.
        /// </summary>
        private static bool _linear;
        /// <summary>
        /// Ring buffer of trace samples; _head is the next slot to write.
        /// </summary>
        private static readonly float[] _trace = new float[Ring];
        private static int _head;
        /// <summary>
        /// Leftover time not yet turned into a trace sample.
        /// </summary>
        private static float _acc;
        /// <summary>
        /// Position within the current heartbeat, 0 to 1.
        /// </summary>
        private static float _phase;
        /// <summary>
        /// Eased HP and contamination values that the bars show, so they slide instead of jumping.
        /// </summary>
        private static float _hpShown = 1f;
        private static float _contaShown;
        /// <summary>
        /// Fractional bubble spawn credit carried between frames.
        /// </summary>
        private static float _bubbleAcc;
        /// <summary>
        /// Fixed seed, so the trace noise and bubble pattern repeat from run to run.
        /// </summary>
        private static readonly System.Random _rnd = new System.Random(40);
        private static readonly List<Bubble> _bubbles = new List<Bubble>();
        /// <summary>
        /// Scratch point list for the trace, reused every frame.
        /// </summary>
        private static readonly Vector2[] _pts = new Vector2[Ring];

        /// <summary>
        /// True only when the last Frame posed the screen and drew it with a visible fade.
        /// </summary>
        public static bool ScreenActive { get; private set; }

        public static RenderTexture ScreenTex => _out;

        /// <summary>
        /// True when the status display is set to the wrist watch rather than place 2, and the
        /// wrist HUD is on.
        /// </summary>
        public static bool StatusOnWatch =>
            MimesisHudSegments.StatusPlace != 2 && MimesisSettingsUI.WristHud.On;

        /// <summary>
        /// True for places 0, 3, 4 and 5, which put the gear on the left wrist.
        /// </summary>
        public static bool GearLeft =>
            GearPlace == 0 || GearPlace == 3 || GearPlace == 4 || GearPlace == 5;

        /// <summary>
        /// Rig-space lid pose from the tracked forearm: the offset is (-Across, Along, -Height) in
        /// forearm space, then roll about z, tilt about x and bank about y, each in the frame left
        /// by the one before. Returns false, with a zero position and identity rotation, when the
        /// forearm is not available.
        /// </summary>
        private static bool Lid(Side s, Transform rig, out Vector3 pos, out Quaternion rot)
        {
            pos = default(Vector3);
            rot = Quaternion.identity;
            if (!MimesisHands.Forearm(s.Right, rig, out Vector3 armPos, out Quaternion armRot, s.TwistFollow, s.Along))
                return false;
            pos = armPos + armRot * new Vector3(-s.Across, s.Along, -s.Height);
            rot = armRot * Quaternion.Euler(0f, 0f, s.Roll) * Quaternion.Euler(s.Tilt, 0f, 0f) * Quaternion.Euler(0f, s.Bank, 0f);
            return true;
        }

        /// <summary>
        /// Starts on the lid's outer face, half the thickness towards -z, adds the S offsets in lid
        /// space and turns by ScreenTurn. Then it swings the rotation part-way towards one whose
        /// forward runs from the head to the screen; FaceEyes 0.6 goes 60% of the way. When head
        /// and screen are within 1 mm there is no direction to face, so the swing is skipped.
        /// </summary>
        private static void ScreenOn(Side s, Vector3 lidPos, Quaternion lidRot, out Vector3 pos, out Quaternion rot)
        {
            Vector3 face = lidPos + lidRot * new Vector3(0f, 0f, -s.Thick * 0.5f);
            pos = face + lidRot * new Vector3(-s.SAcross, s.SAlong, -s.SHeight);
            rot = lidRot * ScreenTurn(s);
            if (s.FaceEyes > 0.001f)
            {
                Vector3 toScreen = pos - MimesisInput.HeadLocalPos;
                if (toScreen.sqrMagnitude > 1e-06f)
                {
                    Quaternion facing = Quaternion.FromToRotation(rot * Vector3.forward, toScreen.normalized) * rot;
                    rot = Quaternion.Slerp(rot, facing, Mathf.Clamp01(s.FaceEyes));
                }
            }
        }

        /// <summary>The screen's turn on the lid, before the eye-facing swing.</summary>
        private static Quaternion ScreenTurn(Side s) => Quaternion.Euler(0f, 0f, s.SRoll) * Quaternion.Euler(s.STilt, 0f, 0f) * Quaternion.Euler(0f, s.SBank, 0f);

        /// <summary>
        /// Pose of the left screen in rig space, for whoever draws it; false when the left forearm
        /// is not available. It does not check Model or the HUD settings.
        /// </summary>
        public static bool LeftScreen(Transform rig, out Vector3 pos, out Quaternion rot)
        {
            pos = default(Vector3);
            rot = Quaternion.identity;
            if (!Lid(L, rig, out Vector3 lidPos, out Quaternion lidRot))
                return false;
            ScreenOn(L, lidPos, lidRot, out pos, out rot);
            return true;
        }

        /// <summary>
        /// Metre size of a screen at scale 1: the left from the wrist HUD settings, the right fixed
        /// at 6 × 3.75 cm.
        /// </summary>
        private static Vector2 Natural(Side s)
        {
            if (!s.Right)
                return MimesisSettingsUI.WristHud.NaturalSize;
            return new Vector2(NaturalWidth, 0.0375f);
        }

        /// <summary>
        /// Axis-aligned size of the screen rectangle after turning it by SRoll. At 90 degrees cos
        /// is 0 and sin 1, so 0.06 × 0.0375 becomes 0.0375 × 0.06; at 45 degrees both sides become
        /// 0.707 × (x + y).
        /// </summary>
        private static Vector2 Extent(Side s, Vector2 size)
        {
            float angle = s.SRoll * Mathf.Deg2Rad;
            float cos = Mathf.Abs(Mathf.Cos(angle));
            float sin = Mathf.Abs(Mathf.Sin(angle));
            return new Vector2(cos * size.x + sin * size.y, sin * size.x + cos * size.y);
        }

        /// <summary>
        /// Fit 2 picks the largest scale at which the turned screen fits inside the body less 8 mm,
        /// clamped to 0.05..5. For R with Fit 2: extent 0.0375 × 0.06, so (0.055 - 0.008) / 0.0375
        /// = 1.25 and (0.080 - 0.008) / 0.06 = 1.2, giving 1.2. A natural size of about zero keeps
        /// SScale.
        /// </summary>
        public static float ScreenScale(Side s)
        {
            float scale = Mathf.Max(0.1f, s.SScale);
            if (s.Fit != 2)
                return scale;
            Vector2 natural = Natural(s);
            if (natural.x <= 0.0001f || natural.y <= 0.0001f)
                return scale;
            Vector2 extent = Extent(s, natural);
            return Mathf.Clamp(Mathf.Min((s.Width - 0.008f) / Mathf.Max(0.0001f, extent.x), (s.Length - 0.008f) / Mathf.Max(0.0001f, extent.y)), 0.05f, 5f);
        }

        /// <summary>
        /// Fit 1 grows or shrinks the body to the turned screen plus 8 mm, at least 1 cm each way;
        /// for R at scale 1 that is 0.0375 + 0.008 = 0.0455 by 0.06 + 0.008 = 0.068. Otherwise
        /// Width and Length stand.
        /// </summary>
        private static void BodySize(Side s, out float w, out float l)
        {
            w = s.Width;
            l = s.Length;
            if (s.Fit != 1)
                return;
            Vector2 natural = Natural(s);
            if (natural.x <= 0.0001f || natural.y <= 0.0001f)
                return;
            Vector2 extent = Extent(s, natural * ScreenScale(s));
            w = Mathf.Max(0.01f, extent.x + 0.008f);
            l = Mathf.Max(0.01f, extent.y + 0.008f);
        }

        /// <summary>
        /// Visibility from the dot product of the head-to-screen direction and the screen's
        /// forward: up to 0.02 gives 0, from 0.2 on gives 1, smoothed between; a dot of 0.11 gives
        /// 0.5. A head sitting on the screen counts as fully visible.
        /// </summary>
        public static float Facing(Vector3 pos, Quaternion rot)
        {
            Vector3 toScreen = pos - MimesisInput.HeadLocalPos;
            if (toScreen.sqrMagnitude < 1e-06f)
                return 1f;
            float dot = Vector3.Dot(toScreen.normalized, rot * Vector3.forward);
            return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.02f, 0.2f, dot));
        }

        /// <summary>
        /// The order matters: Edit runs first so a grab moves the watch in the same frame, PlaceLid
        /// then caches the lid poses that the screen pose and GearPose read, and TrackDamage runs
        /// before the early returns so hits register even with the screen hidden.
        /// </summary>
        public static void Frame(Transform rig)
        {
            _lastFrame = Time.frameCount;
            ScreenActive = false;
            XrControllerInput ctrl = MimesisInput.Controllers;
            // Tracking counts only with a rig, active VR, ready controllers and a local player who
            // is alive.
            bool vr = rig != null && MimesisInput.VrActive && ctrl != null && ctrl.Ready && !MimesisHands.LocalDead;
            try
            {
                // Lids also need Model, while Edit gets only the screen flags, so a screen stays
                // grabbable with its cover hidden.
                bool leftUsed = vr && L.Model && MimesisSettingsUI.WristHud.On && MimesisSettingsUI.WristHud.OnForearm;
                bool rightUsed = vr && R.Model && StatusOnWatch;
                Edit(L, ctrl, rig, vr, MimesisSettingsUI.WristHud.On && MimesisSettingsUI.WristHud.OnForearm);
                Edit(R, ctrl, rig, vr, StatusOnWatch);
                PlaceLid(L, rig, leftUsed);
                PlaceLid(R, rig, rightUsed);
                TrackDamage(ctrl, vr);
                // A zero fade makes the screen fade in again from nothing when it returns.
                if (!vr || !StatusOnWatch || !MimesisHud.Enabled || !MimesisHudSegments.Enabled)
                {
                    _fade = 0f;
                    return;
                }
                UIPrefab_InGame ig = InGameHud();
                // A dead player gets no screen, as TrackDamage also stops tracking then.
                if (ig == null || ig.isDead)
                {
                    _fade = 0f;
                    return;
                }
                Vector3 pos;
                Quaternion rot;
                // Uses the pose PlaceLid cached this frame; when R's cover is off, PlaceLid placed
                // nothing, so Lid is asked directly.
                if (R.LidOk)
                {
                    ScreenOn(R, R.LidPos, R.LidRot, out pos, out rot);
                }
                else if (Lid(R, rig, out Vector3 lidPos, out Quaternion lidRot))
                {
                    ScreenOn(R, lidPos, lidRot, out pos, out rot);
                }
                else
                {
                    // Last resort: a forearm built from the right controller, whose forward points
                    // down the controller's -y, 4 cm above and 7 cm behind it, with the same lid
                    // offsets and turns as Lid. Without a valid right pose the screen stays
                    // inactive for this frame.
                    if (!ctrl.RightPoseValid)
                        return;
                    Quaternion armRot = ctrl.RightRot * Quaternion.LookRotation(Vector3.down, Vector3.forward);
                    Vector3 armPos = ctrl.RightPos + ctrl.RightRot * new Vector3(0f, 0.04f, -0.07f);
                    ScreenOn(R,
                        armPos + armRot * new Vector3(-R.Across, R.Along, -R.Height),
                        armRot * Quaternion.Euler(0f, 0f, R.Roll) * Quaternion.Euler(R.Tilt, 0f, 0f) * Quaternion.Euler(0f, R.Bank, 0f),
                        out pos, out rot);
                }
                // Facing is reached at no more than 6 per second.
                _fade = Mathf.MoveTowards(_fade, Facing(pos, rot), Time.unscaledDeltaTime * 6f);
                // A hidden screen is still drawn when the stream wants its corners.
                if (_fade <= 0.01f && !MimesisStream.WantCorners)
                    return;
                Draw(ig);
                // The stream copy is taken before MultiplyAlpha, so it never carries the fade.
                MimesisStream.CopyWatch(_out);
                if (_fade <= 0.01f)
                    return;
                if (_fade < 0.999f)
                    MultiplyAlpha(_out, _fade);
                ScreenPos = pos;
                ScreenRot = rot;
                // At scale 1 the screen is 0.06 m wide and 0.06 × 300 / 480 = 0.0375 m tall.
                float width = NaturalWidth * ScreenScale(R);
                ScreenSize = new Vector2(width, width * PxH / PxW);
                ScreenActive = true;
            }
            catch (Exception ex)
            {
                // Any failure hides the screen for this frame; the log is throttled to one entry
                // per 10 seconds.
                if (Time.unscaledTime >= _nextErr)
                {
                    _nextErr = Time.unscaledTime + 10f;
                    VRModCore.LogError("[MimesisVR] Watches failed:", ex);
                }
                ScreenActive = false;
            }
        }

        /// <summary>
        /// Hides both lids and the screen once Frame has not run for 30 frames, so nothing is left
        /// hanging in place.
        /// </summary>
        public static void Watchdog()
        {
            if (Time.frameCount - _lastFrame < 30)
                return;
            if (L.Go != null && L.Go.activeSelf)
                L.Go.SetActive(false);
            if (R.Go != null && R.Go.activeSelf)
                R.Go.SetActive(false);
            ScreenActive = false;
        }

        /// <summary>
        /// LidOk starts false each call. When the lid is used, Lid writes straight into LidPos and
        /// LidRot, even if it fails; when unused they keep their last values. EnsureLid is tried
        /// only for a placed lid.
        /// </summary>
        private static void PlaceLid(Side s, Transform rig, bool used)
        {
            s.LidOk = false;
            if (used && Lid(s, rig, out s.LidPos, out s.LidRot))
                s.LidOk = true;
            bool show = s.LidOk && EnsureLid(s);
            if (s.Go == null)
                return;
            if (s.Go.activeSelf != show)
                s.Go.SetActive(show);
            if (!show)
            {
                UpdateDial(s, false);
                return;
            }
            // Rig space to world, with the rig's x scale applied uniformly so a scaled rig scales
            // the watch too.
            s.Go.transform.SetPositionAndRotation(rig.TransformPoint(s.LidPos), rig.rotation * s.LidRot);
            s.Go.transform.localScale = Vector3.one * rig.lossyScale.x;
            BodySize(s, out s.EffW, out s.EffL);
            // Maps metre sizes onto the mesh's flat size; EffW 0.065 on a 0.16 m wide plate gives
            // 0.406. Sizes are floored at 5 mm, and the thickness at 1 mm.
            s.ScaleT.localScale = new Vector3(Mathf.Max(0.005f, s.EffW) / _plate.x, Mathf.Max(0.005f, s.EffL) / _plate.y, Mathf.Max(0.001f, s.Thick) / _plate.z);
            UpdateDial(s, show);
            if (s.Mr != null)
            {
                ShadowCastingMode mode = s.Shadow ? ShadowCastingMode.On : ShadowCastingMode.Off;
                if (s.Mr.shadowCastingMode != mode)
                    s.Mr.shadowCastingMode = mode;
                // In edit mode the cover glows, brighter while the hand is near or grabbing;
                // otherwise it uses the found material. A null result leaves the renderer's
                // material unchanged.
                Material mat = !EditMode ? _mat : (s.Grabbing || s.Near ? Glow(true) : Glow(false));
                if (mat != null && s.Mr.sharedMaterial != mat)
                    s.Mr.sharedMaterial = mat;
            }
        }

        /// <summary>
        /// Builds the root, Scale and Lid chain once per side; the root survives scene loads and
        /// starts inactive so PlaceLid decides when it shows. The search for the mesh is shared by
        /// both sides and retried no sooner than every 3 seconds.
        /// </summary>
        private static bool EnsureLid(Side s)
        {
            if (s.Go != null)
                return true;
            if (_mesh == null)
            {
                if (Time.unscaledTime < _nextFind)
                    return false;
                _nextFind = Time.unscaledTime + 3f;
                if (!FindCover())
                    return false;
            }
            GameObject root = new GameObject(s.Right ? "MimesisVR_Watch_R" : "MimesisVR_Watch_L");
            UnityEngine.Object.DontDestroyOnLoad(root);
            Transform scale = new GameObject("Scale").transform;
            scale.SetParent(root.transform, false);
            GameObject lid = new GameObject("Lid");
            lid.transform.SetParent(scale, false);
            lid.transform.localRotation = _fixRot;
            lid.transform.localPosition = _fixPos;
            lid.AddComponent<MeshFilter>().sharedMesh = _mesh;
            MeshRenderer mr = lid.AddComponent<MeshRenderer>();
            mr.sharedMaterial = _mat;
            s.Mr = mr;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = true;
            root.layer = scale.gameObject.layer = lid.layer = 0;
            s.Go = root;
            s.ScaleT = scale;
            root.SetActive(false);
            return true;
        }

        /// <summary>
        /// Searches the game's looting table, reached by reflection, for the first row whose prefab
        /// holds a mesh named "LT_Compass_cover", taking that renderer's material. Failing that it
        /// takes any loaded mesh of that name and a material named "LT_Compass". Without a material
        /// it clears the mesh and reports failure, so the next try starts over. It then measures
        /// the mesh to lay it flat.
        /// </summary>
        private static bool FindCover()
        {
            string source = null;
            try
            {
                // Each step of the chain yields null when a member is missing, so an unexpected
                // shape skips the table search instead of throwing.
                object tableman = typeof(Hub).GetProperty("tableman", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(Hub.s);
                MMLootingObjectTable table = tableman?.GetType().GetField("lootingObject", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(tableman) as MMLootingObjectTable;
                if (table != null)
                {
                    foreach (MMLootingObjectTable.Row row in table.rows)
                    {
                        if (row?.prefab == null)
                            continue;
                        foreach (MeshFilter mf in row.prefab.GetComponentsInChildren<MeshFilter>(true))
                        {
                            if (mf.sharedMesh == null || mf.sharedMesh.name != "LT_Compass_cover")
                                continue;
                            MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                            _mesh = mf.sharedMesh;
                            _mat = mr != null ? mr.sharedMaterial : null;
                            source = "item table, row '" + row.id + "'";
                            break;
                        }
                        if (_mesh != null)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                VRModCore.LogWarning("[MimesisVR] Watch: item table not readable: " + ex.Message);
            }
            // Fallback over every loaded mesh, used when the table gave nothing or could not be
            // read.
            if (_mesh == null)
            {
                foreach (Mesh mesh in Resources.FindObjectsOfTypeAll<Mesh>())
                {
                    if (mesh != null && mesh.name == "LT_Compass_cover")
                    {
                        _mesh = mesh;
                        source = "loaded meshes";
                        break;
                    }
                }
                if (_mesh == null)
                    return false;
            }
            if (_mat == null)
            {
                foreach (Material mat in Resources.FindObjectsOfTypeAll<Material>())
                {
                    if (mat != null && mat.name == "LT_Compass")
                    {
                        _mat = mat;
                        break;
                    }
                }
            }
            if (_mat == null)
            {
                _mesh = null;
                return false;
            }
            Bounds bounds = _mesh.bounds;
            Vector3 size = bounds.size;
            // Thickness estimate: 12% of the smallest bounding size, clamped to 4 mm..3 cm.
            float thick = Mathf.Clamp(Mathf.Min(size.x, Mathf.Min(size.y, size.z)) * 0.12f, 0.004f, 0.03f);
            Vector3 up, normal;
            // At least three times deeper than tall: the cover lies in the xz plane, facing +y.
            if (size.z >= size.y * 3f)
            {
                up = Vector3.forward;
                normal = Vector3.up;
                _plate = new Vector3(size.x, size.z, Mathf.Max(thick, size.y));
            }
            else if (size.y >= size.z * 3f)
            {
                up = Vector3.up;
                normal = Vector3.back;
                _plate = new Vector3(size.x, size.y, Mathf.Max(thick, size.z));
            }
            else
            {
                // Otherwise it is taken as slanted in the yz plane along the box diagonal, tipped
                // towards the side the centre sits on. For y = z = 0.1 the slope is 45 degrees and
                // the length is 0.2 / 1.414 = 0.141, the diagonal, less the thickness.
                float slope = Mathf.Atan2(size.y, size.z);
                up = bounds.center.z < 0f
                    ? new Vector3(0f, Mathf.Sin(slope), -Mathf.Cos(slope))
                    : new Vector3(0f, Mathf.Sin(slope), Mathf.Cos(slope));
                normal = new Vector3(0f, up.z, -up.y);
                if (bounds.center.z >= 0f)
                    normal = -normal;
                float length = (size.y + size.z) / Mathf.Max(0.1f, Mathf.Sin(slope) + Mathf.Cos(slope)) - thick;
                _plate = new Vector3(size.x, Mathf.Max(0.01f, length), thick);
            }
            // The inverse of the rotation that sends forward to -normal and up to up, so the
            // mesh's normal ends on -z and its up on +y, the lid's outer face that ScreenOn and
            // the dial build on. _fixPos then moves the rotated bounds centre to the origin.
            _fixRot = Quaternion.Inverse(Quaternion.LookRotation(-normal, up));
            _fixPos = -(_fixRot * bounds.center);
            VRModCore.Log(string.Format("[MimesisVR] Watch body: '{0}' from {1}, material '{2}' ({3}); mesh bounds {4:F3} / {5:F3}, laid flat as {6:F1} x {7:F1} x {8:F1} cm.",
                _mesh.name, source, _mat.name, _mat.shader?.name, bounds.center, size, _plate.x * 100f, _plate.y * 100f, _plate.z * 100f));
            return true;
        }

        /// <summary>
        /// The right hand edits the left watch and the left hand the right one, so this reports the
        /// opposite side; outside edit mode nothing is blocked.
        /// </summary>
        public static bool GripBlocked(bool rightHand)
        {
            if (!EditMode)
                return false;
            Side s = rightHand ? L : R;
            return s.Near || s.Grabbing;
        }

        /// <summary>
        /// Grabs with the opposite hand. A grab starts above grip 0.6 and ends below 0.35, so a
        /// wavering grip does not drop the watch. A nearby hand gets a light buzz on entering
        /// reach; the nearer of lid and screen is taken.
        /// </summary>
        private static void Edit(Side s, XrControllerInput c, Transform rig, bool vr, bool screenUsed)
        {
            bool useRight = !s.Right;
            bool handOk = vr && c != null && (useRight ? c.RightPoseValid : c.LeftPoseValid);
            Vector3 lidPos = s.LidPos;
            Quaternion lidRot = s.LidRot;
            // The lid pose cached last frame is used when there is one; in edit mode a fresh pose
            // is computed instead.
            bool haveLid = s.LidOk || handOk && EditMode && Lid(s, rig, out lidPos, out lidRot);
            bool lidShown = s.Model && s.LidOk;
            // Out of edit mode, without a tracked hand or lid, or with neither lid nor screen in
            // use, all grab state is cleared.
            if (!EditMode || !handOk || !haveLid || !lidShown && !screenUsed)
            {
                if (s.Grabbing)
                    VRModCore.Log("[MimesisVR] Watch " + (s.Right ? "right" : "left") + ": let go.");
                s.Grabbing = false;
                s.Near = false;
                s.PrevDown = false;
                return;
            }
            Vector3 handPos = useRight ? c.RightPos : c.LeftPos;
            Quaternion handRot = useRight ? c.RightRot : c.LeftRot;
            // Grip axis 3 for the right hand and 2 for the left.
            float grip = c.Axes[useRight ? 3 : 2];
            bool down = s.Grabbing ? grip > 0.35f : grip > 0.6f;
            ScreenOn(s, lidPos, lidRot, out Vector3 screenPos, out _);
            // Distances to the lid and screen centres; an unused part gets MaxValue so it can
            // never be chosen.
            float lidDist = lidShown ? (handPos - lidPos).magnitude : float.MaxValue;
            float screenDist = screenUsed ? (handPos - screenPos).magnitude : float.MaxValue;
            bool wasNear = s.Near;
            s.Near = Mathf.Min(lidDist, screenDist) < GrabReach;
            if (s.Near && !wasNear && !s.Grabbing)
            {
                try { c.Vibrate(useRight, 0.015f, 0.15f); } catch { }
            }
            // Only a fresh press starts a grab, so closing the fist before reaching the watch
            // grabs nothing.
            if (!s.Grabbing && down && !s.PrevDown && s.Near)
            {
                s.Grabbing = true;
                s.GrabScreen = screenDist < lidDist;
                Vector3 grabbedPos = s.GrabScreen ? screenPos : lidPos;
                // The screen is held by its turn before the eye-facing swing, which ScreenOn adds
                // again; the angles read back below hold no part of it.
                Quaternion grabbedRot = s.GrabScreen ? lidRot * ScreenTurn(s) : lidRot;
                s.GrabPos = Quaternion.Inverse(handRot) * (grabbedPos - handPos);
                s.GrabRot = Quaternion.Inverse(handRot) * grabbedRot;
                try { c.Vibrate(useRight, 0.05f, 0.4f); } catch { }
            }
            else if (s.Grabbing && !down)
            {
                s.Grabbing = false;
                if (s.GrabScreen)
                    VRModCore.Log(string.Format("[MimesisVR] Watch {0} screen moved by hand: along {1:F1}, across {2:F1} cm, height {3:F0} mm; turn {4:F0}, tilt {5:F0}, sideways {6:F0} deg.",
                        s.Right ? "right" : "left", s.SAlong * 100f, s.SAcross * 100f, s.SHeight * 1000f, s.SRoll, s.STilt, s.SBank));
                else
                    VRModCore.Log(string.Format("[MimesisVR] Watch {0} moved by hand: along {1:F1}, across {2:F1}, height {3:F1} cm; turn {4:F0}, tilt {5:F0}, sideways {6:F0} deg.",
                        s.Right ? "right" : "left", s.Along * 100f, s.Across * 100f, s.Height * 100f, s.Roll, s.Tilt, s.Bank));
                try { c.Vibrate(useRight, 0.04f, 0.3f); } catch { }
            }
            s.PrevDown = down;
            if (!s.Grabbing)
                return;
            if (s.GrabScreen)
            {
                // Inverse of ScreenOn's position step: the held point is expressed in lid space
                // from the outer face, then clamped.
                Vector3 heldPos = handPos + handRot * s.GrabPos;
                Quaternion heldRot = handRot * s.GrabRot;
                Vector3 face = lidPos + lidRot * new Vector3(0f, 0f, -s.Thick * 0.5f);
                Vector3 local = Quaternion.Inverse(lidRot) * (heldPos - face);
                s.SAcross = Mathf.Clamp(-local.x, -0.15f, 0.15f);
                s.SAlong = Mathf.Clamp(local.y, -0.15f, 0.15f);
                s.SHeight = Mathf.Clamp(-local.z, -0.03f, 0.1f);
                // Unity's Euler order is y · x · z and ScreenTurn is z · x · y; the inverse of
                // ScreenTurn is Ry(-bank) · Rx(-tilt) · Rz(-roll), already in Unity's order, so
                // negating the read angles gives tilt, bank and roll back, wrapped to ±180 by
                // DeltaAngle.
                Vector3 euler = Quaternion.Inverse(Quaternion.Inverse(lidRot) * heldRot).eulerAngles;
                s.STilt = Mathf.DeltaAngle(0f, -euler.x);
                s.SBank = Mathf.DeltaAngle(0f, -euler.y);
                s.SRoll = Mathf.DeltaAngle(0f, -euler.z);
                return;
            }
            // The lid is solved against the forearm, inverting Lid the same way; the forearm is
            // read with Along from before this update.
            if (!MimesisHands.Forearm(s.Right, rig, out Vector3 armPos, out Quaternion armRot, s.TwistFollow, s.Along))
                return;
            Vector3 lidHeldPos = handPos + handRot * s.GrabPos;
            Quaternion lidHeldRot = handRot * s.GrabRot;
            Vector3 onArm = Quaternion.Inverse(armRot) * (lidHeldPos - armPos);
            // Lid offsets are clamped to ±15 cm across, ±20 cm along and -10..20 cm in height.
            s.Across = Mathf.Clamp(-onArm.x, -0.15f, 0.15f);
            s.Along = Mathf.Clamp(onArm.y, -0.2f, 0.2f);
            s.Height = Mathf.Clamp(-onArm.z, -0.1f, 0.2f);
            Vector3 armEuler = Quaternion.Inverse(Quaternion.Inverse(armRot) * lidHeldRot).eulerAngles;
            s.Tilt = Mathf.DeltaAngle(0f, -armEuler.x);
            s.Bank = Mathf.DeltaAngle(0f, -armEuler.y);
            s.Roll = Mathf.DeltaAngle(0f, -armEuler.z);
        }

        /// <summary>
        /// Both glow materials are made together on first use and the cover material's properties
        /// are logged once; null while there is no cover material.
        /// </summary>
        private static Material Glow(bool strong)
        {
            if (_mat == null)
                return null;
            if (_glow == null)
            {
                _glow = MakeGlow(new Color(0.35f, 0.75f, 1f) * 0.6f);
                _glowStrong = MakeGlow(new Color(0.45f, 1f, 0.6f) * 1.4f);
                VRModCore.Log(string.Format("[MimesisVR] Watch glow: material properties emission={0} emissionMap={1} baseColor={2} color={3}.",
                    _mat.HasProperty("_EmissionColor"), _mat.HasProperty("_EmissionMap"), _mat.HasProperty("_BaseColor"), _mat.HasProperty("_Color")));
            }
            return strong ? _glowStrong : _glow;
        }

        /// <summary>
        /// A copy of the cover material with a white emission map, so the emission colour shows
        /// evenly. The tint is halfway to the glow colour and brightened by 1.3; the glow colour's
        /// alpha, scaled with it, makes the tint's alpha 1.04 for the weak glow, so alpha is reset
        /// to 1.
        /// </summary>
        private static Material MakeGlow(Color c)
        {
            Material mat = new Material(_mat) { name = "MimesisVR_WatchGlow" };
            if (mat.HasProperty("_EmissionMap"))
                mat.SetTexture("_EmissionMap", Texture2D.whiteTexture);
            if (mat.HasProperty("_EmissionColor"))
            {
                mat.SetColor("_EmissionColor", c);
                mat.EnableKeyword("_EMISSION");
            }
            Color tint = Color.Lerp(Color.white, c, 0.5f) * 1.3f;
            tint.a = 1f;
            if (mat.HasProperty("_BaseColor"))
                mat.SetColor("_BaseColor", tint);
            else if (mat.HasProperty("_Color"))
                mat.SetColor("_Color", tint);
            return mat;
        }

        /// <summary>
        /// Place 3 and place 1 put the gear below the lid, half the body length plus half the gear
        /// plus 4 mm down (for R: 0.04 + 0.015 + 0.004 = 0.059 m), 2 mm above its face, turned by
        /// the lid's roll plus SRoll only. Place 2 puts it in the screen's top-right corner. Places
        /// 4 and 5 defer to the settings' cell, and other places return false.
        /// </summary>
        public static bool GearPose(out Vector3 pos, out Quaternion rot, out float size, out bool byLook)
        {
            pos = default(Vector3);
            rot = Quaternion.identity;
            size = GearWatchSize;
            byLook = true;
            if (GearPlace == 3)
            {
                if (!L.LidOk || !L.Model)
                    return false;
                rot = L.LidRot * Quaternion.Euler(0f, 0f, L.SRoll);
                pos = L.LidPos + L.LidRot * new Vector3(0f, -(L.EffL * 0.5f + size * 0.5f + FitMargin), -(L.Thick * 0.5f + 0.002f));
                return true;
            }
            if (GearPlace == 4 || GearPlace == 5)
                return MimesisSettingsUI.WristHud.GearCell(out pos, out rot, out size, out byLook);
            if (GearPlace == 2)
            {
                if (!ScreenActive)
                    return false;
                byLook = false;
                // 36% of the screen height, clamped to 1.2..5 cm; a 0.0375 m screen gives 0.0135
                // m, placed 0.022 m right and 0.0105 m up from the centre, 0.8 mm in front.
                size = Mathf.Clamp(ScreenSize.y * 0.36f, 0.012f, 0.05f);
                rot = ScreenRot;
                pos = ScreenPos + ScreenRot * new Vector3(ScreenSize.x * 0.5f - size * 0.5f - ScreenSize.x * 0.02f, ScreenSize.y * 0.5f - size * 0.5f - ScreenSize.y * 0.04f, -0.0008f);
                return true;
            }
            if (GearPlace != 1)
                return false;
            if (R.LidOk && R.Model)
            {
                rot = R.LidRot * Quaternion.Euler(0f, 0f, R.SRoll);
                pos = R.LidPos + R.LidRot * new Vector3(0f, -(R.EffL * 0.5f + size * 0.5f + FitMargin), -(R.Thick * 0.5f + 0.002f));
                return true;
            }
            // Without R's cover the gear hangs below the screen instead, if the screen is up.
            if (ScreenActive)
            {
                rot = ScreenRot;
                pos = ScreenPos + ScreenRot * new Vector3(0f, -(ScreenSize.y * 0.5f + size * 0.5f + FitMargin), 0f);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows a dark octagon 0.6 mm above the lid's outer face, as large as the body less
        /// FitMargin, with Dial as its alpha. The object is made on first need; one material serves
        /// both sides, with the colour set per renderer through a property block. Without the
        /// Sprites/Default shader nothing is drawn.
        /// </summary>
        private static void UpdateDial(Side s, bool show)
        {
            show &= s.Dial > 0.01f;
            if (!show)
            {
                if (s.DialGo != null && s.DialGo.activeSelf)
                    s.DialGo.SetActive(false);
                return;
            }
            if (s.DialGo == null)
            {
                if (_dialMat == null)
                {
                    Shader shader = Shader.Find("Sprites/Default");
                    if (shader == null)
                        return;
                    // Queue 3100 draws the dial after the default transparent queue of 3000.
                    _dialMat = new Material(shader) { name = "MimesisVR_WatchDial", renderQueue = 3100 };
                }
                if (_dialMesh == null)
                    _dialMesh = OctagonMesh(0.26f);
                s.DialGo = new GameObject("Dial");
                s.DialGo.transform.SetParent(s.Go.transform, false);
                s.DialGo.AddComponent<MeshFilter>().sharedMesh = _dialMesh;
                MeshRenderer mr = s.DialGo.AddComponent<MeshRenderer>();
                mr.sharedMaterial = _dialMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            if (!s.DialGo.activeSelf)
                s.DialGo.SetActive(true);
            Transform t = s.DialGo.transform;
            t.localPosition = new Vector3(0f, 0f, -(s.Thick * 0.5f + 0.0006f));
            t.localRotation = Quaternion.identity;
            t.localScale = new Vector3(Mathf.Max(0.005f, s.EffW - FitMargin), Mathf.Max(0.005f, s.EffL - FitMargin), 1f);
            MeshRenderer renderer = s.DialGo.GetComponent<MeshRenderer>();
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.SetColor("_Color", new Color(0.03f, 0.035f, 0.04f, Mathf.Clamp01(s.Dial)));
            renderer.SetPropertyBlock(block);
        }

        /// <summary>
        /// A unit square centred on the origin with each corner cut back by cut, drawn as eight
        /// triangles fanned from the centre; cut 0.26 leaves straight edges of 2 × 0.24 = 0.48. UVs
        /// map -0.5..0.5 to 0..1, and white vertex colours leave the tint to the material.
        /// </summary>
        private static Mesh OctagonMesh(float cut)
        {
            float half = 0.5f;
            float inner = 0.5f - cut;
            Vector3[] verts =
            {
                Vector3.zero,
                new Vector3(-inner, half), new Vector3(inner, half),
                new Vector3(half, inner), new Vector3(half, -inner),
                new Vector3(inner, -half), new Vector3(-inner, -half),
                new Vector3(-half, -inner), new Vector3(-half, inner)
            };
            List<int> tris = new List<int>();
            for (int i = 1; i <= 8; i++)
            {
                tris.Add(0);
                tris.Add(i == 8 ? 1 : i + 1);
                tris.Add(i);
            }
            Mesh mesh = new Mesh
            {
                name = "MimesisVR_Octagon",
                vertices = verts,
                colors = Enumerable.Repeat(Color.white, verts.Length).ToArray()
            };
            mesh.uv = verts.Select(p => new Vector2(p.x + 0.5f, p.y + 0.5f)).ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// The flash always decays. Without a live HUD the last HP is forgotten, so dying or the
        /// HUD reappearing never counts as a hit. A drop of more than 0.004 flashes at 0.45 + 3 ×
        /// loss, never below the current flash; a 0.1 loss gives 0.75, which fades in about 0.54 s.
        /// The buzz lasts 0.12 s on both controllers at the same strength, clamped to 1.
        /// </summary>
        private static void TrackDamage(XrControllerInput c, bool vr)
        {
            _flash = Mathf.MoveTowards(_flash, 0f, Time.unscaledDeltaTime * 1.4f);
            UIPrefab_InGame ig = vr ? InGameHud() : null;
            if (ig == null || ig.isDead)
            {
                _lastHp = -1f;
                return;
            }
            float hp = Hp(ig);
            if (_lastHp >= 0f && hp < _lastHp - 0.004f)
            {
                float loss = _lastHp - hp;
                _flash = Mathf.Clamp01(Mathf.Max(_flash, 0.45f + loss * 3f));
                if (DamageBuzz)
                {
                    try
                    {
                        c.Vibrate(true, 0.12f, Mathf.Clamp01(0.4f + loss * 3f));
                        c.Vibrate(false, 0.12f, Mathf.Clamp01(0.4f + loss * 3f));
                    }
                    catch
                    {
                    }
                }
            }
            _lastHp = hp;
        }

        /// <summary>
        /// Draws a red vignette over an eye texture at _flash opacity. Any exception turns
        /// DamageFlash off, so a failing draw is not retried each frame.
        /// </summary>
        public static void CompositeDamage(RenderTexture eye)
        {
            if (!DamageFlash || _flash <= 0.01f || eye == null)
                return;
            try
            {
                // Built once: clear within radius 0.35 of the centre in -1..1 coordinates, rising
                // smoothly to alpha 0.85 at 1.15, so the corners are full. A radius of 0.75 gives
                // 0.425, stored as byte 108.
                if (_vignette == null)
                {
                    Texture2D tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
                    tex.wrapMode = TextureWrapMode.Clamp;
                    _vignette = tex;
                    Color32[] pixels = new Color32[128 * 128];
                    for (int y = 0; y < 128; y++)
                    {
                        for (int x = 0; x < 128; x++)
                        {
                            float u = (x + 0.5f) / 128f * 2f - 1f;
                            float v = (y + 0.5f) / 128f * 2f - 1f;
                            float dist = Mathf.Sqrt(u * u + v * v);
                            float alpha = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.35f, 1.15f, dist)) * 0.85f;
                            pixels[y * 128 + x] = new Color32(150, 8, 8, (byte)(alpha * 255f));
                        }
                    }
                    _vignette.SetPixels32(pixels);
                    _vignette.Apply();
                }
                if (_flashMat == null)
                    _flashMat = new Material(Shader.Find("UI/Default"));
                _flashMat.color = new Color(1f, 1f, 1f, _flash);
                RenderTexture prev = RenderTexture.active;
                RenderTexture.active = eye;
                GL.PushMatrix();
                // Pixel coordinates with the origin at the top left, covering the whole eye
                // texture.
                GL.LoadPixelMatrix(0f, eye.width, eye.height, 0f);
                Graphics.DrawTexture(new UnityEngine.Rect(0f, 0f, eye.width, eye.height), _vignette, _flashMat);
                GL.PopMatrix();
                RenderTexture.active = prev;
            }
            catch
            {
                DamageFlash = false;
            }
        }

        /// <summary>
        /// Scales every channel of a texture by a, for callers outside this class.
        /// </summary>
        public static void Fade(RenderTexture rt, float a)
        {
            MultiplyAlpha(rt, a);
        }

        /// <summary>
        /// The HUD is taken from the status panel MimesisHudSegments tracks; a missing or inactive
        /// panel means no HUD. A new panel replaces the cached component and clears the images
        /// found under the old one.
        /// </summary>
        private static UIPrefab_InGame InGameHud()
        {
            Transform panel = MimesisHudSegments.Status.Panel;
            if (panel == null || !panel.gameObject.activeInHierarchy)
                return null;
            if (_ig == null || _ig.transform != panel)
            {
                _ig = panel.GetComponent<UIPrefab_InGame>() ?? panel.GetComponentInChildren<UIPrefab_InGame>(true);
                _hpImg = null;
                _contaImg = null;
            }
            return _ig;
        }

        /// <summary>
        /// Reads the HUD's private HP percentage by reflection, clamped to 0..1. It reports full
        /// health when the HUD says it has no value yet, when the fields are missing or on any
        /// error, so missing data never looks like a hit.
        /// </summary>
        private static float Hp(UIPrefab_InGame ig)
        {
            if (_hpField == null)
                _hpField = typeof(UIPrefab_InGame).GetField("latestHpPercent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (_hasHpField == null)
                _hasHpField = typeof(UIPrefab_InGame).GetField("hasHpValue", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                if (_hasHpField != null)
                {
                    object has = _hasHpField.GetValue(ig);
                    if (has is bool && !(bool)has)
                        return 1f;
                }
                if (_hpField != null)
                {
                    object hp = _hpField.GetValue(ig);
                    if (hp is float)
                        return Mathf.Clamp01((float)hp);
                }
            }
            catch
            {
            }
            return 1f;
        }

        /// <summary>
        /// Copies the game's own HP fill colour ("hp_Fill_01") when it is saturated enough.
        /// Otherwise bands pick it: from 0.75 green, from 0.5 yellow, from 0.25 orange, below that
        /// red; hp 0.6 is yellow. Alpha is always forced to 1.
        /// </summary>
        private static Color HpColor(UIPrefab_InGame ig, float hp)
        {
            Color fallback = hp >= 0.75f ? new Color(0.36f, 0.93f, 0.55f)
                : hp >= 0.5f ? new Color(0.95f, 0.86f, 0.32f)
                : hp >= 0.25f ? new Color(1f, 0.56f, 0.22f)
                : new Color(1f, 0.26f, 0.22f);
            try
            {
                if (_hpImg == null && ig.UE_HPGraph != null)
                {
                    foreach (Image img in ig.UE_HPGraph.GetComponentsInChildren<Image>(true))
                    {
                        if (img.name == "hp_Fill_01")
                        {
                            _hpImg = img;
                            break;
                        }
                    }
                }
                if (_hpImg != null && Saturated(_hpImg.color))
                {
                    Color c = _hpImg.color;
                    return new Color(c.r, c.g, c.b, 1f);
                }
            }
            catch
            {
            }
            return fallback;
        }

        /// <summary>
        /// Contamination is the oxygen gauge slider's normalized value, 0 without a slider. Its
        /// colour comes from the slider's fill image when saturated, otherwise a blend from green
        /// to red; at 0.5 that is (0.775, 0.625, 0.275).
        /// </summary>
        private static float Conta(UIPrefab_InGame ig, out Color col)
        {
            float value = 0f;
            col = new Color(0.55f, 0.95f, 0.35f);
            try
            {
                Slider slider = ig.UE_OxyGaugeSlider;
                if (slider != null)
                {
                    value = Mathf.Clamp01(slider.normalizedValue);
                    if (_contaImg == null && slider.fillRect != null)
                        _contaImg = slider.fillRect.GetComponent<Image>();
                    if (_contaImg != null && Saturated(_contaImg.color))
                    {
                        Color c = _contaImg.color;
                        col = new Color(c.r, c.g, c.b, 1f);
                    }
                    else
                    {
                        col = Color.Lerp(new Color(0.55f, 0.95f, 0.35f), new Color(1f, 0.3f, 0.2f), value);
                    }
                }
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Reads the stamina fill amount and colour from the image "StaminaGaugeFilled" under the
        /// tracked root, re-searched when the root changes. The value defaults to 1 in pale blue
        /// when the image is missing. The result says whether the gauge is active, false without a
        /// root.
        /// </summary>
        private static bool Stamina(out float v, out Color col)
        {
            v = 1f;
            col = new Color(0.75f, 0.85f, 0.95f);
            Transform root = MimesisHudSegments.StaminaRoot;
            if (root != _stamRoot)
            {
                _stamRoot = root;
                _stamFill = null;
            }
            if (root == null)
                return false;
            if (_stamFill == null)
            {
                foreach (Image img in root.GetComponentsInChildren<Image>(true))
                {
                    if (img.name == "StaminaGaugeFilled")
                    {
                        _stamFill = img;
                        break;
                    }
                }
            }
            if (_stamFill != null)
            {
                v = Mathf.Clamp01(_stamFill.fillAmount);
                Color c = _stamFill.color;
                col = new Color(c.r, c.g, c.b, 1f);
            }
            return root.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Rejects nearly grey, dark or nearly transparent colours (saturation or value at or below
        /// 0.2, alpha at or below 0.1), so those fall back to the built-in palette.
        /// </summary>
        private static bool Saturated(Color c)
        {
            Color.RGBToHSV(c, out float hue, out float sat, out float val);
            return sat > 0.2f && val > 0.2f && c.a > 0.1f;
        }

        /// <summary>
        /// Makes both targets when either is missing or lost: a 4× multisampled sRGB target with no
        /// depth to draw into, and a single-sample bilinear copy. The drawing material blends
        /// premultiplied colour and ignores depth and culling.
        /// </summary>
        private static void EnsureTargets()
        {
            if (_out != null && _out.IsCreated() && _draw != null && _draw.IsCreated())
                return;
            // Lost targets and the material are released before they are made anew.
            if (_draw != null) { _draw.Release(); UnityEngine.Object.Destroy(_draw); }
            if (_out != null) { _out.Release(); UnityEngine.Object.Destroy(_out); }
            if (_drawMat != null) UnityEngine.Object.Destroy(_drawMat);
            GraphicsFormat format = GraphicsFormat.B8G8R8A8_SRGB;
            _draw = new RenderTexture(new RenderTextureDescriptor(PxW, PxH, format, 0) { msaaSamples = 4 });
            _draw.Create();
            RenderTexture output = new RenderTexture(PxW, PxH, 0, format);
            output.filterMode = FilterMode.Bilinear;
            _out = output;
            _out.Create();
            _linear = QualitySettings.activeColorSpace == ColorSpace.Linear;
            _drawMat = new Material(Shader.Find("Hidden/Internal-Colored"));
            _drawMat.SetInt("_SrcBlend", (int)BlendMode.One);
            _drawMat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            _drawMat.SetInt("_ZTest", (int)CompareFunction.Always);
            _drawMat.SetInt("_ZWrite", 0);
            _drawMat.SetInt("_Cull", (int)CullMode.Off);
            VRModCore.Log(string.Format("[MimesisVR] Right watch screen {0}x{1} px, MSAA x4, {2} colours.", PxW, PxH, _linear ? "linear" : "gamma"));
        }

        /// <summary>
        /// Turns a colour into premultiplied alpha, in linear space when the project renders
        /// linear. _drawMat blends One / OneMinusSrcAlpha, so rgb has to be pre-scaled by a. Example:
        /// gold at 0.75 becomes rgb × 0.75, alpha 0.75.
        /// </summary>
        private static Color P(Color c, float a)
        {
            // The colour's own alpha scales the requested one, so translucent input colours stay
            // translucent.
            a = Mathf.Clamp01(a * c.a);
            // In a linear project the sRGB target encodes on write, so colours are handed over in
            // linear space.
            Color lin = _linear ? c.linear : c;
            return new Color(lin.r * a, lin.g * a, lin.b * a, a);
        }

        /// <summary>
        /// One heartbeat over phase 0..1: a 0.12 bump from 0.1 to 0.2, a dip to -0.14, a spike to 1
        /// at 0.28, a drop to -0.32 at 0.31, back to 0 at 0.34, a wider 0.26 bump from 0.46 to
        /// 0.64, and flat everywhere else. Phase 0.55 gives 0.26.
        /// </summary>
        private static float Beat(float ph)
        {
            if (ph < 0.1f) return 0f;
            if (ph < 0.2f) return 0.12f * Mathf.Sin(Mathf.PI * (ph - 0.1f) / 0.1f);
            if (ph < 0.24f) return 0f;
            if (ph < 0.26f) return -0.14f * (ph - 0.24f) / 0.02f;
            if (ph < 0.28f) return Mathf.Lerp(-0.14f, 1f, (ph - 0.26f) / 0.02f);
            if (ph < 0.31f) return Mathf.Lerp(1f, -0.32f, (ph - 0.28f) / 0.03f);
            if (ph < 0.34f) return Mathf.Lerp(-0.32f, 0f, (ph - 0.31f) / 0.03f);
            if (ph < 0.46f) return 0f;
            if (ph < 0.64f) return 0.26f * Mathf.Sin(Mathf.PI * (ph - 0.46f) / 0.18f);
            return 0f;
        }

        /// <summary>
        /// Samples the HUD, advances the trace at a fixed 200 Hz, then draws everything as one
        /// triangle batch in pixel coordinates with y pointing down, and copies the result into
        /// _out. The previously active render target is restored.
        /// </summary>
        private static void Draw(UIPrefab_InGame ig)
        {
            EnsureTargets();
            // Capped at 0.1 s so a long hitch cannot flood the trace or jump the bars.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            float hp = Hp(ig);
            // The HP bar eases at 0.8 per second, so a full swing takes 1.25 s.
            _hpShown = Mathf.MoveTowards(_hpShown, hp, dt * 0.8f);
            Color hpCol = HpColor(ig, hp);
            float conta = Conta(ig, out Color contaCol);
            _contaShown = Mathf.MoveTowards(_contaShown, conta, dt * 0.6f);
            bool hasStam = Stamina(out float stam, out Color stamCol);

            // Lower health beats faster and smaller: hp 1 gives 68 bpm at full size, hp 0.5 gives
            // 109 bpm, hp 0 gives 150 bpm at 0.75 size.
            float bpm = Mathf.Lerp(150f, 68f, hp);
            float amp = Mathf.Lerp(0.75f, 1f, hp);
            _acc += dt;
            // A 1/72 s frame holds two 5 ms samples and carries about 3.9 ms over. At 68 bpm each
            // sample steps the phase by 0.0057, one beat per 176 samples or 0.88 s; noise adds up
            // to ±0.0075.
            while (_acc >= 1f / Hz)
            {
                _acc -= 1f / Hz;
                _phase = (_phase + bpm / 60f / Hz) % 1f;
                _trace[_head] = Beat(_phase) * amp + ((float)_rnd.NextDouble() - 0.5f) * 0.015f;
                _head = (_head + 1) % Ring;
            }

            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = _draw;
            // Cleared to transparent, since _out is later composited with its alpha.
            GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
            GL.PushMatrix();
            GL.LoadPixelMatrix(0f, PxW, PxH, 0f);
            _drawMat.SetPass(0);
            GL.Begin(GL.TRIANGLES);

            Color gold = new Color(0.8f, 0.66f, 0.42f);
            // Background panel inset 2 px with 22 px corners, then a gold frame around it.
            RoundRect(2f, 2f, 476f, 296f, 22f, P(new Color(0.035f, 0.04f, 0.045f), Mathf.Clamp01(R.BgAlpha)));
            RoundFrame(2f, 2f, 476f, 296f, 22f, 3f, P(gold, 0.75f));

            // Trace area: 440 × 128 px from (20, 18), 74 px narrower when the gear sits on the
            // screen, with seven faint vertical and three horizontal grid lines.
            float gx = 20f;
            float gy = 18f;
            float gw = 440f - (GearPlace == 2 ? GearReservePx : 0f);
            float gh = 128f;
            for (int i = 1; i < 8; i++)
                Rect(gx + gw * i / 8f - 0.75f, gy, 1.5f, gh, P(hpCol, 0.1f));
            for (int i = 1; i < 4; i++)
                Rect(gx, gy + gh * i / 4f - 0.75f, gw, 1.5f, P(hpCol, 0.1f));

            // The baseline sits 68% down the area, and a sample of 1 rises 0.58 × 128 = 74 px
            // above it.
            float baseY = gy + gh * 0.68f;
            float scale = gh * 0.58f;
            // 480 segments of 5 ms span 2.4 s, the time the x mapping spreads over the area's
            // width.
            int n = Mathf.Min(Ring - 1, PxW);
            Vector2[] pts = _pts;
            for (int i = 0; i <= n; i++)
            {
                // i = n is the newest sample, at the right edge; i = 0 is the oldest, at the left.
                // The double modulo keeps negative indices in the ring: head 5 and i 0 give -476,
                // then 548.
                int idx = ((_head - 1 - (n - i)) % Ring + Ring) % Ring;
                float age = (n - i) / (float)Hz;
                pts[i] = new Vector2(gx + gw * (1f - age / 2.4f), baseY - _trace[idx] * scale);
            }
            // A wide faint glow under a thin core, both fading towards the old end: glow alpha
            // 0..0.16 linearly, core alpha 0.12..1 by t²; halfway along the core is at 0.34.
            for (int pass = 0; pass < 2; pass++)
            {
                float width = pass == 0 ? 11f : 3.6f;
                for (int i = 1; i <= n; i++)
                {
                    float t = (float)i / n;
                    float alpha = pass == 0 ? 0.16f * t : Mathf.Lerp(0.12f, 1f, t * t);
                    Line(pts[i - 1], pts[i], width, P(hpCol, alpha));
                }
            }
            // A soft dot marks the newest sample.
            Vector2 tip = pts[n];
            Disc(tip.x, tip.y, 10f, P(hpCol, 0.25f));
            Disc(tip.x, tip.y, 5f, P(Color.Lerp(hpCol, Color.white, 0.5f), 1f));

            // Four HP segments over 398 px with 6 px gaps, each 95 px and a quarter of the health;
            // _hpShown 0.6 fills two, 40% of the third and none of the fourth.
            float barX = 62f;
            float barW = 460f - barX;
            float hpY = 162f;
            float hpH = 28f;
            Cross(36f, hpY + hpH * 0.5f, 24f, 8f, P(hpCol, 0.95f));
            float gap = 6f;
            float seg = (barW - gap * 3f) / 4f;
            for (int i = 0; i < 4; i++)
            {
                float sx = barX + i * (seg + gap);
                Rect(sx, hpY, seg, hpH, P(Color.white, 0.08f));
                float fill = Mathf.Clamp01((_hpShown - i * 0.25f) / 0.25f);
                if (fill > 0f)
                    Rect(sx, hpY, seg * fill, hpH, P(hpCol, 0.92f));
            }

            float contaY = 206f;
            float contaH = 44f;
            Trefoil(36f, contaY + contaH * 0.5f, 15f, P(Color.Lerp(contaCol, new Color(0.9f, 0.9f, 0.9f), 0.25f), 0.95f));
            RoundRect(barX, contaY, barW, contaH, contaH * 0.5f, P(Color.white, 0.07f));
            // Once the fill passes 1 px it is drawn at least one bar-height wide, so the pill's
            // round ends keep their shape; 0.05 gives 19.9 px, drawn at 44.
            float fillW = Mathf.Max(0f, barW * _contaShown);
            if (fillW > 1f)
                RoundRect(barX, contaY, Mathf.Max(fillW, contaH), contaH, contaH * 0.5f, P(contaCol, 0.85f));
            UpdateBubbles(dt, barX, contaY, fillW, contaH);
            Color bubbleCol = Color.Lerp(contaCol, Color.white, 0.6f);
            foreach (Bubble b in _bubbles)
            {
                // Bubbles fade in over their first third of a second and fade out in their last 8
                // px below the bar's top.
                float vis = Mathf.Clamp01(b.Age * 3f) * Mathf.Clamp01((b.Y - contaY) / 8f);
                Annulus(b.X, b.Y, b.R, 1.6f, P(bubbleCol, 0.85f * vis));
                Disc(b.X - b.R * 0.3f, b.Y - b.R * 0.3f, b.R * 0.28f, P(Color.white, 0.6f * vis));
            }
            // The outline goes on last, over the fill and bubbles.
            RoundFrame(barX, contaY, barW, contaH, contaH * 0.5f, 2f, P(new Color(0.85f, 0.85f, 0.85f), 0.35f));

            // The thin stamina pill appears only while the game's stamina gauge is active.
            if (hasStam)
            {
                float stY = 264f;
                float stH = 14f;
                Chevrons(36f, stY + stH * 0.5f, P(stamCol, 0.9f));
                RoundRect(barX, stY, barW, stH, stH * 0.5f, P(Color.white, 0.08f));
                if (stam > 0.01f)
                    RoundRect(barX, stY, Mathf.Max(stH, barW * stam), stH, stH * 0.5f, P(stamCol, 0.95f));
            }

            GL.End();
            GL.PopMatrix();
            // Flips the image vertically while copying into the single-sample output, which also
            // resolves the multisampling.
            Graphics.Blit(_draw, _out, new Vector2(1f, -1f), new Vector2(0f, 1f));
            RenderTexture.active = prev;
        }

        /// <summary>
        /// Spawns bubbles while the fill is above 0.5% and wider than 0.6 × h, at 1.5 + 22 × level
        /// per second (12.5 at level 0.5), up to 60; spawn credit beyond the cap is dropped. Each
        /// bubble rises and sways, and is removed near the bar's top or past the fill's right end.
        /// </summary>
        private static void UpdateBubbles(float dt, float x0, float y0, float fillW, float h)
        {
            float level = _contaShown;
            if (level > 0.005f && fillW > h * 0.6f)
            {
                _bubbleAcc += dt * (1.5f + 22f * level);
                while (_bubbleAcc >= 1f)
                {
                    _bubbleAcc--;
                    if (_bubbles.Count >= 60)
                        break;
                    float r = 2.5f + (float)_rnd.NextDouble() * (3f + 3f * level);
                    _bubbles.Add(new Bubble
                    {
                        X = x0 + h * 0.3f + (float)_rnd.NextDouble() * Mathf.Max(1f, fillW - h * 0.6f),
                        Y = y0 + h - r - 2f,
                        R = r,
                        V = 14f + (float)_rnd.NextDouble() * (18f + 30f * level),
                        W = (float)_rnd.NextDouble() * 6.28f,
                        Age = 0f
                    });
                }
            }
            // Walks backwards so RemoveAt never skips an entry; the struct is a copy, so it is
            // written back.
            for (int i = _bubbles.Count - 1; i >= 0; i--)
            {
                Bubble b = _bubbles[i];
                b.Age += dt;
                b.Y -= b.V * dt;
                b.W += dt * 5f;
                b.X += Mathf.Sin(b.W) * 6f * dt;
                // A bubble beyond the fill's right end is dropped, so a shrinking fill clears the
                // bubbles it no longer covers.
                if (b.Y - b.R < y0 + 3f || b.X > x0 + Mathf.Max(fillW, h) - b.R)
                    _bubbles.RemoveAt(i);
                else
                    _bubbles[i] = b;
            }
        }

        private static void V(float x, float y)
        {
            GL.Vertex3(x, y, 0f);
        }

        private static void Tri(float ax, float ay, float bx, float by, float cx, float cy, Color c)
        {
            GL.Color(c);
            V(ax, ay);
            V(bx, by);
            V(cx, cy);
        }

        /// <summary>
        /// Two triangles. Like every shape helper here it only emits vertices, so the caller must
        /// have a triangle batch open with a material pass set. Zero or negative sizes draw
        /// nothing, which RoundRect relies on when r is half a side.
        /// </summary>
        internal static void Rect(float x, float y, float w, float h, Color c)
        {
            if (w <= 0f || h <= 0f)
                return;
            GL.Color(c);
            V(x, y);
            V(x + w, y);
            V(x + w, y + h);
            V(x, y);
            V(x + w, y + h);
            V(x, y + h);
        }

        /// <summary>
        /// A fan of seg triangles from angle a0 to a1 in radians; with y pointing down, growing
        /// angles turn clockwise on screen.
        /// </summary>
        internal static void Fan(float cx, float cy, float r, float a0, float a1, Color c, int seg = 8)
        {
            GL.Color(c);
            for (int i = 0; i < seg; i++)
            {
                float from = Mathf.Lerp(a0, a1, (float)i / seg);
                float to = Mathf.Lerp(a0, a1, (float)(i + 1) / seg);
                V(cx, cy);
                V(cx + Mathf.Cos(from) * r, cy + Mathf.Sin(from) * r);
                V(cx + Mathf.Cos(to) * r, cy + Mathf.Sin(to) * r);
            }
        }

        private static void Disc(float cx, float cy, float r, Color c)
        {
            Fan(cx, cy, r, 0f, Mathf.PI * 2f, c, 20);
        }

        /// <summary>
        /// A ring of 16 pieces whose band runs inwards from r by th, never past the centre.
        /// </summary>
        private static void Annulus(float cx, float cy, float r, float th, Color c)
        {
            GL.Color(c);
            for (int i = 0; i < 16; i++)
            {
                float from = Mathf.PI * 2f * i / 16f;
                float to = Mathf.PI * 2f * (i + 1) / 16f;
                float c0 = Mathf.Cos(from);
                float s0 = Mathf.Sin(from);
                float c1 = Mathf.Cos(to);
                float s1 = Mathf.Sin(to);
                float inner = Mathf.Max(0f, r - th);
                V(cx + c0 * r, cy + s0 * r);
                V(cx + c1 * r, cy + s1 * r);
                V(cx + c1 * inner, cy + s1 * inner);
                V(cx + c0 * r, cy + s0 * r);
                V(cx + c1 * inner, cy + s1 * inner);
                V(cx + c0 * inner, cy + s0 * inner);
            }
        }

        /// <summary>
        /// r is clamped to half the shorter side; a middle column, two side strips and four quarter
        /// fans fill the shape. For a 398 × 14 pill, r = 7 leaves side strips of height 0, which
        /// Rect skips.
        /// </summary>
        internal static void RoundRect(float x, float y, float w, float h, float r, Color c)
        {
            r = Mathf.Min(r, Mathf.Min(w, h) * 0.5f);
            Rect(x + r, y, w - 2f * r, h, c);
            Rect(x, y + r, r, h - 2f * r, c);
            Rect(x + w - r, y + r, r, h - 2f * r, c);
            Fan(x + r, y + r, r, Mathf.PI, Mathf.PI * 1.5f, c, 8);
            Fan(x + w - r, y + r, r, Mathf.PI * 1.5f, Mathf.PI * 2f, c, 8);
            Fan(x + w - r, y + h - r, r, 0f, Mathf.PI * 0.5f, c, 8);
            Fan(x + r, y + h - r, r, Mathf.PI * 0.5f, Mathf.PI, c, 8);
        }

        /// <summary>
        /// Four straight edges of thickness th, shortened by r at each end, where four quarter arcs
        /// join them.
        /// </summary>
        internal static void RoundFrame(float x, float y, float w, float h, float r, float th, Color c)
        {
            r = Mathf.Min(r, Mathf.Min(w, h) * 0.5f);
            Rect(x + r, y, w - 2f * r, th, c);
            Rect(x + r, y + h - th, w - 2f * r, th, c);
            Rect(x, y + r, th, h - 2f * r, c);
            Rect(x + w - th, y + r, th, h - 2f * r, c);
            Arc(x + r, y + r, r, th, Mathf.PI, Mathf.PI * 1.5f, c);
            Arc(x + w - r, y + r, r, th, Mathf.PI * 1.5f, Mathf.PI * 2f, c);
            Arc(x + w - r, y + h - r, r, th, 0f, Mathf.PI * 0.5f, c);
            Arc(x + r, y + h - r, r, th, Mathf.PI * 0.5f, Mathf.PI, c);
        }

        /// <summary>
        /// The band between r - th and r over a0..a1, in eight pieces.
        /// </summary>
        private static void Arc(float cx, float cy, float r, float th, float a0, float a1, Color c)
        {
            GL.Color(c);
            float inner = Mathf.Max(0f, r - th);
            for (int i = 0; i < 8; i++)
            {
                float from = Mathf.Lerp(a0, a1, i / 8f);
                float to = Mathf.Lerp(a0, a1, (i + 1) / 8f);
                float c0 = Mathf.Cos(from);
                float s0 = Mathf.Sin(from);
                float c1 = Mathf.Cos(to);
                float s1 = Mathf.Sin(to);
                V(cx + c0 * r, cy + s0 * r);
                V(cx + c1 * r, cy + s1 * r);
                V(cx + c1 * inner, cy + s1 * inner);
                V(cx + c0 * r, cy + s0 * r);
                V(cx + c1 * inner, cy + s1 * inner);
                V(cx + c0 * inner, cy + s0 * inner);
            }
        }

        /// <summary>
        /// A quad th wide, stretched 0.35 × th past both ends so neighbouring trace segments
        /// overlap at their joints; zero-length segments are skipped.
        /// </summary>
        private static void Line(Vector2 a, Vector2 b, float th, Color c)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.0001f)
                return;
            Vector2 side = new Vector2(-d.y, d.x) / len * (th * 0.5f);
            Vector2 ext = d / len * (th * 0.35f);
            Vector2 p0 = a - ext;
            Vector2 p1 = b + ext;
            GL.Color(c);
            V(p0.x + side.x, p0.y + side.y);
            V(p1.x + side.x, p1.y + side.y);
            V(p1.x - side.x, p1.y - side.y);
            V(p0.x + side.x, p0.y + side.y);
            V(p1.x - side.x, p1.y - side.y);
            V(p0.x - side.x, p0.y - side.y);
        }

        private static void Cross(float cx, float cy, float size, float th, Color c)
        {
            Rect(cx - size * 0.5f, cy - th * 0.5f, size, th, c);
            Rect(cx - th * 0.5f, cy - size * 0.5f, th, size, c);
        }

        /// <summary>
        /// Three 60-degree blades between 0.32 r and r, 120 degrees apart, the first centred on π/2
        /// (straight down with y down), around a small centre disc; blade 0 spans 60 to 120
        /// degrees.
        /// </summary>
        private static void Trefoil(float cx, float cy, float r, Color c)
        {
            for (int blade = 0; blade < 3; blade++)
            {
                float a0 = Mathf.PI * 0.5f + blade * Mathf.PI * 2f / 3f - Mathf.PI / 6f;
                float a1 = a0 + Mathf.PI / 3f;
                GL.Color(c);
                float inner = r * 0.32f;
                for (int i = 0; i < 6; i++)
                {
                    float from = Mathf.Lerp(a0, a1, i / 6f);
                    float to = Mathf.Lerp(a0, a1, (i + 1) / 6f);
                    float c0 = Mathf.Cos(from);
                    float s0 = Mathf.Sin(from);
                    float c1 = Mathf.Cos(to);
                    float s1 = Mathf.Sin(to);
                    V(cx + c0 * r, cy + s0 * r);
                    V(cx + c1 * r, cy + s1 * r);
                    V(cx + c1 * inner, cy + s1 * inner);
                    V(cx + c0 * r, cy + s0 * r);
                    V(cx + c1 * inner, cy + s1 * inner);
                    V(cx + c0 * inner, cy + s0 * inner);
                }
            }
            Disc(cx, cy, r * 0.2f, c);
        }

        /// <summary>
        /// Two arrowheads 9 px apart, each 7 px deep and 14 px tall, drawn with 3.5 px lines.
        /// </summary>
        private static void Chevrons(float cx, float cy, Color c)
        {
            for (int i = 0; i < 2; i++)
            {
                float x = cx - 9f + i * 9f;
                Line(new Vector2(x, cy - 7f), new Vector2(x + 7f, cy), 3.5f, c);
                Line(new Vector2(x + 7f, cy), new Vector2(x, cy + 7f), 3.5f, c);
            }
        }

        /// <summary>
        /// Draws a full-target quad with blend Zero / SrcAlpha, which multiplies every channel of
        /// each pixel by a, keeping premultiplied content consistent; at 0.5, (0.4, 0.2, 0.1, 0.8)
        /// becomes (0.2, 0.1, 0.05, 0.4). The material is made once; without the shader nothing
        /// changes.
        /// </summary>
        private static void MultiplyAlpha(RenderTexture rt, float a)
        {
            if (_fadeMat == null)
            {
                Shader shader = Shader.Find("Hidden/Internal-Colored");
                if (shader == null)
                    return;
                _fadeMat = new Material(shader);
                _fadeMat.SetInt("_SrcBlend", (int)BlendMode.Zero);
                _fadeMat.SetInt("_DstBlend", (int)BlendMode.SrcAlpha);
                _fadeMat.SetInt("_ZTest", (int)CompareFunction.Always);
                _fadeMat.SetInt("_ZWrite", 0);
                _fadeMat.SetInt("_Cull", (int)CullMode.Off);
            }
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = rt;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0f, rt.width, 0f, rt.height);
            _fadeMat.SetPass(0);
            GL.Begin(GL.QUADS);
            GL.Color(new Color(0f, 0f, 0f, Mathf.Clamp01(a)));
            GL.Vertex3(0f, 0f, 0f);
            GL.Vertex3(0f, rt.height, 0f);
            GL.Vertex3(rt.width, rt.height, 0f);
            GL.Vertex3(rt.width, 0f, 0f);
            GL.End();
            GL.PopMatrix();
            RenderTexture.active = prev;
        }
    }
}
