/*
 * Fires a faith's pagan event. If the event's requirements pass for that faith, it flags a pagan
 * event on the invasion control, shows the trigger text and walks the event's abilities. Each
 * ability's trigger type sets its targets: nothing, units, societies, units within societies, or
 * grid cells. Per target, a probability roll decides whether an effect action is queued after a
 * random delay. Queued actions carry the config and ability index rather than the ability itself,
 * and only config and faith are saved.
 */
using ProtoBuf;
using System;
using System.Linq;

public class PaganEvent : IAbilityEffector
{
    public LocalizeText TriggerDescription
    {
        get
        {
            // The faith's display name fills the Faith sub-text of the config's trigger
            // description.
            var _re = config.TriggerDescription;
            _re.AddSubText("Faith", faith.DisplayName);
            return _re;
        }
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public string config;
        [ProtoMember(2)]
        public string faith;
    }

    public Config_PaganEvent config;
    public Config_Faith faith;

    public PaganEvent() { }
    public PaganEvent(Config_PaganEvent _config, Config_Faith _faith)
    {
        config = _config;
        faith = _faith;
    }

    /// <summary>
    /// 触发事件表现
    /// </summary>
    public void TriggerEvent()
    {
        // When the requirements fail, only the fail sound plays (if one is set); no state changes
        // and nothing is queued.
        if (!Request.IsPass(config.triggerRequestEntriesPackage, faith))
        {
            if (Art_Level.I.uiFailTip != null)
                SoundManager.Instance.PlaySoundEffect(Art_Level.I.uiFailTip, false, false, 1f, true);
            return;
        }

        PaganInvadeControl.I.eventTimer = 2f;
        PaganInvadeControl.I.IsPaganEvent = true;

        UIManager.Instance.GetView<UI_LevelHud>().ScreenTip(TriggerDescription.Text);

        // Trigger parameters are read by position. For Setup, parameter 0 is the prob. The other
        // types keep their collection at 0 and their prob at 1, except
        // Setup_SocietyUnitCollection, where 1 is the unit filter and 2 the prob.
        for (int i = 0; i < config.paganEventAbilities.Count; i++)
        {
            var ability = config.paganEventAbilities[i];
            var type = ability.triggerEntry.Entry.Type;

            switch (type)
            {
                case global::PaganEventTriggerType.Setup:
                    Prob prob_setup = ability.triggerEntry.Entry.parameters[0].prob;
                    // Setup makes a single roll and queues one untargeted effect.
                    if (Level.I.rogueRandom.Random(prob_setup.GetProb(null)))
                    {
                        InvokeActionControl.I.Invoke(Level.I.levelRandom.Range(ability.triggerDelayRange.x, ability.triggerDelayRange.y), InvokeAction.CreatePaganEventEffectAction(config, i, null, null, null, faith));
                    }
                    break;
                case PaganEventTriggerType.Setup_UnitCollection:
                    UnitCollection unitCollection = ability.triggerEntry.Entry.parameters[0].unitCollection;
                    Prob _prob = ability.triggerEntry.Entry.parameters[1].prob;
                    // There is one roll per unit. On success the unit's FX, sound and animation
                    // play at once, while the effect itself waits for the delay.
                    unitCollection.CollectionAction_AllUnit((unitBase) =>
                    {
                        if (Level.I.rogueRandom.Random(_prob.GetProb(null)))
                        {
                            ProcessEffect(ability, unitBase);
                            InvokeActionControl.I.Invoke(Level.I.levelRandom.Range(ability.triggerDelayRange.x, ability.triggerDelayRange.y), InvokeAction.CreatePaganEventEffectAction(config, i, unitBase, null, null, faith));
                        }
                    });
                    break;
                case PaganEventTriggerType.Setup_SocietyCollection:
                    SocietyCollection _societyCollection = ability.triggerEntry.Entry.parameters[0].societyCollection;
                    Prob _prob2 = ability.triggerEntry.Entry.parameters[1].prob;
                    _societyCollection.CollectAllSociety((society) =>
                    {
                        if (Level.I.rogueRandom.Random(_prob2.GetProb(null)))
                            InvokeActionControl.I.Invoke(Level.I.levelRandom.Range(ability.triggerDelayRange.x, ability.triggerDelayRange.y), InvokeAction.CreatePaganEventEffectAction(config, i, null, null, society, faith));
                    });
                    break;
                case PaganEventTriggerType.Setup_SocietyUnitCollection:
                    SocietyCollection __societyCollection = ability.triggerEntry.Entry.parameters[0].societyCollection;
                    Prob _prob3 = ability.triggerEntry.Entry.parameters[2].prob;
                    __societyCollection.CollectAllSociety((society) =>
                    {
                        // Each society's humans are copied into a list and filtered by the unit
                        // collection in parameter 1. Every unit that passes gets its own roll, as
                        // in the unit case.
                        var cans = society.humans.ToList();
                        ability.triggerEntry.Entry.parameters[1].unitCollection.CollectionAction(cans, _unit =>
                        {
                            if (Level.I.rogueRandom.Random(_prob3.GetProb(null)))
                            {
                                ProcessEffect(ability, _unit);
                                InvokeActionControl.I.Invoke(Level.I.levelRandom.Range(ability.triggerDelayRange.x, ability.triggerDelayRange.y), InvokeAction.CreatePaganEventEffectAction(config, i, _unit, null, null, faith));
                            }
                        });
                    });
                    break;
                case PaganEventTriggerType.Setup_GridCellCollection:
                    GridCollection gridCollection = ability.triggerEntry.Entry.parameters[0].gridCollection;
                    Prob _prob4 = ability.triggerEntry.Entry.parameters[1].prob;
                    gridCollection.CollectAllGrid((grid) =>
                    {
                        // Grid effects are aimed at the cell's center point position.
                        if (Level.I.rogueRandom.Random(_prob4.GetProb(null)))
                            InvokeActionControl.I.Invoke(Level.I.levelRandom.Range(ability.triggerDelayRange.x, ability.triggerDelayRange.y), InvokeAction.CreatePaganEventEffectAction(config, i, null, grid.CenterPointPos, null, faith));
                    });
                    break;
            }
        }

        // Plays once per trigger that passed its requirements, however many rolls succeeded,
        // including none.
        if (Art_Level.I.paganInvadeAttackSound != null)
            SoundManager.Instance.PlaySoundEffect(Art_Level.I.paganInvadeAttackSound, false, false, 1f, true, true);
        //统计触发事件
        Level.I.LevelLinker.OnPaganEventTrigger?.Invoke();
    }

    static void ProcessEffect(PaganEventAbility _ability, UnitBase _unit)
    {
        // The pooled FX and the sound are moved to the unit's view position when enabled. Each is
        // skipped when not configured, but the animation event is always sent.
        if (_ability.triggerUnitFX != null)
            ObjectPoolManager.Instance.Get<ManualFX>(_ability.triggerUnitFX, true).OnEnable((_fx) => _fx.transform.position = _unit.ViewPos
            );

        if (_ability.triggerSound != null)
            SoundManager.Instance.PlaySoundEffect(_ability.triggerSound).OnEnable((_source) => _source.transform.position = _unit.ViewPos
            );

        _unit.unitLinker.unitViewHandler.TriggerAnimEvent(_ability.triggerUnitAnim);
    }

    #region 接口实现
    LocalizeText IAbilityEffector.GetLogName() => config.DisplayName;
    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail) => config.DisplayName;
    Config_Faith IAbilityEffector.GetFaith() => faith;
    string IAbilityEffector.GetKey() => config.name;
    #endregion

    public Data Serialize()
    {
        return new Data()
        {
            config = config.Serialize(),
            faith = faith.Serialize()
        };
    }
    public void Deserialize(Data data)
    {
        config = data.config.Deserialize<Config_PaganEvent>();
        faith = data.faith.Deserialize<Config_Faith>();
    }
}
