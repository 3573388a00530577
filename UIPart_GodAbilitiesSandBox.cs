/*
 * Builds one sandbox row for an active god ability. It binds the active toggle and the two bulk
 * buttons to the caller's callbacks. It then finds the passive abilities exclusive to that active
 * ability and shows one pooled toggle per distinct base ability. The pool starts with the template
 * added in Awake, so Awake must run before SetUp. Clones are parented under passivesContent and
 * are only hidden, never destroyed, so later calls reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 呈现神明能力UI控制脚本（用于沙盒模式）
/// </summary>
public class UIPart_GodAbilitiesSandBox : MonoBehaviour
{
    /// <summary>
    /// Pool of passive entry objects; index 0 is the scene template itself, so the first entry
    /// reuses it rather than a clone.
    /// </summary>
    private List<GameObject> m_passiveAbilities = new List<GameObject>();    // 拥有的被动能力

    /// <summary>
    /// Each pair holds a base ability and the level to display for it; it is rebuilt from scratch
    /// on every SetUp.
    /// </summary>
    public List<SerializableKeyValue<Config_GodAbility, int>> PassiveAbilities { get; } = new List<SerializableKeyValue<Config_GodAbility, int>>();  // 所有可用的被动技能

    public UIPart_ActiveSkill activeGodAbility;

    public RectTransform passivesContent;                               // 显示被动能力的列表

    public GameObject passiveAbility;                                   // 被动能力模板




    public Button btnAllIn;                                             // 满被动
    public Button btnAllCancel;                                         // 取消被动

    public Tween fillTween;

    void Awake()
    {
        m_passiveAbilities.Add(passiveAbility);                         // 添加第0只被动能力到列表
    }

    /// <summary>
    /// 初始化主动技能及其被动能力列表
    /// </summary>
    /// <param name="_mainAbility">对应的主动技能</param>
    public void SetUp(GodAbility _mainAbility, ToggleGroup _toggleGroup, Action<bool, Config_GodAbility> _onGodAbilityOn, Action<Config_GodAbility> _onAdd, Action<Config_GodAbility> _onDel, Action<Config_GodAbility> _allIn, Action<Config_GodAbility> _allCancel, bool _isOff)
    {
        activeGodAbility.Setup(_mainAbility.config);                    // 主动技能图标、相关数值
        activeGodAbility.toggle.group = _toggleGroup;
        activeGodAbility.toggle.onValueChanged.RemoveAllListeners();
        // The lambda reads activeGodAbility.GodAbility when the toggle fires, so it reports
        // whatever Setup last assigned.
        activeGodAbility.toggle.onValueChanged.AddListener(_ => { _onGodAbilityOn?.Invoke(_, activeGodAbility.GodAbility); });                      // 主动技能点击事件：创建主动技能
        // Set after the new listener is attached, so a toggle that was on raises the callback once
        // with false.
        activeGodAbility.toggle.isOn = false;

        btnAllIn.onClick.RemoveAllListeners();
        btnAllIn.onClick.AddListener(() => { _allIn?.Invoke(_mainAbility.config); });
        btnAllCancel.onClick.RemoveAllListeners();
        btnAllCancel.onClick.AddListener(() => { _allCancel?.Invoke(_mainAbility.config); });
        // Cleared first so repeated SetUp calls do not stack entries from earlier gods or
        // abilities.
        PassiveAbilities.Clear();
        ConfigTables.I.godAbilityDict[_mainAbility.config.god]   // 该神明全部被动能力配置
            .Where(a => a.ExclusiveAbility == _mainAbility.config && !a.IsActive)   // 筛选属于对应技能的
            .Select(_ => _.BaseAbility)                                 // 提取该被动能力的基础能力
            .Distinct()                                                 // 去重
            .ForEach(_ =>
            {
                // Find returns the first owned ability with this base, or null when the player
                // owns none.
                GodAbility ability = PlayerControl.I.currentGodAbilities.Find(c => c.config.BaseAbility == _); // 尝试获取玩家已拥有的同基础能力
                // An unowned passive shows the base config's own level; an owned one shows the
                // level the player holds.
                PassiveAbilities.Add(new SerializableKeyValue<Config_GodAbility, int>(_, ability == null ? _.Level : ability.config.Level));            // 添加神明能力：1.装备的基础能力 2.当前等级
            });

        for (int i = 0; i < PassiveAbilities.Count; i++)                // 对于基础可以添加的能力：添加的按钮。如果后续不够，会继续克隆
        {
            // Clones the template only when the pool is shorter than the list, so the pool never
            // shrinks.
            if (i >= m_passiveAbilities.Count)
            { m_passiveAbilities.Add(Instantiate(passiveAbility, passivesContent)); }

            // Picks the config whose base ability and level both match the pair, giving the exact
            // level variant to display.
            Config_GodAbility ability = ConfigTables.I.godAbilityDict[_mainAbility.config.god].Find(_ => _.BaseAbility == PassiveAbilities[i].key && _.Level == PassiveAbilities[i].value);
            UIPart_PassiveSkill ui = m_passiveAbilities[i].GetComponentInChildren<UIPart_PassiveSkill>(true);
            m_passiveAbilities[i].SetActive(true);
            ui.Setup(ability);
            // White only when the player owns this exact config; any other level or an unowned
            // passive is grayed.
            ui.iconImage.color = PlayerControl.I.currentGodAbilities.Exists(a => a.config == ability) ? Color.white : Color.gray;
            ui.toggle.group = _toggleGroup;
            // This runs before the old listeners are removed, so a toggle that was on reports
            // false to the previous callback.
            if (_isOff) { ui.toggle.isOn = false; }     // 关闭时，立即关闭
            ui.toggle.onValueChanged.RemoveAllListeners();
            ui.toggle.onValueChanged.AddListener(_ => { _onGodAbilityOn?.Invoke(_, ui.GodAbility); });                         // 被动技能点击事件：创建被动技能 
            ui.OnAdd = _onAdd;
            ui.OnDel = _onDel;
        }
        // Rows beyond the current count stay pooled but hidden.
        for (int i = PassiveAbilities.Count; i < m_passiveAbilities.Count; i++) // 超出数量的能力：隐藏
        { m_passiveAbilities[i].gameObject.SetActive(false); }
    }
}
