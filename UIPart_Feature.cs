/*
 * Shows a feature's configured icon. The EventTrigger property adds a UIPart_EventTrigger on first
 * read if none is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_Feature : MonoBehaviour
{
    public Image iconImage;

    public UIPart_EventTrigger eventTrigger;

    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            if (eventTrigger == null) eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            return eventTrigger;
        }
    }


    public void UpdateView(Feature _feature)
    {
        iconImage.sprite = _feature.config.icon;
    }
}
