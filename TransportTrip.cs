/*
 * Holds one ship's run: it collects requests that share a start door and a target door, then
 * carries them. TrafficDispatchSystem.LogicUpdate drives the stage from Gathering to Transport and
 * calls Release when the ship is lost or the trip is empty. CanMergeRequest decides which requests
 * may join, and StartTransport restarts the timer for the travel phase. Release unlinks the ship
 * and the requests before removing the trip from the dispatch dictionary. failTargetPoints records
 * destination points that failed, so that rerouting avoids them.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TransportTrip
{
    public int id;
    public TransportTripStage stage;
    public LandDoor startDoor;
    public LandDoor targetDoor;
    public float startHourTime;
    public Ship ship;
    public List<TransportRequest> requests=new List<TransportRequest>();
    public List<Vector2Int> failTargetPoints=new List<Vector2Int>();

    /// <summary>
    /// LogicUpdate reads this flag in both stages. StartTransport and rerouting clear it.
    /// </summary>
    public bool isShipFailMove;
    /// <summary>
    /// Only a gathering trip with identical doors, a free place and a ship able to carry the unit
    /// accepts a request. For example, with maxCarryingUnitCount 4 and 4 requests already joined, a
    /// fifth request is refused. The check needs ship to be set, as NewTrip does.
    /// </summary>
    public bool CanMergeRequest(TransportRequest _request)
    {
        if(stage!=TransportTripStage.Gathering)
        {
            return false;
        }
        if(startDoor!=_request.startDoor)
        {
            return false;
        }
        if(targetDoor!=_request.targetDoor)
        {
            return false;
        }

        if (requests.Count >= ship.config.maxCarryingUnitCount)
        {
            return false;
        }

        if(!ship.CanCarryUnit(_request.unit))
        {
            return false;
        }
        return true;
    }

    public void StartTransport()
    {
        // Restarts the clock so that the 24-hour transport limit counts from departure, not from
        // the start of gathering.
        startHourTime = Level.I.hourTime;
        this.stage = TransportTripStage.Transport;
        isShipFailMove = false;
    }

    public void Release()
    {
        if (ship != null)
        {
            this.ship.transportTrip = null;
            this.ship = null;
        }

        // Iterates a copy because RemoveTrip deletes from requests. Each request goes back to
        // SearchShip.
        foreach (var request in requests.ToArray())
        {
            request.RemoveTrip();
        }
        this.stage = TransportTripStage.Over;
        TrafficDispatchSystem.I.transportTripDict.Remove(id);
    }

    public Data Serialize()
    {
        return new Data()
        {
            id=id,
            stage=stage,
            startDoor = startDoor.Serialize(),
            targetDoor=targetDoor.Serialize(),
            startHourTime=startHourTime,
            ship=ship?.ID??0,
            isShipFailMove=isShipFailMove,
            requests=requests.Select(a=>a.id).ToList(),
            failTargetPoints = Vector2IntExtend.Serialize(failTargetPoints)
        };
    }

    public void Deserialize(Data data)
    {
        id = data.id;
        stage = data.stage;
        startDoor = LandDoor.Deserialize(data.startDoor);
        targetDoor=LandDoor.Deserialize(data.targetDoor);
        startHourTime=data.startHourTime;
        ship=UnitControl.I.IdToUnit(data.ship) as Ship;
        isShipFailMove=data.isShipFailMove;
        // Ids are resolved through the dispatch dictionary, so DeserializeId must have run first.
        // Ids that are not found become null entries.
        requests = data.requests.Select(a => TrafficDispatchSystem.I.IdToTransportRequest(a)).ToList();
        failTargetPoints=Vector2IntExtend.Deserialize(data.failTargetPoints);
    }

    #region data
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int id;
        [ProtoMember(2)]
        public TransportTripStage stage;
        [ProtoMember(3)]
        public LandDoor.Data startDoor;
        [ProtoMember(4)]
        public LandDoor.Data targetDoor;
        [ProtoMember(5)]
        public float startHourTime;
        [ProtoMember(6)]
        public int ship;
        /// <summary>
        /// Tag 10 sits out of order among its neighbours. Tags, not field order, identify fields in
        /// saved data.
        /// </summary>
        [ProtoMember(10)]
        public bool isShipFailMove;

        [ProtoMember(7)]
        public List<int> requests = new List<int>();
        [ProtoMember(8)]
        public List<Vector2IntExtend.Data> failTargetPoints = new List<Vector2IntExtend.Data>();
    } 
    #endregion
}
