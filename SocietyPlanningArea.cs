/*
 * A planning area is a set of map grids claimed by a society under one config, holding the
 * building plots that config lays out. The full constructor marks each grid as belonging to this
 * area and places each plot relative to the first grid's pivot. Release clears those marks and
 * releases every plot. CycleUpdate runs an abandon timer while no plot has a building past plan
 * stage, and asks the society to remove the area when it fires; wall areas never expire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class SocietyPlanningArea
{
    public Society society;
    public Config_SocietyPlanningArea config;
    public List<MapGrid> mapGrids;
    public List<BuildingArea> buildingAreas = new List<BuildingArea>();
    public Ticker abandonTicker;
    public float livability = 1;
    /// <summary>
    /// The layer the area stands on; areas without a land request count as ground.
    /// </summary>
    public TilemapLayer layer => config.landTilemapLayer;

    #region 建構式
    public SocietyPlanningArea(Society _society, Config_SocietyPlanningArea _config, List<MapGrid> _mapGrids)
    {
        society = _society;
        config = _config;
        mapGrids = _mapGrids;
        mapGrids.ForEach(_mapGrid => _mapGrid.societyPlanningArea = this);
        _config.buildingAreas.ForEach(_buildingArea => buildingAreas.Add(new BuildingArea(society, this,
            _buildingArea.value, GetBuildingAreaPos(_mapGrids, _buildingArea.key))));
        abandonTicker = new Ticker(Config_Level.I.mapGridUpdateCycleHour);
    }
    public SocietyPlanningArea(Society _society)
    {
        society = _society;
    }
    #endregion


    /// <summary>
    /// Example: pivot (20,30) and offset (1.5,0.5) give (20.5,30) + (1.5,0.5) − (0.5,0.5) =
    /// (21,30).
    /// </summary>
    public static Vector2 GetBuildingAreaPos(List<MapGrid> _mapGrids, Vector2 _pos) => _pos + (Vector2)_mapGrids.First().PivotPointPos - Vector2.one / 2;
    public static bool CanBuild(Society _society, Config_SocietyPlanningArea _config, List<MapGrid> _mapGrids)
    {
        // The area counts as buildable if any one of its plots passes the biome check.
        return _config.buildingAreas.Any(_area => _area.value.CheckBiome(Vector2Int.RoundToInt(GetBuildingAreaPos(_mapGrids, _area.key)), _society));
    }
    public void Release()
    {
        mapGrids.ForEach(_grid => _grid.societyPlanningArea = null);
        buildingAreas.ForEach(_area => _area.Release());
    }
    public void UpdateBuildable(Vector2Int _pos)
    {
        buildingAreas.ForEach(_area =>
        {
            // Only plots whose footprint contains the changed position recheck their buildability.
            if (_area.config.IsInside(Vector2Int.RoundToInt(_area.pos), _pos))
            {
                _area.UpdateBuildable();
            }
        });
    }
    public void CycleUpdate()
    {
        if (!config.specialFlag.HasFlag(Config_SocietyPlanningArea.SpecialFlag.CityWall))
        {
            if (buildingAreas.All(a => a.building == null || a.building.IsPlanStage))
            {
                abandonTicker.TickOnce(config.abandonPlanningAreaHour,
                () => society.RemovePlanningArea(this));
            }
            else
            {
                // A building past plan stage resets the abandon timer.
                abandonTicker.Clear();
            }
        }
    }
    /// <summary>獲得規劃範圍中，建築區的集合</summary>
    public IEnumerable<BuildingArea> GetBuildingAreas(Config_BuildingArea _config, Func<BuildingArea, bool> _filter = null)
    {
        // With no filter, every buildable plot of the given config is returned.
        return buildingAreas.Where(_area => _area.isBuildable && _area.config == _config && (_filter?.Invoke(_area) ?? true));
    }
}
