/*
 * Displays one occupation entry as a portrait, a title and a highlight marker, all refreshed in
 * one UpdateView call.
 */
using GameModules.SoundModule;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_Occupation: MonoBehaviour {
    public Image man;
    public TextMeshProUGUI title;
    public GameObject highlight;
    public SoundEffectConfig soundEnter;
    public UIPart_EventTrigger eventTrigger;
    /// <summary>
    /// Returns the assigned trigger, or adds one to this object on first access if none is set and
    /// keeps it.
    /// </summary>
    public UIPart_EventTrigger EventTrigger {
        get {
            if(eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }
            return eventTrigger;
        }
    }
    public void UpdateView(Sprite _man, string _title, Color _imgColor, bool _isHighlight) {
        man.sprite = _man;
        man.color = _imgColor;
        title.text = _title;
        highlight.SetActive(_isHighlight);
    }
}
