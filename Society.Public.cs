/*
 * These Society methods maintain the city wall ring and reshape sets of city grids.
 * UpdatePlanningAreas takes the one-grid ring around every city as the wall scope. It adds a
 * single-grid wall planning area for each ring grid that lacks one and removes wall areas that
 * fall outside the ring. It kills wall buildings that no city lists, or whose base config differs
 * from what GetWallConfig picks, and then refreshes the society area. ShrinkCityGrids and
 * ExpandCityGrids change a grid set in place, pass after pass, until a pass changes nothing. The
 * density helpers measure the share of grids holding a non-wall building of this society.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Society : IReadable, IAbilityEffector
{
    #region 類型
    public enum BuildQueueCategory
    {
        Wall,
        Residence,
        Public,
    }
    #endregion
    public void UpdatePlanningAreas()
    {
        // Each city is grown by one grid in eight directions and its own grids are subtracted,
        // leaving only the surrounding ring; rings shared by neighbouring cities merge in the set.
        HashSet<MapGrid> scopeMapGrids = cityDatas.SelectMany(_cityData =>
        {
            HashSet<MapGrid> expandGrids = Map.I.GetExpandMapGrids(_cityData.mapGrids, 1, Map.EIGHT_DIRS, null);
            foreach (MapGrid cityGrid in _cityData.mapGrids)
                expandGrids.Remove(cityGrid);
            return expandGrids;
        }).ToHashSet();
        HashSet<MapGrid> wallGrids = planningAreas.Where(a => a.config.specialFlag.HasFlag(Config_SocietyPlanningArea.SpecialFlag.CityWall)).SelectMany(a => a.mapGrids).ToHashSet();
        foreach (MapGrid _grid in scopeMapGrids)
        {
            if (!wallGrids.Contains(_grid))
            {
                AddPlanningArea(ConfigTables.I.cityWallSocietyPlanningArea, new List<MapGrid>() { _grid });
            }
        }

        foreach (MapGrid oldMapGrid in wallGrids)
        {
            if (!scopeMapGrids.Contains(oldMapGrid))
            {
                // Find takes the first planning area containing the grid.
                RemovePlanningArea(planningAreas.Find(a => a.mapGrids.Contains(oldMapGrid)));
            }
        }
        // Matches are collected with ToList before any is killed, so the query finishes before
        // TryDead runs; they die with Rule as the damage source.
        wallBuildings.Where(_wallBuilding =>
        {
            CityData cityData = cityDatas.FirstOrDefault(a => a.wallPoses.Contains(_wallBuilding.Key));
            if (cityData == null)
                return true;
            if (GetWallConfig(cityData, _wallBuilding.Key).BaseConfig != _wallBuilding.Value.config.BaseConfig)
                return true;
            return false;
        }).ToList().ForEach(_building => _building.Value.unitLinker.TryDead(DamageSourceType.Rule));
        RefreshSocietyArea(false);
    }

    //收縮城市區域的邊界
    private void ShrinkCityGrids(HashSet<MapGrid> _mapGrids)
    {
        // A border grid has at least one four-direction neighbour outside the set, and an off-map
        // neighbour also counts as outside.
        List<MapGrid> borderGrids = _mapGrids.Where(_grid => Map.FOUR_DIRS.Any(_dir => !_mapGrids.Contains(Map.I.GetMapGridWithGridPos(_grid.gridPos + _dir)))).ToList();
        bool isChanged = false;
        foreach (MapGrid border in borderGrids)
        {
            CityData lastCityData = cityDatas.LastOrDefault();
            // Grids belonging to the last city are never peeled.
            if (lastCityData != null && lastCityData.mapGrids.Contains(Map.I.GetMapGridWithGridPosWithoutCheck(border.gridPos)))
                continue;
            // First rule: drop a border grid if any of its eight neighbours belongs to another
            // society.
            if (!Map.EIGHT_DIRS.All(_dir =>
            {
                MapGrid neighbor = Map.I.GetMapGridWithGridPos(border.gridPos + _dir);
                return neighbor == null || neighbor.society == null || neighbor.society == this;
            }))
            {
                _mapGrids.Remove(border);
                isChanged = true;
            }
            else if (!Map.FOUR_DIRS.Append(Vector2Int.zero).All(_dir =>
            {
                MapGrid neighbor = Map.I.GetMapGridWithGridPos(border.gridPos + _dir);
                if (neighbor == null)
                    return false;
                if (_dir != Vector2Int.zero && _mapGrids.Contains(neighbor))
                    return true;
                return neighbor.mainGridData.biomeDict.Sum(a => a.Key.tilemapLayer == TilemapLayer.Water ? a.Value : 0) < Config_Level.I.gridSize * Config_Level.I.gridSize / 5;
            }))
            {
                _mapGrids.Remove(border);
                isChanged = true;
            }
            else if (Map.FOUR_DIRS.Count(_dir => _mapGrids.Contains(Map.I.GetMapGridWithGridPos(border.gridPos + _dir))) < 2)
            {
                _mapGrids.Remove(border);
                isChanged = true;
            }
        }
        // Border grids are found once per pass, so peeling one layer can expose new borders that
        // need another pass.
        if (isChanged)
            ShrinkCityGrids(_mapGrids);
    }

    //擴張城市區域
    private void ExpandCityGrids(HashSet<MapGrid> _mapGrids)
    {
        bool isChanged = false;
        // Candidates are four-direction neighbours, filtered so that the grid and its eight
        // neighbours hold no other society.
        HashSet<MapGrid> expandGrids = Map.I.GetExpandMapGrids(_mapGrids, 1, Map.FOUR_DIRS, _grid => Map.EIGHT_DIRS.Append(Vector2Int.zero).All(_dir =>
        {
            MapGrid neighbor = Map.I.GetMapGridWithGridPos(_grid.gridPos + _dir);
            return neighbor == null || neighbor.society == null || neighbor.society == this;
        }));
        foreach (MapGrid grid in expandGrids)
        {
            if (_mapGrids.Contains(grid))
                continue;
            // The set grows during the loop, so later candidates also count grids added earlier in
            // the same pass. Example: four neighbours in the set plus an inland grid gives 5, and
            // the grid joins.
            int count = Map.EIGHT_DIRS.Count(_dir => _mapGrids.Contains(Map.I.GetMapGridWithGridPos(grid.gridPos + _dir)));
            if (grid.IsInland)
                count++;
            if (count >= 5)
            {
                _mapGrids.Add(grid);
                isChanged = true;
            }
        }
        if (isChanged)
            ExpandCityGrids(_mapGrids);
    }

    private bool CanExpandCityGrid(CityData _lastCityData, HashSet<MapGrid> _newCityGrids, MapGrid _grid)
    {
        // True for a grid outside the last city that lies on the border of the new set.
        return (_lastCityData == null || !_lastCityData.mapGrids.Contains(_grid)) && Map.FOUR_DIRS.Any(_dir => !_newCityGrids.Contains(Map.I.GetMapGridWithGridPos(_grid.gridPos + _dir)));
    }

    private bool HasOwnBuilding(MapGrid _grid) => _grid.mainGridData.buildings.Any(a => a.SocietyOwner == this && !a.config.IsWall);

    /// <summary>
    /// Above 0.6 is dense and below 0.5 is sparse, so shares in between are neither; an empty set
    /// gives 0/0 = NaN and both are false.
    /// </summary>
    private bool IsDenseGrids(IEnumerable<MapGrid> _grids) => (float)_grids.Count(HasOwnBuilding) / _grids.Count() > 0.6f;

    private bool IsSparseGrids(IEnumerable<MapGrid> _grids) => (float)_grids.Count(HasOwnBuilding) / _grids.Count() < 0.5f;
}
