/*
 * Drives one god card on the god selection screen. It shows the god's head sprite, wires hover
 * slides and sound, and lists the god's active abilities sorted by power cost. Each listed ability
 * gets an icon slot with a detail popup and a count slot. The count is derived from the passives
 * the player currently owns for that ability. Slots beyond the number of abilities are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_GodChoose : MonoBehaviour
{
    public Image render;
    
    public GameModules.SoundModule.SoundEffectConfig soundEnter, soundDown;

    public RectTransform rectTransform;

    public GameObject abilityInfoObj;

    public List<GameObject> abilityIcons;

    public List<GameObject> abilityCounts;

    public UIPart_EventTrigger eventTrigger;
    /// <summary>
    /// Creates the trigger component lazily when none is assigned.
    /// </summary>
    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            if (eventTrigger == null)
            {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    private Tween posTween;

    void Awake()
    {
        // Hover tweens move the first child, not this object.
        rectTransform = transform.GetChild(0).GetComponent<RectTransform>();
    }

    public void Setup(Config_God _god)
    {
        rectTransform.anchoredPosition = new Vector2(0, -6);

        // Subscribed with +=, so each Setup call adds another handler pair.
        EventTrigger.OnPointerEnter += _ =>
        {
            posTween?.Kill();
            posTween = rectTransform.DOAnchorPosY(4, 0.1f).SetEase(Ease.OutQuart);
            if (soundEnter != null) { SoundManager.Instance.PlaySoundEffect(soundEnter); }
        };
        EventTrigger.OnPointerExit += _ =>
        {
            posTween?.Kill();
            posTween = rectTransform.DOAnchorPosY(-6, 0.1f).SetEase(Ease.OutQuart);
        };

        render.sprite = _god.head;

        List<Config_GodAbility> activeGodAbilities = new List<Config_GodAbility>();
        // Keeps only the active abilities from this god's configs.
        foreach (var abi in ConfigTables.I.godAbilityDict[_god])
        {
            if (abi.IsActive)
            {
                activeGodAbilities.Add(abi);
            }
        }
        // Ascending power cost decides which slot each ability occupies.
        List<Config_GodAbility> abilities = activeGodAbilities.OrderBy(a => a.powerCost).ToList();

        abilityInfoObj.SetActive(abilities.Count > 0);
        // abilityCounts is indexed alongside abilityIcons, so it needs at least as many entries.
        for (int i = 0; i < abilityIcons.Count; i++)
        {
            GameObject abilityIcon = abilityIcons[i];
            GameObject abilityCount = abilityCounts[i];

            if (i < abilities.Count)
            {
                Config_GodAbility ability = abilities[i];

                abilityIcon.SetActive(true);
                // Expects child objects named IconImage and CountText, plus an event trigger on
                // the icon slot itself.
                abilityIcon.transform.Find("IconImage").GetComponent<Image>().sprite = ability.icon;
                abilityIcon.transform.GetComponent<UIPart_EventTrigger>().SetDetail(() => ability.GetMainDetail(), () => ability.GetSecDetails());

                abilityCount.SetActive(true);
                // Starts at -1 and adds level + 1 for each owned ability exclusive to this one.
                // For example, owning none shows -1, and owning passives at levels 1 and 2 gives
                // -1 + 2 + 3 = 4.
                int value = -1;
                foreach (GodAbility abi in PlayerControl.I.currentGodAbilities)
                {
                    if (abi.config.ExclusiveAbility == ability.BaseAbility)
                    {
                        value += (abi.config.Level + 1);
                    }
                }
                abilityCount.transform.Find("CountText").GetComponent<TextMeshProUGUI>().text = value.ToString();
            }
            else
            {
                abilityIcon.SetActive(false);
                abilityCount.SetActive(false);
            }
        }
    }
}
