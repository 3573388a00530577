/*
 * Wraps child rects into horizontal rows no wider than maxWidth, and repeats this in every frame.
 * Refresh gathers every child of the row objects under this transform. It then walks them in order
 * and starts a new row when the next width would overflow. Rows are clones of the horizontalPart
 * template, made by GetLine and kept in horizontalParts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_VHLayout : MonoBehaviour
{
    public float maxWidth;
    public HorizontalLayoutGroup horizontalPart;
    public Transform Content => horizontalParts[0].transform;

    public List<RectTransform> children = new();
    public List<HorizontalLayoutGroup> horizontalParts = new();

    private void Awake()
    {
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    public void Refresh()
    {
        if (horizontalParts.Count == 0)
        {
            horizontalParts.Add(Instantiate(horizontalPart, transform));
            horizontalPart.transform.SetAsLastSibling();
        }
        children.Clear();
        {
            for (var j = transform.childCount - 1; j >= 0; j--)
            {
                var horizontalLayout = transform.GetChild(j);
                for (var i = 0; i < horizontalLayout.childCount; i++)
                {
                    children.Add(horizontalLayout.GetChild(i).GetComponent<RectTransform>());
                }
            }
        }
        int horiIndex = 0;
        int num = 0;
        float f = 0f;

        for (int i = 0; i < children.Count; i++)
        {
            var child = children[i];
            // Spacing counts once per child already on the line. With maxWidth 100, spacing 10 and
            // widths of 40, the second child fits (40+40+10=90), but a third does not
            // (80+40+20=140).
            if (f + child.sizeDelta.x + GetLine(horiIndex).spacing * num > maxWidth)
            {
                horiIndex++;
                num = 0;
                f = 0;
            }
            num++;
            f += child.sizeDelta.x;
            child.SetParent(GetLine(horiIndex).transform);
        }
    }

    public HorizontalLayoutGroup GetLine(int _lineIndex)
    {
        // Rows are created only when first needed and stay in the list for reuse.
        if (_lineIndex >= horizontalParts.Count)
        {
            var newLine = Instantiate(horizontalPart, transform);
            newLine.transform.SetAsFirstSibling();
            horizontalParts.Add(newLine);
        }
        return horizontalParts[_lineIndex];
    }
}
