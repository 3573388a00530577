/*
 * Handles a society's land, its planning areas and its building plans. RefreshSocietyArea
 * recomputes the occupied grids and then derives the buildable, wild, planning and guard grid
 * sets. PlanPublicBuildings works out how many more of each public building are wanted.
 * UpdatePlanningAreas then upgrades or spawns those buildings, creating new planning areas through
 * PlanNewPlanningArea when no slot is free. Six build-queue counters track queued and built walls,
 * residences and public buildings, and they cap how much planning happens per call.
 * TryPlanCityArea trims or drops existing city rings and adds the next city ring from the occupied
 * grids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class Society : IReadable, IAbilityEffector {
    public void RemoveFamily(Family _family) {
        // The family is notified before it is taken out of the list, so it still sees itself as a
        // member while handling the event.
        _family.OnLeaveSociety();
        families.Remove(_family);
    }

    public void OnUnitJoinSociety(UnitBase _unit) {
        // The unit's own event fires before the society-wide callback, so unit-side listeners have
        // run by the time society listeners see the unit.
        _unit.unitLinker.Invoke(UnitEventType.JoinSociety, this);
        _unit.unitLinker.UnitChange();

        societyLinker.OnUnitJoinSociety?.Invoke(_unit);
    }

    public void OnUnitLeaveSociety(UnitBase _unit) {
        // Any occupation is cancelled first, while the unit is still attached to this society.
        _unit.unitLinker.occupationHandler?.CancelOccupation();
        _unit.unitLinker.Invoke(UnitEventType.LeaveSociety, this);
        _unit.unitLinker.UnitChange();
    }

    public int GetMaxBuildingCount(Config_Building _config) {
        if (!_config.CanBuild(this))
            return 0;
        // Mathf.FloorToInt rounds down the preset count plus the adult-based bonus. A
        // HumanCountAddition of zero or less disables the bonus instead of dividing by zero.
        int maxCount = Mathf.FloorToInt(_config.PresetCount + (_config.HumanCountAddition > 0 ? adults.Count / _config.HumanCountAddition : 0));
        // The per-config modifier and the shared preset modifier are combined and applied to the
        // base count through Modify. GetValueOrCreate adds an entry for configs seen for the first
        // time.
        maxCount = (societyLinker.buildingCountDict.GetValueOrCreate(_config) + societyLinker.presetBuildingCount).Modify(maxCount);
        return maxCount;
    }

    public bool CheckBuildings(List<Config_Building> _buildings) {
        // Requires at least one occupied building for every listed config. An empty list returns
        // true.
        foreach (var building in _buildings) {
            if (!occupyBuildingDatas.ContainsKey(building) || occupyBuildingDatas[building].Count == 0) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 城市的有机体在聚落领土内
    /// </summary>
    public void RefreshOccupiedGrids() {
        // Collects the grids held by city rings, planning areas and built buildings whose config
        // is marked as occupying.
        var occupyGrids = new HashSet<MapGrid>();
        foreach (var cityData in cityDatas) {
            foreach (var grid in cityData.mapGrids) {
                occupyGrids.Add(grid);
            }
        }
        foreach (var planningArea in planningAreas) {
            occupyGrids.AddRange(planningArea.mapGrids);
        }
        foreach (var building in buildBuildings) {
            if (building != null && building.config.IsOccupied) {
                occupyGrids.AddRange(building.mapGrids);
            }
        }
        // A buildable grid becomes occupied when at least 5 of its 8 neighbours are occupied.
        // Grids added here count for grids checked later in the same loop, so the result depends
        // on iteration order.
        foreach (var grid in buildableGrids) {
            int occupyCount = 0;
            foreach (var dir in Map.EIGHT_DIRS) {
                var dirGrid = Map.I.GetMapGridWithGridPos(grid.gridPos + dir);
                if (dirGrid != null && occupyGrids.Contains(dirGrid)) {
                    occupyCount++;
                    if (occupyCount >= 5) {
                        occupyGrids.Add(grid);
                        break;
                    }
                }
            }
        }
        // Only the difference is written back: grids dropped from the set lose their owner, and
        // newly gained grids are assigned to this society.
        foreach (var grid in this.occupyGrids) {
            if (!occupyGrids.Contains(grid)) {
                grid.society = null;
            }
        }
        foreach (var grid in occupyGrids) {
            if (!this.occupyGrids.Contains(grid)) {
                grid.society = this;
            }
        }
        // The old set is only replaced after both passes, because those passes compare against it.
        this.occupyGrids = occupyGrids;
    }

    /// <summary>
    /// RefreshOccupiedGrids still reads the buildableGrids from the previous call, and
    /// buildableGrids is only rebuilt further down.
    /// </summary>
    public void RefreshSocietyArea(bool _isRefresh = false) {
        if(_isRefresh)
            UpdateBuildBuildings();
        RefreshOccupiedGrids();
        var currentOccupyGrids = occupyGrids.ToHashSet();

        var otherSocieties = SocietyControl.GetSocieties(a => a != this);

        tempGrids.Clear();
        // With no territory yet, the society looks for a spot to settle near where its humans
        // stand.
        if (currentOccupyGrids.Count <= 0) {
            if (humans.Count > 0) {
                // Each human is placed on the grid of its container when it is inside one, and on
                // its own grid otherwise. Grids are ranked by how many humans stand on them.
                var nearGrids = humans.GroupBy(_human => Map.I.GetMapGridWithPos(_human.unitLinker.Container?.CenterPos ?? _human.CenterPos)).OrderByDescending(a => a.Count()).Select(a => a.Key);
                // Up to five of the most crowded grids are kept in tempGrids.
                tempGrids = nearGrids.Take(Mathf.Min(nearGrids.Count(), 5)).ToHashSet();

                var landGroups = nearGrids.Select(a => a.CenterLandGroup).Distinct().Where(a => a.layer == TilemapLayer.Ground).ToList();
                if (landGroups.Count > 0) {
                    // nearGrids cannot be empty here, because landGroups was built from it.
                    // Settling is blocked when another society guards the chosen grid.
                    var grid = Level.I.GetMostLivableGrid(landGroups,this, nearGrids.First().gridPos);
                    cantSettleDown = SocietyControl.I.societies.Any(a => a != this && a.guardGrids.Contains(grid));
                    if (!cantSettleDown)
                        currentOccupyGrids.Add(grid);
                }
                else {
                    cantSettleDown = true;
                }
            }
            isSettleDown = false;
        }
        else if (!isSettleDown) {
            isSettleDown = true;
            SettleDown();
        }
        //?这个时候还没有结成聚落？
        if (currentOccupyGrids.Count == 0) {
            // The grid at the origin is used as a fallback seed, so the expansions below always
            // start from something.
            currentOccupyGrids.Add(Map.I.GetMapGridWithPos(Vector2Int.zero));
        }

        // Expands two steps in all eight directions. Grids already buildable for another society
        // are excluded, so buildable land never overlaps between societies.
        buildableGrids = Map.I.GetExpandMapGrids(currentOccupyGrids, 2, Map.EIGHT_DIRS, _mapGrid => {
            return otherSocieties.All(_otherSociety => !_otherSociety.buildableGrids.Contains(_mapGrid));
        });

        // Built from occupyGrids rather than currentOccupyGrids, so the temporary settling grid is
        // never counted as planning-area land.
        planningAreaGrids = occupyGrids.Where(a => a.societyPlanningArea != null).ToHashSet();
        wildGrids = buildableGrids.Where(a => a.societyPlanningArea == null).ToHashSet();
        guardGrids = Map.I.GetExpandMapGrids(currentOccupyGrids, Config_Level.I.societyGuardExpand, Map.EIGHT_DIRS);
        GetCenterGrid();
        onViewGridChange?.Invoke();
    }

    public void SettleDown() {
        societyLinker.OnSocietyChange?.Invoke();
        Level.I.CompleteGuide(GuideType.CreateSociety);
        if(currentFaith != null && currentFaith.IsOlympion) {
            ResetTaskCounter();
            SetAutoResearchTechNode();
            // Shifts the tech-selection ticker by a random amount within plus or minus
            // techNodeSelectRandomHour, so selection times vary.
            selectTechNodeTicker.currentValue += Level.I.levelRandom.Range(-Config_Level.I.techNodeSelectRandomHour, Config_Level.I.techNodeSelectRandomHour);
        }
    }

    /// <summary>
    /// 规划文明应该有的公共建筑（不包括城墙和住宅）
    /// </summary>
    public void PlanPublicBuildings() {
        // Union drops configs that appear both in the preset list and in the unlocked list. The
        // remaining count is the config's maximum minus what is already occupied.
        planPublicBuildings = ConfigTables.I.societyPresetBuildings.Union(AbilityControl.AbilityLinker.unlockBuilding).Select(_buildingConfig => {
            int maxBuildingCount = maxBuildingDict.GetValueOrDefault(_buildingConfig);
            var buildings = occupyBuildingDatas.GetValueOrDefault(_buildingConfig) ?? new List<Building>();
            var presetCount = maxBuildingCount - buildings.Count;
            if (_buildingConfig.occupationSeats.Count > 0) {
                // For staffed buildings, the plan is dropped when unstaffed buildings already
                // cover half the remaining need. Example: max 5 and 3 built give 2; one building
                // with no employees meets 2/2 = 1, so the plan becomes 0.
                int emptyCount = buildings.Where(a => a.employes.Count == 0).Count();
                if (emptyCount >= presetCount / 2f) {
                    presetCount = 0;
                }
            }
            return (_buildingConfig, presetCount);
        }).Where(a => a.presetCount > 0).ToDictionary(a => a._buildingConfig, a => a.presetCount);
    }

    private static BuildQueueCategory CategorizeBuildQueueBuilding(Building _building) {
        // A null building counts as public.
        if (_building == null)
            return BuildQueueCategory.Public;
        if (_building.config.IsWall)
            return BuildQueueCategory.Wall;
        if (_building.config.unitFlag.HasFlag(UnitFlag.IsHouse))
            return BuildQueueCategory.Residence;
        return BuildQueueCategory.Public;
    }

    // Keep buildQueueNeed{Wall,Residence,Public} in sync with needBuildBuildings.
    private void AddNeedBuildBuilding(Building _building) {
        // Each building added to the queue must come through here so the need counters stay
        // matched to the list.
        needBuildBuildings.Add(_building);
        switch (CategorizeBuildQueueBuilding(_building)) {
            case BuildQueueCategory.Wall:
                buildQueueNeedCountWall++;
                break;
            case BuildQueueCategory.Residence:
                buildQueueNeedCountResidence++;
                break;
            case BuildQueueCategory.Public:
                buildQueueNeedCountPublic++;
                break;
        }
    }

    /// <summary>
    /// Explicit recount of all 6 counters from the two build lists.
    /// </summary>
    private void RecomputeBuildQueueCategoryCountsFromLists() {
        buildQueueBuildCountWall = 0; buildQueueBuildCountResidence = 0; buildQueueBuildCountPublic = 0;
        buildQueueNeedCountWall = 0; buildQueueNeedCountResidence = 0; buildQueueNeedCountPublic = 0;
        // Null entries are skipped, so they add to no counter.
        for (int i = 0; i < buildBuildings.Count; i++) {
            var building = buildBuildings[i];
            if (building == null) continue;
            switch (CategorizeBuildQueueBuilding(building)) {
                case BuildQueueCategory.Wall: buildQueueBuildCountWall++; break;
                case BuildQueueCategory.Residence: buildQueueBuildCountResidence++; break;
                case BuildQueueCategory.Public: buildQueueBuildCountPublic++; break;
            }
        }
        for (int i = 0; i < needBuildBuildings.Count; i++) {
            var building = needBuildBuildings[i];
            if (building == null) continue;
            switch (CategorizeBuildQueueBuilding(building)) {
                case BuildQueueCategory.Wall: buildQueueNeedCountWall++; break;
                case BuildQueueCategory.Residence: buildQueueNeedCountResidence++; break;
                case BuildQueueCategory.Public: buildQueueNeedCountPublic++; break;
            }
        }
    }

    public bool IsBuildQueueOverLimit(BuildQueueCategory _category) {
        float needCount, builtCount;
        switch (_category) {
            case BuildQueueCategory.Wall:
                needCount = buildQueueNeedCountWall;
                builtCount = buildQueueBuildCountWall;
                break;
            case BuildQueueCategory.Residence:
                needCount = buildQueueNeedCountResidence;
                builtCount = buildQueueBuildCountResidence;
                break;
            default:
                needCount = buildQueueNeedCountPublic;
                builtCount = buildQueueBuildCountPublic;
                break;
        }
        // The queue counts as full when queued buildings exceed 30% of built ones. Example: 10
        // built and 4 queued gives 4 > 3, so it is full. With none built, any queued building
        // makes it full.
        return needCount > builtCount * 0.3f;
    }

    public void UpdatePlanningAreas(bool _isBuildComplete) {
        // The +1 keeps the ratio defined when there are no wild families and no residence slots.
        // Example: 2 wild families give 3; with 7 residence slots the ratio is 3/10 = 0.3.
        float wildFamilyCount = families.Where(a => a.wildHouse != null).Count() + 1;
        float residenceCount = planningAreas.Sum(a => a.GetBuildingAreas(ConfigTables.I.residenceBuildingArea).Count());
        if (!IsBuildQueueOverLimit(BuildQueueCategory.Residence) && wildFamilyCount / (wildFamilyCount + residenceCount) > Config_Level.I.wildHouseRatio) {
            var residenceAreaConfig = ConfigTables.I.buildingAreaOfPlanningAreas.GetValueOrDefault(ConfigTables.I.residenceBuildingArea).Random(Level.I.levelRandom);
            PlanNewPlanningArea(residenceAreaConfig);
        }

        if (!IsBuildQueueOverLimit(BuildQueueCategory.Public)) {
            // Score is build order × (remaining + 1) / (existing + 1), so configs that are short
            // of their target and have few copies come first. ToList snapshots the pairs, so
            // changing planPublicBuildings inside the loop leaves the iteration and each Value
            // unchanged.
            foreach (var planBuildingConfig in planPublicBuildings.OrderByDescending(a => {
                var o = a.Key.GetBuildOrder(this) * (a.Value + 1f) / ((occupyBuildingDatas.GetValueOrDefault(a.Key)?.Count ?? 0) + 1f);
                return o;
            }).ToList()) {
                for (int i = 0; i < planBuildingConfig.Value; i++) {
                    // Non-base buildings first try to upgrade a finished building of their base
                    // config. The chance comes from the resource count run through the upgrade
                    // intention curve.
                    if (!planBuildingConfig.Key.isBaseBuilding) {
                        var resources = planBuildingConfig.Key.GetBuildResources(this);
                        float upgradeWeight = Config_Level.I.upgradeBuildingIntention.Evaluate(CheckResourcesCount(resources));
                        if (Level.I.levelRandom.Random(upgradeWeight)) {
                            var buildingArea = planningAreas.SelectMany(a => a.GetBuildingAreas(planBuildingConfig.Key.BuildingArea, b => b.building != null && b.building.config == planBuildingConfig.Key.baseBuilding && b.building.isBuildComplete)).Random(Level.I.levelRandom);
                            // With nothing left to upgrade, the rest of this config's count is
                            // skipped, including fresh builds.
                            if (buildingArea == null)
                                break;
                            CostResources(resources);
                            buildingArea.building.Upgrade();
                            if (_isBuildComplete) {
                                // In instant-build mode the full build time is applied at once.
                                // Otherwise the building joins the queue, and planning stops once
                                // the public queue is full.
                                buildingArea.building.Build(buildingArea.building.config.buildTimeCost);
                            }
                            else {
                                AddNeedBuildBuilding(buildingArea.building);
                                if (IsBuildQueueOverLimit(BuildQueueCategory.Public))
                                    return;
                            }
                            planPublicBuildings.Modify(planBuildingConfig.Key, -1);
                            // A successful upgrade uses up one unit of the plan and skips the
                            // fresh build for this unit.
                            continue;
                        }
                    }
                    if (planBuildingConfig.Key.CanBuildFromAir) {
                        var resources = planBuildingConfig.Key.GetBuildResources(this);
                        float buildWeight = Config_Level.I.buildBuildingIntention.Evaluate(CheckResourcesCount(resources));
                        // A failed roll ends this config for the call, not only this unit.
                        if (!Level.I.levelRandom.Random(buildWeight))
                            break;
                        var buildingArea = planningAreas.SelectMany(a => a.GetBuildingAreas(planBuildingConfig.Key.BuildingArea, b => b.building == null && b.CanBuild(planBuildingConfig.Key))).Random(Level.I.levelRandom);
                        if (buildingArea == null) {
                            // With no empty slot that fits, a new planning area suited to this
                            // building's area type is planned, and one of its slots is tried.
                            var pArea = ConfigTables.I.buildingAreaOfPlanningAreas.GetValueOrDefault(planBuildingConfig.Key.BuildingArea).Random(Level.I.levelRandom);
                            var planningArea = PlanNewPlanningArea(pArea);
                            if (planningArea != null) {
                                buildingArea = planningArea.GetBuildingAreas(planBuildingConfig.Key.BuildingArea).Where(a => a.CanBuild(planBuildingConfig.Key)).Random(Level.I.levelRandom);
                            }
                        }
                        if (buildingArea != null) {
                            CostResources(resources);
                            var building = buildingArea.SpawnNewBuilding(planBuildingConfig.Key);
                            if (_isBuildComplete) {
                                building.Build(building.config.buildTimeCost);
                            }
                            else {
                                AddNeedBuildBuilding(building);
                                if (IsBuildQueueOverLimit(BuildQueueCategory.Public))
                                    return;
                            }
                            planPublicBuildings.Modify(planBuildingConfig.Key, -1);
                        }
                    }
                }
            }
        }
    }

    private float GetPlanningAreaWeight(Config_SocietyPlanningArea _config, List<MapGrid> _contentGrids, List<MapGrid> _nearGrids, List<SocietyPlanningArea> _ignoreAreas) {
        // Starts from the replace level's base weight and adds cityWeightAddition once for every
        // city ring the candidate grids touch.
        float weight = _config.replaceLevel.basicWeight;
        weight += _config.cityWeightAddition * cityDatas.Where(_cityData => _contentGrids.Any(a => _cityData.mapGrids.Contains(a))).Count();
        foreach (var mapGrid in _nearGrids) {
            // Each neighbouring grid inside another of this society's areas adds every bonus whose
            // key flags include that area's special flag. The bonus counts once per touching grid,
            // so longer borders add more.
            if (mapGrid.society == this && mapGrid.societyPlanningArea != null && !_ignoreAreas.Contains(mapGrid.societyPlanningArea)) {
                foreach (var nearAreaWeight in _config.nearAreaWeightAdditionDatas) {
                    if (nearAreaWeight.key.HasFlag(mapGrid.societyPlanningArea.config.specialFlag)) {
                        weight += nearAreaWeight.value;
                    }
                }
            }
        }
        return weight;
    }

    private SocietyPlanningArea PlanNewPlanningArea (Config_SocietyPlanningArea _config) {
        // Each buildable grid is tried as the lower-left corner of a size.x by size.y block. Each
        // failed check returns 0 as that grid's weight, and Choose receives the weight along with
        // levelRandom.
        var mapGrid = buildableGrids.Choose(_grid => {
            var contentGrids = new List<MapGrid>();
            for (var x = 0; x < _config.size.x; x++) {
                for (var y = 0; y < _config.size.y; y++) {
                    var currentGrid = Map.I.GetMapGridWithGridPos(_grid.gridPos + new Vector2Int(x, y));
                    if (currentGrid == null) {
                        return 0;
                    }
                    if (_config.landRequest) {
                        var landGroup = currentGrid.CenterLandGroup;
                        if (_config.landTilemapLayer != landGroup.layer) {
                            return 0;
                        }
                        if (_config.minLandGridCount > landGroup.grids.Count) {
                            return 0;
                        }
                        if (_config.needInland) {
                            if (!currentGrid.IsInland)
                                return 0;
                        }
                    }

                    // needToOccupyFirst limits the block to grids this society already owns.
                    if (_config.needToOccupyFirst && currentGrid.society != this) {
                        return 0;
                    }

                    if (!buildableGrids.Contains(currentGrid)) {
                        return 0;
                    }
                    contentGrids.Add(currentGrid);
                }
            }
            if (!SocietyPlanningArea.CanBuild(this, _config, contentGrids))
                return 0;

            var nearGrids = Map.I.GetOutlineMapGrids(contentGrids, Map.FOUR_DIRS);
            if (_config.needNearOccupy) {
                // needNearOccupy demands that no grid on the four-direction outline belongs to
                // this society.
                if (!nearGrids.All(a => a.society != this))
                    return 0;
            }
            var planningAreas = contentGrids.Select(a => a.societyPlanningArea).Where(a => a != null).Distinct().ToList();
            var weight = GetPlanningAreaWeight(_config, contentGrids, nearGrids, planningAreas);
            // An overlapped area is replaced only when the new weight beats 1.2 times the old one.
            // An area that is the society's only one of its config gets +200 first. Example: an
            // old weight of 50 sets the bar at 60, and a lone config raises it to 300.
            foreach (var occupyArea in planningAreas) {
                var occupyNearGrids = Map.I.GetOutlineMapGrids(occupyArea.mapGrids, Map.FOUR_DIRS);
                var occupyWeight = GetPlanningAreaWeight(occupyArea.config, occupyArea.mapGrids, occupyNearGrids, new List<SocietyPlanningArea>());
                if (this.planningAreas.All(a => a == occupyArea || a.config != occupyArea.config)) {
                    occupyWeight += 200;
                }
                if (occupyWeight * 1.2f >= weight)
                    return 0;
            }
            return weight;
        }, Level.I.levelRandom);
            if (mapGrid != null) {
                // The block is rebuilt for the chosen corner, because the lists made while
                // weighing are not kept.
                var contentGrids = new List<MapGrid>();
                for (var x = 0; x < _config.size.x; x++) {
                    for (var y = 0; y < _config.size.y; y++) {
                        var currentGrid = Map.I.GetMapGridWithGridPos(mapGrid.gridPos + new Vector2Int(x, y));
                        contentGrids.Add(currentGrid);
                    }
                }
                var planningArea = AddPlanningArea(_config,contentGrids);
            var log = Config_LocalizedText.I.logAddPlanningArea.Text;
            log.AddSubText("PlanningArea", planningArea.config.DisplayName);
                LogEvent(log);
            return planningArea;
        }
        return null;
    }

    public SocietyPlanningArea AddPlanningArea(Config_SocietyPlanningArea _config, List<MapGrid> _contentGrids) {
        // Overlapped areas are released and removed before the new one is added.
        var existingAreas = _contentGrids.Select(a => a.societyPlanningArea).Where(a => a != null).Distinct().ToList();
        foreach (var area in existingAreas) {
            RemovePlanningArea(area);
        }
        var planningArea = new SocietyPlanningArea(this, _config, _contentGrids);
        planningAreas.Add(planningArea);
        foreach (var mapGrid in _contentGrids) {
            // ToArray iterates over a copy, so changes to the buildings list while buildings are
            // killed don't disturb the loop. Every building on the new area's grids is killed with
            // the Rule damage source.
            foreach (var building in mapGrid.mainGridData.buildings.ToArray()) {
                building.unitLinker.TryDead(DamageSourceType.Rule, false);
            }
        }
        return planningArea;
    }

    public void RemovePlanningArea(SocietyPlanningArea _area) {
        _area.Release();
        planningAreas.Remove(_area);
    }

    public void TryPlanCityArea() {
        bool changed = false;
        for (int i = 0; i < cityDatas.Count; i++) {
            var cityData = cityDatas[i];

            //如果已经不存在的地块就回收这个地块以及之后的地块
            if (SocietyUtility.CheckGridsAllRemove(cityData.mapGrids)) {
                while (cityDatas.Count > i) {
                    var rCitydata = cityDatas[i];
                    cityDatas.Remove(rCitydata);
                    rCitydata.Clear();
                    var log = Config_LocalizedText.I.logRemoveCityWall.Text;
                    log.AddSubText("0", new LocalizeText { content = rCitydata.level.ToString() });
                    LogEvent(log);
                }
                societyLinker.OnSocietyChange?.Invoke();
                changed = true;
                break;
            }
            var mapGrids = cityData.mapGrids.ToHashSet();
            // The ring is cut down to its connected part, and it is re-set only when the grid
            // count changed.
            SocietyUtility.CheckGridsConnected(mapGrids);
            if (mapGrids.Count != cityData.mapGrids.Count) {
                changed = true;
                cityData.SetNewMapGrid(mapGrids);
            }
        }
        var lastCityData = cityDatas.LastOrDefault();
        if (occupyGrids.Count > 0) {
            // A new ring starts only when there is no ring yet or the last one is almost built,
            // and only while cityConfigs still has an entry for the next index.
            if ((lastCityData?.IsAlmostBuildComplete ?? true) && cityDatas.Count < Config_Level.I.cityConfigs.Count) {
                var newCityGrids = occupyGrids.ToHashSet();
                HashSet<MapGrid> generateGrids = null;
                while (true) {
                    SocietyUtility.CheckGridsAllRemove(newCityGrids);
                    SocietyUtility.CheckGridsConnected(newCityGrids);
                    var cityConfig = Config_Level.I.cityConfigs[cityDatas.Count];
                    // A ring is generated when the occupied grids exceed the config's
                    // buildGridCount plus the previous ring's size and CheckGridsHoles returns
                    // true.
                    if (newCityGrids.Count > cityConfig.buildGridCount + (lastCityData?.mapGrids?.Count ?? 0) && SocietyUtility.CheckGridsHoles(newCityGrids)) {
                        // The snapshot is saved before small land groups are stripped. If
                        // stripping removes grids and the next pass fails, this earlier snapshot,
                        // small groups included, is the one that is used.
                        generateGrids = newCityGrids.ToHashSet(); //保存准备生成新城市的地块列表GenerateGrids
                        changed = true;
                        // 地块需要非散乱的地块（地块联通的地块数量需要3或以上）
                        if (newCityGrids.RemoveWhere(a => a.CenterLandGroup.grids.Count < 3) > 0) {
                            continue;
                        }
                    }
                    break;
                }
                if (generateGrids != null) {
                    var newCityData = new CityData {
                        holder = this,
                        level = cityDatas.Count + 1
                    };
                    cityDatas.Add(newCityData);
                    newCityData.SetNewMapGrid(generateGrids);
                    societyLinker.OnSocietyChange?.Invoke();
                    var log = Config_LocalizedText.I.logAddCityWall.Text;
                    log.AddSubText("0", new LocalizeText { content = newCityData.level.ToString() });
                    LogEvent(log);
                    changed = true;
                }
            }
        }
        if (changed) {
            // Wall positions and hole checks are refreshed only when some ring was added, trimmed
            // or removed.
            RefreshWallPosHash();
            SocietyUtility.CheckCityWallHoles();
        }
    }
}
