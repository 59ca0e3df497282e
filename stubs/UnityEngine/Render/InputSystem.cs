// Plain stand-in for Unity's Input System (devices, controls, event injection) and Unity.Collections.NativeArray: injection is a no-op.
using System;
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

    public abstract partial class InputControl<TValue> : InputControl where TValue : struct { }

    public partial class InputDevice : InputControl { }

    public partial class Gamepad : InputDevice { }

    public partial class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control();
    }

    public partial class Mouse : Pointer
    {
        // No mouse unless one is made current: the mod then skips its cursor injection.
        public static Mouse current { get; private set; }

        public ButtonControl leftButton { get; } = new ButtonControl();
        public DeltaControl scroll { get; } = new DeltaControl();
        public void WarpCursorPosition(Vector2 position) { }
    }

    public static partial class InputSystem
    {
        public static void QueueEvent(InputEventPtr eventPtr) { }
    }

    public static partial class InputControlExtensions
    {
        public static void WriteValueIntoEvent<TValue>(this InputControl<TValue> control, TValue value, InputEventPtr eventPtr) where TValue : struct { }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public partial class AxisControl : InputControl<float> { }
    public partial class ButtonControl : AxisControl { }
    public partial class Vector2Control : InputControl<Vector2> { }
    public partial class DeltaControl : Vector2Control { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum InputUpdateType { None = 0 }

    public struct InputEventPtr { }

    public static partial class InputState
    {
        public static void Change<TValue>(InputControl<TValue> control, TValue value, InputUpdateType updateType = InputUpdateType.None,
            InputEventPtr eventPtr = default) where TValue : struct { }
    }

    public partial struct StateEvent
    {
        public static NativeArray<byte> From(InputDevice device, out InputEventPtr eventPtr, Allocator allocator = Allocator.Temp)
        {
            eventPtr = default;
            return new NativeArray<byte>(0, allocator);
        }
    }
}
