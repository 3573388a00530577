/*
 * Grid helpers for integer cells. They cover Manhattan length, box tests, direction snapping,
 * outward rounding, offsets inside a diamond or rectangle, and the border cells of a footprint.
 * The ForEach methods build the offset list first, then run the action on each entry. Data
 * converts cells for protobuf-net.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public static class Vector2IntExtend
{
    /// <summary>
    /// (3, -4) gives 7.
    /// </summary>
    public static int CrossDistance(this Vector2Int _vector)
    {
        return Mathf.Abs(_vector.x) + Mathf.Abs(_vector.y);
    }

    /// <summary>
    /// _size is an inclusive half-extent per axis: with center (0,0) and size (2,1), (2,1) passes
    /// but (3,0) does not.
    /// </summary>
    public static bool InBounds(this Vector2Int _vector, Vector2Int _centerPos, Vector2Int _size)
    {
        return Mathf.Abs(_vector.x - _centerPos.x) <= _size.x &&
               Mathf.Abs(_vector.y - _centerPos.y) <= _size.y;
    }

    /// <summary>
    /// Snaps to a unit step on the larger axis, with ties going to y; Mathf.Sign(0) is 1, so both
    /// (3,3) and (0,0) give (0,1).
    /// </summary>
    public static Vector2Int Normalize(this Vector2Int _v2)
    {
        if (Mathf.Abs(_v2.x) > Mathf.Abs(_v2.y))
        {
            return new Vector2Int((int)Mathf.Sign(_v2.x), 0);
        }
        else
        {
            return new Vector2Int(0, (int)Mathf.Sign(_v2.y));
        }
    }

    public static Vector2Int ExpandToInt(this Vector2 _v2)
    {
        // Rounds away from zero, so (1.2, -1.2) becomes (2, -2).
        int Expand(float v) => v >= 0 ? Mathf.CeilToInt(v) : Mathf.FloorToInt(v);
        var x = Expand(_v2.x);
        var y = Expand(_v2.y);
        return new Vector2Int(x, y);
    }

    public static void ForEachInFourDir(this Vector2Int _size, Action<Vector2Int> _action)
    {
        _size.RangePosesInFourDir().ForEach((a) => { _action?.Invoke(a); });
    }

    public static List<Vector2Int> RangePosesInFourDir(this Vector2Int _size)
    {
        var posList = new List<Vector2Int>();
        for (int x = -_size.x; x <= _size.x; x++)
        {
            // Column x spans |y| ≤ _size.y - |x|, which forms a diamond; size (2,2) gives
            // 1+3+5+3+1 = 13 offsets, including the center.
            for (int y = -_size.y + Mathf.Abs(x); y <= _size.y - Mathf.Abs(x); y++)
            {
                posList.Add(new Vector2Int(x, y));
            }
        }
        return posList;
    }

    public static void ForEachInEightDir(this Vector2Int _size, Action<Vector2Int> _action)
    {
        _size.RangePosesInEightDir().ForEach((a) => { _action?.Invoke(a); });
    }

    public static List<Vector2Int> RangePosesInEightDir(this Vector2Int _size)
    {
        var posList = new List<Vector2Int>();
        for (int x = -_size.x; x <= _size.x; x++)
        {
            // Fills the rectangle, so size (1,1) gives 9 offsets, including the center.
            for (int y = -_size.y; y <= _size.y; y++)
            {
                posList.Add(new Vector2Int(x, y));
            }
        }
        return posList;
    }

    /// <summary>
    /// _pos is the footprint's minimum corner, and the result holds the 2·(x+y) edge-adjacent cells
    /// without corners; for pos (0,0) and size (2,1) they are (0,-1), (0,1), (1,-1), (1,1), (-1,0)
    /// and (2,0).
    /// </summary>
    public static List<Vector2Int> GetNearPoses(this Vector2Int _pos, Vector2Int _size)
    {
        var posList = new List<Vector2Int>();
        for (int x = 0; x < _size.x; x++)
        {
            posList.Add(_pos + new Vector2Int(x, -1));
            posList.Add(_pos + new Vector2Int(x, _size.y));
        }
        for (int y = 0; y < _size.y; y++)
        {
            posList.Add(_pos + new Vector2Int(-1, y));
            posList.Add(_pos + new Vector2Int(_size.x, y));
        }
        return posList;
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int x;
        [ProtoMember(2)] public int y;
    }

    public static Data Serialize(this Vector2Int _value)
    {
        return new Data { x = _value.x, y = _value.y };
    }

    public static Vector2Int Deserialize(this Data _data)
    {
        // A null Data yields (0,0).
        if (_data == null) return default;
        return new Vector2Int(_data.x, _data.y);
    }

    public static List<Data> Serialize(this List<Vector2Int> _value)
    {
        if (_value == null) return null;
        return _value.Select(a => a.Serialize()).ToList();
    }

    public static List<Vector2Int> Deserialize(this List<Data> _data)
    {
        if (_data == null) return null;
        return _data.Select(a => a.Deserialize()).ToList();
    }
}
