// TimingListener             被动的执行是靠Timing的触发来执行的，比如游戏开始，比如某个单位出现，比如某个Society的人数变化。
// SocietyCountListener       Society人数听取器。用于Society变化时添加Effector，成为对这些人的被动被动的简化形式。
////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns an owner's passive abilities into live listeners. Trigger effects become timing listeners
/// that call onTrigger with a chosen unit, map point or society, and state effects become count
/// listeners that apply effects through AbilityControl. Setup builds them, Release tears them all
/// down, and Serialize and Deserialize save and restore their state by list position.
/// </summary>
public class PassiveAbilityHandler
{
    public IAbilityEffector owner; // 被赋予的EetAbilityEffector的实体。每次赋予时会重新建立他。
    public List<PassiveAbility> passiveAbilities; // 效果主要实现这里面，这里对事件监听，然后把之前注册的回调改为传回符合要求的各种实体，让那里做效果。
    /// <summary>
    /// Arguments are the ability, a unit, a map point, a society, a float and a Prob. Every call in
    /// this class passes 1 for the float, sets at most one of unit, map point and society, leaves
    /// the rest null, and reads the Prob from the last parameter the trigger type uses.
    /// </summary>
    public Action<PassiveAbility, UnitBase, MapPoint, Society, float, Prob> onTrigger;

    /// <summary>
    /// Set by Setup and cleared by Release. It is saved so Deserialize knows whether listeners must
    /// be rebuilt before their state is restored.
    /// </summary>
    public bool isSetup;
    /// <summary>
    /// Items in each of these lists are appended in passiveAbilities order by Setup. Deserialize
    /// matches saved entries to items by index, so that order is part of the save format.
    /// </summary>
    public List<GlobalTriggerTimingListener> globalTriggerTimingListeners = new List<GlobalTriggerTimingListener>();
    public List<AnyUnitTriggerTimingListener> unitTriggerTimingListeners = new List<AnyUnitTriggerTimingListener>();
    public List<AnyUnitCountListener> unitCountListeners = new List<AnyUnitCountListener>();
    public List<SocietyCountListener> societyCountListeners = new List<SocietyCountListener>();
    public List<GlobalCountListener> globalCountListeners = new List<GlobalCountListener>();

    public Func<string> getDisplayName;

    public PassiveAbilityHandler(IAbilityEffector _owner, List<PassiveAbility> _passiveAbilities, Action<PassiveAbility, UnitBase, MapPoint, Society, float, Prob> _onTrigger, Func<string> _getDisplayName = null)
    {
        this.owner = _owner;
        this.passiveAbilities = _passiveAbilities;
        this.onTrigger = _onTrigger;
        // The lambda reads globalCountListeners each time a building changes, so listeners added
        // by a later Setup are notified, and lists cleared by Release notify nobody.
        Level.I.LevelLinker.OnBuildingChange += () =>
        {
            foreach (var globalCount in globalCountListeners)
            {
                globalCount.OnGlobalChange();
            }
        };
        getDisplayName = _getDisplayName;
    }

    /// <summary>
    /// Abilities are walked in list order. Each one can add at most one trigger listener and at
    /// most one state listener. With _isDeserialize set, the one-shot Setup cases are skipped so
    /// loading does not fire them again, but every listener-based case is rebuilt, so Deserialize
    /// has objects to load state into.
    /// </summary>
    public void Setup(bool _isDeserialize = false)
    {
        isSetup = true;
        // A plain "as" cast gives null when the owner is not an IBlackboard, and that null is then
        // passed on to the collection calls.
        IBlackboard blackboard = owner as IBlackboard;
        for (int i = 0; i < passiveAbilities.Count; i++)
        {
            var ability = this.passiveAbilities[i];
            // Parameter slots follow one layout per trigger type. Slot 0 is the timing or source,
            // the middle slots narrow the targets, and the last slot holds the Prob. For example,
            // Setup_UnitCollection reads a unit collection from [0] and the Prob from [1].
            if (ability.triggerEffect)
            {
                var passiveTriggerEntry = ability.passiveTriggerEntry.Entry;
                switch (passiveTriggerEntry.Type)
                {
                    // 没有Selector的Type。
                    case PassiveTriggerType.Setup:
                        // The plain Setup case fires once, right away, with no target and the Prob
                        // from [0].
                        if (!_isDeserialize)
                        {
                            // 读档的时候，这些应该是没有的。本来国策等科技应该都是持续性的。
                            this.onTrigger?.Invoke(ability, null, null, null, 1, passiveTriggerEntry.parameters[0].prob);
                        }
                        break;
                    // Fires once for each unit the collection in [0] yields at setup time, and
                    // keeps no listener afterwards.
                    case PassiveTriggerType.Setup_UnitCollection:
                        if (!_isDeserialize)
                        {
                            passiveTriggerEntry.parameters[0].unitCollection
                                .CollectionAction_AllUnit(_unit =>
                                    {
                                        this.onTrigger?.Invoke(ability, _unit, null, null, 1,
                                            passiveTriggerEntry.parameters[1].prob);
                                    }
                                    , blackboard);
                        }
                        break;
                    // Same as the unit case, but once for each society collected by [0].
                    case PassiveTriggerType.Setup_SocietyCollection:
                        if (!_isDeserialize)
                        {
                            passiveTriggerEntry.parameters[0].societyCollection
                                .CollectAllSociety(
                                    _society =>
                                    {
                                        this.onTrigger?.Invoke(ability, null, null, _society, 1, passiveTriggerEntry.parameters[1].prob);
                                    }, blackboard);
                        }
                        break;
                    // The listener lives until Release. Each time its timing fires, onTrigger runs
                    // with no target, and the value the listener hands to the callback is ignored.
                    case PassiveTriggerType.GlobalTriggerTiming:
                        {
                            var timingListener = new GlobalTriggerTimingListener(passiveTriggerEntry.parameters[0].GlobalTriggerTimingEntries, (_society) =>
                            {
                                this.onTrigger?.Invoke(ability, null, null, null, 1, passiveTriggerEntry.parameters[1].prob);
                            });
                            timingListener.Init();
                            globalTriggerTimingListeners.Add(timingListener);
                            break;
                        }
                    // Units are collected again on every firing, so the targets reflect the moment
                    // of the trigger and not the moment of Setup.
                    case PassiveTriggerType.GlobalTriggerTiming_UnitCollection:
                        {
                            var timingListener = new GlobalTriggerTimingListener(passiveTriggerEntry.parameters[0].GlobalTriggerTimingEntries, (_society) =>
                            {
                                passiveTriggerEntry.parameters[1].unitCollection
                                    .CollectionAction_AllUnit(_unit => { this.onTrigger?.Invoke(ability, _unit, null, null, 1, passiveTriggerEntry.parameters[2].prob); }, blackboard);
                            });
                            timingListener.Init();
                            globalTriggerTimingListeners.Add(timingListener);
                            break;
                        }
                    case PassiveTriggerType.GlobalTriggerTiming_SocietyCollection:
                        {
                            var timingListener = new GlobalTriggerTimingListener(passiveTriggerEntry.parameters[0].GlobalTriggerTimingEntries, (_society) =>
                            {
                                passiveTriggerEntry.parameters[1].societyCollection
                                    .CollectAllSociety(_society => this.onTrigger?.Invoke(ability, null, null, _society, 1, passiveTriggerEntry.parameters[2].prob), blackboard);
                            });
                            timingListener.Init();
                            globalTriggerTimingListeners.Add(timingListener);
                            break;
                        }
                    // For each society collected by [1], the collection in [2] runs over a list
                    // copied from that society's humans. It draws from Level.I.rogueRandom and
                    // keeps only humans whose unitLinker passes the unitChecker in [2]. The inner
                    // _society is the collected society; the value from the timing listener is not
                    // used.
                    case PassiveTriggerType.GlobalTriggerTiming_SocietyUnitCollection:
                        {
                            var timingListener = new GlobalTriggerTimingListener(passiveTriggerEntry.parameters[0].GlobalTriggerTimingEntries, _society =>
                            {
                                passiveTriggerEntry.parameters[1].societyCollection.CollectAllSociety(_society =>
                                {
                                    passiveTriggerEntry.parameters[2].unitCollection.collection.CollectionAction<Human>(Level.I.rogueRandom, _society.humans.ToList(), _unit => { this.onTrigger?.Invoke(ability, _unit, null, null, 1, passiveTriggerEntry.parameters[3].prob); },
                                        null, _unit => _unit.unitLinker.CheckUnit(passiveTriggerEntry.parameters[2].unitCollection.unitChecker));
                                }, blackboard);
                            });
                            timingListener.Init();
                            globalTriggerTimingListeners.Add(timingListener);
                            break;
                        }
                    // Same shape as the human case, but the candidates are all units on every grid
                    // the society occupies, flattened through each grid's mainGridData.units.
                    case PassiveTriggerType.GlobalTriggerTiming_SocietyGridUnitCollection:
                        {
                            var timingListener = new GlobalTriggerTimingListener(passiveTriggerEntry.parameters[0].GlobalTriggerTimingEntries, _society =>
                            {
                                passiveTriggerEntry.parameters[1].societyCollection.CollectAllSociety(_society =>
                                {
                                    passiveTriggerEntry.parameters[2].unitCollection.collection.CollectionAction<UnitBase>(Level.I.rogueRandom, _society.occupyGrids.SelectMany(g => g.mainGridData.units).ToList(), _unit =>
                                    {
                                        this.onTrigger?.Invoke(ability, _unit, null, null, 1, passiveTriggerEntry.parameters[3].prob);
                                    }, null, _unit => _unit.unitLinker.CheckUnit(passiveTriggerEntry.parameters[2].unitCollection.unitChecker));
                                }, blackboard);
                            });
                            timingListener.Init();
                            globalTriggerTimingListeners.Add(timingListener);
                            break;
                        }
                    // For each grid collected by [1], up to 5 random points are tried. The first
                    // one that has a map point and passes the cell selector in [2] fires
                    // onTrigger, and the return ends only that grid's attempts. Example: miss,
                    // miss, hit gives one trigger, and the last two tries are skipped; five misses
                    // give no trigger for that grid.
                    case PassiveTriggerType.GlobalTriggerTiming_GridCellCollection:
                        {
                            var timingListener = new GlobalTriggerTimingListener(passiveTriggerEntry.parameters[0].GlobalTriggerTimingEntries, _ =>
                            {
                                passiveTriggerEntry.parameters[1].gridCollection.CollectAllGrid(_ =>
                                {
                                    for (int n = 0; n < 5; n++)
                                    {
                                        Vector2Int pos = _.GetRandomPointPos();
                                        var mapPoint = Map.I.GetMapPoint(pos);
                                        if (mapPoint != null && mapPoint.SelectCell(passiveTriggerEntry.parameters[2].cellSelector))
                                        {
                                            this.onTrigger?.Invoke(ability, null, mapPoint, null, 1, passiveTriggerEntry.parameters[3].prob);
                                            return;
                                        }
                                    }
                                }, null);
                            });
                            timingListener.Init();
                            globalTriggerTimingListeners.Add(timingListener);
                            break;
                        }
                    // Here the value the timing listener passes to its callback is forwarded as
                    // the unit argument, so the trigger's own subject becomes the target.
                    case PassiveTriggerType.GlobalTriggerTiming_TriggerUnitTarget:
                        {
                            var timingListener = new GlobalTriggerTimingListener(passiveTriggerEntry.parameters[0].GlobalTriggerTimingEntries, _ =>
                            {
                                this.onTrigger?.Invoke(ability, _, null, null, 1, passiveTriggerEntry.parameters[1].prob);
                            });
                            timingListener.Init();
                            globalTriggerTimingListeners.Add(timingListener);
                            break;
                        }
                    // AnyUnitTriggerTimingListener keeps a per-unit listener for every unit the
                    // selector in [0] collects, watching the timings in [1]. This reaction ignores
                    // both the triggering unit and its target and fires with no target. A null
                    // filter adds no unit check.
                    case PassiveTriggerType.UnitTriggerTiming:
                        {
                            var listener = new AnyUnitTriggerTimingListener(
                                passiveTriggerEntry.parameters[0].unitSelector,
                                passiveTriggerEntry.parameters[1].UnitTriggerTimingEntries,
                                (_unit, _target) =>
                                {
                                    this.onTrigger?.Invoke(ability, null, null, null, 1, passiveTriggerEntry.parameters[2].prob);
                                }, null, getDisplayName);
                            listener.Init();
                            unitTriggerTimingListeners.Add(listener);
                            break;
                        }
                    // On each trigger, units are collected anew from [2]. The inner _unit is a
                    // collected unit, not the one that triggered.
                    case PassiveTriggerType.UnitTriggerTiming_UnitCollection:
                        {
                            var listener = new AnyUnitTriggerTimingListener(
                                passiveTriggerEntry.parameters[0].unitSelector,
                                passiveTriggerEntry.parameters[1].UnitTriggerTimingEntries,
                                (_unit, _target) =>
                                {
                                    passiveTriggerEntry.parameters[2].unitCollection
                                        .CollectionAction_AllUnit(_unit =>
                                        {
                                            this.onTrigger?.Invoke(ability, _unit, null, null, 1,
                                                passiveTriggerEntry.parameters[3].prob);
                                        }, blackboard);
                                }, null, getDisplayName);
                            listener.Init();
                            unitTriggerTimingListeners.Add(listener);
                            break;
                        }
                    case PassiveTriggerType.UnitTriggerTiming_SocietyCollection:
                        {
                            var listener = new AnyUnitTriggerTimingListener(
                                passiveTriggerEntry.parameters[0].unitSelector,
                                passiveTriggerEntry.parameters[1].UnitTriggerTimingEntries,
                                (_unit, _target) =>
                                {
                                    passiveTriggerEntry.parameters[2].societyCollection
                                        .CollectAllSociety(_society =>
                                        {
                                            this.onTrigger?.Invoke(ability, null, null, _society, 1,
                                                passiveTriggerEntry.parameters[3].prob);
                                        }, blackboard);
                                }, null, getDisplayName);
                            listener.Init();
                            unitTriggerTimingListeners.Add(listener);
                            break;
                        }
                    // The triggering unit itself becomes the target, but only when it meets the
                    // attribute request groups and biome flag of the condition in [2].
                    case PassiveTriggerType.UnitTriggerTiming_TriggerUnitSelf:
                        {
                            var listener = new AnyUnitTriggerTimingListener(
                                passiveTriggerEntry.parameters[0].unitSelector,
                                passiveTriggerEntry.parameters[1].UnitTriggerTimingEntries,
                                (_unit, _target) =>
                                {
                                    var condition = passiveTriggerEntry.parameters[2].unitCondition;
                                    if (_unit.CheckUnitCondition(condition.attributeRequestGroups,
                                            condition.biomeFlag))
                                    {
                                        this.onTrigger?.Invoke(ability, _unit, null,null, 1,
                                            passiveTriggerEntry.parameters[3].prob);
                                    }
                                }, null, getDisplayName);
                            listener.Init();
                            unitTriggerTimingListeners.Add(listener);
                            break;
                        }
                    // The second callback argument, the trigger's target, is checked against the
                    // unitChecker in [2] and passed on as the unit.
                    case PassiveTriggerType.UnitTriggerTiming_TriggerUnitTarget:
                        {
                            var listener = new AnyUnitTriggerTimingListener(
                                passiveTriggerEntry.parameters[0].unitSelector,
                                passiveTriggerEntry.parameters[1].UnitTriggerTimingEntries,
                                (_unit, _target) =>
                                {
                                    var checker = passiveTriggerEntry.parameters[2].unitChecker;
                                    if (_target.unitLinker.CheckUnit(checker))
                                    {
                                        this.onTrigger?.Invoke(ability, _target, null, null, 1,
                                            passiveTriggerEntry.parameters[3].prob);
                                    }
                                }, null, getDisplayName);
                            listener.Init();
                            unitTriggerTimingListeners.Add(listener);
                            break;
                        }
                }
            }

            // State effects are handled separately from trigger effects, so one ability may add
            // both a trigger listener and a count listener, only one of them, or neither.
            if (ability.stateEffect)
            {
                var passiveStateEntry = ability.passiveStateEntry.Entry;
                switch (passiveStateEntry.Type)
                {
                    // The global count in [0] feeds a GlobalCountListener. Each change value it
                    // reports applies the global effects in [1], with a new EffectCallback
                    // wrapping the owner. Building changes also reach it through the constructor's
                    // subscription.
                    case PassiveStateType.NoSelector:
                        var globalCountListener = new GlobalCountListener(passiveStateEntry.parameters[0].globalCount,
                            _changeValue =>
                            {
                                AbilityControl.I.EffectToGlobal(
                                    passiveStateEntry.parameters[1].EffectToGlobalEntries,
                                    _changeValue,
                                    new EffectCallback(this.owner));
                            }
                        );
                        globalCountListeners.Add(globalCountListener);
                        break;
                    // The selector in [0] and the unit count in [1] drive the listener. The two
                    // items of each change tuple go to EffectToUnit unchanged, with the effects in
                    // [2].
                    case PassiveStateType.UnitSelector:
                        var unitCountListener = new AnyUnitCountListener(passiveStateEntry.parameters[0].unitSelector,
                            passiveStateEntry.parameters[1].unitCount,
                            changeData =>
                            {
                                AbilityControl.I.EffectToUnit(
                                    passiveStateEntry.parameters[2].EffectToUnitEntries,
                                    changeData.Item1,
                                    changeData.Item2,
                                    new EffectCallback(this.owner));
                            },
                            null, getDisplayName
                        );
                        unitCountListeners.Add(unitCountListener);
                        break;
                    // Each change tuple from the society selector in [0] goes to EffectToSociety
                    // with the effects in [1].
                    case PassiveStateType.SocietySelector:
                        var societyCountListener = new SocietyCountListener(passiveStateEntry.parameters[0].societySelector,
                            _data =>
                            {
                                AbilityControl.I.EffectToSociety(
                                    passiveStateEntry.parameters[1].EffectToSocietyEntries,
                                    _data.Item1,
                                    _data.Item2,
                                    new EffectCallback(this.owner));
                            }
                        );
                        societyCountListeners.Add(societyCountListener);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Every listener in all five lists is released, then the lists are cleared. A later Setup then
    /// starts from empty lists, instead of appending duplicates that would shift the indices
    /// Deserialize relies on.
    /// </summary>
    public void Release()
    {
        isSetup = false;
        foreach (var timingListener in globalTriggerTimingListeners)
        {
            timingListener.Release();
        }
        globalTriggerTimingListeners.Clear();

        foreach (var timingListener in unitTriggerTimingListeners)
        {
            timingListener.Release();
        }
        unitTriggerTimingListeners.Clear();

        foreach (var unitCountListener in unitCountListeners)
        {
            unitCountListener.Release();
        }
        unitCountListeners.Clear();

        foreach (var globalCountListener in globalCountListeners)
        {
            globalCountListener.Release();
        }
        globalCountListeners.Clear();

        foreach (var societyCountListener in societyCountListeners)
        {
            societyCountListener.Release();
        }
        societyCountListeners.Clear();
    }

    /// <summary>
    /// Tags 1 to 6 identify fields in saved data, so changing them changes how existing saves are
    /// read.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)] public bool isSetup;
        [ProtoBuf.ProtoMember(2)] public List<GlobalTriggerTimingListener.Data> globalTriggerTimingListeners = new List<GlobalTriggerTimingListener.Data>();
        [ProtoBuf.ProtoMember(3)] public List<AnyUnitTriggerTimingListener.Data> unitTriggerTimingListeners = new List<AnyUnitTriggerTimingListener.Data>();
        [ProtoBuf.ProtoMember(4)] public List<AnyUnitCountListener.Data> unitCountListeners = new List<AnyUnitCountListener.Data>();
        [ProtoBuf.ProtoMember(5)] public List<SocietyCountListener.Data> societyCountListeners = new List<SocietyCountListener.Data>();
        [ProtoBuf.ProtoMember(6)] public List<GlobalCountListener.Data> globalCountListeners = new List<GlobalCountListener.Data>();
    }

    /// <summary>
    /// Each list is saved in its current order. That order is what Deserialize later pairs with the
    /// rebuilt listeners.
    /// </summary>
    public Data Serialize()
    {
        return new Data
        {
            isSetup = this.isSetup,
            globalTriggerTimingListeners = globalTriggerTimingListeners.Select(a => a.Serialize()).ToList(),
            unitTriggerTimingListeners = unitTriggerTimingListeners.Select(a => a.Serialize()).ToList(),
            unitCountListeners = unitCountListeners.Select(a => a.Serialize()).ToList(),
            societyCountListeners = societyCountListeners.Select(a => a.Serialize()).ToList(),
            globalCountListeners = globalCountListeners.Select(a => a.Serialize()).ToList(),
        };
    }

    public void Deserialize(Data data)
    {
        // Null data leaves the handler exactly as it was.
        if (data == null) return;

        if (data.isSetup)
        {
            // Setup(true) rebuilds the listeners from passiveAbilities in the same order as the
            // save, without firing the one-shot Setup triggers. When the save was not set up, the
            // loops below only touch listeners that already exist.
            Setup(true);
        }

        // Saved entries are paired by index, and each loop stops at the shorter list. For example,
        // 3 rebuilt listeners and 2 saved entries restore the first two, and the third keeps its
        // fresh state. This depends on passiveAbilities having the same content and order as when
        // the data was saved.
        for (int i = 0; i < globalTriggerTimingListeners.Count && i < data.globalTriggerTimingListeners.Count; i++)
        {
            globalTriggerTimingListeners[i].Deserialize(data.globalTriggerTimingListeners[i]);
        }
        
        for (int i = 0; i < unitTriggerTimingListeners.Count && i < data.unitTriggerTimingListeners.Count; i++)
        {
            unitTriggerTimingListeners[i].Deserialize(data.unitTriggerTimingListeners[i]);
        }
        
        for (int i = 0; i < unitCountListeners.Count && i < data.unitCountListeners.Count; i++)
        {
            unitCountListeners[i].Deserialize(data.unitCountListeners[i]);
        }
     
        for (int i = 0; i < societyCountListeners.Count && i < data.societyCountListeners.Count; i++)
        {
            societyCountListeners[i].Deserialize(data.societyCountListeners[i]);
        }

        for (int i = 0; i < globalCountListeners.Count && i < data.globalCountListeners.Count; i++)
        {
            globalCountListeners[i].Deserialize(data.globalCountListeners[i]);
        }
    }

}
