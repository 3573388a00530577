/*
 * Keeps a group of units, each paired with a target grid position, plus an id, an auto-start flag,
 * a start hour and a center position. Serialize and Deserialize convert it to and from the
 * protobuf Data form, where units are stored by ID and resolved back to unit objects on load.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class CollectivePrayData {
    [ProtoContract]
    public class Data {
        [ProtoMember(1)] public int id;
        [ProtoMember(2)] public bool autoStart;
        [ProtoMember(3)] public float startHour;
        [ProtoMember(4)] public Vector2IntExtend.Data centerPos;
        [ProtoMember(5)] public List<SerializableKeyValue<int, Vector2IntExtend.Data>> unitDatas = new();
    }

    public int id = 0;
    public bool autoStart;
    public float startHour;
    public Vector2Int centerPos;
    public Dictionary<UnitBase, Vector2Int> unitDatas = new();

    /// <summary>
    /// True only when every unit's PivotPos equals its assigned position; an empty map also gives
    /// true.
    /// </summary>
    public bool IsAllReady => unitDatas.All(a => a.Key.PivotPos == a.Value);

    public Data Serialize() {
        return new Data {
            id = id,
            autoStart = autoStart,
            startHour = startHour,
            centerPos = centerPos.Serialize(),
            unitDatas = unitDatas.Select(a => new SerializableKeyValue<int, Vector2IntExtend.Data>(a.Key.ID, a.Value.Serialize())).ToList(),
        };
    }

    public void Deserialize(Data _data) {
        id = _data.id;
        autoStart = _data.autoStart;
        startHour = _data.startHour;
        centerPos = _data.centerPos.Deserialize();
        // Each saved ID goes through UnitControl.I.IdToUnit; two IDs resolving to the same unit
        // make ToDictionary throw on the duplicate key.
        unitDatas = _data.unitDatas.ToDictionary(a => UnitControl.I.IdToUnit(a.key), a => a.value.Deserialize());
    }
}
