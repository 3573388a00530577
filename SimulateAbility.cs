/*
 * Runs the passive abilities of a simulation config as an ability source. For each trigger the
 * handler reports, it rolls the chance and, on success, queues a delayed action. That action later
 * calls TriggerEffect with the ability's index and position, which are resolved back to the
 * ability and map point. After Release drops the handler, queued calls do nothing.
 */
using System;
using ProtoBuf;

public class SimulateAbility : IAbilityEffector
{
    public int id;
    public Config_SimulateAbility config;

    public PassiveAbilityHandler passiveAbilityHandler;

    public void Init(Config_SimulateAbility _config)
    {
        config = _config;
        NewHandler();
    }

    public void NewHandler()
    {
        passiveAbilityHandler = new PassiveAbilityHandler(this, config.passiveAbilities, (_ability, _unit, _mapPoint, _society, _times, _prob) =>
        {
            // The chance uses rogueRandom while the delay uses levelRandom, so the two rolls draw
            // from separate sources.
            if (RandomExtend.Random(Level.I.rogueRandom, _prob.GetProb(null)))
            {
                var delay = RandomExtend.Range(Level.I.levelRandom, _ability.triggerDelayRange.x, _ability.triggerDelayRange.y);
                // The action refers to the ability by its index in the handler's list and to the
                // point by its position, so TriggerEffect depends on that list keeping its order.
                InvokeActionControl.I.Invoke(delay, InvokeAction.CreateSimulateAbilityEffectAction(this, passiveAbilityHandler.passiveAbilities.IndexOf(_ability), _unit, _mapPoint == null ? (UnityEngine.Vector2Int?)null : _mapPoint.pos, _society, _times));
                _ability.TriggerOnUnit(delay, _unit);
            }

        });
    }


    public void TriggerEffect(int _index, UnitBase _unit, UnityEngine.Vector2Int? _pos, Society _society, float _times)
    {
        if (passiveAbilityHandler == null)
        {
            return;
        }
        PassiveAbility ability = passiveAbilityHandler.passiveAbilities[_index];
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

    public Data Serialize()
    {
        return new Data()
        {
            id = id,
            config = ConfigExtend.Serialize(config),
            passiveAbilityHandler = passiveAbilityHandler?.Serialize()
        };
    }

    public void Deserialize(Data data)
    {
        id = data.id;
        config = ConfigExtend.Deserialize<Config_SimulateAbility>(data.config);
        // A new handler must exist before its saved state can be applied.
        NewHandler();
        passiveAbilityHandler?.Deserialize(data.passiveAbilityHandler);
    }

    /// <summary>
    /// Both the display name and the log name return the config's DisplayName.
    /// </summary>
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

    [ProtoContract()]
    public class Data
    {
        [ProtoMember(1)]
        public int id;

        [ProtoMember(2)]
        public string config;

        [ProtoMember(3)]
        public PassiveAbilityHandler.Data passiveAbilityHandler;
    }
}
