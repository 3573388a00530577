/*
 * Extends ContentSizeFitter so the fitted size on each axis can be capped and floored by optional
 * bounds. Unity's layout system calls SetLayoutHorizontal before SetLayoutVertical, so the
 * horizontal call clears the driven-property tracker and both calls then re-register the axis they
 * fit. Each pass reads the min or preferred size from LayoutUtility, applies the max cap and then
 * the min floor, and writes the result with the current anchors. A bound of zero or below,
 * including the default -1, switches that clamp off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentSizeFitterExp : ContentSizeFitter
{
    [SerializeField]
    private float m_MaxWidth = -1;
    public float maxWdith
    {
        get { return m_MaxWidth; }
        // Each setter calls SetDirty so the new bound takes effect in the next layout pass.
        set
        {
            m_MaxWidth = value;
            SetDirty();
        }
    }
    [SerializeField]
    private float m_MaxHeight = -1;
    public float maxHeight
    {
        get { return m_MaxHeight; }
        set
        {
            m_MaxHeight = value;
            SetDirty();
        }
    }
    [SerializeField]
    private float m_MinWidth = -1;
    public float minWdith
    {
        get { return m_MinWidth; }
        set
        {
            m_MinWidth = value;
            SetDirty();
        }
    }
    [SerializeField]
    private float m_MinHeight = -1;
    public float minHeight
    {
        get { return m_MinHeight; }
        set
        {
            m_MinHeight = value;
            SetDirty();
        }
    }

    [System.NonSerialized]
    private RectTransform m_Rect;
    
    /// <summary>
    /// Records which sizeDelta axes this component drives, so the inspector locks them. It is
    /// cleared on disable and at the start of each horizontal pass.
    /// </summary>
    private DrivenRectTransformTracker m_Tracker;

    
    private RectTransform rectTransform
    {
        get
        {
            if (m_Rect == null)
            {
                m_Rect = GetComponent<RectTransform>();
            }
            return m_Rect;
        }
    }

    protected override void OnDisable()
    {
        m_Tracker.Clear();
        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    }


    private void HandleSelfFittingAlongAxis(int axis)
    {
        FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
        if (fitting == FitMode.Unconstrained)
        {
            // Keep a reference to the tracked transform, but don't control its properties:
            m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
            return;
        }

        // Reading rectTransform here fills the m_Rect cache that the size queries below use
        // directly.
        m_Tracker.Add(this, rectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));
        float maxSize = axis == 0 ? m_MaxWidth : m_MaxHeight;
        float minSize = axis == 0 ? m_MinWidth : m_MinHeight;
        // Set size to min or preferred size
        if (fitting == FitMode.MinSize)
        {
            float size = LayoutUtility.GetMinSize(m_Rect, axis);
            if (maxSize > 0)
            {
                size = Mathf.Min(size, maxSize);
            }
            if (minSize > 0)
            {
                size = Mathf.Max(size, minSize);
            }
            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
        else
        {
            float size = LayoutUtility.GetPreferredSize(m_Rect, axis);
            if (maxSize > 0)
            {
                size = Mathf.Min(size, maxSize);
            }
            // The floor is applied after the cap, so min wins when the bounds cross: preferred
            // 500, max 300 and min 400 give 300, then 400.
            if (minSize > 0)
            {
                size = Mathf.Max(size, minSize);
            }

            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis,size);
        }
    }
    public override void SetLayoutHorizontal()
    {
        m_Tracker.Clear();
        HandleSelfFittingAlongAxis(0);
    }
    public override void SetLayoutVertical()
    {
        HandleSelfFittingAlongAxis(1);
    }
}
