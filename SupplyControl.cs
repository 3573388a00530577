/*
 * Accumulates the modifiers granted by supply effects: value modifiers, option and refresh counts,
 * starting human counts and a list of active god abilities. Effect applies one entry scaled by a
 * times count. Calling it again with the negated count undoes the earlier call for the plain
 * number fields and for the ability list. Serialize and Deserialize copy all of this to and from a
 * protobuf Data object, storing the god abilities as strings.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SupplyControl
{
    /// <summary>
    /// The value modifiers combine through the type's own + operator and its scaling by an int,
    /// while the other fields are plain sums.
    /// </summary>
    public ValueModifier paganismFaithPointFailRequest = new ValueModifier();
    public ValueModifier humanMoveSpeed = new ValueModifier();
    public ValueModifier rarityArtifactRatio = new ValueModifier();
    public ValueModifier rarityAbilityRatio = new ValueModifier();
    public ValueModifier abilityProficiency = new ValueModifier();
    public float abilitySelectExtraOptionCount;
    public float artifactSelectExtraOptionCount;
    public int taskResetCount;
    public int levelInitalAbilitySelectTimes;
    public int abilitySelectRefreshCount;
    public int artifactSelectRefreshCount;
    public int initalHuman;
    public int initalFaithHuman;
    public float initalHumanEachCompleteNode;
    public float initalFaithHumanEachFullCompleteNode;
    public List<Config_GodAbility> godAbilities = new List<Config_GodAbility>();

    /// <summary>
    /// Every case reads only parameters[0], and the field it reads (valueModifier, intValue or
    /// floatValue) must match the effect type. For example, intValue 2 with _times 3 adds 6 to
    /// taskResetCount.
    /// </summary>
    public void Effect(Entry<SupplyEffectType> _entry, int _times)
    {
        SupplyEffectType type = _entry.Type;
        switch (type)
        {
            case SupplyEffectType.PaganismFaithPointFailRequestModify:
                paganismFaithPointFailRequest += _times * _entry.parameters[0].valueModifier;
                break;
            case SupplyEffectType.HumanMoveSpeedModify:
                humanMoveSpeed += _times * _entry.parameters[0].valueModifier;
                break;
            case SupplyEffectType.RarityArtifactRatioModify:
                rarityArtifactRatio += _times * _entry.parameters[0].valueModifier;
                break;
            case SupplyEffectType.RarityAbilityRatioModify:
                rarityAbilityRatio += _times * _entry.parameters[0].valueModifier;
                break;
            case SupplyEffectType.AbilityProficiencyModify:
                abilityProficiency += _times * _entry.parameters[0].valueModifier;
                break;
            case SupplyEffectType.AbilityOptionCountModify:
                // The extra option counts are floats, but they take the int parameter.
                abilitySelectExtraOptionCount += _times * _entry.parameters[0].intValue;
                break;
            case SupplyEffectType.ArtifactOptionCountModify:
                artifactSelectExtraOptionCount += _times * _entry.parameters[0].intValue;
                break;
            case SupplyEffectType.TaskRefreshCountModify:
                taskResetCount += _times * _entry.parameters[0].intValue;
                break;
            case SupplyEffectType.LevelInitalAbilitySelectTimesModify:
                levelInitalAbilitySelectTimes += _times * _entry.parameters[0].intValue;
                break;
            case SupplyEffectType.AbilitySelectRefreshCountModify:
                abilitySelectRefreshCount += _times * _entry.parameters[0].intValue;
                break;
            case SupplyEffectType.ArtifactSelectRefreshCountModify:
                artifactSelectRefreshCount += _times * _entry.parameters[0].intValue;
                break;
            case SupplyEffectType.InitalHumanModify:
                initalHuman += _times * _entry.parameters[0].intValue;
                break;
            case SupplyEffectType.InitalFaithHumanModify:
                initalFaithHuman += _times * _entry.parameters[0].intValue;
                break;
            case SupplyEffectType.InitalHumanEachCompleteNodeModify:
                // The per-node amounts take the float parameter, so fractional values build up
                // over several calls.
                initalHumanEachCompleteNode += _times * _entry.parameters[0].floatValue;
                break;
            case SupplyEffectType.InitalFaithHumanEachFullCompleteNodeModify:
                initalFaithHumanEachFullCompleteNode += _times * _entry.parameters[0].floatValue;
                break;
            case SupplyEffectType.ActiveGodAbility:
                // Adds or removes the ability once per unit of _times. List.Remove takes out one
                // matching entry per call and does nothing when none is left, so duplicates act as
                // a count.
                for (int i = 0; i < Mathf.Abs(_times); i++)
                {
                    if (_times > 0)
                    {
                        godAbilities.Add(_entry.parameters[0].GodAbility);
                    }
                    else
                    {
                        godAbilities.Remove(_entry.parameters[0].GodAbility);
                    }
                }
                break;
            // Effect types not listed here change nothing.
            default:
                break;
        }
    }

    public Data Serialize()
    {
        // God abilities become strings through their own Serialize. ToList builds a new list, so
        // later changes to godAbilities do not reach the returned Data.
        return new Data()
        {
            paganismFaithPointFailRequest = paganismFaithPointFailRequest,
            humanMoveSpeed = humanMoveSpeed,
            rarityArtifactRatio = rarityArtifactRatio,
            rarityAbilityRatio = rarityAbilityRatio,
            abilityProficiency = abilityProficiency,
            abilitySelectExtraOptionProb = abilitySelectExtraOptionCount,
            artifactSelectExtraOptionProb = artifactSelectExtraOptionCount,
            taskResetCount = taskResetCount,
            levelInitalAbilitySelectTimes = levelInitalAbilitySelectTimes,
            abilitySelectRefreshCount = abilitySelectRefreshCount,
            artifactSelectRefreshCount = artifactSelectRefreshCount,
            initalHuman = initalHuman,
            initalFaithHuman = initalFaithHuman,
            initalHumanEachCompleteNode = initalHumanEachCompleteNode,
            initalFaithHumanEachFullCompleteNode = initalFaithHumanEachFullCompleteNode,
            godAbilities = godAbilities.Select(a => a.Serialize()).ToList()
        };
    }
    public void Deserialize(Data data)
    {
        paganismFaithPointFailRequest = data.paganismFaithPointFailRequest;
        humanMoveSpeed = data.humanMoveSpeed;
        rarityArtifactRatio = data.rarityArtifactRatio;
        rarityAbilityRatio = data.rarityAbilityRatio;
        abilityProficiency = data.abilityProficiency;
        abilitySelectExtraOptionCount = data.abilitySelectExtraOptionProb;
        artifactSelectExtraOptionCount = data.artifactSelectExtraOptionProb;
        taskResetCount = data.taskResetCount;
        levelInitalAbilitySelectTimes = data.levelInitalAbilitySelectTimes;
        abilitySelectRefreshCount = data.abilitySelectRefreshCount;
        artifactSelectRefreshCount = data.artifactSelectRefreshCount;
        initalHuman = data.initalHuman;
        initalFaithHuman = data.initalFaithHuman;
        initalHumanEachCompleteNode = data.initalHumanEachCompleteNode;
        initalFaithHumanEachFullCompleteNode = data.initalFaithHumanEachFullCompleteNode;
        // Each string is turned back into an ability through Deserialize with the
        // Config_GodAbility type, replacing the whole list.
        godAbilities = data.godAbilities.Select(a => a.Deserialize<Config_GodAbility>()).ToList();
    }

    /// <summary>
    /// Fields in the stored data are identified by tag number rather than by name. Renaming a field
    /// therefore keeps loading intact, but changing or reusing a number does not.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public ValueModifier paganismFaithPointFailRequest;
        [ProtoMember(2)]
        public ValueModifier buildingResourceCost;
        [ProtoMember(3)]
        public ValueModifier humanMoveSpeed;
        [ProtoMember(4)]
        public ValueModifier rarityArtifactRatio;
        [ProtoMember(5)]
        public ValueModifier rarityAbilityRatio;
        [ProtoMember(6)]
        public ValueModifier abilityProficiency;
        [ProtoMember(7)]
        public float abilitySelectExtraOptionProb;
        [ProtoMember(8)]
        public float artifactSelectExtraOptionProb;
        [ProtoMember(9)]
        public int taskResetCount;
        [ProtoMember(10)]
        public int levelInitalAbilitySelectTimes;
        [ProtoMember(11)]
        public int abilitySelectRefreshCount;
        [ProtoMember(12)]
        public int artifactSelectRefreshCount;
        [ProtoMember(13)]
        public int initalHuman;
        [ProtoMember(14)]
        public int initalFaithHuman;
        [ProtoMember(15)]
        public float initalHumanEachCompleteNode;
        [ProtoMember(16)]
        public float initalFaithHumanEachFullCompleteNode;
        /// <summary>
        /// Starting with an empty list means a message without tag 17 still gives a list.
        /// </summary>
        [ProtoMember(17)]
        public List<string> godAbilities = new List<string>();
    }

}
