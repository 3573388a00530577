// Stand-in for UnityEngine.CircleCollider2D: a circle collider.
namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }

        protected override bool ContainsLocal(Vector2 _local) => _local.x * _local.x + _local.y * _local.y <= radius * radius;
    }
}
