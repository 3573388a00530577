/*
 * Turns a list of configured trigger entries into handlers on Level.I.LevelLinker events and calls
 * onTrigger whenever an event satisfies its entry's parameters. UpdateCallback walks the entries,
 * builds one delegate per matched entry type, stores it in callbacks at the entry's index and adds
 * it to the event; turning off removes those same stored instances. Init and Release only switch
 * that state, and isActive records which side it is on. Serialize saves just that flag, and
 * Deserialize rebuilds the subscriptions on a listener constructed with the same entries. Release
 * is needed before the listener is dropped, or the events keep calling its handlers.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires onTrigger when any configured global event matches its entry's parameters. The unit
/// argument is null except for the unit-specific spawn and effect events.
/// </summary>
public class GlobalTriggerTimingListener
{
    public Entries<GlobalTriggerTimingType> globalTriggerTimingEntries;
    /// <summary>
    /// Read at fire time through ?., so replacing it after Init changes what runs, and setting it
    /// to null silences every entry without unsubscribing.
    /// </summary>
    public Action<UnitBase> onTrigger;
    /// <summary>
    /// Typed as Delegate because each event has its own signature; every case casts its slot back
    /// to that event's type for both += and -=. Slots of entries whose Type matches no case stay
    /// null.
    /// </summary>
    public Delegate[] callbacks;
    /// <summary>
    /// True while the handlers built by UpdateCallback are attached to the LevelLinker events.
    /// </summary>
    public bool isActive;
    public GlobalTriggerTimingListener(Entries<GlobalTriggerTimingType> _globalTriggerTimingEntries, Action<UnitBase> _onTrigger)
    {
        globalTriggerTimingEntries = _globalTriggerTimingEntries;
        onTrigger = _onTrigger;
        // The array is sized once from the entry count, so the entries list must not grow after
        // construction or UpdateCallback will index past its end.
        callbacks = new Delegate[_globalTriggerTimingEntries.entries.Count];
    }

    /// <summary>
    /// Attaches one handler per entry; does nothing if already active.
    /// </summary>
    public void Init()
    {
        UpdateCallback(true);
    }

    /// <summary>
    /// Detaches the handlers attached by Init; does nothing if already inactive.
    /// </summary>
    public void Release()
    {
        UpdateCallback(false);
    }
    /// <summary>
    /// The isActive guard makes repeated Init or Release calls no-ops, so each delegate is added
    /// once and removed once.
    /// </summary>
    public void UpdateCallback(bool _isActive)
    {
        if (isActive == _isActive)
        {
            return;
        }
        // Set before the loop, so the guard above reflects the requested state while the handlers
        // are attached or removed one by one.
        isActive = _isActive;
        for (int i = 0; i < globalTriggerTimingEntries.entries.Count; i++)
        {
            int index = i;
            // Each lambda captures this entry, so most cases read entry.parameters every time the
            // event fires rather than once at subscribe time.
            var entry = globalTriggerTimingEntries.entries[index];
            switch (entry.Type)
            {
                case GlobalTriggerTimingType.OnArriveDayHour:
                    {
                        if (_isActive)
                        {
                            callbacks[index] = new Action(() =>
                            {
                                // hourInDay is floored before comparison, so the entry fires on
                                // the first hour tick whose whole hour equals the first parameter.
                                if (Mathf.FloorToInt(Level.I.hourInDay) == entry.parameters[0].intValue)
                                {
                                    onTrigger?.Invoke(null);
                                }
                            });
                            // The instance is kept in callbacks because -= matches by delegate
                            // equality; a freshly built lambda would not match and the old handler
                            // would stay attached.
                            Level.I.LevelLinker.OnPassHour += (Action)callbacks[index];
                        }
                        else
                        {
                            // Removes the instance stored on activation; the isActive guard means
                            // that slot was filled by the matching += earlier.
                            Level.I.LevelLinker.OnPassHour -= (Action)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.PaganEventTrigger:
                    {
                        if (_isActive)
                        {
                            // No parameters are read for this type; every OnPaganEventTrigger
                            // event fires onTrigger.
                            callbacks[index] = new Action(() =>
                            {
                                onTrigger?.Invoke(null);
                            });
                            Level.I.LevelLinker.OnPaganEventTrigger += (Action)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnPaganEventTrigger -= (Action)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.GodAbilityUse:
                    {
                        if (_isActive)
                        {
                            // The ability used must be the same instance as the one configured in
                            // the first parameter. The list of units hit is not examined here.
                            callbacks[index] = new Action<Config_GodAbility, List<UnitBase>>((Config_GodAbility a, List<UnitBase> _units) =>
                            {
                                if (a == entry.parameters[0].God)
                                {
                                    onTrigger?.Invoke(null);
                                }
                            });
                            // OnGodAbilityUse is shared with the UseAbilityHitOne and
                            // UseAbilityHitTwo cases, and each entry adds its own delegate, so one
                            // ability use can fire onTrigger once per matching entry.
                            Level.I.LevelLinker.OnGodAbilityUse += (Action<Config_GodAbility, List<UnitBase>>)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnGodAbilityUse -= (Action<Config_GodAbility, List<UnitBase>>)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.CompleteFaithStage:
                    {
                        if (_isActive)
                        {
                            // Like PaganEventTrigger, no parameters are read; each completed stage
                            // event fires onTrigger.
                            callbacks[index] = new Action(() =>
                            {
                                onTrigger?.Invoke(null);
                            });
                            Level.I.LevelLinker.OnCompleteOlympionFaithStage += (Action)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnCompleteOlympionFaithStage -= (Action)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.HoldGathering:
                    {
                        if (_isActive)
                        {
                            // Example: with a first parameter of 3, a gathering of 3 or more units
                            // fires and a gathering of 2 does not.
                            callbacks[index] = new Action<List<UnitBase>>((List<UnitBase> a) =>
                            {
                                // Fires only when at least the number of units given in the first
                                // parameter took part in the gathering.
                                if (a.Count >= entry.parameters[0].intValue)
                                {
                                    onTrigger?.Invoke(null);
                                }
                            });
                            Level.I.LevelLinker.OnHoldGatheringComplete += (Action<List<UnitBase>>)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnHoldGatheringComplete -= (Action<List<UnitBase>>)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.UseAbilityHitOne:
                    {
                        if (_isActive)
                        {
                            // The checker is read once at subscribe time. Editing the entry
                            // afterwards does not affect this handler until it is re-subscribed.
                            UnitChecker isChecker = entry.parameters[1].unitChecker;
                            // The ability argument is ignored here, so any ability whose hit list
                            // contains a passing unit counts.
                            callbacks[index] = new Action<Config_GodAbility, List<UnitBase>>((Config_GodAbility _, List<UnitBase> _units) =>
                            {
                                var isGet = false;
                                // Any single unit hit that passes the checker is enough. A null
                                // unit list fires nothing, as in the two-checker case.
                                if (_units == null)
                                {
                                    return;
                                }
                                // The loop keeps going after a match, but the flag only ever turns
                                // true, so onTrigger runs at most once per event. Example: units A
                                // (fails) and B (passes) set isGet on B and fire once.
                                foreach (var item in _units)
                                {
                                    if (item.unitLinker.CheckUnit(isChecker))
                                    {
                                        isGet = true;
                                    }
                                }
                                if (isGet)
                                {
                                    onTrigger?.Invoke(null);
                                }
                            });
                            // Subscribes to the same OnGodAbilityUse event as GodAbilityUse,
                            // independently of it.
                            Level.I.LevelLinker.OnGodAbilityUse += (Action<Config_GodAbility, List<UnitBase>>)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnGodAbilityUse -= (Action<Config_GodAbility, List<UnitBase>>)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.UseAbilityHitTwo:
                    {
                        if (_isActive)
                        {
                            // Both checkers must be satisfied somewhere among the units hit, but
                            // one unit may satisfy both checkers.
                            UnitChecker isChecker1 = entry.parameters[1].unitChecker;
                            UnitChecker isChecker2 = entry.parameters[2].unitChecker;
                            // Checkers are read once here, as in UseAbilityHitOne, while the
                            // ability argument is ignored.
                            callbacks[index] = new Action<Config_GodAbility, List<UnitBase>>((Config_GodAbility _, List<UnitBase> _units) =>
                            {
                                // The event may arrive without a unit list; in that case nothing
                                // fires.
                                if (_units == null)
                                {
                                    return;
                                }
                                var is1 = false;
                                var is2 = false;
                                // Example: if unit A passes checker 1 and no unit passes checker
                                // 2, is2 stays false and nothing fires; adding a unit B that
                                // passes checker 2 makes it fire.
                                foreach (var item in _units)
                                {
                                    if (item.unitLinker.CheckUnit(isChecker1))
                                    {
                                        is1 = true;
                                    }
                                    if (item.unitLinker.CheckUnit(isChecker2))
                                    {
                                        is2 = true;
                                    }
                                }
                                if (is1 && is2)
                                {
                                    onTrigger?.Invoke(null);
                                }
                            });
                            Level.I.LevelLinker.OnGodAbilityUse += (Action<Config_GodAbility, List<UnitBase>>)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnGodAbilityUse -= (Action<Config_GodAbility, List<UnitBase>>)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.OnArriveDay:
                    {
                        if (_isActive)
                        {
                            // Example: with a first parameter of 7, day 14 fires and day 15 does
                            // not.
                            callbacks[index] = new Action(() =>
                            {
                                // Fires on days that are multiples of the first parameter,
                                // including day 0. A parameter of 0 raises DivideByZeroException.
                                if (Level.I.dayTime % entry.parameters[0].intValue == 0)
                                {
                                    onTrigger?.Invoke(null);
                                }
                            });
                            // OnPassDay drives this check, so the test runs once per day event.
                            Level.I.LevelLinker.OnPassDay += (Action)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnPassDay -= (Action)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.OnEveryHour:
                    {
                        if (_isActive)
                        {
                            callbacks[index] = new Action(() =>
                            {
                                // Same rule as OnArriveDay, applied to the total hour count: with
                                // a parameter of 6, it fires at hours 0, 6, 12, and so on.
                                if (Level.I.hourTime % entry.parameters[0].intValue == 0)
                                {
                                    onTrigger?.Invoke(null);
                                }
                            });
                            // Shares OnPassHour with OnArriveDayHour, but this case tests the
                            // running hourTime rather than the floored hourInDay.
                            Level.I.LevelLinker.OnPassHour += (Action)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnPassHour -= (Action)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.OnUnitSpawnByGodAbility:
                    {
                        if (_isActive)
                        {
                            // The spawned unit is handed to onTrigger, so the owner learns which
                            // unit met the filter.
                            callbacks[index] = new Action<UnitBase, Config_GodAbility>((UnitBase _unit,Config_GodAbility _godAbility) =>
                            {
                                // Parameter 1 holds the ability and parameter 0 the unit checker.
                                // The ability is compared first, so CheckUnit runs only for
                                // matching abilities.
                                if (_godAbility == entry.parameters[1].GodAbility && _unit.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                                {
                                    onTrigger?.Invoke(_unit);
                                }
                            });
                            Level.I.LevelLinker.OnUnitSpawnByGodAbility += (Action<UnitBase, Config_GodAbility>)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnUnitSpawnByGodAbility -= (Action<UnitBase, Config_GodAbility>)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.OnUnitSpawnByNaturalDisaster:
                    {
                        if (_isActive)
                        {
                            // Mirrors OnUnitSpawnByGodAbility with a natural disaster in parameter
                            // 1 in place of the ability.
                            callbacks[index] = new Action<UnitBase, Config_NaturalDisaster>((UnitBase _unit, Config_NaturalDisaster _naturalDisaster) =>
                            {
                                // && stops at the disaster comparison, so CheckUnit runs only for
                                // spawns from the configured disaster.
                                if (_naturalDisaster == entry.parameters[1].NaturalDisaster && _unit.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                                {
                                    onTrigger?.Invoke(_unit);
                                }
                            });
                            Level.I.LevelLinker.OnUnitSpawnByNaturalDisaster += (Action<UnitBase, Config_NaturalDisaster>)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnUnitSpawnByNaturalDisaster -= (Action<UnitBase, Config_NaturalDisaster>)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.OnUnitEffectKeyByGodAbility:
                    {
                        if (_isActive)
                        {
                            // Checks run left to right with &&: ability, then key, then the unit
                            // checker in parameter 0, so CheckUnit is reached only when both
                            // earlier tests match.
                            callbacks[index] = new Action<UnitBase, Config_GodAbility, string>((UnitBase _unit, Config_GodAbility _godAbility,string _key) =>
                            {
                                // Parameter 2 is compared to the event's key with ordinal string
                                // equality.
                                if (_godAbility == entry.parameters[1].GodAbility && _key == entry.parameters[2].strValue && _unit.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                                {
                                    onTrigger?.Invoke(_unit);
                                }
                            });
                            // The cast must use the three-argument signature, matching the stored
                            // delegate, for both += and -=.
                            Level.I.LevelLinker.OnUnitEffectKeyByGodAbility += (Action<UnitBase, Config_GodAbility,string>)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnUnitEffectKeyByGodAbility -= (Action<UnitBase, Config_GodAbility, string>)callbacks[index];
                        }
                        break;
                    }
                case GlobalTriggerTimingType.OnUnitEffectBeforeByGodAbility:
                    {
                        if (_isActive)
                        {
                            // Uses the same filter as OnUnitSpawnByGodAbility: ability in
                            // parameter 1, unit checker in parameter 0, and the unit passed on to
                            // onTrigger.
                            callbacks[index] = new Action<UnitBase, Config_GodAbility>((UnitBase _unit, Config_GodAbility _godAbility) =>
                            {
                                if (_godAbility == entry.parameters[1].GodAbility && _unit.unitLinker.CheckUnit(entry.parameters[0].unitChecker))
                                {
                                    onTrigger?.Invoke(_unit);
                                }
                            });
                            // The event name is used as it stands on LevelLinker; subscribe and
                            // unsubscribe must name the same event.
                            Level.I.LevelLinker.OnUnitEffectBeforeyGodAbility += (Action<UnitBase, Config_GodAbility>)callbacks[index];
                        }
                        else
                        {
                            Level.I.LevelLinker.OnUnitEffectBeforeyGodAbility -= (Action<UnitBase, Config_GodAbility>)callbacks[index];
                        }
                        break;
                    }
            }
        }
    }
    /// <summary>
    /// Holds only the active flag; entries and onTrigger are not saved and come from the
    /// constructor, so data must be restored into a listener built with the same entries.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public bool isActive;
    }
    /// <summary>
    /// Captures the current active state for saving.
    /// </summary>
    public Data Serialize()
    {
        return new Data()
        {
            isActive = isActive,
        };
    }
    /// <summary>
    /// Forcing inactive first clears any existing subscriptions, so loading never leaves duplicate
    /// handlers. The listener is then re-subscribed only if it was saved as active.
    /// </summary>
    public void Deserialize(Data data)
    {
        UpdateCallback(false);
        // A snapshot saved as inactive leaves the listener inactive even if Init was called before
        // loading.
        if (data.isActive)
        {
            UpdateCallback(true);
        }
    }
}
