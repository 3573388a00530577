/*
 * Applies configured effect entries to units, map cells, societies and the shared AbilityLinker
 * modifiers, and keeps a registry of simulate abilities together with their save state. Lasting
 * effects go through EffectToUnit, EffectToSociety and EffectToGlobal, which take a float times;
 * their additive, list and counter cases treat a negative times as the reverse of a positive one,
 * so a call with 1 followed later by a call with -1 restores the earlier state. One-off effects
 * enter through TriggerEffect or Effect, which catch and log exceptions, and are dispatched to the
 * private OnceEffect methods; these recurse into each other and share one OnceEffectCallback that
 * carries the effect origin, the effectors and any blackboard. Create has to run before use
 * because it sets the static I, replaces AbilityLinker and fills the only-one feature table, and
 * loading needs DeserializeId to run before Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using ProtoBuf;

/// <summary>
/// Central effect engine. It applies lasting, one-off and story-event effects to units, cells,
/// societies and world-wide modifiers, and it owns the simulate abilities and their save state.
/// </summary>
public class AbilityControl
{
    /// <summary>
    /// Create assigns this, so it points at whichever instance ran Create most recently; the
    /// methods in this class reach the shared modifiers through AbilityLinker rather than through
    /// I.
    /// </summary>
    public static AbilityControl I { get; set; }
    /// <summary>
    /// Static, so every instance shares it. EffectToGlobal and OnceEffectToGlobal write it, and the
    /// random beast spawn cases read it. The initializer builds one linker and Create builds
    /// another, so anything written into it before Create is not carried over.
    /// </summary>
    public static AbilityLinker AbilityLinker { get; set; } = new AbilityLinker();

    /// <summary>
    /// Holds the next ID to hand out. Serialize writes it and Deserialize restores the saved number
    /// directly instead of deriving it from the loaded abilities, so the counter and the abilities
    /// have to be saved together for new IDs to stay clear of loaded ones.
    /// </summary>
    public int simulateIdCounter = 1;
    /// <summary>
    /// Indexed view of the registry, used for lookup by ID. AddSimulateAbility adds each new
    /// ability here and to simulateAbilities in one step, and Dictionary.Add throws if the ID is
    /// already present.
    /// </summary>
    public Dictionary<int, SimulateAbility> simulateAbilitiesDict = new Dictionary<int, SimulateAbility>();
    /// <summary>
    /// Keeps the order in which abilities were added. Serialize stores only their IDs, and
    /// Deserialize rebuilds this list by looking each ID up in simulateAbilitiesDict, so the list
    /// and the dictionary must agree on IDs for a load to give back the same objects.
    /// </summary>
    public List<SimulateAbility> simulateAbilities = new List<SimulateAbility>();

    /// <summary>
    /// Maps each base feature that allows a single holder to its holder unit, or to null when there
    /// is none. In this class the keys are set by Create, the whole table is rebuilt by
    /// Deserialize, and Serialize writes a missing holder as unit ID 0.
    /// </summary>
    public Dictionary<Config_Feature, UnitBase> onlyOneFeatureUnitDict;

    /// <summary>
    /// Must run before the other members are used, since it sets I, replaces AbilityLinker and
    /// builds onlyOneFeatureUnitDict; a second call resets all three. It does not touch the
    /// simulate ability registry or the ID counter. The ToDictionary call throws if the feature
    /// table lists the same config twice.
    /// </summary>
    public void Create()
    {
        I = this;
        // A new linker means global modifiers applied before this call are not carried over.
        AbilityLinker = new AbilityLinker();

        // Each base feature that can only be held once starts with no holder.
        onlyOneFeatureUnitDict = ConfigTables.I.features.Where(a => a.isBaseFeature && a.isOnlyOne).ToDictionary(a => a, _ => (UnitBase)null);
    }

    // SimulateAbility
    public void AddSimulateAbility(Config_SimulateAbility _config)
    {
        SimulateAbility simulateAbility = new SimulateAbility();
        // IDs start at 1 and only go up, and the counter is saved, so IDs stay unique across
        // loads.
        simulateAbility.id = simulateIdCounter++;
        // Init and Setup run before the ability is registered, so if either throws, the counter
        // has already moved on and the ability is in neither collection.
        simulateAbility.Init(_config);
        simulateAbility.passiveAbilityHandler.Setup(false);
        simulateAbilitiesDict.Add(simulateAbility.id, simulateAbility);
        // The list and the dictionary receive the same object, which is what lets Deserialize
        // rebuild the list from IDs alone.
        simulateAbilities.Add(simulateAbility);
    }
    public SimulateAbility IdToSimulateAbility(int _id)
    {
        // Returns null for an unknown ID instead of throwing. Deserialize relies on this, so a
        // saved list ID that is missing from the dictionary becomes a null entry in
        // simulateAbilities.
        return simulateAbilitiesDict.GetValueOrDefault(_id);
    }

    public void LogicUpdate()
    {

    }

    // Trigger Effect
    public void TriggerEffect(Entries<TriggerEffectType> _effectEntries, UnitBase _unit = null, MapPoint _cell = null, Society society = null, IAbilityEffector effector = null)
    {
        // Entry point with times 1. The effector is wrapped in a newly built callback, so each
        // call starts from a fresh callback rather than sharing state with earlier calls.
        TriggerEffect(_effectEntries, _unit, _cell, society, 1, new OnceEffectCallback(effector));
    }
    /// <summary>
    /// Same as the overload above but with a caller-chosen float times; the float is passed on
    /// unchanged and only floored inside the main overload.
    /// </summary>
    public void TriggerEffect(Entries<TriggerEffectType> _effectEntrys, UnitBase _unit, MapPoint _mapPoint, Society _society, float _times, IAbilityEffector _effector)
    {
        TriggerEffect(_effectEntrys, _unit, _mapPoint, _society, _times, new OnceEffectCallback(_effector));
    }
    /// <summary>
    /// Main dispatcher. Entries run in list order against the given targets, and each case forwards
    /// to the matching private OnceEffect method with the shared callback. An exception thrown by
    /// an entry, or by any effect it reaches, is logged against the callback's god ability, and the
    /// entries after it in the list are not run.
    /// </summary>
    public void TriggerEffect(Entries<TriggerEffectType> _effectEntries, UnitBase _unit, MapPoint _cell, Society _society, float _times, OnceEffectCallback _callback)
    {
        try
        {
            // When both the unit and the cell are null, effectPos is left as the callback already
            // had it.
            if (_unit != null)
            {
                // The effect origin prefers the unit's center over the cell. Force damage later
                // uses it to push the target away from this point.
                _callback.effectPos = _unit.CenterPos;
            }
            else if (_cell != null)
            {
                // The cell position is used only when there is no unit, so a call that passes both
                // takes its origin from the unit.
                _callback.effectPos = _cell.pos;
            }

            // Once-effects take an integer count, so fractional times are floored. For example 1.9
            // becomes 1 and 0.5 becomes 0, and a count of 0 skips the cell and society effects.
            // OnceEffectFromAbility still passes the raw float _times on.
            int times = Mathf.FloorToInt(_times);
            // Parameters are read by position, and each entry type has its own layout. For
            // example, OnceEffectToUnit keeps the count in slot 0 and the nested entries in slot
            // 1, while OnceEffectToCell keeps its entries in slot 0.
            foreach (Entry<TriggerEffectType> entry in _effectEntries)
            {
                var type = entry.Type;
                switch (type)
                {
                    case TriggerEffectType.OnceEffectToUnit:
                        // The unit count is multiplied in, so a count of 3 with times 2 applies
                        // the unit entries with times 6.
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, _unit, times * entry.parameters[0].unitCount.GetCount(_unit), _callback);
                        break;
                    case TriggerEffectType.OnceEffectToCell:
                        // The cell is passed on as given. OnceEffectToCell does not test it for
                        // null, so in a call without a cell, an entry that reads the cell throws
                        // and the catch below logs it.
                        OnceEffectToCell(entry.parameters[0].OnceEffectToCellEntries, _cell, times, _callback);
                        break;
                    case TriggerEffectType.OnceEffectToGlobal:
                        // Same count scaling as the unit case, but GetCount takes no target. For
                        // example, a global count of 2 with times 3 runs the global entries with
                        // times 6.
                        OnceEffectToGlobal(entry.parameters[1].OnceEffectToGlobalEntries, times * entry.parameters[0].globalCount.GetCount(), _callback);
                        break;
                    case TriggerEffectType.OnceEffectToSociety:
                        // No count multiplier here, only the floored times. OnceEffectToSociety
                        // does not test _society for null, so an entry that calls a member of a
                        // missing society throws and is caught below.
                        OnceEffectToSociety(entry.parameters[0].OnceEffectToSocietyEntries, _society, times, _callback);
                        break;
                    case TriggerEffectType.OnceEffectFromAbility:
                        // When the referenced ability is owned, it is recorded as a sub-effector
                        // before its active entries run. Its effects are applied either way.
                        GodAbility godAbility = PlayerControl.I.abilityFactionsDict.GetValueOrDefault(entry.parameters[0].GodAbility)?.mainAbility;
                        if (godAbility != null)
                        {
                            _callback.AddSubEffector(godAbility);
                        }
                        // This is a recursive call with the same callback. An ability whose active
                        // entries refer back to itself would recurse with no bound.
                        TriggerEffect(entry.parameters[0].GodAbility.activeEffectEntries.Entries, _unit, _cell, _society, _times, _callback);
                        break;
                }
            }
        }
        catch (Exception e)
        {
            // The callback's god ability is given as the log context; when it is null, the
            // exception is logged without a context object.
            Debug.LogException(e, _callback.GodAbility);
        }
    }
    /// <summary>
    /// Applies story arc effects between the arc's holder and its hook unit, and runs each entry
    /// once with times 1. Exceptions are caught and logged against the holder's unit view, so a
    /// failing entry stops the rest of the list.
    /// </summary>
    public void Effect(Entries<ArcEffectType> _effectEntries, DiaryArc _diaryArc)
    {
        try
        {
            foreach (Entry<ArcEffectType> entry in _effectEntries)
            {
                var type = entry.Type;
                switch (type)
                {
                    case ArcEffectType.OnceEffectToUnit:
                        // A new callback with the holder as its effector is built for every entry,
                        // so no callback state carries over from one entry to the next.
                        OnceEffectToUnit(entry.parameters[0].OnceEffectToUnitEntries, _diaryArc.holder, 1, new OnceEffectCallback(_diaryArc.holder));
                        break;
                    case ArcEffectType.OnceEffectToTargetUnit:
                        // Here the hook unit is both the target and the effector of its own
                        // callback.
                        OnceEffectToUnit(entry.parameters[0].OnceEffectToUnitEntries, _diaryArc.hookUnit, 1, new OnceEffectCallback(_diaryArc.hookUnit));
                        break;
                    case ArcEffectType.ModifyIntimcy:
                        // GetOrCreateRelationship makes a relationship from the holder toward the
                        // hook unit if none exists, so the change has a record to land on even
                        // when the two had no relationship before. The target case below does the
                        // same in the opposite direction.
                        _diaryArc.holder.unitLinker.socialBehaviorHandler.GetOrCreateRelationship(_diaryArc.hookUnit).ModifyCultivateIntimacy(entry.parameters[0].intValue);
                        break;
                    case ArcEffectType.TargetModifyIntimcy:
                        _diaryArc.hookUnit.unitLinker.socialBehaviorHandler.GetOrCreateRelationship(_diaryArc.holder).ModifyCultivateIntimacy(entry.parameters[0].intValue);
                        break;
                    case ArcEffectType.SocialBehavior:
                        // The result of the social attempt is not checked, so a refused social
                        // action leaves the remaining entries running as normal.
                        _diaryArc.holder.unitLinker.TrySocial(_diaryArc.hookUnit, entry.parameters[0].SocialBehavior, 0);
                        break;
                    case ArcEffectType.GiveUpOccupation:
                        // With no occupation handler, the null-conditional skips the call and
                        // nothing happens.
                        _diaryArc.holder.unitLinker.occupationHandler?.CancelOccupation(true, false);
                        break;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e, _diaryArc.holder.unitLinker.unitViewHandler.unitView);
        }
    }
    // EffectToUnit
    public void EffectToUnit(Entries<EffectToUnitType> _unitEffectEntries, UnitBase _unit, float _times, EffectCallback _callback)
    {
        // The blackboard is null when the main effector does not implement IBlackboard. Only
        // FeatureGeneticsProbModify reads it, so that entry needs a blackboard effector.
        IBlackboard blackboard = _callback.MainEffector as IBlackboard;
        // Applies lasting per-unit modifiers. The caller owns the pairing: most cases add times
        // multiplied by a value, and the list and counter cases add or remove by the sign of
        // times, so a later call with the opposite times reverses the first. There is no try block
        // here, so an exception leaves the method with the earlier entries already applied.
        foreach (Entry<EffectToUnitType> entry in _unitEffectEntries)
        {
            // The unit linker is read again on every entry in case an earlier entry replaced it.
            UnitLinker unitLinker = _unit.unitLinker;
            var type = entry.Type;
            switch (type)
            {
                case EffectToUnitType.HumanStateDurationModify:
                    // Rounding happens after scaling, so times 0.5 with a value of 3 gives
                    // RoundToInt(1.5) = 2, and the reverse call at -0.5 gives -2, which keeps
                    // apply and remove symmetric.
                    unitLinker.humanStateTime.Modify(entry.parameters[0].HumanStateType, Mathf.RoundToInt(_times * entry.parameters[1].intValue));
                    break;
                case EffectToUnitType.AttributeCalculateModify:
                    // GetValueOrCreate makes sure the key exists so that the += on the next line
                    // has a value to add to.
                    unitLinker.calculateAttributeDict.GetValueOrCreate(entry.parameters[0].AttributeType);
                    // The modifier is scaled by times before it is added, so the same entry
                    // applied at times 1 and then at times -1 adds and then takes away the same
                    // amount.
                    unitLinker.calculateAttributeDict[entry.parameters[0].AttributeType] += _times * entry.parameters[1].valueModifier;
                    // This call is given the attribute type so that it can decide whether battle
                    // power needs marking; the damage and armor cases below mark it without any
                    // condition.
                    unitLinker.MarkBattlePowerStaleIfAttributeAffectsCombat(entry.parameters[0].AttributeType);
                    break;
                case EffectToUnitType.PregnantDurationModify:
                    unitLinker.pregnantDuration += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.FeatureGeneticsProbModify:
                    // The blackboard value is read at the time of each call, so an apply and its
                    // removal cancel out only if the named value is the same both times.
                    float featureExtraGeneticsProbModify = blackboard.GetModifiableValue_Float(entry.parameters[0].strValue);
                    unitLinker.featureExtraGeneticsProb += _times * featureExtraGeneticsProbModify;
                    break;
                case EffectToUnitType.SocialBehaviorCorrectScoreModify:
                    // Uses the same round-after-scaling rule as the human state case above.
                    unitLinker.socialBehaviorCorrectScoreDict.Modify(entry.parameters[0].SocialBehavior, Mathf.RoundToInt(_times * entry.parameters[1].intValue));
                    break;
                case EffectToUnitType.PregnantProbModify:
                    // This case reads the entry's floatValue slot rather than a value modifier.
                    unitLinker.pregnantProb += _times * entry.parameters[0].floatValue;
                    break;
                case EffectToUnitType.RestCoupleSocialBehaviorCountModify:
                    unitLinker.restCoupleBehaviorCount += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.RangeUnitIntimacyModify:
                    // Keyed by unit selector, so each selector keeps its own total; rounding
                    // happens after scaling, as in the cases above.
                    unitLinker.rangeIntimacyDict.Modify(entry.parameters[0].unitSelector, Mathf.RoundToInt(_times * entry.parameters[1].intValue));
                    break;
                case EffectToUnitType.BeRangeUnitIntimacyModify:
                    // Mirror of the entry above, kept in a separate dictionary.
                    unitLinker.beRangeIntimacyDict.Modify(entry.parameters[0].unitSelector, Mathf.RoundToInt(_times * entry.parameters[1].intValue));
                    break;
                case EffectToUnitType.DamageModify:
                    // List-based modifiers add or remove one copy per whole step of times. Worked
                    // example: times -2 removes two matching entries. Abs lets the same loop
                    // handle removal.
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            // Each copy stores the effector's display name together with the
                            // value, so the unit keeps one tuple per applied step.
                            unitLinker.damage.Add(new(entry.parameters[0].valueModifier, _callback.MainEffector.GetDisplayName()));
                        }
                        else
                        {
                            // Removal matches only on the value and not on the display name, so it
                            // can take out an equal entry that came from another effector. Find
                            // returns null when there is no match, and then nothing is removed.
                            unitLinker.damage.Remove(unitLinker.damage.Find(a => a.Item1 == entry.parameters[0].valueModifier));
                        }
                    }
                    // Battle power is marked stale even when times is 0 and the loop added
                    // nothing.
                    unitLinker.MarkBattlePowerStale();
                    break;
                case EffectToUnitType.ArmorModify:
                    // The loop compares an int counter to Abs(_times), so fractional times round
                    // up. Times 1.5 adds two copies and -1.5 removes two, while times 0 changes
                    // nothing.
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            unitLinker.armor.Add(new (entry.parameters[0].valueModifier, _callback.MainEffector.GetDisplayName()));
                        }
                        else
                        {
                            // As with damage, the match is on the value alone, so equal armor
                            // values from different effectors can be used for each other on
                            // removal.
                            unitLinker.armor.Remove(unitLinker.armor.Find(a => a.Item1 == entry.parameters[0].valueModifier));
                        }
                    }
                    unitLinker.MarkBattlePowerStale();
                    break;
                case EffectToUnitType.AttackRangeModify:
                    // This field and the plain float fields below add times multiplied by the
                    // entry value, so a call at times -1 takes back what times 1 added, up to
                    // float rounding.
                    unitLinker.attackRange += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.DamageToUnitModify:
                    unitLinker.damageToUnitDict.GetValueOrCreate(entry.parameters[0].unitSelector);
                    // Keyed by unit selector like the intimacy dictionaries, and GetValueOrCreate
                    // supplies the starting entry in the same way as for attributes.
                    unitLinker.damageToUnitDict[entry.parameters[0].unitSelector] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToUnitType.ImmuteBuffDamageModify:
                    unitLinker.immuneBuffDamageDict.GetValueOrCreate(entry.parameters[0].Buff);
                    // This is truncated to int, so 1.7 becomes 1. Fractional times lose their
                    // fraction here.
                    unitLinker.immuneBuffDamageDict[entry.parameters[0].Buff] += (int)_times;
                    break;
                case EffectToUnitType.MoveSpeedModify:
                    unitLinker.moveSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.HungryCostModify:
                    unitLinker.hungryCost += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.SexCdModify:
                    unitLinker.sexCd += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.DamageHealRatioModify:
                    // This field and damageReboundRatio read the entry's floatValue slot instead
                    // of valueModifier.
                    unitLinker.damageHealRatio += _times * entry.parameters[0].floatValue;
                    break;
                case EffectToUnitType.WarLeadUnitCountModify:
                    unitLinker.troopLeadUnitCount += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.HealHealthModify:
                    unitLinker.healHealth += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.BornHumanChildProbModify:
                    unitLinker.bornHumanChildProb += _times * entry.parameters[0].floatValue;
                    break;
                case EffectToUnitType.GetResourceModify:
                    unitLinker.getResource += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.EscapeBehaviorCorrectScoreModify:
                    // Both the product and the counters below are cast to sbyte. Values outside
                    // -128 to 127 wrap around, and fractions are truncated toward zero.
                    unitLinker.escapeBehaviorCorrectScore += (sbyte)(_times * entry.parameters[0].intValue);
                    break;
                case EffectToUnitType.AddSkill:
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            unitLinker.skills.Add(entry.parameters[0].Skill);
                        }
                        else
                        {
                            // Remove is called once per step, so times -2 makes two removal
                            // attempts for the same skill.
                            unitLinker.skills.Remove(entry.parameters[0].Skill);
                        }
                    }
                    break;
                case EffectToUnitType.WorkSpeedModify:
                    unitLinker.workSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.FaithAcceptanceModify:
                    unitLinker.faithAcceptance += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.PlunderFoodModify:
                    // Keyed by the entry's intValue, with the float minimum and maximum passed as
                    // the last two arguments of Modify.
                    unitLinker.plunderFoodProbDict.Modify(entry.parameters[0].intValue, _times * entry.parameters[1].floatValue, float.MinValue, float.MaxValue);
                    break;
                case EffectToUnitType.DamageReboundRatioModify:
                    unitLinker.damageReboundRatio += _times * entry.parameters[0].floatValue;
                    break;
                case EffectToUnitType.GetFaithPointModify:
                    unitLinker.getFaithPoint += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.StopPregnantModify:
                    // The stop counters work as reference counts. The behavior stays stopped while
                    // the counter is above zero, and each apply has to be matched by an unapply.
                    unitLinker.stopPregnantCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.StopWorkModify:
                    // The cast truncates before the add, so times 1.9 adds 1 and times 0.5 adds 0,
                    // which leaves the counter unchanged.
                    unitLinker.stopWorkCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.StopPersonnalBehavior:
                    // Stop counters are kept per personal behavior, so a change to one behavior's
                    // counter does not affect the others; the social case below works the same way
                    // per social behavior.
                    unitLinker.personalBehaviorStopCounterDict.Modify(entry.parameters[0].PersonalBehavior, (sbyte)_times);
                    break;
                case EffectToUnitType.StopSocialBehavior:
                    unitLinker.socialBehaviorStopCounterDict.Modify(entry.parameters[0].SocialBehavior, (sbyte)_times);
                    break;
                case EffectToUnitType.StopPray:
                    // Like the other stop counters, this one goes up with a positive call and down
                    // with the matching negative call.
                    unitLinker.stopPrayCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.StopBeGodInspire:
                    unitLinker.stopBeGodInspireCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.StopMoodRecover:
                    unitLinker.stopMoodRecoverCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.StopIntimacyModify:
                    unitLinker.stopIntimacyModifyCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.EmployeeCountModify:
                    unitLinker.buildingEmployeeCount += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.CraftSpeedModify:
                    unitLinker.buildingCraftSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.CraftCountModify:
                    unitLinker.buildingCraftCount += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.BuildingFailureModify:
                    unitLinker.buildingFailureCounter += (sbyte)_times;
                    // Only buildings refresh their society ability effect after the failure
                    // counter changes. For other units the counter still moves, but nothing else
                    // happens here.
                    if (_unit is Building building)
                    {
                        building.UpdateSocietyAbilityEffect(false);
                    }
                    break;
                case EffectToUnitType.EmployeeWorkHourModify:
                    unitLinker.buildingEmployeeWorkHour += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToUnitType.ImmuneBuff:
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            // Add and Remove run once per whole step, in the same pattern as
                            // AddSkill.
                            unitLinker.immuneBuffs.Add(entry.parameters[0].Buff);
                        }
                        else
                        {
                            unitLinker.immuneBuffs.Remove(entry.parameters[0].Buff);
                        }
                    }
                    break;
                case EffectToUnitType.ImmuneDamage:
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            // Damage source immunities follow the same per-step pattern as buff
                            // immunities.
                            unitLinker.immuneDamageSourceTypes.Add(entry.parameters[0].DamageSourceType);
                        }
                        else
                        {
                            unitLinker.immuneDamageSourceTypes.Remove(entry.parameters[0].DamageSourceType);
                        }
                    }
                    break;
                case EffectToUnitType.WithFeature:
                    // Feature presence is not counted. Any positive times adds the feature once,
                    // and any non-positive times, including 0, removes it.
                    if (_times > 0)
                    {
                        // With no feature handler, both branches are skipped and the call has no
                        // effect.
                        unitLinker.featureHandler?.TryAddFeafure(entry.parameters[0].Feature);
                    }
                    else
                    {
                        unitLinker.featureHandler?.RemoveFeature(entry.parameters[0].Feature);
                    }
                    break;
                case EffectToUnitType.GodAbilityCantSelect:
                    // Raised and lowered by the truncated times, like the stop counters.
                    unitLinker.GodAbilityCantSelectCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.CultivationSpeedModify:
                    // This only applies to units with a human behavior handler. For other units
                    // the call is silently ignored, both when applying and when removing.
                    if (unitLinker.humanBehaviorHandler != null)
                    {
                        unitLinker.humanBehaviorHandler.cultivationSpeed += _times * entry.parameters[0].valueModifier;
                    }
                    break;
                case EffectToUnitType.BreakthroughRateModify:
                    if (unitLinker.humanBehaviorHandler != null)
                    {
                        unitLinker.humanBehaviorHandler.breakthroughRate += _times * entry.parameters[0].valueModifier;
                    }
                    break;
                case EffectToUnitType.StopCultivation:
                    if (unitLinker.humanBehaviorHandler != null)
                    {
                        // This counter uses an int cast instead of sbyte, so times 1.9 still adds
                        // 1, but the counter has the wider int range.
                        unitLinker.humanBehaviorHandler.stopCultivationCounter += (int)_times;
                    }
                    break;
                case EffectToUnitType.ElixirPositiveEffectModify:
                    if (unitLinker.humanBehaviorHandler != null)
                    {
                        // As for cultivation speed, a unit without a human behavior handler
                        // ignores this change both when it is applied and when it is removed.
                        unitLinker.humanBehaviorHandler.elixirPositiveEffect += _times * entry.parameters[0].valueModifier;
                    }
                    break;
                case EffectToUnitType.ElixirNegativeEffectModify:
                    if (unitLinker.humanBehaviorHandler != null)
                    {
                        unitLinker.humanBehaviorHandler.elixirNegativeEffect += _times * entry.parameters[0].valueModifier;
                    }
                    break;
                case EffectToUnitType.CultivationKeepRatioModify:
                    if (unitLinker.humanBehaviorHandler != null)
                    {
                        unitLinker.humanBehaviorHandler.cultivationKeepRatio += _times * entry.parameters[0].floatValue;
                    }
                    break;
                case EffectToUnitType.StopBreakthroughFailSideEffect:
                    if (unitLinker.humanBehaviorHandler != null)
                    {
                        // Uses the int cast, like stopCultivationCounter.
                        unitLinker.humanBehaviorHandler.stopBreakthroughFailSideEffectCounter += (int)_times;
                    }
                    break;
                case EffectToUnitType.AddResidentTip:
                    // The tip counters use the same truncating sbyte cast as the stop counters.
                    unitLinker.ResidentTipCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.AddOutscreenTip:
                    unitLinker.OutscreenTipCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.ReplaceTipIconSprite:
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            // Sprites are added and removed one per whole step, so times -1
                            // removes one sprite that a times 1 call added.
                            unitLinker.replaceTipIconSprites.Add(entry.parameters[0].Sprite);
                        }
                        else
                        {
                            unitLinker.replaceTipIconSprites.Remove(entry.parameters[0].Sprite);
                        }
                    }
                    break;
                case EffectToUnitType.DisableDyingStatus:
                    // Raised by a positive call and lowered by the matching negative call, with
                    // fractional times truncated.
                    unitLinker.disableDyingStatusCounter += (sbyte)_times;
                    break;
                case EffectToUnitType.DisableDiary:
                    unitLinker.disableDiaryCounter += (sbyte)_times;
                    break;
            }
        }
    }
    // EffectToSociety
    public void EffectToSociety(Entries<EffectToSocietyType> _societyEffectEntries, Society _society, float _times, EffectCallback _callback)
    {
        // Applies lasting society modifiers, with the same sign convention as EffectToUnit.
        // _society is not checked for null and there is no try block, so an exception ends the
        // loop with the earlier entries already applied.
        foreach (Entry<EffectToSocietyType> entry in _societyEffectEntries)
        {
            var type = entry.Type;
            switch (type)
            {
                case EffectToSocietyType.BuildingOccupationModify:
                    // The dictionary is keyed by a building and occupation pair, so the same
                    // occupation in two buildings keeps two separate totals.
                    var buildingOccupation = (entry.parameters[0].Building, entry.parameters[1].Occupation);
                    _society.societyLinker.buildingOccupationCountDict.GetValueOrCreate(buildingOccupation);
                    _society.societyLinker.buildingOccupationCountDict[buildingOccupation] += _times * entry.parameters[2].valueModifier;
                    break;
                case EffectToSocietyType.BuildingCraftSpeedModify:
                    _society.societyLinker.buildingCraftSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.BuildingDensityModify:
                    _society.societyLinker.buildingDensity += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.UnlockBuilding:
                    // Unlock sets are not counted. Two sources that unlock the same building share
                    // one entry, so removing one source removes the unlock for both.
                    if (_times > 0)
                    {
                        _society.societyLinker.unlockBuildings.Add(entry.parameters[0].Building);
                    }
                    else
                    {
                        _society.societyLinker.unlockBuildings.Remove(entry.parameters[0].Building);
                    }
                    break;
                case EffectToSocietyType.SoldierCount:
                    _society.societyLinker.soldierCount += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.BuildingAreaBuildFlagsRemove:
                    if (_times > 0)
                    {
                        // There is one AddItem or RemoveItem call per call, whatever the size of
                        // times, and times 0 takes the remove branch.
                        _society.societyLinker.buildingRemoveBuildFlagDict.AddItem(entry.parameters[0].BuildingArea, entry.parameters[1].BiomeFlag);
                    }
                    else
                    {
                        _society.societyLinker.buildingRemoveBuildFlagDict.RemoveItem(entry.parameters[0].BuildingArea, entry.parameters[1].BiomeFlag);
                    }
                    break;
                case EffectToSocietyType.UnlockOccupation:
                    if (_times > 0)
                    {
                        // Occupation unlocks follow the building unlock rule above, and times 0
                        // also takes the removal branch.
                        _society.societyLinker.unlockOccupations.Add(entry.parameters[0].Occupation);
                    }
                    else
                    {
                        _society.societyLinker.unlockOccupations.Remove(entry.parameters[0].Occupation);
                    }
                    break;
                case EffectToSocietyType.UnlockGathering:
                    if (_times > 0)
                    {
                        // Gathering unlocks follow the same add-or-remove rule.
                        _society.societyLinker.unlockGatherings.Add(entry.parameters[0].Gathering);
                    }
                    else
                    {
                        _society.societyLinker.unlockGatherings.Remove(entry.parameters[0].Gathering);
                    }
                    break;
                case EffectToSocietyType.UnlockRecipe:
                    if (_times > 0)
                    {
                        // Recipe unlocks follow the same add-or-remove rule.
                        _society.societyLinker.unlockRecipes.Add(entry.parameters[0].Recipe);
                    }
                    else
                    {
                        _society.societyLinker.unlockRecipes.Remove(entry.parameters[0].Recipe);
                    }
                    break;
                case EffectToSocietyType.UnlockBuildingCollectFaithPoint:
                    if (_times > 0)
                    {
                        // Adds or removes the building in collectFaithPointBuildings under the
                        // same rule, with no count kept.
                        _society.societyLinker.collectFaithPointBuildings.Add(entry.parameters[0].Building);
                    }
                    else
                    {
                        _society.societyLinker.collectFaithPointBuildings.Remove(entry.parameters[0].Building);
                    }
                    break;
                case EffectToSocietyType.AllGodPowerHealSpeedModify:
                    // This society-level field is separate from the godPowerHealSpeed in
                    // AbilityLinker that EffectToGlobal changes.
                    _society.societyLinker.godPowerHealSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.AllGodAbilityRangeModify:
                    _society.societyLinker.godAbilityRange += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.TechResearchAroundSpeedModify:
                    _society.societyLinker.techResearchAroundSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.TechResearchSpeedModify:
                    _society.societyLinker.techResearchSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.GetFaithPointModify:
                    // Faith point modifiers are keyed by the effector's key and value, so removal
                    // finds the entry that this effector added.
                    string key = _callback.MainEffector.GetKey();
                    // The display name is fetched once per entry and shared by every copy added in
                    // the loop.
                    LocalizeText localizeText = _callback.MainEffector.GetDisplayName(true);
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            // Each copy records the effector key, the value, the display name and
                            // false; removal below matches on the key and the value only.
                            _society.societyLinker.getFaithPoint.Add(new(key, entry.parameters[0].valueModifier, localizeText, false));
                        }
                        else
                        {
                            _society.societyLinker.getFaithPoint.Remove(_society.societyLinker.getFaithPoint.Find(a => a.value1 == key && a.value2 == entry.parameters[0].valueModifier));
                        }
                    }
                    // Totals are refreshed after every add or remove so the shown faith income
                    // stays current.
                    Level.I.RefreshFaithPointModifiers();
                    break;
                case EffectToSocietyType.BuildingCountModify:
                    _society.societyLinker.buildingCountDict.GetValueOrCreate(entry.parameters[0].Building);
                    // Per-building totals, created on first use by GetValueOrCreate.
                    _society.societyLinker.buildingCountDict[entry.parameters[0].Building] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToSocietyType.BuildingEmployCountModify:
                    var building_Occupation = (entry.parameters[0].Building, entry.parameters[1].Occupation);
                    _society.societyLinker.buildingOccupationCountDict.GetValueOrCreate(building_Occupation);
                    // Like BuildingOccupationModify, this case multiplies by _times, so removing
                    // with negative times takes the value away.
                    _society.societyLinker.buildingOccupationCountDict[building_Occupation] += _times * entry.parameters[2].valueModifier;
                    break;
                case EffectToSocietyType.OccupationCountModify:
                    _society.societyLinker.occupationCountDict.GetValueOrCreate(entry.parameters[0].Occupation);
                    // Per-occupation totals, created in the same way.
                    _society.societyLinker.occupationCountDict[entry.parameters[0].Occupation] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToSocietyType.HoldGatheringIntervalModify:
                    _society.societyLinker.holdGatheringInverval += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.HoldGatheringEffectRangeModify:
                    _society.societyLinker.holdGatheringEffectRange += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.MultiplyCouple:
                    // This is rounded, not truncated. For example 0.5 rounds to 0 under Unity's
                    // round-half-to-even rule.
                    _society.societyLinker.multiplyCoupleCounterDict.Modify(entry.parameters[0].Gender, Mathf.RoundToInt(_times));
                    break;
                case EffectToSocietyType.Homosex:
                    // Rounded like MultiplyCouple, so times 1 adds 1, times -1 takes it back, and
                    // times 1.5 adds 2.
                    _society.societyLinker.homosexCounter += Mathf.RoundToInt(_times);
                    break;
                case EffectToSocietyType.PresetBuildingCountModify:
                    _society.societyLinker.presetBuildingCount += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.ResourceNodeGrowSpeedModify:
                    _society.societyLinker.resourceNodeGrowSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.ResourceNodeDensityModify:
                    _society.societyLinker.resourceNodeDensity += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.BuildingResourceCostModify:
                    _society.societyLinker.buildingResourceCost += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToSocietyType.SpecifyBuildingCraftSpeedModify:
                    // Craft speed per building type, kept apart from the society-wide
                    // buildingCraftSpeed above.
                    _society.societyLinker.buildingCraftSpeedDict.GetValueOrCreate(entry.parameters[0].Building);
                    _society.societyLinker.buildingCraftSpeedDict[entry.parameters[0].Building] += _times * entry.parameters[1].valueModifier;
                    break;
            }
        }
    }
    // EffectToGlobal
    public void EffectToGlobal(Entries<EffectToGlobalType> _effectEntries, float _times, EffectCallback _callback)
    {
        // Writes to the static AbilityLinker, so these modifiers are shared by every instance of
        // this class and last until they are reversed or until Create replaces the linker. There
        // is no try block, so an exception leaves the earlier entries applied.
        foreach (Entry<EffectToGlobalType> entry in _effectEntries)
        {
            var type = entry.Type;
            switch (type)
            {
                case EffectToGlobalType.GodAbilityPowerCostModify:
                    // The ability config is the key, so the total is kept per ability config
                    // rather than per ability instance.
                    AbilityLinker.godAbilityPowerCostDict.GetValueOrCreate(entry.parameters[0].GodAbility);
                    AbilityLinker.godAbilityPowerCostDict[entry.parameters[0].GodAbility] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.GodAbilityCdDurationModify:
                    AbilityLinker.godAbilityCdDurationDict.GetValueOrCreate(entry.parameters[0].GodAbility);
                    AbilityLinker.godAbilityCdDurationDict[entry.parameters[0].GodAbility] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.GodAbilityRangeModify:
                    AbilityLinker.godAbilityRangeDict.GetValueOrCreate(entry.parameters[0].GodAbility);
                    AbilityLinker.godAbilityRangeDict[entry.parameters[0].GodAbility] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.GodAbilityBlackboardModify:
                    // Keyed by the ability config and a blackboard value name, so one entry
                    // changes one named value of one ability.
                    AbilityLinker.godAbilityModifierDict.GetValueOrCreate((entry.parameters[0].GodAbility, entry.parameters[1].strValue));
                    AbilityLinker.godAbilityModifierDict[(entry.parameters[0].GodAbility, entry.parameters[1].strValue)] += _times * entry.parameters[2].valueModifier;
                    break;
                case EffectToGlobalType.NaturalDisasterRangeModify:
                    AbilityLinker.naturalDisasterRangeDict.GetValueOrCreate(entry.parameters[0].NaturalDisaster);
                    AbilityLinker.naturalDisasterRangeDict[entry.parameters[0].NaturalDisaster] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.NaturalDisasterDurationOnKillModify:
                    AbilityLinker.naturalDisasterDurationOnKillDict.GetValueOrCreate(entry.parameters[0].NaturalDisaster);
                    // The on-kill dictionaries read floatValue, unlike the range dictionary above,
                    // which reads valueModifier.
                    AbilityLinker.naturalDisasterDurationOnKillDict[entry.parameters[0].NaturalDisaster] += _times * entry.parameters[1].floatValue;
                    break;
                case EffectToGlobalType.NaturalDisasterRangeOnKillModify:
                    AbilityLinker.naturalDisasterRangeOnKillDict.GetValueOrCreate(entry.parameters[0].NaturalDisaster);
                    AbilityLinker.naturalDisasterRangeOnKillDict[entry.parameters[0].NaturalDisaster] += _times * entry.parameters[1].floatValue;
                    break;
                case EffectToGlobalType.NaturalDisasterToNotPaganismDamageModify:
                    // Disaster damage against pagan and non-pagan targets is kept as two separate
                    // totals.
                    AbilityLinker.naturalDisasterToNotPaganismDamage += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.NaturalDisasterToPaganismDamageModify:
                    AbilityLinker.naturalDisasterToPaganismDamage += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.NaturalDisasterDurationModify:
                    AbilityLinker.naturalDisasterDuration += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.AllNaturalDisasterRangeModify:
                    AbilityLinker.naturalDisasterRange += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.SpecifyNaturalDisasterDurationModify:
                    AbilityLinker.naturalDisasterDurationDict.GetValueOrCreate(entry.parameters[0].NaturalDisaster);
                    AbilityLinker.naturalDisasterDurationDict[entry.parameters[0].NaturalDisaster] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.NaturalDisasterDamageModify:
                    // Keyed by disaster config and unit checker, so the same disaster can have
                    // different damage totals for different kinds of target.
                    var naturalDisasterDamage = (entry.parameters[0].NaturalDisaster, entry.parameters[1].unitChecker);
                    AbilityLinker.naturalDisasterDamageDict.GetValueOrCreate(naturalDisasterDamage);
                    AbilityLinker.naturalDisasterDamageDict[naturalDisasterDamage] += _times * entry.parameters[2].valueModifier;
                    break;
                case EffectToGlobalType.NaturalDisasterBlackboardModify:
                    AbilityLinker.naturalDisasterModifierDict.GetValueOrCreate((entry.parameters[0].NaturalDisaster, entry.parameters[1].strValue));
                    AbilityLinker.naturalDisasterModifierDict[(entry.parameters[0].NaturalDisaster, entry.parameters[1].strValue)] += _times * entry.parameters[2].valueModifier;
                    break;
                case EffectToGlobalType.PresetHumanChildCountModify:
                    // Per preset human totals, created on first use.
                    AbilityLinker.presetHumanChildCountDict.GetValueOrCreate(entry.parameters[0].PresetHuman);
                    AbilityLinker.presetHumanChildCountDict[entry.parameters[0].PresetHuman] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.RitualCallRangeModify:
                    // Ritual modifiers are kept per ritual config, with a separate table for each
                    // property.
                    AbilityLinker.ritualCallRangeDict.GetValueOrCreate(entry.parameters[0].Ritual);
                    AbilityLinker.ritualCallRangeDict[entry.parameters[0].Ritual] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.RitualDurationModify:
                    AbilityLinker.ritualDurationDict.GetValueOrCreate(entry.parameters[0].Ritual);
                    AbilityLinker.ritualDurationDict[entry.parameters[0].Ritual] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.RitualBlackboardModify:
                    // Keyed by ritual and blackboard value name, in the same form as the ability
                    // and disaster blackboard tables.
                    AbilityLinker.ritualModifierDict.GetValueOrCreate((entry.parameters[0].Ritual, entry.parameters[1].strValue));
                    AbilityLinker.ritualModifierDict[(entry.parameters[0].Ritual, entry.parameters[1].strValue)] += _times * entry.parameters[2].valueModifier;
                    break;
                case EffectToGlobalType.RitualMaxUnitCountModify:
                    AbilityLinker.ritualMaxUnitCountDict.GetValueOrCreate(entry.parameters[0].Ritual);
                    AbilityLinker.ritualMaxUnitCountDict[entry.parameters[0].Ritual] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.BuffBlackboardModify:
                    AbilityLinker.buffModifierDict.GetValueOrCreate((entry.parameters[0].Buff, entry.parameters[1].strValue));
                    AbilityLinker.buffModifierDict[(entry.parameters[0].Buff, entry.parameters[1].strValue)] += _times * entry.parameters[2].valueModifier;
                    break;
                case EffectToGlobalType.AbilityAcitveUpgradeProbModify:
                    // A probability sum, read from the floatValue slot.
                    AbilityLinker.abilityAcitveUpgradeProb += _times * entry.parameters[0].floatValue;
                    break;
                case EffectToGlobalType.AllGodPowerMaxModify:
                    // A single total for all gods, kept apart from the per-god totals in
                    // godPowerMaxDict below.
                    AbilityLinker.godPowerMax += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.SpecifyGodPowerMaxModify:
                    AbilityLinker.godPowerMaxDict.GetValueOrCreate(entry.parameters[0].God);
                    AbilityLinker.godPowerMaxDict[entry.parameters[0].God] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.AllGodPowerHealSpeedModify:
                    AbilityLinker.godPowerHealSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.AllNaturalDisasterDamageModify:
                    AbilityLinker.allNaturalDisasterDamage += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.AbilityFirstUpgradeProbModify:
                    AbilityLinker.abilityFirstUpgradeProb += _times * entry.parameters[0].floatValue;
                    break;
                case EffectToGlobalType.PaganGetFaithPointModify:
                    // Works like GetFaithPointModify in EffectToSociety, but the list is on the
                    // shared AbilityLinker instead of on a society.
                    string pagankey = _callback.MainEffector.GetKey();
                    LocalizeText paganlocalizeText = _callback.MainEffector.GetDisplayName(true);
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            AbilityLinker.paganGetFaithPoint.Add(new(pagankey, entry.parameters[0].valueModifier, paganlocalizeText, false));
                        }
                        else
                        {
                            AbilityLinker.paganGetFaithPoint.Remove(AbilityLinker.paganGetFaithPoint.Find(a => a.value1 == pagankey && a.value2 == entry.parameters[0].valueModifier));
                        }
                    }
                    Level.I.RefreshFaithPointModifiers();
                    break;
                case EffectToGlobalType.OlympionGetFaithPointModify:
                    // Same pattern again, this time for the olympion list.
                    string olympionkey = _callback.MainEffector.GetKey();
                    LocalizeText olympionlocalizeText = _callback.MainEffector.GetDisplayName(true);
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            AbilityLinker.olympionGetFaithPoint.Add(new(olympionkey, entry.parameters[0].valueModifier, olympionlocalizeText, false));
                        }
                        else
                        {
                            AbilityLinker.olympionGetFaithPoint.Remove(AbilityLinker.olympionGetFaithPoint.Find(a => a.value1 == olympionkey && a.value2 == entry.parameters[0].valueModifier));
                        }
                    }
                    Level.I.RefreshFaithPointModifiers();
                    break;
                case EffectToGlobalType.AllGodAbilityPowerCostModify:
                    // These all-ability totals sit beside the per-ability dictionaries at the top
                    // of this method.
                    AbilityLinker.godAbilityPowerCost += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.AllGodAbilityCdDurationModify:
                    AbilityLinker.godAbilityCdDuration += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.AllGodAbilityRangeModify:
                    AbilityLinker.godAbilityRange += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.BuffDurationModify:
                    // Per-buff duration total, created on first use.
                    AbilityLinker.buffDuration.GetValueOrCreate(entry.parameters[0].Buff);
                    AbilityLinker.buffDuration[entry.parameters[0].Buff] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.BeastSpawnProbModify:
                    // SpawnRandomBeast rolls these values in dictionary order and takes the first
                    // beast whose roll succeeds, so each value here acts as that beast's chance
                    // when its turn comes.
                    AbilityLinker.beastSpawnProbDict.GetValueOrCreate(entry.parameters[0].Beast);
                    AbilityLinker.beastSpawnProbDict[entry.parameters[0].Beast] += _times * entry.parameters[1].floatValue;
                    break;
                case EffectToGlobalType.PaganInvadeDevotionModify:
                    AbilityLinker.paganInvadeDevotion += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.UnlockBuilding:
                    // Global building unlocks are added once per whole step, so a building can be
                    // listed more than once and each source removes only its own copy.
                    for (int i = 0; i < Mathf.Abs(_times); i++)
                    {
                        if (_times > 0)
                        {
                            AbilityLinker.unlockBuilding.Add(entry.parameters[0].Building);
                        }
                        else
                        {
                            AbilityLinker.unlockBuilding.Remove(entry.parameters[0].Building);
                        }
                    }
                    break;
                case EffectToGlobalType.ResourceNodeGrowSpeedModify:
                    // The global grow speed is separate from the per-society resourceNodeGrowSpeed
                    // in EffectToSociety.
                    AbilityLinker.resourceNodeGrowSpeed += _times * entry.parameters[0].valueModifier;
                    break;
                case EffectToGlobalType.BuffContagiousProbModify:
                    // Per-buff contagion total, created on first use.
                    AbilityLinker.buffContagiousProb.GetValueOrCreate(entry.parameters[0].Buff);
                    AbilityLinker.buffContagiousProb[entry.parameters[0].Buff] += _times * entry.parameters[1].valueModifier;
                    break;
                case EffectToGlobalType.LightIntensityModify:
                    // A single light intensity total.
                    AbilityLinker.lightIntensity += _times * entry.parameters[0].valueModifier;
                    break;
            }
        }
    }

    // Once Effect
    private void OnceEffectToUnit(Entries<OnceEffectToUnitType> _unitOnceEffectEntries, UnitBase _unit, float _times, OnceEffectCallback _callback)
    {
        // A null unit returns before BeforeEffect and OnEffect, so the callback is not told about
        // it. A TriggerEffect call with no unit reaches here and ends quietly.
        if (_unit == null)
        {
            return;
        }

        // BeforeEffect runs once for this unit before any entry, and OnEffect runs at the end, so
        // nested calls on other units run their own pair inside this one.
        _callback.BeforeEffect(_unit);

        foreach (Entry<OnceEffectToUnitType> entry in _unitOnceEffectEntries)
        {
            // There are two switches per entry. The first one passes effects on to other targets
            // (range, family, troop and cell), and the second applies changes to this unit.
            UnitLinker unitLinker = _unit.unitLinker;
            AttributeHandler attributeHandler = unitLinker.attributeHandler;
            var type = entry.Type;
            switch (type)
            {
                case OnceEffectToUnitType.CellEffect:
                    // The cell under the unit's center receives the cell entries with the same
                    // times.
                    OnceEffectToCell(entry.parameters[0].OnceEffectToCellEntries, Map.I.GetMapPoint(_unit.CenterPos), _times, _callback);
                    break;
                case OnceEffectToUnitType.RangeUnitCellEffect:
                    // ToList fixes the list of cells before any cell effect runs, so units that
                    // those effects move or spawn do not change which cells are visited.
                    Map.I.GetCrossRangeUnits(entry.parameters[1].unitChecker, _unit.CenterPos, entry.parameters[0].intValue).Select(a => Map.I.GetMapPoint(a.CenterPos)).ToList().ForEach(_cell =>
                    {
                        OnceEffectToCell(entry.parameters[2].OnceEffectToCellEntries, _cell, _times, _callback);
                    });
                    break;
                case OnceEffectToUnitType.RangeUnitEffect:
                    // The lambda parameter shadows _unit. Inside it, _unit is the neighbor, and
                    // the caster is left out by the filter.
                    Map.I.GetCrossRangeUnits(entry.parameters[0].unitChecker, _unit.CenterPos, _unit.unitLinker.GetRange(), (a) => a != _unit).ForEach(_unit =>
                    {
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, _unit, _times, _callback);
                    });
                    break;
                case OnceEffectToUnitType.SpecifyRangeUnitEffect:
                    // Like RangeUnitEffect, but the radius comes from the entry instead of the
                    // unit's own range.
                    Map.I.GetCrossRangeUnits(entry.parameters[1].unitChecker, _unit.CenterPos, entry.parameters[0].intValue, (a) => a != _unit).ForEach(_unit =>
                    {
                        OnceEffectToUnit(entry.parameters[2].OnceEffectToUnitEntries, _unit, _times, _callback);
                    });
                    break;
                case OnceEffectToUnitType.NearestGroundCellEffect:
                    // The entry's offset is added to the unit's center before the nearest
                    // standable ground position is searched for.
                    var pos = Map.I.FindNearestStandablePos(TilemapLayer.Ground, _unit.CenterPos + entry.parameters[0].v2iValue);
                    OnceEffectToCell(entry.parameters[1].OnceEffectToCellEntries, Map.I.GetMapPoint(pos), _times, _callback);
                    break;
                case OnceEffectToUnitType.RangeMatchCellEffect:
                    // The search goes outward from the unit until a cell matches the selector. The
                    // last point on the path is the matched cell, and a null path means no cell
                    // matched.
                    var path = Map.I.FindPath(_unit.CenterPos, (a) => Map.I.GetMapPoint(a).SelectCell(entry.parameters[0].cellSelector));
                    if (path != null)
                    {
                        OnceEffectToCell(entry.parameters[1].OnceEffectToCellEntries, Map.I.GetMapPoint(path.LastOrDefault()), _times, _callback);
                    }
                    break;
                case OnceEffectToUnitType.RangeSameSpeciesUnitEffect:
                    // The neighbors passed in are same-species units within the unit's range, not
                    // counting the unit itself. The entry's collection rule decides which of them
                    // receive the nested entries, using levelRandom.
                    entry.parameters[0].unitCollection.collection.CollectionAction(Level.I.levelRandom, Map.I.GetCrossRangeUnits(entry.parameters[0].unitCollection.unitChecker, _unit.CenterPos, _unit.unitLinker.GetRange(), a => UnitControl.I.IsSameSpecies(a, _unit) && a != _unit), _unit =>
                    {
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, _unit, _times, _callback);
                    });
                    break;
                case OnceEffectToUnitType.UnitEffect:
                    // The unit checks itself, and on a pass the nested entries run on the same
                    // unit with the same times.
                    if (_unit.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                    {
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, _unit, _times, _callback);
                    }
                    break;
                case OnceEffectToUnitType.ProbUnitEffect:
                    // The roll happens once per entry and not once per time. On success, all the
                    // nested entries run with the full _times.
                    if (Level.I.levelRandom.Random(entry.parameters[0].unitProb.GetProb(_unit)))
                    {
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, _unit, _times, _callback);
                    }
                    break;
                case OnceEffectToUnitType.RangeCellEffect:
                    int range = entry.parameters[0].intValue;
                    // The offsets from RangePosesInFourDir, with the entry's range on both axes,
                    // are added to the unit's center, and the resulting cells that pass the
                    // selector receive the cell entries.
                    Vector2IntExtend.RangePosesInFourDir(new Vector2Int(range, range)).Select(_pos => Map.I.GetMapPoint(_pos + _unit.CenterPos)).Where(_cell => _cell.SelectCell(entry.parameters[1].cellSelector)).ToList().ForEach(_cell =>
                    {
                        OnceEffectToCell(entry.parameters[2].OnceEffectToCellEntries, _cell, _times, _callback);
                    });
                    break;
                case OnceEffectToUnitType.RangeRandomUnitEffect:
                    // The radius is the unit's own range from GetRange, not an entry value, and
                    // the unit itself is left out.
                    List<UnitBase> foundUnits = Map.I.GetCrossRangeUnits(entry.parameters[0].unitChecker, _unit.CenterPos, _unit.unitLinker.GetRange(), (a) => a != _unit);
                    // Shuffled with levelRandom, so the picks below follow the level's random
                    // stream.
                    foundUnits = IEnumerableExtend.Shuffle(foundUnits, Level.I.levelRandom);
                    // Worked example: 5 units are found and 3 are asked for, so 3 random units are
                    // affected. When fewer are found, only that many are affected.
                    int effectCount = Mathf.Min(entry.parameters[1].intValue, foundUnits.Count);
                    for (int i = 0; i < effectCount; ++i)
                    {
                        OnceEffectToUnit(entry.parameters[2].OnceEffectToUnitEntries, foundUnits[i], _times, _callback);
                    }
                    break;
                case OnceEffectToUnitType.FamilyUnitEffect:
                    // The unit itself is left out even when it passes the checker.
                    _unit.Family.GetUnits().Where(a => a.unitLinker.CheckUnit(entry.parameters[0].unitChecker) && a != _unit).ForEach(a =>
                    {
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, a, _times, _callback);
                    });
                    break;
                case OnceEffectToUnitType.MostFavoriteUnitEffect:
                    // This picks the relationship with the highest intimacy. Item1 is null when
                    // the unit has no relationships.
                    var target = IEnumerableExtend.MaxOf(_unit.unitLinker.socialBehaviorHandler.relationshipDict.Values, a => a.GetIntimacy()).Item1?.target;
                    if (target != null && target.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                    {
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, target, _times, _callback);
                    }
                    break;
                case OnceEffectToUnitType.RandomTroopUnitEffect:
                    // Count() and Random each walk the filtered sequence, so the checker runs over
                    // the troop twice.
                    var leadUnits = _unit.unitLinker.warBehaviorHandler.leadUnits.Where(a => a.unitLinker.CheckUnit(entry.parameters[0].unitChecker));
                    if (leadUnits.Count() > 0)
                    {
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, leadUnits.Random(Level.I.levelRandom), _times, _callback);
                    }
                    break;
                case OnceEffectToUnitType.AllTroopUnitsEffect:
                    // This goes through the commander so that every troop member is reached, not
                    // only the units this unit leads.
                    _unit.unitLinker.warBehaviorHandler.CommanderUnit.unitLinker.warBehaviorHandler.GetAllWarUnits().Where(a => a.unitLinker.CheckUnit(entry.parameters[0].unitChecker)).ForEach(_unit =>
                    {
                        OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, _unit, _times, _callback);
                    });
                    break;
            }

            // The type is the same as before, and no type appears in both switches, so each entry
            // runs at most one branch. Forwarding and changes to this unit therefore just follow
            // list order.
            type = entry.Type;
            switch (type)
            {
                case OnceEffectToUnitType.AttributeValueModify:
                    unitLinker.RawAttributeModify(entry.parameters[0].AttributeType, Mathf.RoundToInt(_times * entry.parameters[1].intValue), _callback.GodAbility != null ? AttributeModifySourceType.GodAbility : AttributeModifySourceType.All);
                    // A raw change can take health to zero or below, so Dying is triggered here.
                    // The same check follows each attribute change below.
                    if (_unit.AttributeHandler.Health <= 0)
                    {
                        _unit.unitLinker.Dying(DamageSourceType.GodAbility);
                    }
                    break;
                case OnceEffectToUnitType.AttributeValueModifyBlackboard:
                    // The callback itself must implement IBlackboard here, unlike EffectToUnit,
                    // which looks at its main effector. A callback that does not implement it
                    // throws an InvalidCastException, which TriggerEffect or Effect then logs.
                    unitLinker.RawAttributeModify(entry.parameters[0].AttributeType, Mathf.RoundToInt(_times * ((IBlackboard)_callback).GetModifiableValue_Int(entry.parameters[1].strValue)), _callback.GodAbility != null ? AttributeModifySourceType.GodAbility : AttributeModifySourceType.All);
                    if (_unit.AttributeHandler.Health <= 0)
                    {
                        _unit.unitLinker.Dying(DamageSourceType.GodAbility);
                    }
                    break;
                case OnceEffectToUnitType.AttributeRatioModify:
                    AttributeType attributeType = entry.parameters[0].AttributeType;
                    // FloorToInt rounds toward negative infinity. With times 1 and a maximum of
                    // 10, a ratio of 0.333 gives 3 while -0.333 gives -4, so losses are rounded up
                    // in size.
                    int ratioModify = Mathf.FloorToInt(_times * entry.parameters[1].floatValue * attributeHandler.GetAttributeMaxValue(attributeType));
                    unitLinker.RawAttributeModify(attributeType, ratioModify, _callback.GodAbility != null ? AttributeModifySourceType.GodAbility : AttributeModifySourceType.All);
                    if (_unit.AttributeHandler.Health <= 0)
                    {
                        _unit.unitLinker.Dying(DamageSourceType.GodAbility);
                    }
                    break;
                case OnceEffectToUnitType.AttributeValueSet:
                    // This only raises the value. When the current value is already above the
                    // target, it stays as it is.
                    if (attributeHandler.GetRawAttributeValue(entry.parameters[0].AttributeType) <= entry.parameters[1].intValue)
                    {
                        // SetRawAttributeValue is not followed by the health check used by the
                        // modify cases above.
                        attributeHandler.SetRawAttributeValue(entry.parameters[0].AttributeType, entry.parameters[1].intValue);
                    }
                    break;
                case OnceEffectToUnitType.SetAge:
                    var _age = entry.parameters[0].Age;
                    // The age is drawn by GetRandomAge from the unit's general lifetime, its
                    // lifetime attribute and the entry's age setting.
                    attributeHandler.SetRawAttributeValue(AttributeType.Age, ConfigTables.I.GetRandomAge(unitLinker.GetGeneralLifeTime(), attributeHandler.Lifetime, _age));
                    break;
                case OnceEffectToUnitType.AddFeature:
                    _unit.unitLinker.featureHandler?.TryAddFeafure(entry.parameters[0].Feature);
                    break;
                case OnceEffectToUnitType.RemoveFeature:
                    _unit.unitLinker.featureHandler?.RemoveFeature(entry.parameters[0].Feature);
                    break;
                case OnceEffectToUnitType.RemoveAllFeature:
                    _unit.unitLinker.featureHandler?.RemoveAllFeature();
                    break;
                case OnceEffectToUnitType.AttachBuff:
                    // Floored after scaling, so a value of 3 with times 0.5 attaches
                    // FloorToInt(1.5) = 1.
                    int attachValue = Mathf.FloorToInt(entry.parameters[0].intValue * _times);
                    // A new buff object is built for each attach, with 0 passed as its second
                    // constructor argument.
                    Buff attachBuff = new Buff(entry.parameters[1].Buff, 0);
                    unitLinker.buffHandler.AttachBuff(attachBuff, attachValue);
                    break;
                case OnceEffectToUnitType.AttachBuffBlackboard:
                    int attachValueBb = Mathf.FloorToInt(((IBlackboard)_callback).GetModifiableValue_Int(entry.parameters[0].strValue) * _times);
                    Buff attachBuffBb = new Buff(entry.parameters[1].Buff, 0);
                    unitLinker.buffHandler.AttachBuff(attachBuffBb, attachValueBb);
                    break;
                case OnceEffectToUnitType.RemoveBuff:
                    // Same slot layout as AttachBuff, with the amount in slot 0 floored after
                    // scaling.
                    unitLinker.buffHandler.RemoveBuff(entry.parameters[1].Buff, Mathf.FloorToInt(entry.parameters[0].intValue * _times));
                    break;
                case OnceEffectToUnitType.UpgradeOccupation:
                    // When the current occupation has no upgradeOccupation, nothing happens and no
                    // event fires.
                    Config_Occupation upgradeOccupation = unitLinker.occupationHandler.CurrentOccupation.upgradeOccupation;
                    if (upgradeOccupation != null)
                    {
                        // The event fires before the occupation changes, so listeners still see
                        // the old occupation.
                        unitLinker.Invoke(UnitEventType.UpgradeOccupation);
                        unitLinker.occupationHandler.SetOccupation(upgradeOccupation);
                    }
                    break;
                case OnceEffectToUnitType.UpgradeFeature:
                    // The chance is computed from the callback, so the same entry can give
                    // different odds under different effectors.
                    float prob = entry.parameters[0].prob.GetProb(_callback);
                    // Each upgradable feature rolls on its own with the same probability.
                    foreach (var _feature in unitLinker.featureHandler.EffectFeatures)
                    {
                        if (_feature.config.nextFeature != null && Level.I.levelRandom.Random(prob))
                        {
                            unitLinker.featureHandler.TryAddFeafure(_feature.config.nextFeature);
                        }
                    }
                    break;
                case OnceEffectToUnitType.ClearNegativeBuff:
                    // The event fires before the buffs are removed, so listeners still see the
                    // negative buffs.
                    unitLinker.Invoke(UnitEventType.ClearNegativeBuff);
                    unitLinker.buffHandler.RemoveBuffs(a => a.config.isNegative);
                    break;
                case OnceEffectToUnitType.HealAllStatus:
                    // Unlike ClearNegativeBuff, no event is raised before the buffs are removed.
                    unitLinker.buffHandler.RemoveBuffs(a => a.config.isNegative);
                    // Health is raised by its full maximum through a raw modify rather than being
                    // set to it.
                    unitLinker.attributeHandler.RawAttributeModify(AttributeType.Health, unitLinker.attributeHandler.GetAttributeMaxValue(AttributeType.Health), _callback.GodAbility != null ? AttributeModifySourceType.GodAbility : AttributeModifySourceType.All);
                    break;
                case OnceEffectToUnitType.ResetBuff:
                    // Resets only the buffs whose config equals the entry's buff.
                    unitLinker.buffHandler.ResetBuffs(a => a.config == entry.parameters[0].Buff);
                    break;
                case OnceEffectToUnitType.ResetAllPositiveBuff:
                    unitLinker.buffHandler.ResetBuffs(a => a.config.isPositive);
                    break;
                case OnceEffectToUnitType.Revive:
                    // The callback is passed in, as it is for FirstAid.
                    unitLinker.Revive(_callback);
                    break;
                case OnceEffectToUnitType.FirstAid:
                    unitLinker.FirstAid(_callback);
                    break;
                case OnceEffectToUnitType.Dying:
                    // The damage source is fixed to GodAbility here, while Dead below takes its
                    // source from the entry.
                    unitLinker.Dying(DamageSourceType.GodAbility);
                    break;
                case OnceEffectToUnitType.Dead:
                    unitLinker.TryDead(entry.parameters[0].DamageSourceType);
                    break;
                case OnceEffectToUnitType.Fission:
                    unitLinker.Fission();
                    break;
                case OnceEffectToUnitType.SexWithPresetHuman:
                    UnitBase presetHuman = UnitControl.I.GetPresetHuman(entry.parameters[0].PresetHuman);
                    // The preset human is the one who starts the sex behavior, with this unit as
                    // the partner, and false is passed as the last argument.
                    presetHuman.unitLinker.socialBehaviorHandler.Social(_unit, Config_Level.I.sexBehavior, false);
                    break;
                case OnceEffectToUnitType.ExecutePersonalBehavior:
                    // The float comparison runs ceil(_times * count) actions. For example times
                    // 1.5 with count 1 runs 2.
                    for (int i = 0; i < _times * entry.parameters[0].intValue; i++)
                    {
                        // Each run is logged under the main effector's log name.
                        unitLinker.ExecutePersonalBehavior(new PersonalBehaviorData { behavior = entry.parameters[1].PersonalBehavior, logName = _callback.MainEffector.GetLogName() });
                    }
                    break;
                case OnceEffectToUnitType.PrayToFaith:
                    // Same float comparison as above, so times 1.5 prays twice and times 0 does
                    // not pray at all.
                    for (int i = 0; i < _times; i++)
                    {
                        unitLinker.ExecutePersonalBehavior(new PersonalBehaviorData { behavior = Config_Level.I.prayBehavior, faith = entry.parameters[0].Faith, logName = _callback.MainEffector.GetLogName() });
                    }
                    break;
                case OnceEffectToUnitType.TakeDamageWithForce:
                    // When the callback gives no modifier, a default-constructed ValueModifier is
                    // used in its place.
                    ValueModifier damageModifier = _callback.GetDamageModifier(_unit) ?? new();
                    // The direction of the force goes from the effect origin to the target pivot.
                    DamageControl.Damage(_callback.DamageProvider, _unit, damageModifier.Modify(_times * entry.parameters[1].intValue), entry.parameters[0].DamageSourceType, _unit.PivotPos - _callback.effectPos);
                    break;
                case OnceEffectToUnitType.TakeDamage:
                    ValueModifier noForceDamageModifier = _callback.GetDamageModifier(_unit) ?? new();
                    // Same as TakeDamageWithForce, but no direction is passed.
                    DamageControl.Damage(_callback.DamageProvider, _unit, noForceDamageModifier.Modify(_times * entry.parameters[1].intValue), entry.parameters[0].DamageSourceType);
                    break;
                case OnceEffectToUnitType.TakeDamageRatio:
                    ValueModifier RatioDamageModifier = _callback.GetDamageModifier(_unit) ?? new();
                    // The amount is times × ratio × maximum health × the unit's final armor value.
                    // For example, times 1, ratio 0.1, maximum 200 and armor 0.5 give 10 before
                    // the modifier is applied.
                    DamageControl.Damage(_callback.DamageProvider, _unit, RatioDamageModifier.Modify(_times * entry.parameters[1].floatValue * _unit.AttributeHandler.HealthMax * unitLinker.GetArmor().finial), entry.parameters[0].DamageSourceType);
                    break;
                case OnceEffectToUnitType.TakeDamageBlackboard:
                    string damageSource = entry.parameters[1].strValue;
                    // The modifier and the initial value are both looked up by the same blackboard
                    // key.
                    ValueModifier damageModifier1 = ((IBlackboard)_callback).GetModifier(damageSource);
                    float _times1 = _times;
                    float? initialValue_Float = ((IBlackboard)_callback).GetInitialValue_Float(damageSource);
                    // The blackboard initial value is truncated to int before scaling. A null
                    // value would throw on the cast.
                    float damage = damageModifier1.Modify(_times1 * (int)initialValue_Float);
                    DamageControl.Damage(_callback.DamageProvider, _unit, damage, entry.parameters[0].DamageSourceType);
                    break;
                case OnceEffectToUnitType.TakeDamageBlackboardAndAddFaithPoint:
                    string damageSource1 = entry.parameters[1].strValue;
                    ValueModifier damageModifier2 = ((IBlackboard)_callback).GetModifier(damageSource1);
                    float _times2 = _times;
                    initialValue_Float = ((IBlackboard)_callback).GetInitialValue_Float(damageSource1);
                    float damage1 = damageModifier2.Modify(_times2 * (int)initialValue_Float);
                    // The faith reward is based on the damage actually dealt, which DamageControl
                    // returns, and not on the requested damage.
                    int addFaithPoint = Mathf.RoundToInt(DamageControl.Damage(_callback.DamageProvider, _unit, damage1, entry.parameters[0].DamageSourceType) * entry.parameters[2].floatValue);
                    // The faith points go to the faith in slot 3 and are shown at the unit's view
                    // center.
                    Level.I.ModifyFaithPoint(entry.parameters[3].Faith, addFaithPoint, _unit.ViewCenterPos, _unit, _callback.MainEffector.GetLogName());
                    break;
                case OnceEffectToUnitType.TakeDamageWithForceWithoutView:
                    ValueModifier damageModifier3 = _callback.GetDamageModifier(_unit) ?? new();
                    // Same as TakeDamageWithForce, except that true is passed as the last
                    // argument.
                    DamageControl.Damage(_callback.DamageProvider, _unit, damageModifier3.Modify(_times * entry.parameters[1].intValue), entry.parameters[0].DamageSourceType, _unit.PivotPos - _callback.effectPos, true);
                    break;
                case OnceEffectToUnitType.FaithPointModify:
                    // Points are rounded after scaling and shown at the callback's EffectViewPos
                    // rather than at the unit.
                    Level.I.ModifyFaithPoint(entry.parameters[0].Faith, Mathf.RoundToInt(entry.parameters[1].intValue * _times), _callback.EffectViewPos, _unit, _callback.MainEffector.GetLogName());
                    break;
                case OnceEffectToUnitType.FaithPointModifyBlackboard:
                    // The blackboard int is scaled by times and rounded, in the same form as
                    // FaithPointModify.
                    Level.I.ModifyFaithPoint(entry.parameters[0].Faith, Mathf.RoundToInt(((IBlackboard)_callback).GetModifiableValue_Int(entry.parameters[1].strValue) * _times), _callback.EffectViewPos, _unit, _callback.MainEffector.GetLogName());
                    break;
                case OnceEffectToUnitType.KillFaithPointModify:
                    if (_unit is Human human)
                    {
                        // One faith award is given per recorded human kill, so zero kills gives
                        // nothing.
                        for (int i = 0; i < human.killHumanCount; ++i)
                        {
                            Level.I.ModifyFaithPoint(entry.parameters[0].Faith, Mathf.RoundToInt(entry.parameters[1].intValue * _times), _callback.EffectViewPos, _unit, _callback.MainEffector.GetLogName());
                        }
                    }
                    break;
                case OnceEffectToUnitType.AllOlympionFaithDevotionModify:
                    // Every faith config flagged IsOlympion receives the same devotion change.
                    var allOlympions = ConfigTables.I.faiths.Where(a => a.IsOlympion);
                    foreach (var olympion in allOlympions)
                    {
                        _unit.AttributeHandler.ModifyFaithDevotion(olympion, Mathf.RoundToInt(entry.parameters[0].intValue * _times));
                    }
                    break;
                case OnceEffectToUnitType.AllOlympionFaithDevotionModifyBlackboard:
                    var allOlympions1 = ConfigTables.I.faiths.Where(a => a.IsOlympion);
                    foreach (var olympion in allOlympions1)
                    {
                        // Reads a float from the blackboard, unlike FaithPointModifyBlackboard,
                        // which reads an int, and rounds after scaling.
                        _unit.AttributeHandler.ModifyFaithDevotion(olympion, Mathf.RoundToInt(((IBlackboard)_callback).GetModifiableValue_Float(entry.parameters[0].strValue) * _times));
                    }
                    break;
                case OnceEffectToUnitType.AllPaganismFaithDevotionModifyBlackboard:
                    var allPaganism1 = ConfigTables.I.faiths.Where(a => a.IsPaganism);
                    foreach (var paganism in allPaganism1)
                    {
                        _unit.AttributeHandler.ModifyFaithDevotion(paganism, Mathf.RoundToInt(((IBlackboard)_callback).GetModifiableValue_Float(entry.parameters[0].strValue) * _times));
                    }
                    break;
                case OnceEffectToUnitType.AllPaganismFaithDevotionModify:
                    // This list comes from processNodeData.paganFaiths, while the blackboard
                    // variant above filters the whole faith table by IsPaganism, so the two cases
                    // can reach different faiths.
                    foreach (Config_Faith paganism in Level.I.processNodeData.paganFaiths)
                    {
                        _unit.AttributeHandler.ModifyFaithDevotion(paganism, Mathf.RoundToInt(entry.parameters[0].intValue * _times));
                    }
                    break;
                case OnceEffectToUnitType.FaithDevotionModify:
                    _unit.AttributeHandler.ModifyFaithDevotion(entry.parameters[0].Faith, Mathf.RoundToInt(entry.parameters[1].intValue * _times));
                    break;
                case OnceEffectToUnitType.EffectorFaithDevotionModify:
                    // The faith comes from the callback, not from the unit or the entry.
                    Config_Faith effectorFaith = _callback.GetFaith();
                    _unit.AttributeHandler.ModifyFaithDevotion(effectorFaith, Mathf.RoundToInt(entry.parameters[0].intValue * _times));
                    break;
                case OnceEffectToUnitType.ParentFaithDevotionModify:
                    // Only parents whose faith is not empty are candidates. One is picked with
                    // levelRandom, and the unit's devotion to that parent's current faith changes.
                    var havebelieRelationships = _unit.unitLinker.socialBehaviorHandler.parentRelationships.Where(a => !a.target.AttributeHandler.IsEmptyFaith);
                    if (havebelieRelationships.Count() > 0)
                    {
                        var parent = havebelieRelationships.Random(Level.I.levelRandom);
                        _unit.AttributeHandler.ModifyFaithDevotion(parent.target.AttributeHandler.currentFaith, Mathf.RoundToInt(entry.parameters[0].intValue * _times));
                    }
                    break;
                case OnceEffectToUnitType.SelfSocietyFaithPointModify:
                    // Needs a society with a faith; a unit without a society, or whose society's
                    // faith is empty, is skipped.
                    if (_unit.Society != null && !_unit.Society.IsEmptyFaith)
                    {
                        Level.I.ModifyFaithPoint(_unit.Society.currentFaith, Mathf.RoundToInt(entry.parameters[0].intValue * _times), _callback.EffectViewPos, _unit, _callback.MainEffector.GetLogName());
                    }
                    break;
                case OnceEffectToUnitType.SelfSocietyFaithDevotionModify:
                    if (_unit.Society != null && !_unit.Society.IsEmptyFaith)
                    {
                        _unit.AttributeHandler.ModifyFaithDevotion(_unit.Society.currentFaith, Mathf.RoundToInt(entry.parameters[0].intValue * _times));
                    }
                    break;
                case OnceEffectToUnitType.PrayToSourceEffectorFaith:
                    // The faith is taken from the main effector, and a null or empty faith skips
                    // the prayer.
                    Config_Faith sourceEffectorFaith = _callback.MainEffector.GetFaith();
                    if (sourceEffectorFaith != null && !sourceEffectorFaith.isEmpty)
                    {
                        _unit.unitLinker.ExecutePersonalBehavior(new PersonalBehaviorData { behavior = Config_Level.I.prayBehavior, faith = sourceEffectorFaith, logName = _callback.MainEffector.GetLogName() });
                    }
                    break;
                case OnceEffectToUnitType.TrySocialWithOther:
                    if (_unit.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                    {
                        // The candidates are the units in the callback's effectUnitTargets, tried
                        // in their order.
                        foreach (var target1 in _callback.effectUnitTargets)
                        {
                            if (target1 != _unit && target1.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                            {
                                // The entry's intValue is passed as the third argument of
                                // TrySocial.
                                if (_unit.unitLinker.TrySocial(target1, entry.parameters[2].SocialBehavior, entry.parameters[1].intValue))
                                {
                                    // This stops after the first successful social action, so at
                                    // most one target is acted on.
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case OnceEffectToUnitType.GetResources:
                    Family family = _unit.unitLinker.GetFamily();
                    // The resource amount is rounded after scaling.
                    List<SerializableKeyValue<Config_Resource, int>> sKeyValues = new()
                    {
                    new SerializableKeyValue<Config_Resource, int>(entry.parameters[1].Resource, Mathf.RoundToInt(entry.parameters[0].intValue * _times))
                    };
                    // The resources go to the unit's family, with GetCenterViewPos passed as the
                    // position.
                    family.GetResources(sKeyValues, _unit.unitLinker.GetCenterViewPos());
                    break;
                case OnceEffectToUnitType.GetMoney:
                    // Money goes straight to the family total, rounded after scaling, and a
                    // negative times takes money away.
                    _unit.unitLinker.GetFamily().money += Mathf.RoundToInt(entry.parameters[0].intValue * _times);
                    break;
                case OnceEffectToUnitType.ExitSociety:
                    // The unit's whole family leaves, and only when the current society passes the
                    // selector.
                    if (_unit.Society != null && _unit.Society.SelectSociety(entry.parameters[0].societySelector))
                    {
                        _unit.Society.RemoveFamily(_unit.Family);
                    }
                    break;
                case OnceEffectToUnitType.ExecuteSkill:
                    // The result of TryStartSkill is not checked, so a skill that fails to start
                    // does not stop the later entries.
                    _unit.unitLinker.skillBehaviorHandler.TryStartSkill(entry.parameters[0].Skill);
                    break;
                case OnceEffectToUnitType.FaceToTriggerPos:
                    // Both trigger-position cases do nothing when the callback has no trigger
                    // position.
                    if (_callback.TriggerViewPos != null)
                    {
                        _unit.unitLinker.unitViewHandler.FaceTo(_callback.TriggerViewPos.Value);
                    }
                    break;
                case OnceEffectToUnitType.SetToTriggerPos:
                    if (_callback.TriggerPos != null)
                    {
                        _unit.unitLinker.SetDetailPos(_callback.TriggerPos.Value);
                    }
                    break;
                case OnceEffectToUnitType.PlunderRangeSocietyResource:
                    if (_unit is Human human1)
                    {
                        // The grids within the given distance supply their societies; duplicates
                        // and nulls are dropped, and the societies must pass the checker.
                        List<Society> foundSocieties = Map.I.GetMapGridsWithDistance(_unit.PivotPos, entry.parameters[0].intValue).Select(a => a.society).Distinct().Where(a => a != null && a.CheckSociety(entry.parameters[1].societyChecker)).ToList();
                        if (foundSocieties.Count > 0)
                        {
                            Society selectedSociety = foundSocieties.Random(Level.I.levelRandom);
                            human1.Plunder(selectedSociety, entry.parameters[2].intValue);
                        }
                    }
                    break;
                case OnceEffectToUnitType.PlunderResourceToSociety:
                    if (_unit is Building building && building.Society != null)
                    {
                        List<Society> societies = new List<Society>();
                        // The entry's collection adds each target society through the lambda, and
                        // if it adds none, nothing is extracted.
                        entry.parameters[1].societyCollection.CollectAllSociety(a => societies.Add(a), _callback);

                        if (societies.Count > 0)
                        {
                            int totalEmployee = 0;
                            // A seat is counted only if its occupation config has a Craft or
                            // PerformCraft work behavior.
                            List<OccupationSeat> occupationSeats = building.GetOccupationSeats();
                            for (int i = 0; i < occupationSeats.Count; i++)
                            {
                                OccupationSeat occupationSeat = occupationSeats[i];
                                List<WorkBehavior> workBehaviors = occupationSeat.config.workBehaviors;
                                for (int j = 0; j < workBehaviors.Count; j++)
                                {
                                    OccupationBehaviorType behaviorType = workBehaviors[j].behaviorType;
                                    if (behaviorType == OccupationBehaviorType.Craft || behaviorType == OccupationBehaviorType.PerformCraft)
                                    {
                                        // This break stops a seat from being counted more than
                                        // once when it has several craft behaviors.
                                        totalEmployee += occupationSeat.seat;
                                        break;
                                    }
                                }
                            }

                            // Markets are indexed by the resource's index, so each result looks up
                            // its own market slot.
                            ResourceMarketData[] resourceMarkets = building.Society.resourceMarkets;
                            // The hour budget is the per-seat hours times the seats whose
                            // occupation has a Craft or PerformCraft work behavior. Each seat
                            // counts once, because of the break when a match is found.
                            float remainingHours = entry.parameters[0].intValue * totalEmployee;
                            var totalExtractedByResource = new Dictionary<Config_Resource, int>();

                            var unlockedRecipes = building.UnlockRecipes;
                            int recipeCount = unlockedRecipes.Count;
                            int currentIndex = 0;

                            // Recipes are tried round-robin, starting after the last one that
                            // produced something. The loop stops when the hour budget is used up
                            // or when a full pass over every recipe extracts nothing, so it always
                            // ends even when the markets are empty.
                            while (remainingHours > 0.001f)
                            {
                                // Worked example: 2 hours per seat and 3 seats give 6 hours. With
                                // recipe A at 2 hours and recipe B at 4 hours, both in stock, A
                                // spends 2 and leaves 4, then B spends the 4, and the loop ends at
                                // 0.
                                bool extractedThisRound = false;

                                // If the building has no unlocked recipes, recipeCount is 0 and
                                // this loop never runs. The while loop then breaks at once without
                                // reaching the modulo.
                                for (int attempt = 0; attempt < recipeCount; attempt++)
                                {
                                    // Starting from currentIndex and wrapping with the modulo,
                                    // each recipe is tried once per round.
                                    Config_Recipe recipe = unlockedRecipes[(currentIndex + attempt) % recipeCount];
                                    // On the last round only the remaining hours are charged,
                                    // which scales the output down as in the example below.
                                    float hoursToConsume = Mathf.Min(remainingHours, recipe.hourCost);

                                    bool recipeProducedAnything = false;

                                    for (int j = 0; j < recipe.results.Count; j++)
                                    {
                                        SerializableKeyValue<Config_Resource, int> result = recipe.results[j];
                                        ResourceMarketData market = resourceMarkets[result.key.index];
                                        // Output is scaled by the share of the recipe's hour cost
                                        // that is spent. Worked example: 4 per 2 hours with 1 hour
                                        // left gives FloorToInt(4 * 1 / 2) = 2.
                                        int maxProducible = Mathf.FloorToInt(result.value * hoursToConsume / recipe.hourCost);
                                        // Extraction is capped by the society's current market
                                        // stock, so the building's own society never goes below
                                        // zero on a resource.
                                        int actualExtract = Mathf.Min(market.existingQuantity, maxProducible);

                                        if (actualExtract > 0)
                                        {
                                            recipeProducedAnything = true;
                                            // Each produced result is charged to the building's
                                            // own society as a separate CostResources call.
                                            building.Society.CostResources(new List<SerializableKeyValue<Config_Resource, int>> { new SerializableKeyValue<Config_Resource, int>(result.key, actualExtract) });

                                            int existing;
                                            if (totalExtractedByResource.TryGetValue(result.key, out existing))
                                            {
                                                totalExtractedByResource[result.key] = existing + actualExtract;
                                            }
                                            else
                                            {
                                                totalExtractedByResource[result.key] = actualExtract;
                                            }
                                        }
                                    }

                                    if (recipeProducedAnything)
                                    {
                                        extractedThisRound = true;
                                        // Only a recipe that produced something uses up hours. A
                                        // recipe that is blocked by empty stock costs nothing, and
                                        // the next one is tried.
                                        remainingHours -= hoursToConsume;
                                        // The next round starts with the recipe after this one, so
                                        // recipes take turns.
                                        currentIndex = (currentIndex + attempt + 1) % recipeCount;
                                        break;
                                    }
                                }

                                // A round in which every recipe came up empty ends the loop, even
                                // when hours are left.
                                if (!extractedThisRound)
                                {
                                    break;
                                }
                            }

                            // With nothing extracted, no animation plays and no society receives
                            // anything.
                            if (totalExtractedByResource.Count == 0)
                            {
                                // When nothing was extracted, this leaves the switch. The
                                // remaining entries still run and _callback.OnEffect is reached.
                                break;
                            }

                            var resourcesToDistribute = new List<SerializableKeyValue<Config_Resource, int>>();
                            foreach (var kv in totalExtractedByResource)
                            {
                                resourcesToDistribute.Add(new SerializableKeyValue<Config_Resource, int>(kv.Key, kv.Value));
                            }

                            foreach (var resource in resourcesToDistribute)
                            {
                                // One lost-resource animation plays at the building for each
                                // extracted resource type, before any society receives it.
                                Level.I.SpawnLostResourceAnim(building.ViewCenterPos, resource);
                            }

                            foreach (var resource in resourcesToDistribute)
                            {
                                // Integer split with the remainder given to the first societies.
                                // Worked example: 10 split across 3 societies gives 4, 3, 3.
                                int amountPerSociety = resource.value / societies.Count;
                                int remainder = resource.value % societies.Count;

                                for (int i = 0; i < societies.Count; i++)
                                {
                                    // The first remainder societies in the list get one extra, and
                                    // a society whose share is 0 gets no call.
                                    int amount = amountPerSociety + (i < remainder ? 1 : 0);
                                    if (amount > 0)
                                    {
                                        Society society = societies[i];
                                        society.GetResources(new List<SerializableKeyValue<Config_Resource, int>> { new SerializableKeyValue<Config_Resource, int>(resource.key, amount) });
                                    }
                                }
                            }
                        }
                    }
                    break;
                case OnceEffectToUnitType.Miracle:
                    // The miracle is centered on the unit with the unit's own range, and the unit
                    // list holds only this unit.
                    Level.I.TriggerMiracle(_unit.CenterPos, _unit.unitLinker.GetRange(), new List<UnitBase>() { _unit }, _callback.MainEffector.GetLogName());
                    break;
                case OnceEffectToUnitType.RangeMoodToSelfModify:
                    // The targets are other main-world units within the social maximum distance
                    // that pass the checker. Each one changes its mood toward this unit, and a
                    // target with no social handler is skipped.
                    var moodTargets = Map.I.GetCrossRangeUnits(Config_Level.I.mainWorld, _unit.PivotPos, Config_Level.I.socialMaxDistance).Where(a => a != _unit && a.unitLinker.CheckUnit(entry.parameters[0].unitChecker));
                    foreach (var moodTarget in moodTargets)
                    {
                        if (moodTarget.unitLinker.socialBehaviorHandler != null)
                        {
                            moodTarget.unitLinker.socialBehaviorHandler.MoodValueModify(
                                _unit,
                                entry.parameters[1].intValue * _times,
                                true
                                );
                        }
                    }

                    break;
                case OnceEffectToUnitType.MoodToRangeModify:
                    var moodTargets1 = Map.I.GetCrossRangeUnits(Config_Level.I.mainWorld, _unit.PivotPos, Config_Level.I.socialMaxDistance).Where(a => a != _unit && a.unitLinker.CheckUnit(entry.parameters[0].unitChecker));
                    foreach (var moodTarget in moodTargets1)
                    {
                        // The direction is reversed from the case above: this unit's mood toward
                        // each target changes.
                        _unit.unitLinker.socialBehaviorHandler.MoodValueModify(moodTarget, entry.parameters[1].intValue * _times, true);
                    }
                    break;
                case OnceEffectToUnitType.TriggerGodAbility:
                    // Works like OnceEffectFromAbility in TriggerEffect, but starts from this
                    // unit.
                    GodAbility godAbility = PlayerControl.I.abilityFactionsDict.GetValueOrDefault(entry.parameters[0].GodAbility)?.mainAbility;
                    if (godAbility != null)
                    {
                        _callback.AddSubEffector(godAbility);
                    }
                    // Cell and society are passed as null, so the ability's cell and society
                    // entries get no target. TriggerEffect floors the times again, so 2.7 becomes
                    // 2 for the once-effect counts, and its own try block logs any exception
                    // there, so this unit's later entries still run.
                    TriggerEffect(entry.parameters[0].GodAbility.activeEffectEntries.Entries, _unit, null, null, _times, _callback);
                    break;
                case OnceEffectToUnitType.TriggerKey:
                    // Passes the unit and the entry's key string to the callback.
                    _callback.OnEffectKey(_unit, entry.parameters[0].strValue);
                    break;
                case OnceEffectToUnitType.ExitWorld:
                    _unit.unitLinker.EnterEmptyWorld();
                    break;
                case OnceEffectToUnitType.AscendToHeaven:
                    _unit.unitLinker.AscendToHeaven();
                    break;
                case OnceEffectToUnitType.ClearMood:
                    _unit.unitLinker.socialBehaviorHandler?.ClearMoods();
                    break;
                case OnceEffectToUnitType.TurnToDerivant:
                    if (_unit.World != Config_Level.I.emptyWorld)
                    {
                        // The old animal container is saved before the unit leaves the world and
                        // is given back to the replacement. The derivant takes the same place in
                        // any herd or container.
                        UnitBase oldContainer = _unit.unitLinker.animalHandler.container;
                        _unit.unitLinker.EnterEmptyWorld();

                        // The derivant is created with this unit as its source, after the unit has
                        // left the world.
                        Derivant spawnDerivant = UnitControl.I.SpawnNewDerivant(_unit, entry.parameters[0].Derivant);
                        Vector2Int vector2Int = _unit.PivotPos;
                        // This looks within 100 steps for a ground cell that is not soft-blocked.
                        // When none is found, the unit's own pivot is used.
                        List<Vector2Int> findVecs = Map.I.FindPath(_unit.PivotPos, (a) => !Map.I.IsMoveSoftBlock(a, TilemapLayer.Ground), null, Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vector2Int = findVecs.LastOrDefault();
                        }
                        // The position came from a search that tests only soft blocking, unlike
                        // the later cases, which also pass a hard-block check.
                        spawnDerivant.unitLinker.SpawnInMainWorld(vector2Int);

                        spawnDerivant.unitLinker.HealAllStatus();

                        spawnDerivant.unitLinker.animalHandler.SetContainer(oldContainer);
                    }
                    break;
                case OnceEffectToUnitType.DerivantTurnToSource:
                    if (_unit.World != Config_Level.I.emptyWorld)
                    {
                        if (_unit is Derivant derivant)
                        {
                            UnitBase tempContainer = _unit.unitLinker.animalHandler.container;
                            _unit.unitLinker.EnterEmptyWorld();

                            Vector2Int vector2Int = _unit.PivotPos;
                            // This search passes a hard-block test as its second predicate, unlike
                            // the one in TurnToDerivant.
                            List<Vector2Int> findVecs = Map.I.FindPath(_unit.PivotPos, (a) => !Map.I.IsMoveSoftBlock(a, TilemapLayer.Ground), (a) => !Map.I.IsMoveHardBlock(a, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                            if (findVecs != null)
                            {
                                vector2Int = findVecs.LastOrDefault();
                            }

                            UnitBase sourceUnit = derivant.source;
                            // The source unit reappears at the found position, while the derivant
                            // stays in the empty world.
                            sourceUnit.unitLinker.SpawnInMainWorld(vector2Int);

                            // Follow-up effects run with times 1 on the source that has returned.
                            // They do not use the caller's times.
                            OnceEffectToUnit(entry.parameters[0].OnceEffectToUnitEntries, sourceUnit, 1, _callback);

                            // Healing runs after the follow-up effects and before the container is
                            // restored.
                            sourceUnit.unitLinker.HealAllStatus();

                            sourceUnit.unitLinker.animalHandler.SetContainer(tempContainer);
                        }
                    }
                    break;
                case OnceEffectToUnitType.AddForceToCenter:
                    MoveBehaviorHandler moveBehaviorHandler = _unit.unitLinker.moveBehaviorHandler;
                    // A unit with no move handler skips the force, and the remaining entries still
                    // run.
                    if (moveBehaviorHandler == null)
                    {
                        break;
                    }

                    // TriggerPos is read with .Value and no null check, unlike FaceToTriggerPos
                    // and SetToTriggerPos.
                    moveBehaviorHandler.AddForce(((Vector2)_callback.TriggerPos.Value - _unit.PivotPos).normalized * entry.parameters[0].floatValue * _times);
                    break;
                case OnceEffectToUnitType.SpawnDerivantPet:
                    // The float comparison runs ceil(count × times) spawns, so a count of 1 with
                    // times 1.5 spawns 2.
                    for (int i = 0; i < entry.parameters[0].intValue * _times; i++)
                    {
                        Derivant derivant = UnitControl.I.SpawnNewDerivant(null, entry.parameters[1].Derivant);
                        // No set of used cells is kept here, so the search can end on the same
                        // cell for each pet.
                        List<Vector2Int> findVecs = Map.I.FindPath(_unit.PivotPos, (a) => !Map.I.IsMoveSoftBlock(a, TilemapLayer.Ground), (a) => !Map.I.IsMoveHardBlock(a, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        derivant.unitLinker.SpawnInMainWorld(findVecs != null ? findVecs.LastOrDefault() : _unit.PivotPos);
                        // Each pet is bound to the unit that received the effect.
                        derivant.petBehaviorHandler.SetOwner(_unit);

                        derivant.unitLinker.HealAllStatus();

                        if (entry.parameters[2].gameObject != null)
                        {
                            // The FX position is set from the derivant's view position when the
                            // pooled FX is enabled.
                            ObjectPoolManager.Instance.Get<ManualFX>(entry.parameters[2].gameObject).OnEnable(_ => _.transform.position = derivant.ViewPos);
                        }
                    }
                    break;
                case OnceEffectToUnitType.InvadeSociety:
                    // One society is picked from all those that pass the checker, and only this
                    // unit gets the attack task.
                    List<Society> foundSocieties2 = SocietyControl.GetSocieties(a => a.CheckSociety(entry.parameters[0].societyChecker));
                    if (foundSocieties2.Count > 0)
                    {
                        Society invadeSociety = foundSocieties2.Random(Level.I.levelRandom);
                        _unit.unitLinker.warBehaviorHandler.SetTask(WarTask.WarAttack, invadeSociety);
                    }
                    break;
                case OnceEffectToUnitType.InvadeRangeSociety:
                    // Same as InvadeSociety, but limited to societies on grids within the given
                    // distance.
                    List<Society> foundSocieties1 = Map.I.GetMapGridsWithDistance(_unit.PivotPos, entry.parameters[0].intValue).Select(a => a.society).Distinct().Where(a => a != null && a.CheckSociety(entry.parameters[1].societyChecker)).ToList();
                    if (foundSocieties1.Count > 0)
                    {
                        Society invadeSociety = foundSocieties1.Random(Level.I.levelRandom);
                        _unit.unitLinker.warBehaviorHandler.SetTask(WarTask.WarAttack, invadeSociety);
                    }
                    break;
                case OnceEffectToUnitType.TurnToPresetHuman:
                    if (_unit.World != Config_Level.I.emptyWorld)
                    {
                        UnitBase oldContainer1 = _unit.unitLinker.animalHandler.container;
                        _unit.unitLinker.EnterEmptyWorld();

                        Vector2Int vector2Int = _unit.PivotPos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_unit.PivotPos, (a) => !Map.I.IsMoveSoftBlock(a, TilemapLayer.Ground), (a) => !Map.I.IsMoveHardBlock(a, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vector2Int = findVecs.LastOrDefault();
                        }

                        // The preset human takes the unit's place, and the unit itself stays in
                        // the empty world.
                        UnitBase presetHuman1 = UnitControl.I.GetPresetHuman(entry.parameters[0].PresetHuman);
                        presetHuman1.unitLinker.SpawnInMainWorld(vector2Int);
                        // The nested entries are optional here and run with times 1.
                        if (entry.parameters[1].OnceEffectToUnitEntries != null)
                        {
                            OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, presetHuman1, 1, _callback);
                        }

                        presetHuman1.unitLinker.HealAllStatus();

                        presetHuman1.unitLinker.animalHandler.SetContainer(oldContainer1);
                    }
                    break;
                case OnceEffectToUnitType.Cultivation:
                    if (_unit.unitLinker.humanBehaviorHandler != null)
                    {
                        // Scaled by times, and units without a human behavior handler are skipped.
                        _unit.unitLinker.humanBehaviorHandler.Cultivation(entry.parameters[0].floatValue * _times);
                    }
                    break;
                case OnceEffectToUnitType.ActiveSpiritualRoot:
                    // Raising weights to a power sharpens the pick when the exponent is above 1
                    // and flattens it when it is below 1. With exponent 0, all weights become 1.
                    Config_Feature spiritualRootConfig = ConfigTables.I.featureFlagDict[FeatureFlag.SpiritualRoot].Choose(a => Mathf.Pow(a.weight, entry.parameters[0].floatValue), Level.I.levelRandom);
                    _unit.unitLinker.featureHandler.TryAddFeafure(spiritualRootConfig);
                    break;
                case OnceEffectToUnitType.GetCultivationConstitution:
                    // Uses the plain weights, with no exponent as in ActiveSpiritualRoot.
                    Config_Feature cultivationConstitutionConfig = ConfigTables.I.featureFlagDict[FeatureFlag.CultivationConstitution].Choose(a => a.weight, Level.I.levelRandom);
                    _unit.unitLinker.featureHandler.TryAddFeafure(cultivationConstitutionConfig);
                    break;
                case OnceEffectToUnitType.SpawnParticle:
                    GameObject gameObject = entry.parameters[0].gameObject;
                    // Placed at the unit's view position when the pooled FX is enabled.
                    ObjectPoolManager.Instance.Get<ManualFX>(gameObject).OnEnable(a => a.transform.position = _unit.ViewPos);
                    break;
                case OnceEffectToUnitType.DebugLog:
                    // Logs the entry's string as it is.
                    Debug.Log(entry.parameters[0].strValue);
                    break;
            }
        }
        // Runs after every entry, including nested calls on other units, which have already run
        // their own OnEffect.
        _callback.OnEffect(_unit);
    }
    /// <summary>
    /// Applies one-off effects to a map cell: it spreads them to nearby cells or units, spawns
    /// units, disasters, buildings and rituals around the cell, or changes the cell's own values.
    /// Unlike the unit method, it has no BeforeEffect or OnEffect step and no null test on _cell.
    /// Most spawn cases search outward from the cell for a free spot and record the spots used in a
    /// set per entry, so that one batch does not stack on a single cell.
    /// </summary>
    private void OnceEffectToCell(Entries<OnceEffectToCellType> _cellOnceEffectEntries, MapPoint _cell, float _times, OnceEffectCallback _callback)
    {
        foreach (Entry<OnceEffectToCellType> entry in _cellOnceEffectEntries)
        {
            var type = entry.Type;
            switch (type)
            {
                case OnceEffectToCellType.RangeUnitEffect:
                    // Units come from a straight-range search over the selector's worlds and must
                    // then pass the full selector.
                    Map.I.GetStraightRangeUnits(entry.parameters[1].unitSelector.Worlds, _cell.pos, entry.parameters[0].intValue).Where(_unit => _unit.unitLinker.SelectUnit(entry.parameters[1].unitSelector)).ForEach(_unit =>
                    {
                        OnceEffectToUnit(entry.parameters[2].OnceEffectToUnitEntries, _unit, _times, _callback);
                    });
                    break;
                case OnceEffectToCellType.RangeCellEffect:
                    // The lambda reuses the name _cell for each neighbor, and nested range entries
                    // can spread further out from each one.
                    Map.I.GetMapPointsWithDistance(_cell.pos, entry.parameters[0].intValue).Where(a => a.SelectCell(entry.parameters[1].cellSelector)).ForEach(_cell =>
                    {
                        OnceEffectToCell(entry.parameters[2].OnceEffectToCellEntries, _cell, _times, _callback);
                    });
                    break;
                case OnceEffectToCellType.RangeRandomCellEffect:
                    // The cells that pass the selector are shuffled with levelRandom and the first
                    // intValue of them are taken, so fewer matching cells means fewer cells
                    // affected.
                    Map.I.GetMapPointsWithDistance(_cell.pos, entry.parameters[0].intValue).Where(a => a.SelectCell(entry.parameters[2].cellSelector)).GetNewShuffleList(Level.I.levelRandom).Take(entry.parameters[1].intValue).ForEach(_cell =>
                    {
                        OnceEffectToCell(entry.parameters[3].OnceEffectToCellEntries, _cell, _times, _callback);
                    });
                    break;
                case OnceEffectToCellType.SpawnHuman:
                    // A float count, so the loop below spawns ceil(count × times) humans. For
                    // example, 3 with times 0.5 spawns 2.
                    var spawnHuman_totalCount = entry.parameters[0].intValue * _times;
                    List<Human> spawnedHumans = new List<Human>();
                    HashSet<Vector2Int> spawnHuman_posHash = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnHuman_totalCount; i++)
                    {
                        Human newHuman = UnitControl.I.SpawnNewHuman();
                        spawnedHumans.Add(newHuman);
                        Vector2Int vec = _cell.pos;
                        // Each spawn looks for a free ground cell that has not been used in this
                        // batch, so spawned units don't stack. When the search fails, units fall
                        // back to the center cell.
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !spawnHuman_posHash.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vec = findVecs.Last();
                        }

                        // The chosen cell is recorded even when the search failed, so a fallback
                        // to the center cell is remembered as well.
                        spawnHuman_posHash.Add(vec);
                        newHuman.unitLinker.SpawnInMainWorld(vec);
                        // The order for each human is: placement, OnSpawn, the busy lock with its
                        // delayed unlock, the nested entries with times 1, AfterSpawn, and then
                        // HealAllStatus.
                        _callback.OnSpawn(newHuman);
                        // New humans are kept busy briefly and a delayed action unlocks them. This
                        // stops them from wandering off right after spawning.
                        newHuman.unitLinker.moveBehaviorHandler.busyCounter++;
                        InvokeActionControl.I.Invoke(
                            2, InvokeAction.CreateUnlockBusyKeyAction(newHuman)
                            );

                        if (entry.parameters[1].OnceEffectToUnitEntries != null)
                        {
                            OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, newHuman, 1, _callback);
                        }

                        _callback.AfterSpawn(newHuman);

                        newHuman.unitLinker.HealAllStatus();

                    }
                    // The whole batch is reported together once, after every human has been
                    // placed.
                    UnitControl.I.OnHumanCoCreated(spawnedHumans);

                    // The guide step is completed even when the count came to zero and no human
                    // spawned.
                    Level.I.CompleteGuide(GuideType.CreateHuman);
                    break;
                case OnceEffectToCellType.SpawnHumanBlackboard:
                    string spawnHumanBbSource = entry.parameters[0].strValue;
                    // The blackboard int is held as a float before scaling, so the count follows
                    // the same round-up rule as SpawnHuman.
                    float modifiableValue = ((IBlackboard)_callback).GetModifiableValue_Int(spawnHumanBbSource);
                    float spawnHumanBbSourceCount = modifiableValue * _times;
                    List<Human> spawnedHumans1 = new List<Human>();
                    HashSet<Vector2Int> spawnHumanBb_posHash = new HashSet<Vector2Int>();

                    // Unlike SpawnHuman, this variant runs no nested unit entries.
                    for (int i = 0; i < spawnHumanBbSourceCount; i++)
                    {
                        Human newHuman = UnitControl.I.SpawnNewHuman();
                        spawnedHumans1.Add(newHuman);
                        Vector2Int vec = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !spawnHumanBb_posHash.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vec = findVecs.Last();
                        }

                        spawnHumanBb_posHash.Add(vec);
                        newHuman.unitLinker.SpawnInMainWorld(vec);
                        _callback.OnSpawn(newHuman);
                        newHuman.unitLinker.moveBehaviorHandler.busyCounter++;
                        InvokeActionControl.I.Invoke(
                            2, InvokeAction.CreateUnlockBusyKeyAction(newHuman)
                            );

                        _callback.AfterSpawn(newHuman);

                        newHuman.unitLinker.HealAllStatus();

                    }
                    UnitControl.I.OnHumanCoCreated(spawnedHumans1);

                    Level.I.CompleteGuide(GuideType.CreateHuman);
                    break;
                case OnceEffectToCellType.SpawnRandomBeast:
                    var spawnBeast_totalCount = entry.parameters[0].intValue * _times;
                    HashSet<Vector2Int> spawnBeast_posHash = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnBeast_totalCount; i++)
                    {
                        // Reset for each beast, so every spawn rolls the modifiers again.
                        Config_Beast spawnBeast = null;
                        // The first modifier that passes its own roll wins, so the order of the
                        // dictionary matters. When none pass, a random beast that allows random
                        // spawning is picked.
                        foreach (var beastProb in AbilityLinker.beastSpawnProbDict)
                        {
                            if (Level.I.levelRandom.Random(beastProb.Value))
                            {
                                spawnBeast = beastProb.Key;
                                break;
                            }
                        }

                        if (spawnBeast == null)
                        {
                            spawnBeast = ConfigTables.I.beasts.Where(a => a.isRandomSpawn).Random(Level.I.levelRandom);
                        }

                        Beast newBeast = UnitControl.I.SpawnNewBeast(spawnBeast);
                        Vector2Int vec = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !spawnBeast_posHash.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vec = findVecs.Last();
                        }

                        spawnBeast_posHash.Add(vec);
                        // Each beast gets OnSpawn and AfterSpawn back to back, with no busy lock
                        // as there is for humans.
                        newBeast.unitLinker.SpawnInMainWorld(vec);
                        _callback.OnSpawn(newBeast);
                        _callback.AfterSpawn(newBeast);

                        newBeast.unitLinker.HealAllStatus();
                    }
                    break;
                case OnceEffectToCellType.SpawnRandomBeastBlackboard:
                    string spawnBeastBbSource = entry.parameters[0].strValue;
                    float modifiableValue1 = ((IBlackboard)_callback).GetModifiableValue_Int(spawnBeastBbSource);
                    float spawnBeastBbCount = modifiableValue1 * _times;
                    HashSet<Vector2Int> spawnBeastBb_posHash = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnBeastBbCount; i++)
                    {
                        Config_Beast spawnBeast = null;
                        foreach (var beastProb in AbilityLinker.beastSpawnProbDict)
                        {
                            if (Level.I.levelRandom.Random(beastProb.Value))
                            {
                                spawnBeast = beastProb.Key;
                                break;
                            }
                        }

                        if (spawnBeast == null)
                        {
                            spawnBeast = ConfigTables.I.beasts.Where(a => a.isRandomSpawn).Random(Level.I.levelRandom);
                        }

                        Beast newBeast = UnitControl.I.SpawnNewBeast(spawnBeast);
                        Vector2Int vec = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !spawnBeastBb_posHash.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vec = findVecs.Last();
                        }

                        spawnBeastBb_posHash.Add(vec);
                        newBeast.unitLinker.SpawnInMainWorld(vec);
                        _callback.OnSpawn(newBeast);
                        _callback.AfterSpawn(newBeast);
                        newBeast.unitLinker.HealAllStatus();
                    }
                    break;
                case OnceEffectToCellType.SpawnSpecifyBeasts:
                    // Uses the same count rule as SpawnHuman.
                    var spawnSpecifyBeast_totalCount = entry.parameters[0].intValue * _times;
                    Config_Beast specifyBeast = entry.parameters[1].Beast;
                    HashSet<Vector2Int> posHash = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnSpecifyBeast_totalCount; i++)
                    {
                        Beast specifyNewBeast = UnitControl.I.SpawnNewBeast(specifyBeast);
                        Vector2Int vec = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !posHash.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vec = findVecs.Last();
                        }

                        posHash.Add(vec);
                        specifyNewBeast.unitLinker.SpawnInMainWorld(vec);
                        _callback.OnSpawn(specifyNewBeast);
                        _callback.AfterSpawn(specifyNewBeast);
                        specifyNewBeast.unitLinker.HealAllStatus();
                    }
                    break;
                case OnceEffectToCellType.SpawnSpecifyBeastsBlackboard:
                    string specifyBeastBbSource = entry.parameters[0].strValue;
                    float modifiableValue2 = ((IBlackboard)_callback).GetModifiableValue_Int(specifyBeastBbSource);
                    float specifyBeastBb_totalCount = modifiableValue2 * _times;
                    // The beast config comes from slot 1, as in the variant without a blackboard.
                    Config_Beast specifyBeast1 = entry.parameters[1].Beast;
                    HashSet<Vector2Int> specifyBeastBb_posHash = new HashSet<Vector2Int>();

                    for (int i = 0; i < specifyBeastBb_totalCount; i++)
                    {
                        Beast specifyNewBeast = UnitControl.I.SpawnNewBeast(specifyBeast1);
                        Vector2Int vec = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !specifyBeastBb_posHash.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vec = findVecs.Last();
                        }

                        specifyBeastBb_posHash.Add(vec);
                        specifyNewBeast.unitLinker.SpawnInMainWorld(vec);
                        _callback.OnSpawn(specifyNewBeast);
                        _callback.AfterSpawn(specifyNewBeast);
                        specifyNewBeast.unitLinker.HealAllStatus();
                    }
                    break;
                case OnceEffectToCellType.SpawnSpecifyDerivant:
                    var spawnSpecifyDerivant_totalCount = entry.parameters[0].intValue * _times;
                    Config_Derivant spawnSpecifyDerivantConfig = entry.parameters[1].Derivant;
                    // The prefab is optional, and when it is set, one FX plays at each derivant's
                    // tile.
                    GameObject spawnSpecifyDerivantPrefab = entry.parameters[2].gameObject;
                    HashSet<Vector2Int> spawnSpecifyDerivant_posHash = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnSpecifyDerivant_totalCount; i++)
                    {
                        Derivant newDerivant = UnitControl.I.SpawnNewDerivant(null, spawnSpecifyDerivantConfig);
                        Vector2Int spawnDerivant_pos = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !spawnSpecifyDerivant_posHash.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            spawnDerivant_pos = findVecs.Last();
                        }

                        spawnSpecifyDerivant_posHash.Add(spawnDerivant_pos);
                        newDerivant.unitLinker.SpawnInMainWorld(spawnDerivant_pos);
                        // The FX position is built from the tile's x and y with 0 as the middle
                        // coordinate, and its size is set to 1.
                        if (spawnSpecifyDerivantPrefab != null)
                        {
                            ObjectPoolManager.Instance.Get<ManualFX>(spawnSpecifyDerivantPrefab).OnEnable(a =>
                            {
                                a.transform.position = new Vector3(spawnDerivant_pos.x, 0, spawnDerivant_pos.y);
                                a.SetSize(1);
                            });
                        }

                        _callback.OnSpawn(newDerivant);
                        _callback.AfterSpawn(newDerivant);
                        newDerivant.unitLinker.HealAllStatus();
                    }
                    break;
                case OnceEffectToCellType.DeadUnitsEffect:
                    // The candidates are the humans listed for the dead world.
                    List<Human> foundHumans = UnitControl.I.worldHumans[Config_Level.I.deadWorld];
                    string diedLevelSource = entry.parameters[0].strValue;
                    // The blackboard int is the time window that is compared against the hours
                    // since each human entered that world.
                    int diedLevel = ((IBlackboard)_callback).GetModifiableValue_Int(diedLevelSource);
                    List<Human> foundHumans1 = new List<Human>();

                    for (int i = 0; i < foundHumans.Count; i++)
                    {
                        Human tempHuman = foundHumans[i];
                        // This keeps the dead humans who died within the time window set by the
                        // blackboard value, who died from one of the flagged damage sources and
                        // who pass the checker.
                        if (Level.I.hourTime - tempHuman.unitHandler.enterWorldHourTime <= diedLevel && entry.parameters[1].DamageSourceType.HasFlag(tempHuman.unitHandler.damageSourceType) && tempHuman.unitLinker.CheckUnit(entry.parameters[2].unitChecker))
                        {
                            foundHumans1.Add(tempHuman);
                        }
                    }

                    HashSet<Vector2Int> spawnDeadUnit_posHash = new HashSet<Vector2Int>();

                    // Each kept human is moved to a free cell near this one, and the set of used
                    // cells keeps two of them off the same cell.
                    for (int i = 0; i < foundHumans1.Count; i++)
                    {
                        var findHuman = foundHumans1[i];
                        Vector2Int vec = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !spawnDeadUnit_posHash.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            vec = findVecs.Last();
                        }
                        spawnDeadUnit_posHash.Add(vec);
                        // SetDetailPos only moves the human; this case makes no SpawnInMainWorld
                        // call.
                        findHuman.unitLinker.SetDetailPos(vec);

                        // The nested entries are optional and run with times 1 on each moved
                        // human.
                        if (entry.parameters[3].OnceEffectToUnitEntries != null)
                        {
                            OnceEffectToUnit(entry.parameters[3].OnceEffectToUnitEntries, findHuman, 1, _callback);
                        }
                    }
                    break;
                case OnceEffectToCellType.TransportHuman:
                    string transportSource = entry.parameters[0].strValue;
                    float modifiableValue3 = ((IBlackboard)_callback).GetModifiableValue_Int(transportSource);
                    float transportCount = modifiableValue3 * _times;
                    // One ship is spawned per entry, whatever the count.
                    Ship transportShip = UnitControl.I.SpawnTransportShip(_cell.pos);
                    for (int i = 0; i < transportCount; i++)
                    {
                        Human transportedHuman = UnitControl.I.SpawnNewHuman();
                        // Humans appear at the ship's idle position and are added to its itinerary
                        // in spawn order.
                        transportedHuman.unitLinker.SpawnInMainWorld(transportShip.idlePos);
                        // Each new family receives the level's initial resources.
                        transportedHuman.Family.GetResources(Config_Level.I.initalHumanInitalResources);
                        transportShip.AddToItinerary(transportedHuman);
                        if (entry.parameters[1].OnceEffectToUnitEntries != null)
                        {
                            OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, transportedHuman, 1, _callback);
                        }

                        transportedHuman.unitLinker.HealAllStatus();

                        // The grid at the cell is looked up for each human, and its society, if
                        // there is one, takes in the family.
                        var findMapGrid = Map.I.GetMapGridWithPos(_cell.pos);
                        if (findMapGrid != null && findMapGrid.society != null)
                        {
                            findMapGrid.society.AddFamily(transportedHuman.Family);
                        }
                    }
                    break;
                case OnceEffectToCellType.TurnUnitsToDerivant:
                    var collection = entry.parameters[0].unitCollection;
                    Config_Derivant derivantConfig = entry.parameters[1].Derivant;
                    HashSet<Vector2Int> posHash1 = new HashSet<Vector2Int>();

                    // CollectionAction_AllUnit gets null as its second argument here, where
                    // CreateNewSociety passes the callback.
                    collection.CollectionAction_AllUnit(
                        _unit =>
                        {
                            UnitBase oldContainer = _unit.unitLinker.animalHandler.container;
                            _unit.unitLinker.EnterEmptyWorld();

                            Derivant spawnDerivant = UnitControl.I.SpawnNewDerivant(_unit, derivantConfig);
                            Vector2Int vec = _cell.pos;
                            List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (a) => !Map.I.IsMoveSoftBlock(a, TilemapLayer.Ground) && !posHash1.Contains(a), (a) => !Map.I.IsMoveHardBlock(a, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                            if (findVecs != null)
                            {
                                vec = findVecs.Last();
                            }

                            posHash1.Add(vec);
                            spawnDerivant.unitLinker.SpawnInMainWorld(vec);
                            _callback.OnSpawn(spawnDerivant);
                            _callback.AfterSpawn(spawnDerivant);
                            spawnDerivant.unitLinker.HealAllStatus();

                            // The old container is put back, so the derivant takes the place of
                            // the unit it replaced.
                            spawnDerivant.unitLinker.animalHandler.SetContainer(oldContainer);
                        },
                        null);

                    break;
                case OnceEffectToCellType.SpawnSpecifyDerivantBlackboard:
                    string diedLevelSource1 = entry.parameters[0].strValue;
                    float modifiableValue4 = ((IBlackboard)_callback).GetModifiableValue_Int(diedLevelSource1);
                    // The count follows the round-up rule: the blackboard value times _times,
                    // compared as a float.
                    var spawnSpecifyDerivant_totalCount1 = modifiableValue4 * _times;
                    Config_Derivant spawnSpecifyDerivantConfig1 = entry.parameters[1].Derivant;
                    HashSet<Vector2Int> spawnSpecifyDerivant_posHash1 = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnSpecifyDerivant_totalCount1; i++)
                    {
                        Derivant newDerivant = UnitControl.I.SpawnNewDerivant(null, spawnSpecifyDerivantConfig1);
                        Vector2Int spawnDerivant_pos = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (_pos) => !Map.I.IsMoveSoftBlock(_pos, TilemapLayer.Ground) && !spawnSpecifyDerivant_posHash1.Contains(_pos), (_pos) => !Map.I.IsMoveHardBlock(_pos, TilemapLayer.Ground), Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            spawnDerivant_pos = findVecs.Last();
                        }

                        spawnSpecifyDerivant_posHash1.Add(spawnDerivant_pos);
                        newDerivant.unitLinker.SpawnInMainWorld(spawnDerivant_pos);
                        _callback.OnSpawn(newDerivant);
                        _callback.AfterSpawn(newDerivant);
                        newDerivant.unitLinker.HealAllStatus();
                    }
                    break;
                case OnceEffectToCellType.SpawnNaturalDisaster:
                    // Uses the same count rule as above, and the disasters spread out from the
                    // cell avoiding only each other.
                    var spawnNaturalDisaster_totalCount = entry.parameters[0].intValue * _times;
                    HashSet<Vector2Int> spawnNaturalDisaster_posHash = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnNaturalDisaster_totalCount; i++)
                    {
                        Vector2Int tilePos = _cell.pos;
                        // Disasters only avoid each other. The path has no blocking test, so they
                        // can land on any terrain.
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (a) => !spawnNaturalDisaster_posHash.Contains(a), null, Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            tilePos = findVecs.Last();
                        }

                        // The range modifier and the callback are both handed to the spawned
                        // disaster.
                        NaturalDisasterControl.I.SpawnNaturalDisaster(entry.parameters[1].NaturalDisaster, tilePos, _callback.GetRangeModifier(), _callback);
                    }
                    break;
                case OnceEffectToCellType.ProbSpawnNaturalDisaster:
                    // There is one roll for the whole entry: on success the full blackboard count
                    // spawns, and on failure none does.
                    var spawnProbNaturalDisasterProb = entry.parameters[0].prob.GetProb(_callback);
                    if (Level.I.levelRandom.Random(spawnProbNaturalDisasterProb))
                    {
                        string diedLevelSource2 = entry.parameters[1].strValue;
                        float modifiableValue5 = ((IBlackboard)_callback).GetModifiableValue_Int(diedLevelSource2);
                        var spawnProbNaturalDisaster_totalCount = modifiableValue5 * _times;
                        HashSet<Vector2Int> probSpawnNaturalDisaster_posHash = new HashSet<Vector2Int>();

                        for (int i = 0; i < spawnProbNaturalDisaster_totalCount; i++)
                        {
                            Vector2Int tilePos = _cell.pos;
                            List<Vector2Int> findVecs = Map.I.FindPath(tilePos, (a) => !probSpawnNaturalDisaster_posHash.Contains(a), null, Map.FOUR_DIRS, Vector2Int.one, 100);
                            if (findVecs != null)
                            {
                                tilePos = findVecs.Last();
                            }

                            NaturalDisasterControl.I.SpawnNaturalDisaster(entry.parameters[2].NaturalDisaster, tilePos, _callback.GetRangeModifier(), _callback);
                        }
                    }
                    break;
                case OnceEffectToCellType.SpawnNaturalDisasterWithDurationRatio:
                    // Same as SpawnNaturalDisaster, except for the duration set after each spawn.
                    var spawnNaturalDisaster_totalCount1 = entry.parameters[0].intValue * _times;
                    HashSet<Vector2Int> spawnNaturalDisaster_posHash1 = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnNaturalDisaster_totalCount1; i++)
                    {
                        Vector2Int tilePos = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (a) => !spawnNaturalDisaster_posHash1.Contains(a), null, Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            tilePos = findVecs.Last();
                        }

                        NaturalDisaster naturalDisaster = NaturalDisasterControl.I.SpawnNaturalDisaster(entry.parameters[1].NaturalDisaster, tilePos, _callback.GetRangeModifier(), _callback);
                        // This sets how far the duration has run, based on the callback's ratio.
                        naturalDisaster.durationTicker.currentValue = _callback.GetDurationRatio() * naturalDisaster.Duration;
                    }
                    break;
                case OnceEffectToCellType.SpawnNaturalDisasterBlackboard:
                    // The count comes from the blackboard instead of the entry.
                    string spawnNaturalDisasterBlackboard_totalCountSource = entry.parameters[0].strValue;
                    float modifiableValue6 = ((IBlackboard)_callback).GetModifiableValue_Int(spawnNaturalDisasterBlackboard_totalCountSource);
                    var spawnNaturalDisasterBlackboard_totalCountValue = modifiableValue6 * _times;
                    HashSet<Vector2Int> spawnNaturalDisasterBlackboard_posHash = new HashSet<Vector2Int>();

                    for (int i = 0; i < spawnNaturalDisasterBlackboard_totalCountValue; i++)
                    {
                        Vector2Int tilePos = _cell.pos;
                        List<Vector2Int> findVecs = Map.I.FindPath(_cell.pos, (a) => !spawnNaturalDisasterBlackboard_posHash.Contains(a), null, Map.FOUR_DIRS, Vector2Int.one, 100);
                        if (findVecs != null)
                        {
                            tilePos = findVecs.Last();
                        }

                        NaturalDisasterControl.I.SpawnNaturalDisaster(entry.parameters[1].NaturalDisaster, tilePos, _callback.GetRangeModifier(), _callback);
                    }
                    break;
                case OnceEffectToCellType.ModifyAltitude:
                    // These cell changes are scaled by 144, and OnCellChange is called after each
                    // one so that dependent state is updated.
                    _cell.ModifyAltitude(entry.parameters[0].floatValue * _times * 144f);
                    _cell.OnCellChange();
                    break;
                case OnceEffectToCellType.ModifyTemperature:
                    _cell.ModifyTemperature(entry.parameters[0].floatValue * _times * 144f);
                    _cell.OnCellChange();
                    break;
                case OnceEffectToCellType.ModifyFertility:
                    _cell.ModifyFertility(entry.parameters[0].floatValue * _times * 144f);
                    _cell.OnCellChange();
                    break;
                case OnceEffectToCellType.GrowResourceNodes:
                    // A single growth step with the entry's modifier, with false passed as the
                    // fourth argument.
                    Map.I.GrowResourceNode(_cell, 1, entry.parameters[0].valueModifier, false, _callback);
                    break;
                case OnceEffectToCellType.BuildBuilding:
                    // The entry gives the building's center, which CenterToPivot turns into the
                    // pivot that CanBuild and the spawn use.
                    Vector2Int spawnBuildingPivot = entry.parameters[0].Building.CenterToPivot(_cell.pos);
                    // Buildings are placed only when the footprint can be built. They are then
                    // finished at once with their full build time.
                    if (Map.I.CanBuild(Config_Level.I.mainWorld, spawnBuildingPivot, entry.parameters[0].Building))
                    {
                        Building newBuilding = UnitControl.I.SpawnNewBuilding(spawnBuildingPivot, entry.parameters[0].Building);
                        newBuilding.Build(newBuilding.config.buildTimeCost);
                        _callback.OnSpawn(newBuilding);
                        _callback.AfterSpawn(newBuilding);
                    }

                    break;
                case OnceEffectToCellType.SpawnRitual:
                    Vector2Int spawnRitualPivot = entry.parameters[0].Ritual.CenterToPivot(_cell.pos);
                    // Rituals are spawned without the CanBuild test that is used for buildings.
                    Ritual ritual = UnitControl.I.SpawnNewRitual(spawnRitualPivot, entry.parameters[0].Ritual);
                    _callback.OnSpawn(ritual);
                    _callback.AfterSpawn(ritual);
                    break;
                case OnceEffectToCellType.SpawnFX:
                    GameObject gameObject = entry.parameters[0].gameObject;
                    // With no prefab, nothing happens.
                    if (gameObject != null)
                    {
                        ObjectPoolManager.Instance.Get<ManualFX>(gameObject).OnEnable(a =>
                        {
                            a.transform.position = new Vector3(_cell.pos.x, 0, _cell.pos.y);
                            a.SetSize(1);
                        });
                    }

                    break;
            }
        }
    }
    /// <summary>
    /// Applies one-off effects to a society: mood and intimacy changes with other selected
    /// societies, resources, faith points, tech progress, trade, war tasks and one-off unit effects
    /// on its humans. Times is already an int here, so amounts are plain products, and _society is
    /// not tested for null.
    /// </summary>
    private void OnceEffectToSociety(Entries<OnceEffectToSocietyType> _societyOnceEffectEntries, Society _society, int _times, OnceEffectCallback _callback)
    {
        foreach (Entry<OnceEffectToSocietyType> entry in _societyOnceEffectEntries)
        {
            var type = entry.Type;
            switch (type)
            {
                case OnceEffectToSocietyType.MoodFromModify:
                    // Each other selected society changes its mood toward this one, and the
                    // society itself is left out.
                    foreach (Society eachSociety in SocietyControl.GetSocieties(a => a.SelectSociety(entry.parameters[0].societySelector) && a != _society))
                    {
                        eachSociety.ModifyMood(_society, entry.parameters[1].intValue * _times);
                    }
                    break;
                case OnceEffectToSocietyType.GetResources:
                    // intValue × times, with no rounding since both values are ints.
                    _society.GetResources(new List<SerializableKeyValue<Config_Resource, int>>()
                    {
                    new SerializableKeyValue<Config_Resource, int>(entry.parameters[1].Resource, entry.parameters[0].intValue * _times)
                    });
                    break;
                case OnceEffectToSocietyType.AddFaithPoint:
                    if (_society.currentFaith != null && _society.currentFaith.IsOlympion)
                    {
                        // Only a society whose current faith is olympion gains points, and the
                        // optional position arguments are left at their defaults.
                        Level.I.ModifyFaithPoint(_society.currentFaith, entry.parameters[0].intValue * _times, logName: _callback.MainEffector.GetLogName());
                    }
                    break;
                case OnceEffectToSocietyType.AddTechNodeResearchTime:
                    // Float progress, scaled by times.
                    _society.AddTechProgress(entry.parameters[0].floatValue * _times);
                    break;
                case OnceEffectToSocietyType.IntimacyToModify:
                    foreach (Society society in SocietyControl.GetSocieties(a => a.SelectSociety(entry.parameters[0].societySelector) && a != _society))
                    {
                        // This society's intimacy toward each other selected society changes.
                        _society.ModifyIntimacy(society, entry.parameters[1].intValue * _times);
                    }
                    break;
                case OnceEffectToSocietyType.MoodToModify:
                    foreach (Society eachSociety in SocietyControl.GetSocieties(a => a.SelectSociety(entry.parameters[0].societySelector) && a != _society))
                    {
                        // The direction is the opposite of MoodFromModify: this society's mood
                        // toward the others changes.
                        _society.ModifyMood(eachSociety, entry.parameters[1].intValue * _times);
                    }
                    break;
                case OnceEffectToSocietyType.TryTrade:
                    Config_Recipe recipe = entry.parameters[1].Recipe;
                    // The loop count is intValue and times is not used, so this case does not
                    // scale with times.
                    for (int i = 0; i < entry.parameters[0].intValue; ++i)
                    {
                        // Each attempt checks again, so trades stop going through once resources
                        // run out or the recipe is no longer worth it, although the loop still
                        // runs to the end.
                        if (recipe.GetCostEffectiveness(_society) > 0 && _society.CheckResources(recipe.materials))
                        {
                            _society.CostResources(recipe.materials);
                            _society.GetResources(recipe.results);
                        }
                    }
                    break;
                case OnceEffectToSocietyType.Invade:
                    {
                        // The target must have a different faith. Societies with no faith count as
                        // different from a society that has one.
                        List<Society> foundSocieties = SocietyControl.GetSocieties(a => a.currentFaith != _society.currentFaith);
                        if (foundSocieties.Count > 0)
                        {
                            Society invadeSociety = foundSocieties.Random(Level.I.levelRandom);
                            // Every soldier of this society gets the same target.
                            foreach (var human in _society.GetSoilders())
                            {
                                human.unitLinker.warBehaviorHandler.SetTask(WarTask.WarAttack, invadeSociety);
                            }
                        }
                    }
                    break;
                case OnceEffectToSocietyType.BeInvade:
                    // The soldiers of every other selected society are sent to attack this one.
                    List<Society> invadeSocieties = SocietyControl.GetSocieties(a => a.SelectSociety(entry.parameters[0].societySelector) && a != _society);
                    foreach (var eachSociety in invadeSocieties)
                    {
                        foreach (var human in eachSociety.GetSoilders())
                        {
                            human.unitLinker.warBehaviorHandler.SetTask(WarTask.WarAttack, _society);
                        }
                    }
                    break;
                case OnceEffectToSocietyType.AllUnitEffect:
                    // Each human that passes the checker gets the nested entries with times 1, not
                    // with the society's times.
                    foreach (Human human in _society.humans)
                    {
                        if (human.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                        {
                            OnceEffectToUnit(entry.parameters[1].OnceEffectToUnitEntries, human, 1, _callback);
                        }
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Applies one-off world effects: god ability cooldowns and upgrades, god power, the revive
    /// ratio, gatherings, disaster outbreaks around guarded grids, new societies and migrations.
    /// Times arrives as an int, already floored by TriggerEffect and multiplied by the global
    /// count.
    /// </summary>
    private void OnceEffectToGlobal(Entries<OnceEffectToGlobalType> _globalOnceEffectEntries, int _times, OnceEffectCallback _callback)
    {
        foreach (Entry<OnceEffectToGlobalType> entry in _globalOnceEffectEntries)
        {
            var type = entry.Type;
            switch (type)
            {
                case OnceEffectToGlobalType.GodAbilityCoolDown:
                    // Every current ability of the entry's god is cooled down.
                    PlayerControl.I.currentGodAbilities.Where(a => a.config.god == entry.parameters[0].God).ForEach(a => a.CoolDown());
                    break;
                case OnceEffectToGlobalType.SpecifyGodAbilityCoolDown:
                    // Matches on the ability config, so every current ability with that config is
                    // cooled down.
                    PlayerControl.I.currentGodAbilities.Where(a => a.config == entry.parameters[0].GodAbility).ForEach(a => a.CoolDown());
                    break;
                case OnceEffectToGlobalType.HoldGathering:
                    // Times does not scale this case; one gathering is held per entry.
                    Level.I.HoldGathering(entry.parameters[0].Building);
                    break;
                case OnceEffectToGlobalType.ExtraReviveModify:
                    // The ratio is added to, not set, and ExtraReviveReset below clears it to 0.
                    AbilityLinker.humanExtraReviveRatio += _times * entry.parameters[0].floatValue;
                    break;
                case OnceEffectToGlobalType.ExtraReviveReset:
                    AbilityLinker.humanExtraReviveRatio = 0;
                    break;
                case OnceEffectToGlobalType.GodPowerModify:
                    // A scaled god power change for the entry's god.
                    PlayerControl.I.GodPowerModify(entry.parameters[0].God, _times * entry.parameters[1].floatValue);
                    break;
                case OnceEffectToGlobalType.RandomCoolDownAbility:
                    // The candidates are abilities whose main ability is not cooling down, and
                    // Count() and Random both walk the filter.
                    var unCoolDownAbilities = PlayerControl.I.abilityFactionsDict.Values.Where(a => !a.mainAbility.isCoolDown);
                    if (unCoolDownAbilities.Count() > 0)
                    {
                        unCoolDownAbilities.Random(Level.I.levelRandom).mainAbility.CoolDown();
                    }

                    break;
                case OnceEffectToGlobalType.RandomUpgradeAbility:
                    // The candidates are current abilities that are neither at max level nor
                    // active, shuffled with levelRandom.
                    List<GodAbility> canUpgradeAbilities = PlayerControl.I.currentGodAbilities.Where(a => !a.IsMaxLevel && !a.config.IsActive).GetNewShuffleList(Level.I.levelRandom);
                    // The tip starts from localized text, and each upgraded ability's name is
                    // added on its own line.
                    string tipContent = Config_LocalizedText.I.uiGodAbilityUpgradeTip.Text.Text;
                    // Upgrades are capped by the number of abilities that can be upgraded. The HUD
                    // is paused until the popup closes, even when no ability was upgraded.
                    for (int i = 0; i < Mathf.Min(canUpgradeAbilities.Count(), _times * entry.parameters[0].intValue); ++i)
                    {
                        PlayerControl.I.UpgradeGodAbility(canUpgradeAbilities[i]);
                        tipContent += "\n" + canUpgradeAbilities[i].config.DisplayName;
                    }
                    // The key passed to Pause is the same key that OnClose passes to Resume.
                    UIManager.Instance.GetView<UI_LevelHud>().Pause("UpgradeAbility");
                    // The upgrades have already been applied before the popup shows, so confirming
                    // only closes it.
                    UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
                    {
                        Content = tipContent,
                        OnConfirm = () =>
                        {
                            UIManager.Instance.UnstackView<UI_Popup>(true);
                        },
                        OnClose = () =>
                        {
                            UIManager.Instance.GetView<UI_LevelHud>().Resume("UpgradeAbility");
                        }
                    });
                    break;
                case OnceEffectToGlobalType.AllGodPowerHealRatio:
                    // A scaled ratio that is applied to all god power at once.
                    PlayerControl.I.AllGodPowerRatioModify(_times * entry.parameters[0].floatValue);
                    break;
                case OnceEffectToGlobalType.NaturalDisasterOutbreak:
                    foreach (var grid in SocietyControl.GetSocieties().SelectMany(a => a.guardGrids))
                    {
                        // The chance per grid is times × floatValue, so times 2 with 0.3 gives 0.6
                        // per grid.
                        if (Level.I.levelRandom.Random(_times * entry.parameters[0].floatValue))
                        {
                            Config_NaturalDisaster naturalDisaster = entry.parameters[1].NaturalDisaster;
                            // Each guarded grid rolls on its own. A successful roll spawns one
                            // disaster at a random point around the grid pivot.
                            Vector2Int pos = Vector2Int.RoundToInt(Level.I.levelRandom.NextVector2(grid.PivotPointPos, Config_Level.I.gridSize * Vector2Int.one));
                            // The callback's range modifier and the callback itself go to each
                            // disaster.
                            NaturalDisasterControl.I.SpawnNaturalDisaster(naturalDisaster, pos, _callback.GetRangeModifier(), _callback);
                        }
                    }
                    break;
                case OnceEffectToGlobalType.CreateNewSociety:
                    // Which units are selected is up to the entry's collection, which receives the
                    // callback.
                    UnitCollection unitCollection = entry.parameters[0].unitCollection;
                    var collections = new List<UnitBase>();
                    // Units leave their old societies as they are collected, and their families
                    // are removed from duplicates before the new society is formed.
                    unitCollection.CollectionAction_AllUnit(a =>
                    {
                        collections.Add(a);
                        if (a.Society != null)
                        {
                            a.Society.RemoveFamily(a.Family);
                        }
                    }, _callback);
                    // A family with several collected units appears only once in the new society.
                    SocietyControl.CreateSociety(collections.Select(a => a.Family).Distinct().ToList());
                    break;
                case OnceEffectToGlobalType.Migration:
                    // The migration size is intValue × times of the default occupation, the faith
                    // comes from the callback, and true is passed as the second argument.
                    PaganInvadeControl.I.PaganStart(new List<SerializableKeyValue<Config_Occupation, int>> { new(Config_Level.I.defaultOccupation, entry.parameters[0].intValue * _times) }, true, _callback.GetFaith());
                    break;
            }
        }
    }

    // utility method
    public void ExecuteProbTimesAction(float _prob, float _times, Action<int> _action)
    {
        // Worked example: prob 0.3 and times 5 give tempResult 1.5, so prob is capped at 1 and the
        // action runs once with FloorToInt(1.5 / 1) = 1. With prob 0.1 and times 2, tempResult is
        // 0.2, prob stays 0.2 and times is 1, so the action runs once with a 20% chance.
        float tempResult = _prob * _times;
        // Worked example: prob 0.5 and times 7 give 3.5, so prob becomes 1 and the action receives
        // FloorToInt(3.5) = 3, dropping the half.
        float prob = Mathf.Min(1, tempResult);
        // If _prob or _times is zero, tempResult and prob are both 0, so this divides 0 by 0 and
        // gives NaN. The roll with prob 0 then decides whether the action runs.
        int times = Mathf.FloorToInt(tempResult / prob);

        // This uses rogueRandom, not the levelRandom used everywhere else in this class, so these
        // rolls come from a separate random stream.
        if (Level.I.rogueRandom.Random(prob))
        {
            // A null action is skipped by the null-conditional call, but the roll still happens.
            _action?.Invoke(times);
        }
    }

    // 序列化主类
    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// ProtoMember numbers identify the fields in saved data, so changing or reusing one breaks
        /// reading older saves.
        /// </summary>
        [ProtoMember(1)]
        public AbilityLinker.Data abilityLinker;
        [ProtoMember(2)]
        public int simulateIdCounter;
        /// <summary>
        /// Dictionaries are stored as key-value lists, and each ability's own state goes into its
        /// nested Data.
        /// </summary>
        [ProtoMember(3)]
        public List<SerializableKeyValue<int, SimulateAbility.Data>> simulateAbilitiesDict = new List<SerializableKeyValue<int, SimulateAbility.Data>>();
        /// <summary>
        /// Only IDs are stored for the ordered list, and they are resolved against the dictionary
        /// on load.
        /// </summary>
        [ProtoMember(4)]
        public List<int> simulateAbilities = new List<int>();
        /// <summary>
        /// Each feature is stored by its serialized config key and its holder by unit ID, with 0
        /// for no holder.
        /// </summary>
        [ProtoMember(5)]
        public List<SerializableKeyValue<string, int>> onlyOneFeatureUnitDict = new List<SerializableKeyValue<string, int>>();
    }

    public Data Serialize()
    {
        // Abilities are serialized from the dictionary, and the list only adds the order of their
        // IDs.
        return new Data
        {
            abilityLinker = AbilityLinker.Serialize(),
            simulateIdCounter = simulateIdCounter,
            simulateAbilitiesDict = simulateAbilitiesDict.Select(a => new SerializableKeyValue<int, SimulateAbility.Data>(a.Key, a.Value.Serialize())).ToList(),
            simulateAbilities = simulateAbilities.Select(a => a.id).ToList(),
            onlyOneFeatureUnitDict = onlyOneFeatureUnitDict.Select(a => new SerializableKeyValue<string, int>(ConfigExtend.Serialize(a.Key) , a.Value?.ID ?? 0)).ToList()
        };
    }

    /// <summary>
    /// This is the first pass. It creates empty shells keyed by saved ID so that references can be
    /// resolved before Deserialize fills them in.
    /// </summary>
    public void DeserializeId(Data data)
    {
        // Replaces the dictionary with new empty abilities under the saved IDs, while
        // simulateAbilities still holds the old objects until Deserialize releases them.
        simulateAbilitiesDict = data.simulateAbilitiesDict.ToDictionary(a => a.key , _=> new SimulateAbility());
    }

    public void Deserialize(Data data)
    {
        // The current abilities are released before they are replaced by the loaded list.
        foreach (SimulateAbility simulateAbility in simulateAbilities)
        {
            // When DeserializeId has run, the dictionary already holds the new shells, so only
            // this list still reaches the old objects.
            simulateAbility.Release();
        }

        // The linker data is loaded into the current static AbilityLinker.
        AbilityLinker.Deserialize(data.abilityLinker);
        // Restored from the save rather than recomputed from the loaded IDs.
        simulateIdCounter = data.simulateIdCounter;
        foreach (var kvp in data.simulateAbilitiesDict)
        {
            // This needs DeserializeId to have run on the same data first, or the key lookup
            // throws.
            simulateAbilitiesDict[kvp.key].Deserialize(kvp.value);
        }
        // IDs that are missing from the dictionary become null entries.
        simulateAbilities = data.simulateAbilities.Select(a => IdToSimulateAbility(a)).ToList();
        // Saved unit IDs are looked up through UnitControl, so units must already be loaded.
        onlyOneFeatureUnitDict = data.onlyOneFeatureUnitDict.ToDictionary(a => ConfigExtend.Deserialize<Config_Feature>(a.key), a=> UnitControl.I.IdToUnit(a.value));
    }
}
