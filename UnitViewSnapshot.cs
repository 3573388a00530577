/*
 * Holds the last computed view positions of a unit (base, rotation, top, center and panel anchor),
 * so they are available even without a bound view. Data is the protobuf form, with field numbers 1
 * to 5, and Serialize and Deserialize convert each member through the vector and quaternion
 * helpers.
 */
using ProtoBuf;
using UnityEngine;

public struct UnitViewSnapshot
{
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public Vector3Extend.Data pos;

        [ProtoMember(2)]
        public QuaternionExtend.Data rotation;

        [ProtoMember(3)]
        public Vector3Extend.Data topPos;

        [ProtoMember(4)]
        public Vector3Extend.Data centerPos;

        [ProtoMember(5)]
        public Vector3Extend.Data panelPos;
    }

    public Vector3 pos;

    public Quaternion rotation;

    public Vector3 topPos;

    public Vector3 centerPos;

    public Vector3 panelPos;

    public Data Serialize()
    {
        return new Data
        {
            pos = pos.Serialize(),
            rotation = rotation.Serialize(),
            topPos = topPos.Serialize(),
            centerPos = centerPos.Serialize(),
            panelPos = panelPos.Serialize()
        };
    }

    /// <summary>
    /// Being a struct, this changes the instance it is called on; the handler calls it on its own
    /// field, so the restored values persist.
    /// </summary>
    public void Deserialize(Data data)
    {
        pos = Vector3Extend.Deserialize(data.pos);
        rotation = QuaternionExtend.Deserialize(data.rotation);
        topPos = Vector3Extend.Deserialize(data.topPos);
        centerPos = Vector3Extend.Deserialize(data.centerPos);
        panelPos = Vector3Extend.Deserialize(data.panelPos);
    }
}
