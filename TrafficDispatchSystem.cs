using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

/// <summary>
/// 交通调度系统
/// 1.持有所有进行中的转运单TransportRequest
/// 所有Request统一从这个类创建并激活.
/// [注意]这里激活是指添加到transprotRequestDict,进入调度
/// 2.持有所有运行中的转运行程TransportTrip
/// </summary>
public class TrafficDispatchSystem
{
    /// <summary>
    /// These are hour limits: a request may search for a ship for up to 12 hours, and a trip may
    /// gather for 12 and travel for 24 before LogicUpdate intervenes.
    /// </summary>
    private const int MAX_REQUEST_HOUR = 12;
    private const int MAX_GATHERING_HOUR = 12;
    private const int MAX_TRANSPORT_HOUR = 24;

    public static TrafficDispatchSystem I { get; set; }

    /// <summary>
    /// 当前世界的船只
    /// </summary>
    public List<Ship> AllShip => UnitControl.I.worldShips[Config_Level.I.mainWorld];

    public void Create()
    {
        I = this;
    }

    public Dictionary<int, TransportRequest> transprotRequestDict = new Dictionary<int, TransportRequest>();
    public Dictionary<int, TransportTrip> transportTripDict = new Dictionary<int, TransportTrip>();
    /// <summary>
    /// Ids start at 1, so the 0 that Serialize writes for a missing unit, trip or ship never
    /// matches a stored key.
    /// </summary>
    public int transportRequestCounter = 1;
    public int transportTripCounter = 1;

    /// <summary>
    /// Returns null for an unknown id, including 0.
    /// </summary>
    public TransportRequest IdToTransportRequest(int _id) => transprotRequestDict.GetValueOrDefault(_id);

    public TransportTrip IdToTransportTrip(int _id) => transportTripDict.GetValueOrDefault(_id);

    /// <summary>
    /// 请求运输
    /// </summary>
    /// <param name="_unit">运输单位</param>
    /// <param name="_startDoor">起始大门</param>
    /// <param name="_targetDoor">目标大门</param>
    public TransportRequest RequestTransport(UnitBase _unit,LandDoor _startDoor, LandDoor _targetDoor)
    {
        //0.创建请求
        var request = NewRequest(_unit,_startDoor,_targetDoor);
        
        //1.合乘
        TransportTrip target = transportTripDict.Values.FirstOrDefault((t) => t.CanMergeRequest(request));

        //2.加入行程
        if (target != null)
        {
            // Joins the first trip that CanMergeRequest accepts. If none accepts, the request
            // stays in the dictionary without a trip, and LogicUpdate may match it with a ship
            // later.
            request.AddTrip(target);
        }
        return request;
    }


    /// <summary>
    /// Registers the request at once and stamps the current hour, from which LogicUpdate measures
    /// the 12-hour search limit.
    /// </summary>
    public TransportRequest NewRequest(UnitBase _unit,LandDoor _startDoor, LandDoor _targetDoor)
    {
        TransportRequest request = new TransportRequest()
        {
            id = transportRequestCounter++,
            unit = _unit,
            startDoor = _startDoor,
            targetDoor = _targetDoor,
            startHourTime = Level.I.hourTime
        };
        transprotRequestDict.Add(request.id, request);
        return request;
    }

    /// <summary>
    /// Links the trip and the ship in both directions, which Release later undoes, and starts the
    /// gathering timer at the current hour.
    /// </summary>
    public TransportTrip NewTrip(LandDoor _startDoor, LandDoor _targetDoor, Ship _ship)
    {
        TransportTrip trip = new TransportTrip()
        {
            id = transportTripCounter++,
            startDoor = _startDoor,
            targetDoor=_targetDoor,
            stage = TransportTripStage.Gathering,
            startHourTime = Level.I.hourTime
        };
        trip.ship=_ship;
        _ship.transportTrip=trip;
        transportTripDict.Add(trip.id, trip);
        return trip;
    }

    public void LogicUpdate()
    {
        // Work happens only on every rate-th logic tick. For example, logicToHour 10 and
        // normalActionDuration 0.5 give a rate of 5, so ticks 0, 5 and 10 run and the ticks in
        // between return. The product is truncated to int.
        int rate = (int)(Config_Level.I.logicToHour * Config_Level.I.normalActionDuration);
        if(Level.I.logicTime % rate != 0)
        {
            return;
        }

        float hourTime = Level.I.hourTime;
        // The query is copied to an array because TimeOut and DoorChange remove entries from the
        // dictionary during the loop.
        var validRequests = transprotRequestDict.Values.Where(a => a.stage == TransportRequestStage.SearchShip).ToArray();
        foreach (var request in validRequests)
        {
            // A request that already joined a trip created earlier in this same loop is no longer
            // in SearchShip, so it is skipped here.
            if(request.stage!=TransportRequestStage.SearchShip)
            {
                continue;
            }
            //1.找到船
            Ship ship = FindBestShip(request);

            if (ship != null)
            {
                TransportTrip newTrip = NewTrip(request.startDoor, request.targetDoor, ship);
                request.AddTrip(newTrip);
                // Other searching requests with the same doors join the new trip until
                // CanMergeRequest refuses them. This lazy query only reads the dictionary, and
                // AddTrip does not change the dictionary.
                var validRequests1 = transprotRequestDict.Values.Where(a => a.stage == TransportRequestStage.SearchShip);
                foreach (var request1 in validRequests1)
                {
                    if (newTrip.CanMergeRequest(request1))
                    {
                        request1.AddTrip(newTrip);
                    }
                }
                continue;
            }
            //1.3 如果大门无效
            else if (!IsDoorValid(request.startDoor) || !IsDoorValid(request.targetDoor))
            {
                // This branch is reached only when no ship was found. A request whose door no
                // longer matches its land layers ends with DoorChange.
                request.DoorChange();
                continue;
            }
            //2.如果超时
            else if (request.startHourTime + MAX_REQUEST_HOUR < hourTime)
            {
                // Example: a request started at hour 3 times out once hourTime passes 15. Until
                // then it is retried on every run.
                request.TimeOut();
            }
        }

        //1.循环行程
        //1.1 如果船被摧毁 或者 行程内无成员 => 释放
        //1.2 如果targetDoor无效 => 返回出发点,开始运输
        //1.3 如果startDoor无效 或者 船无法继续通行 => 移除未上船的单位,开始运输
        //1.4 如果超时 => 未上船的单位超时,开始运输
        //1.5 如果全部成员上船 => 开始运输
        var trips = transportTripDict.Values.ToArray();
        // Trips are iterated from a copy because Release removes them from transportTripDict.
        for (int i = 0; i < trips.Length; i++)
        {
            TransportTrip trip = trips[i];
            switch (trip.stage)
            {
                case TransportTripStage.Gathering:
                    // Release sends every remaining request back to SearchShip, so those requests
                    // can be matched with a new ship.
                    if (trip.ship == null || trip.ship.unitHandler.IsDestroy || trip.requests.Count == 0)
                    {
                        trip.Release();
                    }
                    else if (!IsDoorValid(trip.targetDoor))
                    {
                        // The destination is no longer valid, so the trip turns around and carries
                        // whoever is aboard back to the start door.
                        trip.targetDoor = trip.startDoor;
                        trip.StartTransport();
                    }
                    else if (trip.isShipFailMove || !IsDoorValid(trip.startDoor))
                    {
                        // The loop runs backwards because RemoveTrip deletes the request from
                        // trip.requests. Units not yet aboard go back to searching, and the ship
                        // leaves with the units already inside.
                        for (int j = trip.requests.Count - 1; j >= 0; j--)
                        {
                            var request = trip.requests[j];
                            if (request.unit.unitLinker.Container != trip.ship)
                            {
                                request.RemoveTrip();
                            }
                        }
                        trip.StartTransport();
                    }
                    else if (trip.startHourTime + MAX_GATHERING_HOUR < hourTime)
                    {
                        for (int j = trip.requests.Count - 1; j >= 0; j--)
                        {
                            var request = trip.requests[j];
                            if (request.unit.unitLinker.Container != trip.ship)
                            {
                                // Units still ashore after 12 hours of gathering lose their
                                // request entirely, unlike in the branch above, where they search
                                // again.
                                request.TimeOut();
                            }
                        }
                        trip.StartTransport();
                    }
                    else
                    {
                        bool canStartTransport = true;
                        foreach (var request in trip.requests)
                        {
                            //上船
                            if (request.unit.unitLinker.Container != trip.ship)
                            {
                                // A unit boards only when it stands on the door point, the ship
                                // waits at the door's toLandPoint, and the enter cooldown allows
                                // it. Any unit not aboard when this check starts keeps the trip
                                // gathering, even if it boarded during this pass.
                                if (request.unit.PivotPos == trip.startDoor.point && trip.ship.PivotPos == trip.startDoor.toLandPoint)
                                {
                                    if (trip.ship.unitContainerHandler.IsEnterCoolDown)
                                    {
                                        trip.ship.unitContainerHandler.Enter(request.unit);
                                    }
                                }
                                canStartTransport = false;
                            }
                        }

                        if (canStartTransport)
                        {
                            trip.StartTransport();
                        }
                    }
                    break;
                case TransportTripStage.Transport:
                    if (trip.ship == null || trip.ship.unitHandler.IsDestroy || trip.requests.Count == 0)
                    {
                        trip.Release();
                    }
                    else if (trip.isShipFailMove || !IsDoorValid(trip.targetDoor) || trip.startHourTime + MAX_TRANSPORT_HOUR < hourTime)
                    {
                        // Triggered when the ship failed to move, the target door became invalid
                        // or 24 hours passed. The timer restarts, the current target point is
                        // recorded as failed, and the ship picks another portal in its own land
                        // group.
                        trip.startHourTime = hourTime;
                        trip.failTargetPoints.Add(trip.targetDoor.point);
                        trip.isShipFailMove = false;
                        var targetPortal = Map.I.multiLandPath.GetLandGroup(trip.ship.PivotPos).portals.MaxOf((_p) => 
                        {
                            if (trip.failTargetPoints.Contains(_p.Key)) 
                            {
                                // A portal whose point already failed gets the lowest possible
                                // score, so it is picked only if no other portal scores higher.
                                return int.MinValue;
                            }
                            int dis = (_p.Key - trip.targetDoor.point).CrossDistance();
                            // The score favours large doors over nearness. A portal whose largest
                            // door has 4 grids at distance 15 scores 40 - 15 = 25, which beats a
                            // portal with a 2-grid door at distance 3, scoring 20 - 3 = 17.
                            return _p.Value.landDoors.Max(_ld=>_ld.Key.grids.Count)*10 - dis;
                        });
                        // Within the chosen portal, the door with the most grids becomes the new
                        // target.
                        var targetDoor= targetPortal.Item1.Value.landDoors.MaxOf(ld => ld.Key.grids.Count);
                        trip.targetDoor = targetDoor.Item1.Value;
                    }
                    else if (trip.ship.unitContainerHandler.IsExitCoolDown)
                    {
                        // Once the ship sits on the target door point, a single unit disembarks
                        // per run while the exit cooldown allows it. That unit is placed on the
                        // door's toLandPoint.
                        foreach (var request in trip.requests)
                        {
                            if (trip.ship.PivotPos == trip.targetDoor.point)
                            {
                                trip.ship.unitContainerHandler.Exit(request.unit);
                                request.unit.unitLinker.SetDetailPos(trip.targetDoor.toLandPoint, true);
                                if (trip.targetDoor == request.targetDoor)
                                {
                                    // A unit landed at a door other than the one it asked for, for
                                    // example after a turnaround or a reroute, ends with
                                    // DoorChange instead of Complete.
                                    request.Complete();
                                }
                                else
                                {
                                    request.DoorChange();
                                }
                                // Complete and DoorChange remove the request from trip.requests,
                                // so the loop stops here rather than continue enumerating the
                                // changed list.
                                break;
                            }
                        }

                    }
                    break;
                default:
                    break;
            }
        }


        //空闲船只分配港口
        List<Ship> allIdleShip = new List<Ship>();
        // Idle ships are ships that are not temporary and have no port.
        foreach (var item in AllShip)
        {
            if(item.isTemp)
            {
                continue;
            }
            if (item.port != null)
            {
                continue;
            }
            allIdleShip.Add(item);
        }
        if (allIdleShip.Count > 0)
        {
            // Candidate ports are every society's occupied port buildings. The query is lazy, so
            // it is evaluated again for each land group.
            var allBuildings = SocietyControl.I.societies.SelectMany(a => a.occupyBuildingDatas.Where(b => b.Key.IsPort).SelectMany(c=>c.Value));
            var shipGroups = allIdleShip.GroupBy(a => Map.I.multiLandPath.GetLandGroup(a.CenterPos));
            foreach (var shipGroup in shipGroups)
            {
                // Ships go only to ports on their own land group, judged by CenterPos, that are
                // built or upgrading from a built base.
                var validPorts = allBuildings.Where(a => shipGroup.Key == Map.I.multiLandPath.GetLandGroup(a.CenterPos) && a.IsBuildCompleteOrUpgradeFromBase).ToList();

                foreach (var ship in shipGroup)
                {
                    Building target = null;
                    float dis = float.MaxValue;
                    foreach (var port in validPorts)
                    {
                        // A port with no free places (maxShipCount minus its current ship count is
                        // 0 or less) is skipped. The nearest remaining port by CrossDistance wins.
                        int portCount = port.config.maxShipCount - port.ships.Count;
                        if(portCount<=0) continue;
                        float temp = (port.PivotPos - ship.PivotPos).CrossDistance();
                        if (temp < dis)
                        {
                            dis = temp;
                            target = port;
                        }
                    }
                    if (target != null)
                    {
                        target.AddShip(ship);
                    }
                }
            }    
        }
    }
    bool IsDoorValid(LandDoor _door)
    {
        // A door is valid while the land group at its point still has the door's layer and the
        // land group at its toLandPoint still has its toLandLayer.
        return Map.I.multiLandPath.GetLandGroup(_door.point).layer == _door.layer &&
            Map.I.multiLandPath.GetLandGroup(_door.toLandPoint).layer == _door.toLandLayer;
    }


    public Ship FindBestShip(TransportRequest _request)
    {
        // Qualifying ships must be able to carry the unit, have no trip, and be in the same land
        // group as the start door's toLandPoint. The nearest by CrossDistance wins, and the method
        // returns null when no ship qualifies.
        var startDoorLand = Map.I.multiLandPath.GetLandGroup(_request.startDoor.toLandPoint);
        Ship targetShip = null;
        int minDis = int.MaxValue;
        foreach (var ship in GetCanUseShips(_request.unit))
        {
            if(ship.IsInTrip)
            {
                continue;
            }
            if (Map.I.multiLandPath.GetLandGroup(ship.PivotPos) != startDoorLand)
            {
                continue;
            }
            int dis = (ship.PivotPos - _request.startDoor.toLandPoint).CrossDistance();
            if (dis < minDis)
            {
                minDis = dis;
                targetShip = ship;
            }
        }
        return targetShip;
    }

    public List<Ship> GetCanUseShips(UnitBase _unit)
    {
        return AllShip.Where(a => a.CanCarryUnit(_unit)).ToList();
    }

    public Data Serialize()
    {
        return new Data()
        {
            transprotRequestDict = transprotRequestDict.Select(a=>new SerializableKeyValue<int, TransportRequest.Data>(a.Key, a.Value.Serialize())).ToList(),
            transportTripDict = transportTripDict.Select(a=>new SerializableKeyValue<int, TransportTrip.Data>(a.Key, a.Value.Serialize())).ToList(),
            transportRequestCounter = transportRequestCounter,
            transportTripCounter = transportTripCounter
        };
    }

    public void DeserializeId(Data _data)
    {
        // This is the first pass. It creates empty objects under their saved ids so that
        // Deserialize can resolve the references between requests and trips through
        // IdToTransportRequest and IdToTransportTrip.
        transprotRequestDict=_data.transprotRequestDict.ToDictionary(a => a.key, _=>new TransportRequest());
        transportTripDict=_data.transportTripDict.ToDictionary(a => a.key, _=>new TransportTrip());
        transportRequestCounter = _data.transportRequestCounter;
        transportTripCounter = _data.transportTripCounter;
    }

    public void Deserialize(Data _data)
    {
        foreach (var item in _data.transprotRequestDict)
        {
            // The dictionary indexer throws KeyNotFoundException for any key that DeserializeId
            // did not create from the same data.
            transprotRequestDict[item.key].Deserialize(item.value);
        }
        foreach (var item in _data.transportTripDict)
        {
            transportTripDict[item.key].Deserialize(item.value);
        }
    }

    #region data
    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// Protobuf tag numbers identify fields in saved data, so existing tags must stay
        /// unchanged.
        /// </summary>
        [ProtoMember(1)]
        public List<SerializableKeyValue<int, TransportRequest.Data>> transprotRequestDict = new();
        [ProtoMember(2)]
        public List<SerializableKeyValue<int, TransportTrip.Data>> transportTripDict = new();
        [ProtoMember(3)]
        public int transportRequestCounter = 1;
        [ProtoMember(4)]
        public int transportTripCounter = 1;
    } 
    #endregion
}
