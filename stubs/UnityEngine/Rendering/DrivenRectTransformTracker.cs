// Stand-in for UnityEngine.DrivenRectTransformTracker / DrivenTransformProperties: records which rectangle values a component drives.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct DrivenRectTransformTracker
    {
        List<(Object driver, RectTransform rect, DrivenTransformProperties props)> m_tracked;

        public void Add(Object _driver, RectTransform _rectTransform, DrivenTransformProperties _drivenProperties)
        {
            (m_tracked ??= new List<(Object, RectTransform, DrivenTransformProperties)>()).Add((_driver, _rectTransform, _drivenProperties));
        }

        public void Clear() => m_tracked?.Clear();
    }

    [System.Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        SizeDeltaX = 1 << 12,
        SizeDeltaY = 1 << 13,
    }
}
