/*
 * Keeps the totals for one map grid: how many cells each biome covers, the building cap, the units
 * inside it, and the points still waiting for road work. When a cell's biome changes,
 * MapPoint.OnCellChange moves that cell's count in biomeDict by one and calls RefreshBiomeType.
 * RefreshBiomeType works out the grid's main biome flags and fires onBiomeTypeChanged only when
 * they differ from before. MapPoint's road counter setter adds entries to needBuildRoadPoint and
 * removes them. Serialize and Deserialize pass the biome counts, building cap, biome type and road
 * points through a protobuf Data object; the unit lists and currentBuildingCount are not stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// 网格数据
/// </summary>
public class MapGridData
{
    /// <summary>
    /// Base building cap, before any society modifier is applied in GetRemainBuildingCount.
    /// </summary>
    public float maxBuildingCount;

    public float currentBuildingCount;

    /// <summary>
    /// Scales the cap by the society's buildingDensity modifier and subtracts the current count.
    /// With a null society no density term is added. The result goes negative when
    /// currentBuildingCount exceeds the modified cap.
    /// </summary>
    public float GetRemainBuildingCount(Society _society)
    {
        ValueModifier valueModifier = new ValueModifier();
        if (_society != null)
        {
            valueModifier += _society.societyLinker.buildingDensity;
        }
        return valueModifier.Modify(maxBuildingCount) - currentBuildingCount;
    }

    /// <summary>
    /// Weights each biome's nutritionRange.y by its cell count, e.g. y values 3 and 5 with counts
    /// 10 and 4 give 30 + 20 = 50.
    /// </summary>
    public float Nutrition => biomeDict.Sum((a)=>a.Key.nutritionRange.y*a.Value);

    /// <summary>
    /// Receives (old, new) and is raised only when RefreshBiomeType produces a different flag set.
    /// </summary>
    public Action<BiomeFlag, BiomeFlag> onBiomeTypeChanged;
    public BiomeFlag biomeType;
    
    public void RefreshBiomeType()
    {
        BiomeFlag oldBiome = biomeType;
        biomeType = BiomeFlag.None;
        // A flag must cover at least half the grid's cells, e.g. gridSize 8 gives 64 cells and a
        // threshold of 32.
        var total = Config_Level.I.gridSize * Config_Level.I.gridSize;
        float threshold = total * 0.5f;

        // One slot for each bit of the 32-bit flag value.
        int[] biomeFlagTotals = new int[32];

        // 统计每个 BiomeFlag 的面积总和
        foreach (var kvp in biomeDict)
        {
            Config_Biome biome = kvp.Key;
            int area = kvp.Value;
            // Each set bit of a biome's flags gets that biome's full area, so a biome with two
            // flags counts toward both.
            int bits = (int)biome.biomeFlag;
            while (bits != 0)
            {
                // bits & -bits isolates the lowest set bit and log2 turns it into its index, e.g.
                // 0b1010 gives 2, so index 1; clearing that bit leaves 0b1000, which gives index
                // 3.
                int bitIndex = (int)Math.Log((bits & -bits), 2); // 找最低位
                biomeFlagTotals[bitIndex] += area;
                bits &= bits - 1; // 清除最低位的 1
            }
        }

        // 根据阈值筛选 BiomeFlag
        int validBits = 0;
        // Several flags can pass together, e.g. totals 40 and 35 against a threshold of 32 set
        // both bits; if none pass, the result is None.
        for (int i = 0; i < 32; i++)
        {
            if (biomeFlagTotals[i] >= threshold)
            {
                validBits |= (1 << i);
            }
        }

        biomeType = (BiomeFlag)validBits;

        if (biomeType != oldBiome)
        {
            onBiomeTypeChanged?.Invoke(oldBiome, biomeType);
        }
    }


    public List<UnitBase> units = new List<UnitBase>();
    public List<ResourceNode> resourceNodes = new List<ResourceNode>();
    public List<Building> buildings = new List<Building>();
    public List<Human> humans = new List<Human>();
    public List<Derivant> derivants = new List<Derivant>();
    public List<Beast> beasts = new List<Beast>();
    public List<Ship> ships = new List<Ship>();
    public List<Ritual> rituals = new List<Ritual>();
    public List<Building> neutralBuildings = new List<Building>();
    /// <summary>
    /// Maps each biome config to the number of this grid's cells that have it; OnCellChange keeps
    /// it current by adding or removing one per cell.
    /// </summary>
    public Dictionary<Config_Biome, int> biomeDict = new Dictionary<Config_Biome, int>();
    //地格中的随便一块网格没修路
    public List<MapPoint> needBuildRoadPoint = new();

    /// <summary>
    /// Returns a new list on each call, appended in a fixed type order; a combined flag merges
    /// several lists. The units and neutralBuildings lists are not reached by any flag.
    /// </summary>
    public List<UnitBase> GetUnits(UnitBasicType _basicType)
    {
        List<UnitBase> list = new List<UnitBase>();
        if (_basicType.HasFlag(UnitBasicType.ResourceNode))
        {
            list.AddRange(resourceNodes);
        }

        if (_basicType.HasFlag(UnitBasicType.Building))
        {
            list.AddRange(buildings);
        }

        if (_basicType.HasFlag(UnitBasicType.Human))
        {
            list.AddRange(humans);
        }

        if (_basicType.HasFlag(UnitBasicType.Beast))
        {
            list.AddRange(beasts);
        }

        if (_basicType.HasFlag(UnitBasicType.Derivant))
        {
            list.AddRange(derivants);
        }

        if (_basicType.HasFlag(UnitBasicType.Ship))
        {
            list.AddRange(ships);
        }

        if (_basicType.HasFlag(UnitBasicType.Ritual))
        {
            list.AddRange(rituals);
        }

        return list;
    }

    [ProtoContract]
    public class Data
    {
        public Data()
        {
            
        }
        /// <summary>
        /// Holds the biomeDict entries, keyed by each biome config's serialized string.
        /// </summary>
        [ProtoMember(1)] public List<SerializableKeyValue<string, int>> maxNutritionDict = new List<SerializableKeyValue<string, int>>();
        [ProtoMember(2)] public float maxBuildingCount;
        [ProtoMember(3)] public BiomeFlag biomeType;
        [ProtoMember(4)] public List<Vector2IntExtend.Data> needBuildRoadPoint = new List<Vector2IntExtend.Data>();
    }

    public Data Serialize()
    {
        var tmp = new Data()
        {
            maxNutritionDict= biomeDict.Select((a)=>new SerializableKeyValue<string,int>(a.Key.Serialize(),a.Value)).ToList(),
            maxBuildingCount=maxBuildingCount,
            biomeType = biomeType,
            needBuildRoadPoint = needBuildRoadPoint.Select((a)=>a.pos.Serialize()).ToList()
        };

        return tmp;
    }

    /// <summary>
    /// ToDictionary throws if two entries deserialize to the same biome. Road points are looked up
    /// through Map.I, so the map's points must exist before this runs.
    /// </summary>
    public static MapGridData Deserialize(Data data)
    {
        var tmp = new MapGridData()
        {
            biomeDict = data.maxNutritionDict.ToDictionary((a) => a.key.Deserialize<Config_Biome>(), (a) => a.value),
            maxBuildingCount = data.maxBuildingCount,
            biomeType = data.biomeType,
            needBuildRoadPoint = data.needBuildRoadPoint.Select((a)=>Map.I.GetMapPointWithoutCheck(a.Deserialize())).ToList(),
        };

        return tmp;
    }
}
