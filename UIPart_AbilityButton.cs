/*
 * Shows one god ability, pagan ability, pagan event or artifact as an icon button with an upward
 * hover detail, coloured by whether the player holds it. Each Setup overload first runs
 * CancelListeners to drop the previous OnEffect subscription. The god and pagan overloads then
 * look up the live ability and subscribe Shake, so the icon animation replays when that ability
 * takes effect. OnDestroy runs the same unsubscribe, so a destroyed button is not left in an
 * ability's event list.
 */
using GameModules.DtAnim;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_AbilityButton : MonoBehaviour {

    public Toggle toggle;

    public Image iconImage;

    public DtAnimWrapper anim;

    public GameObject coolDownObj;

    public Image coolDownSlider;

    public TextMeshProUGUI coolDownText;

    public GameObject powerLackSign;

    public GameObject arrow;

    public GodAbility godAbility;

    public PaganAbility paganAbility;

    public UIPart_EventTrigger eventTrigger;

    /// <summary>
    /// Adds a UIPart_EventTrigger on first access when none was assigned in the inspector, so every
    /// Setup can attach details.
    /// </summary>
    public UIPart_EventTrigger EventTrigger {
        get {
            if (eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    /// <summary>
    /// Clears both references after unsubscribing. Setup calls this before rebinding, otherwise the
    /// old ability would keep replaying this button's animation.
    /// </summary>
    public void CancelListeners() {
        if (this.godAbility != null) {
            this.godAbility.OnEffect -= Shake;
            this.godAbility = null;
        }

        if (this.paganAbility != null) {
            this.paganAbility.OnEffect -= Shake;
            this.paganAbility = null;
        }
    }

    private void OnDestroy() {
        CancelListeners();
    }

    public void Setup(Config_GodAbility _godAbility) {
        CancelListeners();

        // Gives null when the player has no active instance of this config, which leaves the icon
        // gray and nothing subscribed.
        godAbility = PlayerControl.I.GetActiveGodAbility(_godAbility);
        if (godAbility != null) {
            godAbility.OnEffect += Shake;
        }

        iconImage.sprite = _godAbility.Icon;
        iconImage.color = godAbility != null ? Color.white : Color.gray; //激活了则显示

        EventTrigger.SetDetail(() => _godAbility.GetMainDetail(), () => _godAbility.GetSecDetails(), DetailDirection.Up);
    }

    public void Setup(PaganAbility _paganAbility) {
        CancelListeners();

        // The lookup uses both the config and the faith, so the same config with another faith can
        // resolve to a different instance or to none.
        paganAbility =
            PaganInvadeControl.I.GetActivePaganAbility(_paganAbility.config,
                _paganAbility.faith);
        if (paganAbility != null) {
            paganAbility.OnEffect += Shake;
        }

        iconImage.sprite = _paganAbility.config.icon;
        iconImage.color = paganAbility != null ? Color.white : Color.gray; //激活了则显示

        EventTrigger.SetDetail(() => _paganAbility.config.GetMainDetail(_paganAbility.faith),
            () => _paganAbility.config.GetSecDetails(), DetailDirection.Up);
    }

    /// <summary>
    /// Events have no live instance here, so the icon is always white and never shakes.
    /// </summary>
    public void Setup(PaganEvent _paganEvent) {
        CancelListeners();

        iconImage.sprite = _paganEvent.config.icon;
        iconImage.color = Color.white;

        EventTrigger.SetDetail(() => _paganEvent.config.GetMainDetail(_paganEvent.faith),
            () => _paganEvent.config.GetSecDetails(), DetailDirection.Up);
    }

    public void Setup(Config_Artifact _artifact) {
        CancelListeners();
        
        iconImage.sprite = _artifact.icon;

        bool isUnlock = Samsara.I.unlockArtifacts.Contains(_artifact);
        bool hold = PlayerControl.I.currentArtifacts.Exists(a => a.config == _artifact);
        // There are three states: not unlocked gives black, unlocked but not held gives gray, and
        // unlocked and held gives white.
        iconImage.color = isUnlock ? hold ? Color.white : Color.gray : Color.black;

        if (isUnlock) {
            EventTrigger.SetDetail(() => _artifact.GetMainDetail(), () => _artifact.GetSecDetails(), DetailDirection.Up);
        } else {
            // A locked artifact shows only the unlock hint text instead of its real details.
            EventTrigger.SetDetail(() => new Detail { description = Config_LocalizedText.I.uiArtifactUnlockWay.Text.Text });
        }
    }

    public void Shake() {
        // A god ability replays only while IsNaturalActive is true, while a pagan ability replays
        // on every effect.
        if (godAbility != null && godAbility.IsNaturalActive) {
            anim.Replay();
        }

        if (paganAbility != null) {
            anim.Replay();
        }
    }
}
