/*
 * HUD bottom button with a normal look and a highlighted look. Highlighting swaps the icon and
 * starts its animation. On a change into that state it also plays a tip sound, once no scene is
 * loading.
 */
using GameModules.DtAnim;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIPart_HUDBottomBtn : MonoBehaviour
{
    public enum Status
    {
        Normal = 0,
        Highlight = 1,
        // Something new waits behind the button: shown highlighted.
        New = Highlight
    }

    public Sprite normalIcon;
    public Sprite highlightIcon;
    public Image icon;
    public Button button;
    public DtAnimWrapper anim;

    void Awake()
    {
        // The button starts in its normal look with the animation off; sprite swap shows the
        // highlight sprite while it is pressed.
        icon.sprite = normalIcon;
        button.transition = Selectable.Transition.SpriteSwap;
        button.spriteState = new SpriteState()
        {
            pressedSprite = highlightIcon
        };
        this.anim.enabled = false;
    }

    public Status CurState { get; set; }

    public void SetStatus(Status _status)
    {
        // CurState is checked before it is updated, so the sound plays only when entering
        // Highlight and not on repeated calls; New equals Highlight, so setting New counts too.
        if (this.CurState != _status && _status == Status.Highlight)
        {
            StartCoroutine(PlaySound());
        }

        CurState = _status;
        switch (_status)
        {
            case Status.Normal:
                icon.sprite = normalIcon;
                anim.enabled = false;
                break;
            case Status.Highlight:
                icon.sprite = highlightIcon;
                anim.enabled = true;
                break;
        }
    }

    IEnumerator PlaySound()
    {
        // Waits until scene loading ends before playing, and skips the sound if none is assigned.
        yield return new WaitUntil(() => !SceneLoader.I.IsLoading);
        if (Art_Level.I.uiJumpTip != null)
            SoundManager.Instance.PlaySoundEffect(Art_Level.I.uiJumpTip);
    }
}
