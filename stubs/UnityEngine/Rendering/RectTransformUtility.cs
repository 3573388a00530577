// Stand-in for UnityEngine.RectTransformUtility: maps points between screen and UI rectangles.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>With no camera (an overlay canvas) the world point's x, y are the screen point.</summary>
        public static Vector2 WorldToScreenPoint(Camera _cam, Vector3 _worldPoint)
        {
            if (_cam == null) return new Vector2(_worldPoint.x, _worldPoint.y);
            Vector3 p = _cam.WorldToScreenPoint(_worldPoint);
            return new Vector2(p.x, p.y);
        }

        /// <summary>Where the screen point meets the rectangle's plane, in its local space; false if it misses.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform _rect, Vector2 _screenPoint, Camera _cam, out Vector2 _localPoint)
        {
            _localPoint = Vector2.zero;
            Ray ray = _cam != null ? _cam.ScreenPointToRay(_screenPoint) : new Ray(new Vector3(_screenPoint.x, _screenPoint.y, -100f), Vector3.forward);
            Plane plane = new Plane(_rect.rotation * -Vector3.forward, _rect.position);
            if (!plane.Raycast(ray, out float distance)) return false;
            Vector3 local = _rect.InverseTransformPoint(ray.GetPoint(distance));
            _localPoint = new Vector2(local.x, local.y);
            return true;
        }

        /// <summary>The box around the child's rectangle in the root's local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(RectTransform _root, RectTransform _child)
        {
            Rect r = _child.rect;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 4; i++)
            {
                Vector3 corner = new Vector3(i < 2 ? r.x : r.x + r.width, i % 2 == 0 ? r.y : r.y + r.height, 0f);
                Vector3 p = _root.InverseTransformPoint(_child.TransformPoint(corner));
                min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
