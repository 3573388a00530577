/*
 * Animates a button press: a linear 0-to-1 tween drives the kernel's height and a highlight flash
 * through configured progress windows, while disableObj tracks whether the button is interactable.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_ButtonAnim: MonoBehaviour
{
    public Button button;
    public RectTransform kernel;
    public int idleHeight;
    public int clickHeight = 2;
    public float duration = 0.2f;


    public Vector2 buttonDownRatio = new Vector2(0, 0.3f);
    public Vector2 buttonHighlightRatio = new Vector2(0.3f, 0.4f);
    public Vector2 buttonUpRatio = new Vector2(0.3f, 1);
    public GameObject highlight;
    public GameObject highlightObj;
    public GameObject disableObj;
    void Awake()
    {
        // Overrides any inspector-assigned button with this GameObject's own.
        button = GetComponent<Button>();
    }
    public void Click()
    {
        DOTween.Kill(gameObject);
        float ratio = 0;
        // With defaults, ratio 0.15 puts the kernel halfway from idleHeight to clickHeight; from
        // 0.3 to 1 it moves back to idleHeight.
        DOTween.To(() => ratio, a =>
        {
            ratio = a;
            if (ratio >= buttonDownRatio.x && ratio <= buttonDownRatio.y)
            {
                kernel.anchoredPosition = new Vector2(kernel.anchoredPosition.x, Mathf.Lerp(idleHeight, clickHeight, (ratio - buttonDownRatio.x) / (buttonDownRatio.y - buttonDownRatio.x)));
            }
            // With defaults the highlight shows only from 0.3 to 0.4.
            highlightObj.SetActive(ratio >= buttonHighlightRatio.x && ratio <= buttonHighlightRatio.y);
            if (ratio >= buttonUpRatio.x && ratio <= buttonUpRatio.y)
            {
                kernel.anchoredPosition = new Vector2(kernel.anchoredPosition.x, Mathf.Lerp(clickHeight, idleHeight, (ratio - buttonUpRatio.x) / (buttonUpRatio.y - buttonUpRatio.x)));
            }
        }, 1, duration).SetEase(Ease.Linear);

    }

    public void SetHighlight(bool _highlight)
    {
        highlight.SetActive(_highlight);
    }

    private void Update()
    {
        // Checked every frame, so it follows interactable changes from anywhere.
        disableObj.SetActive(!button.interactable);
    }
}
