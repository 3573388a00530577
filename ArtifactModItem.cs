/*
 * Holds one user-made artifact entry and converts it to and from a protobuf-tagged Data record.
 * DateTimes are stored as tick counts, and the Config_Artifact ScriptableObject is stored as
 * indented JSON text. Deserialize builds a new config instance and then fills it from that JSON,
 * so each load gets its own object.
 */
using System;
using ProtoBuf;
using UnityEngine;

[Serializable]
public class ArtifactModItem
{
    public int id;
    public System.DateTime createTime;
    public System.DateTime updateTime;
    public string iconPath;
    public Config_Artifact config;

    /// <summary>
    /// Built only from id and createTime to the second, so the key stays the same when edits change
    /// updateTime.
    /// </summary>
    public string Key => $"Artifact_{id}_{createTime.ToString("yyyyMMdd_HHmmss")}";

    public ArtifactModItem()
    {
        
    }

    public ArtifactModItem(int _id)
    {
        id = _id;
        createTime = DateTime.Now;
        updateTime = DateTime.Now;
        // A new item starts on the first rarity, so ConfigTables.I.rarities must not be empty.
        config = ScriptableObject.CreateInstance<Config_Artifact>();
        config.raity = ConfigTables.I.rarities[0];
    }

    public Data Serialize()
    {
        return new Data()
        {
            id = id,
            createTime = createTime.Ticks,
            updateTime = updateTime.Ticks,
            iconPath = iconPath,
            config = JsonUtility.ToJson(config, true),
        };
    }

    public void Deserialize(Data data)
    {
        id = data.id;
        // Only the ticks round-trip, so the DateTimeKind of the saved value is not kept and comes
        // back as Unspecified.
        createTime = new DateTime(data.createTime);
        updateTime = new DateTime(data.updateTime);
        iconPath = data.iconPath;
        config = ScriptableObject.CreateInstance<Config_Artifact>();
        JsonUtility.FromJsonOverwrite(data.config, config);
    }

    #region Data

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int id;
        [ProtoMember(2)]
        public long createTime;
        [ProtoMember(3)]
        public long updateTime;
        [ProtoMember(4)]
        public string iconPath;
        [ProtoMember(5)]
        public string config;
    }

    #endregion
}
