// Stand-in for UnityEngine.Mesh: its vertices and the box around them.
namespace UnityEngine
{
    public class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];

        public Bounds bounds
        {
            get
            {
                // Recomputed on every read and has no setter; Unity stores bounds and lets code
                // set them.
                if (m_Vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 min = m_Vertices[0], max = m_Vertices[0];
                foreach (Vector3 v in m_Vertices)
                {
                    min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                    max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }
}
