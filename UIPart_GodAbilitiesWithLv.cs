/*
 * Shows one ability faction with its level text, its active ability and its passive abilities. All
 * toggles join the caller's group and report changes through one callback. Passive entries come
 * from a pool seeded in Awake, which grows by cloning and hides entries beyond the current count.
 * Every toggle is reset to off on each SetUp.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 呈现神明能力UI控制脚本
/// 包含等级、主动技能及被动技能列表
/// </summary>
public class UIPart_GodAbilitiesWithLv : MonoBehaviour
{
    public TextMeshProUGUI godAbilityLvText;

    public Image godAbilityLvFill;

    /// <summary>
    /// Index 0 is the template passiveAbility itself, added in Awake.
    /// </summary>
    private List<UIPart_PassiveSkill> m_passiveAbilities = new List<UIPart_PassiveSkill>(); // 被动技能UI列表

    public UIPart_ActiveSkill activeGodAbility;

    public RectTransform passivesContent; // 被动能力内容区域的RectTransform
    public UIPart_PassiveSkill passiveAbility; // 被动技能UI的引用

    public Tween fillTween;

    void Awake()
    {
        m_passiveAbilities.Add(passiveAbility);
    }

    public void SetUp(GodAbilityFactions _godAbilityFactions, ToggleGroup _toggleGroup, Action<bool, Config_GodAbility> _onGodAbilityOn)
    {
        // For example, a faction at level 3 displays "Lv3".
        godAbilityLvText.text = $"Lv{_godAbilityFactions.Level}";
        activeGodAbility.Setup(_godAbilityFactions.mainAbility.config);
        activeGodAbility.toggle.group = _toggleGroup;
        activeGodAbility.toggle.onValueChanged.RemoveAllListeners();
        activeGodAbility.toggle.onValueChanged.AddListener(_ => { _onGodAbilityOn?.Invoke(_, activeGodAbility.GodAbility); });
        // Reset after the listener is attached, so a toggle that was on fires the callback with
        // false.
        activeGodAbility.toggle.isOn = false;

        var passiveAbilities = _godAbilityFactions.passiveAbilities;
        for (int i = 0; i < passiveAbilities.Count; i++)
        {
            if (i >= m_passiveAbilities.Count)
            {
                m_passiveAbilities.Add(Instantiate(passiveAbility, passivesContent));
            }

            var ui = m_passiveAbilities[i];
            var passive = passiveAbilities[i];
            ui.gameObject.SetActive(true);
            ui.Setup(passive.config);
            ui.toggle.group = _toggleGroup;
            ui.toggle.onValueChanged.RemoveAllListeners();
            // ui is declared inside the loop body, so each listener captures its own entry and
            // reports that entry's GodAbility.
            ui.toggle.onValueChanged.AddListener(_ => { _onGodAbilityOn?.Invoke(_, ui.GodAbility); });
            // As with the active toggle, this may fire the new listener once with false.
            ui.toggle.isOn = false;
        }

        // Surplus pooled passives are hidden rather than destroyed.
        for (int i = passiveAbilities.Count; i < m_passiveAbilities.Count; i++)
        {
            m_passiveAbilities[i].gameObject.SetActive(false);
        }
    }
}
