// Stand-in for UnityEngine.Events.UnityAction; a plain delegate.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
