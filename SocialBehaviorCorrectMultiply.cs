using System;
using System.Collections.Generic;

/// <summary>
/// Per-condition multipliers applied to a behaviour's weight when the matching correction flag is
/// set. Unlisted keys in the lists have no entry.
/// </summary>
[Serializable]
public class SocialBehaviorCorrectMultiply
{
    /// <summary>
    /// 已婚性活动倍率
    /// </summary>
    public float marriedMultiply;
    /// <summary>
    /// 情侣性活动倍率
    /// </summary>
    public float coupleMultiply;
    /// <summary>
    /// 怀孕性活动倍率
    /// </summary>
    public float pregnancyMultiply;
    /// <summary>
    /// 流浪倍率
    /// </summary>
    public float homelessMultiply;
    /// <summary>
    /// 有孩子倍率
    /// </summary>
    public float haveChildMultiply;

    /// <summary>
    /// 财富性活动倍率
    /// </summary>
    public List<SerializableKeyValue<Config_Wealth, float>> wealthMultiplys;
    /// <summary>
    /// 魅力性活动倍率
    /// </summary>
    public List<SerializableKeyValue<Config_Charm, float>> charmMultiplys;

    /// <summary>
    /// 饥饿性活动倍率
    /// </summary>
    public List<SerializableKeyValue<Config_Hungry, float>> hungryMultiplys;

    /// <summary>
    /// 年龄性活动倍率
    /// </summary>
    public List<SerializableKeyValue<Config_Age, float>> ageMultiplys;

    /// <summary>
    /// 快乐性活动倍率
    /// </summary>
    public List<SerializableKeyValue<Config_Happiness, float>> happinessMultiplys;

    /// <summary>
    /// 未怀孕情侣性活动倍率
    /// </summary>
    public float notPregnancyPairMultiply;

    /// <summary>
    /// 已经怀孕情侣性活动倍率
    /// </summary>
    public float pregnancyPairMultiply;

    /// <summary>
    /// 双方相同血统性活动倍率
    /// </summary>
    public float sameBloodMultiply;

    /// <summary>
    /// 双方物种类别不同倍率
    /// </summary>
    public float differentUnitTypeMultiply;

    /// <summary>
    /// 双方单位类别性活动倍率
    /// </summary>
    public List<SerializableKeyValue<UnitBasicType, float>> unitBasicTypeMultiplys;
}
