// Stand-in for the game's input layer (Mimic.InputSystem): named actions, per-frame states read from the keyboard.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Mimic.InputSystem
{
    public enum InputAction
    {
        Fire, SecondaryFire, Interact, PushToTalk, Jump, DropItem, Status, Emote, ReloadOrOpenInventory, Sprint,
        TramSettings, MoveForward, MoveBackward, MoveLeft, MoveRight, Pause, Attack, ReverseTurn,
    }

    public partial class InputManager
    {
        public class ActionState
        {
            public bool isPressed;
            public bool wasPressedThisFrame;
            public bool wasRelesedThisFrame;
        }

        private readonly Dictionary<InputAction, ActionState> states = new Dictionary<InputAction, ActionState>();
        private readonly HashSet<InputAction> keyWasDown = new HashSet<InputAction>();
        private bool capturing;

        // Desktop keys of the actions.
        private static readonly Dictionary<InputAction, KeyCode> keys = new Dictionary<InputAction, KeyCode>
        {
            { InputAction.Fire, KeyCode.Mouse0 }, { InputAction.SecondaryFire, KeyCode.Mouse1 },
            { InputAction.Interact, KeyCode.E }, { InputAction.PushToTalk, KeyCode.V }, { InputAction.Jump, KeyCode.Space },
            { InputAction.DropItem, KeyCode.G }, { InputAction.Status, KeyCode.Tab }, { InputAction.Emote, KeyCode.T },
            { InputAction.ReloadOrOpenInventory, KeyCode.R }, { InputAction.Sprint, KeyCode.LeftShift },
            { InputAction.TramSettings, KeyCode.F1 }, { InputAction.MoveForward, KeyCode.W },
            { InputAction.MoveBackward, KeyCode.S }, { InputAction.MoveLeft, KeyCode.A },
            { InputAction.MoveRight, KeyCode.D }, { InputAction.Pause, KeyCode.Escape },
        };

        public InputManager()
        {
            foreach (InputAction a in Enum.GetValues(typeof(InputAction))) states[a] = new ActionState();
        }

        /// <summary>Reads the keyboard into every state; runs first in the frame.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            foreach (var kv in states)
            {
                bool down = keys.TryGetValue(kv.Key, out KeyCode k) && Input.GetKey(k);
                bool was = keyWasDown.Contains(kv.Key);
                kv.Value.isPressed = down;
                kv.Value.wasPressedThisFrame = down && !was;
                kv.Value.wasRelesedThisFrame = !down && was;
                if (down) keyWasDown.Add(kv.Key); else keyWasDown.Remove(kv.Key);
            }
        }

        public ActionState Get(InputAction a) => states.TryGetValue(a, out ActionState s) ? s : new ActionState();
        public bool Pressed(InputAction a) => Get(a).wasPressedThisFrame;
        public bool Released(InputAction a) => Get(a).wasRelesedThisFrame;
        public bool Held(InputAction a) => Get(a).isPressed;

        /// <summary>Text of the key an action is bound to, for the key icons.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetKeyBind(InputAction action, bool gamepad)
        {
            if (gamepad) return "Pad_" + action;
            return keys.TryGetValue(action, out KeyCode k) ? k.ToString() : "";
        }

        /// <summary>Captures (locks) or frees the mouse cursor.</summary>
        public void SetCapturing(bool on)
        {
            if (capturing == on) return;
            capturing = on;
            Cursor.lockState = on ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !on;
            GameStandIn.Level.Log("cursor " + (on ? "captured (Locked)" : "free (None)"));
        }
    }
}

namespace Mimic.Extensions
{
    // Present because a file imports the namespace.
    public static class TransformSearch { }
}
