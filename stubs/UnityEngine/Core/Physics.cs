// Stand-in for Unity's physics types; plain: no collision world, queries hit nothing, a CharacterController just moves.
namespace UnityEngine
{
    public enum CollisionFlags { None = 0 }
    public enum QueryTriggerInteraction { Ignore = 1 }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        // No shape: the closest point is the collider's own position.
        public Vector3 ClosestPoint(Vector3 position) => transform.position;
    }

    public partial class CharacterController : Collider
    {
        /// <summary>
        /// Moves by the full motion and reports no contact; Unity's CharacterController stops at
        /// colliders and returns the sides it touched.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            return CollisionFlags.None;
        }
    }

    public partial class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // hitInfo comes back default: null collider, zero distance.
            hitInfo = default;
            return false;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => 0;
    }

    public partial struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        // Unity's built-in layer names; user layers are unnamed here.
        public static string LayerToName(int layer)
        {
            switch (layer)
            {
                case 0: return "Default";
                case 1: return "TransparentFX";
                case 2: return "Ignore Raycast";
                case 4: return "Water";
                case 5: return "UI";
                default: return "";
            }
        }
    }
}
