/*
 * Holds one land pathfinding request and its outcome, and converts it to and from a
 * ProtoBuf-tagged Data copy. Serialize stores the holder by its unit ID and stores points and
 * doors through their own Data types. Deserialize turns that ID back into a unit through
 * UnitControl. By default, an entry still marked Waiting is not rebuilt. It is looked up by id
 * among the map's live requests, so a pending request comes back as the object the map is
 * tracking.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LandPathResult
{
    public int id; //寻路ID
    public int frameCount; //计算的帧数
    public Vector2Int sPoint; //起点
    public Vector2Int ePoint; //终点
    public UnitBase holder; //寻路对象
    public List<Vector2Int> path; //路径
    public List<LandDoor> doors; //门
    public bool isReturnIndex; //寻路路径最后一个点是否是存储的值而不是路径值

    public PathResultType result; //结果类型

    public LandPathResult()
    {
    }

    /// <summary>
    /// Every new request starts as Waiting with empty path and door lists; the parameterless
    /// constructor leaves them unset for Deserialize's object initializer to fill.
    /// </summary>
    public LandPathResult(int _id, int _frameCount, Vector2Int _sPoint, Vector2Int _ePoint, UnitBase _holder)
    {
        id = _id;
        frameCount = _frameCount;
        sPoint = _sPoint;
        ePoint = _ePoint;
        holder = _holder;
        path = new List<Vector2Int>();
        doors = new List<LandDoor>();
        result = PathResultType.Waiting;
    }

    //取消寻路
    public void Cancel()
    {
        // List.Remove matches by reference here, so this must be the instance held in the map's
        // list, such as the one Deserialize returns for a Waiting entry.
        Map.I.multiLandPath.PathFindRequests.Remove(this);
    }

    //序列化
    public Data Serialize()
    {
        // holder is dereferenced for its ID, so it must be set before serializing.
        return new Data
        {
            id = id,
            frameCount = frameCount,
            sPoint = sPoint.Serialize(),
            ePoint = ePoint.Serialize(),
            holder = holder.ID,
            path = path.Serialize(),
            doors = doors.Select(a => a.Serialize()).ToList(),
            isReturnIndex = isReturnIndex,
            result = result
        };
    }

    //反序列化
    public static LandPathResult Deserialize(Data data, bool _allowWaiting = false)
    {
        if (data == null) return null;
        // With _allowWaiting false, a Waiting entry yields whatever the map lookup returns for
        // that id, and none of the other stored fields are read.
        if (!_allowWaiting && data.result == PathResultType.Waiting) return Map.I.GetLandPathFindRequest(data.id);
        return new LandPathResult
        {
            id = data.id,
            frameCount = data.frameCount,
            sPoint = data.sPoint.Deserialize(),
            ePoint = data.ePoint.Deserialize(),
            holder = UnitControl.I.IdToUnit(data.holder),
            path = data.path.Deserialize(),
            doors = data.doors.Select(a => LandDoor.Deserialize(a)).ToList(),
            isReturnIndex = data.isReturnIndex,
            result = data.result
        };
    }

    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)] public int id; //寻路ID
        [ProtoBuf.ProtoMember(2)] public int frameCount; //计算的帧数
        [ProtoBuf.ProtoMember(3)] public Vector2IntExtend.Data sPoint; //起点
        [ProtoBuf.ProtoMember(4)] public Vector2IntExtend.Data ePoint; //终点
        [ProtoBuf.ProtoMember(5)] public int holder; //寻路对象
        [ProtoBuf.ProtoMember(6)] public List<Vector2IntExtend.Data> path = new(); //路径
        [ProtoBuf.ProtoMember(7)] public List<LandDoor.Data> doors = new(); //门
        [ProtoBuf.ProtoMember(8)] public bool isReturnIndex; //寻路路径最后一个点是否是存储的值而不是路径值

        [ProtoBuf.ProtoMember(9)] public PathResultType result; //结果类型
    }
}
