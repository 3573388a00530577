/*
 * A status effect attached to one unit that stacks in layers from 0 to config.maxLayer. Its config
 * abilities either fire effects on trigger events or hold ongoing state effects while at least one
 * layer is present. Setup sets the holder, creates the duration ticker, raises the layer to 1
 * (which activates the state abilities), fires the Setup abilities and then registers the hour and
 * trigger listeners. Remove drops the layer to 0 and releases those listeners. Each hour that
 * passes can spread the buff to nearby units and advances the ticker, which removes one layer per
 * completed duration and removes the buff when no layers remain.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

[System.Serializable]
public class Buff : IDamageProvider, IAbilityEffector, IBlackboard
{
    /// <summary>
    /// Filled by RegisterTriggerTiming; Remove releases and clears both lists.
    /// </summary>
    public List<UnitTriggerTimingListener> unitListeners = new List<UnitTriggerTimingListener>();
    public List<GlobalTriggerTimingListener> globalListeners = new List<GlobalTriggerTimingListener>();
    /// <summary>
    /// One listener per Hold_Global ability, present only while that ability's state effect is
    /// active.
    /// </summary>
    public Dictionary<BuffAbility, GlobalCountListener> globalCountListeners = new Dictionary<BuffAbility, GlobalCountListener>();
    public UnitBase holder;
    public Config_Buff config;
    public Ticker endTicker;
    public int layer;
    public float customDuration;
    public ManualFX fxLifeTime;
    /// <summary>
    /// Example: view size 1, layer 3 and layerSize 0.2 give 1.6; with fxSizeIgnoreViewSize set, the
    /// base is 1 instead of the view size.
    /// </summary>
    public float FxScale => (config.fxSizeIgnoreViewSize ? 1 : holder.unitLinker.ViewSize) + layer * config.layerSize;
    public int Layer
    {
        get
        {
            return layer;
        }
        set
        {
            // Values are clamped to 0..maxLayer, so Layer++ at the cap or Layer-- at zero changes
            // nothing and fires nothing.
            int targetLayer = Mathf.Clamp(value, 0, config.maxLayer);
            if (targetLayer != layer)
            {
                // State effects are undone at the old layer and reapplied at the new one because
                // their amounts can scale with the layer; going from 2 to 3 removes effects worth
                // 2 and applies effects worth 3.
                if (layer != 0)
                {
                    DisActiveState();
                }
                layer = targetLayer;
                if (layer != 0)
                {
                    ActiveState();
                }
                // OnLayerMax fires on every change that lands on the cap, including the first
                // Setup when maxLayer is 1.
                if (IsMaxLayer)
                {
                    Trigger(BuffTriggerType.OnLayerMax, holder);
                }
                holder.unitLinker.BuffChange();
                OnViewSizeChange();
                holder.unitLinker.Invoke(UnitEventType.BuffLayerChanged, this);
            }
        }
    }
    public bool IsMaxLayer => layer == config.maxLayer;
    public string Description
    {
        get
        {
            string retValue = "";
            DurationType durationType = config.durationType;
            switch (durationType)
            {
                case DurationType.Duration:
                case DurationType.CustomDuration:
                    {
                        // Timed buffs append elapsed and total hours, for example "(2.0/5.0)".
                        retValue += $"{config.Description.Text}\n({endTicker.currentValue:0.0}/{HourDuration:0.0})";
                        break;
                    }
                default:
                    {
                        retValue += config.Description.Text;
                        break;
                    }
            }
            return retValue;
        }
    }
    public float HourDuration
    {
        get
        {
            switch (config.durationType)
            {
                case DurationType.Duration:
                    return config.HourDuration;
                case DurationType.CustomDuration:
                    return customDuration;
                case DurationType.Loop:
                    // Loop buffs report an effectively endless duration; any other type not listed
                    // reports -1.
                    return float.MaxValue;
                default:
                    return -1;
            }
        }
    }
    public float RemainDurationRatio
    {
        get
        {
            // Loop buffs always show as full; otherwise 2 of 5 hours elapsed gives 0.6.
            if (config.durationType == DurationType.Loop)
            {
                return 1;
            }
            return 1 - (endTicker.currentValue / HourDuration);
        }
    }
    public System.Action OnEffect { get; set; }
    public Buff()
    {

    }

    public Buff(
        Config_Buff _config,
        float _customDuration = 0
    )
    {
        config = _config;
        customDuration = _customDuration;
    }
    public void Setup(UnitBase _holder)
    {
        holder = _holder;
        endTicker = new Ticker(1);
        // The layer is raised to 1 before the Setup trigger, so state effects are already active
        // and layer-scaled counts use 1 when the Setup abilities fire.
        Layer = 1;
        Trigger(BuffTriggerType.Setup, holder);
        RegisterTriggerTiming();
    }

    public void RegisterTriggerTiming()
    {
        holder.unitLinker.AddListener(UnitEventType.PassHour, OnPassHour);
        // Only timing-based trigger types get a listener here; Setup, Remove and the other direct
        // types are fired through Trigger.
        foreach (var ability in config.abilities)
        {
            // 触发效果
            if (ability.triggerEffect)
            {
                switch (ability.triggerEntry.Entry.Type)
                {
                    case BuffTriggerType.UnitTriggerTiming_Self:
                        // The Self variant applies the ability to the unit that the holder's
                        // timing event reports.
                        UnitTriggerTimingListener unitListener1 = new UnitTriggerTimingListener(
                            ability.triggerEntry.Entry.parameters[0].UnitTriggerTimingEntries,
                            holder,
                            (_unit, _target) =>
                            {
                                TriggerEffect(ability, _unit);
                            }
                        );
                        unitListeners.Add(unitListener1);
                        unitListener1.Init();
                        break;
                    case BuffTriggerType.UnitTriggerTiming_Target:
                        // The Target variant applies the ability to the other unit in the event
                        // instead.
                        UnitTriggerTimingListener unitListener2 = new UnitTriggerTimingListener(
                            ability.triggerEntry.Entry.parameters[0].UnitTriggerTimingEntries,
                            holder,
                            (_unit, _target) =>
                            {
                                TriggerEffect(ability, _target);
                            }
                        );
                        unitListeners.Add(unitListener2);
                        unitListener2.Init();
                        break;
                    case BuffTriggerType.GlobalTriggerTiming:
                        // Global timings always apply the ability to the holder and ignore the
                        // unit the event passes.
                        GlobalTriggerTimingListener globalListener = new GlobalTriggerTimingListener(
                            ability.triggerEntry.Entry.parameters[0].GlobalTriggerTimingEntries,
                            _unit =>
                            {
                                TriggerEffect(ability, holder);
                            }
                        );
                        globalListeners.Add(globalListener);
                        globalListener.Init();
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public void Remove(bool _naturalEnd)
    {
        // Setting Layer to 0 undoes every state effect before the removal triggers run.
        Layer = 0;
        // NaturalRemove fires only for a natural end, and always before the general Remove
        // trigger.
        if (_naturalEnd)
        {
            Trigger(BuffTriggerType.NaturalRemove, holder);
        }
        Trigger(BuffTriggerType.Remove, holder);
        foreach (var item in unitListeners)
        {
            item.Release();
        }
        unitListeners.Clear();
        foreach (var item in globalListeners)
        {
            item.Release();
        }
        globalListeners.Clear();
        holder.unitLinker.RemoveListener(UnitEventType.PassHour, OnPassHour);
    }

    public void Reset()
    {
        endTicker.Clear();
    }

    public void OnPassHour()
    {
        // The chance is config.contagiousProb passed through any modifier registered for this
        // config, or through a new ValueModifier when none is registered.
        float prob = (AbilityControl.AbilityLinker.buffContagiousProb.GetValueOrDefault(config) ?? new ValueModifier()).Modify(config.contagiousProb);
        // 每次行动传播
        if ((int)Level.I.hourTime % config.contagiousHour == 0)
        {
            switch (config.contagiousType)
            {
                // Disease reaches only units of the holder's basic type; Burn below reaches any
                // unit in range.
                case ContagiousType.Disease:
                    Vector2Int pos = holder.CenterPos;
                    foreach (var target in Map.I.GetCrossRangeUnits(Config_Level.I.mainWorld, holder.unitLinker.GetUnitBasicType(), pos, config.contagiousRange))
                    {
                        int targetBuffLayer = target.unitLinker.buffHandler.GetBuff(config)?.Layer ?? 0;
                        // The chance scales with the layer gap: base 0.1, holder at 3 and target
                        // at 1 gives 0.2. A target at or above the holder's layer gets 0, and the
                        // holder itself is skipped.
                        float useProb = prob * Mathf.Max(0, Layer - targetBuffLayer);
                        if (target != holder && RandomExtend.Random(Level.I.levelRandom, useProb))
                        {
                            // Each success attaches a new Buff of the same config with
                            // customDuration 0.
                            target.unitLinker.buffHandler.AttachBuff(new Buff(config, 0), 1);
                        }
                    }
                    break;
                case ContagiousType.Burn:
                    Vector2Int burnPos = holder.CenterPos;
                    foreach (var target in Map.I.GetCrossRangeUnits(Config_Level.I.mainWorld, burnPos, config.contagiousRange))
                    {
                        int targetBuffLayer = target.unitLinker.buffHandler.GetBuff(config)?.Layer ?? 0;
                        float targetProb = prob * Mathf.Max(0, Layer - targetBuffLayer);
                        if (target != holder && RandomExtend.Random(Level.I.levelRandom, targetProb))
                        {
                            target.unitLinker.buffHandler.AttachBuff(new Buff(config, 0), 1);
                        }
                    }
                    break;
            }
        }

        // 处理持续
        if (config.durationType != DurationType.Loop)
        {
            // Loop buffs skip this. For timed buffs, the callback given to Tick fires the
            // EveryLayerDone abilities, removes one layer, and asks the buff handler to remove
            // this buff once the layer reaches 0.
            endTicker.Tick(HourDuration, () =>
            {
                Trigger(BuffTriggerType.EveryLayerDone, holder);
                Layer--;
                if (Layer == 0)
                {
                    holder.unitLinker.buffHandler.RemoveBuffs(a => a == this, true);
                }
            });
        }
    }

    /// <summary>
    /// Fires every triggerEffect ability whose trigger type equals the given timing, aimed at the
    /// given unit.
    /// </summary>
    public void Trigger(BuffTriggerType _timingType, UnitBase _unit)
    {
        foreach (var ability in config.abilities)
        {
            if (ability.triggerEffect && ability.triggerEntry.Entry.Type == _timingType)
            {
                TriggerEffect(ability, _unit);
            }
        }
    }

    /// <summary>
    /// Applies every stateEffect ability to the holder with a positive sign; DisActiveState applies
    /// the same abilities with a negative sign, so calls must come in matched pairs.
    /// </summary>
    public void ActiveState()
    {
        foreach (var ability in config.abilities)
        {
            if (ability.stateEffect)
            {
                StateEffect(ability, holder, true);
            }
        }
    }

    public void DisActiveState()
    {
        foreach (var ability in config.abilities)
        {
            if (ability.stateEffect)
            {
                StateEffect(ability, holder, false);
            }
        }
    }

    // Buff只有个体效果
    public void TriggerEffect(BuffAbility _ability, UnitBase _unit)
    {
        // 技能符合单位条件才激活
        if (_unit.unitLinker.CheckUnit(_ability.unitChecker))
        {
            // Direct trigger types keep the probability in parameter 0; timing-based types keep it
            // in parameter 1 because their parameter 0 holds the timing entries.
            Prob prob = null;
            switch (_ability.triggerEntry.Entry.Type)
            {
                case BuffTriggerType.Setup:
                case BuffTriggerType.Remove:
                case BuffTriggerType.OnLayerMax:
                case BuffTriggerType.NaturalRemove:
                case BuffTriggerType.EveryLayerDone:
                    prob = _ability.triggerEntry.Entry.parameters[0].prob;
                    break;
                case BuffTriggerType.UnitTriggerTiming_Self:
                case BuffTriggerType.UnitTriggerTiming_Target:
                case BuffTriggerType.GlobalTriggerTiming:
                    prob = _ability.triggerEntry.Entry.parameters[1].prob;
                    break;
            }
            // 技能是否激活
            if (RandomExtend.Random(Level.I.rogueRandom, prob.GetProb()))
            {
                // Strength is the ability's unit count for this unit times 1 or the current layer;
                // unit count 2 at layer 3 with BuffCount.Layer gives 6.
                AbilityControl.I.TriggerEffect(
                        _ability.effectEntries.Entries,
                        _unit,
                        null,
                        null,
                        _ability.unitCount.GetCount(_unit) * GetCount(_ability.buffCount),
                        this);
                // OnEffect is raised only when the probability roll succeeds.
                OnEffect?.Invoke();
            }
        }
    }

    public void StateEffect(BuffAbility _ability, UnitBase _unit, bool _active)
    {
        // The sign makes a deactivation cancel the matching activation.
        int activeInt = _active ? 1 : -1;
        switch (_ability.buffStateEntry.Entry.Type)
        {
            case BuffStateType.Hold_Unit:
                {
                    AbilityControl.I.EffectToUnit(
                        _ability.buffStateEntry.Entry.parameters[0].EffectToUnitEntries,
                        _unit,
                        activeInt * _ability.unitCount.GetCount(_unit) * GetCount(_ability.buffCount),
                        new EffectCallback(this));
                    break;
                }
            case BuffStateType.Hold_Global:
                // The listener applies the global effect scaled by each change in the global
                // count, and Release reports minus its current count to undo it. Add throws on a
                // duplicate key, so activation and deactivation must alternate for each ability.
                if (_active)
                {
                    globalCountListeners.Add(_ability, new GlobalCountListener(_ability.buffStateEntry.Entry.parameters[0].globalCount,
                        _changeValue =>
                        {
                            AbilityControl.I.EffectToGlobal(
                            _ability.buffStateEntry.Entry.parameters[1].EffectToGlobalEntries,
                            _changeValue * _ability.unitCount.GetCount(_unit) * GetCount(_ability.buffCount),
                            new EffectCallback(this));
                        }));
                }
                else
                {
                    globalCountListeners[_ability].Release();
                    globalCountListeners.Remove(_ability);
                }
                break;
        }
    }

    public int GetCount(BuffCount _buffCount)
    {
        // One gives a fixed multiplier of 1 and Layer gives the current layer; any other value
        // throws.
        switch (_buffCount)
        {
            case BuffCount.One:
                return 1;
            case BuffCount.Layer:
                return layer;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(_buffCount));
        }
    }

    public Detail GetMainDetail()
    {
        return config.GetMainDetail(null, Description);
    }

    public List<Detail> GetSecDetails()
    {
        return config.GetSecDetails();
    }

    public void ShowView()
    {
        // The effect is spawned at most once: nothing happens without a configured effect or while
        // one is already shown.
        if (config.fxLifeTime != null && fxLifeTime == null)
        {
            // When enabled, the pooled effect is placed at the holder, sized by FxScale and, if
            // configured, made to follow the holder's renderer position; its follow function is
            // cleared when it is disabled.
            ObjectPoolManager.Instance.Get<ManualFX>(config.fxLifeTime).OnEnable(a =>
            {
                fxLifeTime = (ManualFX)a;
                a.transform.position = holder.RendererPos;
                ((ManualFX)a).SetSize(FxScale);
                if (config.fxLifeFollowViewPos)
                {
                    ((ManualFX)a).isFollowPos = true;
                    ((ManualFX)a).SetFollowFunc(holder.unitLinker.GetRendererPos);
                }
                ((ManualFX)a).SetFarInvisible();
            }).OnDisable(a =>
            {
                ((ManualFX)a).SetFollowFunc(null);
            }).StartUpImmediately();
        }
    }

    public void HideView()
    {
        if (fxLifeTime != null)
        {
            fxLifeTime.Stop();
            // Clearing the reference lets ShowView spawn a new effect later.
            fxLifeTime = null;
        }
    }

    public void OnViewSizeChange()
    {
        if (fxLifeTime != null)
        {
            fxLifeTime.SetSize(FxScale);
        }
    }

    public Data Serialize()
    {
        return new Data()
        {
            config = config?.Serialize(),
            endTicker = endTicker,
            layer = layer,
            customDuration = customDuration,
            unitListeners = unitListeners.Select(a => a.Serialize()).ToList(),
            globalCountListeners = globalCountListeners.Values.Select(a => a.Serialize()).ToList()
        };
    }

    public void Deserialize(Data data)
    {
        config = data.config.Deserialize<Config_Buff>();
        endTicker = data.endTicker;
        // The field is set directly so that the Layer setter fires no triggers or events; state
        // effects are reapplied and listeners rebuilt before their saved state is laid over them.
        layer = data.layer;
        customDuration = data.customDuration;
        if (Layer > 0)
        {
            ActiveState();
        }
        RegisterTriggerTiming();
        // Only positions present in both the rebuilt list and the saved list are restored; any
        // extra rebuilt listener keeps its fresh state.
        for (int i = 0; i < unitListeners.Count && i < data.unitListeners.Count; i++)
        {
            unitListeners[i].Deserialize(data.unitListeners[i]);
        }
        // Global listeners are paired with the saved data by the order of the dictionary's keys.
        List<BuffAbility> abilities = globalCountListeners.Keys.ToList();
        for (int i = 0; i < globalCountListeners.Count && i < data.globalCountListeners.Count; i++)
        {
            globalCountListeners[abilities[i]].Deserialize(data.globalCountListeners[i]);
        }
    }

    LifeStatus IDamageProvider.LifeStatus => LifeStatus.Alive;
    LocalizeText IDamageProvider.DisplayName => config.DisplayName;

    /// <summary>
    /// Damage from this buff raises HurtByBuff with the config on a receiver that is a unit; any
    /// other receiver gets nothing.
    /// </summary>
    void IDamageProvider.OnDamage(IDamageReceiver _receiver, int _damage)
    {
        (_receiver as UnitBase)?.unitLinker.Invoke(UnitEventType.HurtByBuff, config);
    }

    void IDamageProvider.OnKill(IDamageReceiver _receiver)
    {
    }

    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail)
    {
        if (_withDetail)
        {
            // With detail, the text is the buff name followed by the holder's name in parentheses,
            // filled into placeholders {1} and {0}.
            return new LocalizeText()
            {
                content = "{1}({0})",
                localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>()
                    {
                        new SerializableKeyValue<string, LocalizeText>("0", ((IAbilityEffector)holder).GetDisplayName(_withDetail)),
                        new SerializableKeyValue<string, LocalizeText>("1", config.DisplayName),
                    },
            };
        }
        return config.DisplayName;
    }

    LocalizeText IAbilityEffector.GetLogName()
    {
        return config.DisplayName;
    }

    float? IBlackboard.GetInitialValue_Float(string _key)
    {
        return ((IBlackboard)config).GetInitialValue_Float(_key);
    }

    ValueModifier IBlackboard.GetModifier(string _key)
    {
        return ((IBlackboard)config).GetModifier(_key);
    }

    public string GetKey()
    {
        // Joining the holder's key and the config name gives the same buff config a different key
        // on each holder.
        return ((IAbilityEffector)holder).GetKey() + config.name;
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public string config;
        [ProtoMember(2)]
        public Ticker endTicker;
        [ProtoMember(3)]
        public int layer;
        [ProtoMember(4)]
        public float customDuration;
        [ProtoMember(5)]
        public List<UnitTriggerTimingListener.Data> unitListeners = new List<UnitTriggerTimingListener.Data>();
        [ProtoMember(6)]
        public List<GlobalCountListener.Data> globalCountListeners = new List<GlobalCountListener.Data>();
    }
}
