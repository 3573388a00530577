/*
 * One configurable test of a unit attribute. It picks an attribute type and a comparison, plus the
 * target value or level config that fits that type. Check reads the unit's attribute handler and
 * compares either raw numbers or the scores of level configs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
/// <summary>
/// 属性条件。
/// </summary>
public class AttributeRequest
{
    public AttributeType attributeType;
    public CompareType compareType;
    /// <summary>
    /// 年龄配置的条件。
    /// </summary>
    [ConfigEnum]
    public Config_Age age;
    /// <summary>
    /// 年龄数值的条件。
    /// </summary>
    public int ageValue = -1;
    /// <summary>
    /// 寿命数值的条件。
    /// </summary>
    public int lifetime;
    /// <summary>
    /// 魅力条件。
    /// </summary>
    [ConfigEnum]
    public Config_Charm charm;
    /// <summary>
    /// 幸福条件。
    /// </summary>
    [ConfigEnum]
    public Config_Happiness happiness;
    /// <summary>
    /// 健康条件。
    /// </summary>
    [ConfigEnum]
    public Config_Health health;
    /// <summary>
    /// 力量条件。
    /// </summary>
    [ConfigEnum]
    public Config_Strength strength;
    /// <summary>
    /// 智慧条件。
    /// </summary>
    [ConfigEnum]
    public Config_Wisdom wisdom;
    /// <summary>
    /// 信仰条件。
    /// </summary>
    [ConfigEnum]
    public Config_Faith faith;
    /// <summary>
    /// 信仰虔诚条件。
    /// </summary>
    [ConfigEnum]
    public Config_FaithDevotion faithDevotion;
    /// <summary>
    /// 饥饿条件。
    /// </summary>
    [ConfigEnum]
    public Config_Hungry hungry;
    /// <summary>
    /// Target amount of family money, compared directly.
    /// </summary>
    public int familyMoney;

    public bool Check(UnitBase _unit)
    {
        var abilityHandler = _unit.unitLinker.unitHandler;
        var attributeHandler = _unit.unitLinker.attributeHandler;
        switch (attributeType)
        {
            case AttributeType.Age:
                // Either part of the age test can be turned off. A null age config skips the stage
                // comparison and an ageValue of -1 skips the numeric one; with both off, the
                // request passes.
                return (age == null || attributeHandler.CurrentAge.score.CompareTo(compareType, age.score)) &&
                    (ageValue == -1||attributeHandler.Age.CompareTo(compareType, ageValue));
            case AttributeType.Lifetime:
                return attributeHandler.Lifetime.CompareTo(compareType, lifetime);
            case AttributeType.Charm:
                // Level cases compare the score of the unit's current level config with the score
                // of the configured one, so that config field must be set.
                return attributeHandler.CharmConfig.score.CompareTo(compareType, charm.score);
            case AttributeType.Happiness:
                return attributeHandler.HappinessConfig.score.CompareTo(compareType, happiness.score);
            case AttributeType.Health:
                return attributeHandler.HealthConfig.score.CompareTo(compareType, health.score);
            case AttributeType.Strength:
                return attributeHandler.StrengthConfig.score.CompareTo(compareType, strength.score);
            case AttributeType.Wisdom:
                return attributeHandler.WisdomConfig.score.CompareTo(compareType, wisdom.score);
            case AttributeType.FaithDevotion:
                // When no faith is configured, the unit's current faith is used.
                return attributeHandler.GetFaithDevotionConfig(faith??attributeHandler.currentFaith).score.CompareTo(compareType, faithDevotion.score);
            case AttributeType.Hungry:
                return attributeHandler.HungryConfig.score.CompareTo(compareType, hungry.score);
            case AttributeType.FamilyMoney:
                return  attributeHandler.GetAttributeValue(AttributeType.FamilyMoney).CompareTo(compareType, familyMoney);

            default:
                throw new System.NotImplementedException();
        }
    }
}
/// <summary>
/// Holds a list of requests for one configuration entry.
/// </summary>
[Serializable]
public class AttributeRequestGroup
{
    public List<AttributeRequest> requests;
}
