/*
 * Keeps every live disaster, assigns ids, drives logic and view updates, and saves and loads the
 * set. Disasters are held both in a list, for update order, and in a dictionary by id. Loading
 * runs in two passes: DeserializeId first creates an empty object per saved id, then Deserialize
 * fills each one and rebuilds the list.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class NaturalDisasterControl
{
    /// <summary>
    /// Starts at 1 and goes up by one per spawn, so ids are never reused and 0 is never assigned.
    /// </summary>
    public int idCounter = 1;

    public Dictionary<int, NaturalDisaster> naturalDisasterDict = new Dictionary<int, NaturalDisaster>();
    public List<NaturalDisaster> naturalDisasters = new List<NaturalDisaster>();

    /// <summary>
    /// Set by Create; disasters call it to remove themselves when their lifetime ends.
    /// </summary>
    public static NaturalDisasterControl I { get; set; }

    public void Create()
    {
        I = this;
    }

    public void LogicUpdate()
    {
        for (int i = 0; i < naturalDisasters.Count; i++)
        {
            naturalDisasters[i].LogicUpdate();
        }
    }

    public void ViewUpdate()
    {
        foreach (NaturalDisaster naturalDisaster in naturalDisasters)
        {
            naturalDisaster.ViewUpdate();
        }
    }

    /// <summary>
    /// The caller's range modifier becomes the disaster's runtime modifier. The disaster is
    /// initialised and spawned (firing Setup abilities) before it is registered here.
    /// </summary>
    public NaturalDisaster SpawnNaturalDisaster(Config_NaturalDisaster _naturalDisasterConfig, Vector2Int _pos, ValueModifier _rangeModifier, IBlackboard _blackboard)
    {
        NaturalDisaster naturalDisaster = new NaturalDisaster()
        {
            config = _naturalDisasterConfig,
            currentPos = _pos,
            rangeModifier = _rangeModifier,
            parentBoard = _blackboard,
        };
        naturalDisaster.id = idCounter++;
        naturalDisaster.Init();

        naturalDisaster.Spawn();

        naturalDisasters.Add(naturalDisaster);
        naturalDisasterDict.Add(naturalDisaster.id, naturalDisaster);
        return naturalDisaster;
    }

    public void DestroyNaturalDisaster(NaturalDisaster _naturalDisaster)
    {
        // Destroy tears down effects and sound before the disaster is removed from both
        // collections.
        _naturalDisaster.Destroy();
        naturalDisasters.Remove(_naturalDisaster);
        naturalDisasterDict.Remove(_naturalDisaster.id);
    }

    public NaturalDisaster IdToNaturalDisaster(int _id)
    {
        // Returns null for an unknown id.
        return naturalDisasterDict.GetValueOrDefault(_id);
    }

    #region Serialization

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int idCounter;
        [ProtoMember(2)] public List<SerializableKeyValue<int, NaturalDisaster.Data>> naturalDisasterDict = new List<SerializableKeyValue<int, NaturalDisaster.Data>>();
        [ProtoMember(3)] public List<int> naturalDisasters = new List<int>();
    }

    public Data Serialize()
    {
        Data data = new Data()
        {
            idCounter = idCounter,
            naturalDisasterDict = naturalDisasterDict.Select(a => new SerializableKeyValue<int, NaturalDisaster.Data>(a.Key, a.Value.Serialize())).ToList(),
            naturalDisasters = naturalDisasters.Select(a => a.id).ToList(),
        };

        return data;
    }

    public void DeserializeId(Data data)
    {
        // Replaces the dictionary with empty disasters keyed by the saved ids, so
        // IdToNaturalDisaster can already return an object before its state is filled.
        naturalDisasterDict = data.naturalDisasterDict.ToDictionary(a => a.key, _ => new NaturalDisaster());
    }

    /// <summary>
    /// Must run after DeserializeId. Saved ids missing from the dictionary are skipped, and the
    /// list is rebuilt in the saved update order.
    /// </summary>
    public void Deserialize(Data data)
    {
        idCounter = data.idCounter;

        foreach (var kvp in data.naturalDisasterDict)
        {
            var ev = naturalDisasterDict.GetValueOrDefault(kvp.key);
            ev?.Deserialize(kvp.value);
        }

        naturalDisasters = data.naturalDisasters.Select(a => IdToNaturalDisaster(a)).ToList();
    }

    #endregion

}
