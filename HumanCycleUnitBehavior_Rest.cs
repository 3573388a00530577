/*
 * Rest routine run by the rest state each update. If the family has a house, the unit walks there,
 * helps build it while unfinished, otherwise enters it, and rests inside. Without a house it finds
 * a paid rest building nearby, pays on arrival and rests there, or wanders when none is found.
 * Resting first tries a couple social act with a partner in the same container, within a daily
 * limit, and falls back to healing. Separately, it raises the handler's giveUpSocietyOfRest while
 * the unit has a society but no house.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

public class HumanCycleUnitBehavior_Rest
{
    public HumanBehaviorHandler handler;
    public Ticker actionTicker;
    public Ticker giveUpSocietyTicker;
    /// <summary>
    /// Couple social acts done today; reset on each DayUpdate and also raised by the partner's
    /// instance.
    /// </summary>
    public int restCoupleSocialBehaviorTimes;
    /// <summary>
    /// Temporary rest building, kept until a move or payment fails, or until Reset.
    /// </summary>
    public Building tempRestBuilding;

    public HumanCycleUnitBehavior_Rest(HumanBehaviorHandler _human)
    {
        handler = _human;
        actionTicker = new Ticker(_human.holder.unitLinker.GetCycleHour());
        giveUpSocietyTicker = new Ticker(_human.holder.unitLinker.GetCycleHour());
        _human.holder.unitLinker.AddListener(UnitEventType.DayUpdate, () => { restCoupleSocialBehaviorTimes = 0; });
    }

    /// <summary>
    /// Called from HumanCycleBehavior_Rest on entry.
    /// </summary>
    public void Reset() {  tempRestBuilding = null; } 

    public void Rest()
    {
        if (PlayerControl.I.CurrentReadable == handler.holder)
        {
            handler.holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logRestStatus.Text);
        }
        Building house = handler.holder.unitLinker.GetFamily().House;

        // Each giveUpSocietyHour spent in a society without a house adds one to
        // giveUpSocietyOfRest; any other case clears the ticker and the count.
        if (handler.holder.unitLinker.GetSociety() != null && house == null)
        {
            giveUpSocietyTicker.Tick(Config_Level.I.giveUpSocietyHour, () => { handler.holder.unitLinker.humanBehaviorHandler.giveUpSocietyOfRest++; });
        }
        else
        {
            giveUpSocietyTicker.Clear();
            handler.holder.unitLinker.humanBehaviorHandler.giveUpSocietyOfRest = 0;
        }

        if (house != null)
        {
            if (!house.IsReached(handler.holder))
            {
                switch (handler.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(house.DoorPos)))
                {
                    case ExecuteStatus.Succuss:
                        // At an unfinished house the unit builds instead of entering, facing the
                        // house and firing one build animation event that uses its work speed.
                        if (!house.isBuildComplete)
                        {
                            if (PlayerControl.I.CurrentReadable == handler.holder)
                            {
                                handler.holder.unitLinker.animalHandler?.LogStatus(new LocalizeText
                                {
                                    content = "{0}{1}", localizeTexts = new List<SerializableKeyValue<string, LocalizeText>> { new ("0", Config_LocalizedText.I.logBuild.Text) },
                                    localizeStrings = new List<SerializableKeyValue<string, string>> { new ("1", house.unitLinker.GetFullName()) }
                                });
                            }
                            actionTicker.TickOnce(Config_Level.I.longActionDuration, () =>
                            {
                                handler.holder.unitLinker.unitViewHandler.FaceTo(house.unitLinker.GetViewPos());
                                handler.holder.unitLinker.unitViewHandler.TriggerAnimEvent(AnimEventType.Build, InvokeAction.CreateBuildBuildingAction(house, handler.holder.unitLinker.GetWorkSpeed()), 1);
                            });
                        }
                        else
                        {
                            // A finished house takes the unit into its container; resting happens
                            // on later updates once IsReached holds.
                            house.unitLinker.unitContainerHandler?.Enter(handler.holder);
                        }
                        break;
                    case ExecuteStatus.Running:
                        break;
                    case ExecuteStatus.Fail:
                        // On failure only actionTicker advances, with length 6 and an empty
                        // action; the house stays the target, and the move is retried on the next
                        // call.
                        actionTicker.Tick(6, () => { });
                        break;
                }
            }
            else
            {
                RestInBuilding(house);
            }
            // While a house exists the temporary building path is never reached.
            return;
        }

        // The search runs only while no temporary building is held.
        if (tempRestBuilding == null)
        {
            // Same cell radius as elsewhere: maxBehaviorDistance 50 with gridSize 16 gives 3, with
            // a minimum of 1.
            int maxDistance = Mathf.Max(handler.maxBehaviorDistance / Config_Level.I.gridSize, 1);
            tempRestBuilding = Map.I.GetNearestBuilding(handler.holder.CenterPos, maxDistance, (_building) =>
            {
                // Accepts unowned buildings or those owned by the unit's own society, complete or
                // upgraded from base, marked for rest, not houses, reachable, and affordable for
                // the family right now.
                return
                    (_building.SocietyOwner == null || _building.SocietyOwner == handler.holder.Society) &&
                     _building.IsBuildCompleteOrUpgradeFromBase &&
                     _building.config.isRestBuilding &&
                    !_building.config.unitFlag.HasFlag(UnitFlag.IsHouse) &&
                    !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_building) &&
                     handler.holder.unitLinker.GetFamily().CheckMoney(_building.config.restCost);
            });
        }

        if (tempRestBuilding != null)
        {
            if (!tempRestBuilding.IsReached(handler.holder))
            {
                switch (handler.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(tempRestBuilding.DoorPos)))
                {
                    case ExecuteStatus.Succuss:
                        Family family = handler.holder.unitLinker.GetFamily();
                        // Money is checked again on arrival because it may have changed since the
                        // search; if it falls short, the building is dropped and the search
                        // repeats on the next call.
                        if (family.CheckMoney(tempRestBuilding.config.restCost))
                        {
                            family.CostMoney(tempRestBuilding.config.restCost);
                            // The cost goes to the building's familyWildOwner when there is one;
                            // otherwise it is only deducted.
                            if (tempRestBuilding.familyWildOwner != null) tempRestBuilding.familyWildOwner.money += tempRestBuilding.config.restCost;
                            tempRestBuilding.unitLinker.unitContainerHandler?.Enter(handler.holder);
                        }
                        else
                        {
                            tempRestBuilding = null;
                        }
                        break;
                    case ExecuteStatus.Fail:
                        tempRestBuilding = null;
                        break;
                }
            }
            else
            {
                RestInBuilding(tempRestBuilding);
            }
        }
        else
        {
            handler.holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Buildable);
        }
    }

    private void RestInBuilding(Building _building)
    {
        // A couple act takes precedence; while one is Running, no healing happens on this call.
        if (TryRestBehaviorWithCouple() != ExecuteStatus.Fail) return;
        if (PlayerControl.I.CurrentReadable == handler.holder)
        {
            handler.holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logRest.Text);
        }
        // Each actionTicker period of length 1 heals once and raises the rest events.
        actionTicker.Tick(1, () =>
        {
            // Base heal is HealthMax × restHealHealthRatioEachHour (100 × 0.1 = 10) passed through
            // the unit's healHealth modifier.
            float realRestHealthRatio = handler.holder.unitLinker.healHealth.Modify(handler.holder.AttributeHandler.HealthMax * Config_Level.I.restHealHealthRatioEachHour);
            ValueModifier healthValueModifier = handler.holder.unitLinker.healHealth;
            healthValueModifier += _building.config.restHealHealthModifier;
            // That result goes through healHealth combined with the building's
            // restHealHealthModifier and is rounded to an int before being added to Health.
            handler.holder.AttributeHandler.RawAttributeModify(AttributeType.Health, Mathf.RoundToInt(healthValueModifier.Modify(realRestHealthRatio)), AttributeModifySourceType.None);
            handler.holder.unitLinker.Invoke(UnitEventType.Rest);
            // The building is told which unit rested in it.
            _building.unitLinker.Invoke(UnitEventType.RestInThis, handler.holder);
        });
    }

    public ExecuteStatus TryRestBehaviorWithCouple()
    {
        // The daily limit is the config base run through the sum of the unit's and its charm
        // config's restCoupleBehaviorCount modifiers.
        ValueModifier coupleRestTimesModifier = handler.holder.unitLinker.restCoupleBehaviorCount + handler.holder.unitLinker.attributeHandler.CharmConfig.restCoupleBehaviorCount;
        if (restCoupleSocialBehaviorTimes < coupleRestTimesModifier.Modify(Config_Level.I.restCoupleSocialBehaviorTimes))
        {
            List<Relationship> coupleRelationships = handler.holder.unitLinker.socialBehaviorHandler.coupleRelationships;
            if (coupleRelationships != null)
            {
                foreach (Relationship coupleRelationship in coupleRelationships)
                {
                    // The partner must be alive and in the same container as this unit.
                    if (coupleRelationship.target.LifeStatus == LifeStatus.Alive && coupleRelationship.target.unitLinker.animalHandler.container == handler.holder.unitLinker.animalHandler.container)
                    {
                        // This runs on every call that reaches it, outside the ticker.
                        if (Config_Level.I.restCoupleSocialBehavior.isTwoWay) coupleRelationship.Human.unitLinker.BeSocialed(handler.holder);
                        actionTicker.Tick(Config_Level.I.longActionDuration, () =>
                        {
                            handler.holder.unitLinker.TrySocial(coupleRelationship.Human, Config_Level.I.restCoupleSocialBehavior);
                            // Both partners' counters rise, so one act counts against each one's
                            // daily limit.
                            restCoupleSocialBehaviorTimes++;
                            coupleRelationship.Human.humanBehaviorHandler.restUnitBehavior.restCoupleSocialBehaviorTimes++;
                        });
                        // The first qualifying partner ends the loop; Fail is returned only when
                        // the limit is reached or no partner qualifies.
                        return ExecuteStatus.Running;
                    }
                }
            }
        }
        return ExecuteStatus.Fail;
    }

    #region 序列化

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public Ticker actionTicker;
        [ProtoMember(2)] public Ticker giveUpSocietyTicker;
        [ProtoMember(3)] public int restCoupleSocialBehaviorTimes;
        /// <summary>
        /// No temporary building is saved as id 0.
        /// </summary>
        [ProtoMember(4)] public int tempRestBuilding;
    }

    public Data Serialize()
    {
        Data data = new Data
        {
            actionTicker = actionTicker,
            giveUpSocietyTicker = giveUpSocietyTicker,
            restCoupleSocialBehaviorTimes = restCoupleSocialBehaviorTimes,
            tempRestBuilding = tempRestBuilding?.unitHandler?.id ?? default,
        };
        return data;
    }

    public void Deserialize(Data data)
    {
        actionTicker = data.actionTicker;
        giveUpSocietyTicker = data.giveUpSocietyTicker;
        restCoupleSocialBehaviorTimes = data.restCoupleSocialBehaviorTimes;
        tempRestBuilding = UnitControl.I.IdToUnit(data.tempRestBuilding) as Building;
    }

    #endregion
}
