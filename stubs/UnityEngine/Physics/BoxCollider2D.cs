// Stand-in for UnityEngine.BoxCollider2D: a rectangle collider.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size { get => m_Size; set => m_Size = value; }

        protected override bool ContainsLocal(Vector2 _local) => Mathf.Abs(_local.x) <= size.x * 0.5f && Mathf.Abs(_local.y) <= size.y * 0.5f;
    }
}
