using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Pans its content with drags in both directions and zooms it with the mouse wheel between
/// minScale and maxScale. UIPart_EventTrigger passes on drags that start on its items.
/// </summary>
public class UIPart_ScrollRectScale : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform content;
    public float scaleSpeed = 1f;
    public float minScale = 0.5f;
    public float maxScale = 2f;
    public bool isDragging;

    private Vector2 beginContentPos;
    private Vector2 beginPointerPos;

    private void Update()
    {
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");
        if (scrollInput != 0)
        {
            float scale = Mathf.Clamp(content.localScale.x + scrollInput * scaleSpeed, minScale, maxScale);
            content.localScale = new Vector3(scale, scale, 1);
        }
    }

    public void OnBeginDrag(PointerEventData _eventData)
    {
        isDragging = true;
        beginContentPos = content.anchoredPosition;
        beginPointerPos = _eventData.position;
    }

    public void OnDrag(PointerEventData _eventData)
    {
        if (!isDragging) return;
        content.anchoredPosition = beginContentPos + _eventData.position - beginPointerPos;
    }

    public void OnEndDrag(PointerEventData _eventData)
    {
        OnDrag(_eventData);
        isDragging = false;
    }
}
