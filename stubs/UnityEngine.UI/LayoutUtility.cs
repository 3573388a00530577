// Stand-in for UnityEngine.UI.LayoutUtility: a rect's min and preferred size from its LayoutElements.
namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        // axis 0 is width, 1 is height; unset hints count as 0.
        public static float GetMinSize(RectTransform rect, int axis)
        {
            float size = 0;
            foreach (var element in rect.GetComponents<LayoutElement>())
            {
                if (element.isActiveAndEnabled) size = Mathf.Max(size, axis == 0 ? element.minWidth : element.minHeight);
            }
            return size;
        }

        // The preferred size is never below the min size.
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            float size = GetMinSize(rect, axis);
            foreach (var element in rect.GetComponents<LayoutElement>())
            {
                if (element.isActiveAndEnabled) size = Mathf.Max(size, axis == 0 ? element.preferredWidth : element.preferredHeight);
            }
            return size;
        }
    }
}
