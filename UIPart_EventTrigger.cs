/*
 * Relays Unity pointer and drag events to assignable callbacks. Drags are also forwarded to any
 * ScrollRect, UIPart_ScrollRectHorizontal or UIPart_ScrollRectScale found in parents, so a child
 * control does not block scrolling. Hover state is tracked so that disabling the object or
 * cancelling details still raises the exit callback. SetDetail replaces the enter and exit
 * callbacks with ones that stack and unstack a UI_Detail view following this RectTransform.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_EventTrigger : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler,
    IPointerDownHandler
{
    /// <summary>
    /// Plain delegate properties: assigning one replaces every earlier handler, while += appends.
    /// </summary>
    public System.Action<PointerEventData> OnPointerEnter { get; set; }
    public System.Action<PointerEventData> OnPointerExit { get; set; }
    public System.Action<PointerEventData> OnPointerDown { get; set; }

    public System.Action<PointerEventData> OnPointerClick { get; set; }

    public System.Action<PointerEventData> OnPointerDoubleClick { get; set; }

    public System.Action<PointerEventData> OnBeginDrag { get; set; }

    public System.Action<PointerEventData> OnDrag { get; set; }

    public System.Action<PointerEventData> OnEndDrag { get; set; }

    public bool isHover;

    public UnityEngine.UI.ScrollRect scrollRect;

    public UIPart_ScrollRectHorizontal scrollRectHorizontal;

    public UIPart_ScrollRectScale scrollRectScale;

    /// <summary>
    /// Looked up once here; GetComponentInParent also checks this GameObject, and parent changes
    /// made later are not picked up.
    /// </summary>
    private void Awake()
    {
        scrollRect = GetComponentInParent<ScrollRect>();
        scrollRectHorizontal = GetComponentInParent<UIPart_ScrollRectHorizontal>();
        scrollRectScale = GetComponentInParent<UIPart_ScrollRectScale>();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData _eventData)
    {
        isHover = true;
        OnPointerEnter?.Invoke(_eventData);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData _eventData)
    {
        isHover = false;
        OnPointerExit?.Invoke(_eventData);
    }

    /// <summary>
    /// If the object is disabled while hovered, this runs the exit path so hover-driven callbacks
    /// can close. The event data is null, so exit callbacks must tolerate null.
    /// </summary>
    private void OnDisable()
    {
        if (isHover)
            ((IPointerExitHandler)this).OnPointerExit(null);
    }

    private bool IsOverrideDrag => scrollRect != null || scrollRectHorizontal != null || scrollRectScale != null;

    void IPointerClickHandler.OnPointerClick(PointerEventData _eventData)
    {
        // Inside a scroll container, a click that ends a drag is swallowed so scrolling does not
        // also activate the item.
        if (IsOverrideDrag && _eventData.dragging)
            return;

        OnPointerClick?.Invoke(_eventData);
        // On a double click the plain click callback also runs first; the first click has already
        // raised it once.
        if (_eventData.clickCount == 2)
            OnPointerDoubleClick?.Invoke(_eventData);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData _eventData)
    {
        // This object's own drag callback runs before the event is passed on to each scroll
        // container.
        OnBeginDrag?.Invoke(_eventData);
        if (scrollRect != null)
            scrollRect.OnBeginDrag(_eventData);
        if (scrollRectHorizontal != null)
            scrollRectHorizontal.OnBeginDrag(_eventData);
        if (scrollRectScale != null)
            scrollRectScale.OnBeginDrag(_eventData);
    }

    void IDragHandler.OnDrag(PointerEventData _eventData)
    {
        OnDrag?.Invoke(_eventData);
        if (scrollRect != null)
            scrollRect.OnDrag(_eventData);
        if (scrollRectHorizontal != null)
            scrollRectHorizontal.OnDrag(_eventData);
        if (scrollRectScale != null)
            scrollRectScale.OnDrag(_eventData);
    }

    void IEndDragHandler.OnEndDrag(PointerEventData _eventData)
    {
        OnEndDrag?.Invoke(_eventData);
        if (scrollRect != null)
            scrollRect.OnEndDrag(_eventData);
        if (scrollRectHorizontal != null)
            scrollRectHorizontal.OnEndDrag(_eventData);
        if (scrollRectScale != null)
            scrollRectScale.OnEndDrag(_eventData);
    }

    public void SetDetail(Func<Detail> _getMainDetail = null, Func<List<Detail>> _getSecDetails = null,
        DetailDirection _dir = DetailDirection.Up, float _space = 2, Vector2? _offset = null,
        TextAlignmentOptions _mainDesTextAlignmentOptions = TextAlignmentOptions.Center)
    {
        // Replaces rather than appends the enter and exit callbacks; a null offset becomes
        // Vector2.zero.
        OnPointerEnter = _ => UIManager.Instance.StackView<UI_Detail>(new UIRequest_Detail()
        {
            GetMainDetails = _getMainDetail,
            GetSecDetails = _getSecDetails,
            Follow = transform as RectTransform,
            Space = _space,
            Dir = _dir,
            MainDesTextAlignmentOptions = _mainDesTextAlignmentOptions,
            Offset = _offset == null ? Vector2.zero : _offset.Value
        });
        OnPointerExit = _ => UIManager.Instance.UnstackView<UI_Detail>();
    }

    public void CancelDetail()
    {
        // The exit path runs while the callbacks are still set, so an open detail view is
        // unstacked before they are cleared.
        if (isHover)
            ((IPointerExitHandler)this).OnPointerExit(null);
        OnPointerEnter = null;
        OnPointerExit = null;
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        OnPointerDown?.Invoke(eventData);
    }
}
