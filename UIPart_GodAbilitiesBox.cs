/*
 * Binds a god's abilities to the UIPart_AbilityButton children collected in Awake and refreshes
 * their state every frame. SetUp shows one button per ability, hides the extras and makes only
 * active abilities clickable. A click shows a tip while the level is loading; otherwise it starts
 * the ability if PlayerControl.I allows it. Update draws the god's power bar and, for each
 * ability, either its cooldown or its natural-ability state.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_GodAbilitiesBox: MonoBehaviour
{
    public Image godPowerFill;
    public TextMeshProUGUI godPowerText;

    public List<UIPart_AbilityButton> godAbilities;
    
    public Config_God god;

    public List<Config_GodAbility> abilities;

    private void Awake()
    {
        // Passing true includes inactive children, so buttons hidden by an earlier SetUp stay in
        // the list.
        godAbilities = GetComponentsInChildren<UIPart_AbilityButton>(true).ToList();
    }

    public void SetUp(Config_God _god, List<Config_GodAbility> _abilities, System.Action<string> _showTip, System.Action<Config_GodAbility> _startUseAbility)
    {
        god = _god;
        abilities = _abilities;
        // If there are more abilities than buttons, the extra abilities get no button.
        for (int i = 0; i < godAbilities.Count; i++)
        {
            var abilityObj = godAbilities[i];
            if (i < _abilities.Count)
            {
                var ability = _abilities[i];
                abilityObj.gameObject.SetActive(true);
                abilityObj.Setup(ability);
                if (ability.IsActive)
                {
                    abilityObj.toggle.interactable = true;
                    abilityObj.EventTrigger.OnPointerClick = _ =>
                    {
                        if (Level.I.IsLoading)
                        {
                            _showTip?.Invoke(Config_LocalizedText.I.levelLoadingCanNotUseAbilityTip.Text.Text);
                            return;
                        }

                        if (PlayerControl.I.CanUseAbility(ability))
                        {
                            _startUseAbility?.Invoke(ability);
                        }
                    };
                }
                else
                {
                    abilityObj.toggle.interactable = false;
                    abilityObj.EventTrigger.OnPointerClick = null;
                }
            }
            else
            {
                godAbilities[i].gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        // Does nothing until SetUp has set a god and PlayerControl.I has a power entry for it.
        if (god == null || !PlayerControl.I.godPowers.ContainsKey(god)) return;
        // Fill is current over max; e.g. 30.7 of 120 gives about 0.26 and the text "30/120", with
        // current floored and max shown as a whole number.
        godPowerFill.fillAmount = PlayerControl.I.godPowers[god] / PlayerControl.I.GetGodPowerMax(god);
        godPowerText.text = $"{Mathf.FloorToInt(PlayerControl.I.godPowers[god])}/{PlayerControl.I.GetGodPowerMax(god):0}";

        for (int i = 0; i < godAbilities.Count; i++)
        {
            var manaUI = godAbilities[i];
            if (i < abilities.Count)
            {
                var activeAbilities = PlayerControl.I.GetActiveGodAbility(abilities[i]);
                if (activeAbilities.config.isNaturalAbility)
                {
                    manaUI.coolDownObj.SetActive(false);
                    manaUI.coolDownSlider.fillAmount = 1;
                    manaUI.coolDownText.text = "";
                    // Natural abilities never show a cooldown; the power-lack sign shows whenever
                    // IsNaturalActive is false.
                    manaUI.powerLackSign.SetActive(!activeAbilities.IsNaturalActive);
                }
                else
                {
                    // The overlay shows while isCoolDown is false, with fill 1 − ticker/Cd; e.g.
                    // Cd 10 and ticker 4 give fill 0.6 and text "6".
                    manaUI.coolDownObj.SetActive(!activeAbilities.isCoolDown);
                    manaUI.coolDownSlider.fillAmount = activeAbilities.isCoolDown
                        ? 0
                        : 1 - (activeAbilities.coolDownTicker.currentValue / activeAbilities.config.Cd);
                    manaUI.coolDownText.text = Mathf.CeilToInt(activeAbilities.config.Cd - activeAbilities.coolDownTicker.currentValue).ToString();
                    // The sign appears only when the ability reports CanUse but PlayerControl.I
                    // still refuses it.
                    manaUI.powerLackSign.SetActive(activeAbilities.CanUse &&
                                                   !PlayerControl.I.CanUseAbility(activeAbilities.config));
                }
            }
        }
    }
}
