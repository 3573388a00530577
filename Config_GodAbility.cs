/*
 * Defines a god ability asset whose levels form a chain through lastLevelAbility and
 * nextLevelAbility. The root of each chain is the level flagged isBaseAbility, and it supplies
 * rarity, sort order, the I2 group and the keys for cooldown and power-cost modifiers. The
 * description getters build LocalizeText trees from shared UI strings and the owning god. When
 * PlayerControl's abilityFactionsDict has an entry for this ability, they also add the
 * descriptions of that entry's passive abilities. The asset is its own text formatter, so Format
 * resolves {key} placeholders in its texts, either as the computed ability range or as a
 * blackboard value seeded from modifiableValue. PassiveAbility holds the data for one passive
 * trigger and plays its effects on a unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GameModules.SoundModule;
using I2.Loc;
using DG.Tweening;
using UnityEngine;


[CreateAssetMenu(menuName = "Config/GodAbility")]
public class Config_GodAbility : Config_Detail, IDetailViewData, IBlackboard, ITextSpecialFormater
{
    public DesSpellType desSpellType;
    [TextArea] public string spellDes;
    /// <summary>
    /// Built anew on each access; content holds the I2 term key (group prefix plus field name)
    /// rather than the text, and this asset is the formatter, so placeholders in the spell text
    /// pass through Format below.
    /// </summary>
    public LocalizeText SpellDes => new() { content = I2FieldPrefix + nameof(spellDes) ,process = LocalizeTextProcessType.NumberColor, specialFormater = this};

    /// <summary>
    /// Active abilities are grouped by their base level's raw cooldown and all others by rarity
    /// score; multiplying by 1,000,000 lets the base order only break ties within a group. Example:
    /// base cd 12.7 and order 5 give 12 * 1000000 + 5 = 12000005, since the cast drops the
    /// fraction.
    /// </summary>
    public int Order => IsActive ? (int)BaseAbility.cd * 1000000 + BaseAbility.order : (int)Rarity.score * 1000000 + BaseAbility.order;

    public CombinedText mortalDescriptionText;
    
    /// <summary>
    /// Raw cooldown only; the Cd property applies the cooldown modifiers on top of it.
    /// </summary>
    public float cd = 12; //cd(长度，精度不限)
    public float powerCost = 1;

    public bool isBornAbility;
    public bool isBaseAbility;
    public bool isNaturalAbility;
    public bool isInspire = true;
    /// <summary>
    /// 是否激发,只针对激发技能
    /// </summary>
    public bool isInspireTargets = true;
    /// <summary>
    /// The previous level in the upgrade chain; BaseAbility, Level, IsLowerLevel and Icon walk
    /// these links backwards.
    /// </summary>
    public Config_GodAbility lastLevelAbility;
    /// <summary>
    /// The following level; RefreshAbilityRef overwrites it from the config tables, so hand-set
    /// values do not survive a refresh.
    /// </summary>
    public Config_GodAbility nextLevelAbility;
    public Sprite icon;
    [ConfigEnum]
    public Config_God god;
    public Config_GodAbility exclusiveAbility;
    [ConfigEnum]
    public Config_Rarity rarity;
    /// <summary>
    /// Always read from the base level, so a rarity set on higher levels has no effect through this
    /// property.
    /// </summary>
    public Config_Rarity Rarity => BaseAbility.rarity;
    public int order;

    public Config_NaturalDisaster overrideWithNaturalDisaster;

    #region 激发技能属性
    /// <summary>
    /// An ability is active exactly when its trigger entry has a type other than None; this choice
    /// switches Order, the description headers and ExclusiveAbility.
    /// </summary>
    public bool IsActive => activeTriggerEntry.Entry.Type != ActiveTriggerType.None;

    public GameObject activeFx;
    public SoundEffectConfig activeSound;
    public SoundEffectConfig activeSoundOnce;
    public AnimEventType activeUnitAnimEvent;
    public GameObject actveUnitFxPrefab;
    
    public float triggerDelay;
    public GameObject triggerUnitFxPrefab;
    public SoundEffectConfig triggerSound;
    public Config_CameraShake triggerCameraShake;
    public AnimEventType triggerUnitAnimEvent;
    public List<UnitBasicType> showFeatureViewUnits;
    #endregion

    #region 技能本体

    /// <summary>
    /// The separate spell text is exported to I2 only for passive abilities set to UseOther, which
    /// is the case in which Description shows SpellDes.
    /// </summary>
    public bool IsShowSpellDes => !IsActive && desSpellType == DesSpellType.UseOther;

    #endregion

    /// <summary>
    /// 对被动能力的修改,单独改不会有任何效果，需要搭配能力修改效果使用
    /// </summary>
    public List<SerializableKeyValue<string, float>> modifiableValue;
    public EntryPackage<ActiveTriggerType> activeTriggerEntry;
    public EntriesPackage<TriggerEffectType> activeEffectEntries;
    public List<PassiveAbility> passiveAbilities;

   
    public bool IsBaseAndPassive => !IsActive && isBaseAbility;

    public LocalizeText OriginDes 
    {
        get
        {
            // Uses the base class description rather than the override below, so it holds only the
            // ability's own text without header or passive lines; attaching this formatter lets
            // Format fill its placeholders.
            var path = base.Description;
            path.specialFormater = this;
            return path;
        }
    } 

    public override LocalizeText Description
    {
        get
        {
            LocalizeText lt_title = new LocalizeText();
            // Slots 0 and 1 hold the source label and the god's name; each branch below appends
            // slots from {2} onward.
            lt_title.content = "{0}: {1}\n";
            lt_title.AddSubText("0", Config_LocalizedText.I.uiSkillSource.Text);
            lt_title.AddSubText("1", god.DisplayName);
            
            //Active Ability Info 
            if (IsActive)
            {
                // For active abilities, slots 2 to 4 take the cooldown label, the seconds text and
                // the power label; the power cost is written inline with "{0:0}", which rounds it
                // to a whole number (1.6 shows as 2).
                lt_title.content += "{2}: {3}\n{4}: <color=#BA984B>" + String.Format ("{0:0}", PowerCost) + "</color>";
                lt_title.AddSubText("2", Config_LocalizedText.I.uiCoolingTime.Text);
                var ltCd = Config_LocalizedText.I.uiSecond.Text;
                // The cooldown value goes into slot 0 of the seconds text, which is then nested as
                // slot 3 of the header.
                ltCd.AddSubText("0", "<color=#BA984B>" + String.Format ("{0:0}", Cd) + "</color>");
                lt_title.AddSubText("3", ltCd);
                lt_title.AddSubText("4", Config_LocalizedText.I.uiDivinePowerConsumption.Text);
            }
            else if (isNaturalAbility)
            {
                lt_title.content += "{2}";
                lt_title.AddSubText("2", Art_Level.I.naturalAbilityDetail.DisplayName);
            }
            else
            {
                lt_title.content += "{2}";
                lt_title.AddSubText("2", Config_LocalizedText.I.uiPassive.Text);
            }


            //Total Des
            var lt = new LocalizeText();
            lt.specialFormater = this;
            lt.content = "{0}\n\n{1}";
            lt.AddSubText("0", lt_title);
            lt.AddSubText("1", OriginDes);

            // Slots 0 and 1 are the header and the ability's own text, so passive lines start at
            // {2}; every appended line raises the index, keeping placeholder and sub-text key in
            // step. Example: two listed passives become {2} and {3}.
            var subContentIndex = 2;
            // Runs only when the player controller exists and holds a faction entry for this
            // ability; otherwise the description is just the header plus the ability's own text.
            if(PlayerControl.I != null && PlayerControl.I.abilityFactionsDict != null && PlayerControl.I.abilityFactionsDict.ContainsKey(this))
                foreach (var passAbility in PlayerControl.I.abilityFactionsDict[this].passiveAbilities)
                {
                    // UseDes shows the passive's own description and UseOther its spell text; any
                    // other type adds nothing, because the switch has no default.
                    switch (passAbility.config.desSpellType)
                    {
                        case DesSpellType.UseDes:
                            lt.content += "\n\n";
                            lt.content += "<color=#9F9F9F>" + "{" + subContentIndex + "}" + "</color>";
                            lt.AddSubText(subContentIndex.ToString(), passAbility.config.OriginDes);
                            subContentIndex++;
                            break;
                        case DesSpellType.UseOther:
                            lt.content += "\n\n";
                            lt.content += "<color=#9F9F9F>" + "{" + subContentIndex + "}" + "</color>";
                            lt.AddSubText(subContentIndex.ToString(), passAbility.config.SpellDes);
                            subContentIndex++;
                            break;
                    }
                }

            
            return lt;
        }
    }

    public LocalizeText UpgradeDescription 
    {
        get
        {
            // Builds the same header as Description, but without the ability text or passive
            // lines.
            LocalizeText lt_title = new LocalizeText();
            lt_title.content = "{0}: {1}\n";
            lt_title.AddSubText("0", Config_LocalizedText.I.uiSkillSource.Text);
            lt_title.AddSubText("1", god.DisplayName);
            
            //Active Ability Info 
            if (IsActive)
            {
                lt_title.content += "{2}: {3}\n{4}: <color=#BA984B>" + String.Format ("{0:0}", PowerCost) + "</color>";
                lt_title.AddSubText("2", Config_LocalizedText.I.uiCoolingTime.Text);
                var ltCd = Config_LocalizedText.I.uiSecond.Text;
                ltCd.AddSubText("0", "<color=#BA984B>" + String.Format ("{0:0}", Cd) + "</color>");
                lt_title.AddSubText("3", ltCd);
                lt_title.AddSubText("4", Config_LocalizedText.I.uiDivinePowerConsumption.Text);
            }
            else if (isNaturalAbility)
            {
                lt_title.content += "{2}";
                lt_title.AddSubText("2", Art_Level.I.naturalAbilityDetail.DisplayName);
            }
            else
            {
                lt_title.content += "{2}";
                lt_title.AddSubText("2", Config_LocalizedText.I.uiPassive.Text);
            }
            return lt_title;
        }
    }

    public LocalizeText UpgradeContent
    {
        get
        {
            LocalizeText lt = null;
            if (BaseAbility != null)
            {
                // Looks for a currently held ability with the same base level; if one is found,
                // its description, a sprite separator and this description are shown in sequence.
                var lastAbility = PlayerControl.I.currentGodAbilities.Find(a => a.config.BaseAbility == BaseAbility)?.config;
                if (lastAbility != null)
                {
                    lt = new LocalizeText();
                    lt.content = "{0}\n\n<sprite=0>\n\n{1}";
                    lt.AddSubText("0", lastAbility.OriginDes);
                    lt.AddSubText("1", OriginDes);
                }
                else
                {
                    lt = OriginDes;
                }
            }
            else
            {
                lt = OriginDes;
            }

            return lt;
        }
    }

    public override List<Config_Detail> RefDetails
    {
        get
        {
            // ToList creates a new list, so the additions below leave the base class list
            // unchanged.
            List<Config_Detail> ls = base.RefDetails.ToList();
            if(PlayerControl.I != null && PlayerControl.I.abilityFactionsDict != null && PlayerControl.I.abilityFactionsDict.ContainsKey(this))
                foreach (var passAbility in PlayerControl.I.abilityFactionsDict[this].passiveAbilities)
                {
                    // Adds the referenced details of each passive ability the player holds for
                    // this ability.
                    ls.AddRange(passAbility.config.RefDetails);
                }

            return ls;
        }
    }

    public override List<Detail> GetSecDetails(List<Config_Detail> _details = null)
    {
        // With no list given, a new one is created; a list that is passed in is filled and
        // returned in converted form.
        if (_details == null)
        {
            _details = new List<Config_Detail>();
        }

        GetRefDetails(this, ref _details);

        return _details.Select(a =>
        {
            // Active god abilities use OriginDes, so their entry carries only the ability text and
            // not the header and passive lines of the full Description.
            if (a is Config_GodAbility && (a as Config_GodAbility).IsActive)
            {
                return new Detail()
                {
                    title = a.DisplayName.Text,
                    description = (a as Config_GodAbility).OriginDes.Text
                };
            }

            return new Detail()
            {
                title = a.DisplayName.Text,
                description = a.Description.Text
            };
        }).ToList();
    }

    /// <summary>
    /// Combines the modifier kept for the base level with the global cooldown modifier and applies
    /// the result to the raw cd; keying by base level means every level of one chain shares the
    /// same cooldown bonuses.
    /// </summary>
    public float Cd => (AbilityControl.AbilityLinker.godAbilityCdDurationDict.GetValueOrCreate(BaseAbility)
                        + AbilityControl.AbilityLinker.godAbilityCdDuration)
                        .Modify(cd);
    /// <summary>
    /// Power cost is derived the same way as Cd, from the per-base and global power-cost modifiers
    /// applied to the raw powerCost.
    /// </summary>
    public float PowerCost => (AbilityControl.AbilityLinker.godAbilityPowerCostDict.GetValueOrCreate(BaseAbility) + AbilityControl.AbilityLinker.godAbilityPowerCost)
                              .Modify(powerCost);

    public Sprite Icon
    {
        get
        {
            // The base level uses its own icon, and higher levels recurse through the previous
            // level down to the base; a null icon falls back to the god's ability icon.
            Sprite sp = isBaseAbility
                ? icon
                : (lastLevelAbility.Icon != null ? lastLevelAbility.Icon : null);
            if (sp == null)
            {
                sp = god.abilityIcon;
            }

            return sp;
        }
    }

    public Config_GodAbility NextLevelAbility => nextLevelAbility;

    public Config_GodAbility BaseAbility
    {
        get
        {
            // Walks back until a level flagged as base is found, or until the chain ends, in which
            // case the lowest level reached is returned. Example: for chain A→B→C with A flagged,
            // C and A both return A.
            var path = this;
            while (!path.isBaseAbility)
            {
                if (path.lastLevelAbility == null)
                {
                    break;
                }

                path = path.lastLevelAbility;
            }

            return path;
        }
    }

    public Config_GodAbility MaxAbility
    {
        get
        {
            // Follows the next links to the last level of the chain.
            var path = this;
            while (path.nextLevelAbility != null)
            {
                path = path.nextLevelAbility;
            }

            return path;
        }
    }

    public int Level
    {
        get
        {
            // Counts steps back to the base level, so the base is 0 and its direct upgrade is 1.
            var l = 0;
            var path = this;
            while (!path.isBaseAbility)
            {
                path = path.lastLevelAbility;
                l++;
            }

            return l;
        }
    }

    public Config_GodAbility ExclusiveAbility
    {
        get 
        {
            if(IsActive)
            {
                // 注意：此处应直接返回BaseAbility以支持倾向触发器，而其他被动技能应该返回互斥技能BaseAbility
                return BaseAbility;
            }
            // For passive abilities this is the base level of the base's exclusive ability, or
            // null when the base has none.
            return BaseAbility?.exclusiveAbility?.BaseAbility;
        }
    }

    /// <summary>
    /// True when the argument is a strict predecessor of this level, base included; a level is not
    /// lower than itself. Example: in A→B→C, C.IsLowerLevel(A) is true and A.IsLowerLevel(C) is
    /// false.
    /// </summary>
    public bool IsLowerLevel(Config_GodAbility _godAbilty)
    {
        var path = this;
        while (!path.isBaseAbility)
        {
            if (path.lastLevelAbility == null)
            {
                break;
            }

            if (path.lastLevelAbility == _godAbilty)
                return true;
            path = path.lastLevelAbility;
        }

        return false;
    }

    public void RefreshAbilityRef()
    {
        // Recursion reaches the base level first, so every level below this one rebuilds its next
        // link; levels above this one are not touched.
        if (lastLevelAbility)
        {
            lastLevelAbility.RefreshAbilityRef();
        }

        // Find returns the first table entry naming this asset as its previous level, or null, so
        // only one successor is kept even if several exist.
        nextLevelAbility = ConfigTables.I.godAbilities.Find(a => a.lastLevelAbility == this);
    }

    public void Check()
    {
        if (ExclusiveAbility == null)
        {
            // Passing the asset as context makes the console entry point at the asset that has no
            // exclusive ability.
            Debug.LogError("Error",this);
        }
    }

    public void AddAbility()
    {
        PlayerControl.I.ActiveGodAbility(this);
    }

    public void GetIcon()
    {
    }

    int IDetailViewData.Level => Level;

    Sprite IDetailViewData.Icon => Icon;

    Config_Detail IDetailViewData.DetailConfig => this;
    IDetailViewData IDetailViewData.NextLevelDetailViewData => NextLevelAbility;

    float? IBlackboard.GetInitialValue_Float(string _key)
    {
        // Linear scan in which the first entry with a matching key wins; a null result lets the
        // caller tell a missing key apart from a value of zero.
        foreach (var kvp in modifiableValue)
        {
            if (kvp.key == _key)
            {
                return kvp.value;
            }
        }

        return null;
    }
    
    ValueModifier IBlackboard.GetModifier(string _key)
    {
        // Looks up modifiers by the pair of this exact level and the key, not by base level; when
        // none is stored, a fresh ValueModifier is returned.
        return AbilityControl.AbilityLinker.godAbilityModifierDict.GetValueOrDefault((this, _key)) ?? new ValueModifier();
    }
    string ITextSpecialFormater.Format(string _str)
    {
        string path = _str;
        if (!string.IsNullOrEmpty(path))
        {
            // The non-greedy pattern takes the shortest text between braces, so "{a} and {b}"
            // yields the keys a and b. All keys are collected before any replacement starts.
            MatchCollection match = Regex.Matches(path, "\\{(.*?)\\}");
            List<string> keys = new List<string>();
            foreach (Match  mach  in match)
            {
                keys.Add(mach.Groups[1].Value);
            }

            foreach (var key in keys)
            {
                string replace = "";
                if (key == "GodAbilityRange")
                {
                    int range = 0;
                    // Only range-type triggers carry a range, read from their first parameter;
                    // every other trigger type counts as range 0.
                    switch (activeTriggerEntry.entry.Type)
                    {
                        case ActiveTriggerType.RangeUnit:
                        case ActiveTriggerType.RangeCell:
                            range = activeTriggerEntry.entry.parameters[0].intValue;
                            break;
                    }

                    var mod = PlayerControl.I == null ||PlayerControl.I.abilityFactionsDict == null
                                || !PlayerControl.I.abilityFactionsDict.ContainsKey(this) ? null : PlayerControl.I.abilityFactionsDict[this].mainAbility.RangeModifier;

                    // With no faction entry the modifier is null and the raw range is used; for
                    // example, a first parameter of 3 shows as "3".
                    int realRange = mod?.Modify(range) ?? range;
                    replace = realRange.ToString();
                    // Replace substitutes every occurrence, so a key that appears twice is already
                    // fully resolved on its first pass.
                    path = path.Replace("{" + key + "}", replace);

                }
                else 
                {
                    // Every key other than the range goes to the blackboard's Format, together
                    // with the partly replaced string.
                    path = ((IBlackboard)this).Format(key, path);
                }

            }
        }
        return path;
    }



    /// <summary>
    /// The group name comes from the base level's god asset, so every level of a god's abilities
    /// shares one I2 group.
    /// </summary>
    protected override string I2GroupName => "GodAbility_" + BaseAbility.god.name;

    /// <summary>
    /// Besides the base terms, adds the mortal description terms, and adds spellDes only when
    /// IsShowSpellDes allows it.
    /// </summary>
    public override List<I2Data> I2Datas
    {
        get
        {
            List<I2Data> list = base.I2Datas;
            list.AddRange(mortalDescriptionText.GetI2Datas(this));
            if (IsShowSpellDes)
            {
                list.Add(new I2Data(I2FieldPrefix + nameof(spellDes), spellDes));
            }

            return list;
        }
    }
}


/// <summary>
/// One passive effect set on an ability: a trigger part (trigger entry, feedback and effect
/// entries) and a separate state part, each with its own flag.
/// </summary>
[System.Serializable]
public class PassiveAbility
{
    public bool triggerEffect;
    public EntryPackage<PassiveTriggerType> passiveTriggerEntry;
    public bool isStopMovement;
    public SoundEffectConfig triggerSound;
    public GameObject triggerUnitFX;
    public AnimEventType triggerUnitAnim;
    public Vector2 triggerDelayRange = new Vector2();
    public EntriesPackage<TriggerEffectType> triggerEffectEntries;

    public bool stateEffect;
    public EntryPackage<PassiveStateType> passiveStateEntry;

    /// <summary>
    /// With a null unit nothing happens. Otherwise it spawns pooled FX at the unit's view position,
    /// fires the animation event and plays the sound at the unit. When movement is to stop, it
    /// raises the stop counter and schedules one release after _delay, so each trigger adds exactly
    /// one increment and one scheduled release.
    /// </summary>
    public void TriggerOnUnit(float _delay, UnitBase _unit)
    {
        if (_unit != null)
        {
            if (triggerUnitFX != null) ObjectPoolManager.Instance.Get<ManualFX>(triggerUnitFX, true).OnEnable(_ => { _.transform.position = _unit.ViewPos; });
            _unit.unitLinker.unitViewHandler.TriggerAnimEvent(triggerUnitAnim);
            if (triggerSound != null) SoundManager.Instance.PlaySoundEffect(triggerSound).OnEnable(_ => { _.transform.position = _unit.unitLinker.GetViewPos(); });
            if (isStopMovement)
            {
                _unit.unitLinker.moveBehaviorHandler.isStopMovementCounter++;
                InvokeActionControl.I.Invoke(_delay, InvokeAction.CreateUnlockStopMovementKeyAction(_unit));
            }
        }
    }
}
