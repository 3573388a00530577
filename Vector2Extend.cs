/*
 * Picks random points on a circle and converts Vector2 values to a protobuf-net Data contract and
 * back, one at a time or as lists, with null lists kept null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public static class Vector2Extend
{
    public static Vector2 RandomVector2(System.Random _random, float radius = 1f)
    {
        // Degrees become radians for Mathf.Cos and Sin, and the result always has length radius,
        // so points lie on the circle rather than inside it.
        var angle = _random.Range(0f, 360f) * Mathf.Deg2Rad;
        var x = Mathf.Cos(angle) * radius;
        var y = Mathf.Sin(angle) * radius;
        return new Vector2(x, y);
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public float x;
        [ProtoMember(2)] public float y;
    }

    public static Data Serialize(this Vector2 _value)
    {
        return new Data { x = _value.x, y = _value.y };
    }

    public static Vector2 Deserialize(this Data _data)
    {
        // A null Data yields Vector2.zero.
        if (_data == null) return default;
        return new Vector2(_data.x, _data.y);
    }

    public static List<Data> Serialize(this List<Vector2> _value)
    {
        if (_value == null) return null;
        return _value.Select(a => a.Serialize()).ToList();
    }

    public static List<Vector2> Deserialize(this List<Data> _data)
    {
        if (_data == null) return null;
        return _data.Select(a => a.Deserialize()).ToList();
    }
}
