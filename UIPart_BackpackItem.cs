/*
 * Shows one backpack entry through IBackpackItem, taking the icon and level frame from
 * DetailViewData and the hover detail from DetailConfig. The GodAbility and Artifact properties
 * cast the stored item and give null when it is the other kind. Setup overwrites backpackItem
 * without touching any subscription.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_BackpackItem : MonoBehaviour {

    public Toggle toggle;
    public Image iconImage;
    public List<SerializableKeyValue<int, GameObject>> levelFrames;
    public GameObject highlightSignObj;

    public GameObject selectSign;

    public GameModules.DtAnim.DtAnimWrapper iconAnim;
    
    public Image fill;

    public IBackpackItem backpackItem;

    public UIPart_EventTrigger eventTrigger;

    public UIPart_EventTrigger EventTrigger {
        get {
            if (eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    public GodAbility GodAbility => this.backpackItem as GodAbility;

    public Artifact Artifact => this.backpackItem as Artifact;

    public void Setup(IBackpackItem _backpackItem) {
        backpackItem = _backpackItem;

        iconImage.sprite = _backpackItem.DetailViewData.Icon;
        foreach (var levelFrame in levelFrames) {
            // Only frames whose key equals the item's level are active, so a level with no
            // matching entry shows no frame.
            levelFrame.value.SetActive(_backpackItem.DetailViewData.Level == levelFrame.key);
        }

        // Details are passed as delegates over the captured item rather than built here.
        EventTrigger.SetDetail(() => _backpackItem.DetailConfig.GetMainDetail(),
            () => _backpackItem.DetailConfig.GetSecDetails(), DetailDirection.Up);
    }

    public void SetHighlight(bool _highlight) {
        highlightSignObj.SetActive(_highlight);
    }
}
