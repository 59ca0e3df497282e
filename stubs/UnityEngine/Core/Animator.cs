// Stand-in for Unity's Animator and Avatar; plain holders (no animation).
namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
        public bool isHuman => avatar != null && avatar.isHuman;
    }

    public sealed partial class Avatar : Object
    {
        // Settable in the stand-in (the game sets up its humanoid rig).
        public bool isHuman { get; set; }
    }
}

namespace UnityEngine.Animations
{
    // Present because a file imports the namespace.
    public enum Axis { }
}
