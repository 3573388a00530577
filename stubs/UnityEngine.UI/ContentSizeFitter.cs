// Stand-in for UnityEngine.UI.ContentSizeFitter: sizes its rect to the min or preferred size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
        /// <summary>
        /// Unity's FitMode also has PreferredSize, so here only a cast value reaches the
        /// preferred-size branch of Fit.
        /// </summary>
        public enum FitMode { Unconstrained, MinSize }

        [SerializeField] private FitMode m_HorizontalFit;
        [SerializeField] private FitMode m_VerticalFit;

        public FitMode horizontalFit { get => m_HorizontalFit; set { m_HorizontalFit = value; SetDirty(); } }
        public FitMode verticalFit { get => m_VerticalFit; set { m_VerticalFit = value; SetDirty(); } }

        public virtual void SetLayoutHorizontal() { Fit(0, m_HorizontalFit); }

        public virtual void SetLayoutVertical() { Fit(1, m_VerticalFit); }

        private void Fit(int axis, FitMode fit)
        {
            if (fit == FitMode.Unconstrained) return;
            var rect = (RectTransform)transform;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);
        }
    }
}
