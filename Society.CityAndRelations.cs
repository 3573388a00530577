/*
 * Runs a society's upkeep for city walls, roads, relationships, resources and jobs. Wall planning
 * walks each city's wall positions and picks a wall type from its neighbours four tiles away,
 * using the shared wall position hash. It then either finishes walls at once or queues them until
 * the wall queue is full. Road planning keeps a spanning tree of finished land buildings as
 * RoadEdge objects whose map points carry a road counter; one ticker reshapes the tree and another
 * re-paths single edges. Intimacy toward another society is cached in a relationship record and
 * recomputed only after a time window, while mood and cultivated intimacy are changed directly.
 * Resources live in markets indexed by resource index, and jobs are handed out in passes of
 * growing ratio over a shuffled adult list.
 */
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Rewired;
public partial class Society : IReadable,IAbilityEffector
{

    #region Tiles

    /// <summary>
    /// 城建计划，按城市数量循环建造
    /// </summary>
    public void TryBuildCityWalls(bool _isBuildComplete)
    {
        // Stops at once if the wall queue is already over its limit. New walls are tried first and
        // upgrades after, and both share that limit, so a queue filled by new walls leaves no
        // upgrades this call.
        if (IsBuildQueueOverLimit(BuildQueueCategory.Wall))
        {
            return;
        }
        // Cities can share wall positions, so each position is judged once per call even if
        // several cities list it. The first city to list it decides the door check in
        // GetWallConfig.
        HashSet<Vector2Int> donePoses = new HashSet<Vector2Int>();
        for (int i = 0; i < cityDatas.Count; i++)
        {
            CityData cityData = cityDatas[i];

            foreach (Vector2Int pos in cityData.wallPoses)
            {
                if (donePoses.Contains(pos))
                {
                    continue;
                }
                donePoses.Add(pos);
                var cityWallConfig = GetWallConfig(cityData, pos);
                // A null config marks a nature wall position. Positions that already hold a wall
                // building are left to the upgrade phase below.
                if (cityWallConfig != null && cityWallConfig.IsUnlock(this) && !wallBuildings.ContainsKey(pos))
                {
                    List<SerializableKeyValue<Config_Resource, int>> buildResources = cityWallConfig.GetBuildResources(this);
                    // The chance to build comes from a curve over how many times the society could
                    // pay the full cost, as computed by CheckResourcesCount.
                    float intention = Config_Level.I.buildCityWallIntention.Evaluate(CheckResourcesCount(buildResources));
                    if (RandomExtend.Random(Level.I.levelRandom, intention) && Map.I.CanBuild(World, pos, cityWallConfig))
                    {
                        CostResources(buildResources);
                        Building cityWall = UnitControl.I.SpawnNewBuilding(pos, cityWallConfig);
                        cityWall.SetSocietyWildOwner(this);
                        // With _isBuildComplete the wall is finished at once by applying its whole
                        // build time cost. Otherwise it goes to the build queue, and the method
                        // returns as soon as the queue passes its limit.
                        if (_isBuildComplete)
                        {
                            cityWall.Build(cityWall.config.buildTimeCost);
                        }
                        else
                        {
                            AddNeedBuildBuilding(cityWall);
                            if (IsBuildQueueOverLimit(BuildQueueCategory.Wall))
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        // Upgrade phase: only finished walls whose next building is unlocked are rolled, using
        // their own intention curve. No Map.CanBuild check is made here because the wall already
        // stands.
        foreach (var item in wallBuildings.Values)
        {
            var nextConfig = item.config.nextBuilding;
            if (item.isBuildComplete && nextConfig != null && nextConfig.IsUnlock(this))
            {
                List<SerializableKeyValue<Config_Resource, int>> buildResources = nextConfig.GetBuildResources(this);
                float intention = Config_Level.I.upgradeCityWallIntention.Evaluate(CheckResourcesCount(buildResources));
                if (RandomExtend.Random(Level.I.levelRandom, intention))
                {
                    CostResources(buildResources);
                    item.Upgrade();
                    if (_isBuildComplete)
                    {
                        item.Build(item.config.buildTimeCost);
                    }
                    else
                    {
                        // The upgraded wall is queued like a new one and counts toward the same
                        // wall limit.
                        AddNeedBuildBuilding(item);
                        if (IsBuildQueueOverLimit(BuildQueueCategory.Wall))
                        {
                            return;
                        }
                    }
                }
            }
        }
    }



    /// <summary>
    /// Checks the 4 by 4 block whose corner is _pos, with offsets 0 to 3 on each axis. The position
    /// counts as a nature wall only if none of its 16 points is on the ground layer, and points off
    /// the map (null) do not stop it. Example: a block with one ground point returns false; a block
    /// with none returns true.
    /// </summary>
    public bool IsNatureWallPos(Vector2Int _pos)
    {
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                var newPos = _pos + new Vector2Int(i, j);
                MapPoint mapPoint = Map.I.GetMapPoint(newPos);
                if (mapPoint != null && mapPoint.biome.tilemapLayer == TilemapLayer.Ground)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the union of every city's wall positions. IsWallPos reads only this set, so it has
    /// to run after wall positions change and before GetWallConfig results are relied on.
    /// </summary>
    public void RefreshWallPosHash()
    {
        wallPosHash.Clear();
        foreach (var item in cityDatas)
        {
            wallPosHash.AddRange(item.wallPoses);
        }
    }

    public bool IsWallPos(Vector2Int _pos)
    {
        return wallPosHash.Contains(_pos);
    }

    /// <summary>
    /// Neighbours are looked up four tiles away, matching the 4 by 4 block in IsNatureWallPos. A
    /// straight run (walls on both sides along one axis, none on the other) becomes an aisle. It
    /// becomes a door instead when _pos is one of this city's doors and both neighbours belong to
    /// this same city, not just to any city. Every other shape (corner, end or junction) becomes a
    /// turret: vertical if a wall lies below, else horizontal. Example: walls to the right and
    /// below give a vertical turret; walls to the right and above give a horizontal one.
    /// </summary>
    public Config_Building GetWallConfig(CityData _cityData, Vector2Int _pos)
    {
        if (IsNatureWallPos(_pos))
        {
            return null;
        }

        if (IsWallPos(_pos + Vector2Int.left * 4) && IsWallPos(_pos + Vector2Int.right * 4) && !IsWallPos(_pos + Vector2Int.up * 4) && !IsWallPos(_pos + Vector2Int.down * 4))
        {
            if (_cityData.doorPoses.Contains(_pos) && _cityData.wallPoses.Contains(_pos + Vector2Int.left * 4) && _cityData.wallPoses.Contains(_pos + Vector2Int.right * 4))
            {
                return Config_Level.I.wallHorizontalDoorConfig;
            }
            return Config_Level.I.wallHorizontalAisleConfig;
        }

        if (IsWallPos(_pos + Vector2Int.up * 4) && IsWallPos(_pos + Vector2Int.down * 4) && !IsWallPos(_pos + Vector2Int.left * 4) && !IsWallPos(_pos + Vector2Int.right * 4))
        {
            if (_cityData.doorPoses.Contains(_pos) && _cityData.wallPoses.Contains(_pos + Vector2Int.up * 4) && _cityData.wallPoses.Contains(_pos + Vector2Int.down * 4))
            {
                return Config_Level.I.wallVerticalDoorConfig;
            }
            return Config_Level.I.wallVerticalAisleConfig;
        }

        if (IsWallPos(_pos + Vector2Int.down * 4))
        {
            return Config_Level.I.wallVerticalTurretConfig;
        }
        return Config_Level.I.wallHorizontalTurretConfig;
    }


    #endregion

    #region Buildings

    /// <summary>
    /// Road upkeep runs on two tickers: the first decides which building pairs are linked, and the
    /// second recomputes the map path of single edges. Each MapPoint's RoadCounter counts how many
    /// edges run over it, so every path change releases old points before claiming new ones.
    /// </summary>
    public void PlanRoads()
    {
        roadEdgeCreateTicker.TickOnce(Config_Level.I.roadCreateCycleHour, () =>
        {

            // Only finished land buildings are linked. Sorting by unit ID keeps the input order to
            // BuildMST the same between runs.
            var buildBuildingsByID = buildBuildings
                .Where(a => a.config.SurroundType == BuildingSurroundType.Land && a.IsBuildCompleteOrUpgradeFromBase)
                .OrderBy(a => a.unitLinker.GetID()).ToList();
            // New tree edges are keyed by their (a, b) endpoints so they can be matched against
            // held edges. A matching held edge is kept as is, together with its computed road
            // points.
            var currEdgesDict = BuildMST(buildBuildingsByID).ToDictionary(a => (a.a, a.b), a => a);

            // Drops edges that lost an endpoint and releases their road counters. i is stepped
            // back because Remove shifts the next edge into slot i.
            for (int i = 0; i < roadEdges.Count; i++)
            {
                var item = roadEdges[i];
                if (item.a == null || item.b == null)
                {
                    roadEdges.Remove(item);
                    if (item.a != null)
                    {
                        item.a.roadEdges.Remove(item);
                    }
                    foreach (var point in item.roadPoints)
                    {
                        point.RoadCounter--;
                    }
                    i--;
                }
            }

            // Second pass: held edges whose endpoint pair is not in the new tree are removed and
            // their points released. The loop walks a separate dictionary built by ToDictionary,
            // so roadEdges can be changed inside it.
            var currRoadEdgesDict = roadEdges.ToDictionary(a => (a.a, a.b), a => a);

            foreach (var edge in currRoadEdgesDict.Values)
            {
                if (!currEdgesDict.ContainsKey((edge.a, edge.b)))
                {
                    roadEdges.Remove(edge);
                    if (edge.a != null)
                    {
                        edge.a.roadEdges.Remove(edge);
                    }
                    foreach (var point in edge.roadPoints)
                    {
                        point.RoadCounter--;
                    }
                }
            }

            // New tree edges are added and registered only on their a building, which is why every
            // removal touches only a. Their path comes from the update ticker below.
            foreach (var edge in currEdgesDict.Values)
            {
                if (!currRoadEdgesDict.ContainsKey((edge.a, edge.b)))
                {
                    roadEdges.Add(edge);
                    edge.a.roadEdges.Add(edge);
                } 
            }
        });

        // Searches a path between the two door positions over points that can be road, in four
        // directions, passing twice the CrossDistance of the door offset as the length argument.
        // If either building is missing or not alive, the empty list clears the edge's road. If A*
        // returns null, the old road points stay unchanged.
        roadEdgeUpdateTicker.Tick<RoadEdge>(roadEdges, Config_Level.I.societyUpdateCycleHour, Config_Level.I.roadUpdateCycleHour, (_edge) =>
        {
            List<Vector2Int> newRoadPoses = new List<Vector2Int>();
            if (_edge.a != null && _edge.b != null && _edge.a.unitHandler.lifeStatus == LifeStatus.Alive && _edge.b.unitHandler.lifeStatus == LifeStatus.Alive)
            {
                var maxLength = Vector2IntExtend.CrossDistance(_edge.a.DoorPos - _edge.b.DoorPos);
                newRoadPoses = Map.I.FindPathAStar(_edge.a.DoorPos, _edge.b.DoorPos, (a) =>
                {
                    var mapPoint = Map.I.GetMapPoint(a);
                    return mapPoint != null && mapPoint.CanBeRoad();
                }, Map.FOUR_DIRS, maxLength * 2);
            }
            // Old points are decremented before new ones are incremented, so a point on both paths
            // ends with the same count.
            if (newRoadPoses != null)
            {
                foreach (var item in _edge.roadPoints)
                {
                    item.RoadCounter--;
                }
                _edge.roadPoints = newRoadPoses.Select(a => Map.I.GetMapPoint(a)).ToList();

                foreach (var item in _edge.roadPoints)
                {
                    item.RoadCounter++;
                }
            }
        });
    }

    /// <summary>
    /// Releases every edge's road points and detaches the edge from its a building before clearing
    /// the list. Building b needs no change, since edges are only registered on a.
    /// </summary>
    public void CancelRoads()
    {
        foreach (var item in roadEdges)
        {
            if (item.a != null)
            {
                item.a.roadEdges.Remove(item);
            }

            foreach (var point in item.roadPoints)
            {
                point.RoadCounter--;
            }
        }
        roadEdges.Clear();
    }

    /// <summary>
    /// Calls BuildRoad(100) on every road point of every edge, so a point shared by several edges
    /// is called once per edge.
    /// </summary>
    public void BuildRoads()
    {
        foreach (var item in roadEdges)
        {
            foreach (var point in item.roadPoints)
            {
                point.BuildRoad(100);
            }
        }
    }
    #endregion

    /// <summary>
    /// Returns nothing; the result is stored in centerGrid. The mean view position is taken over
    /// ViewGrids when CompleteCityData is null and over CityGrids otherwise. The ViewGrid nearest
    /// that mean wins, and strict &lt; keeps the first of equally near grids. With no ViewGrids,
    /// centerGrid is left as it was.
    /// </summary>
    public void GetCenterGrid()
    {
        List<Vector2> vector2Points = new List<Vector2>();
        if (CompleteCityData == null)
        {
            foreach (var item in ViewGrids)
            {
                vector2Points.Add(item.CenterPointViewPos);
            }
        }
        else
        {
            foreach (var item in CityGrids)
            {
                vector2Points.Add(item.CenterPointViewPos);
            }
        }
        Vector2 vector2Point = GetCenterPoint(vector2Points);
        float minDitance = float.MaxValue;
        foreach (var item in ViewGrids)
        {
            float distance = Vector2.Distance(vector2Point, item.CenterPointViewPos);
            if (distance < minDitance)
            {
                minDitance = distance;
                centerGrid = item;
            }
        }
    }

    /// <summary>
    /// Arithmetic mean of the points; null or empty input gives Vector2.zero. Example: (0,0) and
    /// (4,2) give (2,1).
    /// </summary>
    Vector2 GetCenterPoint(List<Vector2> points)
    {
        if (points == null || points.Count == 0)
        {
            return Vector2.zero;
        }

        float sumX = 0;
        float sumY = 0;

        foreach (Vector2 point in points)
        {
            sumX += point.x;
            sumY += point.y;
        }

        return new Vector2(sumX / points.Count, sumY / points.Count);
    }

    #region Intimacy

    /// <summary>
    /// Reads total intimacy through GetIntimacyToSociety, so building the title can also trigger a
    /// relationship refresh.
    /// </summary>
    public string GetSocietyRelationshipTitle(Society _target)
    {
        return Config_LocalizedText.I.uiIntimacy.Text.Text + ":" + GetIntimacyToSociety(_target).ToString();
    }

    /// <summary>
    /// Lists each intimacy part that is not zero, one per line, with positive values prefixed by +.
    /// For example, cultivated -3 shows as (-3) and faith 5 as (+5). Cultivated intimacy is cut to
    /// an int, while the other parts print as floats. The (object) cast gives both ternary branches
    /// a common type, since one branch is a string and the other a number.
    /// </summary>
    public string GetSocietyRelationshipDes(Society _target)
    {
        string des = "";

        SocietyRelationship relationship = GetRelationshipAndRefresh(_target);

        int cultivateIntimacy = (int)relationship.cultivateIntimacy;
        if (cultivateIntimacy != 0)
        {
            des += Config_LocalizedText.I.uiCultivateIntimacy.Text.Text + "(" + (cultivateIntimacy >= 0 ? "+" + cultivateIntimacy : (object)cultivateIntimacy) + ")" + "\n";
        }

        float faithIntimacy = relationship.faithIntimacy;
        if (faithIntimacy != 0)
        {
            des += Config_LocalizedText.I.uiFaithIntimacy.Text.Text + "(" + (faithIntimacy >= 0 ? "+" + faithIntimacy : (object)faithIntimacy) + ")" + "\n";
        }

        float cantSettleDleIntimacy = relationship.cantSettleDownIntimacy;
        if (cantSettleDleIntimacy != 0)
        {
            des += Config_LocalizedText.I.uiSettleDownIntimacy.Text.Text + "(" + (cantSettleDleIntimacy >= 0 ? "+" + cantSettleDleIntimacy : (object)cantSettleDleIntimacy) + ")" + "\n";
        }

        float expandIntimacy = relationship.expandIntimacy;
        if (expandIntimacy != 0)
        {
            des += Config_LocalizedText.I.uiExpandIntimacy.Text.Text + "(" + (expandIntimacy >= 0 ? "+" + expandIntimacy : (object)expandIntimacy) + ")" + "\n";
        }

        return des;
    }

    public int GetFaithIntimacy(Society _target)
    {
        // Applies only when both societies hold a non-empty faith; in every other case the result
        // is 0.
        if (currentFaith != null && !currentFaith.isEmpty && _target.currentFaith != null && !_target.currentFaith.isEmpty)
        {
            if (currentFaith != _target.currentFaith)
            {
                return Config_Level.I.differentFaithSocietyIntimacyAddition;
            }
            else
            {
                return Config_Level.I.sameFaithSocietyIntimacyAddition;
            }
        }

        return 0;
    }

    /// <summary>
    /// Does not depend on the other society. It is nonzero only for a society that has not settled
    /// and has cantSettleDown set.
    /// </summary>
    public int GetCantSettleDownIntimacy()
    {
        if (isSettleDown || !cantSettleDown)
        {
            return 0;
        }

        return Config_Level.I.cantSettleDownIntimacyAddition;
    }

    /// <summary>
    /// Applies only when all of these hold. First, this society has settled. Second, it has more
    /// than 4 humans per occupied grid by integer division, so 50 humans on 10 grids gives 5 and
    /// passes while 49 gives 4 and fails. Third, its spare buildable ground grids number fewer than
    /// twice the square root of its occupied ground grids. Fourth, its guard grids overlap the
    /// target's. Example: 16 occupied ground grids give a threshold of 8, so 20 buildable ground
    /// grids (4 spare) pass.
    /// </summary>
    public int GetCantExpandIntimacy(Society _target)
    {
        var occupyGroundCount = occupyGrids.Where(a=>a.CenterLandGroup.layer == TilemapLayer.Ground).Count();
        var occupyGroundMaxAddition = Mathf.Sqrt(occupyGroundCount)*2;
        var hasBuildableGroundCount = buildableGrids.Where(a => a.CenterLandGroup.layer == TilemapLayer.Ground).Count() - occupyGroundCount;
        if (isSettleDown && humans.Count / occupyGrids.Count > 4 && hasBuildableGroundCount < occupyGroundMaxAddition && guardGrids.Overlaps(_target.guardGrids))
        {
            return Config_Level.I.cantExpandIntimacyAddition;
        }
        return 0;
    }

    /// <summary>
    /// Derived parts are recomputed only after more than longActionDuration hours have passed since
    /// the last save, so results are cached in between. totalIntimacy is summed only here, so a
    /// ModifyIntimacy change shows in the total only after the next refresh.
    /// </summary>
    public SocietyRelationship GetRelationshipAndRefresh(Society _target)
    {
        var relation = relationshipDict.GetValueOrCreate(_target);

        var ctime = Level.I.hourTime;
        if (relation.saveHourTime + Config_Level.I.longActionDuration < ctime)
        {
            relation.saveHourTime = ctime;
            relation.faithIntimacy = GetFaithIntimacy(_target);
            relation.cantSettleDownIntimacy = GetCantSettleDownIntimacy();
            relation.expandIntimacy = GetCantExpandIntimacy(_target);

            relation.totalIntimacy = relation.cultivateIntimacy + relation.faithIntimacy + relation.cantSettleDownIntimacy + relation.expandIntimacy ;
        }
        return relation;
    }

    public int GetIntimacyToSociety(Society _target)
    {
        return (int)GetRelationshipAndRefresh(_target).totalIntimacy;
    }

    /// <summary>
    /// A society's view of itself maps to the top of intimacyRange without touching the
    /// relationship records.
    /// </summary>
    public Config_Intimacy GetIntimacyConfigToSociety(Society _target)
    {
        if (this == _target)
        {
            return ConfigTables.I.GetIntimacy(ConfigTables.I.intimacyRange.y);
        }
        else
        {
            return ConfigTables.I.GetIntimacy(GetIntimacyToSociety(_target));
        }

    }

    /// <summary>
    /// Self gives the top of moodRange, and a society with no record gives 0 without creating one,
    /// unlike the intimacy getters. The float mood is rounded to the nearest int.
    /// </summary>
    public int GetMoodToSociety(Society _target)
    {
        return Mathf.RoundToInt(this == _target ? ConfigTables.I.moodRange.y : relationshipDict.GetValueOrDefault(_target)?.mood ?? 0f);
    }

    public Config_Mood GetMoodConfigToSociety(Society _target)
    {
        return ConfigTables.I.GetMood(GetMoodToSociety(_target));
    }

    /// <summary>
    /// Mood stays inside moodRange. For example, with a range of -100 to 100, mood 90 plus 20
    /// becomes 100.
    /// </summary>
    public void ModifyMood(Society _target, float _value)
    {
        var relation = relationshipDict.GetValueOrCreate(_target);
        relation.mood = Mathf.Clamp(relation.mood + _value, ConfigTables.I.moodRange.x, ConfigTables.I.moodRange.y);

    }

    /// <summary>
    /// Moves mood toward 0 by at most _value without passing 0. Mood 5 with _value 8 becomes 0, and
    /// mood -10 with _value 3 becomes -7.
    /// </summary>
    public void MoodMoveToZero(Society _target, float _value)
    {
        var relation = relationshipDict.GetValueOrCreate(_target);
        relation.mood = Mathf.MoveTowards(relation.mood, 0, _value);

    }

    /// <summary>
    /// Changes only the cultivated part, clamped to intimacyRange. totalIntimacy picks the change
    /// up at the next refresh in GetRelationshipAndRefresh.
    /// </summary>
    public void ModifyIntimacy(Society _target, float _value)
    {
        var relation = relationshipDict.GetValueOrCreate(_target);
        relation.cultivateIntimacy = Mathf.Clamp(relation.cultivateIntimacy + _value, ConfigTables.I.intimacyRange.x, ConfigTables.I.intimacyRange.y);

    }
    #endregion
    #region Resource
    /// <summary>
    /// Besides updating each market's price from the human count, recomputes planning area
    /// livability from scratch. Every area is reset to 1 before multipliers apply, so effects do
    /// not pile up across calls.
    /// </summary>
    public void UpdatePrices()
    {
        foreach (var item in resourceMarkets)
        {
            item.UpdatePrice(humans.Count);
        }

        foreach (var item in planningAreas)
        {
            item.livability = 1;
        }
        foreach (var planningArea in planningAreas)
        {
            // Each standing building spreads over its livabilityEffectRange in eight directions.
            // The area's own grids are removed, so only neighbouring ground areas are touched,
            // each once per building thanks to Distinct. Two buildings with multiplier 0.8
            // reaching the same area leave it at 0.64.
            foreach (var item in planningArea.buildingAreas.Where(a => a.building != null))
            {
                HashSet<MapGrid> expandMapGrids = Map.I.GetExpandMapGrids(planningArea.mapGrids, item.config.livabilityEffectRange, Map.EIGHT_DIRS, null);
                foreach (var mapGrid in planningArea.mapGrids)
                {
                    expandMapGrids.Remove(mapGrid);
                }
                SocietyPlanningArea[] planningAreaSpace = expandMapGrids.Select(a => a.societyPlanningArea).Distinct().Where(a => (a != null) && (a.layer == TilemapLayer.Ground)).ToArray();
                foreach (var planningAreaItem in planningAreaSpace)
                {
                    planningAreaItem.livability *= item.config.livabilityEffectMultiply;
                }
            }
        }

        // Cities that are almost complete then scale their own ground areas by the city config's
        // resident multiplier, on top of the building effects.
        foreach (var cityData in cityDatas)
        {
            if (cityData.IsAlmostBuildComplete)
            {
                SocietyPlanningArea[] planningAreaSpace = cityData.mapGrids.Select(a => a.societyPlanningArea).Distinct().Where(a => (a != null) && (a.layer == TilemapLayer.Ground)).ToArray();
                foreach (var planningAreaItem in planningAreaSpace)
                {
                    planningAreaItem.livability *= cityData.CityConfig.residentLivabilityMultiply;
                }
            }
        }
    }

    /// <summary>
    /// Adds each listed amount to the market at that resource's index. The pickup animation plays
    /// only when a position is given.
    /// </summary>
    public void GetResources(List<SerializableKeyValue<Config_Resource, int>> _getResources, Vector3? _pos = null)
    {
        foreach (var item in _getResources)
        {
            resourceMarkets[item.key.index].PutIn(item.value);
            if (_pos != null)
            {
                Level.I.SpawnGetResourceAnim(_pos.Value, item);
            }
        }
    }

    /// <summary>
    /// True only if every requested resource has been found; an empty list gives true.
    /// </summary>
    public bool CheckResourceShow(List<Config_Resource> _requestResources)
    {
        foreach (var item in _requestResources)
        {
            if (!resourceMarkets[item.index].isFound)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True when every listed amount is held, and also for an empty list. It only checks; nothing
    /// is taken until CostResources is called.
    /// </summary>
    public bool CheckResources(List<SerializableKeyValue<Config_Resource, int>> _requestResources)
    {
        foreach (var item in _requestResources)
        {
            if (resourceMarkets[item.key.index].existingQuantity < item.value)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Counts how many times the whole list can be paid: the minimum over resources of held divided
    /// by needed, rounded down. Example: needing 3 wood and 2 stone while holding 10 and 3 gives
    /// min(3, 1) = 1. An empty list returns int.MaxValue.
    /// </summary>
    public int CheckResourcesCount(List<SerializableKeyValue<Config_Resource, int>> _requestResources)
    {
        int minCount = int.MaxValue;
        foreach (var item in _requestResources)
        {
            int hasResourceCount = resourceMarkets[item.key.index].existingQuantity;
            minCount = Mathf.Min(minCount, hasResourceCount / item.value);
        }
        return minCount;
    }

    /// <summary>
    /// Takes each amount out without checking stock itself. Callers check first, as
    /// AssignPresetOccupation does with CheckResources.
    /// </summary>
    public void CostResources(List<SerializableKeyValue<Config_Resource, int>> _requestResources, Vector3? _pos = null)
    {
        foreach (var item in _requestResources)
        {
            resourceMarkets[item.key.index].GetOut(item.value);
            if (_pos != null)
            {
                Level.I.SpawnLostResourceAnim(_pos.Value, item);
            }
        }
    }
    #endregion

    #region Occupation

    /// <summary>
    /// Adults are shuffled with the level random and kept only if they belong to this society, so
    /// equally fit adults are served in random order. Assignment then runs passes whose ratio
    /// starts at 0.1 and grows by 0.3 up to at most 1, alternating building jobs and preset jobs.
    /// This way each job type fills part of its quota before any fills all of it.
    /// </summary>
    public void UpdateOccupations()
    {
        List<Human> ramdomHumans = adults.GetNewShuffleList(Level.I.levelRandom).Where(a => a.unitLinker.GetSociety() == this).ToList();
        UpgradeOccupation(ramdomHumans);
        for (float i = 0.1f; i <= 1; i += 0.3f)
        {
          
            AssignBuildingOccupation(ramdomHumans, i);
            AssignPresetOccupation(ramdomHumans, i);
        }
    }

    /// <summary>
    /// Preset jobs give 0 while locked; otherwise presetCount plus one seat per humanCountAddition
    /// adults, when that divisor is positive. For example, presetCount 2 and addition 10 with 35
    /// adults gives 2 + 3 = 5. Other jobs give the sum of seats offered by grown-up occupied
    /// buildings.
    /// </summary>
    public int GetMaxOccupationCount(Config_Occupation _config)
    {
        if (_config.HavePreset)
        {
            if (!_config.IsUnlock(this))
            {
                return 0;
            }
            return _config.presetCount + (_config.humanCountAddition > 0 ? adults.Count / _config.humanCountAddition : 0);
        }
        else
        {
            int count = 0;
            foreach (var item in occupyBuildings)
            {
                if (item.unitLinker.IsGrowUp())
                {
                    count += item.GetOccupationSeats(_config);
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Gathers jobless humans outside a stop-work period into the shared temp array, capped at
    /// MAX_TEMP_HUMANS_COUNT.
    /// </summary>
    public void AssignPresetOccupation(List<Human> _humans, float _ratio)
    {
        m_tempHumanCount0 = 0;
        for (int i = 0; i < _humans.Count; i++)
        {
            Human human = _humans[i];
            if (human.occupationHandler.CurrentOccupation.IsEmpty && human.unitLinker.stopWorkCounter <= 0)
            {
                if (m_tempHumanCount0 >= MAX_TEMP_HUMANS_COUNT)
                {
                    break;
                }
                m_tempHumanArray0[m_tempHumanCount0++] = human;
            }
        }

        #region Assign
        if (m_tempHumanCount0 <= 0)
        {
            return;
        }
        else
        {
            m_tempOccupationDatas.Clear();
            for (int i = 0; i < ConfigTables.I.presetOccupations.Count; i++)
            {
                Config_Occupation config = ConfigTables.I.presetOccupations[i];

                // This pass's quota is the stored maximum times _ratio rounded down, but at least
                // 1 when any seat exists. For example, max 5 gives 1 at ratio 0.1 (0.5 rounds down
                // to 0) and 2 at 0.4.
                int max = 0;
                maxOccupationDict.TryGetValue(config, out max);

                int count = Mathf.FloorToInt(max * _ratio);
                //至少分配一个
                if (max > 0 && count <= 0)
                {
                    count = 1;
                }

                // Seats already held by humans in the list count against the quota, and only the
                // remainder opens for new hires.
                int occupyCount = 0;
                for (int j = 0; j < _humans.Count; j++)
                {
                    if (_humans[j].occupationHandler.CurrentOccupation == config)
                    {
                        occupyCount++;
                    }
                }

                int noUseCount = count - occupyCount;
                if (config.HavePreset && noUseCount > 0)
                {
                    m_tempOccupationDatas.Add(new SerializableKeyValue<Config_Occupation, int>(config, noUseCount));
                }
            }
            // Each idle human takes at most one job: the first open one in config order that meets
            // every condition. They must not have given it up within forgetGiveUpOccupationHour,
            // must fit its faith and attributes, their society must afford its cost, and some work
            // behavior must be able to run. Paying, filling the seat and dropping a full entry
            // (with j stepped back) happen together before the break.
            for (int i = 0; i < m_tempHumanCount0; i++)
            {
                Human human = m_tempHumanArray0[i];

                for (int j = 0; j < m_tempOccupationDatas.Count; j++)
                {
                    Config_Occupation occupation = m_tempOccupationDatas[j].key;

                    //未放弃过
                    if (human.occupationHandler.occupationCareers.FindLast(a => a.occupation == occupation && a.isGiveUp && Level.I.hourTime - a.endHour <= Config_Level.I.forgetGiveUpOccupationHour) == null)
                    {
                        if (CheckFaith(human, occupation))
                        {
                            //属性符合
                            if (occupation.attributeRequests.All(a => a.Check(human)) && human.unitLinker.GetSociety().CheckResources(occupation.resourceCosts))
                            {
                                //存在工作行为
                                if (occupation.workBehaviors.Any(a => HumanCycleBehavior_Work.CanWork(human, _workBehavior: a)))
                                {
                                    human.unitLinker.GetSociety().CostResources(occupation.resourceCosts);

                                    m_tempOccupationDatas[j].value--;
                                    human.occupationHandler.SetOccupation(m_tempOccupationDatas[j].key);

                                    if (m_tempOccupationDatas[j].value <= 0)
                                    {
                                        m_tempOccupationDatas.RemoveAt(j);
                                        j--;
                                    }
                                    break;
                                }
                            }
                        }


                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
