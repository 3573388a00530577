// Stand-in for UnityEngine.Physics2D: point queries against the enabled 2D colliders of active objects.
namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>The first live, enabled collider on an active object that contains the point, else null.</summary>
        public static Collider2D OverlapPoint(Vector2 _point)
        {
            Collider2D.s_all.RemoveAll(c => c == null);
            return Collider2D.s_all.Find(c => c.enabled && c.gameObject.activeInHierarchy && c.OverlapPoint(_point));
        }
    }
}
