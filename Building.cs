using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// 建筑
/// A building stands on a BuildingArea of a society or wild on the map, owned by a society or a
/// family. It is built and upgraded by workers, hires employees into its occupation seats, crafts,
/// keeps ships, holds gatherings and entertains visitors.
/// </summary>
public class Building : UnitBase
{
    public Config_Building config;

    public UnitHandler unitHandler;
    public AttributeHandler attributeHandler;
    public FeatureHandler featureHandler;
    public BuffHandler buffHandler;
    public UnitViewHandler unitViewHandler;
    public UnitContainerHandler unitContainerHandler;
    public CraftHandler craftHandler;
    public AnimalHandler animalHandler;
    public SocietyAbilityHandler societyAbilityHandler;

    #region 建造
    public float buildHour;
    public bool isBuildComplete;
    public bool isUpgradeFromBase;
    public int spriteIndex;
    #endregion

    #region 归属
    public BuildingArea buildingArea;
    public Society societyWildOwner;
    public Family familyWildOwner;
    #endregion

    public List<Human> employes = new List<Human>();
    public List<Ship> ships = new List<Ship>();
    public List<UnitBase> entertainmentingUnits = new List<UnitBase>();
    public HashSet<MapGrid> mapGrids = new HashSet<MapGrid>();
    public List<RoadEdge> roadEdges = new List<RoadEdge>();
    public List<MapPoint> bridgePoses = new List<MapPoint>();

    #region 集会
    public bool isGathering;
    public float gatheringStartTime = float.MinValue;
    public Society gatheringTarget;
    public GatheringData gatheringData;
    #endregion

    /// <summary>
    /// True while a building failure effect holds the society abilities of this building off.
    /// </summary>
    public bool isFailureActive;

    /// <summary>
    /// The society whose faith point list holds this building.
    /// </summary>
    private Society m_faithPointSociety;

    /// <summary>
    /// Nothing built yet: a fresh building that no worker has touched, not an upgrade.
    /// </summary>
    public bool IsPlanStage => !isBuildComplete && !isUpgradeFromBase && buildHour <= 0;

    /// <summary>
    /// An upgrade in progress keeps the finished base building working.
    /// </summary>
    public bool IsBuildCompleteOrUpgradeFromBase => isBuildComplete || isUpgradeFromBase;

    /// <summary>
    /// The area's society comes first, then the society that owns it wild, then the society of the
    /// family that lives in it wild.
    /// </summary>
    public Society SocietyOwner => buildingArea != null ? buildingArea.society : societyWildOwner ?? familyWildOwner?.society;
    public Family FamilyOwner => buildingArea != null ? buildingArea.familyOwner : familyWildOwner;
    public IReadable Owner => FamilyOwner != null ? FamilyOwner : SocietyOwner;

    /// <summary>
    /// No area and no family, so a homeless family may move in.
    /// </summary>
    public bool WithoutOwner => buildingArea == null && familyWildOwner == null;

    public float Livability => buildingArea != null ? buildingArea.planningArea.livability : 1;

    /// <summary>
    /// How many grids around its area the building reaches: its building area's effect range.
    /// </summary>
    public int AffectRadious => config.BuildingArea.livabilityEffectRange;

    /// <summary>
    /// The area's price, or the building's resources at market sell price times buildingPriceRatio
    /// when it stands wild; null without a society to price it.
    /// </summary>
    public int? Property
    {
        get
        {
            Society society = SocietyOwner;
            if (society == null)
            {
                return null;
            }
            if (buildingArea != null)
            {
                return buildingArea.SellPrice;
            }
            return (int)(config.buildResources.Sum(a => society.resourceMarkets[a.key.index].SellPrice * a.value) * Config_Level.I.buildingPriceRatio);
        }
    }

    public List<Config_Recipe> UnlockRecipes => config.totalRecipes.Where(a => a.IsUnlock(SocietyOwner)).ToList();

    #region 位置
    public Vector2Int DoorPos => PivotPos + config.doorOffset;
    public Vector2Int LeftBottomInsidePos => config.GetLeftBottomInsidePos(PivotPos);
    public Vector2Int RightTopInsidePos => config.GetRightTopInsidePos(PivotPos);
    public Vector2Int LeftBottomOutsidePos => config.GetLeftBottomOutsidePos(PivotPos);
    public Vector2Int RightTopOutsidePos => config.GetRightTopOutsidePos(PivotPos);

    public bool IsInside(Vector2Int _pos)
    {
        Vector2Int leftBottom = LeftBottomInsidePos;
        Vector2Int rightTop = RightTopInsidePos;
        return _pos.x >= leftBottom.x && _pos.y >= leftBottom.y && _pos.x <= rightTop.x && _pos.y <= rightTop.y;
    }

    /// <summary>
    /// A unit has reached the building once it is inside it.
    /// </summary>
    public bool IsReached(UnitBase _unit)
    {
        return _unit.unitLinker.Container == this;
    }
    #endregion

    public void Create()
    {
        // UnitLinker comes first, every handler registers itself on it.
        unitLinker = new UnitLinker(this);
        unitHandler = new UnitHandler(this);
        attributeHandler = new AttributeHandler(this);
        featureHandler = new FeatureHandler(this);
        buffHandler = new BuffHandler(this);
        unitViewHandler = new UnitViewHandler(this);
        unitContainerHandler = new UnitContainerHandler(this, int.MaxValue);
        craftHandler = new CraftHandler(this);
        animalHandler = new AnimalHandler(this, new List<IUnitBehaviorHandler>());
        gatheringData = new GatheringData() { holder = this };
        attributeHandler.healthMax = config.health;
        // Buildings do not age out; they fall through damage only.
        attributeHandler.lifetime = int.MaxValue;
        unitHandler.size = config.Size;
        spriteIndex = Level.I.levelRandom.Range(0, config.sprites.Count);

        unitLinker.AddListener<(UnitBase, UnitBase)>(UnitEventType.Init, _ =>
        {
            foreach (var feature in config.features)
            {
                featureHandler.TryAddFeafure(feature);
            }
        });
        // Leaving the world lets go of everything the building holds, so owners, workers, ships
        // and the land are free again.
        unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            StopGathering();
            foreach (var employe in employes.ToArray())
            {
                Fire(employe);
            }
            foreach (var ship in ships.ToArray())
            {
                ReleaseShip(ship);
            }
            unitContainerHandler.Break(false);
            CancelWildOwner();
            if (buildingArea != null)
            {
                buildingArea.building = null;
                buildingArea = null;
            }
            ReleaseBridgePoses();
            UpdateSocietyAbilityEffect(false);
        });
    }

    #region 建造
    /// <summary>
    /// Adds build hours. Health rises with the share of the build time done, and the building is
    /// complete once the whole buildTimeCost is reached.
    /// </summary>
    public void Build(float _hour)
    {
        if (isBuildComplete)
        {
            return;
        }
        float addHour = Mathf.Min(_hour, config.buildTimeCost - buildHour);
        buildHour += addHour;
        // A building with no build time is finished by any build at full health.
        float ratio = config.buildTimeCost > 0 ? addHour / config.buildTimeCost : 1;
        attributeHandler.RawAttributeModify(AttributeType.Health, Mathf.RoundToInt(attributeHandler.HealthMax * ratio), AttributeModifySourceType.None);
        unitViewHandler.TriggerAnimEvent(AnimEventType.Build);
        if (buildHour >= config.buildTimeCost)
        {
            isBuildComplete = true;
            isUpgradeFromBase = false;
            animalHandler.LogEvent(Config_LocalizedText.I.logBuildCompleted.Text);
            UpdateSocietyAbilityEffect(false);
            RefreshBridgePoses();
            unitLinker.UnitChange();
        }
        unitViewHandler.unitView?.RefreshTransform();
    }

    /// <summary>
    /// Swaps in the next building level and starts building it from zero; the base building keeps
    /// working meanwhile.
    /// </summary>
    public void Upgrade()
    {
        config = config.nextBuilding;
        isBuildComplete = false;
        isUpgradeFromBase = true;
        buildHour = 0;
        attributeHandler.healthMax = config.health;
        unitHandler.RefreshNames();
        UpdateSocietyAbilityEffect(false);
        unitLinker.UnitChange();
        unitViewHandler.unitView?.RefreshTransform();
    }
    #endregion

    #region 归属
    public void SetBuildingArea(BuildingArea _buildingArea)
    {
        buildingArea = _buildingArea;
        buildingArea.building = this;
        OnOwnerChange();
    }

    /// <summary>
    /// The area is released; the building stays as a wild one and its biome is checked again.
    /// </summary>
    public void CancelBuildingArea()
    {
        buildingArea.building = null;
        buildingArea = null;
        UnitControl.I.ActiveBuilding(this);
        OnOwnerChange();
    }

    public void SetSocietyWildOwner(Society _society)
    {
        CancelWildOwner();
        societyWildOwner = _society;
        societyWildOwner.OnAddBuilding(this);
        OnOwnerChange();
    }

    public void SetFamilyWildOwner(Family _family)
    {
        CancelWildOwner();
        familyWildOwner = _family;
        familyWildOwner.wildHouse = this;
        OnOwnerChange();
    }

    public void CancelWildOwner()
    {
        if (familyWildOwner != null)
        {
            familyWildOwner.wildHouse = null;
            familyWildOwner = null;
        }
        if (societyWildOwner != null)
        {
            societyWildOwner.OnRemoveBuilding(this);
            societyWildOwner = null;
        }
        OnOwnerChange();
    }

    private void OnOwnerChange()
    {
        // The last name follows the owning family.
        unitHandler.RefreshNames();
        UpdateSocietyAbilityEffect(false);
    }

    /// <summary>
    /// Keeps the society abilities of the config running for the owning society while the building
    /// works and no building failure holds it off, and keeps the building in the society's faith
    /// point list.
    /// </summary>
    public void UpdateSocietyAbilityEffect(bool _isDeserialize)
    {
        Society society = SocietyOwner;
        isFailureActive = unitLinker.buildingFailureCounter > 0;
        bool isActive = society != null && IsBuildCompleteOrUpgradeFromBase && !isFailureActive;
        if (societyAbilityHandler != null && (!isActive || societyAbilityHandler.society != society || societyAbilityHandler.societyAbilities != config.societyAbilities))
        {
            societyAbilityHandler.Release();
            societyAbilityHandler = null;
        }
        if (isActive && societyAbilityHandler == null)
        {
            societyAbilityHandler = new SocietyAbilityHandler(society, this, config.societyAbilities);
            societyAbilityHandler.Setup(_isDeserialize);
        }

        m_faithPointSociety?.societyLinker.getFaithPointBuildings.Remove(this);
        m_faithPointSociety = null;
        if (society != null && IsBuildCompleteOrUpgradeFromBase && (config.withGetFaithPointModifier || society.societyLinker.collectFaithPointBuildings.Contains(config)))
        {
            m_faithPointSociety = society;
            society.societyLinker.getFaithPointBuildings.Add(this);
        }
    }

    public LocalizeText GetDisplayNameWithSociety(Society _society)
    {
        LocalizeText text = new LocalizeText() { content = "{0}({1})" };
        text.AddSubText("0", config.DisplayName);
        text.AddSubText("1", _society.DisplayName);
        return text;
    }
    #endregion

    #region 职业
    /// <summary>
    /// The configured seats, each scaled by the building's employee modifier and the owning
    /// society's modifier for this building and occupation.
    /// </summary>
    public List<OccupationSeat> GetOccupationSeats()
    {
        return config.occupationSeats.Select(a => new OccupationSeat() { config = a.config, seat = GetOccupationSeats(a.config) }).ToList();
    }

    public int GetOccupationSeats(Config_Occupation _occupation)
    {
        OccupationSeat occupationSeat = config.occupationSeats.Find(a => a.config == _occupation);
        if (occupationSeat == null)
        {
            return 0;
        }
        ValueModifier modifier = unitLinker.buildingEmployeeCount;
        if (SocietyOwner != null)
        {
            modifier += SocietyOwner.societyLinker.buildingOccupationCountDict.GetValueOrCreate((config, _occupation));
        }
        return modifier.Modify(occupationSeat.seat);
    }

    public int GetRemainOccupationSeat(Config_Occupation _occupation)
    {
        return GetOccupationSeats(_occupation) - employes.Count(a => a.occupationHandler.CurrentOccupation == _occupation);
    }

    /// <summary>
    /// The seats still free when only _ratio of each is offered, at least one of any seat type.
    /// For example, 5 seats at 0.4 offer 2, less the employees already in that occupation.
    /// </summary>
    public List<OccupationSeat> GetRemainOccupationSeats(float _ratio)
    {
        List<OccupationSeat> result = new List<OccupationSeat>();
        foreach (var occupationSeat in GetOccupationSeats())
        {
            int count = Mathf.FloorToInt(occupationSeat.seat * _ratio);
            if (occupationSeat.seat > 0 && count <= 0)
            {
                count = 1;
            }
            int remain = count - employes.Count(a => a.occupationHandler.CurrentOccupation == occupationSeat.config);
            if (remain > 0)
            {
                result.Add(new OccupationSeat() { config = occupationSeat.config, seat = remain });
            }
        }
        return result;
    }

    public void Hire(Human _human)
    {
        employes.Add(_human);
        _human.occupationHandler.SetWorkHouse(this);
        _human.unitLinker.Invoke(UnitEventType.HireByBuilding, this);
    }

    public void Fire(Human _human)
    {
        employes.Remove(_human);
        _human.occupationHandler.SetWorkHouse(null);
    }
    #endregion

    #region 船
    /// <summary>
    /// The ship waits on the nearest free water cell by the port.
    /// </summary>
    public void AddShip(Ship _ship)
    {
        ships.Add(_ship);
        _ship.port = this;
        _ship.idlePos = Map.I.FindNearestStandablePos(TilemapLayer.Water, CenterPos, _ship.unitLinker.blockSize, 1000, a => ships.Any(b => b != _ship && b.idlePos == a));
    }

    public void ReleaseShip(Ship _ship)
    {
        ships.Remove(_ship);
        _ship.port = null;
    }
    #endregion

    #region 娱乐
    public bool CanEntertainment => config.isEntertainment && IsBuildCompleteOrUpgradeFromBase && !isFailureActive;

    /// <summary>
    /// The visitor has been entertained and leaves the building.
    /// </summary>
    public void BeEntertainment(UnitBase _unit)
    {
        if (_unit.unitLinker.Container == this)
        {
            unitContainerHandler.Exit(_unit);
        }
    }
    #endregion

    #region 集会
    public float GatheringHoldInterval => SocietyOwner != null ? SocietyOwner.societyLinker.holdGatheringInverval.Modify((float)config.gatheringHoldInterval) : config.gatheringHoldInterval;

    /// <summary>
    /// A working gathering building whose owning society has unlocked its gathering.
    /// </summary>
    public bool IsCanGathering => config.isGathering && IsBuildCompleteOrUpgradeFromBase && SocietyOwner != null && config.gathering.IsUnlock(SocietyOwner);

    /// <summary>
    /// Ready once the hold interval has passed since the last gathering ended.
    /// </summary>
    public bool IsGatheringReady => IsCanGathering && !isGathering && Level.I.hourTime - (gatheringStartTime + config.gathering.duration) >= GatheringHoldInterval;

    public float GatheringRemainHourRatio => 1 - (Level.I.hourTime - gatheringStartTime) / config.gathering.duration;

    /// <summary>
    /// Starts a gathering; the owning society pays the needed resources when it has them.
    /// </summary>
    public void HoldGathering()
    {
        Society society = SocietyOwner;
        if (society != null && society.CheckResources(config.gathering.needResources))
        {
            society.CostResources(config.gathering.needResources);
        }
        isGathering = true;
        gatheringStartTime = Level.I.hourTime;
        UnitControl.I.ActiveBuilding(this);
        unitViewHandler.OnPanelRefresh();
    }

    /// <summary>
    /// Calls the society's units around the building to the gathering, each unit checked once, and
    /// ends it after its duration.
    /// </summary>
    private void UpdateGathering()
    {
        if (Level.I.hourTime - gatheringStartTime >= config.gathering.duration)
        {
            EndGathering();
            return;
        }
        UnitControl.I.ActiveBuilding(this);
        Society society = SocietyOwner;
        int effectRange = society != null ? society.societyLinker.holdGatheringEffectRange.Modify(config.gathering.effectRange) : config.gathering.effectRange;
        Map.I.ActionOnNearestHumans(CenterPos, Mathf.CeilToInt((float)effectRange / Config_Level.I.gridSize), _human =>
        {
            if (gatheringData.checkUnits.Add(_human) && _human.Society == society && _human.unitLinker.CheckUnit(config.gathering.unitChecker))
            {
                // Indoor gatherings are held inside, open-air ones on a spot inside the footprint.
                gatheringData.unitDatas.Add(_human, config.IsOpenAir ? new MoveTarget(Level.I.levelRandom.Range(LeftBottomInsidePos, RightTopInsidePos + Vector2Int.one)) : (IMoveTarget)this);
                _human.unitLinker.JoinGathering(this);
                _human.unitLinker.Invoke(UnitEventType.JoinGathering);
            }
            return false;
        });
    }

    /// <summary>
    /// Units that arrived get the gathering's effects, aimed at the target society when one is
    /// needed.
    /// </summary>
    private void EndGathering()
    {
        List<UnitBase> units = gatheringData.unitDatas.Where(a => IsReached(a.Key) || a.Key.PivotPos == a.Value.CurrentPos).Select(a => a.Key).ToList();
        Society society = config.gathering.isNeedTarget ? gatheringTarget : SocietyOwner;
        foreach (var unit in units)
        {
            AbilityControl.I.TriggerEffect(config.gathering.effectEntries.Entries, unit, null, society, this);
        }
        StopGathering();
        Level.I.LevelLinker.OnHoldGatheringComplete?.Invoke(units);
    }

    private void StopGathering()
    {
        foreach (var unit in gatheringData.unitDatas.Keys.ToArray())
        {
            RemoveGatheringUnit(unit);
        }
        gatheringData.checkUnits.Clear();
        isGathering = false;
        unitViewHandler.OnPanelRefresh();
    }

    public void RemoveGatheringUnit(UnitBase _unit)
    {
        gatheringData.unitDatas.Remove(_unit);
        _unit.unitLinker.LeaveGathering(this);
        if (_unit.unitLinker.Container == this)
        {
            unitContainerHandler.Exit(_unit);
        }
    }
    #endregion

    #region 桥
    /// <summary>
    /// An auto-bridge building asks for plain to be built over the water between its door and the
    /// nearest land in each of the four directions, up to bridgeDistance cells.
    /// </summary>
    public void RefreshBridgePoses()
    {
        ReleaseBridgePoses();
        if (!config.autoBridge || !IsBuildCompleteOrUpgradeFromBase)
        {
            return;
        }
        foreach (var dir in Map.FOUR_DIRS)
        {
            List<MapPoint> poses = new List<MapPoint>();
            for (int i = 1; i <= Config_Level.I.bridgeDistance; i++)
            {
                MapPoint mapPoint = Map.I.GetMapPoint(DoorPos + dir * i);
                if (mapPoint == null || mapPoint.biome.tilemapLayer == TilemapLayer.HighMountain)
                {
                    break;
                }
                if (mapPoint.biome.tilemapLayer == TilemapLayer.Ground)
                {
                    bridgePoses.AddRange(poses);
                    break;
                }
                poses.Add(mapPoint);
            }
        }
        foreach (var mapPoint in bridgePoses)
        {
            mapPoint.PlainCounter++;
        }
    }

    private void ReleaseBridgePoses()
    {
        foreach (var mapPoint in bridgePoses)
        {
            mapPoint.PlainCounter--;
        }
        bridgePoses.Clear();
    }
    #endregion

    #region 更新
    /// <summary>
    /// Regular update of every building: gatherings wake the building, and a working building with
    /// an auto craft speed crafts on its own.
    /// </summary>
    public void CycleUpdate_Sleep()
    {
        unitLinker.CycleUpdate();
        if (unitHandler.LifeStatus != LifeStatus.Alive)
        {
            return;
        }
        if (isGathering)
        {
            UnitControl.I.ActiveBuilding(this);
        }
        if (config.autoCraftSpeed > 0 && IsBuildCompleteOrUpgradeFromBase && SocietyOwner != null)
        {
            craftHandler.Craft(config.autoCraftSpeed * unitLinker.GetCycleHour(), true);
        }
    }

    /// <summary>
    /// Update of woken buildings: the gathering runs, and a building on ground it cannot stand on
    /// loses health and stays awake.
    /// </summary>
    public void CycleUpdate_Active()
    {
        if (unitHandler.LifeStatus != LifeStatus.Alive)
        {
            return;
        }
        if (isGathering)
        {
            UpdateGathering();
        }
        bool isBuildable = buildingArea != null ? buildingArea.isBuildable : config.BuildingArea?.CheckBiome(CenterPos, SocietyOwner) ?? true;
        if (!isBuildable)
        {
            unitLinker.TakeDamage(Mathf.Max(1, Mathf.RoundToInt(attributeHandler.HealthMax * Config_Level.I.errorBiomeLostHealthRatio)), DamageSourceType.Biome);
            UnitControl.I.ActiveBuilding(this);
        }
    }

    /// <summary>
    /// A finished building heals a share of its health each day; every buidlingUpkeepDay days the
    /// owning society pays the upkeep, and a building whose upkeep goes unpaid loses the same share
    /// instead. For example, HealthMax 200 at ratio 0.1 is plus or minus 20.
    /// </summary>
    public void OnDayUpdate()
    {
        if (IsBuildCompleteOrUpgradeFromBase)
        {
            int health = Mathf.Max(1, Mathf.RoundToInt(attributeHandler.HealthMax * Config_Level.I.buildingDayHealthModifyRatio));
            bool isKeep = true;
            Society society = SocietyOwner;
            if (society != null && Level.I.dayTime % Config_Level.I.buidlingUpkeepDay == 0)
            {
                var upkeepResources = config.GetUpkeepCostResources(society);
                isKeep = society.CheckResources(upkeepResources);
                if (isKeep)
                {
                    society.CostResources(upkeepResources);
                }
            }
            if (isKeep)
            {
                attributeHandler.RawAttributeModify(AttributeType.Health, health, AttributeModifySourceType.None);
            }
            else
            {
                unitLinker.TakeDamage(health, DamageSourceType.Rule);
            }
        }
        unitLinker.DayUpdate();
    }
    #endregion

    public override string ToString()
    {
        return unitLinker.GetFullName();
    }

    #region 序列化
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public UnitHandler.Data unitHandler;
        [ProtoMember(2)] public AttributeHandler.Data attributeHandler;
        [ProtoMember(3)] public FeatureHandler.Data featureHandler;
        [ProtoMember(4)] public BuffHandler.Data buffHandler;
        [ProtoMember(5)] public UnitViewHandler.Data unitViewHandler;
        [ProtoMember(6)] public UnitContainerHandler.Data unitContainerHandler;
        [ProtoMember(7)] public CraftHandler.Data craftHandler;
        [ProtoMember(8)] public AnimalHandler.Data animalHandler;
        [ProtoMember(9)] public float buildHour;
        [ProtoMember(10)] public bool isBuildComplete;
        [ProtoMember(11)] public bool isUpgradeFromBase;
        [ProtoMember(12)] public int spriteIndex;
        [ProtoMember(13)] public BuildingArea.RefData buildingArea;
        [ProtoMember(14)] public int societyWildOwner;
        [ProtoMember(15)] public int familyWildOwner;
        [ProtoMember(16)] public List<int> employes = new List<int>();
        [ProtoMember(17)] public List<int> ships = new List<int>();
        [ProtoMember(18)] public List<int> entertainmentingUnits = new List<int>();
        [ProtoMember(19)] public List<RoadEdge.RefData> roadEdges = new List<RoadEdge.RefData>();
        [ProtoMember(20)] public bool isGathering;
        [ProtoMember(21)] public float gatheringStartTime;
        [ProtoMember(22)] public int gatheringTarget;
        [ProtoMember(23)] public GatheringData.Data gatheringData;
        [ProtoMember(24)] public List<Vector2IntExtend.Data> bridgePoses = new List<Vector2IntExtend.Data>();
        [ProtoMember(25)] public SocietyAbilityHandler.Data societyAbilityHandler;
    }

    public Data Serialize()
    {
        return new Data()
        {
            unitHandler = unitHandler.Serialize(),
            attributeHandler = attributeHandler.Serialize(),
            featureHandler = featureHandler.Serialize(),
            buffHandler = buffHandler.Serialize(),
            unitViewHandler = unitViewHandler.Serialize(),
            unitContainerHandler = unitContainerHandler.Serialize(),
            craftHandler = craftHandler.Serialize(),
            animalHandler = animalHandler.Serialize(),
            buildHour = buildHour,
            isBuildComplete = isBuildComplete,
            isUpgradeFromBase = isUpgradeFromBase,
            spriteIndex = spriteIndex,
            buildingArea = buildingArea?.SerializeRef(),
            // 0 stands for no owner or no target.
            societyWildOwner = societyWildOwner?.id ?? 0,
            familyWildOwner = familyWildOwner?.id ?? 0,
            employes = employes.Select(a => a.ID).ToList(),
            ships = ships.Select(a => a.ID).ToList(),
            entertainmentingUnits = entertainmentingUnits.Where(a => a != null).Select(a => a.ID).ToList(),
            roadEdges = roadEdges.Select(a => a.SerializeRef()).ToList(),
            isGathering = isGathering,
            gatheringStartTime = gatheringStartTime,
            gatheringTarget = gatheringTarget?.id ?? 0,
            gatheringData = gatheringData.Serialize(),
            bridgePoses = bridgePoses.Select(a => a.pos.Serialize()).ToList(),
            societyAbilityHandler = societyAbilityHandler?.Serialize()
        };
    }

    /// <summary>
    /// Handlers come from Create; societies, families and all units must already exist, since
    /// references are resolved by id here. The plain counters of the bridge cells are saved with
    /// the map, so they are not raised again.
    /// </summary>
    public void Deserialize(Data data)
    {
        unitHandler.Deserialize(data.unitHandler);
        attributeHandler.Deserialize(data.attributeHandler);
        featureHandler.Deserialize(data.featureHandler);
        buffHandler.Deserialize(data.buffHandler);
        unitViewHandler.Deserialize(data.unitViewHandler);
        unitContainerHandler.Deserialize(data.unitContainerHandler);
        craftHandler.Deserialize(data.craftHandler);
        animalHandler.Deserialize(data.animalHandler);
        buildHour = data.buildHour;
        isBuildComplete = data.isBuildComplete;
        isUpgradeFromBase = data.isUpgradeFromBase;
        spriteIndex = data.spriteIndex;
        buildingArea = BuildingArea.DeserializeRef(data.buildingArea);
        societyWildOwner = SocietyControl.IdToSociety(data.societyWildOwner);
        familyWildOwner = SocietyControl.IdToFamily(data.familyWildOwner);
        employes = data.employes.Select(a => UnitControl.I.IdToUnit(a) as Human).ToList();
        ships = data.ships.Select(a => UnitControl.I.IdToUnit(a) as Ship).ToList();
        entertainmentingUnits = data.entertainmentingUnits.Select(a => UnitControl.I.IdToUnit(a)).ToList();
        roadEdges = data.roadEdges.Select(a => RoadEdge.DeserializeRef(a)).ToList();
        isGathering = data.isGathering;
        gatheringStartTime = data.gatheringStartTime;
        gatheringTarget = SocietyControl.IdToSociety(data.gatheringTarget);
        gatheringData.Deserialize(data.gatheringData);
        bridgePoses = data.bridgePoses.Select(a => Map.I.GetMapPoint(a.Deserialize())).ToList();
        UpdateSocietyAbilityEffect(true);
        societyAbilityHandler?.Deserialize(data.societyAbilityHandler);
        unitLinker.OnAfterDeserialize();
    }
    #endregion
}
