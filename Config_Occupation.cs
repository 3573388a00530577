/*
 * Defines one occupation: unit flags, unlock requirements, resource costs, work behaviors, pay and
 * stat modifiers. It also links to the occupation it upgrades into, the one before it, and the one
 * it leads. Occupations form chains through upgradeOccupation and lastOccupation. Upgrade fills
 * lastOccupation by searching the table for the occupation that upgrades into this one, and
 * BaseOccupation follows lastOccupation back to the start of the chain. Localization adds the
 * first-touch text entries to the base entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Config/Occupation")]
public class Config_Occupation : Config_Detail
{
    public CombinedText firstTouchText;
    
    //具有相同order的职业的，其首要属性解锁条件一样
    public int order;

    public bool isBaseOccupation;
    
    public UnitFlag unitFlag;

    public UnitFlag_2 unitFlag_2;

    public AttackBehaviorData attackBehaviorData;

    public bool isTechLock;
    public bool canBeWarCapital;
    public FaithRequest faithRequest;
    public List<AttributeRequest> attributeRequests;
    public List<SerializableKeyValue<Config_Resource, int>> resourceCosts;

    public bool isNeedBuilding;
    //有预置就建筑不必有该建筑
    public bool havePreset;
    public int presetCount = 1;

    //这个职业的梯队数量
    public int humanCountAddition;

    public List<WorkBehavior> workBehaviors;

    //无义务状态下全职工作
    public int salary;
    public int hungryCost;
    public int happinessCost;

    //静态属性
    public ValueModifier damageModifier;
    public ValueModifier armorModifier;
    public ValueModifier moveSpeedModifier;

    //动态属性
    public ValueModifier workHourModifier;

    public Config_Occupation BaseOccupation
    {
        get
        {
            var base_ = this;
            // The walk stops only at an occupation with no previous one, so it assumes the
            // lastOccupation links form no cycle.
            while (base_.lastOccupation != null)
            {
                base_ = base_.lastOccupation;
            }
            return base_;
        }
    }
    
    public bool IsCaptain => unitFlag.HasFlag(UnitFlag.IsCaptain);
    public bool IsSoldier => unitFlag.HasFlag(UnitFlag.IsSoldier);
    /// <summary>
    /// A society with an adult in such an occupation counts as at war.
    /// </summary>
    public bool CanBeWarCapital => canBeWarCapital;

    /// <summary>
    /// Empty means this is the level's default occupation, compared by reference.
    /// </summary>
    public bool IsEmpty => this == Config_Level.I.defaultOccupation;

    public Config_Occupation leadOccupation;
    public int leadCount;

    public Config_Occupation upgradeOccupation;
    public Config_Occupation lastOccupation;
    public int upgradeDay;
    public Sprite sceneIcon;

    public string unlockAchievementKey;
    
    /// <summary>
    /// A preset counts only when no building is required, whatever havePreset says.
    /// </summary>
    public bool HavePreset => !isNeedBuilding && havePreset;

    public bool IsUnlock(Society _society)
    {
        // Without a tech lock any society passes, even null; a locked occupation needs a society
        // whose unlock list holds it.
        return !isTechLock || (_society != null && _society.societyLinker.unlockOccupations.Contains(this));
    }

    public void Upgrade()
    {
        // Takes the first table entry whose upgrade target is this occupation, or null when none
        // matches; any later match is ignored.
        lastOccupation = ConfigTables.I.occupations.Find(a => a.upgradeOccupation == this);
    }
    
    protected override string I2GroupName => "Occupation";
    public override List<I2Data> I2Datas
    {
        get
        {
            var i2Datas = base.I2Datas;
            // Appends the first-touch text's entries, built for this asset, after the base
            // localization entries.
            i2Datas.AddRange(firstTouchText.GetI2Datas(this));
            return i2Datas;
        }
    }
}

/// <summary>
/// One work behavior of an occupation: its behavior type, its pre-action animation event, the
/// resources and happiness it may use, and its resource node and body size types.
/// </summary>
[System.Serializable]
public class WorkBehavior
{
    public OccupationBehaviorType behaviorType;
    public AnimEventType performAnimEvent; //执行效果的动作前摇

    [ConfigEnum]
    public List<Config_Resource> redemptionResources; //可能需要用到的素材(这些素材能确定负责的指数的评判)
    [ConfigEnum]
    public Config_Happiness redemptionMaxHappiness;  //可能需要防守或进攻的条件

    public ResourceNodeType resourceNodeType;
    public BodySizeType bodySizeType;
}
