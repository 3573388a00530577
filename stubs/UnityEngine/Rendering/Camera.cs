// Stand-in for UnityEngine.Camera: keeps its settings and maps points between world, viewport and screen from its transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_cameras = new List<Camera>();

        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;
        float m_aspect = -1f;

        public Camera() { s_cameras.Add(this); }

        /// <summary>The first enabled camera of an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                s_cameras.RemoveAll(c => c == null);
                return s_cameras.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }

        /// <summary>No render pass runs here, so the main camera stands for the one drawing.</summary>
        public static Camera current => main;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>Width over height of the screen unless set.</summary>
        public float aspect
        {
            get => m_aspect > 0f ? m_aspect : (float)pixelWidth / pixelHeight;
            set => m_aspect = value;
        }

        // Half extents of the view at distance 1 (perspective) or at any distance (orthographic).
        Vector2 HalfExtents(float _depth)
        {
            float h = orthographic ? orthographicSize : _depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        Vector3 ToLocal(Vector3 _world)
        {
            Quaternion r = transform.rotation;
            return new Quaternion(-r.x, -r.y, -r.z, r.w) * (_world - transform.position);
        }

        /// <summary>x, y in 0..1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 _position)
        {
            Vector3 local = ToLocal(_position);
            Vector2 half = HalfExtents(local.z);
            return new Vector3(0.5f + local.x / (2f * half.x), 0.5f + local.y / (2f * half.y), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 _position)
        {
            Vector3 v = WorldToViewportPoint(_position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 _position)
        {
            Vector2 half = HalfExtents(_position.z);
            Vector3 local = new Vector3((_position.x - 0.5f) * 2f * half.x, (_position.y - 0.5f) * 2f * half.y, _position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 _position)
        {
            return ViewportToWorldPoint(new Vector3(_position.x / pixelWidth, _position.y / pixelHeight, _position.z));
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 _position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(_position.x, _position.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(_position.x, _position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }
    }
}
