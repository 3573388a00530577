/*
 * A transport ship unit that builds its handler set in Create, idles at idlePos, and carries units
 * between doors while a TransportTrip is assigned. The ship is itself one of the behavior handlers
 * of its AnimalHandler, next to its move handler; its priority rises to Middle during a trip, and
 * any failed move during a trip is flagged on that trip. Passengers go through the
 * UnitContainerHandler, and each one's move handler is kept busy while aboard. Loading is split
 * into DeserializeId, which rebuilds config and handlers, and Deserialize, which fills them and
 * resolves the port and trip from IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ship : UnitBase, IUnitBehaviorHandler
{
    public Config_Ship config;
    public UnitHandler unitHandler;
    public UnitViewHandler unitViewHandler;
    public AttributeHandler attributeHandler;
    public BuffHandler buffHandler;
    public MoveBehaviorHandler moveBehaviorHandler;
    public UnitContainerHandler unitContainerHandler;
    public AnimalHandler animalHandler;
    public Building port;
    public Vector2Int idlePos;
    /// <summary>
    /// Temporary ships skip the daily health change and leave for the empty world once their idle
    /// move ends.
    /// </summary>
    public bool isTemp;

    public bool IsInTrip => transportTrip != null;
    public TransportTrip transportTrip;

    public void Create()
    {
        unitLinker = new UnitLinker(this);
        unitHandler = new UnitHandler(this);
        unitViewHandler = new UnitViewHandler(this);
        attributeHandler = new AttributeHandler(this);
        buffHandler = new BuffHandler(this);
        moveBehaviorHandler = new MoveBehaviorHandler(this);
        // unitLinker is created before the handlers, which take this ship and, as
        // UnitContainerHandler does, register themselves on its linker.
        unitContainerHandler = new UnitContainerHandler(this, config.maxCarryingUnitCount);

        animalHandler = new AnimalHandler(this, new List<IUnitBehaviorHandler>() {this, moveBehaviorHandler});

        unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            // Leaving the main world kills every carried unit and hands the ship back to its port.
            unitContainerHandler.Break(true);
            if (port != null)
            {
                port.ReleaseShip(this);
            }
        });

        // Counting busy on entry and exit keeps a passenger's move handler busy for exactly the
        // time it is aboard.
        unitContainerHandler.onEnter += (_unit) => { _unit.unitLinker.moveBehaviorHandler.busyCounter++; };
        unitContainerHandler.onExit += (_unit) => { _unit.unitLinker.moveBehaviorHandler.busyCounter--; };

        attributeHandler.healthMax = config.health;
        attributeHandler.lifetime = 10000;
    }

    void IUnitBehaviorHandler.Update()
    {
    }

    ExecutePriority IUnitBehaviorHandler.ExecutePriority
    {
        get
        {
            if (!IsInTrip)
            {
                return ExecutePriority.Low;
            }
            else
            {
                return ExecutePriority.Middle;
            }
        }
    }

    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        if (!IsInTrip)
        {
            //不在运输中
            var status = unitLinker.moveBehaviorHandler.MoveToNearest(new MoveTarget(idlePos));

            // A temporary ship returns once the idle move has finished, whether it reached the
            // spot or not.
            if ((status == ExecuteStatus.Fail || status == ExecuteStatus.Succuss) && isTemp)
            {
                //回归
                unitLinker.EnterEmptyWorld();
            }
        }
        else
        {
            //进入运输模式
            switch (transportTrip.stage)
            {
                // Gathering heads for the start door's water side (toLandPoint), where passengers board;
                // Transport for the target door.
                case TransportTripStage.Gathering:
                    //去接人
                    var status = unitLinker.moveBehaviorHandler.MoveTo(
                        new MoveTarget(transportTrip.startDoor.toLandPoint), Vector2Int.zero);
                    if (status == ExecuteStatus.Fail)
                    {
                        transportTrip.isShipFailMove = true;
                    }

                    break;
                case TransportTripStage.Transport:
                    //去放人
                    var status2 = unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(transportTrip.targetDoor.point),
                        Vector2Int.zero);
                    if (status2 == ExecuteStatus.Fail)
                    {
                        transportTrip.isShipFailMove = true;
                    }

                    break;
            }
        }

        // Always Running regardless of move results; failures reach the trip only through
        // isShipFailMove.
        return ExecuteStatus.Running;
    }

    public void CycleUpdate()
    {
        unitLinker.CycleUpdate();
        animalHandler.CycleUpdate_Alive();
    }

    public void OnDayUpdate()
    {
        attributeHandler.RawAttributeModify(AttributeType.Age, 1, AttributeModifySourceType.None);
        // Non-temporary ships docked at a port heal by shipDayHealthModifyRatio of max health, at
        // least 1, while portless ones take the same share as damage; with max 100 and a ratio of
        // 0.05 that is 5 either way.
        if (!isTemp)
        {
            if (port != null)
            {
                attributeHandler.RawAttributeModify(AttributeType.Health,
                    Mathf.Max(1,
                        Mathf.RoundToInt(attributeHandler.HealthMax * Config_Level.I.shipDayHealthModifyRatio)),
                    AttributeModifySourceType.None);
            }
            else
            {
                unitLinker.TakeDamage(
                    Mathf.RoundToInt(attributeHandler.HealthMax * Config_Level.I.shipDayHealthModifyRatio),
                    DamageSourceType.Rule);
            }
        }

        unitLinker.DayUpdate();
    }

    public void AddToItinerary(UnitBase _unit)
    {
        unitLinker.unitContainerHandler.Enter(_unit);
        // Needs an active transportTrip: the unit boards first, then a traffic request from the
        // trip's start door to its target door is created and tied to this trip.
        TrafficDispatchSystem.I.NewRequest(_unit, transportTrip.startDoor, transportTrip.targetDoor)
            .AddTrip(transportTrip);
    }

    public void RemoveFromItinerary(UnitBase _unit)
    {
        unitLinker.unitContainerHandler.Exit(_unit);
        // Units with no matching request on the trip are only taken off the ship.
        var request = transportTrip.requests.Find((a) => a.unit == _unit);
        if (request != null)
        {
            request.Cancel();
        }
    }

    public bool CanCarryUnit(UnitBase _unit)
    {
        // Only a ship with a port carries units, and only those of the port's society.
        return port != null && _unit.Society == port.Society;
    }

    //----------------------序列化-----------------------

    [ProtoBuf.ProtoContract]
    public class Data
    {
        //配置
        [ProtoBuf.ProtoMember(1)] public string config;

        //Unit
        [ProtoBuf.ProtoMember(2)] public UnitHandler.Data unitHandler;
        [ProtoBuf.ProtoMember(3)] public UnitViewHandler.Data unitViewHandler;

        //Attribute
        [ProtoBuf.ProtoMember(4)] public AttributeHandler.Data attributeHandler;

        //Buff
        [ProtoBuf.ProtoMember(5)] public BuffHandler.Data buffHandler;

        //MoveUnit
        [ProtoBuf.ProtoMember(6)] public MoveBehaviorHandler.Data moveUnitBehavior;

        //UnitContainer
        [ProtoBuf.ProtoMember(8)] public UnitContainerHandler.Data unitContainerHandler;

        //Animal
        [ProtoBuf.ProtoMember(101)] public AnimalHandler.Data animalHandler;

        //港口
        [ProtoBuf.ProtoMember(9)] public int port;

        //空闲位置
        [ProtoBuf.ProtoMember(10)] public Vector2IntExtend.Data idlePos;
        [ProtoBuf.ProtoMember(11)] public bool isTemp;
        [ProtoBuf.ProtoMember(12)] public int transportTrip;
    }

    public Data Serialize()
    {
        Data data = new Data();

        data.config = config?.Serialize();
        data.unitHandler = unitHandler.Serialize();
        data.unitViewHandler = unitViewHandler.Serialize();
        data.attributeHandler = attributeHandler.Serialize();
        data.buffHandler = buffHandler.Serialize();
        data.moveUnitBehavior = moveBehaviorHandler.Serialize();
        data.unitContainerHandler = unitContainerHandler.Serialize();
        data.animalHandler = animalHandler.Serialize();
        // Port and trip are stored by ID, with 0 when there is none.
        data.port = port?.unitLinker?.GetID() ?? 0;
        data.idlePos = Vector2IntExtend.Serialize(idlePos);
        data.isTemp = isTemp;
        data.transportTrip = transportTrip?.id ?? 0;

        return data;
    }

    public void DeserializeId(Data data)
    {
        // Must run before Deserialize, since Create builds the handlers that Deserialize fills.
        config = data.config.Deserialize<Config_Ship>();

        Create();
    }

    public void Deserialize(Data data)
    {
        unitHandler.Deserialize(data.unitHandler);
        unitViewHandler.Deserialize(data.unitViewHandler);
        attributeHandler.Deserialize(data.attributeHandler);
        buffHandler.Deserialize(data.buffHandler);
        moveBehaviorHandler.Deserialize(data.moveUnitBehavior);
        unitContainerHandler.Deserialize(data.unitContainerHandler);
        animalHandler.Deserialize(data.animalHandler);
        // port becomes null if the looked-up unit is not a Building.
        port = UnitControl.I.IdToUnit(data.port) as Building;
        idlePos = Vector2IntExtend.Deserialize(data.idlePos);
        isTemp = data.isTemp;
        transportTrip = TrafficDispatchSystem.I.IdToTransportTrip(data.transportTrip);

        unitLinker.OnAfterDeserialize();
    }
}
