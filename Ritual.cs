/*
 * Runs a ritual unit that recruits humans as praying participants, keeps time counters while it
 * lives, and on death either fires configured ability effects or spawns or ends a natural
 * disaster. Create builds the handlers and registers listeners. Entering the main world calls
 * RitualStart, which hooks trigger listeners. Each CycleUpdate recruits participants, advances the
 * counters, rebuilds the value modifier and may kill the ritual. The AfterDead listener then runs
 * RitualEnd and releases the participants. Effects run in two phases: the first TriggerEffect
 * rolls a probability and schedules a delayed action, which later reaches the index-based
 * overload. On load, DeserializeId must run before Deserialize.
 */
using ProtoBuf;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Ritual : UnitBase, IBlackboard
{
    /// <summary>
    /// Read by Create, so it must be assigned before Create runs.
    /// </summary>
    public Config_Ritual config;
    public HashSet<MapGrid> mapGrids = new HashSet<MapGrid>();
    /// <summary>
    /// Each participant maps to the spot it was sent to when it joined. A participant counts as
    /// praying only while its PivotPos equals that target's CurrentPos.
    /// </summary>
    public Dictionary<UnitBase, IMoveTarget> unitDatas = new Dictionary<UnitBase, IMoveTarget>();
    public UnitHandler unitHandler;
    public AttributeHandler attributeHandler;
    public BuffHandler buffHandler;
    public UnitViewHandler unitViewHandler;
    /// <summary>
    /// Hours the ritual has existed while alive, checked against MaxExistDurationHour for the
    /// timeout death.
    /// </summary>
    public float durationHour;
    /// <summary>
    /// Recomputed every cycle as the number of participants standing on their assigned spot.
    /// </summary>
    public int prayUnitCount;
    /// <summary>
    /// Accumulated participant-hours that decide IsComplete; for example 3 praying units over a
    /// 0.5-hour cycle add 1.5.
    /// </summary>
    public float prayDurationHour;
    /// <summary>
    /// Rebuilt every alive cycle. It scales Range when the config allows it, the ritual count in
    /// TriggerEffect, and the range of a linked natural disaster.
    /// </summary>
    public ValueModifier currentValueModifier = new ValueModifier();
    public NaturalDisaster naturalDisaster;
    [NonSerialized]
    public List<UnitTriggerTimingListener> unitListeners = new List<UnitTriggerTimingListener>();
    public bool IsComplete => prayDurationHour >= config.maxPrayDurationHour;

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public string config;
        [ProtoMember(2)]
        public List<Vector2IntExtend.Data> mapGrids = new List<Vector2IntExtend.Data>();
        [ProtoMember(3)]
        public UnitHandler.Data unitHandler;
        [ProtoMember(4)]
        public UnitViewHandler.Data unitViewHandler;
        [ProtoMember(5)]
        public AttributeHandler.Data attributeHandler;
        [ProtoMember(6)]
        public BuffHandler.Data buffHandler;
        [ProtoMember(7)]
        public List<SerializableKeyValue<int, IMoveTarget.Data>> unitDatas = new List<SerializableKeyValue<int, IMoveTarget.Data>>();
        [ProtoMember(8)]
        public float durationHour;
        [ProtoMember(9)]
        public int prayUnitCount;
        [ProtoMember(10)]
        public float prayDurationHour;
        [ProtoMember(11)]
        public ValueModifier currentValueModifier = new ValueModifier();
        /// <summary>
        /// 0 is written when no natural disaster is linked.
        /// </summary>
        [ProtoMember(12)]
        public int naturalDisaster;
    }

    /// <summary>
    /// Base config range, passed through currentValueModifier only when isRangeExpand is set.
    /// </summary>
    public float Range { get { return config.isRangeExpand ? currentValueModifier.Modify(config.range) : config.range; } }

    /// <summary>
    /// Handlers are built before the listeners so both can use them. Attributes and size come from
    /// config, so config must already be set.
    /// </summary>
    public void Create()
    {
        unitLinker = new UnitLinker(this);
        unitHandler = new UnitHandler(this);
        attributeHandler = new AttributeHandler(this);
        buffHandler = new BuffHandler(this);
        unitViewHandler = new UnitViewHandler(this);

        unitLinker.AddListener<(DamageSourceType, Vector3)>(UnitEventType.AfterDead, (a) =>
        {
            // RitualEnd runs before participants leave and unitDatas is cleared, so
            // End_Participant and Complete_Participant still see the current participants.
            RitualEnd();
            foreach (var item in unitDatas)
            {
                item.Key.unitLinker.LeaveRitual(this);
            }
            unitDatas.Clear();
            // CycleUpdate kills the ritual with the Natural source on timeout or completion. The
            // achievement can therefore only unlock when some other damage source ends the ritual.
            if (a.Item1 != DamageSourceType.Natural)
            {
                if (Config_Achievement.I.judgmentRitual == config)
                    SteamManager.UnlockAchievement(Config_Achievement.I.killJudgmentRitualAchievementKey);
            }
        });
        attributeHandler.healthMax = config.health;
        attributeHandler.lifetime = 10000;
        attributeHandler.currentFaith = config.faith;
        unitHandler.size = config.size;
        // Trigger listeners are hooked only once the unit enters the main world.
        unitLinker.AddListener<bool>(UnitEventType.SpawnInMainWorld, _ => RitualStart());
    }
    /// <summary>
    /// Only Effect-type rituals hook listeners. For every listener type, parameters[0] holds the
    /// timing entries, parameters[1] the unit collection and parameters[2] the probability. The
    /// three cases differ only in which units become targets.
    /// </summary>
    public void RitualStart()
    {
        if (config.effectType == RitualEffectType.Effect)
        {
            foreach (var ability in config.abilities)
            {
                var entry = ability.triggerEntry.Entry;
                var timingType = entry.Type;
                switch (timingType)
                {
                    case RitualTriggerType.UnitTriggerTiming_UnitCollection:
                        UnitTriggerTimingListener listener = new UnitTriggerTimingListener(entry.parameters[0].UnitTriggerTimingEntries, this,
                            (_unit, _target) => (entry.parameters[1].unitCollection).CollectionAction_AllUnit(a => TriggerEffect(ability, a, entry.parameters[2].prob), this));
                        listener.Init();
                        unitListeners.Add(listener);
                        break;
                    case RitualTriggerType.UnitTriggerTiming_Participant:
                        UnitTriggerTimingListener listenerr = new UnitTriggerTimingListener(entry.parameters[0].UnitTriggerTimingEntries, this,
                            (_unit, _target) =>
                            {
                                var collection = entry.parameters[1].unitCollection;
                                // Targets are the participants currently standing on their
                                // assigned spot, as in CycleUpdate's prayer count.
                                var targets = unitDatas.Where(a => a.Key.PivotPos == a.Value.CurrentPos).Select(a => a.Key).ToList();
                                collection.CollectionAction(targets, a => TriggerEffect(ability, a, entry.parameters[2].prob), this);
                            });
                        listenerr.Init();
                        unitListeners.Add(listenerr);
                        break;
                    case RitualTriggerType.UnitTriggerTiming_RangeUnitCollection:
                        UnitTriggerTimingListener listenerrr = new UnitTriggerTimingListener(entry.parameters[0].UnitTriggerTimingEntries, this,
                            (_unit, _target) =>
                            {
                                var collectionParam = entry.parameters[1].unitCollection;
                                // Takes units within the modified Range around CenterPos, limited
                                // to the worlds of the collection's selector.
                                var units = Map.I.GetStraightRangeUnits(collectionParam.unitChecker.unitSelector.Worlds, CenterPos, Range);
                                collectionParam.collection.CollectionAction(Level.I.levelRandom, units, a => TriggerEffect(ability, a, entry.parameters[2].prob), this,
                                    a => a.unitLinker.Container == null && a.unitLinker.CheckUnit(collectionParam.unitChecker));
                            });
                        listenerrr.Init();
                        unitListeners.Add(listenerrr);
                        break;
                    default:
                        break;
                }
            }
        }
    }
    /// <summary>
    /// For NaturalDisaster rituals, a non-continuous one spawns its disaster once here, and a
    /// continuous one destroys the disaster it kept alive. For Effect rituals, the Complete
    /// triggers fire before the End triggers, and only when the prayer target was reached.
    /// </summary>
    void RitualEnd()
    {
        switch (config.effectType)
        {
            case RitualEffectType.NaturalDisaster:
                if (!config.isContinuous)
                    SpawnNaturalDisaster();
                else if (naturalDisaster != null)
                    NaturalDisasterControl.I.DestroyNaturalDisaster(naturalDisaster);
                break;
            case RitualEffectType.Effect:
                if (IsComplete)
                {
                    Trigger(RitualTriggerType.Complete);
                    Trigger(RitualTriggerType.Complete_Participant);
                }
                Trigger(RitualTriggerType.End);
                Trigger(RitualTriggerType.End_UnitCollection);
                Trigger(RitualTriggerType.End_Participant);
                break;
        }

        // Listeners are released for both effect types, so no timing callback outlives the ritual.
        foreach (var item in unitListeners)
        {
            item.Release();
        }
        unitListeners.Clear();
    }

    /// <summary>
    /// Nothing below runs unless the ritual is Alive. The steps are: drop invalid participants,
    /// recruit up to the cap, advance the counters, rebuild the modifier, apply biome damage, and
    /// check for death.
    /// </summary>
    public void CycleUpdate()
    {
        unitLinker.CycleUpdate();

        if (unitHandler.LifeStatus == LifeStatus.Alive)
        {
            // Iterates over a copy because RemoveUnit changes the dictionary.
            foreach (var item in unitDatas.ToArray())
            {
                if (!item.Key.unitLinker.CheckUnit(config.prayCallUnitChecker))
                    RemoveUnit(item.Key);
            }

            int maxPrayUnitCount = config.MaxPrayUnitCount;
            if (unitDatas.Count < maxPrayUnitCount)
            {
                if (config.isCallRange)
                {
                    // Converts the call range to grid cells, rounding up; a range of 25 with
                    // gridSize 10 searches 3 cells. The callback returns true once the cap is
                    // reached.
                    Map.I.ActionOnNearestHumans(CenterPos, Mathf.CeilToInt((float)config.PrayCallRange / Config_Level.I.gridSize), _unit =>
                    {
                        if (!unitDatas.ContainsKey(_unit) && _unit.unitLinker.CheckUnit(config.prayCallUnitChecker))
                        {
                            AddUnit(_unit);
                            if (unitDatas.Count >= maxPrayUnitCount)
                                return true;
                        }
                        return false;
                    });
                }
                // Society recruitment fills only the slots left after range recruitment. Both the
                // societies and their humans are shuffled with levelRandom.
                if (config.isCallSociety && unitDatas.Count < maxPrayUnitCount)
                {
                    foreach (var society in SocietyControl.GetSocieties(a => a.CheckSociety(config.societyChecker)).Shuffle(Level.I.levelRandom))
                    {
                        foreach (var item in society.humans.Shuffle(Level.I.levelRandom))
                        {
                            if (unitDatas.Count >= maxPrayUnitCount)
                                break;

                            if (!unitDatas.ContainsKey(item) && item.unitLinker.CheckUnit(config.prayCallUnitChecker))
                            {
                                AddUnit(item);
                            }
                        }
                        if (unitDatas.Count >= maxPrayUnitCount)
                            break;
                    }
                }
            }

            durationHour += unitLinker.GetCycleHour();
            prayUnitCount = unitDatas.Where(a => a.Key.PivotPos == a.Value.CurrentPos).Count();
            // Counts at most maxPrayUnitCount praying units per cycle toward the prayer total.
            prayDurationHour += Mathf.Min(maxPrayUnitCount, prayUnitCount) * unitLinker.GetCycleHour();   //祷告中

            if (prayUnitCount > 0)
            {
                unitViewHandler.TryOpenUnitPanel();
                unitViewHandler.unitPanel?.Show_Ritual(1f);
            }

            // Sums three lerps from a neutral modifier toward their configured maxima. Existing
            // for half of MaxExistDurationHour gives half of existDurationMaxValueModifier.
            var modifier = new ValueModifier()
                + ValueModifier.Lerp(new ValueModifier(), config.existDurationMaxValueModifier, durationHour / config.MaxExistDurationHour)
                + ValueModifier.Lerp(new ValueModifier(), config.prayCountMaxValueModifier, (float)prayUnitCount / config.maxPrayUnitCount)
                + ValueModifier.Lerp(new ValueModifier(), config.prayDurationMaxValueModifier, prayDurationHour / config.maxPrayDurationHour);
            if (config.effectType == RitualEffectType.NaturalDisaster)
            {
                if (config.isContinuous)
                {
                    if (naturalDisaster == null || naturalDisaster.isOver)
                        SpawnNaturalDisaster();
                }
                // Removes the previous cycle's modifier before applying the new one, so the
                // disaster's range modifier is replaced rather than piled up each cycle.
                if (naturalDisaster != null)
                    naturalDisaster.ModifyRangeValueModifier(-currentValueModifier);
                currentValueModifier = modifier;
                if (naturalDisaster != null)
                    naturalDisaster.ModifyRangeValueModifier(currentValueModifier);
            }
            else
            {
                currentValueModifier = modifier;
            }

            if (!config.CheckBiome(PivotPos))
                unitLinker.TakeDamage(Mathf.Max(1, Mathf.RoundToInt(attributeHandler.HealthMax * Config_Level.I.errorBiomeLostHealthRatio)), DamageSourceType.Biome, false);

            // Both timeout and completion end the ritual with the Natural source. That runs the
            // AfterDead listener, and RitualEnd through it.
            if (durationHour >= config.MaxExistDurationHour || IsComplete)
                unitLinker.TryDead(DamageSourceType.Natural, false);
        }
    }

    /// <summary>
    /// Fires every ability whose trigger type matches. Complete and End read the probability from
    /// parameters[0]. The other types read a unit collection from parameters[0] and the probability
    /// from parameters[1].
    /// </summary>
    public void Trigger(RitualTriggerType _timingType)
    {
        foreach (var ability in config.abilities)
        {
            var entry = ability.triggerEntry.Entry;
            if (entry.Type == _timingType)
            {
                var timingType = entry.Type;
                switch (timingType)
                {
                    case RitualTriggerType.Complete:
                        TriggerEffect(ability, this, entry.parameters[0].prob);
                        break;
                    case RitualTriggerType.Complete_Participant:
                        var collection = entry.parameters[0].unitCollection;
                        var targets = unitDatas.Where(a => a.Key.PivotPos == a.Value.CurrentPos).Select(a => a.Key).ToList();
                        collection.CollectionAction(targets, _target => TriggerEffect(ability, _target, entry.parameters[1].prob), this);
                        break;
                    case RitualTriggerType.End:
                        TriggerEffect(ability, this, entry.parameters[0].prob);
                        break;
                    case RitualTriggerType.End_UnitCollection:
                        (entry.parameters[0].unitCollection).CollectionAction_AllUnit(_target => TriggerEffect(ability, _target, entry.parameters[1].prob), this);
                        break;
                    case RitualTriggerType.End_Participant:
                        var collectionn = entry.parameters[0].unitCollection;
                        var targetss = unitDatas.Where(a => a.Key.PivotPos == a.Value.CurrentPos).Select(a => a.Key).ToList();
                        collectionn.CollectionAction(targetss, _target => TriggerEffect(ability, _target, entry.parameters[1].prob), this);
                        break;
                    default:
                        break;
                }
            }
        }
    }
    /// <summary>
    /// The first phase rolls the probability with levelRandom. On success it plays the immediate
    /// effect, sound and animation on the target, then schedules the delayed effect. The effect is
    /// passed as the ability's index in config.abilities and the ritual count, which is 1 unless
    /// the ability asks for the modified count.
    /// </summary>
    public void TriggerEffect(RitualAbility _ability, UnitBase _target, Prob _prob)
    {
        if (Level.I.levelRandom.Random(_prob.GetProb(this)))
        {
            int ritualCount = 1;
            if (_ability.ritualCount == RitualCount.RitualCount)
            {
                ritualCount = currentValueModifier.Modify(ritualCount);
            }
            if (_ability.triggerUnitFX != null)
            {
                ObjectPoolManager.Instance.Get<ManualFX>(_ability.triggerUnitFX, true).OnEnable(a => a.transform.position = _target.ViewPos);
            }
            if (_ability.triggerSound != null)
            {
                SoundManager.Instance.PlaySoundEffect(_ability.triggerSound, false, false, 1, false).OnEnable(a => a.transform.position = _target.ViewPos);
            }
            _target.unitLinker.unitViewHandler.TriggerAnimEvent(_ability.triggerUnitAnim, null);
            float delay = _ability.triggerDelay;
            if(_ability.triggerDelayOffset > 0)
            {
                // The random extra delay comes from rogueRandom, not levelRandom.
                delay += Level.I.rogueRandom.Range(0, _ability.triggerDelayOffset);
            }
            if (_target.unitLinker.moveBehaviorHandler != null)
            {
                // Marks the target busy and schedules the matching unlock at the same delay, so
                // the unit is held until the effect lands.
                _target.unitLinker.moveBehaviorHandler.busyCounter++;
                InvokeActionControl.I.Invoke(delay, InvokeAction.CreateUnlockBusyKeyAction(_target));
            }
            InvokeActionControl.I.Invoke(delay, InvokeAction.CreateRitualEffectAction(this, config.abilities.IndexOf(_ability), _target, ritualCount));
        }
    }
    /// <summary>
    /// The second phase runs when the delayed action fires. It looks the ability up again by index,
    /// plays the delayed feedback, registers a camera shake keyed by the config name, sets the
    /// pagan event timer and flag for screen warnings, and shows a message. It then runs the effect
    /// entries with _times as the multiplier.
    /// </summary>
    public void TriggerEffect(int _index, UnitBase _unit, float _times)
    {
        RitualAbility ability = config.abilities[_index];
        if (ability.triggerDelayUnitFX != null)
        {
            ObjectPoolManager.Instance.Get<ManualFX>(ability.triggerDelayUnitFX, true).OnEnable(a => a.transform.position = _unit.ViewPos);
        }
        if (ability.triggerDelaySound != null)
        {
            SoundManager.Instance.PlaySoundEffect(ability.triggerDelaySound, false, false, 1, false).OnEnable(a => a.transform.position = _unit.ViewPos);
        }
        if (ability.triggerCameraShake != null)
        {
            PlayerControl.I.CameraShake.RegisterShake(config.name, ability.triggerCameraShake);
        }
        if (ability.triggerScreenWarning > 0)
        {
            PaganInvadeControl.I.eventTimer = ability.triggerScreenWarning;
            PaganInvadeControl.I.IsPaganEvent = true;
        }
        if (ability.triggerMessage != null)
        {
            UIManager.Instance.GetView<UI_LevelHud>().ScreenTip(ability.triggerMessage.Text.Text);
        }
        AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, _unit, null, null, _times, this);
    }

    /// <summary>
    /// With random grids, the disaster spawns at the first shuffled grid that passes the checker.
    /// If no grid passes, naturalDisaster keeps its previous value. Otherwise it spawns at
    /// CenterPos. Either way it receives the current modifier.
    /// </summary>
    void SpawnNaturalDisaster()
    {
        if (config.isRandomGrid)
        {
            foreach (var grid in Map.I.gridList.GetNewShuffleList(Level.I.levelRandom))
            {
                if (grid.CheckGrid(config.spawnGridChecker))
                {
                    naturalDisaster = NaturalDisasterControl.I.SpawnNaturalDisaster(config.naturalDisaster, grid.CenterPointPos, currentValueModifier, this);
                    return;
                }
            }
        }
        else
        {
            naturalDisaster = NaturalDisasterControl.I.SpawnNaturalDisaster(config.naturalDisaster, CenterPos, currentValueModifier, this);
        }
    }

    /// <summary>
    /// Empty daily hook.
    /// </summary>
    public void OnDayUpdate()
    {
    }

    /// <summary>
    /// The unit joins first. A spot is then searched for from CenterPos, with a limit of 1000 and a
    /// predicate that is true for any cell in posHash. That set holds the other participants' spots
    /// and the ritual's own footprint. Dictionary.Add throws on an existing key, and both callers
    /// check ContainsKey first.
    /// </summary>
    public void AddUnit(UnitBase _unit)
    {
        _unit.unitLinker.JoinRitual(this);

        HashSet<Vector2Int> posHash = new HashSet<Vector2Int>(unitDatas.Select(a => a.Value.CurrentPos));
        posHash.AddRange(config.GetAllPoses(PivotPos));
        Vector2Int movePoint = Map.I.FindNearestStandablePos(_unit.unitLinker.unitConfig.moveTilemapLayer, CenterPos, Vector2Int.one, 1000, a => posHash.Contains(a));
        unitDatas.Add(_unit, new MoveTarget(movePoint));
    }
    /// <summary>
    /// Counterpart to AddUnit; the unit leaves before its entry is removed.
    /// </summary>
    public void RemoveUnit(UnitBase _unit)
    {
        _unit.unitLinker.LeaveRitual(this);
        unitDatas.Remove(_unit);
    }


    public override string ToString()
    {
        return unitLinker.GetFullName();
    }

    public float? GetInitialValue_Float(string _key)
    {
        return config.GetInitialValue_Float(_key);
    }
    public ValueModifier GetModifier(string _key)
    {
        return config.GetModifier(_key);
    }


    /// <summary>
    /// A null config is written as a null string. Units and the disaster are reduced to ids.
    /// </summary>
    public Data Serialize()
    {
        Data data = new Data();
        data.config = config?.Serialize();
        data.mapGrids = mapGrids.Select(a => a.gridPos.Serialize()).ToList();
        data.unitHandler = unitHandler.Serialize();
        data.unitViewHandler = unitViewHandler.Serialize();
        data.attributeHandler = attributeHandler.Serialize();
        data.buffHandler = buffHandler.Serialize();
        data.unitDatas = unitDatas.Select(a => new SerializableKeyValue<int, IMoveTarget.Data>(a.Key.ID, IMoveTarget.Serialize(a.Value))).ToList();
        data.durationHour = durationHour;
        data.prayUnitCount = prayUnitCount;
        data.prayDurationHour = prayDurationHour;
        data.currentValueModifier = currentValueModifier;
        data.naturalDisaster = naturalDisaster == null ? 0 : naturalDisaster.id;
        return data;
    }

    /// <summary>
    /// First load phase. It rebuilds config and calls Create, so the handlers exist before
    /// Deserialize fills them.
    /// </summary>
    public void DeserializeId(Data data)
    {
        config = data.config.Deserialize<Config_Ritual>();
        Create();
    }

    /// <summary>
    /// Requires DeserializeId to have run. Units and natural disasters must already be loaded,
    /// because both are looked up by id here.
    /// </summary>
    public void Deserialize(Data data)
    {
        mapGrids = data.mapGrids.Select(a => Map.I.GetMapGridWithGridPos(a.Deserialize())).ToHashSet();
        unitHandler.Deserialize(data.unitHandler);
        unitViewHandler.Deserialize(data.unitViewHandler);
        attributeHandler.Deserialize(data.attributeHandler);
        buffHandler.Deserialize(data.buffHandler);
        // ToDictionary throws if a unit id appears twice.
        unitDatas = data.unitDatas.ToDictionary(a => UnitControl.I.IdToUnit(a.key), a => IMoveTarget.Deserialize(a.value));
        durationHour = data.durationHour;
        prayUnitCount = data.prayUnitCount;
        prayDurationHour = data.prayDurationHour;
        currentValueModifier = data.currentValueModifier;
        naturalDisaster = NaturalDisasterControl.I.IdToNaturalDisaster(data.naturalDisaster);

        unitLinker.OnAfterDeserialize();
    }
}
