/*
 * Tracks one unit's request to be carried from a start door to a target door. The request moves
 * from searching, to riding a trip, to a final outcome. AddTrip and RemoveTrip keep the trip's
 * requests list in step with the trip field. Each ending method also drops the request from the
 * dispatch dictionary, so LogicUpdate stops handling it.
 */
using ProtoBuf;
using System.Collections.Generic;
public class TransportRequest
{
    public int id;
    public TransportRequestStage stage;
    public UnitBase unit;
    public LandDoor startDoor;
    public LandDoor targetDoor;
    public float startHourTime;
    public TransportTrip trip;

    /// <summary>
    /// This method does not detach the request from any trip already set in the trip field.
    /// </summary>
    public void AddTrip(TransportTrip _trip)
    {
        trip = _trip;
        this.trip.requests.Add(this);
        this.stage = TransportRequestStage.TripRunning;
    }

    public void RemoveTrip()
    {
        if (trip != null)
        {
            trip.requests.Remove(this);
            trip = null;
        }
        // After this, the request is searching again and LogicUpdate will look for a ship for it
        // on its next run.
        this.stage = TransportRequestStage.SearchShip;
    }

    public void TimeOut()
    {
        // RemoveTrip sets SearchShip first. The next line overwrites that with the final outcome,
        // and removing the id keeps LogicUpdate from touching the request again.
        RemoveTrip();
        this.stage = TransportRequestStage.TimeOut;
        TrafficDispatchSystem.I.transprotRequestDict.Remove(id);
    }

    public void DoorChange()
    {
        RemoveTrip();
        this.stage = TransportRequestStage.DoorChange;
        TrafficDispatchSystem.I.transprotRequestDict.Remove(id);
    }

    public void Complete()
    {
        RemoveTrip();
        this.stage = TransportRequestStage.Succuss;
        TrafficDispatchSystem.I.transprotRequestDict.Remove(id);
    }

    public void Cancel()
    {
        RemoveTrip();
        this.stage = TransportRequestStage.Cancel;
        TrafficDispatchSystem.I.transprotRequestDict.Remove(id);
    }

    public Data Serialize()
    {
        return new Data()
        {
            id = id,
            stage = stage,
            unit = unit?.ID ?? 0,
            startDoor = startDoor.Serialize(),
            targetDoor = targetDoor.Serialize(),
            startHourTime = startHourTime,
            trip = trip?.id ?? 0
        };
    }

    public void Deserialize(Data data)
    {
        id = data.id;
        stage = data.stage;
        unit=UnitControl.I.IdToUnit(data.unit);
        startDoor = LandDoor.Deserialize(data.startDoor);
        targetDoor = LandDoor.Deserialize(data.targetDoor);
        startHourTime = data.startHourTime;
        // Needs the trip objects already created by DeserializeId. An id of 0 yields null.
        trip=TrafficDispatchSystem.I.IdToTransportTrip(data.trip);
    }

    #region data
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int id;
        [ProtoMember(2)]
        public TransportRequestStage stage;
        [ProtoMember(3)]
        public int unit;
        [ProtoMember(4)]
        public LandDoor.Data startDoor;
        [ProtoMember(5)]
        public LandDoor.Data targetDoor;
        [ProtoMember(6)]
        public float startHourTime;
        [ProtoMember(7)]
        public int trip;
 

    } 
    #endregion
}
