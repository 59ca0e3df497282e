// Stand-in for Unity's legacy Input and KeyCode; keys and mouse events come from the launcher's input script.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, A = 97, D = 100, E = 101,
        G = 103, R = 114, S = 115, T = 116, V = 118, W = 119, Insert = 277, Home = 278,
        End = 279, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287,
        F7 = 288, F8 = 289, F10 = 291, LeftShift = 304, Mouse0 = 323, Mouse1 = 324,
    }

    public static partial class Input
    {
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        // Stand-in only: the key reads as pressed (down and held) until the end of the next EngineLoop.Frame.
        public static void Press(KeyCode key) => s_down.Add(key);

        // Stand-in only: a mouse event for the next EngineLoop.Frame's OnGUI pass, sent before its repaint.
        public static void SendEvent(Event e) => Events.Add(e);
        internal static readonly List<Event> Events = new List<Event>();

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKey(KeyCode key) => s_down.Contains(key);

        internal static void EndFrame() { s_down.Clear(); Events.Clear(); }
    }
}
