/*
 * Animates a drawer panel by tweening the count factor with DOTween. SetStatus first kills any
 * tween targeted at this GameObject, then eases count toward the requested value over duration.
 * Each step lerps height and width and writes them to sizeDelta when isScale is set, or to
 * anchoredPosition otherwise. Only the axes enabled by activeHeight and activeWidth are changed.
 */
using DG.Tweening;
using UnityEngine;

public class UIPart_DrawerAnim : MonoBehaviour
{
    public RectTransform panel;
    public GameObject showObj;
    public GameObject hideObj;

    public float intialHeight;
    public float singleHeight;
    public bool activeHeight = true;

    public bool activeWidth;
    public float intialWidth;
    public float singleWidth;
    public bool isScale;

    public float duration = .4f;
    public float count;

    public void SetStatus(float _count)
    {
        DOTween.Kill(gameObject, false);
        DOTween.To(() => count, _a =>
            {
                count = _a;
                // Unclamped, so count 1.5 with intialHeight 0 and singleHeight 100 gives 150.
                var height = Mathf.LerpUnclamped(intialHeight, singleHeight, count);
                var width = Mathf.LerpUnclamped(intialWidth, singleWidth, count);
                if (isScale)
                    panel.sizeDelta = new Vector2(activeWidth ? width : panel.sizeDelta.x,
                        activeHeight ? height : panel.sizeDelta.y);
                else
                    panel.anchoredPosition = new Vector2(activeWidth ? width : panel.anchoredPosition.x,
                        activeHeight ? height : panel.anchoredPosition.y);

                // showObj is visible for any count above 0, hideObj only at exactly 0.
                if (showObj != null) showObj.SetActive(count > 0);
                if (hideObj != null) hideObj.SetActive(count == 0);
            }, _count, duration)
            .SetEase(Ease.InOutQuart)
            .SetTarget(gameObject);
    }
}
