/*
 * Stores a pivot cell and a list of cells, and copies both to and from a ProtoBuf Data form;
 * Deserialize returns null for null data.
 */
using System.Collections.Generic;
using UnityEngine;

public class LangGroupGrid
{
    public Vector2Int pivot; //主点
    public List<Vector2Int> points;

    public LangGroupGrid()
    {
    }

    /// <summary>
    /// Only this constructor creates the points list; the parameterless one leaves it null until
    /// Deserialize assigns it.
    /// </summary>
    public LangGroupGrid(Vector2Int _pivot)
    {
        pivot = _pivot;
        points = new List<Vector2Int>();
    }

    public Data Serialize()
    {
        return new Data
        {
            pivot = pivot.Serialize(),
            points = points.Serialize()
        };
    }

    public static LangGroupGrid Deserialize(Data data)
    {
        if (data == null) return null;
        return new LangGroupGrid
        {
            pivot = data.pivot.Deserialize(),
            points = data.points.Deserialize()
        };
    }

    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)] public Vector2IntExtend.Data pivot; //主点
        [ProtoBuf.ProtoMember(2)] public List<Vector2IntExtend.Data> points;
    }
}
