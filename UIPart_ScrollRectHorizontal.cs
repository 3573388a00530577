using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags its content sideways only: the pointer's horizontal travel since the drag began moves the
/// content by the same amount. UIPart_EventTrigger passes on drags that start on its items.
/// </summary>
public class UIPart_ScrollRectHorizontal : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform content;
    public bool isDragging;

    private Vector2 beginContentPos;
    private Vector2 beginPointerPos;

    public void OnBeginDrag(PointerEventData _eventData)
    {
        isDragging = true;
        beginContentPos = content.anchoredPosition;
        beginPointerPos = _eventData.position;
    }

    public void OnDrag(PointerEventData _eventData)
    {
        if (!isDragging) return;
        content.anchoredPosition = new Vector2(beginContentPos.x + _eventData.position.x - beginPointerPos.x, beginContentPos.y);
    }

    public void OnEndDrag(PointerEventData _eventData)
    {
        OnDrag(_eventData);
        isDragging = false;
    }
}
