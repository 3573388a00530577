// Stand-in for UnityEngine.Collider2D: a 2D shape on an object that point queries can hit.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_all = new List<Collider2D>();

        [SerializeField] Vector2 m_Offset;

        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        protected Collider2D() { s_all.Add(this); }

        /// <summary>Whether the world point lies inside the shape.</summary>
        public bool OverlapPoint(Vector2 _point)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(_point.x, _point.y, transform.position.z));
            return ContainsLocal(new Vector2(local.x - offset.x, local.y - offset.y));
        }

        // _local is relative to the shape's centre, in the object's space.
        protected abstract bool ContainsLocal(Vector2 _local);
    }
}
