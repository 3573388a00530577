/*
 * Turns a list of configured trigger entries into event counters on one unit. The constructor
 * sizes the per-entry arrays and reads each threshold, Init subscribes one filtering handler per
 * entry to the unit's unitLinker, and Release removes those same handlers. Each handler that
 * accepts an event calls OnCount with its entry's index, which adds to that entry's counter and
 * runs effectAction once for each full threshold, subject to the hour wait shared through
 * recordTime. Only the counters persist, through the nested Data class via Serialize and
 * Deserialize. Init must come before Release on the same instance, and Deserialize may come before
 * or after Init, because handlers read currentCounts through the instance when they fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Counts unit events for each configured entry and runs effectAction when an entry's count reaches
/// its threshold, optionally after needHour in-game hours. The arrays requestCounts, currentCounts
/// and callbacks are parallel to entries.entries and use the same index.
/// </summary>
public class UnitTriggerTimingListener
{
    /// <summary>
    /// Threshold per entry, read once from parameters[0] in the constructor. Later changes to the
    /// entry parameters do not change it, and OnCount compares and subtracts against this copy.
    /// </summary>
    public int[] requestCounts;
    /// <summary>
    /// Supplies the entry list that fixes the length of all three per-entry arrays. Each handler
    /// also reads parameters[1] and beyond from its own entry at the moment an event arrives.
    /// </summary>
    public Entries<UnitTriggerTimingType> entries;
    /// <summary>
    /// The unit whose unitLinker every handler subscribes to. It is also passed as the first
    /// argument to effectAction on every firing, whatever the event type.
    /// </summary>
    public UnitBase unit;
    /// <summary>
    /// Hours that must pass after a threshold is first reached before the effect may fire, measured
    /// as a difference of Level.I.hourTime values. At 0 the effect fires as soon as a threshold is
    /// reached.
    /// </summary>
    public float needHour;
    /// <summary>
    /// This one value is shared by all entries, so a wait started by one entry also governs when
    /// the others can fire.
    /// </summary>
    public float recordTime = -1;
    /// <summary>
    /// Receives this listener's unit and the event's other unit, which is null for the many event
    /// types that carry none. A null action is skipped by the null-conditional call, but counts
    /// still drop and recordTime still resets.
    /// </summary>
    public Action<UnitBase, UnitBase> effectAction;
    public Func<string> getDisplayName;

    /// <summary>
    /// Running count per entry. Each firing subtracts the threshold, so between firings the value
    /// is the progress toward the next one, including any surplus carried over.
    /// </summary>
    public int[] currentCounts;
    /// <summary>
    /// Holds the exact delegate instance handed to AddListener for each entry. It is typed as
    /// Delegate so one array can hold the different Action shapes, and UpdateCallback casts it back
    /// to the same shape on both paths.
    /// </summary>
    public Delegate[] callbacks;
    
    /// <summary>
    /// parameters[0].intValue of each entry is read as its threshold, so every entry needs at least
    /// one parameter. Counts start at zero.
    /// </summary>
    public UnitTriggerTimingListener(Entries<UnitTriggerTimingType> _entries, UnitBase _unit, Action<UnitBase, UnitBase> _effectAction, float _needHour = 0, Func<string> _getDisplayName = null) {
        // Only stores references here; no handler is attached to the unit until Init runs.
        entries = _entries;
        unit = _unit;
        effectAction = _effectAction;
        this.needHour = _needHour;
        // All three arrays take their length from entries.entries.Count at this point, so the
        // entry list must not grow after construction or later indexes would have no slot.
        requestCounts = new int[entries.entries.Count];
        for (int i = 0; i < entries.entries.Count; i++) {
            // Example: an entry whose parameters[0].intValue is 3, with needHour 0, fires on every
            // third accepted event.
            requestCounts[i] = entries.entries[i].parameters[0].intValue;
        }
        // Array allocation fills this with zeros, so a new listener starts with no progress until
        // Deserialize replaces the array.
        currentCounts = new int[entries.entries.Count];
        // Filled only by UpdateCallback(true); slots for entry types without a case stay null.
        callbacks = new Delegate[entries.entries.Count];
        getDisplayName = _getDisplayName;
    }
    
    /// <summary>
    /// Subscribes one handler per entry on the unit's linker. Calling it twice without Release in
    /// between would register each entry twice and overwrite the stored delegates.
    /// </summary>
    public void Init()
    {
        // Passing true makes each case build its handler, store it in callbacks and add it to the
        // linker.
        UpdateCallback(true);
    }
    
    /// <summary>
    /// Unsubscribes using the delegates stored by Init. For entries whose type no case handles,
    /// callbacks stays null and nothing is removed.
    /// </summary>
    public void Release()
    {
        // Passing false makes each case remove the handler stored in callbacks at the same index
        // rather than building a new one.
        UpdateCallback(false);   
    }

    /// <summary>
    /// Adds _count to the counter for entry _index and fires effectAction once per full threshold
    /// reached, carrying any surplus forward. Example: threshold 3, count 2, a plunder of 5 gives
    /// 7, which fires twice and leaves 1 when needHour is 0.
    /// </summary>
    void OnCount(UnitBase _trigger, UnitBase _target, int _index, int _count = 1)
    {
        // _count is 1 for most events. EveryPlunder and EveryGetFaithPoint pass the event's amount
        // instead, so their thresholds are in amounts rather than events.
        currentCounts[_index] += _count;
        // The loop lets one large increment fire several times, but it assumes
        // requestCounts[_index] is positive; a threshold of zero or less would never bring the
        // count below it, so with needHour 0 the loop would not end.
        while (currentCounts[_index] >= requestCounts[_index])
        {
            // recordTime uses -1 to mean no wait is under way. The first time any entry reaches
            // its threshold, the current in-game hour is stored and the hour wait starts from
            // there.
            if (recordTime == -1)
            {
                recordTime = Level.I.hourTime;
            }
            // When needHour is above zero, the effect fires only once that many hours have passed
            // since recordTime. Example: recordTime 10, needHour 4 means the first firing comes on
            // a count at hourTime 14 or later. Until then the count stays at or above the
            // threshold and is tested again on the next event for that entry.
            if (needHour == 0 || (recordTime != -1 && Level.I.hourTime - recordTime >= needHour))
            {
                // The threshold is subtracted rather than the counter being cleared, so any
                // surplus counts toward the next firing.
                currentCounts[_index] -= requestCounts[_index];
                // The counter has already dropped when the effect runs, so if effectAction raises
                // an event this listener hears, the nested OnCount sees the reduced count.
                effectAction?.Invoke(_trigger, _target);
                // Resetting recordTime means each further firing in the same loop starts a new
                // wait, so when needHour is above zero at most one effect fires per call.
                recordTime = -1;
            }
            else
            {
                // Breaks out of the loop while the hour wait is still running, because nothing in
                // the loop changes hourTime.
                break;
            }
        }
    }

    /// <summary>
    /// Registers or removes the handler for each entry by type. The delegate type given to
    /// AddListener and RemoveListener must match the payload the linker raises for that event type,
    /// and the same cast is used on both paths. Entries whose type has no case are skipped.
    /// </summary>
    void UpdateCallback(bool _isActive)
    {
        // Loops by index so each handler can be tied to its own counter and its own callbacks
        // slot.
        for (int i = 0; i < entries.entries.Count; i++)
        {
            // The same local index is used to read entries.entries below, so entry and index
            // always refer to the same slot.
            int index = i;
            // Every handler below captures this entry object, so its parameters are read when the
            // event fires rather than being copied now.
            Entry<UnitTriggerTimingType> entry = entries.entries[index];
            // Type chooses both the linker event and the handler's filter. Several types share one
            // event, for example PassHour, SocialBehavior, BeSocialBehavior, GiveBirth, Born and
            // GetNewFeature, and each entry still registers its own handler.
            switch (entry.Type)
            {
                // Counts once per unit in the GiveBirth list, so a birth of two children adds 2,
                // while EveryGiveBirth adds 1 for the same event.
                case UnitTriggerTimingType.EveryBornChild:
                    if (_isActive)
                    {
                        // The capture of index rather than i matters: each lambda must keep its
                        // own slot, and since the delegate is stored in callbacks[index], the same
                        // instance can later be passed to RemoveListener.
                        callbacks[index] = new Action<List<UnitBase>>(a =>
                        {
                            // An empty list adds nothing. Each child becomes the target handed to
                            // effectAction.
                            for (int j = 0; j < a.Count; j++)
                            {
                                // Separate calls per child mean the threshold and the hour wait
                                // are checked again after each child.
                                OnCount(unit, a[j], index);
                            }
                        });
                        unit.unitLinker.AddListener(UnitEventType.GiveBirth, (Action<List<UnitBase>>)callbacks[index]);
                    }
                    else
                    {
                        // Removal uses the delegate stored by Init, so Release must come after
                        // Init on the same listener and with the same entries; a fresh lambda here
                        // would not match the registered one.
                        unit.unitLinker.RemoveListener(UnitEventType.GiveBirth, (Action<List<UnitBase>>)callbacks[index]);
                    }
                    break;
                // Adds 1 on every PassHour event, so a threshold of 24 fires once per 24 such
                // events when needHour is 0.
                case UnitTriggerTimingType.EveryPassHour:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            // No target here, so effectAction receives null as its second argument
                            // for this type.
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.PassHour, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.PassHour, (Action)callbacks[index]);
                    }
                    break;
                // Counts every SocialBehavior event with no filter at all.
                case UnitTriggerTimingType.EverySocialBehavior:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_SocialBehavior, UnitBase)>(a =>
                        {
                            // The other unit in Item2 becomes the target; the behaviour in Item1
                            // is ignored.
                            OnCount(unit, a.Item2, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.SocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.SocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    break;
                // Same event as EverySocialBehavior, but only the behaviour held in parameters[1]
                // is counted.
                case UnitTriggerTimingType.EverySpecifySocialBehavior:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_SocialBehavior, UnitBase)>(a =>
                        {
                            // parameters[1] is the behaviour to match. Any other behaviour is
                            // ignored and not counted.
                            if (entry.parameters[1].SocialBehavior == a.Item1)
                                OnCount(unit, a.Item2, index);
                        });
                        // This adds a further SocialBehavior handler from the same listener, so
                        // one event can advance several entries' counters at once.
                        unit.unitLinker.AddListener(UnitEventType.SocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.SocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    break;
                // Listens on BeSocialBehavior rather than SocialBehavior, with the same behaviour
                // filter from parameters[1] as EverySpecifySocialBehavior.
                case UnitTriggerTimingType.EveryBeSpecifySocialBehavior:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_SocialBehavior, UnitBase)>(a =>
                        {
                            if (entry.parameters[1].SocialBehavior == a.Item1)
                                OnCount(unit, a.Item2, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BeSocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BeSocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    break;
                // Filters on the other unit instead of the behaviour: Item2 must pass the selector
                // in parameters[1] through SelectUnit, and then becomes the target.
                case UnitTriggerTimingType.EveryBeSocialBehavior:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_SocialBehavior, UnitBase)>(a =>
                        {
                            if (a.Item2.SelectUnit(entry.parameters[1].unitSelector))
                                OnCount(unit, a.Item2, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BeSocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BeSocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    break;
                // Listens on BeSocialBehavior. Here parameters[1] holds a selector and
                // parameters[2] a behaviour, whereas the single-filter behaviour cases keep the
                // behaviour in parameters[1].
                case UnitTriggerTimingType.EveryBeSpecifySocialBehaviorToTarget:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_SocialBehavior, UnitBase)>(a =>
                        {
                            // Counts only when the other unit passes the selector in parameters[1]
                            // and the behaviour equals parameters[2].
                            if (a.Item2.SelectUnit(entry.parameters[1].unitSelector) && a.Item1 == entry.parameters[2].SocialBehavior)
                                OnCount(unit, a.Item2, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BeSocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BeSocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    break;
                // Like the case above but on SocialBehavior, and the other unit is tested with
                // CheckUnit on its linker against a checker in parameters[1] instead of a
                // selector.
                case UnitTriggerTimingType.EverySpecifySocialBehaviorToTarget:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_SocialBehavior, UnitBase)>(a =>
                        {
                            // Both tests must hold: the checker first, then the behaviour from
                            // parameters[2].
                            if (a.Item2.unitLinker.CheckUnit(entry.parameters[1].unitChecker) && a.Item1 == entry.parameters[2].SocialBehavior)
                                OnCount(unit, a.Item2, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.SocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.SocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    break;
                // SocialBehavior filtered only by a selector on Item2, the counterpart of
                // EveryBeSocialBehavior on the other event.
                case UnitTriggerTimingType.EverySocialBehaviorWithTarget:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_SocialBehavior, UnitBase)>(a =>
                        {
                            if (a.Item2.SelectUnit(entry.parameters[1].unitSelector))
                                OnCount(unit, a.Item2, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.SocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.SocialBehavior, (Action<(Config_SocialBehavior, UnitBase)>)callbacks[index]);
                    }
                    break;
                // Kill passes a single unit, which must pass the selector in parameters[1] and
                // then becomes the target.
                case UnitTriggerTimingType.EveryKill:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<UnitBase>(_target =>
                        {
                            // A kill that fails the selector adds nothing, so it cannot contribute
                            // to any surplus either.
                            if (_target.SelectUnit(entry.parameters[1].unitSelector))
                                OnCount(unit, _target, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Kill, (Action<UnitBase>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Kill, (Action<UnitBase>)callbacks[index]);
                    }
                    break;
                // Only Item3 of the Hurt tuple is read. The provider and the amount are ignored,
                // so each accepted hit adds 1 whatever its size.
                case UnitTriggerTimingType.EveryHurt:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(IDamageProvider, int, DamageSourceType)>(a =>
                        {
                            // HasFlag treats the configured value as a set of allowed sources, so
                            // a combined mask matches any of its members. Note that HasFlag of
                            // zero is always true.
                            if (entry.parameters[1].DamageSourceType.HasFlag(a.Item3))
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Hurt, (Action<(IDamageProvider, int, DamageSourceType)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Hurt, (Action<(IDamageProvider, int, DamageSourceType)>)callbacks[index]);
                    }
                    break;
                // Uses exact equality on the source type, unlike the HasFlag tests used for damage
                // and effect sources, so the event's value must be exactly the configured one.
                case UnitTriggerTimingType.EveryHeal:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<AttributeModifySourceType>(_attributeModifySourceType =>
                        {
                            if(entry.parameters[1].AttributeModifySourceType == _attributeModifySourceType)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Heal, (Action<AttributeModifySourceType>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Heal, (Action<AttributeModifySourceType>)callbacks[index]);
                    }
                    break;
                // HurtByBuff passes a buff config; only the one in parameters[1] counts, compared
                // with ==.
                case UnitTriggerTimingType.EveryHurtBySpecifyBuff:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_Buff>(_buff =>
                        {
                            if (entry.parameters[1].Buff == _buff)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.HurtByBuff, (Action<Config_Buff>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.HurtByBuff, (Action<Config_Buff>)callbacks[index]);
                    }

                    break;
                // Parameterless event; every Fission adds 1.
                case UnitTriggerTimingType.EveryFission:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Fission, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Fission, (Action)callbacks[index]);
                    }
                    break;
                // Listens on SpawnFromGodAbility, which also feeds EverySpawnFromAnyAbility. This
                // case adds the base-ability filter on top.
                case UnitTriggerTimingType.EverySpawnFromAbility:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_GodAbility>(a =>
                        {
                            // The comparison is on BaseAbility, so every ability that shares the
                            // configured base counts.
                            if(a.BaseAbility == entry.parameters[1].GodAbility.BaseAbility)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.SpawnFromGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.SpawnFromGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    break;
                // Same event as the case above with no filter; the ability argument is ignored.
                case UnitTriggerTimingType.EverySpawnFromAnyAbility:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_GodAbility>(a =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.SpawnFromGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.SpawnFromGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    break;
                // Any SpawnFromNaturalDisaster event counts; the disaster config is ignored.
                case UnitTriggerTimingType.EverySpawnFromAnyNaturalDisaster:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_NaturalDisaster>(a =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.SpawnFromNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.SpawnFromNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    break;
                // Uses AfterSpawnFromGodAbility, a separate event from SpawnFromGodAbility, with
                // no filter.
                case UnitTriggerTimingType.EveryAfterSpawnFromAnyAbility:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_GodAbility>(a =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.AfterSpawnFromGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.AfterSpawnFromGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    break;
                // Eat passes the resource eaten. Its foodType must equal the food type in
                // parameters[1], so any resource of that food type counts.
                case UnitTriggerTimingType.EveryEatFoodType:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_Resource>(a =>
                        {
                            if (a.foodType == entry.parameters[1].FoodType)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Eat, (Action<Config_Resource>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Eat, (Action<Config_Resource>)callbacks[index]);
                    }
                    break;
                // Example with threshold 10 and needHour 0: plunders of 4, 4 and 12 bring the
                // count to 4, 8 and then 20, which fires twice and leaves 0.
                case UnitTriggerTimingType.EveryPlunder:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_Resource, int)>(a =>
                        {
                            // The increment is the plundered amount, not 1. Because of the while
                            // loop in OnCount, one large plunder can fire the effect several
                            // times.
                            OnCount(unit, null, index, a.Item2);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Plunder, (Action<(Config_Resource, int)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Plunder, (Action<(Config_Resource, int)>)callbacks[index]);
                    }
                    break;
                // Each ExitMainWorld event adds 1.
                case UnitTriggerTimingType.EveryExitMainWorld:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.ExitMainWorld, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.ExitMainWorld, (Action)callbacks[index]);
                    }
                    break;
                // Shares PassHour with EveryPassHour but counts only on matching ticks. Example:
                // parameters[1] of 7 matches ticks where hourInDay is anywhere from 7.0 up to just
                // under 8.
                case UnitTriggerTimingType.EveryArriveHour:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            // Counts only on the PassHour tick where the whole hour of the day
                            // equals parameters[1]. Example: with hourInDay 7.6 it floors to 7.
                            if (Mathf.FloorToInt(Level.I.hourInDay) == entry.parameters[1].intValue)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.PassHour, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.PassHour, (Action)callbacks[index]);
                    }
                    break;
                // TroopKill passes a unit, which becomes the target; no filter is applied.
                case UnitTriggerTimingType.EveryTroopKillHuman:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<UnitBase>(_target =>
                        {
                            OnCount(unit, _target, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.TroopKill, (Action<UnitBase>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.TroopKill, (Action<UnitBase>)callbacks[index]);
                    }
                    break;
                // AfterRevive passes an effect source, accepted when HasFlag finds it among the
                // flags set in parameters[1].
                case UnitTriggerTimingType.EveryRevive:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<EffectSourceType>(a =>
                        {
                            if (entry.parameters[1].EffectSourceType.HasFlag(a))
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.AfterRevive, (Action<EffectSourceType>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.AfterRevive, (Action<EffectSourceType>)callbacks[index]);
                    }
                    break;
                // TryDead passes only a damage source, tested against parameters[1] in the same
                // way as EveryHurt.
                case UnitTriggerTimingType.EveryTryDead:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<DamageSourceType>(a =>
                        {
                            if (entry.parameters[1].DamageSourceType.HasFlag(a))
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.TryDead, (Action<DamageSourceType>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.TryDead, (Action<DamageSourceType>)callbacks[index]);
                    }
                    break;
                // Reads Item1, the damage source, from the AfterDead tuple; the Vector3 is
                // ignored.
                case UnitTriggerTimingType.EveryAfterDead:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(DamageSourceType, Vector3)>(a =>
                        {
                            if (entry.parameters[1].DamageSourceType.HasFlag(a.Item1))
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.AfterDead, (Action<(DamageSourceType, Vector3)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.AfterDead, (Action<(DamageSourceType, Vector3)>)callbacks[index]);
                    }
                    break;
                // Each Pray event adds 1.
                case UnitTriggerTimingType.EveryPray:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Pray, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Pray, (Action)callbacks[index]);
                    }
                    break;
                // Same GiveBirth event as EveryBornChild, but the list is ignored and each event
                // adds 1 whatever its size.
                case UnitTriggerTimingType.EveryGiveBirth:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<List<UnitBase>>(a =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.GiveBirth, (Action<List<UnitBase>>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.GiveBirth, (Action<List<UnitBase>>)callbacks[index]);
                    }
                    break;
                // ExecutePersonalBehavior passes a behaviour config, which must equal
                // parameters[1].
                case UnitTriggerTimingType.EveryPersonalBehavior:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_PersonalBehavior>(a =>
                        {
                            if (a == entry.parameters[1].PersonalBehavior)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.ExecutePersonalBehavior, (Action<Config_PersonalBehavior>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.ExecutePersonalBehavior, (Action<Config_PersonalBehavior>)callbacks[index]);
                    }
                    break;
                // Each Pregnant event adds 1.
                case UnitTriggerTimingType.EveryPregnent:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Pregnant, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Pregnant, (Action)callbacks[index]);
                    }
                    break;
                // HurtByNaturalDisaster filtered by the disaster config in parameters[1];
                // EveryHurtByNaturalDisaster listens on the same event without a filter.
                case UnitTriggerTimingType.EveryHurtBySpecifyNaturalDisaster:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_NaturalDisaster>(a =>
                        {
                            if (a == entry.parameters[1].NaturalDisaster)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.HurtByNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.HurtByNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    break;
                // The same filter on DeadByNaturalDisaster; EveryDeadByNaturalDisaster is its
                // unfiltered counterpart.
                case UnitTriggerTimingType.EveryDeadBySpecifyNaturalDisaster:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_NaturalDisaster>(a =>
                        {
                            if (a == entry.parameters[1].NaturalDisaster)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.DeadByNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.DeadByNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    break;
                // The event passes a NaturalDisaster instance, so the test goes through its
                // config, while the God ability case below compares the config it receives
                // directly.
                case UnitTriggerTimingType.EveryEffectBySpecifyNaturalDisasterWithKey:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(NaturalDisaster, string)>(a =>
                        {
                            // Both the disaster config and the key string in parameters[2] must
                            // match. The string comparison is ordinal and case-sensitive.
                            if (a.Item1.config == entry.parameters[1].NaturalDisaster && a.Item2 == entry.parameters[2].strValue)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.EffectByNaturalDisasterWithKey, (Action<(NaturalDisaster, string)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.EffectByNaturalDisasterWithKey, (Action<(NaturalDisaster, string)>)callbacks[index]);
                    }
                    break;
                // Matches the exact ability config in parameters[1], not its BaseAbility, together
                // with the key string in parameters[2].
                case UnitTriggerTimingType.EveryEffectBySpecifyGodAbilityWithKey:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_GodAbility, string)>(a =>
                        {
                            if (a.Item1 == entry.parameters[1].GodAbility && a.Item2 == entry.parameters[2].strValue)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.EffectByGodAbilityWithKey, (Action<(Config_GodAbility, string)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.EffectByGodAbilityWithKey, (Action<(Config_GodAbility, string)>)callbacks[index]);
                    }
                    break;
                // Any HurtByNaturalDisaster event counts; the disaster is ignored.
                case UnitTriggerTimingType.EveryHurtByNaturalDisaster:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_NaturalDisaster>(a =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.HurtByNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.HurtByNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    break;
                // Any DeadByNaturalDisaster event counts; the disaster is ignored.
                case UnitTriggerTimingType.EveryDeadByNaturalDisaster:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_NaturalDisaster>(a =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.DeadByNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.DeadByNaturalDisaster, (Action<Config_NaturalDisaster>)callbacks[index]);
                    }
                    break;
                // Born carries no argument; each event adds 1.
                case UnitTriggerTimingType.EveryBorn:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Born, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Born, (Action)callbacks[index]);
                    }
                    break;
                // HireByBuilding passes a building whose config must equal parameters[1]. The
                // building is handed to OnCount as its target, so it becomes effectAction's second
                // argument.
                case UnitTriggerTimingType.EveryHireByBuilding:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Building>(_target =>
                        {
                            if (_target.config == entry.parameters[1].Building)
                                OnCount(unit, _target, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.HireByBuilding, (Action<Building>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.HireByBuilding, (Action<Building>)callbacks[index]);
                    }
                    break;
                // Any EffectByGodAbility event counts; the ability is ignored.
                case UnitTriggerTimingType.EveryEffectByAnyGodAbility:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_GodAbility>(a =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.EffectByGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.EffectByGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    break;
                // BeforeEffectByGodAbility filtered by BaseAbility, the same rule as
                // EverySpawnFromAbility.
                case UnitTriggerTimingType.EveryBeforeEffectByGodAbility:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Config_GodAbility>(a =>
                        {
                            if(a.BaseAbility == entry.parameters[1].GodAbility.BaseAbility)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BeforeEffectByGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BeforeEffectByGodAbility, (Action<Config_GodAbility>)callbacks[index]);
                    }
                    break;
                // Born carries no data, so the parents are read from this unit's
                // socialBehaviorHandler at the moment the event fires.
                case UnitTriggerTimingType.EveryBornByUnit:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            // Counts at birth if any parent passes the checker in parameters[1]. A
                            // unit with no parent relationships never counts.
                            if(unit.unitLinker.socialBehaviorHandler.parentRelationships.Any(a => a.target.unitLinker.CheckUnit(entry.parameters[1].unitChecker)))
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Born, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Born, (Action)callbacks[index]);
                    }
                    break;
                // EnterHumanState passes a state value, compared for equality with parameters[1].
                case UnitTriggerTimingType.EveryEnterHumanState:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<HumanStateType>(a =>
                        {
                            if (a == entry.parameters[1].HumanStateType)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.EnterHumanState, (Action<HumanStateType>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.EnterHumanState, (Action<HumanStateType>)callbacks[index]);
                    }
                    break;
                // Each LeadTroopWin event adds 1.
                case UnitTriggerTimingType.EveryLeadTroopWin:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.LeadTroopWin, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.LeadTroopWin, (Action)callbacks[index]);
                    }
                    break;
                // Each JoinGathering event adds 1.
                case UnitTriggerTimingType.EveryJoinGathering:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.JoinGathering, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.JoinGathering, (Action)callbacks[index]);
                    }
                    break;
                // Each GodInspire event adds 1.
                case UnitTriggerTimingType.EveryGodInspire:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.GodInspire, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.GodInspire, (Action)callbacks[index]);
                    }
                    break;
                // Each Work event adds 1. EveryWorkInThis listens on a different event and filters
                // the unit it receives.
                case UnitTriggerTimingType.EveryWork:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Work, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Work, (Action)callbacks[index]);
                    }
                    break;
                // Each Rest event adds 1.
                case UnitTriggerTimingType.EveryRest:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Rest, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Rest, (Action)callbacks[index]);
                    }
                    break;
                // Listens on DayUpdate, not PassHour; each event adds 1.
                case UnitTriggerTimingType.EveryPassDay:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.DayUpdate, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.DayUpdate, (Action)callbacks[index]);
                    }
                    break;
                // Example with threshold 100 and needHour 0: gains of 30, 50 and 40 bring the
                // count to 120 on the third gain, which fires once and leaves 20.
                case UnitTriggerTimingType.EveryGetFaithPoint:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<int>(a =>
                        {
                            // Adds the number of faith points received, so the threshold here is
                            // in points rather than events.
                            OnCount(unit, null, index, a);
                        });
                        unit.unitLinker.AddListener(UnitEventType.GetFaithPoint, (Action<int>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.GetFaithPoint, (Action<int>)callbacks[index]);
                    }
                    break;
                // GetNewBuff passes a Buff instance, and its config must equal parameters[1].
                case UnitTriggerTimingType.EveryGetNewBuff:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Buff>(a =>
                        {
                            if (a.config == entry.parameters[1].Buff)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.GetNewBuff, (Action<Buff>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.GetNewBuff, (Action<Buff>)callbacks[index]);
                    }
                    break;
                // GetNewFeature passes a Feature instance, and its config must equal the feature
                // in parameters[1].
                case UnitTriggerTimingType.EveryGetNewFeature:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Feature>(a =>
                        {
                            if (a.config == entry.parameters[1].Feature)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.GetNewFeature, (Action<Feature>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.GetNewFeature, (Action<Feature>)callbacks[index]);
                    }
                    break;
                // Shares GetNewFeature with the case above. Here parameters[1] is compared with
                // the base of the incoming config, not with the config itself.
                case UnitTriggerTimingType.EveryGetNewBaseFeature:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Feature>(a =>
                        {
                            // Compares the BaseFeature of the incoming feature with parameters[1],
                            // so every variant of that base counts.
                            if (a.config.BaseFeature == entry.parameters[1].Feature)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.GetNewFeature, (Action<Feature>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.GetNewFeature, (Action<Feature>)callbacks[index]);
                    }
                    break;
                // BuffEnd filtered by buff config, the same test as EveryGetNewBuff.
                case UnitTriggerTimingType.EveryBuffEnd:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Buff>(a =>
                        {
                            if (a.config == entry.parameters[1].Buff)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BuffEnd, (Action<Buff>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BuffEnd, (Action<Buff>)callbacks[index]);
                    }
                    break;
                // Example: with parameters[2] of 3, layer changes to 3, then 4, then back to 3
                // each count, while a change down to 2 does not.
                case UnitTriggerTimingType.EveryBuffToLayer:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<Buff>(a =>
                        {
                            // Counts every time the layer changes while it stays at or above
                            // parameters[2], not only the first time it reaches that layer.
                            if (a.config == entry.parameters[1].Buff && a.layer >= entry.parameters[2].intValue)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BuffLayerChanged, (Action<Buff>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BuffLayerChanged, (Action<Buff>)callbacks[index]);
                    }
                    break;
                // ClearNegativeBuff passes an effect source, tested with HasFlag against
                // parameters[1].
                case UnitTriggerTimingType.EveryClearNegativeBuff:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<EffectSourceType>(_effectSourceType =>
                        {
                            if (entry.parameters[1].EffectSourceType.HasFlag(_effectSourceType))
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.ClearNegativeBuff, (Action<EffectSourceType>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.ClearNegativeBuff, (Action<EffectSourceType>)callbacks[index]);
                    }
                    break;
                // LivingUnitBirth passes a unit, which becomes the target with no filter.
                case UnitTriggerTimingType.EveryLivingUnitBirth:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<UnitBase>(_target =>
                        {
                            OnCount(unit, _target, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.LivingUnitBirth, (Action<UnitBase>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.LivingUnitBirth, (Action<UnitBase>)callbacks[index]);
                    }
                    break;
                // LivingUnitDead passes a unit, which becomes the target with no filter.
                case UnitTriggerTimingType.EvertLivingUnitDead:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<UnitBase>(_target =>
                        {
                            OnCount(unit, _target, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.LivingUnitDead, (Action<UnitBase>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.LivingUnitDead, (Action<UnitBase>)callbacks[index]);
                    }
                    break;
                // WorkInThis passes a unit that must pass the checker in parameters[1]; that unit
                // then becomes the target.
                case UnitTriggerTimingType.EveryWorkInThis:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<UnitBase>(_target =>
                        {
                            if (_target.unitLinker.CheckUnit(entry.parameters[1].unitChecker))
                                OnCount(unit, _target, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.WorkInThis, (Action<UnitBase>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.WorkInThis, (Action<UnitBase>)callbacks[index]);
                    }
                    break;
                // The same checker rule applied to RestInThis.
                case UnitTriggerTimingType.EveryRestInThis:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<UnitBase>(_target =>
                        {
                            if (_target.unitLinker.CheckUnit(entry.parameters[1].unitChecker))
                                OnCount(unit, _target, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.RestInThis, (Action<UnitBase>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.RestInThis, (Action<UnitBase>)callbacks[index]);
                    }
                    break;
                // BornInThis passes a unit, which is counted without a filter and becomes the
                // target.
                case UnitTriggerTimingType.EveryBornInThis:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<UnitBase>(_target =>
                        {
                            OnCount(unit, _target, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BornInThis, (Action<UnitBase>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BornInThis, (Action<UnitBase>)callbacks[index]);
                    }
                    break;
                // Each BreakthroughFail event adds 1.
                case UnitTriggerTimingType.EveryBreakthroughFail:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BreakthroughFail, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BreakthroughFail, (Action)callbacks[index]);
                    }
                    break;
                // Listens on BreakthroughFail_SideEffect, a separate event from BreakthroughFail;
                // each event adds 1.
                case UnitTriggerTimingType.EveryBreakthroughFailSideEffect:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.BreakthroughFail_SideEffect, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.BreakthroughFail_SideEffect, (Action)callbacks[index]);
                    }
                    break;
                // Each AfterTryBreakthrough event adds 1.
                case UnitTriggerTimingType.EveryAfterTryBreakthrough:
                    if (_isActive)
                    {
                        callbacks[index] = new Action(() =>
                        {
                            OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.AfterTryBreakthrough, (Action)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.AfterTryBreakthrough, (Action)callbacks[index]);
                    }
                    break;
                // Dying passes a damage source, tested against parameters[1] with HasFlag in the
                // same way as EveryTryDead.
                case UnitTriggerTimingType.EveryTryDying:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<DamageSourceType>(a =>
                        {
                            if (entry.parameters[1].DamageSourceType.HasFlag(a))
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Dying, (Action<DamageSourceType>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Dying, (Action<DamageSourceType>)callbacks[index]);
                    }
                    break;
                // The damage amount in Item2 is ignored, so each qualifying hit adds 1, and the
                // damaged unit becomes the target.
                case UnitTriggerTimingType.EveryDamage:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(IDamageReceiver, int)>(a =>
                        {
                            // Only damage dealt to units counts. Other receivers fail the type
                            // test and are ignored.
                            if (a.Item1 is UnitBase unitBase && unitBase.unitLinker.CheckUnit(entry.parameters[1].unitChecker))
                                OnCount(unit, unitBase, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.Damage, (Action<(IDamageReceiver,int)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.Damage, (Action<(IDamageReceiver,int)>)callbacks[index]);
                    }
                    break;
                // DeadByUnit passes a unit that must pass the checker in parameters[1]; it then
                // becomes the target.
                case UnitTriggerTimingType.EveryDeadByUnit:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<UnitBase>(a =>
                        {
                            if (a.unitLinker.CheckUnit(entry.parameters[1].unitChecker))
                                OnCount(unit, a, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.DeadByUnit, (Action<UnitBase>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.DeadByUnit, (Action<UnitBase>)callbacks[index]);
                    }
                    break;
                // FaithChange passes a pair of faiths. Only Item2 is tested against parameters[1],
                // so Item1 plays no part in the count.
                case UnitTriggerTimingType.EveryChangedToFaith:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<(Config_Faith, Config_Faith)>(a =>
                        {
                            // Item2 is compared, so the count follows the faith the unit changes
                            // to.
                            if (a.Item2 == entry.parameters[1].Faith)
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.FaithChange, (Action<(Config_Faith, Config_Faith)>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.FaithChange, (Action<(Config_Faith, Config_Faith)>)callbacks[index]);
                    }
                    break;
                // Listens on FirstAid with the same HasFlag source test as EveryRevive.
                case UnitTriggerTimingType.EverySaveDying:
                    if (_isActive)
                    {
                        callbacks[index] = new Action<EffectSourceType>(_effectSourceType =>
                        {
                            if (entry.parameters[1].EffectSourceType.HasFlag(_effectSourceType))
                                OnCount(unit, null, index);
                        });
                        unit.unitLinker.AddListener(UnitEventType.FirstAid, (Action<EffectSourceType>)callbacks[index]);
                    }
                    else
                    {
                        unit.unitLinker.RemoveListener(UnitEventType.FirstAid, (Action<EffectSourceType>)callbacks[index]);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Only the counters are saved. recordTime is not, so after a load any pending hour wait starts
    /// again. The array is returned as is, and later counts will also change it.
    /// </summary>
    public Data Serialize()
    {
        // Only progress is written. Thresholds are not stored, because they come from the entries
        // again when a listener is constructed.
        return new Data { currentCounts = currentCounts };
    }

    /// <summary>
    /// Restores progress only; recordTime keeps whatever value this instance already has, which is
    /// -1 on a new listener.
    /// </summary>
    public void Deserialize(Data data)
    {
        // The restored array replaces currentCounts as is. Its length has to match
        // entries.entries, or OnCount will go out of range, and a null array will throw on the
        // next count.
        currentCounts = data.currentCounts;
    }
    
    /// <summary>
    /// Marked for protobuf-net so the counter array can be serialized with it.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// Field number 1 identifies the array in the protobuf encoding, so it must stay the same
        /// for stored data to read back into this member.
        /// </summary>
        [ProtoMember(1)]
        public int[] currentCounts;
    }
}
