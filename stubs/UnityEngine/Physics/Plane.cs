// Stand-in for UnityEngine.Plane: a normal and a distance from the origin, with ray casts against it.
namespace UnityEngine
{
    public struct Plane
    {
        Vector3 m_normal;
        float m_distance;

        public Plane(Vector3 _inNormal, Vector3 _inPoint)
        {
            m_normal = _inNormal.normalized;
            m_distance = -(m_normal.x * _inPoint.x + m_normal.y * _inPoint.y + m_normal.z * _inPoint.z);
        }

        public Vector3 normal => m_normal;

        /// <summary>
        /// True when the ray meets the plane in front of its origin; _enter is the distance along
        /// the ray (negative behind it, 0 when parallel).
        /// </summary>
        public bool Raycast(Ray _ray, out float _enter)
        {
            Vector3 d = _ray.direction, o = _ray.origin;
            float vdot = d.x * m_normal.x + d.y * m_normal.y + d.z * m_normal.z;
            float ndot = -(o.x * m_normal.x + o.y * m_normal.y + o.z * m_normal.z) - m_distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                _enter = 0f;
                return false;
            }
            _enter = ndot / vdot;
            return _enter > 0f;
        }
    }
}
