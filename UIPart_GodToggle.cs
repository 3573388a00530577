/*
 * Toggle that shows a god config's icon in one of three states (locked, unselected or selected),
 * each with its own sprite. A hover detail is offered only when the god is not locked, and a
 * missing config hides the icon and removes the detail.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPart_GodToggle : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public Toggle toggle;
    public Image iconImage;
    public Anim_Frame newTip;
    public Config_God config;

    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            if (!eventTrigger)
            {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    /// <summary>
    /// Resets the new-tip animation to its Idle clip every time the object becomes active.
    /// </summary>
    private void OnEnable()
    {
        newTip.PlayAnimation("Idle");
    }

    /// <summary>
    /// The state defaults to Unlock, so callers that omit it get the locked sprite and no detail.
    /// </summary>
    public void Setup(Config_God _config, State _state = State.Unlock)
    {
        config = _config;
        if (config)
        {
            switch (_state)
            {
                case State.Unlock:
                    iconImage.sprite = config.iconLock;
                    break;
                case State.Unselect:
                    iconImage.sprite = config.iconGray;
                    break;
                case State.Selected:
                    iconImage.sprite = config.iconNormal;
                    break;
            }

            iconImage.gameObject.SetActive(true);
            // Locked gods still show their icon but give no detail on hover.
            if (_state != State.Unlock)
            {
                EventTrigger.SetDetail(() => _config.GetMainDetail(), () => _config.GetSecDetails());
            }
            else
            {
                EventTrigger.CancelDetail();
            }
        }
        else
        {
            iconImage.gameObject.SetActive(false);
            EventTrigger.CancelDetail();
        }
    }

    /// <summary>
    /// Unlock is the locked state here: it maps to iconLock and cancels the detail.
    /// </summary>
    public enum State
    {
        Unlock = 0,
        Unselect = 1,
        Selected = 2
    }
}
