using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using HarmonyLib;
using Mimic.Actors;
using Mimic.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// VR button layout. It covers the remappable action slots, the button
    /// hints on the game's key icons, an emote wheel driven by the VR
    /// controllers, holding the emote pose while the wheel is used, and the
    /// Direct3D 11 check.
    /// </summary>
    internal static class MimesisBinds
    {
        /// <summary>One remappable game action.</summary>
        public sealed class Slot
        {
            /// <summary>
            /// Used as the setting id "B_" plus Id, so it must stay stable.
            /// </summary>
            public string Id;
            public InputAction Action;

            /// <summary>Button in the standard layout.</summary>
            public Btn Std;

            /// <summary>Current button.</summary>
            public Btn Cur;
            public string En;
            public string Ru;
            public string DescEn;
            public string DescRu;
        }

        /// <summary>
        /// The remappable actions. Their order sets the order of the rows.
        /// </summary>
        public static readonly Slot[] Slots = new Slot[]
        {
            new Slot { Id = "Fire", Action = InputAction.Fire,
                Std = Btn.RTrigger, En = "Attack / use item", Ru = "Атака / применить предмет",
                DescEn = "The game's left mouse button. Swinging the hand also attacks (Hands tab).",
                DescRu = "Левая кнопка мыши в игре. Взмах рукой тоже атакует (вкладка «Руки и предметы»)." },
            new Slot { Id = "Fire2", Action = InputAction.SecondaryFire,
                Std = Btn.LTrigger, En = "Second action", Ru = "Второе действие",
                DescEn = "The game's right mouse button (second use of the item in hand).",
                DescRu = "Правая кнопка мыши в игре (второе применение предмета в руке)." },
            new Slot { Id = "Interact", Action = InputAction.Interact,
                Std = Btn.RGrip, En = "Interact (take, open)", Ru = "Взаимодействие (взять, открыть)",
                DescEn = "Take items, open doors, press buttons.",
                DescRu = "Брать предметы, открывать двери, нажимать кнопки." },
            new Slot { Id = "Voice", Action = InputAction.PushToTalk,
                Std = Btn.LGrip, En = "Voice (push to talk)", Ru = "Голос (нажми и говори)",
                DescEn = "Works in menus and with the mod settings open too.",
                DescRu = "Работает и в меню, и при открытых настройках мода." },
            new Slot { Id = "Jump", Action = InputAction.Jump, Std = Btn.A,
                En = "Jump", Ru = "Прыжок", DescEn = "", DescRu = "" },
            new Slot { Id = "Drop", Action = InputAction.DropItem, Std = Btn.B,
                En = "Drop item in hand", Ru = "Выбросить предмет из руки", DescEn = "", DescRu = "" },
            new Slot { Id = "Status", Action = InputAction.Status, Std = Btn.X,
                En = "Status", Ru = "Состояние",
                DescEn = "The game's status screen (Tab).", DescRu = "Экран состояния игры (Tab)." },
            new Slot { Id = "Emote", Action = InputAction.Emote, Std = Btn.Y,
                En = "Emote wheel", Ru = "Колесо эмоций",
                DescEn = "Hold: the wheel opens. Move the hand towards an emote " +
                         "(or tilt the other stick) and release.",
                DescRu = "Держи: откроется колесо. Сдвинь руку к эмоции (или наклони другой стик) и отпусти." },
            new Slot { Id = "Reload", Action = InputAction.ReloadOrOpenInventory,
                Std = Btn.RStick, En = "Reload", Ru = "Перезарядка", DescEn = "", DescRu = "" },
            new Slot { Id = "Run", Action = InputAction.Sprint, Std = Btn.LStick, En = "Run",
                Ru = "Бег",
                DescEn = "Toggles running (stops when you stop moving), or hold - see Sprint " +
                         "on the Controls tab.",
                DescRu = "Включает бег (выключается, когда остановишься) или удержание - " +
                         "см. «Бег» на вкладке «Управление»." },
            new Slot { Id = "Tram", Action = InputAction.TramSettings, Std = Btn.None,
                En = "Tram settings (host)", Ru = "Настройки трамвая (хост)",
                DescEn = "The game's tram settings key. Off by default.",
                DescRu = "Клавиша настроек трамвая в игре. По умолчанию не назначена." },
        };

        /// <summary>
        /// Controller buttons. The values index BtnEn, BtnRu and BtnShort.
        /// </summary>
        public enum Btn
        {
            /// <summary>
            /// The enum values index BtnEn, BtnRu and BtnShort, so a new button needs an entry at
            /// the same position in all three arrays. None is 0 and maps to "-" or an empty label.
            /// </summary>
            None,
            A,
            B,
            X,
            Y,
            LStick,
            RStick,

            /// <summary>Left trigger.</summary>
            LTrigger,

            /// <summary>Right trigger.</summary>
            RTrigger,

            /// <summary>Left grip.</summary>
            LGrip,

            /// <summary>Right grip.</summary>
            RGrip,
        }

        public static bool SwapSticks;
        /// <summary>
        /// When false, the game's own key icons are shown.
        /// </summary>
        public static bool Hints = true;

        /// <summary>How far the hand has to move away (meters) for a full wheel direction.</summary>
        public static float WheelReach = 0.08f;

        /// <summary>Opacity (0..1) of the emote wheel's background.</summary>
        public static float WheelBgAlpha = 0.35f;

        /// <summary>
        /// Texts are indexed by Btn: None, A..Y, LStick, RStick, LTrigger, RTrigger, LGrip, RGrip.
        /// </summary>
        public static readonly string[] BtnEn =
            { "-", "A", "B", "X", "Y", "Left stick click", "Right stick click", "Left trigger", "Right trigger", "Left grip", "Right grip" };

        /// <summary>
        /// Same order and length as BtnEn, since both are read with the same (int)Btn index.
        /// </summary>
        public static readonly string[] BtnRu =
            { "-", "A", "B", "X", "Y", "Левый стик (нажать)", "Правый стик (нажать)", "Левый курок", "Правый курок", "Левый захват", "Правый захват" };

        /// <summary>Short labels drawn on the key icons.</summary>
        public static readonly string[] BtnShort = { "", "A", "B", "X", "Y", "LS", "RS", "LT", "RT", "LG", "RG" };

        static MimesisBinds()
        {
            // Every slot starts on the standard layout before any saved setting is applied, so Cur
            // is never left at its default of None by accident.
            foreach (Slot s in Slots) s.Cur = s.Std;
        }

        /// <summary>Slot of this action, or null.</summary>
        public static Slot Find(InputAction a)
        {
            // Returns the first matching slot.
            foreach (Slot s in Slots)
            {
                if (s.Action == a) return s;
            }
            return null;
        }

        /// <summary>True for buttons on the left controller.</summary>
        public static bool IsLeftHand(Btn b)
        {
            // Everything not listed here counts as the right hand, Btn.None included.
            return b == Btn.X || b == Btn.Y || b == Btn.LStick || b == Btn.LTrigger || b == Btn.LGrip;
        }

        public static void ApplyPreset()
        {
            // The preset goes through the slot settings, like the player's own
            // choices.
            foreach (Slot x in Slots)
            {
                // The setting for a slot has the id "B_" plus the slot Id in the "binds" tab, so
                // renaming a slot Id breaks this lookup. When no setting exists, Cur is set
                // directly instead.
                MimesisSettings.Def d = MimesisSettings.All.Find(y =>
                    y.Tab == "binds" && y.Id == "B_" + x.Id);
                if (d != null) MimesisSettings.Change(d, (int)x.Std);
                else x.Cur = x.Std;
            }

            MimesisSettings.Def sw = MimesisSettings.All.Find(y => y.Tab == "binds" && y.Id == "SwapSticks");
            // 0 turns stick swapping off.
            if (sw != null) MimesisSettings.Change(sw, 0);
            else SwapSticks = false;

            VRModCore.Log("[MimesisVR] Button layout: standard");
        }

        /// <summary>Buttons that start more than one action.</summary>
        public static string Conflicts(int lang)
        {
            List<string> conflicts = new List<string>();
            foreach (Btn x in Enum.GetValues(typeof(Btn)))
            {
                // None is skipped, so several unbound slots are not reported as sharing a button.
                if (x == Btn.None) continue;

                // If Fire and Jump were both on A, this would add "A: Attack / use item + Jump".
                // When nothing clashes, the result is an empty string.
                List<Slot> hit = Slots.Where(s => s.Cur == x).ToList();
                if (hit.Count > 1)
                    conflicts.Add(MimesisLoc.Tr(BtnEn[(int)x], BtnRu[(int)x]) + ": " +
                        string.Join(" + ", hit.Select(s => MimesisLoc.Tr(s.En, s.Ru))));
            }
            return string.Join("; ", conflicts);
        }

        public static void Install(Harmony h)
        {
            // 1. Hints: the postfix on InputManager.GetKeyBind returns a "vr_" tag
            //    for actions that have a VR button.
            try
            {
                // Each group of patches has its own try block, so one failing group does not stop
                // the others from installing.
                h.Patch(AccessTools.Method(typeof(InputManager), nameof(InputManager.GetKeyBind)),
                    postfix: new HarmonyMethod(typeof(MimesisBinds), nameof(GetKeyBind_Postfix)));

                // 2. The key icon draws that tag as text.
                _resetIcons = AccessTools.Method(typeof(UIPrefab_KeyIcon), "ResetIcons");
                h.Patch(AccessTools.Method(typeof(UIPrefab_KeyIcon), nameof(UIPrefab_KeyIcon.SetKey)),
                    prefix: new HarmonyMethod(typeof(MimesisBinds), nameof(KeyIcon_SetKey_Prefix)));
            }
            catch (Exception e)
            {
                VRModCore.LogError("[MimesisVR] Button hint patches failed:", e);
            }

            try
            {
                // This throws if the private field is missing, which skips all three wheel patches
                // together.
                _didUnlock = AccessTools.FieldRefAccess<UIPrefab_GamepadEmote, bool>("_didUnlockCursor");

                h.Patch(AccessTools.Method(typeof(UIPrefab_GamepadEmote), "OnShow"),
                    postfix: new HarmonyMethod(typeof(MimesisBinds), nameof(Emote_OnShow_Postfix)));
                h.Patch(AccessTools.Method(typeof(UIPrefab_GamepadEmote), "TryGetInputContext"),
                    prefix: new HarmonyMethod(typeof(MimesisBinds), nameof(Emote_Context_Prefix)));
                h.Patch(AccessTools.Method(typeof(UIPrefab_GamepadEmote), "TryGetSelectionDirection"),
                    prefix: new HarmonyMethod(typeof(MimesisBinds), nameof(Emote_Direction_Prefix)));
            }
            catch (Exception e)
            {
                VRModCore.LogError("[MimesisVR] Emote wheel patches failed:", e);
            }

            // Hold the local emote pose: the pose send is skipped while the
            // local emote plays or the wheel was just released.
            try
            {
                h.Patch(AccessTools.Method(typeof(ProtoActor), nameof(ProtoActor.SendTransform)),
                    prefix: new HarmonyMethod(typeof(MimesisBinds), nameof(SendTransform_Prefix)));
            }
            catch (Exception e)
            {
                VRModCore.LogError("[MimesisVR] Emote hold patch failed:", e);
            }
        }

        /// <summary>
        /// Skips the local player's pose send while the local emote plays or
        /// for one second after the wheel is released. Moving the stick ends
        /// that second early.
        /// </summary>
        public static bool SendTransform_Prefix(ProtoActor __instance)
        {
            if (!Vr) return true;

            const float LingerSec = 1f;
            // _wheelReleasedAt starts at -10, so there is no cooldown at startup. With a release
            // at 5.0 s, a time of 5.6 s and a stick at 0.1, the send is still skipped. A stick at
            // 0.3 or more ends it.
            bool cooldown = Time.unscaledTime - _wheelReleasedAt < LingerSec
                && MimesisInput.Controllers != null && MimesisInput.MoveStick.magnitude < 0.3f;
            if (!MimesisHands.LocalEmote && !cooldown) return true;
            // Returning false skips the original send, and that only happens for the local actor.
            // Every other actor sends as usual.
            return __instance != MimesisInput.LocalActor;
        }

        /// <summary>
        /// With VR inactive, every prefix returns true and every postfix leaves the game's result
        /// alone.
        /// </summary>
        private static bool Vr => MimesisInput.VrActive;

        // ---------------------------------------------------------------- hints

        public static void GetKeyBind_Postfix(InputAction action, bool gamepad, ref string __result)
        {
            // Gamepad requests keep the game's own icons.
            if (!Vr || !Hints || gamepad) return;
            try
            {
                string tag = Label(action);
                // KeyIcon_SetKey_Prefix looks for the "vr_" prefix and strips it off, so "vr_RT"
                // is drawn as "RT".
                if (tag != null) __result = "vr_" + tag;
            }
            catch { }
        }

        /// <summary>Icon tag for this action, or null for the game's own icon.</summary>
        private static string Label(InputAction a)
        {
            switch (a)
            {
                case InputAction.MoveForward:
                case InputAction.MoveBackward:
                case InputAction.MoveLeft:
                case InputAction.MoveRight:
                    // All four move directions show the stick that moves the player, and
                    // SwapSticks puts that on the right stick.
                    return SwapSticks ? "RS" : "LS";

                case InputAction.Pause:
                    return "Menu";

                case InputAction.Attack:
                    // Attack shows the Fire slot's button and ReverseTurn shows the SecondaryFire
                    // slot's button. They have no slot of their own.
                    a = InputAction.Fire;
                    break;

                case InputAction.ReverseTurn:
                    a = InputAction.SecondaryFire;
                    break;
            }

            Slot s = Find(a);
            // An unbound slot or an action without a slot returns null, which keeps the game's
            // icon.
            return s == null || s.Cur == Btn.None ? null : BtnShort[(int)s.Cur];
        }

        public static bool KeyIcon_SetKey_Prefix(UIPrefab_KeyIcon __instance, string _key)
        {
            // Keys without the prefix go to the original SetKey.
            if (string.IsNullOrEmpty(_key) || !_key.StartsWith("vr_")) return true;

            try
            {
                // Clears the game's icon images before the text label is shown. If the method was
                // not found, this step is skipped.
                _resetIcons?.Invoke(__instance, null);

                TMP_Text t = __instance.UE_UI_KeyText;
                if (t != null)
                {
                    // This runs only once per label. After that, auto-sizing is on, so a shrunk
                    // font size is never copied into fontSizeMax. Font 24 gives a minimum of 10.8,
                    // and font 10 gives 4.5, which is raised to 6.
                    if (!t.enableAutoSizing)
                    {
                        // Let the label shrink to fit the icon.
                        t.fontSizeMax = t.fontSize;
                        t.fontSizeMin = Mathf.Max(6f, t.fontSize * 0.45f);
                        t.enableAutoSizing = true;
                    }
                    t.text = _key.Substring(3);
                }

                __instance.UE_Key.gameObject.SetActive(true);
                // false skips the original SetKey. Any exception below falls back to it.
                return false;
            }
            catch { return true; }
        }

        // --------------------------------------------------------- emote wheel

        /// <summary>True while the emote wheel is open.</summary>
        public static bool WheelOpen;

        /// <summary>True while the Emote button is held.</summary>
        private static bool _wheelHeld;

        /// <summary>Hand position when the button was pressed - the center of the wheel.</summary>
        private static Vector3 _wheelStart;

        /// <summary>True when the Emote button is on the left controller.</summary>
        private static bool _wheelLeftHand;

        /// <summary>Time the wheel button was let go.</summary>
        private static float _wheelReleasedAt = -10f;

        /// <summary>Emote wheels already cleaned (one check per instance).</summary>
        private static readonly HashSet<int> _wheelChecked = new HashSet<int>();

        // The game's controller emote menu. On release it asks for a selection
        // direction; this answers from the VR controllers.
        private static AccessTools.FieldRef<UIPrefab_GamepadEmote, bool> _didUnlock;
        /// <summary>
        /// Null when ResetIcons was not found, in which case the call is skipped.
        /// </summary>
        private static MethodInfo _resetIcons;

        /// <summary>
        /// Tracks the Emote button. It records the hand, the start position and
        /// the release time.
        /// </summary>
        public static void TrackWheel(bool held, bool pressed)
        {
            XrControllerInput c = MimesisInput.Controllers;

            Slot emote = Find(InputAction.Emote);
            // A missing Emote slot counts as the left hand. This is read on every call, so a
            // rebind takes effect at once.
            _wheelLeftHand = emote == null || IsLeftHand(emote.Cur);

            // The hand position is captured only on the press frame, and it becomes the wheel's
            // center.
            if (pressed && c != null)
                _wheelStart = _wheelLeftHand ? c.LeftPos : c.RightPos;
            // The release time is set only on the held-to-released edge.
            if (_wheelHeld && !held)
                _wheelReleasedAt = Time.unscaledTime;
            _wheelHeld = held;
        }

        /// <summary>
        /// Logs the wheel's graphics once per wheel. It hides those that use
        /// a shader other than the standard UI, sprite or TextMeshPro ones.
        /// </summary>
        private static void CleanWheel(UIPrefab_GamepadEmote w)
        {
            // HashSet.Add returns false for an instance ID already seen, so each wheel is logged
            // and cleaned once. Graphics hidden here stay hidden.
            if (!_wheelChecked.Add(w.GetInstanceID())) return;

            StringBuilder sb = new StringBuilder("[MimesisVR] Emote wheel graphics:");
            foreach (Graphic g in w.GetComponentsInChildren<Graphic>(true))
            {
                Material m = g.material;
                // A graphic with no material or shader shows "-" and is never hidden.
                string shader = m != null && m.shader != null ? m.shader.name : "-";
                RectTransform rt = g.rectTransform;
                bool hide = shader != "UI/Default" && !shader.Contains("TextMeshPro")
                    && shader != "Sprites/Default" && shader != "-";
                sb.Append(string.Format(" {0}[{1} {2} {3} {4:0}x{5:0}{6}]",
                    g.name, g.GetType().Name, shader, g.color, rt.rect.width, rt.rect.height, hide ? " HIDDEN" : ""));
                if (hide) g.enabled = false;
            }
            VRModCore.Log(sb.ToString());
        }

        /// <summary>Cleans the wheel, dims its background and keeps the cursor captured.</summary>
        public static void Emote_OnShow_Postfix(UIPrefab_GamepadEmote __instance)
        {
            if (!Vr) return;
            WheelOpen = true;

            try { CleanWheel(__instance); }
            catch (Exception e) { VRModCore.LogWarning($"[MimesisVR] Emote wheel clean: {e.Message}"); }

            try
            {
                foreach (Image img in __instance.GetComponentsInChildren<Image>(true))
                {
                    // Only images named "Bg" get the alpha. Their color is kept.
                    if (img.name != "Bg") continue;
                    Color wc = img.color;
                    wc.a = WheelBgAlpha;
                    img.color = wc;
                }
            }
            catch { }

            // OnShow unlocked the cursor. Undo that and keep the game capturing input.
            try
            {
                // This acts only when OnShow recorded that it unlocked the cursor.
                if (_didUnlock != null && _didUnlock(__instance))
                {
                    _didUnlock(__instance) = false;
                    // If Hub.s or its inputman property is missing, the method stops without
                    // restoring capture.
                    InputManager inputman = Hub.s != null
                        ? AccessTools.Property(typeof(Hub), "inputman")?.GetValue(Hub.s) as InputManager
                        : null;
                    if (inputman == null) return;
                    inputman.SetCapturing(true);
                }
            }
            catch (Exception e) { VRModCore.LogWarning($"[MimesisVR] Emote wheel: {e.Message}"); }
        }

        /// <summary>
        /// In VR the wheel always uses the controller context, without a gamepad.
        /// </summary>
        public static bool Emote_Context_Prefix(ref bool isKBM, ref Gamepad gamepad,
            ref bool __result)
        {
            if (!Vr) return true;

            isKBM = false;
            gamepad = null;
            // The context is valid only while Hub.s exists.
            __result = Hub.s != null;
            return false;
        }

        /// <summary>
        /// Gives the wheel its selection direction from the VR controllers.
        /// </summary>
        public static bool Emote_Direction_Prefix(UIPrefab_GamepadEmote __instance,
            ref Vector2 direction, ref float deadzone, ref bool __result)
        {
            if (!Vr) return true;

            // WheelOpen follows the wheel's active state on every direction query, so it goes
            // false once the wheel is hidden.
            WheelOpen = __instance.gameObject.activeInHierarchy;
            direction = WheelDirection();
            // Matches the 0.3 stick threshold in WheelDirection.
            deadzone = 0.3f;
            __result = true;
            return false;
        }

        /// <summary>
        /// The wheel direction. It is the other stick when that stick is
        /// pushed. Otherwise it is the emote hand's offset from where the
        /// button was pressed, scaled by <see cref="WheelReach"/>. It is zero
        /// while the button is up.
        /// </summary>
        public static Vector2 WheelDirection()
        {
            XrControllerInput c = MimesisInput.Controllers;
            if (c == null) return Vector2.zero;

            // The stick used is on the hand without the Emote button, which is the right stick
            // when Emote is on the left.
            Vector2 stick = _wheelLeftHand ? c.RightStick : c.LeftStick;
            // A pushed stick wins over hand motion, even while the button is up.
            if (stick.magnitude > 0.3f) return stick;
            if (!_wheelHeld) return Vector2.zero;

            Vector3 handNow = _wheelLeftHand ? c.LeftPos : c.RightPos;
            // Rotating by the inverse head rotation makes the offset's x and y follow the view's
            // right and up. With WheelReach 0.08, a 4 cm move right gives x 0.5 and an 8 cm move
            // gives 1.0. Longer moves go past 1, since the value is not clamped.
            Vector3 d = Quaternion.Inverse(MimesisInput.HeadLocalRot) * (handNow - _wheelStart);
            // The divisor never drops below 0.02, so a zero or negative WheelReach cannot divide
            // by zero.
            return new Vector2(d.x, d.y) / Mathf.Max(0.02f, WheelReach);
        }

        /// <summary>True when the held wheel reads this stick.</summary>
        public static bool WheelUsesStick(bool rightStick)
        {
            // An emote on the left hand reads the right stick, and an emote on the right hand
            // reads the left stick.
            return _wheelHeld && rightStick == _wheelLeftHand;
        }

        // ----------------------------------------------------- held emote pose

        /// <summary>The actor's emote player, or null.</summary>
        private static object EmotePlayerOf(ProtoActor a)
        {
            if (a == null) return null;
            // The field is looked up again on every call for as long as it has not been found.
            if (_emoteField == null)
                _emoteField = AccessTools.Field(typeof(ProtoActor), "emotePlayer");
            return _emoteField?.GetValue(a);
        }

        /// <summary>True while an emote plays on this actor.</summary>
        public static bool LocalEmote(ProtoActor a)
        {
            try
            {
                object ep = EmotePlayerOf(a);
                if (ep == null) return false;
                // The method is cached from the type of the first emote player seen.
                if (_isPlaying == null)
                    _isPlaying = AccessTools.Method(ep.GetType(), "IsEmotePlaying");
                // A missing method or any exception counts as not playing.
                return _isPlaying != null && (bool)_isPlaying.Invoke(ep, null);
            }
            catch { return false; }
        }

        /// <summary>Ends the emote on this actor.</summary>
        public static void StopLocalEmote(ProtoActor a)
        {
            try
            {
                object ep = EmotePlayerOf(a);
                if (ep == null) return;
                if (_stop == null)
                    _stop = AccessTools.Method(ep.GetType(), "StopEmote");
                _stop?.Invoke(ep, null);
                VRModCore.Log("[MimesisVR] Emote stopped by input.");
            }
            catch (Exception e) { VRModCore.LogWarning("[MimesisVR] Stop emote: " + e.Message); }
        }

        // ------------------------------------------------------ D3D11 check
        //
        // When the game is not on Direct3D 11, add force-d3d11 to the boot
        // config, or ask for the launch option if it is already there, and
        // show a notice.

        /// <summary>True when the game does not run on D3D11.</summary>
        public static bool D3D11Missing;

        /// <summary>How the D3D11 problem is handled: null, "boot.config fixed" or "launch option".</summary>
        public static string D3D11Note;

        public static void CheckD3D11()
        {
            try
            {
                GraphicsDeviceType api = SystemInfo.graphicsDeviceType;
                // On D3D11 both D3D11Missing and D3D11Note keep their defaults.
                if (api == GraphicsDeviceType.Direct3D11) return;
                D3D11Missing = true;

                // Under BepInEx the flag goes to the mod's own file in the config folder.
                // Otherwise it goes to boot.config in the game's data folder.
                string boot = MvrPaths.LoaderName == "BepInEx"
                    ? Path.Combine(MvrPaths.ConfigDir, "mimesisvr_boot.config")
                    : Path.Combine(Application.dataPath, "boot.config");
                // A missing file reads as empty, and AppendAllText then creates it.
                string text = File.Exists(boot) ? File.ReadAllText(boot) : "";

                // Any line starting with force-d3d11 counts, whatever its value. Case and leading
                // spaces are ignored.
                bool isForced = text.Split('\n').Any(l =>
                    l.Trim().StartsWith("force-d3d11", StringComparison.OrdinalIgnoreCase));

                if (!isForced)
                {
                    // A newline is added first so the key gets its own line, which turns "a=1"
                    // into "a=1\nforce-d3d11=1\n".
                    string add = (text.Length > 0 && !text.EndsWith("\n") ? "\n" : "") + "force-d3d11=1\n";
                    File.AppendAllText(boot, add);

                    D3D11Note = "boot.config fixed";
                    VRModCore.LogWarning(
                        $"[MimesisVR] The game runs on {api}; VR needs Direct3D 11. Added force-d3d11=1 to {boot} - restart the game.");
                }
                else
                {
                    // The flag is already present but the game still is not on D3D11, so the
                    // player is asked for the launch option instead.
                    D3D11Note = "launch option";
                    VRModCore.LogWarning(
                        $"[MimesisVR] The game runs on {api} although boot.config has force-d3d11. Add -force-d3d11 to the Steam launch options.");
                }

                GameObject notice = new GameObject("MimesisVR_D3D11Notice");
                // The notice survives scene loads until it removes itself.
                UnityEngine.Object.DontDestroyOnLoad(notice);
                notice.AddComponent<D3D11Notice>();
            }
            catch (Exception e) { VRModCore.LogWarning("[MimesisVR] D3D11 check: " + e.Message); }
        }

        // Cached reflection for the emote player.
        private static FieldInfo _emoteField;
        private static MethodInfo _isPlaying;
        private static MethodInfo _stop;
    }

    /// <summary>
    /// Two lines near the top of the screen for a minute while the game is not on Direct3D 11.
    /// </summary>
    internal class D3D11Notice : MonoBehaviour
    {
        private float _until;
        private GUIStyle _st;

        private void Start()
        {
            // 60 seconds of unscaled time, so a paused time scale does not stretch it.
            _until = Time.unscaledTime + 60f;
        }

        private void OnGUI()
        {
            if (Time.unscaledTime > _until)
            {
                Destroy(gameObject);
                return;
            }

            // GUI.skin can only be read inside OnGUI, so the style is built on the first call. A
            // 1080 pixel tall screen gives font 27, and a 600 pixel one gives 15, which is raised
            // to 18.
            if (_st == null)
                _st = new GUIStyle(GUI.skin.box)
                {
                    fontSize = Mathf.Max(18, Screen.height / 40),
                    wordWrap = true,
                    alignment = TextAnchor.MiddleCenter,
                };

            // Any note other than "boot.config fixed" shows the launch option text.
            string msg = MimesisBinds.D3D11Note == "boot.config fixed"
                ? "MIMESIS VR: VR needs Direct3D 11. The setting has been restored - please restart the game.\n" +
                  "MIMESIS VR: для VR нужен Direct3D 11. Настройка восстановлена - перезапусти игру."
                : "MIMESIS VR: VR needs Direct3D 11. Add -force-d3d11 to the game's Steam launch options.\n" +
                  "MIMESIS VR: для VR нужен Direct3D 11. Добавь -force-d3d11 в параметры запуска игры в Steam.";

            // On 1920x1080 the box is 1344x172.8, at x 288 and y 108, which centers it
            // horizontally at 10% from the top.
            float w = Screen.width * 0.7f, h = Screen.height * 0.16f;
            GUI.Box(new Rect((Screen.width - w) / 2f, Screen.height * 0.1f, w, h), msg, _st);
        }
    }
}
