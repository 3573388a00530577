/*
 * Keeps this RectTransform sized to a target RectTransform every frame, in edit mode too. The
 * target's rect size plus offset is optionally clamped on each axis, then applied to both axes
 * with the current anchors.
 */
using UnityEngine;

/// <summary>
/// 布局跟随节点
/// </summary>
[ExecuteAlways]
public class Layout_Follow : MonoBehaviour
{
    public RectTransform targetRectTransform;
    public Vector2 offset;

    public bool limitMaxWidth;
    public float maxWidth;
    public bool limitMinWidth;
    public float minWidth;
    public bool limitMaxHeight;
    public float maxHeight;
    public bool limitMinHeight;
    public float minHeight;



    private RectTransform m_thisRectTransform;

    private void Awake()
    {
        m_thisRectTransform = GetComponent<RectTransform>();
    }

    public void Update()
    {
        // Max is applied before min, so when both are on and min exceeds max, min wins: target
        // width 100 plus offset 20 gives 120, max 110 cuts it to 110, and min 115 raises it to
        // 115.
        var finalSize = targetRectTransform.rect.size + offset;
        if(limitMaxWidth)
        {
            finalSize.x = Mathf.Min(finalSize.x, maxWidth);
        }
        if (limitMinWidth)
        {
            finalSize.x = Mathf.Max(finalSize.x, minWidth);
        }
        if (limitMaxHeight)
        {
            finalSize.y = Mathf.Min(finalSize.y, maxHeight);
        }
        if (limitMinHeight)
        {
            finalSize.y = Mathf.Max(finalSize.y, minHeight);
        }
        m_thisRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, finalSize.x);
        m_thisRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, finalSize.y);
    }
}
