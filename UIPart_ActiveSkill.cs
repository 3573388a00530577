/*
 * Shows a god ability config as an icon, white when the player already has it and gray otherwise,
 * with an upward hover detail and a switchable highlight. GodAbility keeps the config so callers
 * can tell which ability this slot shows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_ActiveSkill : MonoBehaviour {

    public Toggle toggle;
    public Image iconImage;
    public GameObject highlightSignObj;
    public UIPart_EventTrigger eventTrigger;

    public Config_GodAbility GodAbility { get; set; }

    /// <summary>
    /// Adds a UIPart_EventTrigger on first use when none is assigned.
    /// </summary>
    public UIPart_EventTrigger EventTrigger {
        get {
            if (eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }


    public void Setup(Config_GodAbility _config) {
        GodAbility = _config;

        iconImage.sprite = _config.Icon;
        iconImage.color = PlayerControl.I.ExistsGodAbility(GodAbility) ? Color.white : Color.gray;

        EventTrigger.SetDetail(() => _config.GetMainDetail(), () => _config.GetSecDetails(), DetailDirection.Up);
    }

    public void SetHighlight(bool _highlight) {
        highlightSignObj.SetActive(_highlight);
    }
}
