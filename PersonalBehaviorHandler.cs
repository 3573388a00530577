/*
 * Drives a unit's social and religious actions: rituals, queued personal behaviors, collective
 * prayers and gatherings, each kept in its own list that outside callers join and leave. As a
 * behavior handler it reports a priority based on which lists are non-empty. Each Execute call
 * advances only the first entry of the first non-empty list, checking rituals, then personal
 * behaviors, then collective prayers, then gatherings. A personal behavior runs in two phases:
 * StartExecuteBehavior plays the animation, marks the unit busy and schedules delayed actions, and
 * CompleteExecuteBehavior removes the entry and applies its effects and prayer rewards.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

#endregion

public class PersonalBehaviorHandler : IUnitBehaviorHandler
{
    public List<PersonalBehaviorData> personalBehaviorDatas = new();
    public List<CollectivePrayData> collectivePrayDatas = new();
    public List<Building> gatheringBuidlings = new();
    public List<Ritual> rituals = new();
    public UnitBase holder;
    public Ticker delayTicker;
    public Ticker prayCheckTicker;

    ExecutePriority IUnitBehaviorHandler.ExecutePriority
    {
        get
        {
            // Rituals and collective prayers rank High, personal behaviors and gatherings rank
            // Middle, and a handler with every list empty ranks Low.
            if (rituals.Count > 0 || collectivePrayDatas.Count > 0)
            {
                return ExecutePriority.High;
            }
            else if (personalBehaviorDatas.Count > 0 || gatheringBuidlings.Count > 0)
            {
                return ExecutePriority.Middle;
            }
            else
            {
                return ExecutePriority.Low;
            }
        }
    }

    /// <summary>
    /// Does nothing; all of the work happens in Execute.
    /// </summary>
    void IUnitBehaviorHandler.Update()
    {
    }

    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        // Returns Running while any list has an entry and Fail only when every list is empty, so
        // the handler keeps control until its lists drain.
        if (rituals.Count > 0)
        {
            // Moves to the spot the ritual assigns this unit. On arrival it faces the ritual and
            // triggers the pray animation on each call, and a failed move takes the unit out of
            // the ritual.
            switch (holder.unitLinker.moveBehaviorHandler.MoveTo(rituals[0].unitDatas[holder]))
            {
                case ExecuteStatus.Succuss:
                    var _view = holder.unitLinker.unitViewHandler;
                    _view.FaceTo(rituals[0].unitLinker.GetViewPos());
                    _view.TriggerAnimEvent(AnimEventType.Pray);
                    break;
                case ExecuteStatus.Fail:
                    rituals[0].RemoveUnit(holder);
                    break;
                case ExecuteStatus.Running:
                    break;
                default:
                    break;
            }

            return ExecuteStatus.Running;
        }
        else if (personalBehaviorDatas.Count > 0)
        {
            PersonalBehaviorData _data = personalBehaviorDatas[0];
            // A behavior without a position starts its delay where the unit stands. Otherwise the
            // unit first walks to within nearRange; for example, nearRange 2 passes a size of
            // (2,2) to MoveTo.
            if (_data.pos == null)
            {
                delayTicker.TickOnce(_data.delay, StartExecuteBehavior);
            }
            else
            {
                switch (holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(_data.pos.Value), Vector2Int.one * _data.nearRange))
                {
                    case ExecuteStatus.Succuss:
                        delayTicker.TickOnce(_data.delay, StartExecuteBehavior);
                        break;
                    case ExecuteStatus.Fail:
                        // An unreachable position drops the behavior, which lets
                        // ExecutePersonalBehavior accept a new one.
                        personalBehaviorDatas.RemoveAt(0);
                        break;
                    case ExecuteStatus.Running:
                        break;
                    default:
                        break;
                }
            }

            return ExecuteStatus.Running;
        }
        else if (collectivePrayDatas.Count > 0)
        {
            // Only a failed move matters here; in that case StopPray is asked to end this unit's
            // prayer.
            if (holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(collectivePrayDatas[0].unitDatas[holder])) ==
                ExecuteStatus.Fail)
            {
                CollectivePrayControl.I.StopPray(holder);
            }

            return ExecuteStatus.Running;
        }
        else if (gatheringBuidlings.Count > 0)
        {
            // The unit's assignment in the gathering is read as a Building. Anything else, and any
            // open-air building, is walked to directly.
            Building _building = gatheringBuidlings[0].gatheringData.unitDatas[holder] as Building;
            if (_building != null && !_building.config.IsOpenAir)
            {
                // For an indoor building the unit walks to the door and enters the building's
                // container on arrival. Once the building is reached, nothing more is done here.
                if (!_building.IsReached(holder))
                {
                    switch (holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(_building.DoorPos)))
                    {
                        case ExecuteStatus.Succuss:
                            _building.unitLinker.unitContainerHandler?.Enter(holder);
                            break;
                        case ExecuteStatus.Fail:
                            gatheringBuidlings[0].RemoveGatheringUnit(holder);
                            break;
                        case ExecuteStatus.Running:
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (holder.unitLinker.moveBehaviorHandler.MoveTo(gatheringBuidlings[0].gatheringData.unitDatas[holder]) ==
                     ExecuteStatus.Fail)
            {
                gatheringBuidlings[0].RemoveGatheringUnit(holder);
            }

            return ExecuteStatus.Running;
        }

        return ExecuteStatus.Fail;
    }

    #region 生命周期

    public PersonalBehaviorHandler(UnitBase _holder)
    {
        holder = _holder;
        // Both tickers are built from the holder's cycle hour.
        delayTicker = new Ticker(_holder.unitLinker.GetCycleHour());
        prayCheckTicker = new Ticker(_holder.unitLinker.GetCycleHour());
        holder.unitLinker.personalBehaviorHandler = this;
        // On leaving the main world, queued collective-pray behaviors are dropped. StopPray is
        // called whenever the list field is set, even when the list is empty.
        holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, delegate
        {
            personalBehaviorDatas.RemoveAll(_a => _a.personalBehaviorType == PersonalBehaviorType.CollectivePray);
            if (collectivePrayDatas != null)
            {
                CollectivePrayControl.I.StopPray(holder);
            }
        });
    }

    public void ExecutePersonalBehavior(PersonalBehaviorData _data)
    {
        // A behavior is accepted only when none is queued and the unit is able to perform it, so
        // this method queues at most one at a time. Rejected data is dropped without notice.
        if (personalBehaviorDatas.Count <= 0 && holder.unitLinker.CanPersonalBehavior(_data.behavior))
        {
            personalBehaviorDatas.Add(_data);
        }
    }

    public void StartCollectivePray(CollectivePrayData _prayData, float _minRange)
    {
        // StartPray produces the data that is added. The list is then re-sorted by start hour,
        // then center x, then center y, which holds for coordinates below 10000: start hour 5 at
        // center (12,30) gives a key of 50000 + 12 + 0.003 = 50012.003.
        collectivePrayDatas.Add(CollectivePrayControl.I.StartPray(holder, _minRange, _prayData));
        collectivePrayDatas = collectivePrayDatas
            .OrderBy(_a => _a.startHour * 10000 + _a.centerPos.x + _a.centerPos.y * 0.0001f).ToList();
    }

    public void EndCollectivePray(CollectivePrayData _prayData)
    {
        collectivePrayDatas.Remove(_prayData);
    }

    public void JoinGathering(Building _building)
    {
        gatheringBuidlings.Add(_building);
    }

    public void LeaveGathering(Building _building)
    {
        gatheringBuidlings.Remove(_building);
    }

    public void JoinRitual(Ritual _ritual)
    {
        rituals.Add(_ritual);
    }

    public void LeaveRitual(Ritual _ritual)
    {
        rituals.Remove(_ritual);
    }

    private void StartExecuteBehavior()
    {
        // Reads the first queued behavior without removing it; only CompleteExecuteBehavior
        // removes it.
        PersonalBehaviorData _data = personalBehaviorDatas[0];
        if (_data.facePos != null)
        {
            // Flips the sprite when the face point lies to the left of the unit's pivot.
            holder.unitLinker.unitViewHandler.SetFlipX(_data.facePos.Value.x < holder.PivotPos.x);
        }

        holder.unitLinker.unitViewHandler.TriggerAnimEvent(_data.behavior.animEvent, null, 1);
        // The behavior's duration is converted with realTimeToHour. The busy counter goes up now,
        // and both scheduled actions fire after the same delay: one releases the busy key and one
        // completes the behavior.
        float _executeHour = _data.behavior.executeHour * Config_Level.I.realTimeToHour;
        holder.unitLinker.moveBehaviorHandler.busyCounter++;
        InvokeActionControl.I.Invoke(_executeHour, InvokeAction.CreateUnlockBusyKeyAction(holder));
        InvokeActionControl.I.Invoke(_executeHour,
            InvokeAction.CreateExecutePersonalBehaviorAction(holder as Human));
    }

    public void CompleteExecuteBehavior()
    {
        // A unit that is no longer alive keeps the entry queued and receives no effects.
        if (holder.LifeStatus != LifeStatus.Alive)
        {
            return;
        }

        PersonalBehaviorData _data = personalBehaviorDatas[0];
        personalBehaviorDatas.RemoveAt(0);
        AbilityControl.I.TriggerEffect(_data.behavior.effectEntries.Entries, holder, null, null, holder);
        holder.unitLinker.Invoke(UnitEventType.ExecutePersonalBehavior, _data.behavior);
        if (_data.behavior.isPray && _data.faith != null)
        {
            if (_data.isInspire)
            {
                // Inspired prayers also attach the pray cooldown buff.
                holder.unitLinker.buffHandler.AttachBuff(new Buff(Config_Level.I.prayCoolDownBuff, 0), 1);
            }

            // Faith gain grows with devotion: a base of 5 plus 2 per level at a score of 3 gives 5
            // + 2 * 3 = 11.
            int _addPoint = Config_Level.I.prayAddFaithPoint + Config_Level.I.prayAddFaithPointEachDevotionLevel *
                holder.AttributeHandler.GetFaithDevotionConfig(_data.faith).score;
            // The log uses the data's logName or, when it is null, the holder's display name.
            Level.I.ModifyFaithPoint(_data.faith, _addPoint, holder.ViewCenterPos, holder,
                _data.logName ?? new LocalizeText { content = holder.DisplayName });
            holder.unitLinker.attributeHandler.ModifyFaithDevotion(_data.faith, Config_Level.I.prayAddFaithDevotion);
            holder.unitLinker.attributeHandler.RawAttributeModify(AttributeType.Happiness,
                Config_Level.I.prayAddHappiness);
            holder.unitLinker.Invoke(UnitEventType.Pray);
        }

        if (_data.behavior.animPrefab != null)
        {
            // The behavior's animation is taken from the object pool and moved to the holder's
            // view center when it is enabled.
            ObjectPoolManager.Instance.Get<Anim>(_data.behavior.animPrefab)
                .OnEnable(_anim => { _anim.transform.position = holder.ViewCenterPos; });
        }
    }

    #region 类

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public List<PersonalBehaviorData.Data> personalBehaviorDatas = new();

        /// <summary>
        /// The tickers are saved as objects, while prayers, gatherings and rituals are saved as
        /// ids.
        /// </summary>
        [ProtoMember(2)] public Ticker delayTicker;

        [ProtoMember(3)] public Ticker prayCheckTicker;
        [ProtoMember(4)] public List<int> collectivePrayDatas = new();
        [ProtoMember(5)] public List<int> gatheringBuidlings = new();
        [ProtoMember(6)] public List<int> rituals = new();
    }

    #endregion

    #region 序列化

    public Data Serialize()
    {
        Data _data = new Data
        {
            personalBehaviorDatas = personalBehaviorDatas.Select(_a => _a.Serialize()).ToList(),
            delayTicker = delayTicker,
            prayCheckTicker = prayCheckTicker,
            collectivePrayDatas = collectivePrayDatas.Select(_a => _a.id).ToList(),
            gatheringBuidlings = gatheringBuidlings.Select(_a => _a.unitHandler.id).ToList(),
            rituals = rituals.Select(_a => _a.unitHandler.id).ToList()
        };
        return _data;
    }

    public void Deserialize(Data data)
    {
        personalBehaviorDatas = data.personalBehaviorDatas.Select(_a => PersonalBehaviorData.Deserialize(_a))
            .ToList();
        delayTicker = data.delayTicker;
        prayCheckTicker = data.prayCheckTicker;
        // The ids are resolved through CollectivePrayControl and UnitControl. A unit of the wrong
        // type becomes a null entry after the cast.
        collectivePrayDatas = data.collectivePrayDatas.Select(_a => CollectivePrayControl.I.IdToData(_a)).ToList();
        gatheringBuidlings =
            data.gatheringBuidlings.Select(_a => UnitControl.I.IdToUnit(_a) as Building).ToList();
        rituals = data.rituals.Select(_a => UnitControl.I.IdToUnit(_a) as Ritual).ToList();
    }

    #endregion

    #endregion
}
