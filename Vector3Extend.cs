/*
 * Converts Vector3 values to a protobuf-net Data contract and back, one at a time or as lists;
 * null lists stay null and element order is kept.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public static class Vector3Extend
{
    /// <summary>
    /// ProtoMember numbers 1–3 identify x, y and z in the bytes, so changing them breaks reading
    /// data already written.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public float x;
        [ProtoMember(2)] public float y;
        [ProtoMember(3)] public float z;
    }
    
    public static Data Serialize(this Vector3 _value)
    {
        return new Data { x = _value.x, y = _value.y, z = _value.z };
    }

    public static Vector3 Deserialize(this Data _data)
    {
        // A null Data yields Vector3.zero.
        if (_data == null) return default;
        return new Vector3(_data.x, _data.y, _data.z);
    }
    
    public static List<Data> Serialize(this List<Vector3> _value)
    {
        if (_value == null) return null;
        return _value.Select(a => a.Serialize()).ToList();
    }

    public static List<Vector3> Deserialize(this List<Data> _data)
    {
        if (_data == null) return null;
        return _data.Select(a => a.Deserialize()).ToList();
    }
}
