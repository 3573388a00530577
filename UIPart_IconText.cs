/*
 * Holds an icon and a text field; its only logic is the event trigger getter, which adds the
 * component when none is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_IconText : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public Image iconImage;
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
}
