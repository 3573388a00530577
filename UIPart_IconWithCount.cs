/*
 * Shows an icon with a number, plus an event trigger added on first access.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_IconWithCount : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public Image iconImage;
    public TextMeshProUGUI layerText;
    public GameObject redMask, greenMask;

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
    /// Sets only the sprite and the count text; redMask and greenMask are left unchanged.
    /// </summary>
    public void UpdateView(Sprite _icon, int _count)
    {
        iconImage.sprite = _icon;
        layerText.text = _count.ToString();
    }
}
