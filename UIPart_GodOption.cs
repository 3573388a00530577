/*
 * Shows one god config as a head icon with a hover detail, or hides the icon and removes the
 * detail when it is given no config.
 */
using GameModules.SoundModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_GodOption : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public Button button;
    public Image iconImage;
    public Anim_Frame newTip;
    public Config_God config;

    public SoundEffectConfig soundCancel;
    public SoundEffectConfig soundOpenWindow;

    /// <summary>
    /// Adds a UIPart_EventTrigger to this object on first access when none is assigned, so Setup
    /// always has a component to call SetDetail or CancelDetail on.
    /// </summary>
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

    public void Setup(Config_God _config)
    {
        config = _config;
        if (config)
        {
            iconImage.gameObject.SetActive(true);
            iconImage.sprite = config.head;
            // The detail is passed as delegates, so _config's detail methods run when the
            // delegates are invoked, not during Setup.
            EventTrigger.SetDetail(() => _config.GetMainDetail(), () => _config.GetSecDetails());
        }
        else
        {
            iconImage.gameObject.SetActive(false);
            EventTrigger.CancelDetail();
        }
    }
}
