/*
 * Holds references to a tip's image, event trigger and text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPart_UnitTip : MonoBehaviour
{
    public Image image;
    public UIPart_EventTrigger eventTrigger;
    public TMPro.TextMeshProUGUI text;
}
