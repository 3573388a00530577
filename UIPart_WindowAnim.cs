/*
 * Opens and closes a window by tweening one ratio between 0 and 1 with DOTween. Each step calls
 * UpdateView, which works out the toggle's parent, visuals and position, the window height and the
 * frame width from that ratio. Each part moves over its own ratio sub-range, so these phases can
 * overlap or follow one another. Outside play mode the ratio jumps straight to its end value.
 */
using DG.Tweening;
using UnityEngine;

public class UIPart_WindowAnim : MonoBehaviour
{
    public RectTransform boxUp;

    public RectTransform toggle;
    public GameObject toggleIdleObj;
    public GameObject toggleClickObj;
    public RectTransform window;
    public RectTransform windowFrame;
    public float toggleInitalHeight;
    public float toggleOpenHeight;
    public float toggleIdleX;
    public float toggleClickX;
    public float windowInitalHeight;
    public float windowOpenHeight;
    public float windowInitalWidth;
    public float windowOpenWidth;
    public bool isOpen;
    public float duration = 0.4f;

    public float ratio;

    /// <summary>
    /// Each Vector2 is the (start, end) ratio span over which that part moves. Mathf.Lerp clamps,
    /// so the part holds its initial value before start and its open value after end.
    /// </summary>
    public Vector2 buttonDownRatio = new(0, .1f);
    public Vector2 windowHeightRatio = new(.1f, .6f);
    public Vector2 windowWidthRatio = new(0.6f, 1);

    void Awake()
    {
        // Window visibility starts out matching isOpen.
        window.gameObject.SetActive(isOpen);
    }

    public void SwitchStatus()
    {
        SetStatus(!isOpen);
    }

    public void SetStatus(bool _isOpen)
    {
        isOpen = _isOpen;
        if (Application.isPlaying)
        {
            if (_isOpen)
            {
                // The window is shown before it grows. On closing, it is hidden only in
                // OnComplete, after it has shrunk.
                window.gameObject.SetActive(_isOpen);
            }
            // Stops any running tween on this object, so a reversal continues from the current
            // ratio.
            gameObject.DOKill();
            DOTween.To(() => ratio, a =>
               {
                   ratio = a;
                   UpdateView();
               }
               , _isOpen ? 1 : 0, duration).SetEase(Ease.Linear)
                .SetTarget(gameObject)
                .OnComplete(() =>
               {
                   if (!_isOpen)
                   {
                       window.gameObject.SetActive(_isOpen);
                   }
               })
                ;
        }
        else
        {
            ratio = _isOpen ? 1 : 0;
            UpdateView();
        }
    }
    public void UpdateView()
    {
        // Past buttonDownRatio.y the toggle moves under windowFrame and shows its click look.
        toggle.SetParent(ratio > buttonDownRatio.y ? windowFrame : boxUp);
        toggleIdleObj.SetActive(ratio <= buttonDownRatio.y);
        toggleClickObj.SetActive(ratio > buttonDownRatio.y);
        toggle.anchoredPosition = new Vector2(ratio > buttonDownRatio.y ? toggleClickX : toggleIdleX,
            Mathf.Lerp(toggleInitalHeight, toggleOpenHeight, (ratio - buttonDownRatio.x) / (buttonDownRatio.y - buttonDownRatio.x)));
        // With windowHeightRatio (.1, .6), a ratio of .35 gives t = .5, which puts the height
        // halfway between initial and open.
        window.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            Mathf.Lerp(windowInitalHeight, windowOpenHeight, (ratio - windowHeightRatio.x) / (windowHeightRatio.y - windowHeightRatio.x)));
        windowFrame.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
            Mathf.Lerp(windowInitalWidth, windowOpenWidth, (ratio - windowWidthRatio.x) / (windowWidthRatio.y - windowWidthRatio.x)));
    }
}
