/*
 * Turns configured count entries into numbers. UnitCount reads its entry's type and positional
 * parameters and computes a value from the given unit's buffs, attributes, faith devotion, family,
 * workplace or relationships. SocietyCount reads a society's grid count or city level, and
 * GlobalCount reads world totals through the unit and society controllers. Unhandled types throw
 * for units but yield 1 for society and global counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class UnitCount
{
    /// <summary>
    /// What each parameter index means depends on the entry type; in every case that multiplies,
    /// the factor is the last parameter it reads.
    /// </summary>
    public Entry<UnitCountType> countEntry;

    public float GetCount(UnitBase _unit)
    {
        // Scaled results are floored to whole numbers, e.g. 3 buff layers with a factor of 0.5
        // give 1.5, returned as 1; One, Multiply and FriendIntimacyCount are not floored.
        switch (countEntry.Type)
        {
            case UnitCountType.One:
                return 1;
            case UnitCountType.Multiply:
                return countEntry.parameters[0].floatValue;
            case UnitCountType.BuffLevel:
                // A missing buff handler or buff counts as 0 layers.
                return Mathf.FloorToInt((_unit.unitLinker.buffHandler?.GetBuff(countEntry.parameters[0].Buff)?.Layer ?? 0) * countEntry.parameters[1].floatValue);
            case UnitCountType.AttributeValue:
                return Mathf.FloorToInt(_unit.unitLinker.attributeHandler.GetAttributeValue(countEntry.parameters[0].AttributeType) * countEntry.parameters[1].floatValue);
            case UnitCountType.FaithDevotionLevel:
                var ahl = _unit.unitLinker.attributeHandler;
                return Mathf.FloorToInt(ahl.GetFaithDevotionConfig(ahl.currentFaith).score * countEntry.parameters[0].floatValue);
            case UnitCountType.OlympionFaithDevotionLevel:
                // First throws when no configured faith is Olympion.
                return Mathf.FloorToInt(_unit.unitLinker.attributeHandler.GetFaithDevotionConfig(ConfigTables.I.faiths.First(a => a.IsOlympion)).score * countEntry.parameters[0].floatValue);
            case UnitCountType.PaganismFaithDevotionLevel:
                var ahp = _unit.unitLinker.attributeHandler;
                // Uses the highest devotion score among the level's pagan faiths, taken from the
                // second item of the MaxOf result.
                return Mathf.FloorToInt(Level.I.processNodeData.paganFaiths.MaxOf(a => ahp.GetFaithDevotionConfig(a).score).Item2 * countEntry.parameters[0].floatValue);
            case UnitCountType.PaganismAbilityCounter:
                var ability = PaganInvadeControl.I.GetActivePaganAbility(countEntry.parameters[1].PaganAbility, countEntry.parameters[0].Faith);
                // An ability that is not active counts as 0.
                return ability == null ? 0 : Mathf.FloorToInt(ability.Counter * countEntry.parameters[2].floatValue);
            case UnitCountType.FamilyFeatureCount:
                // When the unit has no family or no unit list, the nullable product is null and
                // falls back to 0.
                return Mathf.FloorToInt(_unit.unitLinker.GetFamily()?.GetUnits()?.Where(a => a.unitLinker.featureHandler?.GetFeature(countEntry.parameters[0].Feature)?.IsEffect == true).Count() * countEntry.parameters[1].floatValue ?? 0);
            case UnitCountType.FamilyUnitCount:
                return Mathf.FloorToInt(_unit.unitLinker.GetFamily()?.GetUnits()?.Where(a => a.unitLinker.CheckUnit(countEntry.parameters[0].unitChecker)).Count() * countEntry.parameters[1].floatValue ?? 0);
            case UnitCountType.BuildingEmployCount:
                // Counts only when the unit's container is a Building; otherwise the result is 0.
                return Mathf.FloorToInt((_unit.unitLinker.Container as Building)?.employes?.Where(a => a.occupationHandler.CurrentOccupation == countEntry.parameters[0].Occupation).Count() * countEntry.parameters[1].floatValue ?? 0);
            case UnitCountType.FriendIntimacyCount:
                // Counts relationships whose intimacy score passes the configured comparison
                // against the threshold intimacy's score, e.g. GEqual with a threshold score of 50
                // counts those scoring 50 or more.
                return _unit.unitLinker.socialBehaviorHandler.relationshipDict.Where(_relationshipData => _unit.unitLinker.socialBehaviorHandler.GetIntimacyConfig(_relationshipData.Key).score.CompareTo(countEntry.parameters[0].CompareType, countEntry.parameters[1].Intimacy.score)).Count();
            case UnitCountType.TotalDebuffLevel:
                // Sums layers of buffs whose config is negative; other buffs add 0.
                return Mathf.FloorToInt(_unit.unitLinker.buffHandler.buffs.Sum(a => a.config.isNegative ? a.Layer : 0) * countEntry.parameters[0].floatValue);
            default:
                throw new NotImplementedException();
        }
    }
}

[Serializable]
public class SocietyCount
{
    public SocietyCountType type;

    public int GetCount(Society _society)
    {
        switch (type)
        {
            case SocietyCountType.OccupyGridCount:
                return _society.occupyGrids.Count;
            case SocietyCountType.CityLevel:
                return _society.CityLevel;
            default:
                return 1;
        }
    }
}

[Serializable]
public class GlobalCount
{
    public GlobalCountType type;
    [ConfigEnum]
    public Config_Building buildingConfig;

    public int GetCount()
    {
        switch (type)
        {
            case GlobalCountType.BuildingCount:
                // Counts buildings in the level's main world whose config is the same as
                // buildingConfig.
                return UnitControl.I.GetAllBuildings(new List<Config_World>() { Config_Level.I.mainWorld }, a => a.config == buildingConfig).Count();
            case GlobalCountType.HumanCount:
                return UnitControl.I.GetUnitCount(Config_Level.I.mainWorld, UnitBasicType.Human);
            case GlobalCountType.OlympionCount:
                // Adds up the human lists of every Olympion faith, counting a null list as 0.
                return ConfigTables.I.faiths.Where(a => a.IsOlympion).Sum(_faith => UnitControl.I.GetAllFaithHumans(_faith)?.Count ?? 0);
            case GlobalCountType.SocietyCount:
                return SocietyControl.GetSocieties().Count;
            case GlobalCountType.BeastCount:
                return UnitControl.I.GetUnitCount(Config_Level.I.mainWorld, UnitBasicType.Beast);
            default:
                return 1;
        }
    }
}
