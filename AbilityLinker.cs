using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// World-wide modifiers that abilities change through AbilityControl.EffectToGlobal. Lasting
/// effects add and remove their share with _times, so the values are rebuilt by the abilities'
/// listeners when a save is loaded; only what a one-off effect changed is saved in Data.
/// </summary>
public class AbilityLinker
{
    public Dictionary<Config_GodAbility, ValueModifier> godAbilityPowerCostDict = new();
    public Dictionary<Config_GodAbility, ValueModifier> godAbilityCdDurationDict = new();
    public Dictionary<Config_GodAbility, ValueModifier> godAbilityRangeDict = new();
    public Dictionary<(Config_GodAbility GodAbility, string strValue), ValueModifier> godAbilityModifierDict = new();
    public ValueModifier godAbilityPowerCost = new ValueModifier();
    public ValueModifier godAbilityCdDuration = new ValueModifier();
    public ValueModifier godAbilityRange = new ValueModifier();

    public Dictionary<Config_God, ValueModifier> godPowerMaxDict = new();
    public ValueModifier godPowerMax = new ValueModifier();
    public ValueModifier godPowerHealSpeed = new ValueModifier();

    public Dictionary<Config_NaturalDisaster, ValueModifier> naturalDisasterRangeDict = new();
    public Dictionary<Config_NaturalDisaster, ValueModifier> naturalDisasterDurationDict = new();
    /// <summary>
    /// Added to a disaster's base duration and range each time it kills a human.
    /// </summary>
    public Dictionary<Config_NaturalDisaster, float> naturalDisasterDurationOnKillDict = new();
    public Dictionary<Config_NaturalDisaster, float> naturalDisasterRangeOnKillDict = new();
    public Dictionary<(Config_NaturalDisaster NaturalDisaster, UnitChecker unitChecker), ValueModifier> naturalDisasterDamageDict = new();
    public Dictionary<(Config_NaturalDisaster NaturalDisaster, string strValue), ValueModifier> naturalDisasterModifierDict = new();
    public ValueModifier naturalDisasterRange = new ValueModifier();
    public ValueModifier naturalDisasterDuration = new ValueModifier();
    public ValueModifier allNaturalDisasterDamage = new ValueModifier();
    public ValueModifier naturalDisasterToPaganismDamage = new ValueModifier();
    public ValueModifier naturalDisasterToNotPaganismDamage = new ValueModifier();

    public Dictionary<Config_Ritual, ValueModifier> ritualCallRangeDict = new();
    public Dictionary<Config_Ritual, ValueModifier> ritualDurationDict = new();
    public Dictionary<Config_Ritual, ValueModifier> ritualMaxUnitCountDict = new();
    public Dictionary<(Config_Ritual Ritual, string strValue), ValueModifier> ritualModifierDict = new();

    public Dictionary<Config_Buff, ValueModifier> buffDuration = new();
    public Dictionary<Config_Buff, ValueModifier> buffContagiousProb = new();
    public Dictionary<(Config_Buff Buff, string strValue), ValueModifier> buffModifierDict = new();

    public Dictionary<Config_PresetHuman, ValueModifier> presetHumanChildCountDict = new();
    /// <summary>
    /// Tried in order when a random beast spawns; the first one that passes its roll is spawned.
    /// </summary>
    public Dictionary<Config_Beast, float> beastSpawnProbDict = new();

    /// <summary>
    /// One entry per source and step: (source key, modifier, source name, failed).
    /// </summary>
    public List<SerializableData<string, ValueModifier, LocalizeText, bool>> paganGetFaithPoint = new();
    public List<SerializableData<string, ValueModifier, LocalizeText, bool>> olympionGetFaithPoint = new();

    /// <summary>
    /// A building may be listed more than once, once per source.
    /// </summary>
    public List<Config_Building> unlockBuilding = new();

    public float abilityFirstUpgradeProb;
    public float abilityAcitveUpgradeProb;
    public float humanExtraReviveRatio;

    public ValueModifier paganInvadeDevotion = new ValueModifier();
    public ValueModifier resourceNodeGrowSpeed = new ValueModifier();
    public ValueModifier lightIntensity = new ValueModifier();

    public Data Serialize()
    {
        return new Data()
        {
            humanExtraReviveRatio = humanExtraReviveRatio,
        };
    }

    public void Deserialize(Data data)
    {
        humanExtraReviveRatio = data.humanExtraReviveRatio;
    }

    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// Changed only by one-off effects (ExtraReviveModify, ExtraReviveReset).
        /// </summary>
        [ProtoMember(1)]
        public float humanExtraReviveRatio;
    }
}
