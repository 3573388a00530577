/*
 * Shows a tinted icon, a number and a colored background, plus an event trigger added on demand.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_IconAndCountWithBg : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public Image iconImage;
    public Image bgColor;
    public TextMeshProUGUI countText;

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
    /// Each call sets all four values: _color tints the icon and _bgColor colors the background.
    /// </summary>
    public void UpdateView(Sprite _icon, Color _color, int _count, Color _bgColor)
    {
        iconImage.sprite = _icon;
        iconImage.color = _color;
        countText.text = _count.ToString();
        bgColor.color = _bgColor;
    }
}
