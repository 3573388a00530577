/*
 * Holds one pagan ability tied to a faith. It has a passive-ability handler that rolls and queues
 * delayed effects, and, when the config asks for a counter, a unit collector whose size is the
 * Counter. Nothing is built until Init, and Init's flag is saved, so Deserialize rebuilds the
 * handler and collector only for abilities that had been initialised. Queued effects come back
 * through TriggerEffect, which resolves the ability by index and raises OnEffect afterwards.
 */
using ProtoBuf;
using System;
using UnityEngine;

public class PaganAbility : IAbilityEffector
{
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int id;
        [ProtoMember(2)]
        public string config;
        [ProtoMember(3)]
        public string faith;
        [ProtoMember(4)]
        public bool isInit = false;
        [ProtoMember(5)]
        public PassiveAbilityHandler.Data passiveAbilityHandler;
        [ProtoMember(7)]
        public UnitSelectorCollector.Data counterUnitSelectorCollector;
    }

    public int id;
    public Config_PaganAbility config;
    public Config_Faith faith;
    public bool isInit = false;
    public PassiveAbilityHandler passiveAbilityHandler;
    public UnitSelectorCollector counterUnitSelectorCollector;
    /// <summary>
    /// Zero when the config has no counter; otherwise it is the number of units the collector
    /// currently holds.
    /// </summary>
    public int Counter { get { return config.withCounter ? counterUnitSelectorCollector.units.Count : 0; } }

    public Action OnCounterChange { get; set; }
    public Action OnEffect { get; set; }

    public PaganAbility() { }
    public PaganAbility(Config_PaganAbility _config, Config_Faith _faith)
    {
        config = _config;
        faith = _faith;
    }
    public void Init()
    {
        isInit = true;
        NewHandler();
    }

    public void NewHandler()
    {
        // The probability is rolled on the rogue stream with no effector passed to GetProb, the
        // delay is drawn from triggerDelayRange, and the effect is queued by list index and
        // position. No display-name provider is given.
        passiveAbilityHandler = new PassiveAbilityHandler(this, config.passiveAbilities, (_ability, _unit, _mapPoint, _society, _times, _prob) =>
        {
            if (Level.I.rogueRandom.Random(_prob.GetProb(null)))
            {
                var delayTime = Level.I.levelRandom.Range(_ability.triggerDelayRange.x, _ability.triggerDelayRange.y);
                InvokeActionControl.I.Invoke(delayTime, InvokeAction.CreatePaganAbilityEffectAction(this, passiveAbilityHandler.passiveAbilities.IndexOf(_ability), _unit, _mapPoint?.pos, _society, _times));
                _ability.TriggerOnUnit(delayTime, _unit);
            }
        }, null);
        if (config.withCounter)
        {
            // Both collector callbacks ignore their unit and only raise OnCounterChange.
            counterUnitSelectorCollector = new UnitSelectorCollector(config.counterUnitSelecter, _ => OnCounterChange?.Invoke(), _ => OnCounterChange?.Invoke());
        }
    }

    public void Release()
    {
        if (passiveAbilityHandler != null)
        {
            passiveAbilityHandler.Release();
            passiveAbilityHandler = null;
        }
        if (counterUnitSelectorCollector != null) { counterUnitSelectorCollector.Release(); counterUnitSelectorCollector = null; }
    }

    public void TriggerEffect(int _index, UnitBase _unit, Vector2Int? _pos, Society _society, float _times)
    {
        // Effects queued before Release are dropped once the handler has been cleared.
        if (passiveAbilityHandler == null) return;
        var ability = passiveAbilityHandler.passiveAbilities[_index];
        AbilityControl.I.TriggerEffect(ability.triggerEffectEntries.Entries, _unit, _pos == null ? null : Map.I.GetMapPoint(_pos.Value), _society, _times, this);
        OnEffect?.Invoke();
    }

    public Data Serialize()
    {
        return new Data()
        {
            id = id,
            config = config.Serialize(),
            faith = faith.Serialize(),
            isInit = isInit,
            passiveAbilityHandler = passiveAbilityHandler == null ? null : passiveAbilityHandler.Serialize(),
            counterUnitSelectorCollector = counterUnitSelectorCollector?.Serialize()
        };
    }
    public void Deserialize(Data data)
    {
        id = data.id;
        config = data.config.Deserialize<Config_PaganAbility>();
        faith = data.faith.Deserialize<Config_Faith>();
        // Data saved before Init restores config and faith only, with no handler or collector.
        if (data.isInit)
        {
            Init();
            passiveAbilityHandler?.Deserialize(data.passiveAbilityHandler);
            counterUnitSelectorCollector?.Deserialize(data.counterUnitSelectorCollector);
        }
    }

    #region 接口实现
    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail) => config.DisplayName;
    LocalizeText IAbilityEffector.GetLogName() => config.DisplayName;
    Config_Faith IAbilityEffector.GetFaith() => faith;
    string IAbilityEffector.GetKey() => config.name;
    #endregion
}
