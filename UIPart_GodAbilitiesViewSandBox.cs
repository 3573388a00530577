/*
 * Sandbox version of the god panel. The natural abilities come from the global config table rather
 * than from the player, and only each faction's main ability is passed to its row. Each row then
 * derives its own passives. The add, delete, all-in and all-cancel callbacks and the _isOff flag
 * pass unchanged to every visible row. Pools work as in the non-sandbox view: they grow by cloning
 * and hide extras.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 呈现神明能力UI控制脚本（用于沙盒模式）
/// </summary>
public class UIPart_GodAbilitiesViewSandBox : MonoBehaviour
{
    public Image godIcon;
    public GameObject godActiveObjs;
    public GameObject godDisactiveObjs;

    /// <summary>
    /// Pool seeded with naturalGodAbility in Awake; clones added here are reused on later calls.
    /// </summary>
    private List<UIPart_ActiveSkill> m_naturalAbilities = new List<UIPart_ActiveSkill>(); // 天赋技能UI列表

    public RectTransform naturalGodContent; // 天赋技能内容区域的RectTransform
    public UIPart_ActiveSkill naturalGodAbility; // 天赋技能UI的引用

    public List<UIPart_GodAbilitiesSandBox> godAbilities;

    void Awake()
    {
        // Gathered once in Awake, inactive ones included; this count caps how many factions can be
        // shown.
        godAbilities = GetComponentsInChildren<UIPart_GodAbilitiesSandBox>(true).ToList();
        m_naturalAbilities.Add(naturalGodAbility);
    }

    /// <summary>
    /// _isOff defaults to false; when true, each passive toggle in every row is switched off before
    /// its listeners are replaced.
    /// </summary>
    public void SetUp(Config_God _god, List<GodAbilityFactions> _abilities, ToggleGroup _toggleGroup, Action<bool, Config_GodAbility> _onAbilityOn, Action<Config_GodAbility> _onAdd, Action<Config_GodAbility> _onDel, Action<Config_GodAbility> _allIn, Action<Config_GodAbility> _allCancel, bool _isOff = false)
    {
        bool hasGod = _god != null;
        godActiveObjs.SetActive(hasGod);
        godDisactiveObjs.SetActive(!hasGod);

        // Selects every natural-ability config whose god equals _god; with a null god it matches
        // configs whose god field is null.
        List<Config_GodAbility> configGodAbilities = ConfigTables.I.godAbilities.FindAll(_ => _.god == _god && _.isNaturalAbility);
        if (configGodAbilities != null)
        {
            for (int i = 0; i < configGodAbilities.Count; i++)
            {
                if (i >= m_naturalAbilities.Count)
                {
                    m_naturalAbilities.Add(Instantiate(naturalGodAbility, naturalGodContent));
                }

                var ga = configGodAbilities[i];
                var ui = m_naturalAbilities[i];
                ui.gameObject.SetActive(true);
                ui.Setup(ga);
            }

            // Hides pooled entries past the number of configs found.
            for (int i = configGodAbilities.Count; i < m_naturalAbilities.Count; i++)
            {
                m_naturalAbilities[i].gameObject.SetActive(false);
            }
        }

        if (hasGod)
        {
            godIcon.sprite = _god.iconNormal;

            // Rows past _abilities.Count are hidden, and factions past the row count are dropped.
            for (int i = 0; i < godAbilities.Count; i++)
            {
                UIPart_GodAbilitiesSandBox ui = godAbilities[i];
                if (i < _abilities.Count)
                {
                    GodAbilityFactions ga = _abilities[i];
                    ui.gameObject.SetActive(true);
                    // Only the main ability is passed; the row rebuilds its passive list from the
                    // config tables and the player's owned abilities.
                    ui.SetUp(ga.mainAbility, _toggleGroup, (_isOn, _abilityConfig) => { _onAbilityOn?.Invoke(_isOn, _abilityConfig); },
                        _onAdd, _onDel, _allIn, _allCancel, _isOff);
                }
                else
                {
                    ui.gameObject.SetActive(false);
                }
            }
        }
    }
               
}
