/*
 * Shows one supply in a slot. Setup stores the config, shows its icon and passes its details to
 * the hover trigger. A null config hides the icon and cancels the details.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPart_SupplyOption : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public Button button;
    public Image iconImage;
    public Config_Supply config;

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

    public void Setup(Config_Supply _config)
    {
        config = _config;
        if (config)
        {
            iconImage.gameObject.SetActive(true);
            iconImage.sprite = config.Icon;
            // The details are passed as functions, so they are built from the config only when the
            // trigger calls them.
            EventTrigger.SetDetail(() => _config.GetMainDetail(), () => _config.GetSecDetails());
        }
        else
        {
            iconImage.gameObject.SetActive(false);
            EventTrigger.CancelDetail();
        }
    }
}
