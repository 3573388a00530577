/*
 * Shows a buff's icon and layer count, with a slider driven by its end ticker and hour duration.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_Buff : MonoBehaviour {

    public Image iconImage;

    public TextMeshProUGUI layerText;

    public Slider slider;

    public UIPart_EventTrigger eventTrigger;

    public UIPart_EventTrigger EventTrigger {
        get {
            if (eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    public void UpdateView(Buff _buff) {
        iconImage.sprite = _buff.config.icon;
        layerText.text = _buff.Layer.ToString();

        // The slider shows one minus the ticker's share of the duration: a ticker value of 3 with
        // a HourDuration of 12 gives 0.75.
        slider.value = 1 - _buff.endTicker.currentValue / _buff.HourDuration;
    }
}
