/*
 * Runs one natural disaster from spawn to removal. Init sets up tickers and base values from the
 * config, and Spawn starts the effects, sounds, camera shake and Setup-triggered abilities. After
 * that, LogicUpdate fires key-interval abilities, moves and steers the disaster, and ages it until
 * its lifetime callback asks the controller to destroy it. Abilities go through TriggerAbility,
 * which filters them by age ratio, scales their range and queues a delayed action holding the
 * ability's index. TriggerEffect resolves that index later and applies effects by trigger type.
 * Blackboard lookups combine a parent board with the config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class NaturalDisaster : IDamageProvider, IBlackboard, IAbilityEffector
{
    /// <summary>
    /// Assigned from NaturalDisasterControl's counter and used as its dictionary key.
    /// </summary>
    public int id;

    public Config_NaturalDisaster config;

    /// <summary>
    /// One entry for each ability with a PassKeyDuration trigger type: value1 is the blackboard key
    /// taken from parameter 0, value2 the ability, and value3 that ability's own ticker.
    /// </summary>
    public List<SerializableData<string, NaturalDisasterAbility, Ticker>> passKeyDurationTickers;
    public Ticker durationTicker;

    /// <summary>
    /// Set by the controller at spawn and never replaced by Init; ModifyRangeValueModifier adds to
    /// it.
    /// </summary>
    public ValueModifier rangeModifier;
    public ValueModifier durationModifier;

    /// <summary>
    /// view and soundSource are set by pool OnEnable callbacks and cleared by OnDisable, so the
    /// null checks elsewhere tell whether they are currently live.
    /// </summary>
    public ManualFX view;
    /// <summary>
    /// Pooled handle of the looping sound; Destroy releases it.
    /// </summary>
    public ObjectState<GameModules.SoundModule.SoundSource> soundSourceObj;
    public GameModules.SoundModule.SoundSource soundSource;

    /// <summary>
    /// Both start from the config in Init and grow when the disaster kills a human in OnKill.
    /// </summary>
    public float baseDuration;
    public float baseRange;

    public Vector2 currentPos;
    public float currentAngle;
    /// <summary>
    /// Heading the disaster turns toward; it starts at 0 because Init does not set it.
    /// </summary>
    public float targetAngle;

    /// <summary>
    /// Blackboard passed in at spawn; the IBlackboard members consult it together with the config.
    /// </summary>
    public IBlackboard parentBoard;

    /// <summary>
    /// Set only by Destroy.
    /// </summary>
    public bool isOver;

    #region Get

    /// <summary>
    /// Rotates the X axis by currentAngle degrees around Z; for example, 90 gives about (0, 1). Map
    /// x maps to world x and map y to world z.
    /// </summary>
    public Vector2 MoveDir => Quaternion.Euler(0, 0, currentAngle) * Vector2.right;

    /// <summary>
    /// Sums the disaster's own modifier, the global disaster modifier and the per-config modifier
    /// (GetValueOrCreate adds an entry if the config has none), then applies the total to
    /// baseDuration. This is recomputed on every read, so changes take effect on the next tick.
    /// </summary>
    public float Duration => (durationModifier + AbilityControl.AbilityLinker.naturalDisasterDuration + AbilityControl.AbilityLinker.naturalDisasterDurationDict.GetValueOrCreate(config)).Modify(baseDuration);

    /// <summary>
    /// 現在年齢率
    /// </summary>
    public float DurationRatio => durationTicker.currentValue / Duration;

    /// <summary>
    /// The config's range modifier plus the runtime one, applied to baseRange.
    /// </summary>
    public float Range => (config.RangeModifier + rangeModifier).Modify(baseRange);

    #endregion

    /// <summary>
    /// Needs config to be assigned first, and must run before Spawn, which reads Range and the
    /// tickers.
    /// </summary>
    public void Init()
    {
        passKeyDurationTickers = new List<SerializableData<string, NaturalDisasterAbility, Ticker>>();
        foreach (NaturalDisasterAbility ability in config.abilities)
        {
            // Only the three PassKeyDuration variants get a ticker; other trigger types fire
            // through Trigger or OnKill.
            switch (ability.triggerEntry.Entry.Type)
            {
                case NaturalDisasterTriggerType.PassKeyDuration:
                case NaturalDisasterTriggerType.PassKeyDuration_UnitCollection:
                case NaturalDisasterTriggerType.PassKeyDuration_CellCollection:
                    // Parameter 0 holds the key string for these types, so their other parameters
                    // sit one index later (see TriggerEffect).
                    passKeyDurationTickers.Add(new SerializableData<string, NaturalDisasterAbility, Ticker>(ability.triggerEntry.Entry.parameters[0].strValue, ability, new Ticker(Level.LogicHour)));
                    break;
            }
        }

        durationTicker = new Ticker(Level.LogicHour);

        baseDuration = config.hourDuration;
        baseRange = config.range;
        // Random starting heading drawn from the level's random source.
        currentAngle = Level.I.levelRandom.Next(0, 360);

        durationModifier = new ValueModifier();
    }

    public void Spawn()
    {
        // The looping FX is spawned first; the awake FX and sounds below are one-shots placed at
        // the same spot.
        SpawnFX();

        //発動エフェクト
        if (config.awakeFxPrefab != null)
        {
            ObjectPoolManager.Instance.Get<ManualFX>(config.awakeFxPrefab).OnEnable((Action<ManualFX>)(a =>
            {
                a.transform.position = new Vector3(currentPos.x, 0, currentPos.y);
                a.SetSize(Range);
            })).StartUpImmediately();
        }

        // Setup abilities still pass through TriggerAbility's age-ratio filter.
        Trigger(NaturalDisasterTriggerType.Setup);
        Trigger(NaturalDisasterTriggerType.Setup_UnitCollection);
        Trigger(NaturalDisasterTriggerType.Setup_CellCollection);

        if (config.cameraShake != null)
        {
            // Registered under config.name so Destroy can cancel a looping shake with the same
            // key.
            PlayerControl.I.CameraShake.RegisterShake(config.name, config.cameraShake);
        }

        if (config.soundEffect != null)
        {
            // Volume or size scale is Range / config.range, so it is 1 when the range is
            // unmodified; for example, range 4 with config range 2 gives 2. Storing the source on
            // enable and clearing it on disable lets OnRangeChange and ViewUpdate skip it when
            // inactive.
            soundSourceObj = SoundManager.Instance.PlaySoundEffect(config.soundEffect, true, true, Range / config.range)
                                .OnEnable((Action<GameModules.SoundModule.SoundSource>)(
                                a =>
                                {
                                    soundSource = a;
                                    a.transform.position = new Vector3(currentPos.x, 0, currentPos.y);
                                }))
                                .OnDisable((Action<GameModules.SoundModule.SoundSource>)(_ => soundSource = null));
        }

        if (config.awakeSoundEffect)
        {
            // One-shot sound, so no reference to it is kept.
            SoundManager.Instance.PlaySoundEffect(config.awakeSoundEffect, false, false, Range / config.range).OnEnable((Action<GameModules.SoundModule.SoundSource>)(a =>
                                {
                                    a.transform.position = new Vector3(currentPos.x, 0, currentPos.y);
                                }));
        }
    }

    /// <summary>
    /// Deserialize also calls this to rebuild the view after loading, without replaying Setup
    /// triggers or sounds.
    /// </summary>
    public void SpawnFX()
    {
        if (config.fxPrefab != null)
        {
            ObjectPoolManager.Instance.Get<ManualFX>(config.fxPrefab).OnEnable((Action<ManualFX>)(a =>
                {
                    view = a;
                    a.transform.position = new Vector3(currentPos.x, 0, currentPos.y);
                    a.SetSize(Range);
                })).OnDisable(_ => view = null).StartUpImmediately();
        }
    }

    public void ModifyRangeValueModifier(ValueModifier _modify)
    {
        rangeModifier += _modify;
        OnRangeChange();
    }

    /// <summary>
    /// Keeps the view size and sound scale in line with Range; called after a modifier change and
    /// after a kill grows baseRange.
    /// </summary>
    private void OnRangeChange()
    {
        if (view != null)
        {
            view.SetSize(Range);
        }
        if (soundSource != null)
        {
            soundSource.SetScale(Range / config.range);
        }
    }

    /// <summary>
    /// 自然災害を消滅
    /// </summary>
    public void Destroy()
    {
        // The view is stopped rather than released. Only a looping shake is cancelled, since a
        // one-shot ends by itself. Nulling soundSourceObj stops a second Destroy from releasing it
        // again.
        isOver = true;

        if (view != null)
        {
            view.Stop();
        }

        if (config.cameraShake != null && config.cameraShake.isLoop)
        {
            PlayerControl.I.CameraShake.CancelShake(config.name);
        }

        if (soundSourceObj != null)
        {
            soundSourceObj.Release();
            soundSourceObj = null;
        }
    }

    public void LogicUpdate()
    {
        //キーで発生
        foreach (SerializableData<string, NaturalDisasterAbility, Ticker> ticker in passKeyDurationTickers)
        {
            // Each ability's interval is the blackboard float for its key, resolved through this
            // object's IBlackboard members. TriggerAbility is passed as the callback.
            ticker.value3.Tick(((IBlackboard)this).GetModifiableValue_Float(ticker.value1), () => TriggerAbility(ticker.value2));
        }

        //動作
        if (config.isMovement)
        {
            // Distance per step is moveSpeed × LogicHour × realTimeToHour along MoveDir.
            currentPos += MoveDir * config.moveSpeed * Level.LogicHour * Config_Level.I.realTimeToHour;

            if (view != null)
            {
                // Snaps the view to the logical position each logic step; ViewUpdate extrapolates
                // between steps.
                view.transform.position = new Vector3(currentPos.x, 0, currentPos.y);
            }

            // Turns at most rotSpeed × LogicHour degrees per step. Once the target is reached, a
            // new one is drawn within ±rotMaxAngle of the current angle; for example, 30 with a
            // maximum of 45 gives a target between -15 and 75. Angles are not wrapped.
            currentAngle = Mathf.MoveTowards(currentAngle, targetAngle, config.rotSpeed * Level.LogicHour);
            if (currentAngle == targetAngle)
            {
                targetAngle = (currentAngle + Level.I.levelRandom.Range(-config.rotMaxAngle, config.rotMaxAngle));
            }
        }

        //寿命
        durationTicker.Tick(Duration, () =>
        {
            NaturalDisasterControl.I.DestroyNaturalDisaster(this);
        });
    }

    public void ViewUpdate()
    {
        if (view != null)
        {
            // Drives the effect's animation by age ratio.
            view.SetTimeLerp(DurationRatio);

            if (config.isMovement)
            {
                // Per-frame extrapolation by deltaTime × moveSpeed; the next LogicUpdate snaps it
                // back to currentPos.
                view.transform.position += Level.deltaTime * new Vector3(MoveDir.x, 0, MoveDir.y) * config.moveSpeed;
            }
        }

        if (soundSource != null && config.isMovement)
        {
            // The sound follows the view when there is one, otherwise the logical position.
            soundSource.transform.position = view != null ? view.transform.position : new Vector3(currentPos.x, 0, currentPos.y);
        }
    }

    /// <summary>
    /// 指定したトリガーの能力を発動させる
    /// </summary>
    public void Trigger(NaturalDisasterTriggerType _triggerType)
    {
        // Fires every ability whose trigger type matches, each through TriggerAbility.
        foreach (NaturalDisasterAbility ability in config.abilities)
        {
            if (ability.triggerEntry.Entry.Type == _triggerType)
            {
                TriggerAbility(ability);
            }
        }
    }

    public void TriggerAbility(NaturalDisasterAbility _ability)
    {
        float ratio = DurationRatio;
        // Skips the ability when the age ratio is outside durationRange, bounds inclusive; for
        // example, (0.5, 1) skips the first half of the lifetime.
        if (ratio < _ability.durationRange.x || ratio > _ability.durationRange.y)
        {
            return;
        }

        // For example, Range 10 × rangeMultiply 0.5 gives 5, and with age ratio 0.4 it becomes 2.
        float range = Range * _ability.rangeMultiply;
        if (_ability.isRangeFollowDurationRatio)
        {
            range *= DurationRatio;
        }

        // The queued action stores the ability's index, the range, times = 1 and the rounded
        // position at trigger time, and calls TriggerEffect after triggerDelay. IndexOf returns
        // the first matching entry.
        InvokeActionControl.I.Invoke(_ability.triggerDelay, InvokeAction.CreateNaturalDisasterEffectAction(this, config.abilities.IndexOf(_ability), range, 1, Vector2Int.RoundToInt(currentPos)));
    }

    public void TriggerEffect(int _index, float _range, float _times, Vector2Int _pos)
    {
        // An index past the end of the ability list does nothing, not even the sound or shake.
        if (_index >= config.abilities.Count)
        {
            return;
        }

        NaturalDisasterAbility ability = config.abilities[_index];

        // Parameter layouts by type: Setup has prob at 0; PassKeyDuration has key 0 and prob 1;
        // the Setup collection types have collection 0 and prob 1; the PassKeyDuration collection
        // types have key 0, collection 1 and prob 2; KillUnit_Cell has checker 0 and prob 1.
        switch (ability.triggerEntry.Entry.Type)
        {
            //災害発生時
            case NaturalDisasterTriggerType.Setup:
                {
                    Prob prob = ability.triggerEntry.Entry.parameters[0].prob;
                    // A single roll decides whether the untargeted effect runs.
                    if (Level.I.rogueRandom.Random(prob.GetProb(this)))
                    {
                        AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, null, null, null, _times, new OnceEffectCallback(this));
                    }
                }
                break;
            //期間経過時
            case NaturalDisasterTriggerType.PassKeyDuration:
                {
                    Prob prob = ability.triggerEntry.Entry.parameters[1].prob;
                    if (Level.I.rogueRandom.Random(prob.GetProb(this)))
                    {
                        AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, null, null, null, _times, new OnceEffectCallback(this));
                    }
                }
                break;
            //範囲内の目標に対して発動
            case NaturalDisasterTriggerType.Setup_UnitCollection:
                {
                    UnitCollection collection = ability.triggerEntry.Entry.parameters[0].unitCollection;
                    Prob prob = ability.triggerEntry.Entry.parameters[1].prob;
                    // Candidates are units within _range of the queued position in the selector's
                    // worlds. The filter passed last keeps only units outside any container that
                    // pass the checker, and each unit acted on rolls prob separately.
                    List<UnitBase> targetUnits = Map.I.GetStraightRangeUnits(collection.unitChecker.unitSelector.Worlds, _pos, _range);

                    collection.collection.CollectionAction(Level.I.rogueRandom, targetUnits,
                                    a =>
                                    {
                                        if (Level.I.rogueRandom.Random(prob.GetProb(this)))
                                        {
                                            AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, a, null, null, _times, new OnceEffectCallback(this));
                                        }
                                    },
                                    this,
                                    a => a.unitLinker.Container == null && a.unitLinker.CheckUnit(collection.unitChecker));
                }
                break;
            //期間経過時 範囲内の目標に対して発動
            case NaturalDisasterTriggerType.PassKeyDuration_UnitCollection:
                {
                    UnitCollection collection = ability.triggerEntry.Entry.parameters[1].unitCollection;
                    Prob prob = ability.triggerEntry.Entry.parameters[2].prob;
                    List<UnitBase> targetUnits = Map.I.GetStraightRangeUnits(collection.unitChecker.unitSelector.Worlds, _pos, _range);

                    collection.collection.CollectionAction(Level.I.rogueRandom, targetUnits,
                                    a =>
                                    {
                                        if (Level.I.rogueRandom.Random(prob.GetProb(this)))
                                        {
                                            AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, a, null, null, _times, new OnceEffectCallback(this));
                                        }
                                    },
                                    this,
                                    a => a.unitLinker.Container == null && a.unitLinker.CheckUnit(collection.unitChecker));
                }
                break;
            //範囲内の地形に対して発動
            case NaturalDisasterTriggerType.Setup_CellCollection:
                {
                    CellCollection cellCollection = ability.triggerEntry.Entry.parameters[0].cellCollection;
                    Prob prob = ability.triggerEntry.Entry.parameters[1].prob;
                    // Candidates are cells within range, filtered by the cell selector; each cell
                    // acted on rolls prob separately.
                    List<MapPoint> targetUnits = Map.I.GetStraightRangeCells(_pos, _range);

                    cellCollection.collection.CollectionAction(Level.I.rogueRandom, targetUnits,
                                    a =>
                                    {
                                        if (Level.I.rogueRandom.Random(prob.GetProb(this)))
                                        {
                                            AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, null, a, null, _times, new OnceEffectCallback(this));
                                        }
                                    },
                                    this,
                                    a => a.SelectCell(cellCollection.cellSelector)
                                    );
                }
                break;
            //期間経過時 範囲内の地形に対して発動
            case NaturalDisasterTriggerType.PassKeyDuration_CellCollection:
                {
                    CellCollection cellCollection = ability.triggerEntry.Entry.parameters[1].cellCollection;
                    Prob prob = ability.triggerEntry.Entry.parameters[2].prob;
                    List<MapPoint> targetUnits = Map.I.GetStraightRangeCells(_pos, _range);

                    cellCollection.collection.CollectionAction(Level.I.rogueRandom, targetUnits,
                                    a =>
                                    {
                                        if (Level.I.rogueRandom.Random(prob.GetProb(this)))
                                        {
                                            AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, null, a, null, _times, new OnceEffectCallback(this));
                                        }
                                    },
                                    this,
                                    a => a.SelectCell(cellCollection.cellSelector)
                                    );
                }
                break;

            //ユニットを倒した瞬間（災害の現在地の地形に対して発動）
            case NaturalDisasterTriggerType.KillUnit_Cell:
                {
                    Prob prob = ability.triggerEntry.Entry.parameters[1].prob;
                    if (Level.I.rogueRandom.Random(prob.GetProb(this)))
                    {
                        // Uses the disaster's position at effect time, not _pos, and skips the
                        // effect when no map point exists there.
                        MapPoint mapPoint = Map.I.GetMapPoint(Vector2Int.RoundToInt(currentPos));
                        if (mapPoint != null)
                        {
                            AbilityControl.I.TriggerEffect(ability.effectEntries.Entries, null, mapPoint, null, _times, new OnceEffectCallback(this));
                        }
                    }
                }
                break;
        }

        // Runs for every valid index, even when the rolls failed or the trigger type has no case
        // above. The shake key is prefixed so it stays separate from the spawn shake.
        if (ability.triggerSoundEffect != null)
        {
            SoundManager.Instance.PlaySoundEffect(ability.triggerSoundEffect, false, false, Range / config.range)
                            .OnEnable((Action<GameModules.SoundModule.SoundSource>)(a => a.transform.position = new Vector3(currentPos.x, 0, currentPos.y)));
        }
        if (ability.triggerCameraShake != null)
        {
            PlayerControl.I.CameraShake.RegisterShake("Trigger" + config.name, ability.triggerCameraShake);
        }
    }

    float? IBlackboard.GetInitialValue_Float(string _key)
    {
        // Returns the parent's value when it is non-null; otherwise the config decides.
        if (parentBoard != null)
        {
            if (parentBoard.GetInitialValue_Float(_key) != null)
            {
                return parentBoard.GetInitialValue_Float(_key);
            }
        }
        return ((IBlackboard)config).GetInitialValue_Float(_key);
    }

    ValueModifier IBlackboard.GetModifier(string _key)
    {
        // The modifiers are additive: the config's plus the parent's when present.
        ValueModifier modifier = ((IBlackboard)config).GetModifier(_key);
        if (parentBoard != null)
        {
            modifier += parentBoard.GetModifier(_key);
        }
        return modifier;
    }

    #region IDamageProvider

    LocalizeText IDamageProvider.DisplayName => config.DisplayName;
    LifeStatus IDamageProvider.LifeStatus => LifeStatus.Alive;

    void IDamageProvider.OnDamage(IDamageReceiver _receiver, int _damage)
    {
        if (_receiver is UnitBase receiveUnit)
        {
            receiveUnit.unitLinker.Invoke(UnitEventType.HurtByNaturalDisaster, config);
        }
    }

    void IDamageProvider.OnKill(IDamageReceiver _receiver)
    {
        if (_receiver is UnitBase receiveUnit)
        {
            foreach (var ability in config.abilities)
            {
                if (ability.triggerEntry.Entry.Type == NaturalDisasterTriggerType.KillUnit_Cell)
                {
                    // Only KillUnit_Cell abilities whose parameter-0 checker matches the victim
                    // are triggered.
                    if (receiveUnit.unitLinker.CheckUnit(ability.triggerEntry.Entry.parameters[0].unitChecker))
                    {
                        TriggerAbility(ability);
                    }
                }
            }

            receiveUnit.unitLinker.Invoke(UnitEventType.DeadByNaturalDisaster, config);

            // Only human kills grow the disaster. The duration gain needs no refresh because
            // Duration is recomputed each tick, but a range gain resizes the view and sound; for
            // example, baseRange 3 with rangeAdd 0.5 becomes 3.5.
            if (receiveUnit.unitLinker.GetUnitBasicType() == UnitBasicType.Human)
            {
                baseDuration += AbilityControl.AbilityLinker.naturalDisasterDurationOnKillDict.GetValueOrDefault(config);
                float rangeAdd = AbilityControl.AbilityLinker.naturalDisasterRangeOnKillDict.GetValueOrDefault(config);
                if (rangeAdd != 0)
                {
                    baseRange += rangeAdd;
                    OnRangeChange();
                }
            }
        }
    }

    #endregion

    #region IAbilityEffector

    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail)
    {
        return config.DisplayName;
    }

    LocalizeText IAbilityEffector.GetLogName()
    {
        return config.DisplayName;
    }

    string IAbilityEffector.GetKey()
    {
        return config.name;
    }
    Vector2Int? IAbilityEffector.Pos => Vector2Int.RoundToInt(currentPos);

    ValueModifier IAbilityEffector.GetDamageModifier(UnitBase _unit)
    {
        // A unit without a society or faith counts as not pagan in the branch below.
        Config_Faith faith = _unit.unitLinker.GetSociety()?.currentFaith;

        ValueModifier valueModifier = new ValueModifier();

        valueModifier += AbilityControl.AbilityLinker.allNaturalDisasterDamage;

        if (faith != null && faith.isPaganism)
        {
            valueModifier += AbilityControl.AbilityLinker.naturalDisasterToPaganismDamage;
        }
        else
        {
            valueModifier += AbilityControl.AbilityLinker.naturalDisasterToNotPaganismDamage;
        }

        // Adds every damage entry keyed to this config whose unit checker accepts the unit.
        foreach (var kvp in AbilityControl.AbilityLinker.naturalDisasterDamageDict.Where(a => a.Key.Item1 == config && _unit.unitLinker.CheckUnit(a.Key.Item2)))
        {
            valueModifier += kvp.Value;
        }

        return valueModifier;
    }

    float IAbilityEffector.GetDurationRatio()
    {
        return DurationRatio;
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Ability references are stored as indices into config.abilities, and config is stored as its
    /// serialized string. View, sound handles and isOver are not saved.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int id;
        [ProtoMember(2)] public string config;
        [ProtoMember(3)] public List<SerializableData<string, int, Ticker>> passKeyDurationTickers = new List<SerializableData<string, int, Ticker>>();
        [ProtoMember(4)] public Ticker durationTicker;
        [ProtoMember(5)] public IBlackboard.Data parentBoard;
        [ProtoMember(6)] public float baseDuration;
        [ProtoMember(7)] public float baseRange;
        [ProtoMember(8)] public Vector2Extend.Data currentPos;
        [ProtoMember(9)] public float currentAngle;
        [ProtoMember(10)] public float targetAngle;

        [ProtoMember(11)] public ValueModifier rangeModifier;
        [ProtoMember(12)] public ValueModifier duractionModifier;
    }

    public Data Serialize()
    {
        Data data = new Data
        {
            id = id,
            config = config?.Serialize(),
            passKeyDurationTickers = passKeyDurationTickers.Select(a => new SerializableData<string, int, Ticker>(a.value1, config.abilities.IndexOf(a.value2), a.value3)).ToList(),
            durationTicker = durationTicker,
            parentBoard = IBlackboard.Serialize(parentBoard),
            baseDuration = baseDuration,
            baseRange = baseRange,
            currentPos = ((Vector2)currentPos).Serialize(),
            currentAngle = currentAngle,
            targetAngle = targetAngle,
            rangeModifier = rangeModifier,
            duractionModifier = durationModifier,
        };

        return data;
    }

    public void Deserialize(Data data)
    {
        id = data.id;

        // The config must be restored first because the ticker indices resolve against its
        // abilities.
        config = ConfigExtend.Deserialize<Config_NaturalDisaster>(data.config);
        passKeyDurationTickers = data.passKeyDurationTickers.Select(a => new SerializableData<string, NaturalDisasterAbility, Ticker>(a.value1, config.abilities[a.value2], a.value3)).ToList();
        durationTicker = data.durationTicker;
        parentBoard = IBlackboard.Deserialize(data.parentBoard);
        baseDuration = data.baseDuration;
        baseRange = data.baseRange;
        currentPos = data.currentPos.Deserialize();
        currentAngle = data.currentAngle;
        targetAngle = data.targetAngle;
        rangeModifier = data.rangeModifier;
        durationModifier = data.duractionModifier;

        // Only the looping effect is rebuilt; sounds, camera shake and Setup triggers are not
        // replayed.
        SpawnFX();
    }

    #endregion
}
