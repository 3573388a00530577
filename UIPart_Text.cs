/*
 * Shows one label and hands callers its event trigger, adding that component to the object on
 * first read when none is assigned.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Clickable label with hover details.
/// </summary>
public class UIPart_Text : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public TextMeshProUGUI text1;

    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            // Unity's object check also treats a destroyed trigger as missing, so it gets
            // replaced.
            if (!eventTrigger)
            {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    public void UpdateValue(string _text1)
    {
        text1.text = _text1;
    }
}
