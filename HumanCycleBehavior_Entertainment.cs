/*
 * Runs a human's entertainment period as a state. While it holds no building, it searches nearby
 * on a timer for one it may use and reserves a place by adding itself to that building's
 * entertainmentingUnits. It then walks to the door, and once there it runs the building's
 * entertainment behavior, stamps the current hour in its per-building history and gives the place
 * back. The history enforces each building's cooldown and is wiped when the unit leaves the main
 * world. Serialize and Deserialize swap building references for unit ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class HumanCycleBehavior_Entertainment : IState
{
    public HumanBehaviorHandler handler;
    public Building currentEntertainmentBuilding;
    public Ticker entertainmentTicker;
    public Ticker findTicker;
    /// <summary>
    /// Last visit hour per building, taken from Level.I.hourTime; a building with no entry counts
    /// as float.MinValue, so its cooldown never blocks.
    /// </summary>
    public Dictionary<Building, float> entertainmentHistories = new();

    public HumanCycleBehavior_Entertainment(HumanBehaviorHandler _handler)
    {
        handler = _handler;
        entertainmentTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
        findTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
        // Cooldowns are not carried out of the main world.
        _handler.holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            entertainmentHistories.Clear();
        });
    }

    void IState.OnEnter()
    {
    }

    void IState.OnExit()
    {
        // Leaving the state gives back the reserved place; otherwise the building's count stays
        // high and its entertainmentMaxCount check keeps rejecting others.
        EndEntertainmentBuilding();
    }

    void IState.OnUpdate()
    {
        if (PlayerControl.I.CurrentReadable == handler.holder)
        {
            handler.holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logEntertainmentStatus.Text);
        }

        // A building that is now in another world is dropped, and its place is released.
        if (currentEntertainmentBuilding != null && currentEntertainmentBuilding.World != handler.holder.World)
        {
            EndEntertainmentBuilding();
        }

        if (currentEntertainmentBuilding == null)
        {
            // The search runs on findTicker with longActionDuration, not on every update.
            findTicker.Tick(Config_Level.I.longActionDuration, () =>
            {
                // Radius in grid cells by integer division: maxBehaviorDistance 50 with gridSize
                // 16 gives 3; anything under 16 gives 0, raised to 1.
                int maxDistance = Mathf.Max(handler.maxBehaviorDistance / Config_Level.I.gridSize, 1);
                // Despite its name, this is the current hour that cooldowns are measured against.
                float entertainmentCoolDownHour = Level.I.hourTime;

                // Cooldown example: last visit at hour 10 with a cooldown of 4 passes only once
                // the hour exceeds 14. The faith clause rejects only when the building requests
                // faith, the unit has a faith, and that faith differs from the building's own, or
                // from its society's when the building has none.
                Building nearestBuilding = Map.I.GetNearestBuilding(handler.holder.PivotPos, maxDistance, (_building)
                    => _building.CanEntertainment &&
                        _building.SocietyOwner == handler.holder.Society &&
                        entertainmentHistories.GetValueOrDefault(_building, float.MinValue) + _building.config.entertainmentCoolDownHour < entertainmentCoolDownHour &&
                        _building.entertainmentingUnits.Count < _building.config.entertainmentMaxCount &&
                        handler.holder.unitLinker.CheckUnit(_building.config.entertainmentChecker) &&
                        !(_building.config.requestFaith && !handler.holder.AttributeHandler.IsEmptyFaith && handler.holder.AttributeHandler.currentFaith != (_building.AttributeHandler.currentFaith ?? _building.Society?.currentFaith)) &&
                        !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_building));
                // With no match the unit wanders below and retries on the next find tick.
                if (nearestBuilding != null)
                {
                    StartEntertainmentBuilding(nearestBuilding);
                }
            });
        }

        if (currentEntertainmentBuilding != null)
        {
            if (!currentEntertainmentBuilding.IsReached(handler.holder))
            {
                // Running leaves the target in place; Fail drops it and frees the place.
                switch (handler.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(currentEntertainmentBuilding.DoorPos)))
                {
                    case ExecuteStatus.Succuss:
                        // Arriving puts the unit into the building's container, if it has one; the
                        // behavior itself runs on a later update where IsReached holds.
                        currentEntertainmentBuilding.unitLinker.unitContainerHandler?.Enter(handler.holder);
                        break;
                    case ExecuteStatus.Fail:
                        EndEntertainmentBuilding();
                        break;
                }
            }
            else
            {
                // The behavior carries the building's faith, and the building's display name for
                // the log.
                handler.holder.unitLinker.ExecutePersonalBehavior(new PersonalBehaviorData { behavior = currentEntertainmentBuilding.config.entertainmentBehavior, faith = currentEntertainmentBuilding.attributeHandler.currentFaith, logName = currentEntertainmentBuilding.config.DisplayName });
                currentEntertainmentBuilding.unitLinker.animalHandler?.LogEvent(new LocalizeText
                {
                    content = "{0}{1}",
                    localizeStrings = new List<SerializableKeyValue<string, string>> { new("0", handler.holder.DisplayName) },
                    localizeTexts = new List<SerializableKeyValue<string, LocalizeText>> { new("1", currentEntertainmentBuilding.config.entertainmentBehavior.DisplayName) }
                });
                // The hour is stamped before the place is released, which starts this building's
                // cooldown for this unit.
                entertainmentHistories.Set(currentEntertainmentBuilding, Level.I.hourTime);
                currentEntertainmentBuilding.BeEntertainment(handler.holder);
                // A reservation covers exactly one visit; the next update searches again.
                EndEntertainmentBuilding();
            }
        }
        else
        {
            // Without a building the unit wanders in the Buildable area.
            handler.holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Buildable);
        }
    }

    void StartEntertainmentBuilding(Building _newBuilding)
    {
        // Any earlier reservation is released first, so the unit never holds places in two
        // buildings.
        EndEntertainmentBuilding();
        currentEntertainmentBuilding = _newBuilding;
        currentEntertainmentBuilding.entertainmentingUnits.Add(handler.holder);
    }

    void EndEntertainmentBuilding()
    {
        // When no building is held, no list is touched, but the field is still cleared.
        if (currentEntertainmentBuilding != null)
        {
            currentEntertainmentBuilding.entertainmentingUnits.Remove(handler.holder);
        }
        currentEntertainmentBuilding = null;
    }


    #region 序列化
    /// <summary>
    /// Save form with buildings stored as unit ids.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int currentEntertainmentBuilding;
        [ProtoMember(2)] public Ticker entertainmentTicker;
        [ProtoMember(3)] public Ticker findTicker;
        [ProtoMember(4)] public List<SerializableKeyValue<int, float>> entertainmentHistories = new();
    }

    public Data Serialize()
    {
        Data data = new Data
        {
            currentEntertainmentBuilding = currentEntertainmentBuilding?.unitHandler?.id ?? default,
            entertainmentTicker = entertainmentTicker,
            findTicker = findTicker,
            entertainmentHistories = entertainmentHistories.Where(a => a.Key != null).Select(a => new SerializableKeyValue<int, float>(a.Key.unitHandler.id, a.Value)).ToList(),
        };
        return data;
    }

    public void Deserialize(Data data)
    {
        // The id is resolved through UnitControl; a unit that is not a Building becomes null.
        currentEntertainmentBuilding = UnitControl.I.IdToUnit(data.currentEntertainmentBuilding) as Building;
        entertainmentTicker = data.entertainmentTicker;
        findTicker = data.findTicker;
        // ToDictionary throws if two saved ids resolve to the same key, including two that both
        // resolve to null.
        entertainmentHistories = data.entertainmentHistories.ToDictionary(a => UnitControl.I.IdToUnit(a.key) as Building, a => a.value);
    }
    #endregion
}
