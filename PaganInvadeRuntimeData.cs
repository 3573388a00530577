/*
 * Holds a pagan invasion's duration, abilities and timed events as live objects and converts them
 * to and from a protobuf-serializable Data snapshot. Serialize and Deserialize map each list
 * element by element, keeping list order and each event's float key.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

[System.Serializable]
public class PaganInvadeRuntimeData
{
    /// <summary>
    /// Data is the protobuf wire form, so the ProtoMember numbers identify its fields in stored
    /// data.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public float duration;

        [ProtoMember(2)]
        public List<PaganAbility.Data> abilities = new List<PaganAbility.Data>();

        [ProtoMember(3)]
        public List<SerializableKeyValue<float, PaganEvent.Data>> events = new List<SerializableKeyValue<float, PaganEvent.Data>>();
    }

    public float duration;
    public List<PaganAbility> abilities;
    public List<SerializableKeyValue<float, PaganEvent>> events;

    /// <summary>
    /// Left empty so an instance can be created first and then filled by Deserialize.
    /// </summary>
    public PaganInvadeRuntimeData()
    {
    }

    /// <summary>
    /// The same faith config is handed to every ability and event built here.
    /// </summary>
    public PaganInvadeRuntimeData(PaganInvadeData _data, Config_Faith _faith)
    {
        this.duration = _data.duration;
        this.abilities = _data.abilities.Select(a => new PaganAbility(a, _faith)).ToList();
        this.events = _data.events.Select(a => new SerializableKeyValue<float, PaganEvent>(a.key, new PaganEvent(a.value, _faith))).ToList();
    }

    public PaganInvadeRuntimeData.Data Serialize()
    {
        return new PaganInvadeRuntimeData.Data()
        {
            duration = this.duration,
            abilities = this.abilities.Select(a => a.Serialize()).ToList(),
            events = this.events.Select(a => new SerializableKeyValue<float, PaganEvent.Data>(a.key, a.value.Serialize())).ToList()
        };
    }

    /// <summary>
    /// Replaces both lists with new objects, each made with its empty constructor and then filled;
    /// no faith config is passed on this path.
    /// </summary>
    public void Deserialize(PaganInvadeRuntimeData.Data data)
    {
        this.duration = data.duration;
        this.abilities = data.abilities.Select(a => { PaganAbility r = new PaganAbility(); r.Deserialize(a); return r; }).ToList();
        this.events = data.events.Select(a => { PaganEvent e = new PaganEvent(); e.Deserialize(a.value); return new SerializableKeyValue<float, PaganEvent>(a.key, e); }).ToList();
    }
}
