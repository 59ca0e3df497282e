using UnityEngine;

namespace UnityVRMod.Features.Util
{
    /// <summary>
    /// Represents a desired VR pose state for a game object or camera.
    /// </summary>
    public readonly struct PoseOverride
    {
        /// <summary>
        /// Immutable; both values are fixed at construction.
        /// </summary>
        public readonly Vector3 Position;
        public readonly Vector3 Rotation;

        public PoseOverride(Vector3 position, Vector3 rotation)
        {
            Position = position;
            Rotation = rotation;
        }
    }
}
