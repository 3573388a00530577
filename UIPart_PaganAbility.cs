/*
 * Shows one pagan ability as an icon with a counter badge. The badge stays in sync through the
 * ability's counter event, and hover details come from the ability's config.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_PaganAbility : MonoBehaviour {
    public Image iconImage;
    public GameObject layerObj;
    public TextMeshProUGUI layerText;
    public UIPart_EventTrigger eventTrigger;
    public PaganAbility paganAbility;
    public void Setup(PaganAbility _paganAbility) {
        // Unsubscribing from the previously shown ability stops its counter changes from updating
        // this badge.
        if(paganAbility != null) {
            paganAbility.OnCounterChange -= OnCounterChange;
        }
        paganAbility = _paganAbility;
        paganAbility.OnCounterChange += OnCounterChange;

        iconImage.sprite = _paganAbility.config.icon;

        // The lambdas read faith when the details are requested, not when Setup runs.
        eventTrigger.SetDetail(() => _paganAbility.config.GetMainDetail(_paganAbility.faith), () => _paganAbility.config.GetSecDetails());
        eventTrigger.OnPointerEnter += (PointerEventData _target) => {
            Level.I.CompleteGuide(GuideType.CheckPaganAbility);
        };
        // Called once directly so the badge reflects the current counter before any change event
        // fires.
        OnCounterChange();
    }

    void OnCounterChange() {
        layerObj.SetActive(paganAbility.Counter > 0);
        layerText.text = paganAbility.Counter.ToString();
    }

    void OnDestroy() {
        if(paganAbility != null) {
            paganAbility.OnCounterChange -= OnCounterChange;
        }
    }
}
