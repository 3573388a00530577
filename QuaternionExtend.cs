/*
 * Converts Quaternions to a protobuf-net Data contract and back, one at a time or as lists; a null
 * list maps to null and element order is kept.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public static class QuaternionExtend
{
    /// <summary>
    /// ProtoMember numbers 1–4 identify x, y, z and w in the bytes, so renumbering them breaks
    /// reading data already written.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public float x;
        [ProtoMember(2)] public float y;
        [ProtoMember(3)] public float z;
        [ProtoMember(4)] public float w;
    }

    public static Data Serialize(this Quaternion _value)
    {
        return new Data { x = _value.x, y = _value.y, z = _value.z, w = _value.w };
    }

    public static Quaternion Deserialize(this Data _data)
    {
        // A null Data yields default(Quaternion), which is all zeros and not Quaternion.identity.
        if (_data == null) return default;
        return new Quaternion(_data.x, _data.y, _data.z, _data.w);
    }

    public static List<Data> Serialize(this List<Quaternion> _value)
    {
        if (_value == null) return null;
        return _value.Select(a => a.Serialize()).ToList();
    }

    public static List<Quaternion> Deserialize(this List<Data> _data)
    {
        if (_data == null) return null;
        return _data.Select(a => a.Deserialize()).ToList();
    }
}
