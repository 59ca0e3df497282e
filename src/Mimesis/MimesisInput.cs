/*
 * Feeds OpenXR controller input into the game's own input pipeline through Harmony patches.
 * Install registers postfixes on the game's input update, movement and rotation methods, plus a
 * prefix/postfix pair on the pick raycast when that method exists. It then passes the same Harmony
 * instance to the other mod parts. Each frame the input postfix calls Tick first, which copies
 * controller buttons and trigger/grip thresholds into current/previous arrays for edge detection
 * and updates the menu hand and rig yaw; mapped states are then ORed into the game's per-action
 * dictionary. The public static fields form shared state that these patches and other mod classes
 * read and write, such as head pose, aim ray and laser position.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mimic.Actors;
using Mimic.Animation;
using Mimic.Extensions;
using Mimic.InputSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Mimic.Objects.Items;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;
using InputAction = Mimic.InputSystem.InputAction;
using InputManager = Mimic.InputSystem.InputManager;

namespace UnityVRMod.Mimesis
{
    internal static class MimesisInput
    {
        /// <summary>
        /// Together with Controllers.Ready this gates the input, movement, rotation and pick-prefix
        /// patches; while false they return without touching game state.
        /// </summary>
        public static bool VrActive;

        /// <summary>
        /// World-space headset rotation that RotateByInput_Postfix turns into body yaw and camera
        /// pitch; it is read only when HeadValid is true.
        /// </summary>
        public static Quaternion HeadWorldRot = Quaternion.identity;
        public static XrControllerInput Controllers;
        public static bool HeadValid;
        /// <summary>
        /// Degrees added to or subtracted from RigYaw per snap turn.
        /// </summary>
        public static float SnapAngle = 45f;
        /// <summary>
        /// Degrees per second of rig yaw at full stick deflection in smooth-turn mode.
        /// </summary>
        public static float SmoothTurnSpeed = 120f;
        /// <summary>
        /// Minimum move-stick magnitude before it adds to walking; EmoteBreak uses the larger of
        /// this and 0.3.
        /// </summary>
        public static float StickDeadzone = 0.15f;

        /// <summary>
        /// Indexed by (int)XrControllerInput.B, so every B value must be below 11 and
        /// Controllers.Buttons must hold at least 11 entries.
        /// </summary>
        private static readonly bool[] _prevButtons = new bool[11];
        private static readonly bool[] _curButtons = new bool[11];
        /// <summary>
        /// Thresholded trigger and grip states indexed by (int)XrControllerInput.F;
        /// Controllers.Axes must hold at least four values.
        /// </summary>
        private static readonly bool[] _prevAxisBtn = new bool[4];
        private static readonly bool[] _curAxisBtn = new bool[4];
        /// <summary>
        /// Frame stamp that lets Tick run at most once per Time.frameCount.
        /// </summary>
        private static int _lastTickFrame = -1;

        /// <summary>
        /// When true and AimValid, the game's pick raycast starts from AimOrigin along AimDir
        /// instead of from the head.
        /// </summary>
        public static bool InteractByHand = true;
        public static Vector3 AimDir = Vector3.forward;

        /// <summary>Headset pose in the rig's local space.</summary>
        public static Vector3 HeadLocalPos = new Vector3(0f, 1.6f, 0f);
        public static Quaternion HeadLocalRot = Quaternion.identity;
        /// <summary>Rig yaw accumulated from snap or smooth turning.</summary>
        public static float RigYaw;
        public static bool RigYawInitialized;
        /// <summary>
        /// Selects continuous turning over snap turning in Tick.
        /// </summary>
        public static bool SmoothTurn;
        /// <summary>
        /// When true, walking is steered by the move hand's yaw rather than the head's.
        /// </summary>
        public static bool WalkByController;
        /// <summary>
        /// When true, Sprint follows the bound button; when false, a press toggles running.
        /// </summary>
        public static bool RunHold;

        /// <summary>In-game full-screen menu on the wrist panel.</summary>
        public static bool PanelVisible;
        /// <summary>
        /// When false the laser neither moves the cursor nor scrolls, and grip clicks are held up.
        /// </summary>
        public static bool LaserOnPanel;
        /// <summary>
        /// Screen-pixel position written into the mouse device for cursor, scroll and click events.
        /// </summary>
        public static Vector2 LaserScreenPos;
        /// <summary>
        /// Panel distance changed by grip plus turn stick, kept between 0.5 and 2.5.
        /// </summary>
        public static float PanelDistance = 1.0f;
        /// <summary>
        /// Hysteresis latches: each is set when a stick crosses 0.7 and cleared below 0.35, so one
        /// push gives one snap, slot change or menu step.
        /// </summary>
        private static bool _snapLatched;
        private static bool _slotLatched;
        /// <summary>
        /// Running state fed into the game's Sprint action each frame.
        /// </summary>
        private static bool _runToggle;
        private static bool _uiMoveLatched;
        /// <summary>
        /// Accessor for InputManager's private "states" dictionary; it is assigned before any patch
        /// is registered, so the postfix never sees it unset.
        /// </summary>
        internal static AccessTools.FieldRef<InputManager, Dictionary<InputAction, InputManager.ActionState>> _statesRef;

        /// <summary>
        /// Forces PanelVisible on whatever the cursor lock state.
        /// </summary>
        public static bool ForcePanel;

        /// <summary>
        /// Captured by RotateByInput_Postfix for the local avatar and used to stop its emote.
        /// </summary>
        public static ProtoActor LocalActor;
        public static bool AimValid;
        public static bool HasPickTarget;
        public static Vector3 AimOrigin;
        public static Transform GameCamera;

        /// <summary>
        /// Which hand drives the in-game UI; Tick sets it from a trigger press while a menu is
        /// open.
        /// </summary>
        public static bool MenuLeft;

        public static void Install()
        {
            // An exception anywhere is logged and ends installation; patches applied before the
            // failing step remain active.
            try
            {
                MimesisSettings.EnsureLoaded();
                _statesRef = AccessTools
                    .FieldRefAccess<InputManager, Dictionary<InputAction, InputManager.ActionState>>("states");

                Harmony harmony = new Harmony("mimesisvr.input");

                harmony.Patch(
                    AccessTools.Method(typeof(InputManager), "Update"),
                    postfix: new HarmonyMethod(typeof(MimesisInput), nameof(InputManager_Update_Postfix)));

                harmony.Patch(
                    AccessTools.Method(typeof(ProtoActor), "GetMovementInput"),
                    postfix: new HarmonyMethod(typeof(MimesisInput), nameof(GetMovementInput_Postfix)));

                harmony.Patch(
                    AccessTools.Method(typeof(ProtoActor), "RotateByInput"),
                    postfix: new HarmonyMethod(typeof(MimesisInput), nameof(RotateByInput_Postfix)));

                // TryPick4 is looked up by name and is optional; without it the pick raycast is
                // not redirected and HasPickTarget is never updated here.
                Type objUtil = AccessTools.TypeByName("LevelObjectUtility");
                MethodInfo pick4 = objUtil != null
                    ? AccessTools.Method(objUtil, "TryPick4")
                    : null;
                if (pick4 != null)
                {
                    harmony.Patch(
                        pick4,
                        prefix: new HarmonyMethod(typeof(MimesisInput), nameof(TryPick4_Prefix)),
                        postfix: new HarmonyMethod(typeof(MimesisInput), nameof(TryPick4_Postfix)));
                }
                else
                {
                    VRModCore.LogWarning(
                        "[MimesisVR] LevelObjectUtility.TryPick4 not found; interaction stays gaze-based.");
                }

                // Every later mod part patches through this same Harmony instance, in the order
                // listed.
                MimesisActions.Install(harmony);
                MimesisRoomScale.Install(harmony);
                MimesisSettingsUI.WristHud.Install(harmony);
                MimesisSwing.Install(harmony);
                MimesisHud.InstallFx(harmony);
                MimesisBinds.Install(harmony);
                MimesisGameMenu.Install(harmony);

                VRModCore.Log("[MimesisVR] Game input patches installed.");
            }
            catch (Exception ex)
            {
                VRModCore.LogError("[MimesisVR] Failed to install input patches:", ex);
            }
        }

        private static bool Ready => VrActive && Controllers != null && Controllers.Ready;

        /// <summary>Edge detection runs once per game frame so it stays
        /// in sync with the button states.</summary>
        private static void Tick()
        {
            // A second call in the same frame returns here, so previous states are not overwritten
            // and Pressed/Released edges stay true for the whole frame.
            if (_lastTickFrame == Time.frameCount)
            {
                return;
            }
            _lastTickFrame = Time.frameCount;

            for (int i = 0; i < _curButtons.Length; i++)
            {
                _prevButtons[i] = _curButtons[i];
                _curButtons[i] = Controllers.Buttons[i];
            }
            for (int i = 0; i < _curAxisBtn.Length; i++)
            {
                _prevAxisBtn[i] = _curAxisBtn[i];
                float v = Controllers.Axes[i];
                // Hysteresis: an axis turns on above 0.6 and stays on until it falls below 0.35. A
                // trigger rising through 0.5 stays off, turns on at 0.65, stays on at 0.4 and
                // turns off at 0.3.
                _curAxisBtn[i] = _prevAxisBtn[i] ? v > 0.35f : v > 0.6f;
            }

            // An unlocked cursor counts as a game menu being shown, unless MimesisHud.DeadNoMenu
            // returns true.
            PanelVisible = ForcePanel || ((Cursor.lockState != CursorLockMode.Locked) &&
                                          !MimesisHud.DeadNoMenu());

            // The menu hand is chosen with a trigger while a menu is open.
            if (PanelVisible || MimesisSettingsUI.Open)
            {
                // The left trigger is checked first, so it wins if both triggers are pressed in
                // the same frame.
                if (Pressed(XrControllerInput.F.LTrigger))
                {
                    MenuLeft = true;
                }
                else if (Pressed(XrControllerInput.F.RTrigger))
                {
                    MenuLeft = false;
                }
            }

            // Smooth turn accumulates on the rig continuously while the stick is
            // held. Ignored while the wrist panel is open.
            Vector2 ts = TurnStick;
            // Turning is also skipped when the emote wheel claims the turn stick; the argument is
            // the inverse of SwapSticks, the reverse of the check on the move stick in
            // GetMovementInput_Postfix.
            if (!PanelVisible && !MimesisSettingsUI.Open &&
                !MimesisBinds.WheelUsesStick(!MimesisBinds.SwapSticks))
            {
                if (SmoothTurn)
                {
                    if (Mathf.Abs(ts.x) > 0.2f)
                    {
                        // The further the stick passes the deadzone, the faster
                        // the rig spins (linear ramp).
                        float deflect = Mathf.InverseLerp(0.2f, 1f, Mathf.Abs(ts.x));
                        // With the stick at 0.6, InverseLerp gives 0.5, so 120 deg/s becomes 60
                        // deg/s, about 1 degree per frame at 60 fps. Unscaled time keeps turning
                        // independent of Time.timeScale.
                        RigYaw += Mathf.Sign(ts.x) * deflect * SmoothTurnSpeed * Time.unscaledDeltaTime;
                    }
                }
                else
                {
                    // One push past 0.7 adds one SnapAngle, signed by direction; the stick must
                    // return below 0.35 before the next snap.
                    if (!_snapLatched && Mathf.Abs(ts.x) > 0.7f)
                    {
                        RigYaw += Mathf.Sign(ts.x) * SnapAngle;
                        _snapLatched = true;
                    }
                    else if (_snapLatched && Mathf.Abs(ts.x) < 0.35f)
                    {
                        _snapLatched = false;
                    }
                }
            }
        }

        /// <summary>The in-game UI follows the menu hand, not the dominant one.</summary>
        public static void MenuAim(XrControllerInput c, out bool valid, out Vector3 pos,
            out Quaternion rot)
        {
            // If the left hand is chosen but its pose is invalid, the right hand is used, and
            // valid then reports the right pose.
            if (MenuLeft && c.LeftPoseValid)
            {
                valid = true;
                pos = c.LeftAimPos;
                rot = c.LeftAimRot;
            }
            else
            {
                valid = c.RightPoseValid;
                pos = c.RightAimPos;
                rot = c.RightAimRot;
            }
        }

        /// <summary>The hand that walks. Stick deflection ADDS to the game's
        /// directional keys, so walking works while pressing W.</summary>
        public static Vector2 MoveStick => MimesisBinds.SwapSticks ? Controllers.RightStick : Controllers.LeftStick;
        /// <summary>The hand that turns.</summary>
        public static Vector2 TurnStick => MimesisBinds.SwapSticks ? Controllers.LeftStick : Controllers.RightStick;

        private static void Btn(MimesisBinds.Btn b, out bool down, out bool pressed, out bool released)
        {
            // Everything starts false, so Btn.None, unlisted values and blocked grips produce no
            // input.
            down = pressed = released = false;
            switch (b)
            {
                case MimesisBinds.Btn.A: B3(XrControllerInput.B.A, out down, out pressed, out released); break;
                case MimesisBinds.Btn.B: B3(XrControllerInput.B.B, out down, out pressed, out released); break;
                case MimesisBinds.Btn.X: B3(XrControllerInput.B.X, out down, out pressed, out released); break;
                case MimesisBinds.Btn.Y: B3(XrControllerInput.B.Y, out down, out pressed, out released); break;
                case MimesisBinds.Btn.LStick: B3(XrControllerInput.B.LStick, out down, out pressed, out released); break;
                case MimesisBinds.Btn.RStick: B3(XrControllerInput.B.RStick, out down, out pressed, out released); break;
                case MimesisBinds.Btn.LTrigger: F3(XrControllerInput.F.LTrigger, out down, out pressed, out released); break;
                case MimesisBinds.Btn.RTrigger: F3(XrControllerInput.F.RTrigger, out down, out pressed, out released); break;
                case MimesisBinds.Btn.LGrip:
                    // GripBlocked takes false for the left grip and true for the right one.
                    if (MimesisWatches.GripBlocked(false)) { break; }
                    F3(XrControllerInput.F.LGrip, out down, out pressed, out released); break;
                case MimesisBinds.Btn.RGrip:
                    if (MimesisWatches.GripBlocked(true)) { break; }
                    F3(XrControllerInput.F.RGrip, out down, out pressed, out released); break;
            }
        }
        private static void B3(XrControllerInput.B b, out bool d, out bool p, out bool r)
        { d = Down(b); p = Pressed(b); r = Released(b); }
        private static void F3(XrControllerInput.F f, out bool d, out bool p, out bool r)
        { d = Down(f); p = Pressed(f); r = Released(f); }

        private static void ApplyBind(Dictionary<InputAction, InputManager.ActionState> st, InputAction a)
        {
            // Unbound or missing slots leave the action untouched.
            var s = MimesisBinds.Find(a);
            if (s == null || s.Cur == MimesisBinds.Btn.None) { return; }
            bool d, pr, re;
            Btn(s.Cur, out d, out pr, out re);
            Apply(st, a, d, pr, re);
        }
        private static void ApplyBindAs(Dictionary<InputAction, InputManager.ActionState> st,
            InputAction a, InputAction boundAs)
        {
            // Reads the button bound to boundAs but writes it into a, so one physical button
            // drives two game actions.
            var s = MimesisBinds.Find(boundAs);
            if (s == null || s.Cur == MimesisBinds.Btn.None) { return; }
            bool d, pr, re;
            Btn(s.Cur, out d, out pr, out re);
            Apply(st, a, d, pr, re);
        }

        /// <summary>Whether walking, slot switching or a mapped button press
        /// (other than the voice and emote binds) should end the local emote.</summary>
        private static bool EmoteBreak()
        {
            // The walk threshold never drops below 0.3, even with a smaller StickDeadzone.
            if (MoveStick.magnitude > Mathf.Max(0.3f, StickDeadzone)) { return true; }
            Vector2 ts = TurnStick;
            // The same mostly-vertical turn-stick push that switches slots in the input postfix;
            // it counts only when the wheel does not use that stick.
            if (Mathf.Abs(ts.y) > 0.7f && Mathf.Abs(ts.x) < 0.5f &&
                !MimesisBinds.WheelUsesStick(!MimesisBinds.SwapSticks)) { return true; }
            foreach (var s in MimesisBinds.Slots)
            {
                // The voice and emote binds are excluded so pressing them does not
                // immediately end the emote.
                if (s.Cur == MimesisBinds.Btn.None || s.Action == InputAction.PushToTalk ||
                    s.Action == InputAction.Emote) { continue; }
                bool down, pressed, released;
                Btn(s.Cur, out down, out pressed, out released);
                if (pressed) { return true; }
            }
            return false;
        }

        /// <summary>Down state of a mapped action; pressed reports this
        /// frame's press edge.</summary>
        private static bool BindDown(InputAction a, out bool pressed)
        {
            // Unbound actions report not down and no press edge.
            pressed = false;
            var s = MimesisBinds.Find(a);
            if (s == null || s.Cur == MimesisBinds.Btn.None) { return false; }
            bool d;
            bool r;
            Btn(s.Cur, out d, out pressed, out r);
            return d;
        }

        /// <summary>
        /// These read the Tick snapshots, so results are relative to the previous Tick and are only
        /// current once Tick has run this frame.
        /// </summary>
        private static bool Down(XrControllerInput.B b) { return _curButtons[(int)b]; }
        private static bool Pressed(XrControllerInput.B b) { return _curButtons[(int)b] && !_prevButtons[(int)b]; }
        private static bool Released(XrControllerInput.B b) { return !_curButtons[(int)b] && _prevButtons[(int)b]; }

        private static bool Down(XrControllerInput.F f) { return _curAxisBtn[(int)f]; }
        private static bool Pressed(XrControllerInput.F f) { return _curAxisBtn[(int)f] && !_prevAxisBtn[(int)f]; }
        private static bool Released(XrControllerInput.F f) { return !_curAxisBtn[(int)f] && _prevAxisBtn[(int)f]; }

        private static void Apply(Dictionary<InputAction, InputManager.ActionState> states, InputAction action,
            bool down, bool pressed, bool released)
        {
            // Actions absent from the dictionary, or with a null state, are ignored, which lets
            // the numeric action codes used below pass through without error.
            if (!states.TryGetValue(action, out InputManager.ActionState state) || state == null)
            {
                return;
            }
            // The game's own Update has already filled these states; the ORs add controller input
            // on top and never clear keyboard or mouse input.
            state.isPressed |= down;
            state.wasPressedThisFrame |= pressed;
            state.wasRelesedThisFrame |= released;
        }

        private static void ApplyB(Dictionary<InputAction, InputManager.ActionState> st, InputAction a,
            XrControllerInput.B b)
        { Apply(st, a, Down(b), Pressed(b), Released(b)); }
        private static void ApplyF(Dictionary<InputAction, InputManager.ActionState> st, InputAction a,
            XrControllerInput.F f)
        { Apply(st, a, Down(f), Pressed(f), Released(f)); }

        public static void InputManager_Update_Postfix(InputManager __instance)
        {
            if (!Ready)
            {
                return;
            }

            try
            {
                // Tick must run before any Down/Pressed/Released query below, or they would read
                // the previous frame's snapshot.
                Tick();
                MimesisSwing.Update();
                Dictionary<InputAction, InputManager.ActionState> states = _statesRef(__instance);
                // Without the game's state dictionary there is nothing to write into.
                if (states == null)
                {
                    return;
                }

                // While the mod's own settings are open the game underneath only
                // receives the voice bind.
                if (MimesisSettingsUI.BlockGame)
                {
                    ApplyBind(states, InputAction.PushToTalk);
                    // Releases the emote wheel so it is not left open while the settings are
                    // shown.
                    MimesisBinds.TrackWheel(false, false);
                    // Tick refuses to swing here but keeps the hand's last place, so closing reads no jump.
                    MimesisSwing.Tick(out _, out _);
                    return;
                }

                if (PanelVisible)
                {
                    // An open in-game menu closes the wheel instead of fighting it:
                    // its stick and toggle release, the panel takes the input.
                    MimesisBinds.TrackWheel(false, false);

                    // The move stick steps through the menu one direction at a time.
                    Vector2 m = MoveStick;
                    // Steps need a push past 0.7 and re-arm only after the stick drops below 0.35.
                    bool moved = m.magnitude > 0.7f;
                    if (moved && !_uiMoveLatched)
                    {
                        _uiMoveLatched = true;
                        // The dominant axis picks one of four numeric actions. For m = (0.5,
                        // -0.6), |x| < |y| and y < 0, so 10003 receives a single press with no
                        // hold.
                        InputAction d = Mathf.Abs(m.x) > Mathf.Abs(m.y)
                            ? (m.x > 0f ? (InputAction)10001 : (InputAction)10000)
                            : (m.y > 0f ? (InputAction)10002 : (InputAction)10003);
                        Apply(states, d, true, true, false);
                    }
                    else if (!moved && m.magnitude < 0.35f)
                    {
                        _uiMoveLatched = false;
                    }
                    // A and B map to their own numeric actions; the Menu button drives both Pause
                    // and action 10008.
                    ApplyB(states, (InputAction)10006, XrControllerInput.B.A);
                    ApplyB(states, (InputAction)10007, XrControllerInput.B.B);
                    ApplyB(states, InputAction.Pause, XrControllerInput.B.Menu);
                    ApplyB(states, (InputAction)10008, XrControllerInput.B.Menu);
                    ApplyBind(states, InputAction.PushToTalk);

                    // Turn stick: with the right grip held it moves the panel nearer
                    // or farther, otherwise it scrolls.
                    float rv = TurnStick.y;
                    if (Mathf.Abs(rv) > 0.3f)
                    {
                        if (Down(XrControllerInput.F.RGrip)) // grip + stick: distance
                        {
                            // A full upward push (rv = 1) at 60 fps lowers PanelDistance by about
                            // 0.013 per frame; pushing down raises it, within 0.5 to 2.5.
                            PanelDistance = Mathf.Clamp(PanelDistance - rv * Time.unscaledDeltaTime * 0.8f,
                                0.5f, 2.5f);
                        }
                        else
                        {
                            Scroll(rv);
                        }
                    }

                    // The laser cursor and grip clicks are only fed while the panel is visible.
                    UpdateLaserMouse();
                    MimesisSwing.Tick(out _, out _);
                    return;
                }

                // Room-scale walking
                MimesisRoomScale.MoveNow();

                // A swing can press or release Fire.
                bool swingPress;
                bool swingRelease;
                // The swing tick runs in all three branches so the swing keeps tracking the hand
                // between frames.
                MimesisSwing.Tick(out swingPress, out swingRelease);
                // No swing actions while the local player is emoting.
                if (MimesisHands.LocalEmote)
                {
                    // Emoting suppresses swing edges but not the bound Fire button.
                    swingPress = false;
                    swingRelease = false;
                }
                // BlockButton keeps the bound button from driving Fire, so only the
                // swing does.
                if (!MimesisSwing.BlockButton)
                {
                    ApplyBind(states, InputAction.Fire);
                }
                // A swing press sets full press state; a swing release only adds the release edge.
                if (swingPress)
                {
                    Apply(states, InputAction.Fire, true, true, false);
                }
                else if (swingRelease)
                {
                    Apply(states, InputAction.Fire, false, false, true);
                }
                ApplyBind(states, InputAction.SecondaryFire);
                ApplyBind(states, InputAction.Jump);
                ApplyBind(states, InputAction.PushToTalk);
                ApplyBind(states, InputAction.DropItem);
                ApplyBind(states, InputAction.Interact);
                ApplyBind(states, InputAction.Status);
                ApplyBind(states, InputAction.ReloadOrOpenInventory);
                ApplyBind(states, InputAction.TramSettings);
                // Attack and ReverseTurn share the buttons of Fire and SecondaryFire.
                ApplyBindAs(states, InputAction.Attack, InputAction.Fire);
                ApplyBindAs(states, InputAction.ReverseTurn, InputAction.SecondaryFire);
                ApplyB(states, InputAction.Pause, XrControllerInput.B.Menu);
                // Moving or pressing a mapped button ends the local emote.
                if (MimesisHands.LocalEmote && LocalActor != null && EmoteBreak())
                {
                    MimesisBinds.StopLocalEmote(LocalActor);
                }

                // The emote wheel follows its bound button.
                MimesisBinds.TrackWheel(BindDown(InputAction.Emote, out bool emotePressed), emotePressed);
                ApplyBind(states, InputAction.Emote);

                // Run: while on, it feeds the game's own run action, so the
                // game decides for itself whether running is allowed right now.
                bool prevRun = _runToggle;
                // sprintPressed carries the bind's press edge, so in toggle mode running flips when the
                // button goes down.
                bool sprintDown = BindDown(InputAction.Sprint, out bool sprintPressed);
                if (RunHold)
                {
                    // Hold mode: running exactly follows the button.
                    _runToggle = sprintDown;
                }
                else
                {
                    if (sprintPressed)
                    {
                        _runToggle = !_runToggle;
                    }
                    // This runs after the toggle, so in toggle mode a press while the move stick
                    // rests below 0.1 leaves running off.
                    if (MoveStick.magnitude < 0.1f)
                    {
                        _runToggle = false; // full stop when you let go
                    }
                }
                // Edges are built from the state before this frame, so the game sees one press and
                // one release per change of the run state.
                Apply(states, InputAction.Sprint, _runToggle,
                    _runToggle && !prevRun, !_runToggle && prevRun);

                // Turn stick up/down switches slots unless the wheel uses that stick.
                Vector2 ws = MimesisBinds.WheelUsesStick(!MimesisBinds.SwapSticks) ? Vector2.zero : TurnStick;
                float wy = ws.y;
                // Only a mostly vertical push (|x| < 0.5) past 0.7 switches slots; up and down
                // select different numeric actions.
                if (!_slotLatched && Mathf.Abs(wy) > 0.7f && Mathf.Abs(ws.x) < 0.5f)
                {
                    Apply(states, wy > 0f ? (InputAction)10005 : (InputAction)10004, true, true, false);
                    _slotLatched = true;
                }
                else if (_slotLatched && Mathf.Abs(wy) < 0.35f)
                {
                    _slotLatched = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so a fault repeats each frame but does not
                // interrupt the game's input update.
                VRModCore.LogError("[MimesisVR] InputManager postfix error:", ex);
            }
        }

        /// <summary>With hand interaction on, the game's pick raycast runs from
        /// the aim hand instead of the head; the result is kept for the reticle.</summary>
        public static void TryPick4_Prefix(ref Vector3 from, ref Vector3 dir)
        {
            // An open panel, hand interaction off or an invalid aim pose leaves the game's
            // head-based ray unchanged.
            if (!Ready || PanelVisible || !InteractByHand || !AimValid)
            {
                return;
            }
            from = AimOrigin;
            dir = AimDir;
        }

        public static void TryPick4_Postfix(bool __result)
        {
            // Records the result even when the prefix left the ray unchanged.
            HasPickTarget = __result;
        }

        // Stick deflection simply adds on top of the game's own WASD.
        public static void GetMovementInput_Postfix(ProtoActor __instance, ref Vector2 __result)
        {
            // With a menu panel open the move stick navigates the UI, so it adds nothing to
            // walking.
            if (!Ready || PanelVisible)
            {
                return;
            }

            try
            {
                // Only the locally controlled avatar receives stick movement.
                if (!__instance.AmIAvatar())
                {
                    return;
                }

                Vector2 stick = MoveStick;
                if (stick.magnitude < StickDeadzone)
                {
                    return;
                }

                // The argument is SwapSticks itself, so this asks whether the wheel uses the move
                // stick.
                if (MimesisBinds.WheelUsesStick(MimesisBinds.SwapSticks))
                {
                    return; // the stick triggers an emote, not a step
                }

                // Walk direction is relative to where the stick's hand points (yaw only).
                bool moveOnRight = MimesisBinds.SwapSticks;
                if (WalkByController)
                {
                    bool handValid = moveOnRight ? Controllers.RightPoseValid : Controllers.LeftPoseValid;
                    if (handValid)
                    {
                        Quaternion handRot = moveOnRight ? Controllers.RightAimRot : Controllers.LeftAimRot;
                        Vector3 f = handRot * Vector3.forward;
                        Vector3 fh = HeadLocalRot * Vector3.forward;
                        // Yaw difference between the move hand and the head in the rig's local
                        // space. If the hand points 90 degrees right of the head, c = 0 and s = 1,
                        // so stick (0, 1) becomes (1, 0) and pushing forward walks to the head's
                        // right.
                        float delta = Mathf.Atan2(f.x, f.z) - Mathf.Atan2(fh.x, fh.z);
                        float c = Mathf.Cos(delta), s = Mathf.Sin(delta);
                        stick = new Vector2(stick.x * c + stick.y * s, -stick.x * s + stick.y * c);
                    }
                }

                // Keyboard input (0, 1) plus stick (0, 1) gives (0, 2), which is normalised back
                // to (0, 1), so combining never walks faster than full input.
                __result = __result + stick;
                if (__result.magnitude > 1f)
                {
                    __result.Normalize();
                }
            }
            catch (Exception ex)
            {
                VRModCore.LogError("[MimesisVR] Movement postfix error:", ex);
            }
        }

        // Desktop look is mouse input; in VR drive the body from the headset.
        public static void RotateByInput_Postfix(ProtoActor __instance)
        {
            if (!Ready || !HeadValid)
            {
                return;
            }

            try
            {
                if (!__instance.AmIAvatar())
                {
                    return;
                }

                // Captured before the emote check so the actor is known while emoting.
                LocalActor = __instance;

                // No turning while emoting.
                if (MimesisHands.LocalEmote)
                {
                    return;
                }

                // Body yaw follows the headset's horizontal facing; pitch goes to the
                // first-person camera root, clamped to +/-80 degrees.
                Vector3 f = HeadWorldRot * Vector3.forward;
                Vector3 up = HeadWorldRot * Vector3.up;
                // Removing up times f.y keeps yaw stable when looking steeply down or up. Looking
                // straight down, f has no horizontal part, but up points where the face looks, so
                // it supplies the facing.
                Vector3 horizontalF = new Vector3(f.x, 0f, f.z) - new Vector3(up.x, 0f, up.z) * f.y;
                // If the horizontal direction is near zero, the body keeps its current yaw.
                float horizontalYaw = horizontalF.sqrMagnitude > 1e-6f
                    ? Mathf.Atan2(horizontalF.x, horizontalF.z) * Mathf.Rad2Deg
                    : __instance.transform.eulerAngles.y;
                // Unity's positive X rotation pitches down, hence the sign flip; f.y = 0.5 gives
                // asin 30 degrees and pitch -30, looking up.
                float pitch = -Mathf.Asin(Mathf.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg;
                pitch = Mathf.Clamp(pitch, -80f, 80f);
                // Overwrites the body's rotation with yaw only, replacing whatever the game's
                // mouse rotation set.
                __instance.transform.rotation = Quaternion.Euler(0f, horizontalYaw, 0f);
                Transform fpvRoot = __instance.FpvCameraRoot;
                if (fpvRoot != null)
                {
                    fpvRoot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
                }
            }
            catch (Exception ex)
            {
                VRModCore.LogError("[MimesisVR] Rotation postfix error:", ex);
            }
        }

        /// <summary>A stick push on the open panel becomes mouse-wheel
        /// scrolling at the laser point, so lists and notes scroll along.</summary>
        private static void Scroll(float stick)
        {
            // Nothing is scrolled without a mouse device or when the laser is off the panel.
            Mouse mouse = Mouse.current;
            if (mouse == null || !LaserOnPanel)
            {
                return;
            }
            // A stick push of 0.65 gives InverseLerp 0.5, so 600 per second, about 10 per frame at
            // 60 fps, with the sign of the push.
            float px = Mathf.Sign(stick) * Mathf.InverseLerp(0.3f, 1f, Mathf.Abs(stick)) *
                       1200f * Time.unscaledDeltaTime;
            using (StateEvent.From(mouse, out InputEventPtr e))
            {
                // The laser position goes into the same event so the scroll lands under the laser
                // point.
                mouse.position.WriteValueIntoEvent(LaserScreenPos, e);
                mouse.scroll.WriteValueIntoEvent(new Vector2(0f, px), e);
                InputSystem.QueueEvent(e);
            }
        }

        private static void UpdateLaserMouse()
        {
            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                return;
            }

            if (LaserOnPanel)
            {
                // Moves both the OS cursor and the Input System's mouse position state to the
                // laser point.
                mouse.WarpCursorPosition(LaserScreenPos);
                InputState.Change(mouse.position, LaserScreenPos);
            }

            // Menu-hand grip = left mouse button (click / hold)
            bool down = Down(MenuLeft ? XrControllerInput.F.LGrip : XrControllerInput.F.RGrip) && LaserOnPanel;
            // Events are queued only when the state changes, so one press gives one down and one
            // up event; leaving the panel while holding the grip sends the release.
            if (down != _mouseDown)
            {
                _mouseDown = down;
                using (StateEvent.From(mouse, out InputEventPtr e))
                {
                    mouse.position.WriteValueIntoEvent(LaserScreenPos, e);
                    mouse.leftButton.WriteValueIntoEvent(down ? 1f : 0f, e);
                    InputSystem.QueueEvent(e);
                }
            }
        }
        /// <summary>
        /// Last left-button state sent to the mouse, compared each frame to detect changes.
        /// </summary>
        private static bool _mouseDown;
    }
}
