/*
 * Acts as the per-unit hub that each unit owns: it holds the unit's modifiers, stop counters and
 * lookup tables, keeps references to its handler components, and answers queries by switching on
 * the holder's concrete kind (Human, Beast, Building, ResourceNode, Derivant, Ship, Ritual) to
 * read level or per-kind configs. Most behaviour calls simply forward to a handler, many through
 * ?. so that units lacking that component skip the call. A typed event map lets handlers subscribe
 * to unit events, and the constructor hooks the battle-power cache reset onto UnitChange, so
 * UnitChange() has to be raised after combat-relevant changes for BattlePower to recompute.
 * unitConfig stays null until RefreshUnitConfig assigns it, and many getters read it directly.
 * Init then registers the unit, sizes its grid footprint, raises the Init event and sets its
 * starting health.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameModules.SoundModule;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

/// <summary>
/// Constructed with its owning unit; almost every query below is answered by pattern-matching the
/// holder's runtime type.
/// </summary>
public class UnitLinker 
{
    #region 成员
    #region 生命周期
    /// <summary>
    /// The owning unit, set by the constructor; the type switches throughout the class test this
    /// reference.
    /// </summary>
    public UnitBase holder;
    #endregion
    #region 动物生成
    public HumanStateTime humanStateTime;
    /// <summary>
    /// 怀孕概率加成
    /// </summary>
    public float pregnantProb;
    /// <summary>
    /// 具有额外基因概率加成
    /// </summary>
    public float featureExtraGeneticsProb;
    #endregion
    #region 面板刷新
    public float damageHealRatio;
    public float damageReboundRatio;
    #endregion
    #region AI
    /// <summary>
    /// 禁止怀孕计数器
    /// </summary>
    public sbyte stopPregnantCounter;
    /// <summary>
    /// 禁止工作计数
    /// </summary>
    public sbyte stopWorkCounter;
    /// <summary>
    /// 禁止祈祷计数
    /// </summary>
    public sbyte stopPrayCounter;
    /// <summary>
    /// 禁止神灵启示计数
    /// </summary>
    public sbyte stopBeGodInspireCounter;
    /// <summary>
    /// 禁止回复心情
    /// </summary>
    public sbyte stopMoodRecoverCounter;
    /// <summary>
    /// 禁止好感度变化计数
    /// </summary>
    public sbyte stopIntimacyModifyCounter;
    /// <summary>
    /// 建造失败次数(与浪费建造材料挂钩)
    /// </summary>
    public int buildingFailureCounter;
    /// <summary>
    /// 生育人类概率
    /// </summary>
    public float bornHumanChildProb;
    /// <summary>
    /// 逃跑正确性评分
    /// </summary>
    public sbyte escapeBehaviorCorrectScore;
    #endregion
    #region 禁止计数的组件
    /// <summary>
    /// Backing field for GodAbilityCantSelectCounter; writing it directly changes the count without
    /// adding the holder to or removing it from UnitControl's set, which the property does.
    /// </summary>
    public sbyte godAbilityCantSelectCounter;
    /// <summary>
    /// Backing field for ResidentTipCounter; a direct write skips the residentTipUnits bookkeeping.
    /// </summary>
    public sbyte residentTipCounter;
    /// <summary>
    /// Backing field for OutscreenTipCounter; a direct write skips the outscreenTipUnits
    /// bookkeeping.
    /// </summary>
    public sbyte outscreenTipCounter;
    /// <summary>
    /// Any positive count makes HaveDyingStatus false, whatever the unit config allows.
    /// </summary>
    public sbyte disableDyingStatusCounter;
    /// <summary>
    /// 首例日记屏蔽计数
    /// </summary>
    public sbyte disableDiaryCounter;
    #endregion
    #region 可变属性
    #region 单位配置
    /// <summary>
    /// Assigned by RefreshUnitConfig from the shared level config for the holder's kind; icons,
    /// flags, the basic type and the cycle hour are all read from it.
    /// </summary>
    public Config_Unit unitConfig;
    #endregion
    #region 基础属性	有动态默认值
    #region 计算属性字典
    /// <summary>
    /// Keyed by attribute type; GetBirthCountRange reads the BirthCount entry, doubles that
    /// modifier and applies it to the base birth range.
    /// </summary>
    public Dictionary<AttributeType, ValueModifier> calculateAttributeDict = new Dictionary<AttributeType, ValueModifier>();
    #endregion
    #endregion
    #region 社交行为评分字典
    public Dictionary<Config_SocialBehavior, int> socialBehaviorCorrectScoreDict = new Dictionary<Config_SocialBehavior, int>();
    #endregion
    #region 范围内好感度字典
    public Dictionary<UnitSelector, int> rangeIntimacyDict = new Dictionary<UnitSelector, int>();
    public Dictionary<UnitSelector, int> beRangeIntimacyDict = new Dictionary<UnitSelector, int>();
    #endregion
    #region 繁殖
    public ValueModifier restCoupleBehaviorCount = new ValueModifier();
    /// <summary>
    /// Applied to the per-kind base hours in GetPregnentDuration.
    /// </summary>
    public ValueModifier pregnantDuration = new ValueModifier();
    #endregion
    #region 战斗属性		有动态默认值
    /// <summary>
    /// Each entry pairs a modifier with a label; GetDamage adds every modifier in this list into
    /// one total before applying it to the base damage, and DamageStruct.others refers to this same
    /// list.
    /// </summary>
    public List<(ValueModifier, LocalizeText)> damage = new List<(ValueModifier, LocalizeText)>();
    /// <summary>
    /// Armor counterpart of damage, summed the same way in GetArmor.
    /// </summary>
    public List<(ValueModifier, LocalizeText)> armor = new List<(ValueModifier, LocalizeText)>();
    public ValueModifier attackRange = new ValueModifier();
    #endregion
    #region  碰撞体属性
    public ValueModifier moveSpeed = new ValueModifier();
    #endregion
    #region 便捷修改
    public ValueModifier hungryCost = new ValueModifier();
    public ValueModifier sexCd = new ValueModifier();
    #endregion
    #region 队列领军单位数量
    public ValueModifier troopLeadUnitCount = new ValueModifier();
    #endregion
    #region 禁止个人行为
    /// <summary>
    /// A behavior with a positive count here is refused by CanPersonalBehavior; a behavior missing
    /// from the dictionary reads as zero and is allowed.
    /// </summary>
    public Dictionary<Config_PersonalBehavior, sbyte> personalBehaviorStopCounterDict = new Dictionary<Config_PersonalBehavior, sbyte>();
    #endregion
    #region 禁止社交行为
    public Dictionary<Config_SocialBehavior, sbyte> socialBehaviorStopCounterDict = new Dictionary<Config_SocialBehavior, sbyte>();
    #endregion
    #region 建筑
    public ValueModifier buildingEmployeeCount = new ValueModifier();
    public ValueModifier buildingCraftSpeed = new ValueModifier();
    /// <summary>
    /// Read through BuildingCraftCount, which applies it to a base of one.
    /// </summary>
    public ValueModifier buildingCraftCount = new ValueModifier();
    public ValueModifier buildingEmployeeWorkHour = new ValueModifier();
    #endregion
    #region 对单位造成伤害增幅
    public Dictionary<UnitSelector, ValueModifier> damageToUnitDict = new Dictionary<UnitSelector, ValueModifier>();
    #endregion
    #region 免疫Buff伤害
    public Dictionary<Config_Buff, int> immuneBuffDamageDict = new Dictionary<Config_Buff, int>();
    #endregion
    #region 资源使用
    public ValueModifier healHealth = new ValueModifier();  // 治疗资源能恢复的100分点中的点数
    public ValueModifier getResource = new ValueModifier();
    #endregion
    #region 大小
    /// <summary>
    /// Applied last in Scale for every unit kind; blockSize is derived from Scale, so a change here
    /// reaches the grid footprint only when RefreshBlockSize runs again.
    /// </summary>
    public ValueModifier scale = new ValueModifier();
    #endregion
    #region 技能
    public List<Config_Skill> skills = new List<Config_Skill>();
    #endregion
    #region 工作速度
    /// <summary>
    /// Added to the wisdom config's work-speed modifier in GetWorkSpeed before the total is applied
    /// to a base of 1.
    /// </summary>
    public ValueModifier workSpeed = new ValueModifier();
    #endregion
    #region 信仰接纳成就
    public ValueModifier faithAcceptance = new ValueModifier();
    #endregion
    #region 获取信仰值量
    public ValueModifier getFaithPoint = new ValueModifier();
    #endregion
    #region 劫掠扣留可食用资源
    public Dictionary<int, float> plunderFoodProbDict = new Dictionary<int, float>();
    #endregion
    #region 免疫
    /// <summary>
    /// 免疫Buff
    /// </summary>
    public List<Config_Buff> immuneBuffs = new List<Config_Buff>();

    /// <summary>
    /// 免疫伤害类型
    /// </summary>
    public List<DamageSourceType> immuneDamageSourceTypes = new List<DamageSourceType>();
    #endregion
    public List<Sprite> replaceTipIconSprites = new List<Sprite>();
    public List<UnitBase> attackSources = new List<UnitBase>();
    public List<UnitBase> skillSources = new List<UnitBase>();
    /// <summary>
    /// DistributePetPoses hands out follow offsets in the order of this list, so earlier pets get
    /// the inner ring.
    /// </summary>
    public List<UnitBase> pets = new List<UnitBase>();
    #endregion
    #region 不可变属性	无动态默认值
    /// <summary>
    /// Stores one delegate per event type; the first AddListener for a type fixes its signature,
    /// and Invoke only calls it when the requested signature matches through an as-cast.
    /// </summary>
    public Dictionary<UnitEventType, Delegate> eventMap = new Dictionary<UnitEventType, Delegate>();

    #region 组件
    /// <summary>
    /// These handler references are not assigned in this class; units that lack a component keep it
    /// null, which is why many forwards below use the null-conditional operator.
    /// </summary>
    public UnitHandler unitHandler;
    public AnimalHandler animalHandler;
    public AttributeHandler attributeHandler;
    public SocialBehaviorHandler socialBehaviorHandler;
    public OccupationHandler occupationHandler;
    public HumanBehaviorHandler humanBehaviorHandler;
    public FeatureHandler featureHandler;
    public BuffHandler buffHandler;
    public PersonalBehaviorHandler personalBehaviorHandler;
    public SocietyHandler societyHandler;
    public UnitViewHandler unitViewHandler;
    public WarBehaviorHandler warBehaviorHandler;
    public TradeBehaviorHandler tradeBehaviorHandler;
    public MoveBehaviorHandler moveBehaviorHandler;
    public UnitContainerHandler unitContainerHandler;
    public CraftHandler craftHandler;
    public WorkHandler workHandler;
    public SkillBehaviorHandler skillBehaviorHandler;
    #endregion

    /// <summary>
    /// Written by RefreshBlockSize as the config footprint times Scale, rounded per axis; read
    /// through BlockSize.
    /// </summary>
    public Vector2Int blockSize;
    #endregion
    #endregion

    #region 逻辑
    #region 个人行为辅助函数
    /// <summary>
    /// Refuses a behavior when it is a prayer while prayer is blocked, or when its own stop counter
    /// is above zero; a counter at zero or below allows the behavior.
    /// </summary>
    public bool CanPersonalBehavior(Config_PersonalBehavior _behavior)
    {
        if (_behavior.isPray && stopPrayCounter > 0)
        {
            return false;
        }
        // Dictionary GetValueOrDefault yields 0 for a behavior never stopped, so only an entry
        // that has been raised above zero blocks it.
        if (personalBehaviorStopCounterDict.GetValueOrDefault(_behavior) > 0)
        {
            return false;
        }
        return true;
    }
    #endregion

    /// <summary>
    /// Treats the value as a nesting count: the holder joins UnitControl's
    /// godAbilityCantSelectUnits when the value first goes above zero and leaves when it drops to
    /// zero or below. Example: 0→1 adds, 1→2 and 2→1 change nothing in the set, 1→0 removes.
    /// </summary>
    public sbyte GodAbilityCantSelectCounter	//神迹能否选择计数
    {
        get => godAbilityCantSelectCounter;
        set
        {
            var oldValue = godAbilityCantSelectCounter;
            // An unchanged value returns early, so writing the same count twice does not touch the
            // set.
            if(oldValue == value)
            {
                return;
            }
            if (oldValue > 0 && value<=0)
            {
                UnitControl.I.godAbilityCantSelectUnits.Remove(holder);
            }
            else if (oldValue <= 0 && value > 0)
            {
                UnitControl.I.godAbilityCantSelectUnits.Add(holder);
            }
            godAbilityCantSelectCounter = value;
        }
    }
    /// <summary>
    /// Same nesting rule as GodAbilityCantSelectCounter, keeping UnitControl.residentTipUnits in
    /// step with the count.
    /// </summary>
    public sbyte ResidentTipCounter	//首屏提示
    {
        get => residentTipCounter;
        set
        {
            var oldValue = residentTipCounter;
            if(oldValue == value)
            {
                return;
            }
            if(oldValue > 0 && value <= 0)
            {
                UnitControl.I.residentTipUnits.Remove(holder);
            }
            else if(oldValue <= 0 && value > 0)
            {
                UnitControl.I.residentTipUnits.Add(holder);
            }
            residentTipCounter = value;
        }
    }
    /// <summary>
    /// Same nesting rule as GodAbilityCantSelectCounter, keeping UnitControl.outscreenTipUnits in
    /// step with the count.
    /// </summary>
    public sbyte OutscreenTipCounter	//屏幕外追随 提示
    {
        get => outscreenTipCounter;
        set
        {
            var oldValue = outscreenTipCounter;
            if (oldValue == value)
            {
                return;
            }
            if (oldValue > 0 && value <= 0)
            {
                UnitControl.I.outscreenTipUnits.Remove(holder);
            }
            else if (oldValue <= 0 && value > 0)
            {
                UnitControl.I.outscreenTipUnits.Add(holder);
            }
            outscreenTipCounter = value;
        }
    }
    /// <summary>
    /// True only when the unit config allows a dying state and no disable count is above zero.
    /// </summary>
    public bool HaveDyingStatus	//是否有濒死状态
    {
        get => disableDyingStatusCounter <= 0 && unitConfig.haveDyingStatus;
    }
    /// <summary>
    /// Applies the buildingCraftCount modifier to a base of one and returns the int result.
    /// </summary>
    public int BuildingCraftCount		//Modify
    {
        get => buildingCraftCount.Modify(1);
    }
    /// <summary>
    /// Spreads pets over rings of offsets around the holder: the first ring is the diagonal
    /// direction list, and when a ring is used up the next ring is built from it. Each pet's follow
    /// target becomes the holder plus its offset, so the layout depends on pet order.
    /// </summary>
    public void DistributePetPoses()
    {
        var usedPosHash = new HashSet<Vector2Int>();
        // Seeding the used set with zero keeps the holder's own cell out of every later ring.
        usedPosHash.Add(Vector2Int.zero);
        var poses = Map.DIAGONAL_FOUR_DIRS.ToList();
        // The first ring is marked used up front so ring generation cannot produce those offsets
        // again.
        usedPosHash.AddRange(poses);
        int counter = 0;
        foreach (var i in pets)
        {
            (i as Derivant).petBehaviorHandler.followTarget = new MoveTargetWithOffset(holder, poses[counter]);
            usedPosHash.Add(poses[counter]);
            ++counter;
            // When the index reaches the end of the current ring, the next ring is made and the
            // index restarts at zero.
            if (counter >= poses.Count)
            {
                // Each offset p in the old ring yields p + 2·d for every diagonal direction d, and
                // offsets already in the used set are dropped, so the rings move outward away from
                // the holder.
                poses = poses.SelectMany(_pos => Map.DIAGONAL_FOUR_DIRS.Select(_dir => _dir * 2 + _pos)).Where(a=> !usedPosHash.Contains(a)).ToList();
                usedPosHash.AddRange(poses);
                counter = 0;
            }
        }
    }
    #endregion
    /// <summary>
    /// Subscribes the battle-power reset to UnitChange before any handler is attached, so every
    /// UnitChange() clears the cached value.
    /// </summary>
    public UnitLinker(UnitBase _holder)
    {
        holder = _holder;
        AddListener(UnitEventType.UnitChange, MarkBattlePowerStale);
    }
    /// <summary>
    /// Chooses the level's shared unit config for the holder's kind; cases are tested in order, and
    /// a kind not listed throws NotImplementedException.
    /// </summary>
    public void RefreshUnitConfig()
    {
        switch (holder)
        {
            case Human human:
                unitConfig = Config_Level.I.humanUnitConfig;
                break;
            case Beast beast:
                unitConfig = Config_Level.I.beastUnitConfig;
                break;
            case Building building:
                unitConfig = Config_Level.I.buildingUnitConfig;
                break;
            case ResourceNode resourceNode:
                unitConfig = Config_Level.I.resouceNodeUnitConfig;
                break;
            case Derivant powerPlant:
                unitConfig = Config_Level.I.derivantUnitConfig;
                break;
            case Ship ship:
                unitConfig = Config_Level.I.shipUnitConfig;
                break;
            case Ritual ritual:
                unitConfig = Config_Level.I.ritualUnitConfig;
                break;
            default:
                throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Only a Derivant whose config sets ignoreMoveGraph returns true; every other kind returns
    /// false.
    /// </summary>
    public bool IgnoreMoveGraph()
    {
        return holder is Derivant derivant && derivant.config.ignoreMoveGraph;
    }
    /// <summary>
    /// Builds the info-panel text per kind: keyed placeholders in content are filled through
    /// AddSubText, while the battle power is formatted straight into the template.
    /// </summary>
    public LocalizeText GetDescription()
    {
        switch (holder)
        {
            case Human:
                {
                    // Only the middle piece goes through string.Format, so {0}–{7} in the other
                    // pieces stay as placeholders; the battle power lands after {3} at one
                    // decimal, e.g. 12.46 shows as "(12.5)" on its own line.
                    LocalizeText text = new LocalizeText()
                    {
                        content = "{0}({1})\n{2}\n{3}" + string.Format("({0:0.0})\n", holder.unitLinker.BattlePower) + "{4}({5})\n{6}({7})",
                    };

                    text.AddSubText("0", Config_LocalizedText.I.uiGender.Text);
                    text.AddSubText("1", holder.Gender.DisplayName);
                    text.AddSubText("2", holder.AgeDescription);
                    text.AddSubText("3", Config_LocalizedText.I.uiSelfCombatPower.Text);
                    text.AddSubText("4", Art_Level.I.societyDetail.DisplayName.Text);
                    // Units without a society show the shared "none" text instead of a society
                    // name.
                    text.AddSubText("5", holder.Society?.DisplayName ?? Config_LocalizedText.I.none.Text.Text);
                    // In the main world the line shows the current occupation; in any other world
                    // it switches to the before-death label and NearestOccupation.
                    if (holder.World == Config_Level.I.mainWorld)
                    {
                        text.AddSubText("6", Config_LocalizedText.I.uiOccupation.Text);
                        text.AddSubText("7", holder.unitLinker.occupationHandler.CurrentOccupation.DisplayName);
                    }
                    else
                    {
                        text.AddSubText("6", Config_LocalizedText.I.uiBeforeDeathOccupation.Text);
                        text.AddSubText("7", holder.unitLinker.occupationHandler.NearestOccupation.DisplayName);
                    }

                    return text;
                }
            case Building building:
                {
                    // Buildings use named keys; Owner and Property fall back to the "none" text
                    // when null, and Livability uses "0.#", so 4.0 prints as "4" and 2.5 as "2.5".
                    LocalizeText text = new LocalizeText()
                    {
                        content = "{OwnerLabel}:{Owner}\n{LivabilityLabel}:{Livability}\n{PropertyLabel}:{Property}",
                    };
                    text.AddSubText("OwnerLabel", Config_LocalizedText.I.uiOwner.Text);
                    text.AddSubText("Owner", building.Owner == null ? Config_LocalizedText.I.none.Text : new LocalizeText() { content = building.Owner.DisplayName });
                    text.AddSubText("LivabilityLabel", Config_LocalizedText.I.uiLivability.Text);
                    text.AddSubText("Livability", new LocalizeText() { content = building.Livability.ToString("0.#") });
                    text.AddSubText("PropertyLabel", Config_LocalizedText.I.uiBuildingProperty.Text);
                    text.AddSubText("Property", building.Property == null?Config_LocalizedText.I.none.Text: new LocalizeText() { content = building.Property.ToString() });

                    return text;
                }
            // Beasts and Derivants show only their age line and combat power.
            case Beast or Derivant:
                {
                    LocalizeText text = new LocalizeText()
                    {
                        content = "{0}\n{1}" + string.Format("({0:0.0})", holder.unitLinker.BattlePower),
                    };
                    text.AddSubText("0", holder.AgeDescription);
                    text.AddSubText("1", Config_LocalizedText.I.uiSelfCombatPower.Text);

                    return text;
                }
            // Any other kind shows just its age description.
            default:
                return holder.AgeDescription;
        }
    }

    /// <summary>
    /// A custom name stored in Level.customNameDict replaces all three name forms, so first, last
    /// and full name return the same string once one exists for this unit.
    /// </summary>
    public string GetFirstName()
    {
        if (Level.I.customNameDict.TryGetValue(holder, out var _customName))
        {
            return _customName;
        }
        return unitHandler.firstName;
    }
    public string GetLastName()
    {
        if (Level.I.customNameDict.TryGetValue(holder, out var _customName))
        {
            return _customName;
        }
        return unitHandler.lastName;
    }
    public string GetFullName()
    {
        if (Level.I.customNameDict.TryGetValue(holder, out var _customName))
        {
            return _customName;
        }
        return unitHandler.fullName;
    }
    public Sprite GetUIIcon()
    {
        return unitConfig.uiIcon;
    }
    /// <summary>
    /// Humans use their current occupation's scene icon when it has one; all other kinds, and
    /// occupations without an icon, fall back to the unit config's icon.
    /// </summary>
    public Sprite GetSceneIcon()
    {
        if (holder is Human)
        {
            Config_Occupation occupation = holder.unitLinker.occupationHandler.CurrentOccupation;
            // This is Unity's overloaded null comparison, so a destroyed sprite also counts as
            // missing.
            if (occupation.sceneIcon != null)
            {
                return occupation.sceneIcon;
            }
            else
            {
                return holder.unitLinker.unitConfig.sceneIcon;
            }
        }
        else
        {
            return holder.unitLinker.unitConfig.sceneIcon;
        }
    }
    /// <summary>
    /// Only humans and beasts have a pregnancy length; any other kind throws, so callers must limit
    /// pregnancy logic to those two.
    /// </summary>
    public float GetBasicPregnentDuration()
    {
        switch (holder)
        {
            case Human human:
                return Config_Level.I.humanPregnancyHour;
            case Beast beast:
                return beast.config.pregnantHour;
            default:
                throw new NotImplementedException();
        }
    }
    /// <summary>
    /// A preset human's own probability overrides the level default; beasts read theirs from their
    /// config, and other kinds throw.
    /// </summary>
    public float GetBasicPregnantProb()
    {
        switch (holder)
        {
            case Human human:
                {
                    if (human.presetHuman != null)
                    {
                        return human.presetHuman.pregantProb;
                    }
                    return Config_Level.I.humanPregnancyProb;
                }
            case Beast beast:
                return beast.config.pregnancyProb;
            default:
                throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Returns the unmodified minimum and maximum births; preset humans override the level range.
    /// </summary>
    public Vector2Int GetBasicBirthCountRange()	//不要用这个  用下面那个的
    {
        switch (holder)
        {
            case Human human:
                {
                    if (human.presetHuman != null)
                    {
                        return human.presetHuman.birthCountRange;
                    }
                    return Config_Level.I.humanBirthCountRange;
                }
            case Beast beast:
                return beast.config.birthCountRange;
            default:
                throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Applies the pregnantDuration modifier to the base hours, so it throws for the same kinds the
    /// base lookup does.
    /// </summary>
    public float GetPregnentDuration()
    {
        return holder.unitLinker.pregnantDuration.Modify(holder.unitLinker.GetBasicPregnentDuration());
    }
    /// <summary>
    /// Adds the pregnantProb bonus twice to the base, e.g. a base of 0.3 with a bonus of 0.05 gives
    /// 0.4; no clamping is done here.
    /// </summary>
    public float GetPregnentProb()
    {
        return GetBasicPregnantProb() + pregnantProb * 2;
    }
    /// <summary>
    /// Doubles the BirthCount modifier before applying it to the basic range.
    /// </summary>
    public Vector2Int GetBirthCountRange()
    {
        Vector2Int basic = holder.unitLinker.GetBasicBirthCountRange();
        return (holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.BirthCount) * 2).Modify(basic);
    }
    /// <summary>
    /// Humans read the level lifetime, beasts and Derivants their config; every other kind gets
    /// 100.
    /// </summary>
    public int GetGeneralLifeTime()
    {
        switch (holder)
        {
            case Human human:
                return Config_Level.I.humanLifetime;
            case Beast beast:
                return beast.config.lifetime;
            case Derivant derivant:
                return derivant.config.lifetime;
            default:
                return 100;
        }
    }
    public UnitBasicType GetUnitBasicType()
    {
        return unitConfig.basicType;
    }
    public float GetCycleHour()
    {
        return holder.unitLinker.unitConfig.updateCycleHour;
    }
    /// <summary>
    /// Matches the holder against a selector in two stages: the basic checks (type, body size,
    /// diet, world) apply every time, and the detailed checks run only when isRequest is set. Each
    /// check either returns false at once or falls through, so reaching the end means a match.
    /// </summary>
    public bool SelectUnit(UnitSelector _unitSelector)
    {
        #region 基础检查

        Config_Unit unitConfig = holder.unitLinker.unitConfig;
        // mask.HasFlag(x) holds when every bit of x lies in the selector's mask, so a selector
        // listing several types accepts any of them.
        if (!_unitSelector.basicType.HasFlag(unitConfig.basicType))
        {
            return false;
        }
        // HasFlag on a zero value is true, so kinds for which GetBodySizeType or GetFoodHabitType
        // returns None pass these two checks whatever the selector lists.
        if (!_unitSelector.bodySizeType.HasFlag(GetBodySizeType()))
        {
            return false;
        }
        if (!_unitSelector.foodHabitType.HasFlag(GetFoodHabitType()))
        {
            return false;
        }
        if (!_unitSelector.Worlds.Contains(holder.World))
        {
            return false;
        }

        #endregion

        #region 判断是否需要词条检查
        // Without isRequest the selector acts only as the basic filter above.
        if (!_unitSelector.isRequest)
        {
            return true;
        }
        #endregion

        #region 词条检查
        #region UnitFlag
        // The flag set is built only when the selector requires some flag; bits from gender,
        // marriage, pregnancy, life state, configs, occupation, faith, virginity, growth, command,
        // debuffs and cause of death are ORed together.
        var needFlag1 = _unitSelector.unitFlag;
        if (needFlag1 != UnitFlag.None)
        {
            UnitFlag flags = UnitFlag.None;
            if (holder.Gender != null)
            {
                flags |= holder.Gender.unitFlag;
            }
            if (holder.unitLinker.IsMarried())
            {
                flags |= UnitFlag.Married;
            }
            else
            {
                flags |= UnitFlag.Unmarried;
            }
            // The type pattern also filters out a null handler, so units without an animal handler
            // get neither Pregnancy nor Unpregnancy.
            if (holder.unitLinker.animalHandler is AnimalHandler animalhandler)
            {
                if (animalhandler.IsPregnancy)
                {
                    flags |= UnitFlag.Pregnancy;
                }
                else
                {
                    flags |= UnitFlag.Unpregnancy;
                }
            }
            // Only Alive, Dying and Dead map to flags; any other life state adds none of the
            // three.
            switch (holder.LifeStatus)
            {
                case LifeStatus.Alive:
                    flags |= UnitFlag.IsAlive;
                    break;
                case LifeStatus.Dying:
                    flags |= UnitFlag.IsDying;
                    break;
                case LifeStatus.Dead:
                    flags |= UnitFlag.IsDead;
                    break;
            }
            flags |= unitConfig.unitFlag;
            if (holder is ResourceNode resourceNode)
            {
                flags |= resourceNode.config.unitFlag;
            }
            Config_Occupation occupation = holder.unitLinker.occupationHandler?.CurrentOccupation;
            if (occupation != null)
            {
                flags |= occupation.unitFlag;
            }

            Config_Faith faith = holder.AttributeHandler.currentFaith;
            if (faith != null)
            {
                flags |= faith.unitFlag;
            }
            if (holder.unitLinker.socialBehaviorHandler != null)
            {
                // IsVirgin is set when the count for the sex behavior as target is zero or absent;
                // units without a social handler never get the flag.
                if (holder.unitLinker.socialBehaviorHandler.behaviors_target.GetValueOrDefault(Config_Level.I.sexBehavior) <= 0)
                {
                    flags |= UnitFlag.IsVirgin;
                }
            }
            if (holder.unitLinker.IsGrowUp())
            {
                flags |= UnitFlag.GrowUp;
            }
            // Units without a war handler count as not commanding.
            if (holder.unitLinker.warBehaviorHandler != null && holder.unitLinker.warBehaviorHandler.IsCommanding)
            {
                flags |= UnitFlag.IsCommander;
            }
            else
            {
                flags |= UnitFlag.IsNotCommander;
            }
            if (holder.unitLinker.buffHandler != null)
            {
                // HaveDebuff is set when any current buff has a negative config.
                if (holder.unitLinker.buffHandler.buffs.Any(a => a.config.isNegative == true))
                {
                    flags |= UnitFlag.HaveDebuff;
                }
            }
            if (holder is Building building)
            {
                flags |= building.config.unitFlag;
            }
            // The stored damage source is tested against the Accident and Natural masks;
            // Accident.HasFlag(x) holds when x lies wholly inside the Accident mask, and a source
            // inside both masks sets both flags.
            if (holder.unitLinker.unitHandler.damageSourceType != DamageSourceType.None)
            {
                if (DamageSourceType.Accident.HasFlag(holder.unitLinker.unitHandler.damageSourceType))
                {
                    flags |= UnitFlag.AccidentDead;
                }
                if (DamageSourceType.Natural.HasFlag(holder.unitLinker.unitHandler.damageSourceType))
                {
                    flags |= UnitFlag.NaturalDead;
                }
            }

            // Every bit the selector requires must be present, e.g. requiring Married and GrowUp
            // rejects a married unit that has not grown up.
            if ((flags & needFlag1) != needFlag1)
            {
                return false;
            }
        }
        #endregion
        #region UnitFlag_2
        // The second flag word is built the same way from its own sources and checked with the
        // same all-bits rule.
        var needFlag2 = _unitSelector.unitFlag_2;
        if (needFlag2 != UnitFlag_2.None)
        {
            UnitFlag_2 flags = UnitFlag_2.None;
            if (holder.Gender != null)
            {
                flags |= holder.Gender.unitFlag_2;
            }

            flags |= unitConfig.unitFlag_2;
            if (holder is ResourceNode resourceNode)
            {
                flags |= resourceNode.config.unitFlag_2;
            }
            Config_Occupation occupation = holder.unitLinker.occupationHandler?.CurrentOccupation;
            if (occupation != null)
            {
                flags |= occupation.unitFlag_2;
            }
            Config_Faith faith = holder.AttributeHandler.currentFaith;
            if (faith != null)
            {
                flags |= faith.unitFlag_2;
            }
            // SpiritualRootAwakened needs an effective feature whose config flag is SpiritualRoot;
            // without a feature handler the unit counts as unawakened.
            if (holder.unitLinker.featureHandler != null && holder.unitLinker.featureHandler.features.Any(a => a.IsEffect && a.config.featureFlag == FeatureFlag.SpiritualRoot))
            {
                flags |= UnitFlag_2.SpiritualRootAwakened;
            }
            else
            {
                flags |= UnitFlag_2.SpiritualRootUnawakened;
            }

            // The society's faith yields one positive and one negative flag: no faith or an empty
            // one gives both "not" flags, a non-paganism faith gives Olympion plus not-Paganism, a
            // paganism faith gives Paganism plus not-Olympion.
            Config_Faith currentFaith = holder.Society?.currentFaith;
            if (currentFaith == null || currentFaith.isEmpty)
            {
                flags |= UnitFlag_2.IsSocietyNotOlympionFaith;
                flags |= UnitFlag_2.IsSocietyNotPaganismFaith;
            }
            else if (!currentFaith.isPaganism)
            {
                flags |= UnitFlag_2.IsSocietyOlympionFaith;
                flags |= UnitFlag_2.IsSocietyNotPaganismFaith;
            }
            else if (currentFaith.isPaganism)
            {
                flags |= UnitFlag_2.IsSocietyPaganismFaith;
                flags |= UnitFlag_2.IsSocietyNotOlympionFaith;
            }


            // Humans can cultivate while their stop-cultivation counter is zero or below.
            if (holder is Human human && human.humanBehaviorHandler.stopCultivationCounter <= 0)
            {
                flags |= UnitFlag_2.CanCultivation;
            }
            // HaveRecipe needs at least one unlocked recipe on the building.
            if (holder is Building building && building.UnlockRecipes.Count > 0)
            {
                flags |= UnitFlag_2.HaveRecipe;
            }

            if ((flags & needFlag2) != needFlag2)
            {
                return false;
            }
        }
        #endregion
        // faith requires an exact match with the current faith; notFaith rejects only that exact
        // faith.
        if (_unitSelector.faith != null && holder.unitLinker.attributeHandler.currentFaith != _unitSelector.faith)
        {
            return false;
        }
        if (_unitSelector.notFaith != null && holder.unitLinker.attributeHandler.currentFaith == _unitSelector.notFaith)
        {
            return false;
        }
        // Every listed feature must be in effect; with no feature handler any entry rejects, and
        // an empty list passes.
        if (_unitSelector.features != null)
        {
            for (int index = 0; index < _unitSelector.features.Count; index++)
            {
                Config_Feature feature = _unitSelector.features[index];
                if (featureHandler == null || !featureHandler.IsFeatureEffect(feature))
                {
                    return false;
                }
            }
        }
        // Rejects only when the list is non-empty and none of its features exists and is in
        // effect.
        if (_unitSelector.featuresOr != null)
        {
            if (_unitSelector.featuresOr.Count > 0 && _unitSelector.featuresOr.All(a =>
                {
                    Feature feature = featureHandler?.GetFeature(a);
                    return feature == null || !feature.IsEffect;
                }))
            {
                return false;
            }
        }
        // Rejects only when every listed feature is in effect; e.g. notFeatures [A, B] with only A
        // in effect passes, and a unit without a feature handler passes.
        if (_unitSelector.notFeatures != null)
        {
            if (_unitSelector.notFeatures.Count > 0)
            {
                bool flag = true;
                for (int index = 0; index < _unitSelector.notFeatures.Count; index++)
                {
                    Config_Feature feature = _unitSelector.notFeatures[index];
                    if (featureHandler == null || !featureHandler.IsFeatureEffect(feature))
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    return false;
                }
            }

        }
        // Each listed buff must exist with a layer above zero.
        if (_unitSelector.buffs != null)
        {
            for (int index = 0; index < _unitSelector.buffs.Count; index++)
            {
                Config_Buff buff = _unitSelector.buffs[index];
                Buff b = buffHandler?.GetBuff(buff);
                if (b == null || b.Layer <= 0)
                {
                    return false;
                }
            }
        }
        // At least one listed buff must exist; unlike the AND list, the layer is not checked here.
        if (_unitSelector.buffsOr != null)
        {
            if (_unitSelector.buffsOr.Count > 0 && _unitSelector.buffsOr.All(a =>
            {
                Buff buff = buffHandler?.GetBuff(a);
                return buff == null;
            }))
            {
                return false;
            }
        }
        // Rejects as soon as any listed buff is present, whatever its layer.
        if (_unitSelector.notBuffsAnd != null)
        {
            for (int index = 0; index < _unitSelector.notBuffsAnd.Count; index++)
            {
                Config_Buff buff = _unitSelector.notBuffsAnd[index];
                if (buffHandler?.GetBuff(buff) != null)
                {
                    return false;
                }
            }
        }
        // Rejects only when every listed buff exists at its maximum layer; one missing or unfilled
        // buff lets the unit through.
        if (_unitSelector.notMaxBuffs != null)
        {
            if (_unitSelector.notMaxBuffs.Count > 0)
            {
                bool flag = true;
                for (int index = 0; index < _unitSelector.notMaxBuffs.Count; index++)
                {
                    Config_Buff buff = _unitSelector.notMaxBuffs[index];
                    Buff target = buffHandler?.GetBuff(buff);
                    if (target == null || !target.IsMaxLayer)
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    return false;
                }
            }
        }



        // Requires the holder to be the very unit UnitControl returns for that preset.
        if (_unitSelector.presetHuman != null && UnitControl.I.GetPresetHuman(_unitSelector.presetHuman) != holder)
        {
            return false;
        }
        // The current age stage must be in the list; an empty list passes.
        if (_unitSelector.ageOr != null)
        {
            if (_unitSelector.ageOr.Count > 0 && !_unitSelector.ageOr.Contains(holder.unitLinker.attributeHandler.CurrentAge))
            {
                return false;
            }

        }
        // A named building config rejects non-buildings and buildings of any other config.
        if (_unitSelector.building != null)
        {
            if (!(holder is Building building))
                return false;
            if (_unitSelector.building != building.config)
            {
                return false;
            }
        }
        // buildingOr.Count is read without a null check, so this list must be set; a non-empty
        // list restricts to buildings whose config it contains.
        if (_unitSelector.buildingOr.Count > 0)
        {
            if(!(holder is Building building))
                return false;
            if (!_unitSelector.buildingOr.Contains(building.config))
            {
                return false;
            }
        }
        // A named Derivant config rejects non-Derivants and any other Derivant config.
        if (_unitSelector.derivant != null)
        {
            if (!(holder is Derivant derivant))
                return false;
            if (_unitSelector.derivant != derivant.config)
            {
                return false;
            }
        }
        // Applies only to rituals: other kinds pass even when the list is non-empty.
        if (_unitSelector.ritualOr != null)
        {
            if (_unitSelector.ritualOr.Count > 0 && holder is Ritual ritual)
            {
                if (!_unitSelector.ritualOr.Contains(ritual.config))
                {
                    return false;
                }
            }

        }
        // Units without a current occupation are rejected whenever the list is non-empty.
        if (_unitSelector.occupationsOr != null)
        {
            if (_unitSelector.occupationsOr.Count > 0)
            {
                Config_Occupation occupation = holder.unitLinker.occupationHandler?.CurrentOccupation;
                if (occupation == null || !_unitSelector.occupationsOr.Contains(occupation))
                {
                    return false;
                }
            }

        }
        // As with rituals, only beasts are tested against this list; other kinds pass.
        if (_unitSelector.beastOr != null)
        {
            if (_unitSelector.beastOr.Count > 0 && holder is Beast beast)
            {
                if (!_unitSelector.beastOr.Contains(beast.config))
                {
                    return false;
                }
            }
        }
        #endregion

        return true;
    }
    /// <summary>
    /// 检查单位是否符合限制条件
    /// </summary>
    /// <param name="_unitChecker"></param>
    /// <returns>是否符合限制条件</returns>
    public bool CheckUnit(UnitChecker _unitChecker)
    {
        // The selector runs first, then attribute and biome conditions; both stages must pass.
        if (!SelectUnit(_unitChecker.unitSelector))
        {
            return false;
        }
        if(!CheckUnitCondition(_unitChecker.attributeRequestGroups, _unitChecker.biomeFlag))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Attribute groups combine as OR of ANDs: a group passes when all its requests pass, and the
    /// unit is rejected only if every group has a failing request. Example: groups [A, B] and [C]
    /// with A and B passing and C failing are accepted; an empty group list is ignored.
    /// </summary>
    public bool CheckUnitCondition(List<AttributeRequestGroup> _attributeRequestGroups, BiomeFlag _biomeFlag)
    {
        if (_attributeRequestGroups != null)
        {
            if (_attributeRequestGroups.Count > 0&& _attributeRequestGroups.All(_requestGroup => _requestGroup.requests.Any(_request => !_request.Check(holder))))
            {
                return false;
            }
        }
        // Uses the map point under the pivot; a missing point or biome rejects, and the biome must
        // contain every bit of the requested flag.
        if (_biomeFlag != BiomeFlag.None)
        {
            MapPoint mapPoint = Map.I.GetMapPoint(GetPivotPos());
            if (mapPoint == null || mapPoint.biome == null || !mapPoint.biome.biomeFlag.HasFlag(_biomeFlag))
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Divides the hourly speed by realTimeToHour, e.g. an hour speed of 6 with a ratio of 2 gives
    /// 3; units without a move handler get 0.
    /// </summary>
    public float GetRealSpeed()
    {
        return GetHourSpeed() / Config_Level.I.realTimeToHour;
    }
    /// <summary>
    /// For humans a preset's own animation wins, children use the per-gender child sheet, and
    /// adults the sheet for gender and current occupation, which is null when that occupation has
    /// no entry. Buildings, rituals and resource nodes fall through to null.
    /// </summary>
    public Config_SpriteSheetAnim SpriteSheetAnim
    {
        get
        {
            Config_SpriteSheetAnim spriteSheetAnim = null;
            

            switch (holder)
            {
                case Beast beast:
                    spriteSheetAnim = beast.config.spriteSheetAnim;
                    break;
                case Derivant derivant:
                    spriteSheetAnim = derivant.config.spriteSheetAnim;
                    break;
                case Ship ship:
                    spriteSheetAnim = ship.config.spriteSheetAnim;
                    break;
                case Human human:
                    {
                        if (human.presetHuman != null && human.presetHuman.spriteSheetAnim != null)
                        {
                            // The preset case returns at once; the other human cases fall through
                            // to the shared return.
                            return human.presetHuman.spriteSheetAnim;
                        }
                        if (!holder.unitLinker.IsGrowUp())
                        {
                            spriteSheetAnim = ConfigTables.I.humanChildSpriteSheetAnimDict[holder.Gender];
                        }
                        else
                        {
                            spriteSheetAnim = ConfigTables.I.humanOccupationSpriteSheetAnimDict[holder.Gender].GetValueOrDefault(holder.unitLinker.occupationHandler.CurrentOccupation);
                        }
                    }
                    break;
            }
            return spriteSheetAnim;
        }
    }
    /// <summary>
    /// Unlike SpriteSheetAnim, adults here use NearestOccupation rather than CurrentOccupation, and
    /// buildings (by spriteIndex), rituals and resource nodes return their static sprite.
    /// </summary>
    public Sprite Sprite	//单位的sprite会受职业影响
    {
        get
        {
            Config_SpriteSheetAnim spriteSheetAnim = null;
            switch (holder)
            {
                case Beast beast:
                    spriteSheetAnim = beast.config.spriteSheetAnim;
                    break;
                case Derivant derivant:
                    spriteSheetAnim = derivant.config.spriteSheetAnim;
                    break;
                case Ship ship:
                    spriteSheetAnim = ship.config.spriteSheetAnim;
                    break;
                case Human human:
                    {
                        if (human.presetHuman != null && human.presetHuman.spriteSheetAnim != null)
                        {
                            spriteSheetAnim = human.presetHuman.spriteSheetAnim;
                        }
                        else if (!holder.unitLinker.IsGrowUp())
                        {
                            spriteSheetAnim = ConfigTables.I.humanChildSpriteSheetAnimDict[holder.Gender];
                        }
                        else
                        {
                            spriteSheetAnim = ConfigTables.I.humanOccupationSpriteSheetAnimDict[holder.Gender].GetValueOrDefault(holder.unitLinker.occupationHandler.NearestOccupation);
                        }
                    }
                    break;
                case Building building:
                    return building.config.sprites[building.spriteIndex];
                case Ritual ritual:
                    return ritual.config.sprite;
                case ResourceNode resourceNode:
                    return resourceNode.Sprite;
            }
            // The world picks the frame: idle in the main world, ascend in the god world, and the
            // dead sprite in any other world. Buildings, rituals and resource nodes return their
            // own sprite above.
            if (holder.World == Config_Level.I.mainWorld)
            {
                return spriteSheetAnim.IdleSprite;
            }
            else if (holder.World == Config_Level.I.godWorld)
            {
                return spriteSheetAnim.ascendSprite;
            }
            else
            {
                return spriteSheetAnim.deadSprite;
            }
        }
    }
    /// <summary>
    /// A Derivant with a source is sized to match the source's height: source height × source Scale
    /// ÷ own height × config scale, e.g. 1.2 × 1 ÷ 0.6 × 0.5 = 1.0. Other kinds start from 1, and
    /// the scale modifier is applied last to every kind.
    /// </summary>
    public float Scale
    {
        get
        {
            float basic = 1;
            if (holder is Derivant derivant)
            {
                if (derivant.source != null)
                {
                    basic = derivant.source.unitLinker.GetHeight() * derivant.source.unitLinker.Scale / GetHeight() * derivant.config.scale;
                }
                else
                {
                    basic = derivant.config.scale;
                }
            }
            return holder.unitLinker.scale.Modify(basic);
        }
    }
    /// <summary>
    /// Averages texture width and height, e.g. 64 by 32 gives 48; kinds outside the listed cases
    /// get 0.
    /// </summary>
    public float BasicViewSize
    {
        get
        {
            float basicViewSize = 0;
            switch (holder)
            {
                case Beast or Derivant or Human or Ship:
                    {
                        Config_SpriteSheetAnim spriteSheetAnim = SpriteSheetAnim;
                        basicViewSize = (spriteSheetAnim.idleTextureRect.width + spriteSheetAnim.idleTextureRect.height) / 2;
                        break;
                    }
                case Building building:
                    basicViewSize = (building.config.textureRect.width + building.config.textureRect.height) / 2;
                    break;

                case Ritual ritual:
                    basicViewSize = (ritual.config.textureRect.width + ritual.config.textureRect.height) / 2;
                    break;
                case ResourceNode resourceNode:
                    basicViewSize = (resourceNode.config.textureRect.width + resourceNode.config.textureRect.height) / 2;
                    break;
            }
            return basicViewSize;
        }
    }
    /// <summary>
    /// Multiplies the base view size by Scale, so scale modifiers and source-matched Derivant sizes
    /// both show up here.
    /// </summary>
    public float ViewSize
    {
        get => BasicViewSize * Scale;
    }
    public Vector2Int BlockSize	 //占格大小
    {
        get => blockSize;
    }
    /// <summary>
    /// Null for kinds without escape settings, that is buildings, ships, resource nodes and
    /// rituals.
    /// </summary>
    public EscapeData EscapeData
    {
        get
        {
            EscapeData escapeData = null;

            switch (holder)
            {
                case Beast beast:
                    escapeData = beast.config.escapeData;
                    break;
                case Derivant derivant:
                    escapeData = derivant.config.escapeData;
                    break;
                case Human human:
                    escapeData = Config_Level.I.humanEscapeData;
                    break;
            }
            return escapeData;
        }
    }
    /// <summary>
    /// Humans use fixed heights (0.8 as a child, 1.2 once grown); sprite-based kinds convert pixels
    /// to world units, e.g. 128 px at 64 px per unit gives 2, while animated kinds read the idle
    /// rect height directly, Derivants adding heightOffset. Unlisted kinds throw.
    /// </summary>
    public float GetHeight()
    {
        switch (holder)
        {
            case Human human:
                {
                    if (!IsGrowUp())
                    {
                        return 0.8f;
                    }
                    return 1.2f;
                }
            case Building building:
                {
                    return building.config.Sprite.rect.height / building.config.Sprite.pixelsPerUnit;
                }
            case Beast beast:
                return beast.config.spriteSheetAnim.idleTextureRect.height;
            case Derivant derivant:
                return derivant.config.spriteSheetAnim.idleTextureRect.height + derivant.config.heightOffset;
            case Ship ship:
                return ship.config.spriteSheetAnim.idleTextureRect.height;
            case ResourceNode resourceNode:
                return resourceNode.Sprite.rect.height / resourceNode.Sprite.pixelsPerUnit;
            case Ritual ritual:
                return ritual.config.sprite.rect.height / ritual.config.sprite.pixelsPerUnit;
        }
        throw new NotImplementedException();
    }
    /// <summary>
    /// Only Derivants read a ground clearance from their animation; every other kind returns 0.
    /// </summary>
    public float GetGroundClearance()
    {
        if (holder is Derivant derivant)
        {
            return derivant.config.spriteSheetAnim.groundClearance;
        }
        return 0;
    }
    /// <summary>
    /// Humans are fixed at Middle; kinds returning None pass any body-size mask in SelectUnit.
    /// </summary>
    public BodySizeType GetBodySizeType()
    {

        switch (holder)
        {
            case Human human:
                return BodySizeType.Middle;
            case Building building:
                return building.config.BodySizeType;
            case Beast beast:
                return beast.config.bodySizeType;
            case ResourceNode resourceNode:
                return resourceNode.config.bodySizeType;
            default:
                return BodySizeType.None;
        }
    }
    /// <summary>
    /// Humans are fixed as omnivorous; kinds other than humans and beasts return None and so pass
    /// any diet mask in SelectUnit.
    /// </summary>
    public FoodHabitType GetFoodHabitType()
    {
        switch (holder)
        {
            case Human human:
                return FoodHabitType.Omnivorous;
            case Beast beast:
                return beast.config.foodHabitType;
            default:
                return FoodHabitType.None;
        }
    }
    /// <summary>
    /// Humans apply the supply-control move-speed modifier to the level base speed, and a Derivant
    /// with a source copies the source's current hour speed; kinds without a movement setting
    /// return 0.
    /// </summary>
    public float GetBasicHourSpeed()
    {
        switch (holder)
        {
            case Human human:
                return Level.I.supplyControl.humanMoveSpeed.Modify(Config_Level.I.humanHourSpeed);
            case Beast beast:
                return beast.config.hourSpeed;
            case Derivant derivant:
                if (derivant.source != null)
                {
                    return derivant.source.unitLinker.GetHourSpeed();
                }
                return derivant.config.hourSpeed;
            case Ship ship:
                return ship.config.hourSpeed;
        }
        return 0;
    }
    /// <summary>
    /// Derivants extend the base distance by their grid range in cells, e.g. range 2 with grid size
    /// 4 and a base of 10 gives 18.
    /// </summary>
    public int GetSocialMaxDistance()
    {
        return holder is Derivant derivant ? derivant.config.socialGridRange * Config_Level.I.gridSize + Config_Level.I.socialMaxDistance : Config_Level.I.socialMaxDistance;
    }
    /// <summary>
    /// Non-Derivants use a grid range of 1.
    /// </summary>
    public int GetSocialGridRange()
    {
        return holder is Derivant derivant ? derivant.config.socialGridRange : 1;
    }
    /// <summary>
    /// Buildings report their owning family and humans their own; other kinds return null.
    /// </summary>
    public Family GetFamily()
    {
        switch (holder)
        {
            case Building building:
                return building.FamilyOwner;
            case Human human:
                return human.societyHandler.family;
        }
        return null;
    }
    /// <summary>
    /// Ships take their port's society and Derivants their pet owner's; a missing port or owner
    /// gives null.
    /// </summary>
    public Society GetSociety()
    {
        switch (holder)
        {
            case Building building:
                return building.SocietyOwner;
            case Human human:
                return human.societyHandler.Society;
            case Ship ship:
                return ship.port?.SocietyOwner;
            case Derivant derivant:
                return derivant.petBehaviorHandler.owner?.Society;
        }
        return null;
    }
    public bool IsAutoCreateFamily()
    {
        return holder is Human;
    }
    /// <summary>
    /// Buildings count as grown once built or upgraded from base, and kinds without a growth stage
    /// count as grown; this drives the child modifiers in GetDamage and GetArmor and the human
    /// height and sprite choice.
    /// </summary>
    public bool IsGrowUp()	//全世界统一
    {
        switch (holder)
        {
            case Human human:
                return human.humanBehaviorHandler.isGrowUp;
            case Building building:
                return building.IsBuildCompleteOrUpgradeFromBase;
        }
        return true;
    }
    /// <summary>
    /// Kinds without attack data get a new default instance on each read, so edits to it are not
    /// kept.
    /// </summary>
    public AttackBehaviorData AttackBehaviorData
    {
        get
        {
            switch (holder)
            {
                case Human human:
                    return occupationHandler.CurrentOccupation.attackBehaviorData;
                case Beast beast:
                    return beast.config.attackBehaviorData;
                case Derivant derivant:
                    return derivant.config.attackBehaviorData;
            }
            return new AttackBehaviorData();
        }
    }
    /// <summary>
    /// Buildings search from twice their larger side plus 10, e.g. a 3×5 building gives 20; all
    /// other kinds use 10.
    /// </summary>
    public float GetRange()		//获取搜索距离
    {
        float range = 10;
        if (holder is Building building)
        {
            range = Mathf.Max(building.config.Size.x, building.config.Size.y) * 2 + 10;
        }
        return range;
    }
    /// <summary>
    /// Beasts, ships and rituals return null, and OnHurt then plays no sound.
    /// </summary>
    public SoundEffectConfig GetHitSound()
    {
        switch (holder)
        {
            case Human human:
                return Art_Level.I.humanHitSound;
            case Building building:
                return building.config.hitSound;
            case ResourceNode resourceNode:
                return resourceNode.config.hitSound;
            case Derivant derivant:
                return derivant.config.hitSound;
        }
        return null;
    }
    public Vector2 GetMoveDir()
    {
        return moveBehaviorHandler?.moveDir ?? Vector2.zero;
    }
    /// <summary>
    /// Only a building still in its plan stage reports true.
    /// </summary>
    public bool CantNotBeDamaged()
    {
        if(!(holder is Building building))
        {
            return false;
        }
        return building.IsPlanStage;
    }
    /// <summary>
    /// Raises the parameterless DayUpdate event for whatever handlers subscribed to it.
    /// </summary>
    public void DayUpdate()
    {
        Invoke(UnitEventType.DayUpdate);
    }
    /// <summary>
    /// unitHandler must exist; the move handler's update is skipped for units without one.
    /// </summary>
    public void CycleUpdate()
    {
        unitHandler.OnCycleUpdate();
        moveBehaviorHandler?.OnCycleUpdate();
    }

    /// <summary>
    /// blockSize is recomputed after loading because it is derived from config and Scale; the view
    /// handler must exist, while the social handler is optional.
    /// </summary>
    public void OnAfterDeserialize()
    {
        RefreshBlockSize();
        unitViewHandler.OnAfterDeserialize();
        socialBehaviorHandler?.OnAfterDeserialize();

    }
    /// <summary>
    /// Registers the unit, sizes its footprint, then raises Init with the parents as a (UnitBase,
    /// UnitBase) tuple, both null for units made without parents; only listeners registered with
    /// that tuple type receive it.
    /// </summary>
    public void Init(UnitBase _father = null, UnitBase _mother = null)
    {
        UnitControl.I.AddUnit(holder);
        RefreshBlockSize();
        Invoke(UnitEventType.Init, (_father, _mother));

        // Buildings start at 1 health and other kinds at full health; because this runs after the
        // Init event, HealthMax already includes changes made by Init listeners.
        if (holder is Building)
        {
            attributeHandler.health = 1;
        }
        else
        {
            attributeHandler.health = attributeHandler.HealthMax;
        }
    }
    /// <summary>
    /// Removes only negative buffs, then refills health; buffHandler must exist.
    /// </summary>
    public void HealAllStatus()
    {
        buffHandler.RemoveBuffs(a => a.config.isNegative);
        attributeHandler.health = attributeHandler.HealthMax;
    }
    /// <summary>
    /// The unit's own UnitChange listeners run first, including the battle-power reset, then the
    /// level-wide callback if one is set.
    /// </summary>
    public void UnitChange()
    {
        Invoke(UnitEventType.UnitChange);
        Level.I.LevelLinker.OnUnitChange?.Invoke(holder);
    }
    #region 快捷取值依赖，具体参考说明文档
    /// <summary>
    /// These getters read unitHandler directly, so it must exist before any of them is called.
    /// </summary>
    public int GetID()
    {
        return unitHandler.id;
    }
    public Config_Gender GetGender()
    {
        return unitHandler.gender;
    }
    public Vector2 GetDetailPos() 
    {
        return unitHandler.detailPos;
    }
    public Vector2Int GetCenterPos()
    {
        return unitHandler.CenterPos;
    }
    public Vector2Int GetPivotPos()
    {
        return unitHandler.PivotPos;
    }
    public Vector2Int GetSize()
    {
        return unitHandler.size;
    }
    public Config_World GetWorld()
    {
        return unitHandler.world;
    }
    #endregion
    #region 函数注入
    #region 生命周期
    public void SpawnInMainWorld(Vector2Int _pos, bool _isLevelInit = false)
    {
        unitHandler.SpawnInMainWorld(_pos, _isLevelInit);
    }
    public void Revive(OnceEffectCallback _callback)
    {
        unitHandler.Revive(_callback);
    }
    #endregion
    #region 治疗
    public void FirstAid(OnceEffectCallback _callBack = null)
    {
        unitHandler.FirstAid(_callBack);
    }
    /// <summary>
    /// Heals by the resource's medicant amount and lowers debuff layers; units without a buff
    /// handler only get the health.
    /// </summary>
    public void BeTreat(Config_Resource _resource)
    {
        attributeHandler.RawAttributeModify(AttributeType.Health, _resource.medicantHealHealth, AttributeModifySourceType.None);
        buffHandler?.TreatBuff(_resource.medicantHealDebuffLayer);
    }
    /// <summary>
    /// As BeTreat, but first aid runs between the heal and the debuff treatment.
    /// </summary>
    public void BeEmergencyTreat(Config_Resource _resource)
    {
        attributeHandler.RawAttributeModify(AttributeType.Health, _resource.medicantHealHealth, AttributeModifySourceType.None);
        FirstAid(null);
        buffHandler?.TreatBuff(_resource.medicantHealDebuffLayer);
    }
    /// <summary>
    /// Runs a pray behavior for the given faith, then adds the potion's devotion to that faith;
    /// without a personal behavior handler only the devotion changes.
    /// </summary>
    public void BeRedemption(Config_Faith _faith,Config_Resource _resource,LocalizeText _logName)
    {
        ExecutePersonalBehavior(new PersonalBehaviorData()
        {
            behavior = Config_Level.I.prayBehavior,
            faith = _faith,
            logName=_logName
        });
        attributeHandler.ModifyFaithDevotion(_faith, _resource.potionAddDevotion);
    }
    #endregion
    #region 神性
    /// <summary>
    /// A unit already in Ascend returns at once. Otherwise the status changes before the world
    /// move, buff and feature views are hidden, ExitMainWorld fires and the view refreshes.
    /// </summary>
    public void AscendToHeaven()
    {
        if (unitHandler.LifeStatus == LifeStatus.Ascend)
            return;
        unitHandler.LifeStatus = LifeStatus.Ascend;
        UnitControl.I.ChangeWorld(holder, Config_Level.I.godWorld);
        holder.unitLinker.buffHandler?.HideViews();
        holder.unitLinker.featureHandler?.HideViews();
        Invoke(UnitEventType.ExitMainWorld);
        RefreshView(false);
    }
    /// <summary>
    /// Same sequence as AscendToHeaven but into the empty world with the Empty status; repeat calls
    /// return at once.
    /// </summary>
    public void EnterEmptyWorld()
    {
        if (unitHandler.LifeStatus == LifeStatus.Empty)
            return;
        unitHandler.LifeStatus = LifeStatus.Empty;
        UnitControl.I.ChangeWorld(holder, Config_Level.I.emptyWorld);
        holder.unitLinker.buffHandler?.HideViews();
        holder.unitLinker.featureHandler?.HideViews();
        Invoke(UnitEventType.ExitMainWorld);
        RefreshView(false);
    }
    #endregion
    #region 分裂相关
    /// <summary>
    /// Clones the holder into a new Human with copied names or a Beast with the same config, hands
    /// it a fresh id, copies gender and core attributes, runs Init, adds every non-unique feature,
    /// spawns it near the holder and heals it fully; other kinds throw.
    /// </summary>
    public void Fission()
    {
        UnitBase unit = null;
        switch (holder)
        {
            case Human:
                {
                    Human human = new Human();
                    human.Create();
                    // The post-increment hands out the current counter value and advances it for
                    // the next human.
                    human.unitHandler.id = UnitControl.I.humanIdCounter++;
                    human.lastName = (holder as Human).lastName;
                    human.firstName = (holder as Human).firstName;
                    unit = human;
                }
                break;
            case Beast beast:
                {
                    Beast newBeast = new Beast()
                    {
                        config = beast.config
                    };
                    newBeast.Create();
                    newBeast.unitHandler.id = UnitControl.I.beastIdCounter++;
                    unit = newBeast;
                }
                break;
            default:
                throw new NotImplementedException();
        }
        // Gender and attributes are copied before Init, so Init listeners and the health setup see
        // the copied values.
        unit.unitLinker.unitHandler.gender = holder.Gender;
        AttributeHandler attributes = unit.AttributeHandler;
        attributes.healthMax = holder.AttributeHandler.healthMax;
        attributes.charm = holder.AttributeHandler.charm;
        attributes.strength = holder.AttributeHandler.strength;
        attributes.wisdom = holder.AttributeHandler.wisdom;
        attributes.happiness = holder.AttributeHandler.happiness;
        attributes.lifetime = holder.AttributeHandler.lifetime;
        attributes.age = holder.AttributeHandler.age;
        // ToArray gives the clone its own devotion array rather than the holder's.
        attributes.faithDevotions = holder.AttributeHandler.faithDevotions.ToArray();
        attributes.currentFaith = holder.AttributeHandler.currentFaith;

        unit.unitLinker.Init(null, null);
        foreach (var i in holder.unitLinker.featureHandler.features.ToArray())
        {
            // Features flagged isOnlyOne on their base feature stay with the original; all others
            // are re-created on the clone with the same config and genes.
            if (!i.config.BaseFeature.isOnlyOne)
            {
                unit.unitLinker.featureHandler.AddFeature(new Feature
                {
                    config = i.config,
                    genes= i.genes
                });
            }
        }
        var pos = Map.I.FindNearestStandablePos(unit.unitLinker.unitConfig.moveTilemapLayer, holder.PivotPos, Vector2Int.one, 10, a => a == holder.PivotPos);
        unit.unitLinker.SpawnInMainWorld(pos, false);
        // Healing after spawning clears negative buffs the clone may have picked up and resets
        // health to its maximum.
        unit.unitLinker.HealAllStatus();
        // The Fission event and the log entry belong to the original unit and come after the clone
        // is in the world.
        holder.unitLinker.Invoke(UnitEventType.Fission);
        holder.unitLinker.animalHandler?.LogEvent(Config_LocalizedText.I.split.Text);
    }
    #endregion
    #region 受伤
    /// <summary>
    /// Damage without a provider: applies the hurt, then starts dying once health is zero or below;
    /// OnHurt alone does not start dying.
    /// </summary>
    public void TakeDamage(int _damage, DamageSourceType _type, bool _withoutView = false)
    {
        OnHurt(null, _damage, _type, _withoutView);
        if (holder.AttributeHandler.Health <= 0)
        {
            holder.unitLinker.Dying(_type, _withoutView);
        }
    }
    /// <summary>
    /// Hurt listeners run before health drops, so they see the pre-damage value; their argument is
    /// an (IDamageProvider, int, DamageSourceType) tuple.
    /// </summary>
    public void OnHurt(IDamageProvider _damageProvider, int _damage, DamageSourceType _type, bool _withoutView = false)
    {
        holder.unitLinker.Invoke(UnitEventType.Hurt, (_damageProvider, _damage, _type));
        holder.AttributeHandler.RawAttributeModify(AttributeType.Health, -_damage, AttributeModifySourceType.None);

        // With _withoutView set, the health change still happens but the hurt visual and sound are
        // skipped.
        if (!_withoutView)
        {
            holder.unitLinker.unitViewHandler.OnHurt(_damage, _type);
            SoundEffectConfig soundEffect = holder.unitLinker.GetHitSound();
            if (soundEffect != null)
            {
                // The sound is moved to the holder's view position when it is enabled.
                SoundManager.Instance.PlaySoundEffect(soundEffect).OnEnable(a => a.transform.position = holder.ViewPos);
            }
        }
    }
    #endregion
    #region 坐标
    public void SetDetailPos(Vector2 _pos, bool _isJumpPoint = true)
    {
        unitHandler?.SetDetailPos(_pos, _isJumpPoint);
    }
    #endregion
    #region 死亡
    public void Dying(DamageSourceType _damageSourceType, bool _withoutView = false)
    {
        unitHandler.Dying(_damageSourceType, _withoutView);
    }
    public void TryDead(DamageSourceType _damageSourceType, bool _withoutView = false)
    {
        unitHandler.TryDead(_damageSourceType, _withoutView);
    }
    #endregion
    #region 属性
    /// <summary>
    /// Skipped when the unit has no attribute handler.
    /// </summary>
    public void RawAttributeModify(AttributeType _attributeType, int _value, AttributeModifySourceType _source)
    {
        attributeHandler?.RawAttributeModify(_attributeType, _value, _source);
    }
    #endregion
    #region 计算属性
    #region 攻击力
    /// <summary>
    /// A Derivant with a source takes the source's final damage as its base, so the source's
    /// modifiers are already inside it before its own are applied in GetDamage.
    /// </summary>
    public float GetBasicDamage()
    {
        switch (holder)
        {
            case Human human:
                return Config_Level.I.humanAttackPower;
            case Beast beast:
                return beast.config.attackPower;
            case Derivant derivant:
                if (derivant.source != null)
                {
                    return derivant.source.unitLinker.GetDamage().finial;
                }
                return derivant.config.damage;
        }
        return 0;
    }
    /// <summary>
    /// Adds the child, strength and every extra modifier into one ValueModifier and applies it once
    /// to the base; grown units get an empty child modifier, and the struct keeps the parts for
    /// display.
    /// </summary>
    public DamageStruct GetDamage()
    {
        DamageStruct damageStruct = new DamageStruct()
        {
            basic = holder.unitLinker.GetBasicDamage(),
            childModifier =holder.unitLinker.IsGrowUp()?new ValueModifier(): Config_Level.I.childDamageModifier,
            strengthModifier = attributeHandler.StrengthConfig.damage,
            others = holder.unitLinker.damage
        };
        ValueModifier values = new ValueModifier();
        values += damageStruct.childModifier;
        values += damageStruct.strengthModifier;
        foreach (var i in damageStruct.others)
        {
            values += i.Item1;
        }
        damageStruct.finial = values.Modify(damageStruct.basic);
        return damageStruct;
    }
    #endregion
    #region 护甲
    /// <summary>
    /// Humans have a flat base armor of 1; a Derivant with a source inherits the source's final
    /// armor.
    /// </summary>
    public float GetBasicArmor()
    {
        switch (holder)
        {
            case Human human:
                return 1;
            case Beast beast:
                return beast.config.armor;
            case Building building:
                return building.config.armor;
            case Derivant derivant:
                if (derivant.source != null)
                {
                    return derivant.source.unitLinker.GetArmor().finial;
                }
                return derivant.config.armor;
            case ResourceNode resourceNode:
                return resourceNode.config.armor;
            case Ship ship:
                return ship.config.armor;
            case Ritual ritual:
                return ritual.config.armor;
        }
        return 0;
    }
    /// <summary>
    /// Built like GetDamage from the armor-side modifiers, all summed before the single Modify
    /// call.
    /// </summary>
    public ArmorStruct GetArmor()
    {
        ArmorStruct armorStruct = new ArmorStruct()
        {
            basic = holder.unitLinker.GetBasicArmor(),
            childModifier =holder.unitLinker.IsGrowUp()?new ValueModifier(): Config_Level.I.childArmorModifier,
            strengthModifier = attributeHandler.StrengthConfig.armor,
            others = holder.unitLinker.armor
        };
        ValueModifier values = new ValueModifier();
        foreach (var i in armorStruct.others)
        {
            values += i.Item1;
        }
        values += armorStruct.childModifier;
        values += armorStruct.strengthModifier;
        armorStruct.finial = values.Modify(armorStruct.basic);
        return armorStruct;
    }
    #endregion
    #region 小时速度
    /// <summary>
    /// Reads the move handler's current hour speed; units without one report 0.
    /// </summary>
    public float GetHourSpeed()
    {
        return moveBehaviorHandler?.hourSpeed??0;
    }
    #endregion
    #region 战力
    /// <summary>
    /// Cached product of final damage, final armor and max health over 100, e.g. 10 × 2 × 150 / 100
    /// = 30; the cache stays until MarkBattlePowerStale runs, which happens on each UnitChange
    /// event and on the attribute types listed below.
    /// </summary>
    public float BattlePower
    {
        get
        {
            if (battlePowerCache.HasValue)
            {
                return battlePowerCache.Value;
            }

            float result = (GetDamage().finial * GetArmor().finial) * attributeHandler.HealthMax / 100f;
            battlePowerCache = result;
            return result;
        }
    }

    public void MarkBattlePowerStale()
    {
        battlePowerCache = null;
    }

    /// <summary>
    /// Only Strength and HealthMax changes clear the cache through this method.
    /// </summary>
    public void MarkBattlePowerStaleIfAttributeAffectsCombat(AttributeType attributeChange)
    {
        if (attributeChange == AttributeType.Strength || attributeChange == AttributeType.HealthMax)
        {
            MarkBattlePowerStale();
        }
    }

    /// <summary>
    /// Null means the battle power has to be computed on the next read.
    /// </summary>
    private float? battlePowerCache;
    #endregion
    #region 工作速度
    /// <summary>
    /// Adds the wisdom config's work-speed modifier to the workSpeed field and applies the total to
    /// a base of 1.
    /// </summary>
    public float GetWorkSpeed()
    {
        return (attributeHandler.WisdomConfig.workSpeed + workSpeed).Modify(1);
    }
    #endregion
    #endregion
    #region 文本
    /// <summary>
    /// Alive units show the health label with current and max, e.g. " (45/100)"; the other listed
    /// states map to fixed texts, and any other state gets an empty text.
    /// </summary>
    public LocalizeText HealthDescription
    {
        get
        {
            switch (holder.LifeStatus)
            {
                case LifeStatus.Alive:
                    {
                        return new LocalizeText()
                        {
                            content = "{0}" + string.Format(" ({0}/{1})", holder.AttributeHandler.Health, holder.AttributeHandler.HealthMax),
                        }.AddSubText("0", holder.AttributeHandler.HealthConfig.DisplayName);
                    }
                case LifeStatus.Dead:
                    return Config_LocalizedText.I.unitDeadText.Text;
                case LifeStatus.Empty:
                    return Config_LocalizedText.I.unitLeaveText.Text;
                case LifeStatus.Ascend:
                    return Config_LocalizedText.I.unitAscendText.Text;
                case LifeStatus.Dying:
                    return Config_LocalizedText.I.unitDyingText.Text;
            }
            return new LocalizeText();
        }
    }
    /// <summary>
    /// Humans label the line with their age-stage name and other kinds with a generic age label;
    /// rituals show rounded elapsed hours over their maximum, e.g. 12.6 of 48 gives "(13/48)",
    /// while buildings, resource nodes and ships show age alone. Unlisted kinds throw.
    /// </summary>
    public LocalizeText AgeDescription
    {
        get
        {
            switch (holder)
            {
                case Human human:
                    {
                        var text= new LocalizeText()
                        {
                            content = "{" + 0 + "}" + string.Format("({0}/{1})", attributeHandler.Age, attributeHandler.Lifetime),
                            localizeTexts =new List<SerializableKeyValue<string, LocalizeText>>()
                            {
                                new SerializableKeyValue<string, LocalizeText>("0", attributeHandler.CurrentAge.DisplayName),
                            }
                        };
                        
                        return text;
                    }
                case Beast or Derivant:
                    {
                        return new LocalizeText()
                        {
                            content = "{" + 0 + "}" + string.Format("({0}/{1})", attributeHandler.Age, attributeHandler.Lifetime),
                            localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>()
                            {
                                new SerializableKeyValue<string, LocalizeText>("0", Config_LocalizedText.I.ageText.Text),
                            }
                        };
                    }
                case Building building:
                    {
                        return new LocalizeText()
                        {
                            content = "{" + 0 + "}" + string.Format("({0})", attributeHandler.Age),
                            localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>()
                            {
                                new SerializableKeyValue<string, LocalizeText>("0", Config_LocalizedText.I.ageText.Text),
                            }
                        };
                    }
                case Ritual ritual:
                    {
                        return new LocalizeText()
                        {
                            content = "{" + 0 + "}" + string.Format("({0}/{1})", Mathf.RoundToInt(ritual.durationHour), ritual.config.MaxExistDurationHour),
                            localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>()
                            {
                                new SerializableKeyValue<string, LocalizeText>("0", Config_LocalizedText.I.ageText.Text),
                            }
                        };
                    }
                case ResourceNode or Ship:
                    {
                        return new LocalizeText()
                        {
                            content = "{" + 0 + "}" + string.Format("({0})", attributeHandler.Age),
                            localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>()
                            {
                                new SerializableKeyValue<string, LocalizeText>("0", Config_LocalizedText.I.ageText.Text),
                            }
                        };
                    }
                default:
                    throw new NotImplementedException();
            }
        }
    }
    /// <summary>
    /// True while the move handler's busy counter is above zero; units without a move handler are
    /// never busy.
    /// </summary>
    public bool IsBusy
    {
        get => moveBehaviorHandler != null && moveBehaviorHandler.busyCounter>0;
    }
    /// <summary>
    /// The unit holding this one, through the animal handler; null when none or when there is no
    /// animal handler.
    /// </summary>
    public UnitBase Container
    {
        get => animalHandler?.container;
    }
    #endregion
    #region 表现相关
    /// <summary>
    /// A contained unit reports its container's position so it follows whatever holds it; otherwise
    /// the last view snapshot is used.
    /// </summary>
    public Vector3 GetViewPos(){
		UnitBase container = Container;
		if (container != null)
		{
			return container.ViewPos;
		}
		return unitViewHandler.snapshot.pos;
	}

	public Quaternion GetViewRotation()
	{
		return unitViewHandler.snapshot.rotation;
	}

	public Vector3 GetTopViewPos()
	{
		return unitViewHandler.snapshot.topPos;
	}

	/// <summary>
	/// Same container rule as GetViewPos, but for the center position.
	/// </summary>
	public Vector3 GetCenterViewPos(){
		UnitBase container = Container;
		if (container != null)
		{
			return container.ViewCenterPos;
		}
		return unitViewHandler.snapshot.centerPos;
	}

	public Vector3 GetPanelViewPos()
	{
		return unitViewHandler.snapshot.panelPos;
	}

	/// <summary>
	/// Without a view, falls back to the pivot cell placed on the XZ plane at height 0.
	/// </summary>
	public Vector3 GetRendererPos()
	{
		return unitViewHandler?.unitView?.RendererPos ?? new Vector3(GetPivotPos().x, 0, GetPivotPos().y);
	}
	#endregion
	#region 面板相关
	public void RefreshView(bool _isLevelInit = false)
    {
        unitViewHandler?.RefreshView(_isLevelInit);
    }
    #endregion
    #region 社交相关
    /// <summary>
    /// Any couple relationship whose target is not Dead counts, so a unit whose partners have all
    /// died is unmarried; units without a social handler return false.
    /// </summary>
    public bool IsMarried()
    {
        if (socialBehaviorHandler == null)
        {
            return false;
        }
        List<Relationship> couples = socialBehaviorHandler.coupleRelationships;
        for (int i = 0; i < couples.Count; i++)
        {
            if (couples[i].target.LifeStatus != LifeStatus.Dead)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Runs the behavior only when the handler's pass check accepts it; the return value says
    /// whether it ran.
    /// </summary>
    public bool TrySocial(UnitBase _target, Config_SocialBehavior _behavior, int _correctValue = 0)
    {
        var handler = socialBehaviorHandler;
        if (handler != null && handler.IsBehaviorPass(_behavior, holder, _target, _correctValue))
        {
            handler.Social(_target, _behavior);
            return true;
        }
        return false;
    }
    public void AddSpecialRelationship(UnitBase _target, SpecialRelationship _specialRelationship)
    {
        socialBehaviorHandler?.AddSpecialRelationship(_target, _specialRelationship);
    }
    public void RemoveSpecialRelationship(UnitBase _target, SpecialRelationship _specialRelationship)
    {
        socialBehaviorHandler?.RemoveSpecialRelationship(_target, _specialRelationship);
    }
    public void BeSocialed(UnitBase _source)
    {
        socialBehaviorHandler?.BeSocialed(_source);
    }
    #endregion
    #region 个人行为
    public void ExecutePersonalBehavior(PersonalBehaviorData _data)
    {
        personalBehaviorHandler?.ExecutePersonalBehavior(_data);
    }
    public void StartCollectivePray(CollectivePrayData _data, float _minRange)
    {
        personalBehaviorHandler?.StartCollectivePray(_data, _minRange);
    }
    public void EndCollectivePray(CollectivePrayData _data)
    {
        personalBehaviorHandler?.EndCollectivePray(_data);
    }
    public void JoinGathering(Building _building)
    {
        personalBehaviorHandler?.JoinGathering(_building);
    }
    public void LeaveGathering(Building _building)
    {
        personalBehaviorHandler?.LeaveGathering(_building);
    }
    public void JoinRitual(Ritual _ritual)
    {
        personalBehaviorHandler?.JoinRitual(_ritual);
    }
    public void LeaveRitual(Ritual _ritual)
    {
        personalBehaviorHandler?.LeaveRitual(_ritual);
    }
    #endregion
    #region Buff
    /// <summary>
    /// Refreshes the panel, then raises UnitChange, which also clears the battle-power cache.
    /// </summary>
    public void BuffChange()
    {
        unitViewHandler.OnPanelRefresh();
        UnitChange();
    }
    #endregion
    #region Event事件
    /// <summary>
    /// Combines with any delegate already stored for the type; the cast assumes it is an
    /// Action&lt;T&gt;, so adding a listener of a different signature to a type already in use
    /// throws.
    /// </summary>
    public void AddListener<T>(UnitEventType type, Action<T> listener)
    {
        if (eventMap.TryGetValue(type, out Delegate value))
        {
            eventMap[type] = (Action<T>)value + listener;
        }
        else
        {
            eventMap[type] = listener;
        }
    }
    /// <summary>
    /// Removing the last listener stores null under the key rather than deleting it; Invoke then
    /// finds nothing to call, and a later AddListener combines with the null normally.
    /// </summary>
    public void RemoveListener<T>(UnitEventType type, Action<T> listener)
    {
        if (eventMap.TryGetValue(type, out var value))
        {
            eventMap[type] = (Action<T>)value - listener;
        }
    }
    /// <summary>
    /// The as-cast means an argument type that does not match the registered signature does
    /// nothing.
    /// </summary>
    public void Invoke<T>(UnitEventType type, T arg)
    {
        if (eventMap.TryGetValue(type, out var value) && value as Action<T> is Action<T> func)
        {
            func(arg);
        }
    }
    /// <summary>
    /// Parameterless counterpart of the generic AddListener, with the same rule that the stored
    /// delegate must already be a plain Action.
    /// </summary>
    public void AddListener(UnitEventType type, Action listener)
    {
        if (eventMap.TryGetValue(type, out Delegate value))
        {
            eventMap[type] = (Action)value + listener;
        }
        else
        {
            eventMap[type] = listener;
        }
    }
    public void RemoveListener(UnitEventType type, Action listener)
    {
        if (eventMap.TryGetValue(type, out var value))
        {
            eventMap[type] = (Action)value - listener;
        }
    }
    /// <summary>
    /// Fires only listeners stored as a plain Action; types registered with the generic overload
    /// are skipped.
    /// </summary>
    public void Invoke(UnitEventType type)
    {
        if (eventMap.TryGetValue(type, out var value) && value as Action is Action func)
        {
            func();
        }
    }
    #endregion
    #endregion

    #region 私有方法
    /// <summary>
    /// Takes the config footprint for the holder's kind; kinds not listed keep a zero size.
    /// </summary>
    public void RefreshBlockSize()
    {
        Vector2Int _blockSize = new Vector2Int();
        switch (holder)
        {
            case Beast beast:
                _blockSize = beast.config.blockSize;
                break;
            case Building building:
                _blockSize = building.config.BlockSize;
                break;
            case Derivant derivant:
                _blockSize = derivant.config.blockSize;
                break;
            case ResourceNode resourceNode:
                _blockSize = resourceNode.config.blockSize;
                break;
            case Ship ship:
                _blockSize = ship.config.blockSize;
                break;
            case Human:
                _blockSize = Config_Level.I.humanSize;
                break;
            case Ritual r:
                _blockSize = r.config.BlockSize;
                break;
        }
        // Scales the footprint by Scale and rounds each axis, e.g. 2×3 at scale 1.2 gives (2.4,
        // 3.6) and rounds to (2, 4).
        blockSize = Vector2Int.RoundToInt((Vector2)_blockSize * Scale);
    }
    /// <summary>
    /// Notifies each buff and each feature, then the panel if one exists; the buff and feature
    /// handlers must both be present.
    /// </summary>
    public void OnViewSizeChange()
    {
        foreach (var i in buffHandler.buffs)
        {
            i.OnViewSizeChange();
        }
        foreach (var i in featureHandler.features)
        {
            i.OnViewSizeChange();
        }
        unitViewHandler.unitPanel?.OnViewSizeChange();
    }
    #endregion
}
