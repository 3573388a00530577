/*
 * Fills one detail card (icon, level frames, name, description, rarity and a parent line) from a
 * god ability, an artifact or a supply. A null argument shows the localized "none" text instead. A
 * hover highlight is toggled by pointer handlers added in Awake, and each Setup turns it off
 * again. The supply overload defers to the ability overload when the supply holds exactly one
 * effect that activates a god ability.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_DetailView : MonoBehaviour
{
    public Image iconImage;
    public List<AbilityLevelDetails> levelFrames;
    public TextMeshProUGUI parentText;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI rarityText;
    public GameObject highlight;
    public Color normalTextColor;
    public RectTransform rectTransform;
    
    public UIPart_EventTrigger eventTrigger;

    /// <summary>
    /// Adds a UIPart_EventTrigger the first time it is read if none was assigned, so Awake's
    /// subscriptions always have a target.
    /// </summary>
    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            if (eventTrigger == null) eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            return eventTrigger;
        }
    }


    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Added with +=, so handlers already on the trigger are kept alongside the highlight
        // toggles.
        EventTrigger.OnPointerEnter += _ =>
        {
            if (highlight != null) highlight.gameObject.SetActive(true);
        };
        EventTrigger.OnPointerExit += _ =>
        {
            if (highlight != null) highlight.gameObject.SetActive(false);
        };
    }

    public void Setup(Config_GodAbility _ability)
    {
        if (highlight != null) highlight.gameObject.SetActive(false);

        if (_ability != null)
        {
            var sprite = _ability.BaseAbility.icon;
            // The icon object stays hidden when the ability has no sprite, even though the sprite
            // is still assigned.
            iconImage.gameObject.SetActive(sprite != null);
            foreach (var levelFrame in levelFrames)
            {
                // Only the frame whose level equals the ability's level is shown; e.g. Level 2
                // shows just the level-2 frame, and if no frame matches all are hidden.
                levelFrame.levelFrame.SetActive(_ability.Level == levelFrame.level);
            }

            iconImage.sprite = sprite;
            nameText.text = _ability.DisplayName.Text;
            // Rarity colour when a rarity exists, otherwise normalTextColor; the rarity label
            // below follows the same rule with an empty string.
            nameText.color = _ability.Rarity == null ? normalTextColor : _ability.Rarity.color;
            descriptionText.text = $"{_ability.Description}";
            // Active abilities leave the parent line empty. Others fill the localized strengthen
            // format with their ExclusiveAbility's display name.
            parentText.text = _ability.IsActive ? ""
                : string.Format(Config_LocalizedText.I.uiGodAbilityStrengthen.Text.Text,
                    _ability.ExclusiveAbility.DisplayName.Text);
            rarityText.text = _ability.Rarity == null ? "" : _ability.Rarity.DisplayName.Text;
            rarityText.color = _ability.Rarity == null ? normalTextColor : _ability.Rarity.color;
        }
        else
        {
            iconImage.gameObject.SetActive(false);
            foreach (var levelFrame in levelFrames)
            {
                // For an empty card only the frame tagged level 0 stays visible.
                levelFrame.levelFrame.SetActive(levelFrame.level == 0);
            }

            nameText.text = Config_LocalizedText.I.none.Text.Text;
            nameText.color = normalTextColor;
            descriptionText.text = Config_LocalizedText.I.none.Text.Text;
            parentText.text = "";
            rarityText.text = "";
            rarityText.color = normalTextColor;
        }
    }

    public void Setup(Config_Artifact _artifact)
    {
        if (highlight != null) highlight.gameObject.SetActive(false);

        if (_artifact != null)
        {
            var sprite = _artifact.icon;
            iconImage.gameObject.SetActive(sprite != null);

            iconImage.sprite = sprite;
            nameText.text = _artifact.DisplayName.Text;
            // Artifacts without a rarity fall back to Color.black for name and rarity text.
            nameText.color = _artifact.raity == null ? Color.black : _artifact.raity.color;
            descriptionText.text = $"{_artifact.Description}";
            parentText.text = "";
            rarityText.text = _artifact.raity == null ? "" : _artifact.raity.DisplayName.Text;
            rarityText.color = _artifact.raity == null ? Color.black : _artifact.raity.color;
        }
        else
        {
            iconImage.gameObject.SetActive(false);
            foreach (var levelFrame in levelFrames)
            {
                levelFrame.levelFrame.SetActive(levelFrame.level == 0);
            }

            nameText.text = Config_LocalizedText.I.none.Text.Text;
            descriptionText.text = Config_LocalizedText.I.none.Text.Text;
            parentText.text = "";
            rarityText.text = "";
        }
    }

    public void Setup(Config_Supply _supply)
    {
        if (highlight != null) highlight.gameObject.SetActive(false);

        if (_supply != null)
        {
            // Exactly one entry, and that entry activates a god ability: the card shows that
            // ability instead of the supply.
            if (_supply.entryPackages.Entries.entries.Count == 1 &&
                _supply.entryPackages.Entries.entries[0].Type == SupplyEffectType.ActiveGodAbility)
            {
                // Returns so the supply's own icon, frames and texts do not overwrite the ability
                // display.
                Setup(_supply.entryPackages.Entries.entries[0].parameters[0].GodAbility);
                return;
            }

            var sprite = _supply.Icon;
            iconImage.gameObject.SetActive(sprite != null);

            foreach (var levelFrame in levelFrames)
            {
                levelFrame.levelFrame.SetActive(_supply.Level == levelFrame.level);
            }

            iconImage.sprite = sprite;
            nameText.text = _supply.DisplayName.Text;
            // Supplies have no rarity, so name and rarity colours are fixed to white.
            nameText.color = Color.white;
            descriptionText.text = $"{_supply.Description}";
            parentText.text = "";
            rarityText.text = "";
            rarityText.color = Color.white;
        }
        else
        {
            iconImage.gameObject.SetActive(false);
            foreach (var levelFrame in levelFrames)
            {
                levelFrame.levelFrame.SetActive(levelFrame.level == 0);
            }

            nameText.text = Config_LocalizedText.I.none.Text.Text;
            descriptionText.text = Config_LocalizedText.I.none.Text.Text;
            parentText.text = "";
            rarityText.text = "";
        }
    }
}
