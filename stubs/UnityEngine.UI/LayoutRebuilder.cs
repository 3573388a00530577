// Stand-in for UnityEngine.UI.LayoutRebuilder: runs the size fitters under a rect.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        // Nothing is drawn between frames here, so a marked rect is rebuilt at once.
        public static void MarkLayoutForRebuild(RectTransform rect) { ForceRebuildLayoutImmediate(rect); }

        // Widths are set before heights, as the engine does.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            var fitters = layoutRoot.GetComponentsInChildren<ContentSizeFitter>();
            foreach (var fitter in fitters)
            {
                if (fitter.isActiveAndEnabled) fitter.SetLayoutHorizontal();
            }
            foreach (var fitter in fitters)
            {
                if (fitter.isActiveAndEnabled) fitter.SetLayoutVertical();
            }
        }
    }
}
