/*
 * Grows the element to 1.3 times its size while the pointer is over it and shrinks it back on
 * exit, each over 0.3 seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIPart_OptionAnim : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RectTransform rectTransform;
    public Tween tween;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        // Killing the running tween first keeps the enter and exit animations from fighting.
        tween?.Kill();
        tween = rectTransform.DOScale(Vector3.one * 1.3f, 0.3f);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        tween?.Kill();
        tween = rectTransform.DOScale(Vector3.one, 0.3f);
    }
}
