// Stand-in for UniverseLib's InputManager; plain forward to the Unity stand-in's Input (keys from the launcher's script).
using UnityEngine;

namespace UniverseLib.Input
{
    public static class InputManager
    {
        public static bool GetKeyDown(KeyCode key) => global::UnityEngine.Input.GetKeyDown(key);
    }
}
