/*
 * Shows one god ability as an icon with a frame for its level and hover details. Optional add and
 * delete buttons report the ability to whatever handlers were set in OnAdd and OnDel. Button
 * availability is re-evaluated every frame against the player's current abilities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_PassiveSkill : MonoBehaviour {
    public Toggle toggle;
    public Image iconImage;
    public List<SerializableKeyValue<int, GameObject>> levelFrames;
    public GameObject highlightSignObj;
    public GameObject selectSign;
    public Button btnAdd;
    public Button btnDel;

    public Config_GodAbility GodAbility { get; set; }
    public Action<Config_GodAbility> OnAdd { get; set; }
    public Action<Config_GodAbility> OnDel { get; set; }

    public UIPart_EventTrigger eventTrigger;
    public UIPart_EventTrigger EventTrigger {
        get {
            if(eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }
            return eventTrigger;
        }
    }

    void Awake() {
        if(btnAdd != null) {
            // The listener reads GodAbility at click time, so it reports whatever Setup last
            // assigned.
            btnAdd.onClick.AddListener(() => {
                OnAdd?.Invoke(GodAbility);
            });
        }

        if(btnDel != null) {
            btnDel.onClick.AddListener(() => {
                OnDel?.Invoke(GodAbility);
            });
        }
    }

    public void Setup(Config_GodAbility _config, Vector2? _povit = null) {
        GodAbility = _config;
        iconImage.sprite = _config.Icon;

        // Only the frame whose key equals the ability's level stays active; if no key matches,
        // every frame is hidden.
        foreach(var item in levelFrames) {
            item.value.SetActive(_config.Level == item.key);
        }

        EventTrigger.SetDetail(() => _config.GetMainDetail(), () => _config.GetSecDetails());
    }

    public void SetHighlight(bool _highlight) {
        highlightSignObj.SetActive(_highlight);
    }

    void Update() {
        // Adding is enabled only while a next level exists, and deleting only while the player
        // holds an ability built from this config.
        if(btnAdd != null) {
            btnAdd.interactable = GodAbility.nextLevelAbility != null;
        }

        if(btnDel != null) {
            btnDel.interactable = PlayerControl.I.currentGodAbilities.Exists(a => a.config == GodAbility);
        }
    }
}
