/*
 * Tracks a unit's identity, map position, life status, world and names, and saves or restores them
 * through protobuf snapshots. UnitHandler registers itself on the holder's linker when constructed
 * and then drives spawn, revive, first aid, dying and death transitions. Each transition updates
 * the map registration through Map.I.ChangePos, raises unit events on the linker and refreshes
 * view panels. UnitEmbryo stores pregnancy participants as live unit references and converts them
 * to and from integer ids, resolving ids through UnitControl when loading.
 */
using DG.Tweening;
using GameModules.SoundModule;
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// 单位控制器
/// </summary>
public class UnitHandler
{
    /// <summary>
    /// Save snapshot of a UnitHandler, filled by Serialize and read back by Deserialize; the
    /// ProtoMember numbers are the wire tags, so they must stay stable for existing saves.
    /// deadHourTime carries enterWorldHourTime in both directions.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// 单位id
        /// </summary>
        [ProtoMember(1)]
        public int id;
        /// <summary>
        /// 详细位置
        /// </summary>
        [ProtoMember(2)]
        public Vector2Extend.Data detailPos;
        /// <summary>
        /// 锚点位置
        /// </summary>
        [ProtoMember(3)]
        public Vector2IntExtend.Data pivotPos;
        /// <summary>
        /// 大小
        /// </summary>
        [ProtoMember(4)]
        public Vector2IntExtend.Data size;
        /// <summary>
        /// 性别
        /// </summary>
        [ProtoMember(5)]
        public string gender;
        /// <summary>
        /// 生命状态
        /// </summary>
        [ProtoMember(6)]
        public LifeStatus lifeStatus;
        /// <summary>
        /// 所属世界
        /// </summary>
        [ProtoMember(7)]
        public string world;
        /// <summary>
        /// 结束时间
        /// </summary>
        [ProtoMember(8)]
        public int deadHourTime;
        /// <summary>
        /// 周期器
        /// </summary>
        [ProtoMember(9)]
        public Ticker passHourTicker;
        /// <summary>
        /// 伤害来源
        /// </summary>
        [ProtoMember(10)]
        public DamageSourceType damageSourceType;
    }

    /// <summary>
    /// 身份持有
    /// </summary>
    public UnitBase holder;
    /// <summary>
    /// 唯一索引
    /// </summary>
    public int id;
    /// <summary>
    /// 进入世界天数
    /// </summary>
    public int EnterWorldDay => Level.I.dayTime - enterWorldHourTime / Config_Level.I.hourToDay;
    /// <summary>
    /// 详细位置（渲染和视野计算在根据这个计算的角色实际位置，碰撞和实际范围根据|PivotPos|计算，两者相差一个格子以内，不相等的情况是角色开始移动，但视野和碰撞箱还没开始移动）
    /// </summary>
	public Vector2 detailPos;
    /// <summary>
    /// 锚点位置（参考|PivotGrid|大小表示左下角的相对位置）
    /// </summary>
    public Vector2Int pivotPos;
    /// <summary>
    /// 身份对应的落脚点位置
    /// </summary>
    public Vector2Int PivotPos
    {
        // Assigning through this property keeps the map index in sync, while writing the pivotPos
        // field directly (as SpawnInMainWorld and Deserialize do) does not.
        get => pivotPos;
        set
        {
            // Returning early on an unchanged cell avoids a Map.ChangePos call whose old and new
            // cells are the same.
            if (PivotPos == value)
                return;

            // The old cell is captured before the field is overwritten so the map can move the
            // holder from its previous cell to the new one.
            Vector2Int oldValue = PivotPos;
            pivotPos = value;
            Map.I.ChangePos(world, holder, oldValue, PivotPos, false);
        }
    }
    /// <summary>
    /// 身份当前的中心位置
    /// </summary>
    public Vector2Int CenterPos => pivotPos + (size - Vector2Int.one) / 2;
    /// <summary>
    /// 大小
    /// </summary>
    public Vector2Int size = Vector2Int.one;
    /// <summary>
    /// 性别（无性别情况下view将默认使用母方性别显示）
    /// </summary>
    public Config_Gender gender;
    /// <summary>
    /// 生命状态
    /// </summary>
    public LifeStatus lifeStatus;
    /// <summary>
    /// 所属世界
    /// </summary>
    public Config_World world;
    /// <summary>
    /// 进入世界时间
    /// </summary>
    public int enterWorldHourTime;
    /// <summary>
    /// 周期器
    /// </summary>
    public Ticker passHourTicker;
    /// <summary>
    /// 伤害来源
    /// </summary>
    public DamageSourceType damageSourceType;
    /// <summary>
    /// Age is read from the attribute handler rather than stored here.
    /// </summary>
    public int Age => holder.AttributeHandler.Age;
    /// <summary>
    /// 生命状态
    /// </summary>
    public LifeStatus LifeStatus
    {
        get => lifeStatus;
        set
        {
            LifeStatus oldValue = lifeStatus;
            LifeStatus newValue = value;
            // Setting the same status again triggers none of the panel or animation side effects
            // below.
            if (oldValue == newValue)
                return;
            lifeStatus = newValue;

            switch (newValue)
            {
                // Entering Dying opens the unit panel if needed, swaps the health bar for the
                // dying marker, and makes Dying the default animation before stopping playback.
                case LifeStatus.Dying:
                    {
                        UnitViewHandler unitViewHandler = holder.unitLinker.unitViewHandler;
                        unitViewHandler.TryOpenUnitPanel();
                        unitViewHandler.unitPanel?.Show_Dying();
                        unitViewHandler.unitPanel?.Hide_Hp();
                        if (unitViewHandler.unitView != null)
                        {
                            unitViewHandler.unitView.SetDefaultAnim(AnimName.Dying);
                            unitViewHandler.unitView.StopAnim();
                        }
                    }
                    break;
                // Any other new status, including Alive after first aid, only clears the dying
                // marker.
                default:
                    holder.unitLinker.unitViewHandler.unitPanel?.Hide_Dying();
                    break;
            }
        }
    }
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="_holder"></param>
    public UnitHandler(UnitBase _holder)
    {
        // The handler is assigned on the linker before RefreshUnitConfig and GetCycleHour run, so
        // anything they reach through the linker already sees this instance.
        holder = _holder;
        holder.unitLinker.unitHandler = this;
        holder.unitLinker.RefreshUnitConfig();
        passHourTicker = new Ticker(holder.unitLinker.GetCycleHour());
    }
    /// <summary>
    /// 周期刷新
    /// </summary>
    public void OnCycleUpdate()
    {
        // Each cycle update advances the ticker by one step; Tick is given the PassHour event
        // callback and decides when to call it.
        passHourTicker.Tick(1, () => { holder.unitLinker.Invoke(UnitEventType.PassHour); });
    }
    /// <summary>
    /// 出生
    /// </summary>
    /// <param name="_isLevelInit"></param>
    public void SpawnInMainWorld(Vector2Int _pos, bool _isLevelInit)
    {
        // Both position fields are written directly, bypassing the PivotPos setter, so no
        // Map.ChangePos happens at this point.
        detailPos = pivotPos = _pos;
        LifeStatus = LifeStatus.Alive;
        UnitControl.I.ChangeWorld(holder, Config_Level.I.mainWorld);
        // A solo family is created only when the unit auto-creates families and has none yet; the
        // holder is its single member and the second list passed is empty.
        if (holder.unitLinker.IsAutoCreateFamily())
        {
            if (holder.unitLinker.GetFamily() == null)
            {
                List<UnitBase> members = new List<UnitBase>();
                members.Add(holder);
                SocietyControl.CreateFamily(members, new List<UnitBase>(), holder.unitLinker.GetSociety());
            }
        }
        // Age is updated before the view refresh and the SpawnInMainWorld event, so both see the
        // current age.
        holder.AttributeHandler.UpdateAge();
        holder.unitLinker.RefreshView(_isLevelInit);
        holder.unitLinker.Invoke(UnitEventType.SpawnInMainWorld, _isLevelInit);
        holder.unitLinker.unitViewHandler.CalculateViewSnapshot();
    }
    /// <summary>
    /// 起死回生
    /// </summary>
    /// <param name="_callback"></param>
    public void Revive(OnceEffectCallback _callback)
    {
        // Only dead units can be revived; calling this on a living or dying unit does nothing.
        if (LifeStatus != LifeStatus.Dead)
            return;
        holder.unitLinker.animalHandler?.LogEvent(Config_LocalizedText.I.resurrection.Text);
        EffectSourceType re = EffectSourceType.None;
        // The event source is GodAbility only when a callback carrying a god ability was passed; a
        // null callback, as from the automatic human revive in TryDead, reports None.
        if (_callback?.GodAbility != null)
        {
            re = EffectSourceType.GodAbility;
        }
        holder.unitLinker.Invoke(UnitEventType.AfterRevive, re);
        // Revival reuses the full spawn path at the stored pivot cell, which sets the status back
        // to Alive and rejoins the main world.
        SpawnInMainWorld(pivotPos, false);
        // Health is raised to at least 1 and otherwise left as it is: a raw value of 0 becomes 1,
        // while 5 stays 5. Hunger is refilled to its maximum.
        holder.AttributeHandler.SetRawAttributeValue(AttributeType.Health, Mathf.Max(1, holder.AttributeHandler.GetRawAttributeValue(AttributeType.Health)));
        holder.AttributeHandler.SetRawAttributeValue(AttributeType.Hungry, holder.AttributeHandler.GetAttributeMaxValue(AttributeType.Hungry));
    }
    /// <summary>
    /// 急救
    /// </summary>
    /// <param name="_callBack"></param>
    public void FirstAid(OnceEffectCallback _callBack)
    {
        // First aid only applies to units in the Dying state.
        if (LifeStatus != LifeStatus.Dying)
            return;
        // Setting Alive through the property also hides the dying marker on the panel.
        LifeStatus = LifeStatus.Alive;
        EffectSourceType re = EffectSourceType.None;
        if (_callBack != null && _callBack.GodAbility != null)
        {
            re = EffectSourceType.GodAbility;
        }
        holder.unitLinker.Invoke(UnitEventType.FirstAid, re);
        holder.unitLinker.UnitChange();
    }
    /// <summary>
    /// 设置详细位置
    /// </summary>
    /// <param name="_pos"></param>
    public void SetDetailPos(Vector2 _pos, bool _isJumpPoint)
    {
        // The logical position is always updated, even when the view is not moved here.
        detailPos = _pos;
        UnitViewBase unitView = holder.unitLinker.unitViewHandler.unitView;
        if (unitView != null)
        {
            // The view is snapped immediately only on a jump or when detailed unit views are off;
            // otherwise the view transform is not touched in this method.
            if (_isJumpPoint || !Game.I.graphicsQuality.withUnitViewDetail)
            {
                unitView.Pos = new Vector3(detailPos.x, 0, detailPos.y);
                holder.unitLinker.unitViewHandler.CalculateViewSnapshot();
            }
        }
        // The grid cell follows the rounded position, e.g. (3.6, 1.2) becomes (4, 1); the setter
        // only moves the map entry when that cell actually changes.
        PivotPos = Vector2Int.RoundToInt(detailPos);
        if (_isJumpPoint)
        {
            // A jump invalidates the current movement path, so it is reset after the cell has been
            // updated.
            holder.unitLinker.moveBehaviorHandler.ResetPath();
        }

    }
    /// <summary>
    /// 死亡过程
    /// </summary>
    /// <param name="_damageSourceType"></param>
    public void Dying(DamageSourceType _damageSourceType, bool _withoutView = false)
    {
        // Only living units can start dying; a second call while Dying or Dead is ignored.
        if (LifeStatus != LifeStatus.Alive)
            return;
        // Units that support a dying state and are not in a no-view death enter Dying first; all
        // other units go straight to TryDead.
        if (holder.unitLinker.HaveDyingStatus && !_withoutView)
        {
            holder.unitLinker.animalHandler?.LogEvent(Config_LocalizedText.I.dying.Text);
            LifeStatus = LifeStatus.Dying;
            this.damageSourceType = _damageSourceType;
            holder.unitLinker.Invoke(UnitEventType.Dying, _damageSourceType);
            holder.unitLinker.UnitChange();
            
            // Natural damage passes through the Dying event but then goes directly on to death, so
            // only non-natural damage leaves a unit in Dying.
            if (_damageSourceType == DamageSourceType.Natural)
            {
                holder.unitLinker.TryDead(_damageSourceType, false);
            }
        }
        else
        {
            holder.unitLinker.TryDead(_damageSourceType, _withoutView);
        }
    }
    /// <summary>
    /// 尝试死亡
    /// </summary>
    /// <param name="_damageSourceType"></param>
    public void TryDead(DamageSourceType _damageSourceType, bool _withoutView)
    {
        // TryDead can be reached from Dying or directly from Alive, and it is ignored if the unit
        // is already dead.
        if (LifeStatus == LifeStatus.Dead)
            return;
        holder.unitLinker.animalHandler?.LogEvent(Config_LocalizedText.I.dead.Text);
        LifeStatus = LifeStatus.Dead;
        if (holder.unitLinker.GetUnitBasicType() == UnitBasicType.Human)
        {
            // Humans may revive at once when the global extra-revive ratio is positive and the
            // level's random roll succeeds; the ratio check skips the roll when it is zero.
            if (AbilityControl.AbilityLinker.humanExtraReviveRatio > 0 &&
                RandomExtend.Random(Level.I.levelRandom, AbilityControl.AbilityLinker.humanExtraReviveRatio))
            {
                holder.unitLinker.Revive(null);
            }
        }
        holder.unitLinker.Invoke(UnitEventType.TryDead, _damageSourceType);
        // The status is checked again because the revive above or TryDead listeners can change it;
        // the rest of the death handling runs only if the unit is still Dead.
        if (LifeStatus == LifeStatus.Dead)
        {
            this.damageSourceType = _damageSourceType;
            if (holder?.Family?.House != null)
            {
                holder.Family.House.unitLinker.Invoke(UnitEventType.LivingUnitDead, holder);
            }
            if (holder.Society != null)
            {
                if (holder is Human)
                {
                    // Human deaths are counted per damage source in the society's tally.
                    holder.Society.deadHumanDict.Modify(_damageSourceType, 1);
                    if (holder.AttributeHandler.currentFaith != null)
                    {
                        // Non-natural deaths of humans with a faith add turbulence to that faith's
                        // entry for the death cell: 1 if the cell belongs to the unit's own
                        // society, 0.25 otherwise.
                        if (_damageSourceType != DamageSourceType.Natural)
                        {
                            MapGrid grid = Map.I.GetMapGridWithPos(holder.PivotPos);
                            // GetValueOrCreate makes sure the faith's entry exists before the
                            // indexer below reads it.
                            holder.Society.gridTurbulencetDict.GetValueOrCreate(holder.AttributeHandler.currentFaith);
                            holder.Society.gridTurbulencetDict[holder.AttributeHandler.currentFaith].Modify(grid, grid.society == holder.Society ? 1f : 0.25f);
                        }
                    }
                }
            }
            BuffHandler buffHandler =  holder.unitLinker.buffHandler;
            buffHandler.OnAfterDead();
            // The map entry is cleared before the AfterDead and ExitMainWorld events and restored
            // at the same cell afterwards, so listeners of those events run while the unit is
            // absent from the map.
            Map.I.ChangePos(world, holder, PivotPos, null, false);
            holder.unitLinker.Invoke(UnitEventType.AfterDead, (_damageSourceType, holder.RendererPos));
            holder.unitLinker.Invoke(UnitEventType.ExitMainWorld);
            Map.I.ChangePos(world, holder, null, PivotPos, false);
            if (holder.unitLinker.unitViewHandler.unitView != null)
            {
                // Death effects are skipped while the level is loading and for no-view deaths, but
                // the buff and feature views are hidden either way.
                if (!Level.I.IsLoading && !_withoutView)
                {
                    switch (holder.unitLinker.GetUnitBasicType())
                    {
                        // Humans and beasts share the generic death animation, derivants use their
                        // own optional effect and sound, and every type also gets the shared dead
                        // effect sized to its view.
                        case UnitBasicType.Human:
                        case UnitBasicType.Beast:
                            Level.I.SpawnAnim(Art_Level.I.deadAnimPrefab, holder.ViewCenterPos);
                            break;
                        case UnitBasicType.Derivant:
                            {
                                GameObject deadFX = ((Derivant)holder).config.deadFX;
                                if (deadFX != null)
                                {
                                    ObjectPoolManager.Instance.Get<ManualFX>(deadFX).OnEnable(_fx =>
                                    {
                                        _fx.transform.position = holder.RendererPos;
                                    }).StartUpImmediately();
                                }
                                SoundEffectConfig deadSoundConfig = ((Derivant)holder).config.deadSound;
                                if(deadSoundConfig!= null)
                                {
                                    SoundManager.Instance.PlaySoundEffect(deadSoundConfig).OnEnable((SoundSource a) =>
                                    {
                                        a.transform.position = holder.ViewPos;
                                    });
                                }
                            }
                            break;
                    }
                    ObjectPoolManager.Instance.Get<ManualFX>(Art_Level.I.unitDeadFX).OnEnable(_fx =>
                    {
                        _fx.transform.position = holder.RendererPos;
                        _fx.GetComponent<ManualFX>().SetSize(holder.unitLinker.ViewSize);
                    }).StartUpImmediately();
                }
                buffHandler?.HideViews();
                holder.unitLinker.featureHandler?.HideViews();
            }
            // A configured dead world moves the corpse into that world; without one the unit is
            // removed entirely.
            Config_World targetWorld = holder.unitLinker.unitConfig.deadWorld;
            if (targetWorld != null)
            {
                UnitControl.I.ChangeWorld(holder, targetWorld);
            }
            else
            {
                UnitControl.I.RemoveUnit(holder);
            }
            holder.unitLinker.RefreshView(false);
        }
    }
    /// <summary>
    /// 姓
    /// </summary>
    public string firstName, lastName, fullName;
    /// <summary>
    /// 是否销毁
    /// </summary>
    public bool isDestroy;
    /// <summary>
    /// 是否销毁
    /// </summary>
    public bool IsDestroy => isDestroy;
    /// <summary>
    /// 刷新名字
    /// </summary>
    public void RefreshNames()
    {
        // Sets first and last name per holder type; types not listed keep their previous first
        // name and get an empty last name.
        switch (holder)
        {
            case Human human:
                firstName = human.firstName.DisplayName.Text;
                lastName = human.lastName.DisplayName.Text;
                break;
            case Derivant derivant:
                firstName = derivant.config.DisplayName.Text;
                // A derivant without a source gets an empty last name.
                lastName = derivant.source?.DisplayName ?? "";
                break;
            case Beast beast:
                firstName = beast.config.DisplayName.Text;
                lastName = "";
                break;
            case Building building:
                firstName = building.config.DisplayName.Text;
                if (building.FamilyOwner != null)
                    lastName =
                        $"{building.FamilyOwner.FamilyHead.unitLinker.GetLastName()}{Config_LocalizedText.I.uiHome.Text}";
                else lastName = "";
                break;
            case ResourceNode resourceConfig:
                firstName = resourceConfig.config.DisplayName.Text;
                lastName = "";
                break;
            case Ship ship:
                firstName = ship.config.DisplayName.Text;
                lastName = "";
                break;
            case Ritual ritualEnv:
                firstName = ritualEnv.config.DisplayName.Text;
                lastName = "";
                break;
            default:
                lastName = "";
                break;
        }
        // Humans are formatted as first name, dot, last name with name-style processing; all other
        // types concatenate last name then first name, e.g. owner plus home text followed by the
        // building name.
        if (holder is Human)
        {
            LocalizeText nameText = new LocalizeText
            {
                content = "{0}.{1}",
                process = LocalizeTextProcessType.NameStyle
            };
            nameText.AddSubText("0", firstName);
            nameText.AddSubText("1", lastName);
            fullName = nameText.Text;
        }
        else
        {
            LocalizeText nameText = new LocalizeText
            {
                content = "{0}{1}"
            };
            nameText.AddSubText("0", lastName);
            nameText.AddSubText("1", firstName);
            fullName = nameText.Text;
        }
    }
    /// <summary>
    /// 唤醒时
    /// </summary>
    public void OnAwake()
    {
        // Names are computed on awake and again after loading, since Deserialize also calls
        // RefreshNames.
        RefreshNames();
    }
    /// <summary>
    /// 销毁时
    /// </summary>
    public void OnDestroy()
    {
        // This flag is only set here and is exposed read-only through IsDestroy.
        isDestroy = true;
    }
    /// <summary>
    /// Serialize
    /// </summary>
    /// <returns></returns>
    public Data Serialize()
    {
        // Null gender or world configs are stored as null through the null-conditional calls.
        Data data = new Data()
        {
            id = id,
            detailPos = detailPos.Serialize(),
            pivotPos = pivotPos.Serialize(),
            size = size.Serialize(),
            gender = gender?.Serialize(),
            lifeStatus = lifeStatus,
            world = world?.Serialize(),
            deadHourTime = enterWorldHourTime,
            passHourTicker = passHourTicker,
            damageSourceType = damageSourceType,
        };
        return data;
    }
    /// <summary>
    /// Deserialize
    /// </summary>
    /// <param name="data"></param>
    public void Deserialize(Data data)
    {
        id = data.id;
        detailPos = Vector2Extend.Deserialize(data.detailPos);
        // The pivot field is set directly, so the setter's map update does not fire; the explicit
        // ChangePos below registers the unit instead.
        pivotPos = Vector2IntExtend.Deserialize(data.pivotPos);
        size = Vector2IntExtend.Deserialize(data.size);
        gender = data.gender.Deserialize<Config_Gender>();
        lifeStatus = data.lifeStatus;
        world = data.world.Deserialize<Config_World>();
        enterWorldHourTime = data.deadHourTime;
        passHourTicker = data.passHourTicker;
        damageSourceType = data.damageSourceType;
        // The old position is null because a loaded unit is not in the map yet, and the final true
        // marks this as the load path.
        Map.I.ChangePos(world, holder, null, PivotPos, true);
        RefreshNames();
    }

} 

/// <summary>
/// 怀孕信息（死亡或者出生则会解除所有绑定）
/// </summary>
public class UnitEmbryo
{
    /// <summary>
    /// Wire form of an embryo in which each unit is replaced by its id.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int mother;
        [ProtoMember(2)]
        public int father;
        [ProtoMember(3)]
        public List<int> children = new List<int>();
    }

    /// <summary>
    /// 母亲
    /// </summary>
    public UnitBase mother;
    /// <summary>
    /// 父亲
    /// </summary>
    public UnitBase father;
    /// <summary>
    /// 后代
    /// </summary>
    public List<UnitBase> children;
    /// <summary>
    /// 怀孕周期
    /// </summary>
    public float PregnentHour => Mathf.Max(1, mother.unitLinker.GetPregnentDuration()); 
    /// <summary>
    /// 序列化
    /// </summary>
    /// <returns></returns>
    public Data Serialize()
    {
        // A missing mother or father is saved as id 0; children are saved in list order.
        return new Data()
        {
            mother = mother?.ID ?? 0,
            father = father?.ID ?? 0,
            children = children.Select(a => a.ID).ToList()
        };
    }
    /// <summary>
    /// 反序列化
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static UnitEmbryo Deserialize(Data data)
    {
        // A missing snapshot yields no embryo, so callers must handle a null result.
        if (data == null)
        {
            return null;
        }
        // Ids are resolved back to live units through UnitControl, so the referenced units must
        // already be loaded when this runs.
        UnitEmbryo result = new UnitEmbryo()
        {
            mother = UnitControl.I.IdToUnit(data.mother),
            father = UnitControl.I.IdToUnit(data.father),
            children = data.children.Select(a => UnitControl.I.IdToUnit(a)).ToList()
        };
        return result;
    }
}
