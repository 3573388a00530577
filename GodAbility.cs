/*
 * Holds one god ability owned by the player: its current level config, a passive-ability handler
 * that rolls and queues delayed effects, and a cooldown gate for the active effect. A passive
 * trigger goes through NewHandler's callback, which queues an action carrying this object and the
 * ability's list index; when it fires, TriggerEffect resolves that index and passes the effect
 * entries to AbilityControl. CycleUpdate advances the cooldown and, for natural abilities, sets up
 * or releases the handler as the god's power reaches or leaves its maximum. Upgrade and Downgrade
 * swap the config and rebuild the handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

public class GodAbility : IBackpackItem, IBlackboard, IAbilityEffector
{
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int id;
        [ProtoMember(2)]
        public string config;
        [ProtoMember(3)]
        public PassiveAbilityHandler.Data passiveAbilityHandler;
        [ProtoMember(4)]
        public bool isCoolDown = false;
        [ProtoMember(5)]
        public Ticker coolDownTicker;
        [ProtoMember(6)]
        public bool isNewSign;
    }

    public int id;
    public Config_GodAbility config;
    public PassiveAbilityHandler passiveAbilityHandler;
    public bool isNewSign = true;
    /// <summary>
    /// True means the active effect is available: CanUse requires it, and CycleUpdate only ticks
    /// the cooldown while it is false, setting it back to true when the ticker completes.
    /// </summary>
    public bool isCoolDown = true;
    public Ticker coolDownTicker;

    public bool CanUse { get { return config.IsActive && isCoolDown; } }
    /// <summary>
    /// Active only while the god's power equals its maximum exactly; CycleUpdate uses the same test
    /// to set up and release the handler.
    /// </summary>
    public bool IsNaturalActive { get { return config.isNaturalAbility && PlayerControl.I.godPowers[config.god] == PlayerControl.I.GetGodPowerMax(config.god); } }
    public bool IsMaxLevel { get { return config.NextLevelAbility == null; } }
    public Action OnEffect { get; set; }

    public void Init(Config_GodAbility _config)
    {
        config = _config;
        coolDownTicker = new Ticker(Config_Level.I.abilityUpdateCycleHour * Config_Level.I.realTimeToHour);
        NewHandler();
        // Natural abilities are left unset here for CycleUpdate to set up once power is full. A
        // setup failure is logged with the config as context and does not stop initialisation.
        if(!config.isNaturalAbility)
        {
            try
            {
                passiveAbilityHandler.Setup(false);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex, _config);
            }
        }
    }
    public void NewHandler()
    {
        // The handler calls this when a passive condition fires. The probability is rolled on the
        // rogue random stream and the delay is drawn from triggerDelayRange on the level stream.
        // The effect is queued with the ability's list index and the map point's position, which
        // TriggerEffect turns back into an ability and a MapPoint.
        passiveAbilityHandler = new PassiveAbilityHandler(this, config.passiveAbilities, (_ability, _unit, _mapPoint, _society, _times, _prob) =>
        {
            if (Level.I.rogueRandom.Random(_prob.GetProb(this)))
            {
                var delayTime = Level.I.levelRandom.Range(_ability.triggerDelayRange.x, _ability.triggerDelayRange.y);
                InvokeActionControl.I.Invoke(delayTime, InvokeAction.CreateGodAbilityEffectAction(this, passiveAbilityHandler.passiveAbilities.IndexOf(_ability), _unit, _mapPoint?.pos, _society, _times));
                _ability.TriggerOnUnit(delayTime, _unit);
            }
        }, () => config.DisplayName.Text);
    }
    public void TriggerEffect(int _index, UnitBase _unit, Vector2Int? _pos, Society _society, float _times)
    {
        // A queued action can arrive after Release has cleared the handler; it is then dropped.
        if (passiveAbilityHandler == null) return;
        var ability = passiveAbilityHandler.passiveAbilities[_index];
        AbilityControl.I.TriggerEffect(ability.triggerEffectEntries.Entries, _unit, _pos == null ? null : Map.I.GetMapPoint(_pos.Value), _society, _times, this);
    }

    public void Release()
    {
        if (passiveAbilityHandler != null)
        {
            passiveAbilityHandler.Release();
            passiveAbilityHandler = null;
        }
    }
    public void CycleUpdate()
    {
        if (config.IsActive && !isCoolDown)
        {
            coolDownTicker.TickOnce(config.Cd, () =>
            {
                CoolDown();
                coolDownTicker.Clear();
            });
        }
        if (config.isNaturalAbility)
        {
            // Power exactly at max sets the handler up and anything below releases it; with a max
            // of 100, power 100 sets up and 99 releases.
            if(!passiveAbilityHandler.isSetup && PlayerControl.I.godPowers[config.god] == PlayerControl.I.GetGodPowerMax(config.god))
            {
                passiveAbilityHandler.Setup();
            }
            if(passiveAbilityHandler.isSetup && PlayerControl.I.godPowers[config.god] < PlayerControl.I.GetGodPowerMax(config.god))
            {
                passiveAbilityHandler.Release();
            }
        }
    }
    public void CoolDown()
    {
        isCoolDown = true;
    }
    public void ActiveEffect(Vector2Int _pos, List<UnitBase> _units, List<MapPoint> _cells, Society _society, float _abilityEffectRange)
    {
        // The miracle radius is the effect range plus 5, so range 3 gives 8; with isInspireTargets
        // the miracle gets null instead of the unit list.
        if(_abilityEffectRange != 0 && config.isInspire)
        {
            Level.I.TriggerMiracle(_pos, _abilityEffectRange + 5, config.isInspireTargets ? null : _units, config.DisplayName);
        }
        // Targets are used in priority order: units, then cells, then no target. Each unit's
        // effect gets a one-off callback carrying the whole unit list.
        if(_units != null)
        {
            _units.ForEach(_unit =>
            {
                AbilityControl.I.TriggerEffect(config.activeEffectEntries.Entries, _unit, null ,_society, 1, new OnceEffectCallback(this) { effectUnitTargets = _units });
            });
        }
        else if(_cells != null)
        {
            _cells.ForEach(_cell =>
            {
                AbilityControl.I.TriggerEffect(config.activeEffectEntries.Entries, null, _cell, _society, 1, this);
            });
        }
        else
        {
            AbilityControl.I.TriggerEffect(config.activeEffectEntries.Entries, null, null, _society, this);
        }
        if(config.triggerCameraShake != null)
        {
            PlayerControl.I.CameraShake.RegisterShake(config.name, config.triggerCameraShake);
        }
        if(config.triggerSound != null)
        {
            SoundManager.Instance.PlaySoundEffect(config.triggerSound);
        }

        //统计触发技能
        Level.I.LevelLinker.OnGodAbilityUse?.Invoke(config, _units);
    }

    public void Upgrade()
    {
        // The old handler is released before the config changes. A handler for the new level is
        // then built and set up, unless that level is natural, which CycleUpdate handles.
        Release();
        config = config.NextLevelAbility;
        NewHandler();
        if (!config.isNaturalAbility)
        {
            passiveAbilityHandler.Setup();
        }
    }
    public void Downgrade()
    {
        Release();
        config = config.lastLevelAbility;
        NewHandler();
        if (!config.isNaturalAbility)
        {
            passiveAbilityHandler.Setup();
        }
    }

    #region 接口实现
    Config_Detail IBackpackItem.DetailConfig => config;
    IDetailViewData IBackpackItem.DetailViewData => config;
    float? IBlackboard.GetInitialValue_Float(string _key) => ((IBlackboard)config).GetInitialValue_Float(_key);
    ValueModifier IBlackboard.GetModifier(string _key) => ((IBlackboard)config).GetModifier(_key);
    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail) => config.DisplayName;
    LocalizeText IAbilityEffector.GetLogName() => config.DisplayName;
    ValueModifier IAbilityEffector.GetRangeModifier() => RangeModifier;
    ValueModifier IAbilityEffector.GetDamageModifier(UnitBase _unit) => new ValueModifier();
    public ValueModifier RangeModifier
    {
        get
        {
            // Sums the per-base-ability range modifier (created on first access), the global god
            // ability modifier and the modifier of every society in OlympionSocieties.
            ValueModifier _re = AbilityControl.AbilityLinker.godAbilityRangeDict.GetValueOrCreate(config.BaseAbility) + AbilityControl.AbilityLinker.godAbilityRange;
            foreach(Society _society in SocietyControl.I.OlympionSocieties)
            {
                _re += _society.societyLinker.godAbilityRange;
            }
            return _re;
        }
    }
    string IAbilityEffector.GetKey() => config.name;
    #endregion

    public Data Serialize()
    {
        return new Data()
        { 
            id = id,
            config = config.Serialize(),
            passiveAbilityHandler = passiveAbilityHandler == null ? null : passiveAbilityHandler.Serialize(),
            isCoolDown = isCoolDown,
            coolDownTicker = coolDownTicker,
            isNewSign = isNewSign
        };
    }
    public void Deserialize(Data data)
    {
        id = data.id;
        // The level config is restored from its saved string, and a handler is built for it before
        // the handler's saved state is loaded.
        config = data.config.Deserialize<Config_GodAbility>();
        NewHandler();
        passiveAbilityHandler?.Deserialize(data.passiveAbilityHandler);
        isCoolDown = data.isCoolDown;
        coolDownTicker = data.coolDownTicker;
        isNewSign = data.isNewSign;
    }
}
