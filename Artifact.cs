/*
 * Holds one artifact's config and the passive abilities it grants, and turns their triggers into
 * delayed effects. NewHandler builds a PassiveAbilityHandler whose callback rolls the ability's
 * probability on the rogue random stream, draws a delay on the level random stream, and schedules
 * an artifact effect action that refers to the ability by its index in the handler's list. When
 * that action runs, TriggerEffect looks the ability up by that index and sends its effect entries
 * to AbilityControl, with this artifact as the effector. Init or Deserialize must create the
 * handler before Active or Release is called.
 */
using ProtoBuf;

public class Artifact : IBackpackItem, IAbilityEffector, IBlackboard
{
    public int id;
    public int order;
    public Config_Artifact config;

    public bool isActive;
    public PassiveAbilityHandler passiveAbilityHandler;

    public System.Action OnEffect { get; set; }

    public void Init(Config_Artifact _config)
    {
        config = _config;
        NewHandler();
    }

    public void NewHandler()
    {
        // The scheduled action stores an index rather than the ability itself, so the index must
        // still point at the same ability in the handler's list when the action fires.
        passiveAbilityHandler = new PassiveAbilityHandler(this, config.passiveAbilities, (_ability, _unit, _mapPoint, _society, _times, _prob) =>
        {
            if (RandomExtend.Random(Level.I.rogueRandom, _prob.GetProb()))
            {
                float delay = RandomExtend.Range(Level.I.levelRandom, _ability.triggerDelayRange.x, _ability.triggerDelayRange.y);
                InvokeActionControl.I.Invoke(delay, InvokeAction.CreateArtifactEffectAction(
                            this,
                            passiveAbilityHandler.passiveAbilities.IndexOf(_ability),
                            _unit, _mapPoint?.pos, _society, _times));
                // Uses the same delay value as the scheduled effect action above.
                _ability.TriggerOnUnit(delay, _unit);
            }
        });
    }

    public void TriggerEffect(int _index, UnitBase _unit, UnityEngine.Vector2Int? _pos, Society _society, float _times)
    {
        // With no handler there is no ability to look up, so the scheduled effect is dropped.
        if (passiveAbilityHandler == null)
        {
            return;
        }
        PassiveAbility passiveAbility = passiveAbilityHandler.passiveAbilities[_index];
        // A null position means no map point is passed on to the effect.
        AbilityControl.I.TriggerEffect(
            _effectEntrys: passiveAbility.triggerEffectEntries.Entries,
            _unit: _unit,
            _mapPoint: _pos == null ? null : Map.I.GetMapPoint(_pos.Value),
            _society: _society,
            _times: _times,
            _effector: this);
    }

    public void Active(bool _isDeserialize = false)
    {
        isActive = true;
        passiveAbilityHandler.Setup(_isDeserialize);
    }


    public void Release()
    {
        isActive = false;
        passiveAbilityHandler.Release();
    }

    Config_Detail IBackpackItem.DetailConfig => config;

    IDetailViewData IBackpackItem.DetailViewData => config;

    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail)
    {
        return config.DisplayName;
    }

    LocalizeText IAbilityEffector.GetLogName()
    {
        return config.DisplayName;
    }

    public float? GetInitialValue_Float(string _key)
    {
        return ((IBlackboard)config).GetInitialValue_Float(_key);
    }

    public ValueModifier GetModifier(string _key)
    {
        return ((IBlackboard)config).GetModifier(_key);
    }

    string IAbilityEffector.GetKey()
    {
        return config.name;
    }

    public Data Serialize()
    {
        return new Data()
        {
            id = id,
            order = order,
            config = config.Serialize(),
            isActive = isActive,
            passiveAbilityHandler = passiveAbilityHandler.Serialize()
        };
    }

    public void Deserialize(Data data)
    {
        // Config is restored first because NewHandler reads config.passiveAbilities; the handler
        // is rebuilt before its saved state is applied.
        config = data.config.Deserialize<Config_Artifact>();
        id = data.id;
        order = data.order;
        isActive = data.isActive;
        NewHandler();
        passiveAbilityHandler?.Deserialize(data.passiveAbilityHandler);
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int id;
        [ProtoMember(2)]
        public int order;
        [ProtoMember(3)]
        public string config;
        [ProtoMember(4)]
        public bool isActive;
        [ProtoMember(5)]
        public PassiveAbilityHandler.Data passiveAbilityHandler;
    }
}
