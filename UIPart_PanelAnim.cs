/*
 * Animates a panel between a closed and an open size by tweening a 0-to-1 ratio that interpolates
 * the width, the height or both. Opening shows showObj and hides hideObj at once. Closing swaps
 * them back only after the animation finishes.
 */
using DG.Tweening;
using UnityEngine;

public class UIPart_PanelAnim : MonoBehaviour {
    public RectTransform panel;
    public GameObject hideObj;
    public GameObject showObj;
    public bool activeWidth = true;
    public float closeWidth;
    public float openWidth;
    public bool activeHeight;
    public float closeHeight;
    public float openHeight;
    public float duration = 0.4f;
    public bool isOpen;
    /// <summary>
    /// 0 means fully closed and 1 fully open; for example closeWidth 100, openWidth 400 and ratio
    /// 0.5 give a width of 250.
    /// </summary>
    public float ratio;

    public Tween tween;

    void Start() {
        if(activeWidth) {
            panel.sizeDelta = new Vector2(Mathf.LerpUnclamped(closeWidth, openWidth, ratio), panel.sizeDelta.y);
        }
        if(activeHeight) {
            panel.sizeDelta = new Vector2(panel.sizeDelta.x, Mathf.LerpUnclamped(closeHeight, openHeight, ratio));
        }
    }

    public void SetStatus(bool _isOpen) {
        SetStatus(_isOpen, 0, null);
    }

    public void SetStatus(bool _isOpen, float _delay, System.Action _onComplete) {
        // Asking for the state already held does nothing, and in that case _onComplete is not
        // invoked.
        if(isOpen == _isOpen) {
            return;
        }

        if(tween != null) {
            // Completing the old tween rather than just stopping it runs its OnComplete, so a
            // reversal mid-animation first snaps to the previous target and then animates back.
            tween.Kill(true);
        }

        isOpen = _isOpen;

        if(_isOpen) {
            if(hideObj != null) {
                hideObj.SetActive(!_isOpen);
            }

            if(showObj != null) {
                showObj.SetActive(_isOpen);
            }
        }

        tween = DOTween.To(() => ratio, (float a) => {
            ratio = a;
            UpdateSize();
        }, (_isOpen ? 1 : 0), duration).SetDelay(_delay).OnComplete(() => {
            if(!_isOpen) {
                if(hideObj != null) {
                    hideObj.SetActive(!_isOpen);
                }

                if(showObj != null) {
                    showObj.SetActive(_isOpen);
                }

            }
            _onComplete?.Invoke();

            // Snaps to the exact end value after the eased tween so the size lands precisely on
            // the open or closed dimensions.
            ratio = (_isOpen ? 1 : 0);
            UpdateSize();
            tween = null;
        }).SetEase(Ease.InOutQuart);

    }

    void UpdateSize() {
        if(activeWidth) {
            panel.sizeDelta = new Vector2(Mathf.LerpUnclamped(closeWidth, openWidth, ratio), panel.sizeDelta.y);
        }
        if(activeHeight) {
            panel.sizeDelta = new Vector2(panel.sizeDelta.x, Mathf.LerpUnclamped(closeHeight, openHeight, ratio));
        }
    }
}
