/*
 * Holds the units a gathering building is checking and each unit's move target, and converts both
 * to and from protobuf Data by unit ID. The holder is not saved.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

public class GatheringData
{
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public List<int> checkUnits = new List<int>();

        [ProtoMember(2)]
        public List<SerializableKeyValue<int, IMoveTarget.Data>> unitDatas = new List<SerializableKeyValue<int, IMoveTarget.Data>>();
    }

    public HashSet<UnitBase> checkUnits = new HashSet<UnitBase>();

    public Dictionary<UnitBase, IMoveTarget> unitDatas = new Dictionary<UnitBase, IMoveTarget>();

    public Building holder;

    public Data Serialize()
    {
        return new Data
        {
            checkUnits = checkUnits.Select((UnitBase a) => a.ID).ToList(),
            unitDatas = unitDatas.Select((KeyValuePair<UnitBase, IMoveTarget> a) => new SerializableKeyValue<int, IMoveTarget.Data>(a.Key.ID, IMoveTarget.Serialize(a.Value))).ToList()
        };
    }

    /// <summary>
    /// Every ID is resolved through UnitControl, so those units must already exist. Duplicate IDs
    /// collapse in the set, while a repeated key throws in ToDictionary.
    /// </summary>
    public void Deserialize(Data data)
    {
        checkUnits = data.checkUnits.Select((int a) => UnitControl.I.IdToUnit(a)).ToHashSet();
        unitDatas = data.unitDatas.ToDictionary((SerializableKeyValue<int, IMoveTarget.Data> a) => UnitControl.I.IdToUnit(a.key), (SerializableKeyValue<int, IMoveTarget.Data> a) => IMoveTarget.Deserialize(a.value));
    }
}
