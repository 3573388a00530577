// Stand-in for UnityEngine.EventSystems.RaycastResult: the object a pointer is over.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
