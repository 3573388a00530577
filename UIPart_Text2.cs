using TMPro;
using UnityEngine;

/// <summary>
/// Clickable label and value row with hover details; disableObj marks the row as unavailable.
/// </summary>
public class UIPart_Text2 : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public TextMeshProUGUI text1;
    public TextMeshProUGUI text2;
    public GameObject disableObj;

    /// <summary>
    /// Adds an event trigger on first access if none was assigned.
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

    public void UpdateValue(string _text1, string _text2)
    {
        text1.text = _text1;
        text2.text = _text2;
    }
}
