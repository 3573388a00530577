/*
 * Watches the unit that owns a diary arc (reached as holder.holder), and in some cases that arc's
 * hooked unit, for configured events. It records context when an event fires, and later picks the
 * first listener whose random roll and condition list both pass. UpdateTriggerCallback builds one
 * ListenerData per entry of config.triggerDatas and registers a callback for it on a unit linker.
 * A firing callback calls Trigger to snapshot the surroundings, then stores data specific to the
 * event. GetFirstPassListener walks the listeners in config order and copies a winner's captured
 * refs onto the arc through ApplyRefs. Release, Serialize and Deserialize reuse the same array,
 * and the stored callback delegates are what unsubscribe.
 */
#region


using System;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using UnityEngine.Rendering;

#endregion

public class DiaryArcListener
{
    /// <summary>
    /// The arc this listener serves. ApplyRefs writes its hook/twist/break fields, and many
    /// callbacks and conditions read its owner (holder.holder) and its hookUnit.
    /// </summary>
    public DiaryArc holder;
    /// <summary>
    /// Supplies stage, which chooses the ApplyRefs branch, and triggerDatas, whose entries map by
    /// index onto listenerDatas.
    /// </summary>
    public Config_DiaryArc config;

    /// <summary>
    /// Guard for UpdateTriggerCallback so listeners are never added or removed twice. It is
    /// serialized, so Deserialize knows whether to subscribe again.
    /// </summary>
    public bool isTriggerListenerActive;

    //全局listener
    public ListenerData[] listenerDatas;


    #region Init&&Release

    /// <summary>
    /// Leaves config null, so Setup, Release and Serialize need Deserialize to assign config first.
    /// </summary>
    public DiaryArcListener(DiaryArc _holder)
    {
        holder = _holder;
    }

    /// <summary>
    /// Only stores references and subscribes to nothing. Setup must be called afterwards to build
    /// listenerDatas and register the callbacks.
    /// </summary>
    public DiaryArcListener(DiaryArc _holder, Config_DiaryArc _config)
    {
        holder = _holder;
        config = _config;
    }

    /// <summary>
    /// Each of the six listed stages subscribes. A stage value outside this list leaves the
    /// listeners off and listenerDatas unassigned, which Reset, GetFirstPassListener and Serialize
    /// then cannot iterate.
    /// </summary>
    public void Setup()
    {
        ArcStage stage = config.stage;
        switch (stage)
        {
            case ArcStage.Hook:
            case ArcStage.Twist:
            case ArcStage.Break:
            case ArcStage.Grow:
            case ArcStage.Resolve:
            case ArcStage.End:
                UpdateTriggerCallback(true);
                break;
        }
    }

    /// <summary>
    /// Removes each callback with the same delegate instance that activation stored. listenerDatas
    /// is kept, so recorded trigger state survives, and calling this while inactive does nothing.
    /// </summary>
    public void Release()
    {
        UpdateTriggerCallback(false);
    }

    #endregion

    #region function

    /// <summary>
    /// Shared first step of every event callback. It flags the listener and snapshots the owner's
    /// container, position-based biome and current hour. The callback then writes its
    /// event-specific fields, so a later event overwrites an earlier one and the last event wins.
    /// </summary>
    public void Trigger(ListenerData _data)
    {
        _data.isTriggered = true;

        _data.container = holder.holder.unitLinker.Container;

        if (holder.holder.World != null)
        {
            // Skipped when the owner has no World. buildingNearby then keeps whatever value it
            // held before. The lambda accepts any building.
            _data.buildingNearby = Map.I.GetNearestBuilding(holder.holder.PivotPos, 1, _ => true);
        }

        _data.biome = Map.I.GetMapPoint(holder.holder.PivotPos).biome;
        _data.hourTime = Level.I.hourInDay;
    }

    /// <summary>
    /// Clears only isTriggered, so captured units, societies and other data stay in place. Entries
    /// with notRequiredTrigger stay eligible without any event.
    /// </summary>
    public void Reset()
    {
        foreach (var refData in listenerDatas)
        {
            refData.isTriggered = false;
        }
    }

    /// <summary>
    /// Entries are checked in config order, and each one is eligible if it fired or needs no event.
    /// An eligible entry spends a random roll against prob before its conditions are tested.
    /// Example: entry 0 fired but fails its roll, and entry 1 needs no event, wins its roll and
    /// passes IsPass, so entry 1 is returned. The result is null when nothing passes.
    /// </summary>
    public ListenerData GetFirstPassListener()
    {
        foreach (var refData in listenerDatas)
        {
            if ((refData.notRequiredTrigger || refData.isTriggered))
            {
                if (Level.I.levelRandom.Random(refData.prob))
                {
                    // Conditions such as TargetUnitChecker read holder.hookUnit, which in the Hook
                    // stage comes from this entry's triggerUnit. The refs must therefore be on the
                    // arc before IsPass runs.
                    ApplyRefs(refData);
                    if (IsPass(refData))
                    {
                        // IsPass can fill triggerUnit or triggerSociety through the Lock_
                        // conditions. This second copy puts those values onto the arc.
                        ApplyRefs(refData);
                        return refData;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Hook copies unit, society, god and occupation. Twist and Break copy only the unit. Grow,
    /// Resolve and any stage not listed copy nothing.
    /// </summary>
    private void ApplyRefs(ListenerData _data)
    {
        switch (config.stage)
        {
            case ArcStage.Hook:
                holder.hookUnit = _data.triggerUnit;
                holder.hookSociety = _data.triggerSociety;
                holder.hookGod = _data.triggerGod;
                holder.hookOccupation = _data.triggerOccupation;
                break;
            case ArcStage.Twist:
                holder.twistUnit = _data.triggerUnit;
                break;
            case ArcStage.Break:
                holder.breakUnit = _data.triggerUnit;
                break;
            case ArcStage.Grow:
                break;
            case ArcStage.Resolve:
                break;
        }
    }

    /// <summary>
    /// Treats the entries as a logical AND and returns false at the first one that fails, so an
    /// empty list passes. Lock_ entries also write the target they find into _listenerData for
    /// ApplyRefs to pick up later.
    /// </summary>
    private bool IsPass(ListenerData _listenerData)
    {
        foreach (var refEntry in _listenerData.condition.Entries)
        {
            var type = refEntry.Type;
            switch (type)
            {
                // Checks the owner against the unit checker in parameter 0.
                case ArcConditionType.UnitChecker:
                    if (!holder.holder.unitLinker.CheckUnit(refEntry.parameters[0].unitChecker))
                        return false;
                    break;
                // Same check applied to the hooked unit, so hookUnit must already be set.
                case ArcConditionType.TargetUnitChecker:
                    if (!holder.hookUnit.unitLinker.CheckUnit(refEntry.parameters[0].unitChecker))
                        return false;
                    break;
                // Compares the owner's intimacy score toward hookUnit with parameter 1's score,
                // using the comparison type in parameter 0.
                case ArcConditionType.IntimacyCompare:
                    if (!holder.holder.unitLinker.socialBehaviorHandler.GetIntimacyConfig(holder.hookUnit).score
                            .CompareTo(refEntry.parameters[0].CompareType, refEntry.parameters[1].Intimacy.score))
                        return false;

                    break;
                case ArcConditionType.Lock_IntimacyRival:
                {
                    //找到一个对于另一人最满意的相对较二的人
                    var targetSocialHandler = holder.hookUnit.unitLinker.socialBehaviorHandler;
                    // Takes the first unit, in dictionary enumeration order, among hookUnit's
                    // relationships that hookUnit sees as a potential marriage target. That unit
                    // must also pass an LEqual comparison between the owner's intimacy toward
                    // hookUnit and hookUnit's intimacy toward that unit.
                    UnitBase targetUnit = targetSocialHandler.relationshipDict.Keys.FirstOrDefault(_unit =>
                        targetSocialHandler.IsPotentialMarryTarget(_unit) &&
                        holder.holder.unitLinker
                            .socialBehaviorHandler.GetIntimacyConfig(holder.hookUnit).score
                            .CompareTo(CompareType.LEqual, holder.hookUnit.unitLinker
                                .socialBehaviorHandler.GetIntimacyConfig(_unit).score)
                    );

                    if (targetUnit == null) return false;
                    // Becomes the twist/break/hook unit on the second ApplyRefs call in
                    // GetFirstPassListener.
                    _listenerData.triggerUnit = targetUnit;
                    break;
                }
                case ArcConditionType.SelfParentIntimacyCompare:
                {
                    // One parent of the owner whose intimacy toward hookUnit satisfies the
                    // comparison is enough. The entry fails only when no parent does, including
                    // when the owner has no parent relationships.
                    Relationship relationship = holder.holder.unitLinker.socialBehaviorHandler.parentRelationships
                        .FirstOrDefault(a => a.Human.unitLinker.socialBehaviorHandler.GetIntimacyConfig(holder.hookUnit)
                            .score
                            .CompareTo(refEntry.parameters[0].CompareType, refEntry.parameters[1].Intimacy.score));

                    if (relationship == null)
                        return false;
                }
                    break;
                case ArcConditionType.TargetParentIntimacyCompare:
                {
                    // Mirror of the previous case: one of hookUnit's parents must satisfy the
                    // comparison in its intimacy toward the owner.
                    Relationship relationship = holder.hookUnit.unitLinker.socialBehaviorHandler.parentRelationships
                        .FirstOrDefault(a => a.Human.unitLinker.socialBehaviorHandler
                            .GetIntimacyConfig(holder.holder)
                            .score.CompareTo(refEntry.parameters[0].CompareType, refEntry.parameters[1].Intimacy.score));

                    if (relationship == null)
                        return false;
                }
                    break;
                case ArcConditionType.BuffLevel:
                {
                    // A missing buff handler or a missing buff both fail the entry. Otherwise the
                    // buff's Layer is compared with the integer in parameter 2.
                    Buff buff = holder.holder.unitLinker.buffHandler?.GetBuff(refEntry.parameters[0].Buff);
                    if (buff == null || !buff.Layer.CompareTo(refEntry.parameters[1].CompareType,
                            refEntry.parameters[2].intValue))
                    {
                        return false;
                    }
                }
                    break;
                case ArcConditionType.TargetBuffLevel:
                {
                    // Same buff-layer test, applied to the hooked unit.
                    Buff buff = holder.hookUnit.unitLinker.buffHandler?.GetBuff(refEntry.parameters[0].Buff);
                    if (buff == null || !buff.Layer.CompareTo(refEntry.parameters[1].CompareType,
                            refEntry.parameters[2].intValue))
                    {
                        return false;
                    }
                }
                    break;
                case ArcConditionType.SocietyFoodPriceCompare:
                    // Takes the lowest priceRatio across all food resources in hookSociety's
                    // markets, counting a null market as int.MaxValue so it drops out. Example:
                    // ratios 1.2, null and 0.8 give 0.8, which is then compared with the float in
                    // parameter 1.
                    if (!ConfigTables.I.foodResources
                            .Min(a => holder.hookSociety.resourceMarkets[a.index]?.priceRatio ?? int.MaxValue)
                            .CompareTo(refEntry.parameters[0].CompareType, refEntry.parameters[1].floatValue))
                        return false;

                    break;
                case ArcConditionType.Lock_WithSociety:
                    // Locks onto the owner's current society, and an owner with no society fails.
                    if (holder.holder.Society == null)
                        return false;
                    _listenerData.triggerSociety = holder.holder.Society;
                    break;
                case ArcConditionType.TargetSocietyDead:
                    // Passes only once hookSociety is no longer alive.
                    if (holder.hookSociety.isAlive)
                        return false;
                    break;
                case ArcConditionType.DifferentOccupation:
                    // Fails when the owner's current base occupation matches the one recorded in
                    // hookOccupation.
                    if (holder.hookOccupation.BaseOccupation ==
                        holder.holder.unitLinker.occupationHandler.CurrentOccupation.BaseOccupation)
                        return false;
                    break;
                case ArcConditionType.WithoutSpecialRelationship:
                    // The entry fails only when a relationship exists and its special type equals
                    // parameter 0. Having no relationship with hookUnit passes.
                    Relationship relationship1 =
                        holder.holder.unitLinker.socialBehaviorHandler.GetRelationship(holder.hookUnit);

                    if (relationship1 != null &&
                        relationship1.SpecialRelationship == refEntry.parameters[0].SpecialRelationship)
                        return false;
                    // Passing this entry moves on, so entries listed after this one are still evaluated.
                    break;
            }
        }


        // Every entry passed or the list was empty.
        return true;
    }

    /// <summary>
    /// Turns subscriptions on or off. Each trigger's timing type picks the event, picks the linker
    /// (the owner's or hookUnit's), and decides what data the callback records. Cases that
    /// subscribe on hookUnit need it set at activation and still set to the same unit at release,
    /// or removal targets a different linker.
    /// </summary>
    private void UpdateTriggerCallback(bool _isActive)
    {
        // Returns when the requested state is already current. Without this, a second Setup would
        // rebuild listenerDatas and lose the delegates that Release needs.
        if (isTriggerListenerActive & _isActive) return;
        if (!isTriggerListenerActive && !_isActive) return;
        isTriggerListenerActive = _isActive;

        // Activation starts from fresh listeners, so earlier trigger state is dropped. Deserialize
        // restores saved state after this call.
        if (_isActive) listenerDatas = new ListenerData[config.triggerDatas.Count];
        for (int i = 0; i < config.triggerDatas.Count; i++)
        {
            int i1 = i;
            // The timing entry is captured by callbacks such as OnHurt and OnSocial, which read
            // its parameters when the event fires.
            var entry = config.triggerDatas[i1].timming.Entry;
            if (_isActive)
                listenerDatas[i1] = new ListenerData
                    { condition = config.triggerDatas[i1].condition, prob = config.triggerDatas[i1].prob };

            // Declared inside the loop, so each callback closes over its own listener. On
            // deactivation this is the existing element, whose stored callback is handed back for
            // removal.
            var listenerData = listenerDatas[i1];
            switch (entry.Type)
            {
                // Fires for a social act toward a unit the owner sees as a potential marriage
                // target, when the act requests an intimacy score of zero or more. The other unit
                // becomes triggerUnit.
                case ArcTriggerTimingType.Lock_OnPositiveSocial:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<ValueTuple<Config_SocialBehavior, UnitBase>>((a) =>
                        {
                            if (holder.holder.unitLinker.socialBehaviorHandler.IsPotentialMarryTarget(a.Item2) &&
                                a.Item1.requestIntimacy.score >= 0)
                            {
                                Trigger(listenerData);
                                listenerData.socialBehavior = a.Item1;
                                listenerData.triggerUnit = a.Item2;
                            }
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.SocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.SocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }

                    break;
                // Only abilities from gods that are not the player's god count. That god is kept
                // for the Hook stage's hookGod.
                case ArcTriggerTimingType.Lock_OnGodAbilityEffect:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<Config_GodAbility>((a) =>
                        {
                            if (!a.god.isPlayerGod)
                            {
                                Trigger(listenerData);
                                listenerData.ability = a;
                                listenerData.triggerGod = a.god;
                            }
                        });
                        holder.holder.unitLinker.AddListener(UnitEventType.EffectByGodAbility, (Action<Config_GodAbility>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.EffectByGodAbility, (Action<Config_GodAbility>)listenerData.callback);
                    }

                    break;
                // When several children are born together, one is picked at random with the
                // level's random source to become triggerUnit.
                case ArcTriggerTimingType.Lock_OnChildBorn:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<System.Collections.Generic.List<UnitBase>>((a) =>
                        {
                            Trigger(listenerData);
                            listenerData.triggerUnit = a.Random(Level.I.levelRandom);
                        });
                        holder.holder.unitLinker.AddListener(UnitEventType.GiveBirth, (Action<System.Collections.Generic.List<UnitBase>>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.GiveBirth, (Action<System.Collections.Generic.List<UnitBase>>)listenerData.callback);
                    }

                    break;
                // The joined society becomes triggerSociety, which the Hook stage copies to
                // hookSociety.
                case ArcTriggerTimingType.Lock_OnJoinSociety:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action<Society>((a) =>
                        {
                            Trigger(listenerData);
                            listenerData.triggerSociety = a;
                        });
                        holder.holder.unitLinker.AddListener(UnitEventType.JoinSociety, (Action<Society>)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.JoinSociety, (Action<Society>)listenerData.callback);
                }
                    break;
                // Ignores changes that leave the owner with an empty occupation. A non-empty one
                // is stored as triggerOccupation for ApplyRefs.
                case ArcTriggerTimingType.Lock_OnServingAsOccupation:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action(() =>
                        {
                            var occupation = holder.holder.unitLinker.occupationHandler.CurrentOccupation;
                            if (!occupation.IsEmpty)
                            {
                                Trigger(listenerData);
                                listenerData.triggerOccupation = occupation;
                            }
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.OccupationChange, (Action)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.OccupationChange, (Action)listenerData.callback);
                }
                    break;
                // Only social acts with the hooked unit count here. A requested score of exactly
                // zero counts as positive.
                case ArcTriggerTimingType.OnPositiveSocialWithTarget:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<ValueTuple<Config_SocialBehavior, UnitBase>>((a) =>
                        {
                            if (holder.hookUnit == a.Item2 && a.Item1.requestIntimacy.score >= 0)
                            {
                                Trigger(listenerData);
                                listenerData.socialBehavior = a.Item1;
                            }
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.SocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.SocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }

                    break;
                // Counterpart of the positive case, firing only for a requested score below zero.
                case ArcTriggerTimingType.OnNegativeSocialWithTarget:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<ValueTuple<Config_SocialBehavior, UnitBase>>((a) =>
                        {
                            if (holder.hookUnit == a.Item2 && a.Item1.requestIntimacy.score < 0)
                            {
                                Trigger(listenerData);
                                listenerData.socialBehavior = a.Item1;
                            }
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.SocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.SocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }

                    break;
                // Fires when the owner marries anyone other than hookUnit, and that spouse becomes
                // triggerUnit.
                case ArcTriggerTimingType.Lock_OnMarryOther:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<UnitBase>((_target) =>
                        {
                            if (holder.hookUnit != _target)
                            {
                                Trigger(listenerData);
                                listenerData.triggerUnit = _target;
                            }
                        });
                        holder.holder.unitLinker.AddListener<UnitBase>(UnitEventType.Marry, (Action<UnitBase>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener<UnitBase>(UnitEventType.Marry, (Action<UnitBase>)listenerData.callback);
                    }

                    break;
                // Fires only when the owner marries hookUnit, and it records no extra data.
                case ArcTriggerTimingType.OnMarryTarget:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<UnitBase>((_target) =>
                        {
                            if (holder.hookUnit == _target)
                            {
                                Trigger(listenerData);
                            }
                        });
                        holder.holder.unitLinker.AddListener<UnitBase>(UnitEventType.Marry, (Action<UnitBase>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener<UnitBase>(UnitEventType.Marry, (Action<UnitBase>)listenerData.callback);
                    }

                    break;
                // Subscribes on hookUnit's linker and fires when hookUnit marries someone other
                // than the owner.
                case ArcTriggerTimingType.Lock_OnTargetMarryOther:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<UnitBase>((_target) =>
                        {
                            if (holder.holder != _target)
                            {
                                Trigger(listenerData);
                                listenerData.triggerUnit = _target;
                            }
                        });
                        holder.hookUnit.unitLinker.AddListener<UnitBase>(UnitEventType.Marry, (Action<UnitBase>)listenerData.callback);
                    }
                    else
                    {
                        holder.hookUnit.unitLinker.RemoveListener<UnitBase>(UnitEventType.Marry, (Action<UnitBase>)listenerData.callback);
                    }

                    break;
                // Subscribes on hookUnit's linker and ignores the damage source and position.
                case ArcTriggerTimingType.OnTargetDead:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<ValueTuple<DamageSourceType, Vector3>>((a) =>
                        {
                            Trigger(listenerData);
                        });
                        holder.hookUnit.unitLinker.AddListener(UnitEventType.AfterDead,
                            (Action<ValueTuple<DamageSourceType, Vector3>>)listenerData.callback);
                    }
                    else
                    {
                        holder.hookUnit.unitLinker.RemoveListener(UnitEventType.AfterDead,
                            (Action<ValueTuple<DamageSourceType, Vector3>>)listenerData.callback);
                    }

                    break;
                // Fires on every prayer by the owner, with no filter.
                case ArcTriggerTimingType.OnPray:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action(() =>
                        {
                            Trigger(listenerData);
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.Pray, (Action)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.Pray, (Action)listenerData.callback);
                }
                    break;
                // Fires only for abilities from hookGod, so the Hook stage must have recorded a
                // god.
                case ArcTriggerTimingType.OnTargetGodAbilityEffect:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<Config_GodAbility>((a) =>
                        {
                            if (a.god == holder.hookGod)
                            {
                                Trigger(listenerData);
                                listenerData.ability = a;
                            }
                        });
                        holder.holder.unitLinker.AddListener(UnitEventType.EffectByGodAbility, (Action<Config_GodAbility>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.EffectByGodAbility, (Action<Config_GodAbility>)listenerData.callback);
                    }

                    break;
                // Stores the dead family member in unit, a field ApplyRefs does not copy.
                case ArcTriggerTimingType.OnFamilyUnitDead:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<UnitBase>((a) =>
                        {
                            Trigger(listenerData);
                            listenerData.unit = a;
                        });
                        holder.holder.unitLinker.AddListener(UnitEventType.FamilyUnitDead, (Action<UnitBase>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.FamilyUnitDead, (Action<UnitBase>)listenerData.callback);
                    }

                    break;
                // Passes when every bit of the event's damage source is set in the configured
                // flags. Example: with configured A|B, an event of A triggers and an event of C
                // does not.
                case ArcTriggerTimingType.OnHurt:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<ValueTuple<IDamageProvider, int, DamageSourceType>>((a) =>
                        {
                            if (entry.parameters[0].DamageSourceType.HasFlag(a.Item3))
                                Trigger(listenerData);
                        });
                        holder.holder.unitLinker.AddListener(UnitEventType.Hurt, (Action<ValueTuple<IDamageProvider, int, DamageSourceType>>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.Hurt, (Action<ValueTuple<IDamageProvider, int, DamageSourceType>>)listenerData.callback);
                    }

                    break;
                // Same damage filter, applied to hits on hookUnit.
                case ArcTriggerTimingType.OnTargetHurt:
                    if (_isActive)
                    {
                        listenerData.callback =
                            new Action<ValueTuple<IDamageProvider, int, DamageSourceType>>((a) =>
                            {
                                if (entry.parameters[0].DamageSourceType.HasFlag(a.Item3))
                                    Trigger(listenerData);
                            });
                        holder.hookUnit.unitLinker.AddListener(UnitEventType.Hurt, (Action<ValueTuple<IDamageProvider, int, DamageSourceType>>)listenerData.callback);
                    }
                    else
                    {
                        holder.hookUnit.unitLinker.RemoveListener(UnitEventType.Hurt, (Action<ValueTuple<IDamageProvider, int, DamageSourceType>>)listenerData.callback);
                    }

                    break;
                // Watches hookUnit's occupation changes and stores the result in occupation, not
                // triggerOccupation, so ApplyRefs never copies it.
                case ArcTriggerTimingType.OnTargetServingAsOccupation:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action(() =>
                        {
                            var occupation = holder.hookUnit.unitLinker.occupationHandler.CurrentOccupation;
                            if (!occupation.IsEmpty)
                            {
                                Trigger(listenerData);
                                listenerData.occupation = occupation;
                            }
                        });

                        holder.hookUnit.unitLinker.AddListener(UnitEventType.OccupationChange, (Action)listenerData.callback);
                    }
                    else
                        holder.hookUnit.unitLinker.RemoveListener(UnitEventType.OccupationChange, (Action)listenerData.callback);
                }
                    break;
                // Same filter as Lock_OnServingAsOccupation, but it writes occupation, which
                // ApplyRefs ignores.
                case ArcTriggerTimingType.OnServingAsOccupation:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action(() =>
                        {
                            var occupation = holder.holder.unitLinker.occupationHandler.CurrentOccupation;
                            if (!occupation.IsEmpty)
                            {
                                Trigger(listenerData);
                                listenerData.occupation = occupation;
                            }
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.OccupationChange, (Action)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.OccupationChange, (Action)listenerData.callback);
                }
                    break;
                // Fires only when the society the owner leaves is hookSociety.
                case ArcTriggerTimingType.OnLeaveSociety:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<Society>((a) =>
                        {
                            if (a == holder.hookSociety)
                                Trigger(listenerData);
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.LeaveSociety, (Action<Society>)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.LeaveSociety, (Action<Society>)listenerData.callback);

                    break;
                // Records the occupation after the upgrade without checking it is empty.
                case ArcTriggerTimingType.OnUpgradeOccupation:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action(() =>
                        {
                            Trigger(listenerData);
                            listenerData.occupation = holder.holder.unitLinker.occupationHandler.CurrentOccupation;
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.UpgradeOccupation, (Action)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.UpgradeOccupation, (Action)listenerData.callback);
                }
                    break;
                // Needs the exact behavior from parameter 0 directed at a Human. That Human is
                // stored in unit.
                case ArcTriggerTimingType.OnSocial:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action<ValueTuple<Config_SocialBehavior, UnitBase>>((a) =>
                        {
                            if (a.Item1 == entry.parameters[0].SocialBehavior && a.Item2 is Human)
                            {
                                Trigger(listenerData);
                                listenerData.unit = a.Item2;
                            }
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.SocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.SocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                }
                    break;
                // Fires for behaviors done to the owner, only when the behavior is one-way,
                // matches parameter 0 and comes from a Human.
                case ArcTriggerTimingType.OnBeSocial:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action<ValueTuple<Config_SocialBehavior, UnitBase>>((a) =>
                        {
                            if (a.Item1.isTwoWay == false && a.Item1 == entry.parameters[0].SocialBehavior && a.Item2 is Human)
                            {
                                Trigger(listenerData);
                                listenerData.unit = a.Item2;
                            }
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.BeSocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.BeSocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                }
                    break;
                // Same random choice of child as Lock_OnChildBorn, but it stores into unit, which
                // ApplyRefs ignores.
                case ArcTriggerTimingType.OnChildBorn:
                    if (_isActive)
                    {
                        listenerData.callback = new Action<System.Collections.Generic.List<UnitBase>>((a) =>
                        {
                            Trigger(listenerData);
                            listenerData.unit = a.Random(Level.I.levelRandom);
                        });
                        holder.holder.unitLinker.AddListener(UnitEventType.GiveBirth, (Action<System.Collections.Generic.List<UnitBase>>)listenerData.callback);
                    }
                    else
                    {
                        holder.holder.unitLinker.RemoveListener(UnitEventType.GiveBirth, (Action<System.Collections.Generic.List<UnitBase>>)listenerData.callback);
                    }

                    break;
                // Stores into society instead of triggerSociety, so the Hook stage does not pick
                // it up.
                case ArcTriggerTimingType.OnJoinSociety:
                {
                    if (_isActive)
                    {
                        listenerData.callback = new Action<Society>((a) =>
                        {
                            Trigger(listenerData);
                            listenerData.society = a;
                        });
                        holder.holder.unitLinker.AddListener(UnitEventType.JoinSociety, (Action<Society>)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.JoinSociety, (Action<Society>)listenerData.callback);
                }
                    break;
                // Fires when the owner is attacked by a Beast whose config matches parameter 0.
                case ArcTriggerTimingType.OnBeBeastAttack:{
                    if (_isActive)
                    {
                        listenerData.callback = new Action<ValueTuple<Config_SocialBehavior, UnitBase>>((a) =>
                        {
                            if (a.Item1.specialFunc == SocialBehaviorSpecialFunc.Attack && a.Item2 is Beast beast &&
                                beast.config == entry.parameters[0].Beast)
                            {
                                Trigger(listenerData);
                            }
                        });

                        holder.holder.unitLinker.AddListener(UnitEventType.BeSocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                    }
                    else
                        holder.holder.unitLinker.RemoveListener(UnitEventType.BeSocialBehavior, (Action<ValueTuple<Config_SocialBehavior, UnitBase>>)listenerData.callback);
                }
                    break;
                // Timing types with no case here register nothing, so GetFirstPassListener treats
                // them as always eligible. Deactivating them has nothing to remove.
                default: //不需要触发

                    listenerData.notRequiredTrigger = true;
                    break;
            }
        }
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Save form: the config as a string, the active flag, and per-listener data in the same order
    /// as listenerDatas.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public string config;
        [ProtoMember(2)] public bool isTriggerListenerActive;
        [ProtoMember(3)] public ListenerData.Data[] listenerDatas;
    }

    /// <summary>
    /// Needs config and listenerDatas set. A listener left with no array, for example after an
    /// unlisted stage, cannot be saved.
    /// </summary>
    public Data Serialize()
    {
        var data = new Data();
        data.config = config.Serialize();
        data.isTriggerListenerActive = isTriggerListenerActive;
        data.listenerDatas = listenerDatas.Select(a => a.Serialize()).ToArray();
        return data;
    }

    /// <summary>
    /// Restores config first, because rebuilding the listeners reads config.triggerDatas. If
    /// active, it subscribes again, so holder's hookUnit must already be restored for cases that
    /// subscribe on it. If inactive, it builds bare listeners without callbacks.
    /// </summary>
    public void Deserialize(Data data)
    {
        config = data.config.Deserialize<Config_DiaryArc>();
        if (data.isTriggerListenerActive)
        {
            UpdateTriggerCallback(true);
        }
        else
        {
            listenerDatas = config.triggerDatas
                .Select(t => new ListenerData { condition = t.condition, prob = t.prob }).ToArray();
        }
        // Saved state is copied by index and bounded by both lengths, so a changed trigger count
        // cannot overrun either array. Example: 3 saved entries against 2 configured triggers
        // restore only the first 2.
        for (int i = 0; i < listenerDatas.Length && i < data.listenerDatas.Length; i++)
        {
            listenerDatas[i].Deserialize(data.listenerDatas[i]);
        }
    }

    #endregion
}
