/*
 * One coarse map block covering gridSize by gridSize points, with per-world grid data, an owning
 * society and a planning area. Init or Deserialize must run first, because both build the world
 * list and set mainGridData, which CheckGrid reads. CheckGrid builds flags from the block's state
 * and tests them against a GridChecker, then checks biome, faith, center cell and unit counts.
 * Serialize stores the society by id and the planning area by list index, and Deserialize resolves
 * them the same way.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class MapGrid
{
    /// <summary>
    /// Save form in which world keys become strings, and the society and planning area become an id
    /// and a list index.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public Vector2IntExtend.Data gridPos;

        [ProtoMember(2)]
        public List<SerializableKeyValue<string, MapGridData.Data>> worldDataDict = new List<SerializableKeyValue<string, MapGridData.Data>>();

        /// <summary>
        /// Serialize writes 0 when the block has no society.
        /// </summary>
        [ProtoMember(5)]
        public int society;

        /// <summary>
        /// Index into the society's planningAreas, written as -1 when there is no society;
        /// Deserialize skips the lookup for -1.
        /// </summary>
        [ProtoMember(6)]
        public int societyPlanningArea;
    }

    //存储数据相关
    public Vector2Int gridPos;

    /// <summary>
    /// One entry per configured world, in ConfigTables order, searched linearly by GetWorldData.
    /// </summary>
    public List<SerializableKeyValue<Config_World, MapGridData>> worldDataDict;

    /// <summary>
    /// 当前栅格中的栅格数据(主世界)
    /// </summary>
    public MapGridData mainGridData;

    //临时运算用数据
    //所属势力
    public Society society;

    public SocietyPlanningArea societyPlanningArea;

    public HashSet<MapGrid> near2Grids = new HashSet<MapGrid>();
    public HashSet<MapGrid> near3Grids = new HashSet<MapGrid>();

    /// <summary>
    /// Land group of the block's center point, read from the multi-land path map.
    /// </summary>
    public MultiLandPath.LandGroup CenterLandGroup => Map.I.multiLandPath.LandGroupMap[CenterPointPos.x, CenterPointPos.y];

    /// <summary>
    /// 这个区块是否处于内陆,这里不要改成精确计算，因为这是耗时的计算
    /// </summary>
    public bool IsInland        //Travel相关
    {
        get
        {
            MultiLandPath.LandGroup cengl = CenterLandGroup;
            int size = Config_Level.I.gridSize;
            // A block counts as land when its land group holds at least 80% of its points; for
            // example, gridSize 10 needs 80 of 100.
            float needPointCount = size * size * 0.8f;
            Vector2Int pivot = PivotPointPos;
            bool CheckOffsetGrid(Vector2Int _offset)
            {
                // Looks up the block at the pivot shifted by whole grid steps inside the center's
                // land group; a missing entry or too few points fails.
                if (cengl.grids.GetValueOrDefault(pivot + _offset * size) is not { points: { Count: var c } } || c < needPointCount) return false;
                return true;
            }
            // The block itself and all eight neighbours must pass, so any single short block makes
            // it not inland.
            if (!CheckOffsetGrid(Vector2Int.zero)) return false;
            foreach (var pair in Map.EIGHT_DIRS)
            {
                if (!CheckOffsetGrid(pair)) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// For example, gridPos (1,0) with gridSize 10 gives (1.5,0.5)*10 minus 0.5, which is (14.5,
    /// 4.5).
    /// </summary>
    public Vector2 CenterPointViewPos => (gridPos + new Vector2(0.5f, 0.5f)) * Config_Level.I.gridSize - new Vector2(0.5f, 0.5f);

    /// <summary>
    /// 实体块左下角索引
    /// </summary>
    public Vector2Int PivotPointPos => gridPos * Config_Level.I.gridSize;

    /// <summary>
    /// 实体块中心索引
    /// </summary>
    public Vector2Int CenterPointPos => gridPos * Config_Level.I.gridSize + Vector2Int.one * Config_Level.I.gridSize / 2;

    /// <summary>
    /// Random point inside this block, offset from the pivot by the level's random source.
    /// </summary>
    public Vector2Int GetRandomPointPos() => PivotPointPos + Level.I.levelRandom.Range(Vector2Int.zero, Vector2Int.one * Config_Level.I.gridSize);

    /// <summary>
    /// Returns null when no entry has that world key.
    /// </summary>
    public MapGridData GetWorldData(Config_World _world)
    {
        for (int i = 0; i < worldDataDict.Count; i++)
        {
            var pair = worldDataDict[i];
            if (pair.key == _world)
            {
                return pair.value;
            }
        }
        return null;
    }

    public void Init()
    {
        // Creates a fresh MapGridData for every configured world and replaces the list, so
        // mainGridData must be reset to an entry of the new list.
        worldDataDict = ConfigTables.I.worlds.Select(a => new SerializableKeyValue<Config_World, MapGridData>(a, new())).ToList();
        mainGridData = GetWorldData(Config_Level.I.mainWorld);
    }

    public void CycleUpdate()
    {
        //如果批准文明规划区存在，则执行批准相关功能
        societyPlanningArea?.CycleUpdate();
    }

    public bool CheckGrid(GridChecker _checker)
    {
        // A None biome flag accepts any biome; otherwise the main world's biome must include that
        // flag.
        if (_checker.biomeFlag != BiomeFlag.None && !mainGridData.biomeType.HasFlag(_checker.biomeFlag)) return false;
        GridFlag gridFlag = GridFlag.None;

        if (society != null)
        {
            gridFlag |= GridFlag.IsSociety;
            if (society.IsOlympion) gridFlag |= GridFlag.IsOlympionSociety;
            if (society.IsPaganism) gridFlag |= GridFlag.IsPaganSociety;
            if (!society.IsEmptyFaith) gridFlag |= GridFlag.HaveFaithSociety; //这里指 当前时期有者宗教信仰的
        }
        else gridFlag |= GridFlag.IsNotSociety;

        // Only the block at the middle index of the grid array gets MostCenter; for example, a 9
        // by 9 array marks (4,4).
        if (gridPos == new Vector2Int(Map.I.grids.GetLength(0) / 2, Map.I.grids.GetLength(1) / 2)) gridFlag |= GridFlag.MostCenter;

        if (societyPlanningArea != null) gridFlag |= GridFlag.IsSocietyPlanningArea;
        else gridFlag |= GridFlag.IsNotSocietyPlanningArea;

        // Every flag the checker asks for must be set, and extra flags on the block are ignored.
        if ((gridFlag & _checker.gridFlag) != _checker.gridFlag) return false;

        if (_checker.faithRequest != null)
        {
            //没有信仰或者信仰不符合
            if (society == null || society.currentFaith != _checker.faithRequest) return false;
        }

        // A block with no society passes the excluded-faith test.
        if (_checker.notFaithRequest != null && society != null && society.currentFaith == _checker.notFaithRequest) return false;

        // The map point at the block's center must satisfy the checker's center cell selector.
        if (!Map.I.GetMapPointWithoutCheck(CenterPointPos).SelectCell(_checker.centerCellSelector)) return false;

        foreach (SerializableData<UnitChecker, CompareType, int> data in _checker.unitRequests)
        {
            // Only requests whose selector includes Human are tested; each compares the count of
            // matching main-world units with the required value by the given comparison.
            if (data.value1.unitSelector.basicType.HasFlag(UnitBasicType.Human) && !(mainGridData.units.Where(a => a.unitLinker.CheckUnit(data.value1)).Count().CompareTo(data.value2, data.value3))) return false;
        }

        return true;
    }

    public Data Serialize()
    {
        // The planning area only round-trips if the society's planningAreas list is restored in
        // the same order.
        return new()
        {
            gridPos = gridPos.Serialize(),
            worldDataDict = worldDataDict.Select(a => new SerializableKeyValue<string, MapGridData.Data>(a.key.Serialize(), a.value.Serialize())).ToList(),

            society = society?.id ?? 0,
            societyPlanningArea = society?.planningAreas.IndexOf(societyPlanningArea) ?? -1
        };
    }

    public void Deserialize(Data data)
    {
        gridPos = data.gridPos.Deserialize();
        worldDataDict = data.worldDataDict.Select(a => new SerializableKeyValue<Config_World, MapGridData>(a.key.Deserialize<Config_World>(), MapGridData.Deserialize(a.value))).ToList();

        // The society has to resolve here, because a non-negative planning index is read from its
        // list.
        society = SocietyControl.IdToSociety(data.society);
        if (data.societyPlanningArea != -1)
        {
            societyPlanningArea = society.planningAreas[data.societyPlanningArea];
        }

        // Re-point mainGridData at the new list, because its entries are freshly deserialized
        // objects.
        mainGridData = GetWorldData(Config_Level.I.mainWorld);
    }
}
