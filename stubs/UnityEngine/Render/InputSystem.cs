// Plain stand-in for Unity's Input System (one current mouse, its controls, state changes and queued state events,
// applied at the next frame's input update) and Unity.Collections.NativeArray.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2 }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] _items;

        public NativeArray(int length, Allocator allocator) { _items = new T[length]; }
        public void Dispose() => _items = null;
    }
}

namespace UnityEngine.InputSystem
{
    public abstract partial class InputControl { }

    public abstract partial class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue value;
        public TValue ReadValue() => value;
    }

    public partial class InputDevice : InputControl { }

    public partial class Gamepad : InputDevice { }

    public partial class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control();
    }

    public partial class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public DeltaControl scroll { get; } = new DeltaControl();
        /// <summary>
        /// In this stub the position is written into the control at once and no system cursor
        /// moves; in Unity the cursor is moved and the new position appears only after a later
        /// input update.
        /// </summary>
        public void WarpCursorPosition(Vector2 position) => LowLevel.InputState.Change(this.position, position);
    }

    public static partial class InputSystem
    {
        static readonly List<List<Action>> s_queue = new List<List<Action>>();

        public static void QueueEvent(InputEventPtr eventPtr) { if (eventPtr.writes != null) s_queue.Add(eventPtr.writes); }

        // Stand-in only: the input update at the start of each frame. Deltas start at zero, the queued
        // events' values land in their controls.
        internal static void Update()
        {
            Mouse m = Mouse.current;
            m.leftButton.atUpdate = m.leftButton.value;
            m.scroll.value = Vector2.zero;
            foreach (var e in s_queue) foreach (Action write in e) write();
            s_queue.Clear();
        }
    }

    public static partial class InputControlExtensions
    {
        public static void WriteValueIntoEvent<TValue>(this InputControl<TValue> control, TValue value, InputEventPtr eventPtr) where TValue : struct
            => eventPtr.writes?.Add(() => control.value = value);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public partial class AxisControl : InputControl<float> { }
    public partial class ButtonControl : AxisControl
    {
        internal float atUpdate;
        public bool isPressed => value >= 0.5f;
        public bool wasPressedThisFrame => isPressed && atUpdate < 0.5f;
    }
    public partial class Vector2Control : InputControl<Vector2> { }
    public partial class DeltaControl : Vector2Control { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum InputUpdateType { None = 0 }

    public struct InputEventPtr { internal List<Action> writes; }

    public static partial class InputState
    {
        public static void Change<TValue>(InputControl<TValue> control, TValue value, InputUpdateType updateType = InputUpdateType.None,
            InputEventPtr eventPtr = default) where TValue : struct => control.value = value;
    }

    public partial struct StateEvent
    {
        public static NativeArray<byte> From(InputDevice device, out InputEventPtr eventPtr, Allocator allocator = Allocator.Temp)
        {
            eventPtr = new InputEventPtr { writes = new List<Action>() };
            // In this stub the array has zero length and the event starts with an empty writes
            // list for WriteValueIntoEvent to fill; Unity returns a buffer holding a copy of the
            // device's current state.
            return new NativeArray<byte>(0, allocator);
        }
    }
}
