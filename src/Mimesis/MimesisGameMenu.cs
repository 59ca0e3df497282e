using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mimic.Actors;
using UnityVRMod.Core;
using InputAction = Mimic.InputSystem.InputAction;
using InputManager = Mimic.InputSystem.InputManager;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// The game's side of the actions MimesisInput feeds by number. The game has no name
    /// for them, so its InputManager gets a state for each, and they are turned into the
    /// game's own menu steps and slot switching: 10000-10003 step left/right/up/down
    /// through the open menu, 10006 (A) submits, 10007 (B) goes back, 10008 (the menu
    /// button) leaves the menus; in play 10004/10005 switch the inventory slot down/up.
    /// </summary>
    internal static class MimesisGameMenu
    {
        private const int First = 10000;
        private const int Last = 10008;

        private static int _logged;

        public static void Install(Harmony h)
        {
            try
            {
                // MimesisInput.Install made the ref to the game's states before calling this.
                MethodInfo update = AccessTools.Method(typeof(InputManager), "Update");
                // The prefix makes the states before MimesisInput's postfix ORs into them. This
                // postfix goes last, so it sees the presses of this frame.
                h.Patch(update,
                    prefix: new HarmonyMethod(typeof(MimesisGameMenu), nameof(Update_Prefix)),
                    postfix: new HarmonyMethod(typeof(MimesisGameMenu), nameof(Update_Postfix)) { priority = Priority.Last });
                VRModCore.Log("[MimesisVR] Menu navigation and slot switching patched (InputManager.Update).");
            }
            catch (Exception ex)
            {
                VRModCore.LogError("[MimesisVR] Menu navigation patch failed:", ex);
            }
        }

        private static void Update_Prefix(InputManager __instance)
        {
            try
            {
                Dictionary<InputAction, InputManager.ActionState> st = MimesisInput._statesRef(__instance);
                if (st == null) return;
                // The game reads no key for these, so nothing of its own clears them: each frame
                // starts them released.
                for (int i = First; i <= Last; i++)
                {
                    if (st.TryGetValue((InputAction)i, out InputManager.ActionState s))
                        s.isPressed = s.wasPressedThisFrame = s.wasRelesedThisFrame = false;
                    else
                        st[(InputAction)i] = new InputManager.ActionState();
                }
            }
            catch (Exception ex)
            {
                VRModCore.LogError("[MimesisVR] Menu states error:", ex);
            }
        }

        private static void Update_Postfix(InputManager __instance)
        {
            if (!MimesisInput.VrActive) return;
            try
            {
                Dictionary<InputAction, InputManager.ActionState> st = MimesisInput._statesRef(__instance);
                UIManager ui = Hub.s != null ? Hub.s.uiman : null;
                if (st == null || ui == null) return;

                UIMenuPanel menu = ui.OpenMenu;
                if (menu == null)
                {
                    // Slot switching only in play, for the local avatar. Turn stick down is the
                    // next slot, like the mouse wheel down.
                    ProtoActor me = MimesisInput.LocalActor;
                    if (me == null || !me.AmIAvatar()) return;
                    if (Pressed(st, 10004)) { me.SwitchSlot(1); Note("slot down"); }
                    else if (Pressed(st, 10005)) { me.SwitchSlot(-1); Note("slot up"); }
                    return;
                }

                if (Pressed(st, 10000)) { menu.Navigate(-1, 0); Note("menu left"); }
                else if (Pressed(st, 10001)) { menu.Navigate(1, 0); Note("menu right"); }
                else if (Pressed(st, 10002)) { menu.Navigate(0, 1); Note("menu up"); }
                else if (Pressed(st, 10003)) { menu.Navigate(0, -1); Note("menu down"); }

                if (Pressed(st, 10006)) { menu.Submit(); Note("menu submit"); }
                else if (Pressed(st, 10007)) { menu.Back(); Note("menu back"); }
                else if (Pressed(st, 10008))
                {
                    ui.CloseAll();
                    // The menu button also fed Pause. Its press is used up here, or the game would
                    // open the pause menu again in the same frame.
                    if (st.TryGetValue(InputAction.Pause, out InputManager.ActionState p) && p != null)
                    {
                        p.wasPressedThisFrame = false;
                    }
                    Note("menus closed by the menu button");
                }
            }
            catch (Exception ex)
            {
                VRModCore.LogError("[MimesisVR] Menu navigation error:", ex);
            }
        }

        // Only the prefix makes these states, so none is null.
        private static bool Pressed(Dictionary<InputAction, InputManager.ActionState> st, int action)
        {
            return st.TryGetValue((InputAction)action, out InputManager.ActionState s) && s.wasPressedThisFrame;
        }

        private static void Note(string what)
        {
            // Enough lines to follow a session without flooding the log.
            if (_logged >= 40) return;
            _logged++;
            VRModCore.Log("[MimesisVR] Game menu: " + what + ".");
        }
    }
}
