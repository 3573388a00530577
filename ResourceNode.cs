/*
 * Models a natural resource unit on the map (a resource node). It builds its logic, attribute,
 * view and buff handlers around itself, and the level drives it through CycleUpdate and
 * OnDayUpdate. config must be assigned before Create, because Create reads its health and sprite
 * list, and Data does not store the config. Create must also run before Deserialize, since
 * Deserialize loads into handler objects that only Create constructs. Each cycle, a living node
 * that stands in an unsuitable biome loses health, and it is handed to UnitControl whenever that
 * happens or any buff is on it.
 */
using ProtoBuf;
using UnityEngine;

/// <summary>
/// 自然资源节点
/// 可自动刷新新的节点不过后期可能会改成玩家生成的
/// </summary>
public class ResourceNode : UnitBase
{
    /// <summary>
    /// 导表的配置
    /// </summary>
    public Config_ResourceNode config;

    /// <summary>
    /// 当前的渲染图
    /// </summary>
    public int spriteIndex;

    /// <summary>
    /// Indexes config.sprites directly, so spriteIndex must be a valid index into that list.
    /// </summary>
    public Sprite Sprite
    {
        get
        {
            return config.sprites[spriteIndex];
        }
    }

    /// <summary>
    /// 存储在同一个地块上的索引
    /// </summary>
    public int listIndex;

    /// <summary>
    /// 逻辑单位
    /// </summary>
    public UnitHandler unitHandler;

    /// <summary>
    /// 属性单位
    /// </summary>
    public AttributeHandler attributeHandler;

    /// <summary>
    /// 视图单位
    /// </summary>
    public UnitViewHandler unitViewHandler;

    /// <summary>
    /// Buff单位
    /// </summary>
    public BuffHandler buffHandler;

    /// <summary>
    /// Every handler receives this node as its owner. Lifetime is set to the largest int, and the
    /// sprite variant is drawn from the level's shared random source.
    /// </summary>
    public void Create()
    {
        unitLinker = new(this);
        unitHandler = new(this);
        attributeHandler = new(this);
        unitViewHandler = new(this);
        buffHandler = new(this);
        attributeHandler.healthMax = config.health;
        attributeHandler.lifetime = int.MaxValue;
        this.spriteIndex = Level.I.levelRandom.Range(0, this.config.sprites.Count);
    }

    /// <summary>
    /// 循环调用
    /// </summary>
    public void CycleUpdate()
    {
        // The linker is updated first, even for nodes that are no longer alive; only the biome and
        // buff checks below depend on LifeStatus.
        unitLinker.CycleUpdate();
        if (this.unitHandler.LifeStatus == LifeStatus.Alive)
        {
            // 检测是否满足生命条件
            var lostHealth = !this.config.CheckBiome(this.PivotPos);
            // The damage is at least 1 and is rounded from HealthMax times the level ratio. With
            // HealthMax 50 and ratio 0.1 the node takes 5; with HealthMax 3, round(0.3) is 0, so
            // Max raises it to 1.
            if (lostHealth || this.buffHandler.buffs.Count > 0)
            {
                if (lostHealth)
                {
                    // 副作用 对自身产生伤害
                    this.unitLinker.TakeDamage(Mathf.Max(1, Mathf.RoundToInt(this.attributeHandler.HealthMax * Config_Level.I.errorBiomeLostHealthRatio)), DamageSourceType.Biome);
                }
                // Reached only for living nodes that failed the biome check or carry at least one
                // buff. A node with neither is not passed to UnitControl this cycle.
                UnitControl.I.ActiveResourceNode(this);
            }
        }
    }

    /// <summary>
    /// 天更新
    /// </summary>
    public void OnDayUpdate()
    {
        // Age grows by exactly 1 per day, before the linker's own day update.
        this.attributeHandler.RawAttributeModify(AttributeType.Age, 1, AttributeModifySourceType.None);
        this.unitLinker.DayUpdate();
    }

    public override string ToString()
    {
        return unitLinker.GetFullName();
    }

    #region 存读档
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int spriteIndex;

        [ProtoMember(2)]
        public int listIndex;

        [ProtoMember(3)]
        public UnitHandler.Data unitHandler;

        [ProtoMember(4)]
        public AttributeHandler.Data attributeHandler;

        [ProtoMember(5)]
        public UnitViewHandler.Data unitViewHandler;

        [ProtoMember(6)]
        public BuffHandler.Data buffHandler;
    }
    public Data Serialize()
    {
        return new Data()
        {
            spriteIndex = this.spriteIndex,
            listIndex = this.listIndex,
            unitHandler = this.unitHandler.Serialize(),
            attributeHandler = this.attributeHandler.Serialize(),
            unitViewHandler = this.unitViewHandler.Serialize(),
            buffHandler = this.buffHandler.Serialize(),
        };
    }
    /// <summary>
    /// Overwrites the state of the handlers Create already built rather than replacing them.
    /// Calling this on a node that has not gone through Create fails on null handlers.
    /// </summary>
    public void Deserialize(Data data)
    {
        this.spriteIndex = data.spriteIndex;
        this.listIndex = data.listIndex;
        this.unitHandler.Deserialize(data.unitHandler);
        this.attributeHandler.Deserialize(data.attributeHandler);
        this.unitViewHandler.Deserialize(data.unitViewHandler);
        this.buffHandler.Deserialize(data.buffHandler);
        // Runs last, so the linker sees all four handlers already restored.
        this.unitLinker.OnAfterDeserialize();
    }
    #endregion
}
