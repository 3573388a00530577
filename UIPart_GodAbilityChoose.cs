/*
 * Drives one card shown when choosing a god ability. Setup fills the texts, icon, rarity and level
 * frame from a config and hooks pointer enter and exit to a short vertical slide of the card's
 * first child. A null config shows placeholder "none" texts with the level-1 frame. PlayClickAnim
 * fills the highlight from 0 to 1 and then calls the caller's callback.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选择神明能力时的UI控制脚本
/// </summary>
public class UIPart_GodAbilityChoose : MonoBehaviour
{
    public Image iconImage;

    public List<AbilityLevelDetails> levelFrames;

    public TextMeshProUGUI parentText;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI contentText;
    public TextMeshProUGUI rarityText;
    public Image highlight;

    public bool interactable;

    public GameModules.SoundModule.SoundEffectConfig soundEnter, soundDown;

    public RectTransform rectTransform;
    public UIPart_EventTrigger eventTrigger;
    /// <summary>
    /// Adds an event trigger component on first access when none is assigned, so callers can always
    /// subscribe.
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
    private Tween clickTween;

    void Awake()
    {
        // Animation targets the first child, replacing any inspector-assigned rectTransform; the
        // card therefore needs at least one child.
        rectTransform = transform.GetChild(0).GetComponent<RectTransform>();
    }

    public void Setup(Config_GodAbility _ability)
    {
        interactable = true;
        // -6 is the resting Y offset and 4 the hovered one; both tweens take 0.1 seconds.
        rectTransform.anchoredPosition = new Vector2(0, -6);

        // Handlers are added with +=, so each Setup call adds another enter and exit pair on the
        // same trigger.
        EventTrigger.OnPointerEnter += _ =>
        {
            // Killing the running tween first keeps the enter and exit slides from fighting over
            // the position.
            posTween?.Kill();
            posTween = rectTransform.DOAnchorPosY(4, 0.1f).SetEase(Ease.OutQuart);
            if (soundEnter != null) { SoundManager.Instance.PlaySoundEffect(soundEnter); }
        };
        EventTrigger.OnPointerExit += _ =>
        {
            posTween?.Kill();
            posTween = rectTransform.DOAnchorPosY(-6, 0.1f).SetEase(Ease.OutQuart);
        };
        highlight.fillAmount = 0;

        if (_ability != null)
        {
            Sprite icon = _ability.BaseAbility.icon;

            // Three cases: an active ability gets the main-ability label; a passive whose base the
            // player already owns gets the upgrade label; any other passive gets the strengthen
            // label. Both passive labels name the exclusive active ability.
            parentText.text = _ability.IsActive ? Config_LocalizedText.I.uiMainAbility.Text.Text
             : PlayerControl.I.currentGodAbilities.Exists(a => a.config.BaseAbility == _ability.BaseAbility) ? string.Format(Config_LocalizedText.I.uiGodAbilityStrengthenUpgrade.Text.Text, _ability.ExclusiveAbility.DisplayName.Text)
             : string.Format(Config_LocalizedText.I.uiGodAbilityStrengthen.Text.Text, _ability.ExclusiveAbility.DisplayName.Text);

            iconImage.gameObject.SetActive(icon != null);
            foreach (var item in levelFrames)
            {
                if (item.levelFrame == null)
                {
                    continue;
                }
                // Only frames whose level equals the ability's level stay visible; entries with no
                // frame object are skipped.
                item.levelFrame.SetActive(_ability.Level == item.level);
            }
            iconImage.sprite = icon;

            nameText.text = _ability.DisplayName.Text;
            nameText.color = _ability.Rarity == null ? Color.black : _ability.Rarity.color;
            descriptionText.text = _ability.UpgradeDescription.Text;
            contentText.text = _ability.UpgradeContent.Text;
            // Active abilities and abilities with no rarity show empty rarity text.
            rarityText.text = _ability.IsActive ? "" : _ability.Rarity == null ? "" : _ability.Rarity.DisplayName.Text;
            rarityText.color = _ability.Rarity == null ? Color.black : _ability.Rarity.color;
        }
        else
        {
            iconImage.gameObject.SetActive(false);
            foreach (var item in levelFrames)
            {
                if (item.levelFrame == null)
                {
                    continue;
                }
                // With no ability, the level-1 frame is shown as the default.
                item.levelFrame?.SetActive(1 == item.level);
            }

            nameText.text = Config_LocalizedText.I.none.Text.Text;
            descriptionText.text = Config_LocalizedText.I.none.Text.Text;
            contentText.text = Config_LocalizedText.I.none.Text.Text;


            parentText.text = "";
            rarityText.text = "";
        }
    }

    /// <summary>
    /// 播放点击动画
    /// </summary>
    /// <param name="_onEnd">动画结束时回调</param>
    public void PlayClickAnim(Action _onEnd)
    {
        clickTween?.Kill();
        highlight.fillAmount = 0;
        float value = 0;
        // Tweens a local float from 0 to 1 over 0.25 seconds and copies it into fillAmount on
        // every update; killing an earlier tween above also stops its end callback.
        clickTween = DOTween.To(() => value, (_) => { value = _; }, 1, 0.25f).OnUpdate(() =>
        {
            highlight.fillAmount = value;
        }).OnComplete(() => { _onEnd?.Invoke(); }).SetEase(Ease.OutQuart);
    }
}
