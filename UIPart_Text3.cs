/*
 * Shows three texts in one row and hands callers its event trigger, adding one to the object on
 * first read when none is assigned.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Clickable row of three texts with hover details.
/// </summary>
public class UIPart_Text3 : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public TextMeshProUGUI text1;
    public TextMeshProUGUI text2;
    public TextMeshProUGUI text3;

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
    /// Each call overwrites all three texts, so callers pass every value even when only one
    /// changes.
    /// </summary>
    public void UpdateValue(string _text1, string _text2, string _text3)
    {
        text1.text = _text1;
        text2.text = _text2;
        text3.text = _text3;
    }
}
