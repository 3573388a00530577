/*
 * Holds a society's state (claimed and planned map grids, buildings, population, tech, faith,
 * relationships and counters) and rebuilds it all from a saved Data object. Deserialize turns
 * stored grid positions into map grids, unit ids into units, family and society ids into objects,
 * and config keys into config entries, then calls OnAfterDeserialize once every field is restored.
 * Some collections, such as planning areas and road edges, must already hold objects, which are
 * loaded in place by index. Small helpers decide whether war with another society is allowed and
 * whether a planning area is this society's residence area, and a union-find groups buildings into
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public partial class Society : IReadable, IAbilityEffector
{
    #region 数据
    
    public SocietyLinker societyLinker = new SocietyLinker();
    
    //现实中经过规划后的区域
    public HashSet<MapGrid> occupyGrids = new HashSet<MapGrid>();  //占据的所有区域
    public HashSet<MapGrid> buildableGrids = new HashSet<MapGrid>();  //可建造区域
    public HashSet<MapGrid> planningAreaGrids = new HashSet<MapGrid>();  //已规划区域
    public HashSet<MapGrid> wildGrids = new HashSet<MapGrid>();  //野生区域
    public HashSet<MapGrid> guardGrids = new HashSet<MapGrid>();  //哨岗区域
    public List<SocietyPlanningArea> planningAreas = new List<SocietyPlanningArea>();
    public HashSet<BuildingArea> idleResidenceBuildingAreas = new HashSet<BuildingArea>();  //空闲的住宅区域
    public List<CityData> cityDatas = new List<CityData>();
    public HashSet<Vector2Int> wallPosHash = new HashSet<Vector2Int>();
    public HashSet<MapGrid> tempGrids = new HashSet<MapGrid>();  //临时区域
    
    public EventLogs eventLogs = new EventLogs();
    public HashSet<Family> families = new HashSet<Family>();
    public List<Family> tempFamilyList = new List<Family>();
    public Dictionary<Society, SocietyRelationship> relationshipDict = new Dictionary<Society, SocietyRelationship>();
    public Dictionary<Vector2Int, Building> wallBuildings = new Dictionary<Vector2Int, Building>();  //墙壁

    //Faith
    public Dictionary<Config_Faith, int> faithCountDict = new Dictionary<Config_Faith, int>();
    
    //科技
    public List<TechNode> techNodes = new List<TechNode>();
    public DynamicListTicker roadEdgeUpdateTicker = new DynamicListTicker();
    public List<RoadEdge> roadEdges = new List<RoadEdge>();

    public HashSet<Config_GodTask> alreadyIssueTasks = new HashSet<Config_GodTask>();  //已经下发的任务

    public HashSet<Config_SocietyState> societyStates = new HashSet<Config_SocietyState>();  //社会状态

    public Dictionary<Config_Building, int> planPublicBuildings = new Dictionary<Config_Building, int>();

    public Dictionary<DamageSourceType, int> deadHumanDict = new Dictionary<DamageSourceType, int>();  //死亡人口统计

    #region 人口

    public List<Human> humans = new List<Human>();
    public List<Human> adults = new List<Human>();  //成年人
    
    private Human[] m_tempHumanArray0 = new Human[50];
    private Human[] m_tempHumanArray1 = new Human[50];
    
    #endregion

    #region 信仰

    //信仰Grid转数
    public Dictionary<Config_Faith, Dictionary<MapGrid, float>> gridTurbulencetDict = new Dictionary<Config_Faith, Dictionary<MapGrid, float>>();

    #endregion

    #region 职业

    public Dictionary<Config_Occupation, List<Human>> occupationDatas = new Dictionary<Config_Occupation, List<Human>>();
    /// <summary>
    /// The capacity is read from ConfigTables.I.presetOccupations when the Society is constructed,
    /// so the config tables must be loaded before any Society is created.
    /// </summary>
    private List<SerializableKeyValue<Config_Occupation, int>> m_tempOccupationDatas = new List<SerializableKeyValue<Config_Occupation, int>>(ConfigTables.I.presetOccupations.Count);

    #endregion

    #region 哨兵

    public HashSet<UnitBase> guardUnits = new HashSet<UnitBase>();  //哨兵单位

    #endregion

    #region 建筑

    public HashSet<Building> presetBuildings = new HashSet<Building>();
    public List<Building> buildBuildings = new List<Building>();
    public List<Building> occupyBuildings = new List<Building>();
    public Dictionary<Config_Building, List<Building>> occupyBuildingDatas = new Dictionary<Config_Building, List<Building>>();
    public List<Building> needBuildBuildings = new List<Building>();
    /// <summary>
    /// Pre-sized to 64 entries; each entry pairs a building with its occupation seats and a float
    /// build order.
    /// </summary>
    private List<(Building building, List<OccupationSeat> seats, float buildOrder)> m_buildingOccupationDatas = new List<(Building building, List<OccupationSeat> seats, float buildOrder)>(64);

    #endregion
    
    #region 辅助数据

    public Dictionary<Config_Occupation, int> maxOccupationDict = new Dictionary<Config_Occupation, int>();
    public Dictionary<Config_Building, int> maxBuildingDict = new Dictionary<Config_Building, int>();
    public List<Config_Building> uiBuildings = new List<Config_Building>();
    public List<Config_Occupation> uiOccupations = new List<Config_Occupation>()
    {
      
    };

    #endregion
    
    #endregion

    #region 数据加载

    /// <summary>
    /// The order of steps matters: techNodes must be rebuilt before curResearchTechNode indexes
    /// into it, and OnAfterDeserialize runs only at the end. Lists and sets are replaced with new
    /// instances, while planningAreas and roadEdges keep their existing elements and load into
    /// them.
    /// </summary>
    public void Deserialize(Data data)
    {
      // Each stored position is decoded to a Vector2Int and looked up without a bounds check;
      // ToHashSet merges duplicate positions into one grid.
      occupyGrids = data.occupyGrids.Select(a => Map.I.GetMapGridWithGridPosWithoutCheck(Vector2IntExtend.Deserialize(a))).ToHashSet();
      buildableGrids = data.buildableGrids.Select(a => Map.I.GetMapGridWithGridPosWithoutCheck(Vector2IntExtend.Deserialize(a))).ToHashSet();
      planningAreaGrids = data.planningAreaGrids.Select(a => Map.I.GetMapGridWithGridPosWithoutCheck(Vector2IntExtend.Deserialize(a))).ToHashSet();
      wildGrids = data.wildGrids.Select(a => Map.I.GetMapGridWithGridPosWithoutCheck(Vector2IntExtend.Deserialize(a))).ToHashSet();
      guardGrids = data.guardGrids.Select(a => Map.I.GetMapGridWithGridPosWithoutCheck(Vector2IntExtend.Deserialize(a))).ToHashSet();

      // Only the first min(planningAreas.Count, data.planningAreas.Count) areas are loaded, so for
      // 5 existing areas and 3 saved ones, areas 3 and 4 keep their current state.
      for (int i = 0; i < planningAreas.Count && i < data.planningAreas.Count; i++)
      {
        planningAreas[i].Deserialize(data.planningAreas[i]);
      }
      idleResidenceBuildingAreas = data.idleResidenceBuildingAreas.Select(a => BuildingArea.DeserializeRef(a)).ToHashSet();
      cityDatas = data.cityDatas.Select(a =>
      {
        var cityData = new CityData();
        cityData.Deserialize(a);
        return cityData;
      }).ToList();

      techNodes = data.techNodes.Select(a =>
      {
        TechNode techNode = new TechNode(this);
        techNode.Deserialize(a);
        return techNode;
      }).ToList();
      
      // A stored index of -1 means no tech is being researched; otherwise it indexes the
      // just-rebuilt list, so 2 selects techNodes[2].
      curResearchTechNode = data.curResearchTechNode != -1 ? techNodes[data.curResearchTechNode] : null;
      // Called only after the new techNodes list and current research node are in place.
      SetTechNodeInOut();
      isCanSelectTechNode = data.isCanSelectTechNode;
      selectTechNodeTicker = data.selectTechNodeTicker;
      refreshTechNodeTicker = data.refreshTechNodeTicker;
      curSelectTechNodeIndex = data.curSelectTechNodeIndex;
      isFirstSelectTechNode = data.isFirstSelectTechNode;
      curSelectTechNodeInterval = data.curSelectTechNodeInterval;

      tempGrids = data.tempGrids.Select(a => Map.I.GetMapGridWithGridPosWithoutCheck(Vector2IntExtend.Deserialize(a))).ToHashSet();
      // A missing centerGrid in the save stays null rather than being looked up.
      centerGrid = data.centerGrid == null ? null : Map.I.GetMapGridWithGridPosWithoutCheck(Vector2IntExtend.Deserialize(data.centerGrid));
      age = data.age;
      eventLogs.Deserialize(data.eventLogs);
      cityStateName = ConfigExtend.Deserialize<Config_CityStateName>(data.cityStateName);
      buildTicker = data.buildTicker;
      // The 'as' cast gives null for an id whose unit is not a Building, so such entries become a
      // single null in the set.
      presetBuildings = data.presetBuildings.Select(a => UnitControl.I.IdToUnit(a) as Building).ToHashSet();
      families = data.families.Select(a => SocietyControl.IdToFamily(a)).ToHashSet();
      // ToDictionary throws if two saved ids resolve to the same Society; the relationship values
      // are taken unchanged.
      relationshipDict = data.relationshipDict.ToDictionary(a => SocietyControl.IdToSociety(a.key), a => a.value);
      wallBuildings = data.wallBuildings.ToDictionary(a => Vector2IntExtend.Deserialize(a.key), a => UnitControl.I.IdToUnit(a.value) as Building);
      faithCountDict = data.faithCountDict.ToDictionary(a => ConfigExtend.Deserialize<Config_Faith>(a.key), a => a.value);
      currentFaith = ConfigExtend.Deserialize<Config_Faith>(data.currentFaith);
      priceUpdateTicker = data.priceUpdateTicker;
      lastTaskHourTime = data.lastTaskHourTime;
      isCanIssueTask = data.isCanIssueTask;
      issueTaskRefreshTimes = data.issueTaskRefreshTimes;
      // The null-conditional means a save without this set leaves alreadyIssueTasks null instead
      // of empty.
      alreadyIssueTasks = data.alreadyIssueTasks?.Select(a => ConfigExtend.Deserialize<Config_GodTask>(a)).ToHashSet();
      beastAttackCount = data.beastAttackCount;
      societyStates = data.societyStates.Select(a=>ConfigExtend.Deserialize<Config_SocietyState>(a)).ToHashSet();
      planPublicBuildings = data.planPublicBuildings.ToDictionary(a => ConfigExtend.Deserialize<Config_Building>(a.key), a => a.value);
      deadHumanDict = data.deadHumanDict.ToDictionary(a => a.key, a => a.value);
      // Outer keys are faith configs; inner grid keys use GetMapGridWithGridPos, not the
      // WithoutCheck lookup used for the grid sets above.
      gridTurbulencetDict = data.gridTurbulencetDict.ToDictionary(a => ConfigExtend.Deserialize<Config_Faith>(a.key), a => a.value.Value.ToDictionary(b => Map.I.GetMapGridWithGridPos(Vector2IntExtend.Deserialize(b.key)), c => c.value));
      societyStyle = ConfigExtend.Deserialize<Config_SocietyStyle>(data.societyStyle);
      resourceMarkets = data.resourceMarkets.Select(a =>
      {
        var market = new ResourceMarketData();
        market.Deserialize(a);
        return market;
      }).ToArray();

      roadEdgeCreateTicker = data.roadEdgeCreateTicker;
      // The ticker object is replaced with the saved one, not copied into the existing instance.
      roadEdgeUpdateTicker = data.roadEdgeUpdateTicker;
      // Iterates over the saved count, so roadEdges must already hold at least that many edges,
      // each overwritten in place at the same index.
      for (int i = 0; i < data.roadEdges.Count; i++)
      {
        var d = data.roadEdges[i];
        roadEdges[i].Deserialize(d);
      }

      isAlive = data.isAlive;
      isSettleDown = data.isSettleDown;
      cantSettleDown = data.cantSettleDown;
      isWar = data.isWar;
      isHighlight = data.isHighlight;
      isSelected = data.isSelected;
      humans = data.humans.Select(a => UnitControl.I.IdToUnit(a) as Human).ToList();
      adults = data.adults.Select(a => UnitControl.I.IdToUnit(a) as Human).ToList();
      // A null saved human list for an occupation becomes an empty list, so every loaded key maps
      // to a usable list.
      occupationDatas = data.occupationDatas.ToDictionary(a => ConfigExtend.Deserialize<Config_Occupation>(a.value1),
        a => a.value2?.Select(b => UnitControl.I.IdToUnit(b) as Human).ToList() ?? new List<Human>());
      guardUnits = data.guardUnits.Select(a => UnitControl.I.IdToUnit(a)).ToHashSet();
      buildBuildings = data.buildBuildings.Select(a => UnitControl.I.IdToUnit(a) as Building).ToList();
      occupyBuildings = data.occupyBuildings.Select(a => UnitControl.I.IdToUnit(a) as Building).ToList();
      // As with occupations, a null saved building list becomes an empty list.
      occupyBuildingDatas = data.occupyBuildingDatas.ToDictionary(a => ConfigExtend.Deserialize<Config_Building>(a.value1),
        a => a.value2?.Select(b => UnitControl.I.IdToUnit(b) as Building).ToList() ?? new List<Building>());
      needBuildBuildings = data.needBuildBuildings.Select(a => UnitControl.I.IdToUnit(a) as Building).ToList();
      buildQueueBuildCountWall = data.buildQueueBuildCountWall;
      buildQueueBuildCountResidence = data.buildQueueBuildCountResidence;
      buildQueueBuildCountPublic = data.buildQueueBuildCountPublic;
      buildQueueNeedCountWall = data.buildQueueNeedCountWall;
      buildQueueNeedCountResidence = data.buildQueueNeedCountResidence;
      buildQueueNeedCountPublic = data.buildQueueNeedCountPublic;
      techValue = data.techValue;
      lifeTimePerHuman = data.lifeTimePerHuman;
      totalBattlePower = data.totalBattlePower;
      battlePowerPerHuman = data.battlePowerPerHuman;
      totalWealth = data.totalWealth;
      wealthPerHuman = data.wealthPerHuman;
      totalFood = data.totalFood;
      foodPerHuman = data.foodPerHuman;
      priceIndex = data.priceIndex;
      middleWealth = data.middleWealth;
      maxBuildingDict = data.maxBuildingDict.ToDictionary(a => ConfigExtend.Deserialize<Config_Building>(a.value1),
        a => a.value2);
      maxOccupationDict = data.maxOccupationDict.ToDictionary(a => ConfigExtend.Deserialize<Config_Occupation>(a.value1),
        a => a.value2);
      uiOccupations = data.uiOccupations.Select(a => ConfigExtend.Deserialize<Config_Occupation>(a)).ToList();
      uiBuildings = data.uiBuildings.Select(a => ConfigExtend.Deserialize<Config_Building>(a)).ToList();
      // Runs last so it sees every field restored above.
      OnAfterDeserialize();
    }

    #endregion

    /// <summary>
    /// War needs a different society, and both the intimacy config and the mood config toward it
    /// must carry the War flag; if either lacks it, the result is false.
    /// </summary>
    private bool CanWarWith(Society other)
    {
      return other != this && GetIntimacyConfigToSociety(other).societySocialBehaviorSpecialFunc.HasFlag(SocietySocialBehaviorSpecialFunc.War) && GetMoodConfigToSociety(other).societySocialBehaviorSpecialFunc.HasFlag(SocietySocialBehaviorSpecialFunc.War);
    }

    /// <summary>
    /// True only for a non-null area owned by this society whose config flags include Residence.
    /// </summary>
    private bool IsOwnResidenceArea(SocietyPlanningArea area)
    {
      return area != null && area.society == this && area.config.specialFlag.HasFlag(Config_SocietyPlanningArea.SpecialFlag.Residence);
    }

    /// <summary>
    /// Same test as IsOwnResidenceArea: non-null, owned by this society, and flagged Residence.
    /// </summary>
    private bool IsOwnResidenceAreaForBuild(SocietyPlanningArea area)
    {
      return area != null && area.society == this && area.config.specialFlag.HasFlag(Config_SocietyPlanningArea.SpecialFlag.Residence);
    }

    /// <summary>
    /// Disjoint-set over buildings using union by rank and path compression, so buildings that have
    /// been linked end up sharing one root.
    /// </summary>
    public class UnionFind
    {
      public Dictionary<Building, Building> parent = new Dictionary<Building, Building>();
      public Dictionary<Building, int> rank = new Dictionary<Building, int>();

      /// <summary>
      /// Every building starts as its own root with rank 0; Find and Union work only on buildings
      /// given here, and any other building throws KeyNotFoundException on dictionary lookup.
      /// </summary>
      public UnionFind(List<Building> _buildings)
      {
        foreach (var _b in _buildings)
        {
          parent[_b] = _b;
          rank[_b] = 0;
        }
      }

      /// <summary>
      /// Recursively finds the root and rewrites each visited entry to point straight at it, so a
      /// chain C→B→A becomes C→A and B→A after one call.
      /// </summary>
      public Building Find(Building _x)
      {
        var p = parent[_x];
        if (p != _x)
        {
          parent[_x] = Find(p);
        }
        return parent[_x];
      }

      /// <summary>
      /// Links the root of the lower-ranked tree under the higher one, so tree height only grows
      /// when ranks tie. Example: Union(A, B) with both ranks 0 puts B under A and raises A to rank
      /// 1; a later Union(C, A) with C at rank 0 puts C under A and leaves A at rank 1.
      /// </summary>
      public void Union(Building _a, Building _b)
      {
        Building rootA = Find(_a);
        Building rootB = Find(_b);

        // Already in the same set, so nothing changes and the ranks stay as they are.
        if (rootA == rootB) return;

        if (rank[rootA] < rank[rootB])
        {
          parent[rootA] = rootB;
        }
        else if (rank[rootA] > rank[rootB])
        {
          parent[rootB] = rootA;
        }
        else
        {
          parent[rootB] = rootA;
          rank[rootA]++;
        }
      }

    }
}
