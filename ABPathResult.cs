/*
 * Holds one path query between a start and an end cell together with its outcome, and turns it
 * into and back from a protobuf-serializable Data snapshot. The constructor starts a query with an
 * empty path, an int.MaxValue cost and a Waiting result. While the result is still Waiting, Cancel
 * removes the object from the request list that Map.I.GetHPAStar(key) returns. Deserialize
 * normally swaps a Waiting snapshot for the live request looked up by key and id, so a pending
 * query keeps its identity. FindPathData is a separate contract carrying start, end, a nearest
 * flag, map size and blocked cells.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

public class ABPathResult
{
    public int id;
    public string key;
    public int frameCount;
    public Vector2Int sPoint;
    public Vector2Int ePoint;

    public Vector2Int size;
    public bool nearst;

    public bool isReturnIndex;

    public List<Vector2Int> path;
    public int pathCost;

    public PathResultType result;

    public ABPathResult()
    {

    }

    public ABPathResult(
        string _key,
        int _id,
        int _frameCount,
        Vector2Int _sPoint,
        Vector2Int _ePoint,
        Vector2Int _size,
        bool _nearst)
    {
        id = _id;
        key = _key;
        frameCount = _frameCount;
        sPoint = _sPoint;
        ePoint = _ePoint;

        size = _size;
        nearst = _nearst;

        path = new List<Vector2Int>();
        // The cost stays at the largest int until a real cost is written.
        pathCost = int.MaxValue;
        result = PathResultType.Waiting;
    }

    /// <summary>
    /// The path counts as reaching the goal when its last cell lies within size of ePoint on each
    /// axis. For example, with ePoint (10,10) and size (1,1), a last cell of (11,9) passes and
    /// (12,10) fails. An empty path never reaches.
    /// </summary>
    public bool IsReach()
    {
        if (path.Count <= 0) return false;
        var v = path[path.Count - 1];
        
        if (Mathf.Abs(v.x - ePoint.x) > size.x) return false;
        if (Mathf.Abs(v.y - ePoint.y) > size.y) return false;

        return true;
    }
    
    public void Cancel()
    {
        // Only a query still waiting in the request list is removed; finished or failed results
        // are left alone.
        if (result != PathResultType.Waiting) return;
        Map.I.GetHPAStar(key).PathFindRequests.Remove(this);
    }

    public Data Serialize()
    {
        var _data = new Data();
        _data.id = id;
        _data.key = key;
        _data.frameCount = frameCount;

        _data.sPoint = sPoint.Serialize();
        _data.ePoint = ePoint.Serialize();

        _data.size = size.Serialize();
        _data.nearst = nearst;

        _data.path = path.Serialize();
        _data.pathCost = pathCost;

        _data.isReturnIndex = isReturnIndex;

        _data.result = result;
        return _data;
    }

    public static ABPathResult Deserialize(Data _data,bool _allowWaiting = false)
    {
        if (_data == null) return null;
        
        // Unless _allowWaiting is set, the stored copy of a waiting query is discarded and the
        // existing request object is returned instead.
        if (!_allowWaiting && _data.result == PathResultType.Waiting)
        {
            return Map.I.GetABPathFindRequest(_data.key, _data.id);
        }
        
        return new ABPathResult
        {
            id = _data.id,
            key = _data.key,
            frameCount = _data.frameCount,
            sPoint = _data.sPoint.Deserialize(),
            ePoint = _data.ePoint.Deserialize(),

            size = _data.size.Deserialize(),
            nearst = _data.nearst,
            
            path = _data.path.Deserialize(),
            pathCost = _data.pathCost,

            isReturnIndex = _data.isReturnIndex,

            result = _data.result,
        };
    }
    
    /// <summary>
    /// The ProtoMember numbers identify each field in the encoded bytes, so changing one makes data
    /// written earlier unreadable.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int id;

        [ProtoMember(2)]
        public string key;

        [ProtoMember(3)]
        public int frameCount;

        [ProtoMember(4)]
        public Vector2IntExtend.Data sPoint;

        [ProtoMember(5)]
        public Vector2IntExtend.Data ePoint;
        
        [ProtoMember(100)]
        public Vector2IntExtend.Data size;
        [ProtoMember(101)]
        public bool nearst;
        [ProtoMember(102)]
        public int pathCost;

        [ProtoMember(7)]
        public List<Vector2IntExtend.Data> path = new List<Vector2IntExtend.Data>();

        [ProtoMember(8)]
        public bool isReturnIndex;

        [ProtoMember(9)]
        public PathResultType result;
    }
}

[ProtoContract]
public class FindPathData
{
    [ProtoMember(1)]
    public Vector2Int sPoint;

    [ProtoMember(2)]
    public Vector2Int ePoint;

    [ProtoMember(3)]
    public bool needNearest;

    [ProtoMember(4)]
    public Vector2Int mapSize;

    [ProtoMember(5)]
    public List<Vector2Int> blocks;
}
