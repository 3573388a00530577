/*
 * Describes a door as a tile point and layer paired with the point and layer it leads to. Equality
 * compares all four fields, and the nested Data class carries the same fields for protobuf, with
 * points converted through Vector2IntExtend.
 */
using ProtoBuf;
using UnityEngine;

public struct LandDoor
{
    public Vector2Int point;
    public TilemapLayer layer;

    public Vector2Int toLandPoint;
    public TilemapLayer toLandLayer;

    public LandDoor(Vector2Int _point, TilemapLayer _layer, Vector2Int _toLandPoint, TilemapLayer _toLandLayer)
    {
        point = _point;
        layer = _layer;

        toLandPoint = _toLandPoint;
        toLandLayer = _toLandLayer;
    }

    /// <summary>
    /// All four fields must match, so two doors on the same tile leading to different destinations
    /// are unequal.
    /// </summary>
    public static bool operator ==(LandDoor a, LandDoor b) => a.point == b.point && a.layer == b.layer && a.toLandPoint == b.toLandPoint && a.toLandLayer == b.toLandLayer;
    public static bool operator !=(LandDoor a, LandDoor b) => !(a == b);

    public override bool Equals(object obj)
    {
        if (obj is LandDoor)
        {
            var d = (LandDoor)obj;
            return this == d;
        }
        else
            return false;
    }

    /// <summary>
    /// Hashes exactly the fields == compares, so equal doors get equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        return System.HashCode.Combine(point, layer, toLandPoint, toLandLayer);
    }

    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// Protobuf identifies fields by these tag numbers, so changing one breaks reading
        /// previously serialized data.
        /// </summary>
        [ProtoMember(1)]
        public Vector2IntExtend.Data point;
        [ProtoMember(2)]
        public TilemapLayer layer;

        [ProtoMember(3)]
        public Vector2IntExtend.Data toLandPoint;
        [ProtoMember(4)]
        public TilemapLayer toLandLayer;
    }


    public LandDoor.Data Serialize()
    {
        return new Data
        {
            point = Vector2IntExtend.Serialize(point),
            layer = layer,
            toLandPoint = Vector2IntExtend.Serialize(toLandPoint),
            toLandLayer = toLandLayer,
        };
    }

    public static LandDoor Deserialize(LandDoor.Data data)
    {
        // A null Data yields a default door, with zero points and default layers, instead of
        // throwing.
        if (data == null)
            return new LandDoor();

        return new LandDoor
        {
            point = Vector2IntExtend.Deserialize(data.point),
            layer = data.layer,
            toLandPoint = Vector2IntExtend.Deserialize(data.toLandPoint),
            toLandLayer = data.toLandLayer,
        };
    }
}
