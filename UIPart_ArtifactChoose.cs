/*
 * Draws one card in an artifact choice. Setup fills the name, description and rarity and shows the
 * frame matching the rarity score. It also hooks hover handlers that slide the inner card to y 4
 * and back to y -6 over 0.1 seconds. PlayClickAnim fills the highlight from 0 to 1 over 0.25
 * seconds, then calls the given callback. A null artifact shows the localized none text with the
 * level 1 frame and no icon.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GameModules.SoundModule;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_ArtifactChoose : MonoBehaviour {

    public Image iconImage;

    public List<AbilityLevelDetails> levelFrames;

    public TextMeshProUGUI nameText;

    public TextMeshProUGUI descriptionText;

    public TextMeshProUGUI rarityText;

    public Image highlight;

    public SoundEffectConfig soundEnter;

    public SoundEffectConfig soundDown;

    public bool interactable;

    public RectTransform rectTransform;

    public UIPart_EventTrigger eventTrigger;

    public UIPart_EventTrigger EventTrigger {
        get {
            if (eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    private Tween posTween;

    private void Awake() {
        // Awake must run before Setup, which positions this first child. Moving the child rather
        // than this object keeps the card's layout slot fixed while its content slides.
        rectTransform = this.transform.GetChild(0).GetComponent<RectTransform>();
    }

    public void Setup(Config_Artifact _artifact) {
        interactable = true;

        //位置重置
        rectTransform.anchoredPosition = new Vector2(0, -6);

        // Each handler kills the running position tween first, so a quick enter and exit do not
        // fight over the same anchor.
        EventTrigger.OnPointerEnter += _ => {
            if (posTween != null) {
                posTween.Kill();
            }

            posTween = rectTransform.DOAnchorPosY(4, 0.1f)
                .SetEase(Ease.OutQuart);

            //音效
            if (soundEnter != null) {
                SoundManager.Instance.PlaySoundEffect(soundEnter);
            }
        };
        EventTrigger.OnPointerExit += _ => {
            if (posTween != null) {
                posTween.Kill();
            }

            posTween = rectTransform.DOAnchorPosY(-6, 0.1f).SetEase(Ease.OutQuart);
        };

        // Clears any fill left by an earlier click animation.
        highlight.fillAmount = 0;

        if (_artifact != null) {
            Sprite currentIcon = _artifact.icon;
            iconImage.gameObject.SetActive(currentIcon != null);
            foreach (var levelFrame in levelFrames) {
                if (levelFrame.levelFrame != null) {
                    // Only the frame whose level equals the rarity score is shown; with no rarity
                    // every frame is hidden.
                    levelFrame.levelFrame.SetActive(_artifact.raity != null && _artifact.raity.score == levelFrame.level);
                }
            }

            iconImage.sprite = currentIcon;
            nameText.text = _artifact.DisplayName.Text;
            // A missing rarity falls back to black text and an empty rarity label.
            nameText.color = _artifact.raity == null ? Color.black : _artifact.raity.color;
            descriptionText.text = _artifact.Description.Text;
            rarityText.text = _artifact.raity == null ? "" : _artifact.raity.DisplayName.Text;
            rarityText.color = _artifact.raity == null ? Color.black : _artifact.raity.color;
        } else {
            iconImage.gameObject.SetActive(false);
            foreach (var levelFrame in levelFrames) {
                if (levelFrame.levelFrame != null) {
                    levelFrame.levelFrame.SetActive(1 == levelFrame.level);
                }
            }

            nameText.text = Config_LocalizedText.I.none.Text.Text;
            descriptionText.text = Config_LocalizedText.I.none.Text.Text;
            rarityText.text = "";
        }
    }

    private Tween clickTween;


    /// <summary>
    /// Killing the previous tween stops it before completion, so an interrupted click does not call
    /// its callback and only the latest click reaches _onEnd.
    /// </summary>
    public void PlayClickAnim(Action _onEnd) {
        if (clickTween != null) {
            clickTween.Kill();
        }

        highlight.fillAmount = 0;
        float curValue = 0;
        // Tweens a local float through getter and setter delegates and copies it into fillAmount
        // on every update.
        clickTween = DOTween.To(() => curValue, a => {
            curValue = a;
        }, 1, 0.25f).OnUpdate(() => { highlight.fillAmount = curValue; }).OnComplete(() => { _onEnd?.Invoke(); })
            .SetEase(Ease.OutQuart);
    }
}
