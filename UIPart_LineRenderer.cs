/*
 * A UI Graphic that draws a polyline in its RectTransform's local space as one quad for each pair
 * of consecutive points. Points can be set directly, added with AddPoint, or converted from world
 * positions with SetPoints. Each change marks the vertices dirty, so Unity calls OnPopulateMesh to
 * rebuild the mesh. Joints are not filled in; neighbouring quads just overlap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class UIPart_LineRenderer : MaskableGraphic
{
    [Tooltip("线段的顶点（局部坐标）")]
    public List<Vector2> points = new List<Vector2>();

    [Tooltip("线条粗细")]
    public float lineThickness = 5f;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        // A line needs at least two points; otherwise the mesh stays empty after Clear.
        if (points == null || points.Count < 2)
            return;

        for (int i = 0; i < points.Count - 1; i++)
        {
            Vector2 start = points[i];
            Vector2 end = points[i + 1];

            Vector2 direction = (end - start).normalized;
            // The direction turned by 90 degrees and scaled to half the thickness; segment
            // (0,0)-(10,0) with thickness 5 gives normal (0,2.5), so the quad spans y from -2.5 to
            // 2.5.
            Vector2 normal = new Vector2(-direction.y, direction.x) * lineThickness / 2f;

            // Indices are taken from the current vertex count so each quad's triangles point at
            // its own four vertices.
            int currentVertCount = vh.currentVertCount;

            vh.AddVert(start - normal, color, Vector2.zero);
            vh.AddVert(start + normal, color, Vector2.zero);
            vh.AddVert(end + normal, color, Vector2.zero);
            vh.AddVert(end - normal, color, Vector2.zero);

            // Two triangles over corners 0-1-2 and 2-3-0 cover the quad.
            vh.AddTriangle(currentVertCount, currentVertCount + 1, currentVertCount + 2);
            vh.AddTriangle(currentVertCount + 2, currentVertCount + 3, currentVertCount);
        }
    }

    public void SetPoints(List<Vector3> worldPoints)
    {
        points.Clear();

        // 将世界坐标转换为局部坐标
        foreach (var worldPoint in worldPoints)
        {
            Vector2 localPoint;
            // Passing a null camera both ways treats the canvas as Screen Space - Overlay.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, RectTransformUtility.WorldToScreenPoint(null, worldPoint), null, out localPoint);
            points.Add(localPoint);
        }

        SetVerticesDirty();
    }

    public void AddPoint(Vector2 localPoint)
    {
        points.Add(localPoint);
        SetVerticesDirty();
    }
}
