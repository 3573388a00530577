/*
 * Holds the data for one independent (personal) behaviour: a target tile, how close to get to it,
 * a tile to face, a wait time, the behaviour, gathering and faith config rows, and the text used
 * for logging. Nested Data is its protobuf save form. Serialize turns each field into a
 * save-friendly value, and Deserialize builds a new instance back from it. Nullable positions and
 * reference fields are written as null when absent.
 */
using ProtoBuf;
using UnityEngine;

/// <summary>
/// 独立行为数据
/// </summary>
public class PersonalBehaviorData
{
    /// <summary>
    /// 位置
    /// </summary>
    public Vector2Int? pos;

    /// <summary>
    /// 靠近的范围
    /// </summary>
    public int nearRange;

    /// <summary>
    /// 朝向位置
    /// </summary>
    public Vector2Int? facePos;

    /// <summary>
    /// 停止时间
    /// </summary>
    public float delay;

    /// <summary>
    /// 独立行为配置表
    /// </summary>
    public Config_PersonalBehavior behavior;

    /// <summary>
    /// 独立行为类型(客户端用)
    /// </summary>
    public PersonalBehaviorType personalBehaviorType;

    /// <summary>
    /// 集体祷告的人数，如果是-1那么就是固定触发用的
    /// </summary>
    public int collectivePrayCount;

    /// <summary>
    /// 采集表
    /// </summary>
    public Config_Gathering gathering;

    /// <summary>
    /// 信仰表
    /// </summary>
    public Config_Faith faith;

    /// <summary>
    /// 是否是启发信仰类型吧
    /// </summary>
    public bool isInspire = false;

    /// <summary>
    /// 记录日志的文本
    /// </summary>
    public LocalizeText logName;

    #region 存读档
    /// <summary>
    /// Save form. Config rows are kept as strings, positions as Vector2IntExtend.Data and the log
    /// text as LocalizeText.Data. The ProtoMember numbers identify fields inside saved bytes, so
    /// renumbering or reusing one stops existing saves from reading back correctly; a new field
    /// needs an unused number.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// Null when the behaviour has no target tile; Deserialize turns null back into a pos with
        /// no value.
        /// </summary>
        [ProtoMember(1)]
        public Vector2IntExtend.Data pos;

        [ProtoMember(2)]
        public int nearRange;

        [ProtoMember(3)]
        public Vector2IntExtend.Data facePos;

        [ProtoMember(4)]
        public float delay;

        [ProtoMember(5)]
        public string behavior;

        [ProtoMember(6)]
        public PersonalBehaviorType personalBehaviorType;

        [ProtoMember(7)]
        public int collectivePrayCount;

        [ProtoMember(8)]
        public string gathering;

        [ProtoMember(9)]
        public string faith;

        [ProtoMember(10)]
        public bool isInspire;

        [ProtoMember(11)]
        public LocalizeText.Data logName;
    }
    /// <summary>
    /// Each nullable or reference field is checked before conversion, so absent values stay null
    /// instead of throwing. The (Vector2Int) casts only run when the position has a value.
    /// </summary>
    public Data Serialize()
    {
        return new Data()
        {
            pos = pos == null ? null : Vector2IntExtend.Serialize((Vector2Int)pos),
            nearRange = nearRange,
            facePos = facePos == null ? null : Vector2IntExtend.Serialize((Vector2Int)facePos),
            delay = delay,
            behavior = behavior?.Serialize(),
            personalBehaviorType = personalBehaviorType,
            collectivePrayCount = collectivePrayCount,
            gathering = gathering?.Serialize(),
            faith = faith?.Serialize(),
            isInspire = isInspire,
            logName = logName?.Serialize(),
        };
    }
    /// <summary>
    /// Always returns a fresh instance. Positions and logName stay null when they were saved as
    /// null. The three config strings go to ConfigExtend.Deserialize with no null check, so what an
    /// absent config becomes is decided there.
    /// </summary>
    public static PersonalBehaviorData Deserialize(Data data)
    {
        // The saved isInspire replaces the false set by the field initializer.
        return new PersonalBehaviorData()
        {
            pos = data.pos == null ? null : Vector2IntExtend.Deserialize(data.pos),
            nearRange = data.nearRange,
            facePos = data.facePos == null ? null : Vector2IntExtend.Deserialize(data.facePos),
            delay = data.delay,
            behavior = ConfigExtend.Deserialize<Config_PersonalBehavior>(data.behavior),
            personalBehaviorType = data.personalBehaviorType,
            collectivePrayCount = data.collectivePrayCount,
            gathering = ConfigExtend.Deserialize<Config_Gathering>(data.gathering),
            faith = ConfigExtend.Deserialize<Config_Faith>(data.faith),
            isInspire = data.isInspire,
            logName = data.logName == null ? null : new LocalizeText(data.logName),
        };
    }
    #endregion
}
