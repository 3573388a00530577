/*
 * Represents one map cell. It pairs the cell's persistent MapPointData with a MapPointWorldData
 * that is created on first use and holds occupancy, counters and modifiers. Terrain edits such as
 * BuildRoad, BuildPlain and neighbour mixing change data and then call OnCellChange. OnCellChange
 * recomputes the biome, redraws tiles for the cell and its four neighbours, updates the owning
 * grid's biome counts, refreshes the hard-block flag and the path cost cache, and derives the
 * reinforcement and spawn block values again. The road and plain counters register the cell in
 * work lists when they rise from zero and unregister it when they fall back to zero.
 */
using System;
using DG.Tweening;
using ProtoBuf;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;

/// <summary>
/// Runtime per-cell state that MapPoint creates only when something writes to it.
/// </summary>
public class MapPointWorldData
{
    /// <summary>
    /// The single unit occupying the cell; MapPoint's Building, ResourceNode and Ritual properties
    /// are casts of this value.
    /// </summary>
    public UnitBase stableUnit;
    public byte movableUnitCount;
    public OccupyType occupyType;
    /// <summary>
    /// Added to 1 in BiomeReinforcetValue, which divides incoming altitude, temperature and
    /// fertility edits.
    /// </summary>
    public float biomeReinforcetValueMultiply;
    public byte spawnBlockLevel;
    public byte roadCounter;
    public byte plainCounter;
    public bool isHardUnitBlockActive;
    //存档时也记录了这个字段，为了方便直接返回
    public float lastCellChangeTime = float.MinValue;

    /// <summary>
    /// Only kills the occupying unit, with a Rule damage source; the other fields keep their
    /// values.
    /// </summary>
    public void Clear()
    {
        if (stableUnit!=null)
        {
            stableUnit.unitLinker.TryDead(DamageSourceType.Rule,false);
        }
    }
}
public class MapPoint
{
    public Vector2Int pos;
    public MapPointData data;
    public Config_Biome biome;
    private MapPointWorldData m_mainWorldData;
    /// <summary>
    /// Created on first access. Getters that read m_mainWorldData directly avoid allocating it for
    /// untouched cells, and the setters go through this property.
    /// </summary>
    public MapPointWorldData MainWorldData =>m_mainWorldData ??=new MapPointWorldData();

    public ResourceNode ResourceNode=>m_mainWorldData?.stableUnit as ResourceNode;
    public Building Building=>m_mainWorldData?.stableUnit as Building;
    public Ritual Ritual=>m_mainWorldData?.stableUnit as Ritual;
    public float BuildingCount => biome.buildingCount;
    /// <summary>
    /// Building cells cost five times the biome's move cost, e.g. a biome cost of 2 becomes 10.
    /// </summary>
    public int MoveCost
    {
        get
        {
            int tmp = biome.moveCost;
            if (IsBuilding)
            {
                tmp *= 5;
            }

            return tmp;
        }
    }

    public byte RoadCounter
    {
        get
        {
            return MainWorldData?.roadCounter??0;
        }
        set
        {
            
            // The old value is read before writing because the list updates below depend on
            // whether the counter crossed zero. This means repeated positive writes never add the
            // cell twice.
            var oldCounterValue=RoadCounter;
            MainWorldData.roadCounter =value;
            Map.I.MarkMapPointModified(this);

            // When the counter falls to zero while a road value remains, the cell is activated
            // again so CycleUpdate_Active can wear the road down.
            if (value <= 0&&data.roadValue>0)
            {
                Map.I.ActiveMapPoint(this);
            }
            if (oldCounterValue <= 0 && value > 0&&data.NeedBuildRoad)
            {
                Map.I.GetMapGridWithPosWithoutCheck(pos).mainGridData.needBuildRoadPoint.Add(this);
            }
            else if (oldCounterValue > 0 && value <= 0 && data.NeedBuildRoad)
            {
                Map.I.GetMapGridWithPosWithoutCheck(pos).mainGridData.needBuildRoadPoint.Remove(this);
            }
        }
    }
    public byte PlainCounter
    {
        get
        {
            return MainWorldData?.plainCounter??0;
        }
        set
        {
            var oldCounterValue = PlainCounter;
            MainWorldData.plainCounter = value;
            Map.I.MarkMapPointModified(this);
            
            
            // Registration in the map-wide plain list happens only when the counter crosses zero
            // and the cell still needs plain work.
            if (oldCounterValue <= 0 && value > 0&&data.NeedBuildPlain)
            {
                Map.I.needBuildPlainPoints.Add(this);
            }
            else if (oldCounterValue > 0 && value <= 0 && data.NeedBuildPlain)
            {
                Map.I.needBuildPlainPoints.Remove(this);

            }
        }
    }
    /// <summary>
    /// A cell counts as needing work only when its data calls for it and at least one counter is
    /// demanding it.
    /// </summary>
    public bool NeedBuildRoad => data.NeedBuildRoad&&RoadCounter >0;
    public bool NeedBuildPlain => data.NeedBuildPlain&&PlainCounter > 0;

    /// <summary>
    /// Must run before any member that reads biome.
    /// </summary>
    public void Init()
    {
        biome = data.GetBiome();

    }

    public OccupyType OccupyType => m_mainWorldData?.occupyType??OccupyType.None;
    public bool IsResourceNode => ResourceNode!=null;
    public bool IsBuildingInside=>OccupyType is OccupyType.Building_Inside_Obstacle or OccupyType.Building_Inside_Transparent;
    public bool IsBuildingOutside=>OccupyType is OccupyType.Building_Outside_Side or OccupyType.Building_Outside_Bottom or OccupyType.Building_Outside_Top;
    public bool IsBuilding=>Building!=null;
    public bool IsRitualInside=>OccupyType is OccupyType.Ritual_Inside_Obstacle or OccupyType.Ritual_Inside_Transparent;
    public bool IsRitualOutside=>OccupyType is OccupyType.Ritual_Outside;
    public bool IsRitual=>Ritual!=null;

    /// <summary>
    /// Only the Land and Water_Hard graphs can block; any other graph reports the cell as open.
    /// </summary>
    public bool IsBlock(AstarGraphName _mask)
    {
        if (_mask == AstarGraphName.Land)
        {
            return IsMoveHardBlock(TilemapLayer.Ground);
        }
        else if (_mask == AstarGraphName.Water_Hard)
        {
            return IsMoveHardBlock(TilemapLayer.Water);
        }

        return false;
    }

    public bool IsHardUnitBlockActive
    {
        get => MainWorldData?.isHardUnitBlockActive??false;
        set => MainWorldData.isHardUnitBlockActive = value;
    }

    public bool IsMoveHardBlock(TilemapLayer _layer)
    {
        // A cell is blocked when its biome lies on a different layer, e.g. a water cell checked
        // for Ground, or when a unit's hard block is active.
        return biome.tilemapLayer!=_layer || IsHardUnitBlockActive;
    }

    /// <summary>
    /// On ground, two movers always block. A single mover blocks unless the checker's pivot is this
    /// cell, and a resource node always blocks. Reading MainWorldData here creates the world data
    /// if it does not exist yet.
    /// </summary>
    public bool IsMoveSoftBlock(TilemapLayer _layer,UnitBase _checker)
    {
        //每个unit都只能穿过一个它不是pivot的unit，穿过就不能再穿过；上面这句话会导致最在门口的单位，在门口目标位置被占领而绕过自己身后的单位，所以特判它的位置为优先
        if (IsMoveHardBlock(_layer))
        {
            return true;
        }
        if (_layer == TilemapLayer.Ground)
        {
            if (MainWorldData.movableUnitCount >= 2 || (MainWorldData.movableUnitCount == 1 && (_checker==null || _checker.PivotPos!=pos)))
            {
                return true;
            }

            if (ResourceNode != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True for any occupancy type, not only resource nodes.
    /// </summary>
    public bool IsResouceNodeBlock=>OccupyType!=OccupyType.None;

    /// <summary>
    /// Every flag set on the selector must pass, and the first failing check returns false.
    /// </summary>
    public bool SelectCell(CellSelector _selector)
    {
        if (_selector.flagType.HasFlag(CellFlagType.GroundMoveable))
        {
            if (IsMoveHardBlock(TilemapLayer.Ground))
            {
                return false;
            }
        }
        if (_selector.flagType.HasFlag(CellFlagType.GroundMoveBlock))
        {

            if (!IsMoveHardBlock(TilemapLayer.Ground))
            {
                return false;
            }
        }

        if (_selector.flagType.HasFlag(CellFlagType.IsHot))
        {
            // Hot requires a temperature of at least 96 (0.8 × 120); cold below requires at most
            // 48 (0.4 × 120).
            if (data.temperature < 0.8f * 120)
            {
                return false;
            }
        }
        if (_selector.flagType.HasFlag(CellFlagType.IsCold))
        {
            if (data.temperature > 0.4f * 120)
            {
                return false;
            }
        }
        if (_selector.building!=null )
        {
            // The selected cell is treated as the building's center and converted to its pivot
            // before the placement check.
            if (!Map.I.CanWildBuild(_selector.building.CenterToPivot(pos), _selector.building,_selector.society,default))
            {
                return false;
            }
        }

        if (_selector.ritual!=null)
        {
            if (!Map.I.CanWildBuildRitual(_selector.ritual.CenterToPivot(pos),  _selector.ritual))
            {
                return false;
            }
        }

        return true;
    }

    public bool CanBeRoad()
    {
        // Ground cells qualify unless a building obstacle, building side or top edge, or ritual
        // obstacle is on them. Transparent interiors and the bottom building edge still allow a
        // road.
        return biome.tilemapLayer==TilemapLayer.Ground && OccupyType is not (OccupyType.Building_Inside_Obstacle or OccupyType.Building_Outside_Side or OccupyType.Building_Outside_Top or OccupyType.Ritual_Inside_Obstacle);
    }

    public void BuildRoad(float _speed)
    {
        // The speed is scaled by 144 (10 × 24 × 0.6), e.g. _speed 1 adds 144 to roadValue.
        float speed = _speed * 10 * 24 * 0.6f;
        data.SetRoadValue(data.roadValue+speed);
        // Once the road no longer needs work, the cell leaves its grid's road list.
        if (!data.NeedBuildRoad)
        {
            Map.I.GetMapGridWithPosWithoutCheck(pos).mainGridData.needBuildRoadPoint.Remove(this);
        }

        OnCellChange();
    }
    public void BuildPlain(float _speed = 1f)
    {   
        float speed = _speed*10*24*0.6f;
        // MoveTowards moves altitude toward 72 by at most 144 × _speed without overshooting, e.g.
        // from 60 it stops at 72.
        data.SetAltitude(Mathf.MoveTowards(data.altitude,72,speed));
        if (!data.NeedBuildPlain)
        {
            Map.I.needBuildPlainPoints.Remove(this);
        }

        OnCellChange();
    }

    public float LastCellChangeTime
    {
        // float.MinValue means the cell has never changed.
        get =>m_mainWorldData?.lastCellChangeTime??float.MinValue;
        set => MainWorldData.lastCellChangeTime=value;
    }

    public void OnCellChange(bool _isDeserialize=false)
    {
        
        var oldBiome = biome;
        biome = data.GetBiome();

        // Redrawing and grid updates happen only when the biome reference actually changes.
        if (biome != oldBiome)
        {
            Map map=Map.I;
            map.mapGenerator.RefreshTile(pos, (a)=>map.GetMapPoint(a)?.data);
            Map.FOUR_DIRS.ForEach((a) =>
            {
                Vector2Int tmpPos = pos + a;
                map.mapGenerator.RefreshTile(tmpPos, (a)=>map.GetMapPoint(a)?.data);
            });
            // Picks the far-renderer chunk by integer division, e.g. a chunk size of 16 and pos
            // (35,7) give (2,0). Neighbours can fall in other chunks, so each neighbour's chunk is
            // applied as well.
            Vector2Int farRendererCoord = new Vector2Int(pos.x / map.mapGenerator.childFarRendererSize,
                pos.y / map.mapGenerator.childFarRendererSize);
            map.mapGenerator.farRenderers[farRendererCoord].Item1.Apply();
            Map.FOUR_DIRS.ForEach((a) =>
            {
                Vector2Int tmpPos = pos + a;
                Vector2Int tmpFarRendererCoord = new Vector2Int(tmpPos.x / map.mapGenerator.childFarRendererSize,
                    tmpPos.y / map.mapGenerator.childFarRendererSize);
                map.mapGenerator.farRenderers[tmpFarRendererCoord].Item1.Apply();
            });


            Vector3Int localpos = (Vector3Int) pos;
            // The cell is cleared from the old biome's detail tilemaps before it is drawn on the
            // new biome's tilemaps.
            if (oldBiome != null)
            {
                map.mapGenerator.detailTilemaps[oldBiome.index].SetTile(localpos, null);
                Map.I.mapGenerator.detailBorderTilemaps[oldBiome.index].SetTile(localpos,null);
            }

            if (biome != null)
            {
                map.mapGenerator.detailTilemaps[biome.index].SetTile(localpos, biome.detailTile);
                map.mapGenerator.detailBorderTilemaps[biome.index].SetTile(localpos,biome.detailBorderTile);
            }

            
            // During loading the grid's biome counts are skipped because MapGridData.Deserialize
            // restores biomeDict directly. The change time, activation and modified marking are
            // skipped too.
            if (!_isDeserialize)
            {
                MapGrid mapGrid = Map.I.GetMapGridWithPosWithoutCheck(pos);
                if (oldBiome != null)
                {
                    mapGrid.mainGridData.biomeDict.Modify(oldBiome, -1);
                }

                if (biome != null)
                {
                    mapGrid.mainGridData.biomeDict.Modify(biome, 1);
                }

                mapGrid.mainGridData.RefreshBiomeType();
                // A building is reactivated only while it has no buildingArea.
                if (Building != null && Building.buildingArea == null)
                {
                    UnitControl.I.ActiveBuilding(Building);
                }
                if (ResourceNode!=null)
                {
                    UnitControl.I.ActiveResourceNode(ResourceNode);
                }

                LastCellChangeTime = Level.I.hourTime;
                Map.I.ActiveMapPoint(this);
                Map.I.MarkMapPointModified(this);
                if (mapGrid.societyPlanningArea!=null)
                {
                    mapGrid.societyPlanningArea.UpdateBuildable(pos);
                }
            }
        }
        var oldIsHardUnitBlockActive=IsHardUnitBlockActive;
        //这样就可以避免冗余的寻路缓存
        var nowIsHardUnitBlockActive = OccupyType==OccupyType.Building_Inside_Obstacle&&Building.IsBuildCompleteOrUpgradeFromBase || OccupyType==OccupyType.ResourceNode_Inside_Obstacle ||  OccupyType==OccupyType.Ritual_Inside_Obstacle;
        if (oldIsHardUnitBlockActive != nowIsHardUnitBlockActive)
        {
            IsHardUnitBlockActive = nowIsHardUnitBlockActive;
        }
        
        
        //下面涉及到寻路的封死相关的操作，所以指针不相等时一定要操作
        if(biome != oldBiome || oldIsHardUnitBlockActive!=nowIsHardUnitBlockActive)
        {
            if (!_isDeserialize)
            {
                Map.I.CacheCellCost(pos);
            }
        }

        RefreshBiomeReinforcetValueModifier();
        RefreshSpawnBlockLevel();
    }

    public void CycleUpdate_Active()
    {
        bool needUpdate = false;
        
        // A cell with a positive road or plain counter is frozen: it neither mixes nor loses road
        // value.
        bool active = RoadCounter>0 || PlainCounter>0;
        // Mixing is allowed only within mixMapPointDuration hours after the last cell change.
        bool mixDataOperable = LastCellChangeTime + Config_Level.I.mixMapPointDuration > Level.I.hourTime && !active;
        bool roadOperable = data.roadValue>0 && !active;
        if (mixDataOperable)
        {
            int validPointCount = 0;
            float altitudeTotal = 0;
            float temperatureTotal = 0;
            float fertilityTotal = 0;
            // Existing neighbours are packed at the front of the array, so only the first
            // validPointCount entries are used.
            MapPoint[] tmpMapPoints=new MapPoint[4];
            for (int i = 0; i < Map.FOUR_DIRS.Count; i++)
            {
                MapPoint tmp = Map.I.GetMapPoint(pos+Map.FOUR_DIRS[i]);

                if (tmp!=null)
                {
                    tmpMapPoints[validPointCount] = tmp;
                    altitudeTotal+=tmp.data.altitude;
                    temperatureTotal+=tmp.data.temperature;
                    fertilityTotal+=tmp.data.fertility;
                    validPointCount++;
                }
            }

            float mapPointRatio = Config_Level.I.mixMapPointRatio;
            float altitudeAvg = altitudeTotal/validPointCount;
            float temperatureAvg = temperatureTotal/validPointCount;
            float fertilityAvg = fertilityTotal/validPointCount;
            //扩散的数量=中心*扩散比例

            float altitudeMix = Mathf.Lerp(data.altitude,altitudeAvg,mapPointRatio)-data.altitude;
            float temperatureMix = Mathf.Lerp(data.temperature,temperatureAvg,mapPointRatio)-data.temperature;
            float fertilityMix = Mathf.Lerp(data.fertility,fertilityAvg,mapPointRatio)-data.fertility;
            if (altitudeMix!=0||temperatureMix!=0||fertilityMix!=0)
            {
                
                data.SetAltitude(data.altitude+altitudeMix);
                data.SetTemperature(data.temperature+temperatureMix);
                data.SetFertility(data.fertility+fertilityMix);

                // Each neighbour gets an equal share with the opposite sign, which keeps the total
                // unchanged. In the example above, each of four neighbours gains 1.25. Every
                // neighbour then runs OnCellChange.
                float altitudePart = altitudeMix / validPointCount;
                float temperaturePart = temperatureMix / validPointCount;
                float fertilityPart = fertilityMix / validPointCount;
                for (int i = 0; i < validPointCount; i++)
                {
                    MapPointData mapPointData=tmpMapPoints[i].data;
                    mapPointData.SetAltitude(mapPointData.altitude-altitudePart);
                    mapPointData.SetTemperature(mapPointData.temperature-temperaturePart);
                    mapPointData.SetFertility(mapPointData.fertility-fertilityPart);
                    tmpMapPoints[i].OnCellChange();
                }
                needUpdate = true;
            }
        }

        if (roadOperable)
        {
            // Road decay per cycle is the recover speed times the cycle length. Amounts above 1
            // are subtracted directly; otherwise a RandomExtend.Random roll decides whether to
            // remove a whole 1.
            float tmpRoadRecoverValue = Config_Level.I.roadRecoverSpeed*Config_Level.I.activeMapUpdateCycleHour;
            if (tmpRoadRecoverValue>1)
            {
                data.SetRoadValue(data.roadValue - tmpRoadRecoverValue);
                //不添加omo因为roadvalue不影响寻路，而且通常扫出蓝色的roadValue是在结束不久以后
                needUpdate = true;
            }
            //因为间隔可能设的很大，所以每次发挥的效果通常就超过1了；但例如设为每0.5h那就每一次变化量可能小于1，同样的也有可能大于1
            //所以做降速处理
            else
            {
                if (RandomExtend.Random(Level.I.levelRandom,tmpRoadRecoverValue))
                {
                    data.SetRoadValue(data.roadValue - 1);
                    needUpdate = true;
                }
            }
        }

        // The cell deactivates once neither mixing nor decay applies, and that includes cells
        // frozen by counters. The RoadCounter setter activates it again later.
        if (!mixDataOperable  && !roadOperable)
        {
            Map.I.DisactiveMapPoint(this);
        }


        if (needUpdate)
        {
            OnCellChange();
        }
    }

    public void ModifyAltitude(float _altitude)
    {
        // Edits are divided by BiomeReinforcetValue, e.g. a multiply of 1 gives a value of 2, so
        // +10 becomes +5. No OnCellChange follows here.
        data.SetAltitude(data.altitude+_altitude/BiomeReinforcetValue);
    }
    public void ModifyTemperature(float _temperature)
    {
        data.SetTemperature(data.temperature+_temperature/BiomeReinforcetValue);
    }
    public void ModifyFertility(float _fertility)
    {
        data.SetFertility(data.fertility+_fertility/BiomeReinforcetValue);
    }

    public float BiomeReinforcetValue => 1 + (m_mainWorldData?.biomeReinforcetValueMultiply ?? 0);

    public void RefreshBiomeReinforcetValueModifier()
    {
        // The checks run in the order building, resource node, ritual. The value is reset to 0
        // only if world data already exists, so empty cells are not allocated.
        if (IsBuilding)
        {
            MainWorldData.biomeReinforcetValueMultiply = Building.config.biomeReinforcetValueMultiply;
        }
        else if(IsResourceNode)
        {
            MainWorldData.biomeReinforcetValueMultiply = ResourceNode.config.biomeReinforcetValueMultiply;
        }
        else if(IsRitual)
        {
            MainWorldData.biomeReinforcetValueMultiply = Ritual.config.biomeReinforcetValueMultiply;
        }
        else
        {
            if (m_mainWorldData != null)
            {
                MainWorldData.biomeReinforcetValueMultiply = 0;
            }
        }
    }


    public byte SpawnBlockLevel
    {
        get => m_mainWorldData?.spawnBlockLevel??0;
        set => MainWorldData.spawnBlockLevel = value;
    }
    public void RefreshSpawnBlockLevel()
    {
        if (IsBuilding)
        {
            MainWorldData.spawnBlockLevel =Building.config.spawnBlockLevel;
        }
        else if(IsResourceNode)
        {
            MainWorldData.spawnBlockLevel =ResourceNode.config.spawnBlockLevel;
        }
        else if(IsRitual)
        {
            // Ritual cells always get the maximum level, 255.
            MainWorldData.spawnBlockLevel = byte.MaxValue;
        }
        else
        {
            if (m_mainWorldData != null)
            {
                MainWorldData.spawnBlockLevel = 0;
            }
        }
    }

    public Data Serialize()
    {
        var tmp = new Data()
        {
            mapPointData=data,
            lastCellChangeTime=LastCellChangeTime,
            roadCounter = RoadCounter,
            plainCounter = PlainCounter
        };

        return tmp;
    }
    public void Deserialize(Data data)
    {
        this.data = data.mapPointData;
        // The change time is restored only when one was saved, and the counters only when
        // non-zero, so untouched cells create no world data. The counters are written to the field
        // directly, skipping the setter's list and map updates.
        if (data.lastCellChangeTime != float.MinValue)
        {
            LastCellChangeTime = data.lastCellChangeTime;
        }
        //下面是默认值得话不等 = 也无所谓，此时已经为0了
        if (data.roadCounter != default)
        {
            MainWorldData.roadCounter = data.roadCounter;
        }
        if (data.plainCounter != default)
        {
            MainWorldData.plainCounter = data.plainCounter;
        }

        // Runs in load mode, which redraws tiles and sets the block flag without touching grid
        // counts or the cost cache.
        OnCellChange(true);
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public MapPointData mapPointData;
        [ProtoMember(2)] public float lastCellChangeTime;
        [ProtoMember(3)] public byte roadCounter;
        [ProtoMember(4)] public byte plainCounter;
    }
}
