/*
 * Shows a god panel: the god icon, its natural abilities and one row per ability faction, using
 * pooled UI elements. A null god switches to the inactive objects and skips the faction rows. The
 * natural list is still refreshed whenever it is non-null. Faction rows are a fixed set found
 * under this object, and each row forwards toggle changes to the caller's callback.
 */
using DG.Tweening;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 呈现神明能力UI控制脚本
/// </summary>
public class UIPart_GodAbilitiesView : MonoBehaviour
{
    public Image godIcon;
    public GameObject godActiveObjs;
    public GameObject godDisactiveObjs;

    /// <summary>
    /// Pool seeded with naturalGodAbility in Awake; clones are added on demand and hidden when
    /// unused.
    /// </summary>
    private List<UIPart_ActiveSkill> m_naturalAbilities = new List<UIPart_ActiveSkill>(); // 天赋技能UI列表

    public RectTransform naturalGodContent; // 天赋技能内容区域的RectTransform
    public UIPart_ActiveSkill naturalGodAbility; // 天赋技能UI的引用

    public List<UIPart_GodAbilitiesWithLv> godAbilities;

    void Awake()
    {
        // Collected once, inactive children included, so the number of faction rows is fixed by
        // the scene; factions past that count are not shown.
        godAbilities = GetComponentsInChildren<UIPart_GodAbilitiesWithLv>(true).ToList();
        m_naturalAbilities.Add(naturalGodAbility);
    }

    public void SetUp(Config_God _god, List<GodAbility> _naturalAbilities, List<GodAbilityFactions> _abilities, ToggleGroup _toggleGroup, Action<bool, Config_GodAbility> _onAbilityOn)
    {
        bool hasGod = _god != null;
        godActiveObjs.SetActive(hasGod);
        godDisactiveObjs.SetActive(!hasGod);

        // A null list leaves the natural entries from the previous call as they were.
        if (_naturalAbilities != null)
        {
            for (int i = 0; i < _naturalAbilities.Count; i++)
            {
                if (i >= m_naturalAbilities.Count)
                {
                    // New clones go under naturalGodContent, so the list only grows.
                    m_naturalAbilities.Add(Instantiate(naturalGodAbility, naturalGodContent));
                }

                var ui = m_naturalAbilities[i];
                ui.gameObject.SetActive(true);
                ui.Setup(_naturalAbilities[i].config);
            }

            for (int i = _naturalAbilities.Count; i < m_naturalAbilities.Count; i++)
            {
                m_naturalAbilities[i].gameObject.SetActive(false);
            }
        }

        // _abilities is read only when a god is present and must then be non-null.
        if (hasGod)
        { 
            godIcon.sprite = _god.iconNormal;
            for (int i = 0; i < godAbilities.Count; i++)
            {
                UIPart_GodAbilitiesWithLv ui = godAbilities[i];
                if (i < _abilities.Count)
                {
                    GodAbilityFactions ga = _abilities[i];
                    ui.gameObject.SetActive(true);
                    ui.SetUp(ga, _toggleGroup, (_isOn, backpackItem) =>
                    {
                        // Passes each row's toggle state and ability config straight through to
                        // the caller.
                        _onAbilityOn?.Invoke(_isOn, backpackItem);
                    });
                }
                else
                {
                    ui.gameObject.SetActive(false);
                }
            }
        }
    }

               
}
