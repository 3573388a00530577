/*
 * A toggle that shows one supply. Setup keeps the config, shows its icon and gives its details to
 * the hover trigger, which is added to the object on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPart_SupplyToggle : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public Toggle toggle;
    public Image iconImage;
    public Anim_Frame newTip;
    public Config_Supply config;

    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            // Unity's null test also treats a destroyed component as missing, so a new trigger is
            // added when none is assigned or the assigned one is gone.
            if (!eventTrigger)
            {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    /// <summary>
    /// A null config hides the icon and cancels hover details.
    /// </summary>
    public void Setup(Config_Supply _config)
    {
        config = _config;
        if (config)
        {
            iconImage.gameObject.SetActive(true);
            iconImage.sprite = config.Icon;
            EventTrigger.SetDetail(() => _config.GetMainDetail(), () => _config.GetSecDetails());
        }
        else
        {
            iconImage.gameObject.SetActive(false);
            EventTrigger.CancelDetail();
        }
    }
}
