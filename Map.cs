using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using System.Runtime.CompilerServices;
using UnityEngine.Pool;
using UnityEngine.Tilemaps;

public partial class Map
{
    public static readonly int PATH_NODE_SIZE = 3;

    /// <summary>
    /// Assigned in Create, so it refers to the most recently created map.
    /// </summary>
    public static Map I { get; set; }

    /// <summary>
    /// The order matters to FindPath and FindPathAStar, which expand neighbours in this order:
    /// among equal choices, up is tried before left, down and right. BuildBfsOffsets reads the
    /// first four entries by index.
    /// </summary>
    public static readonly List<Vector2Int> FOUR_DIRS = new()
    {
        Vector2Int.up,
        Vector2Int.left,
        Vector2Int.down,
        Vector2Int.right,
    };

    public static readonly List<Vector2Int> DIAGONAL_FOUR_DIRS = new()
    {
        new(1, 1),
        new(-1, 1),
        new(1, -1),
        new(-1, -1),
    };

    /// <summary>
    /// The four straight directions followed by the four diagonals; passing this list to a search
    /// lets it step diagonally.
    /// </summary>
    public static readonly List<Vector2Int> EIGHT_DIRS = new()
    {
        Vector2Int.up,
        Vector2Int.left,
        Vector2Int.down,
        Vector2Int.right,
        new(1, 1),
        new(-1, 1),
        new(1, -1),
        new(-1, -1),
    };

    public MapGenerator mapGenerator;
    /// <summary>
    /// All grids in creation order (x outer, y inner), filled once by InitMapDatas and handed to
    /// mapGridUpdateTicker on each logic update.
    /// </summary>
    public List<MapGrid> gridList = new List<MapGrid>();
    /// <summary>
    /// Indexed [x, y] in cell coordinates. GetMapPoint bounds-checks against mapWidth and
    /// mapHeight; the WithoutCheck variants do not.
    /// </summary>
    public MapPoint[,] points;
    /// <summary>
    /// Indexed by grid coordinates, which are cell position divided by gridSize; a grid on the
    /// right or top edge can reach past the map.
    /// </summary>
    public MapGrid[,] grids;
    public int mapWidth;
    public int mapHeight;
    /// <summary>
    /// Path graphs for the ground and water layers. They are created at the end of InitMapDatas and
    /// given portals in InitPath, and their callbacks treat off-map cells as blocked.
    /// </summary>
    public HPAStarAsync ground_Hard;
    public HPAStarAsync water_Hard;
    public MultiLandPath multiLandPath;
    /// <summary>
    /// Spreads CycleUpdate calls over gridList across logic hours; saved as is by Serialize and
    /// replaced wholesale by Deserialize.
    /// </summary>
    public FixListTicker mapGridUpdateTicker = new();
    public DynamicListTicker activeMapPointUpdateTicker = new();
    /// <summary>
    /// Filled by MarkMapPointModified. Serialize stores full data only for these points, and every
    /// other point is rebuilt from generator data when loading.
    /// </summary>
    public HashSet<MapPoint> modifiedMapPoints = new();
    /// <summary>
    /// Paired with activeMapPointList: the hash gives constant-time duplicate checks and the list
    /// gives the ticker an ordered sequence. ActiveMapPoint and DisactiveMapPoint keep both in
    /// step.
    /// </summary>
    public HashSet<MapPoint> activeMapPointHash = new();
    public List<MapPoint> activeMapPointList = new();
    /// <summary>
    /// Saved and restored by position in Serialize and Deserialize.
    /// </summary>
    public HashSet<MapPoint> needBuildPlainPoints = new();

    /// <summary>
    /// Set in Init right after the map data exists, before path init and spawning, and set again at
    /// the end of Deserialize.
    /// </summary>
    public bool IsGenerateDone { get; set; }
    /// <summary>
    /// Spans (0, 0) to MapSize, matching the extent of the points array.
    /// </summary>
    public BoundsInt BoundsInt => new BoundsInt(Vector3Int.zero, (Vector3Int)mapGenerator.MapSize);

    public void Create()
    {
        I = this;
        mapGenerator = Level.I.GetComponent<MapGenerator>();

        BuildBfsOffsets();
    }

    /// <summary>
    /// Runs the whole new-level setup as a progress enumeration, and each stage depends on the one
    /// before it. Generator data feeds InitMapDatas, which creates the path graphs that InitPath
    /// fills, and spawning needs grids and walkability. Each sub-stage reports 0..1, and MapTo
    /// rescales that into this method's share of the bar.
    /// </summary>
    public IEnumerable<Progress> Init()
    {
        //¼ÆÊ±ÐÞ¸Ä
        StopWatch.Start();

        //´´½¨µØ¹ÖÇøÓò
        foreach (var progress in mapGenerator.Generate()) yield return progress.MapTo(0, 0.7f);
        //³õÊ¼»¯µØÍ¼Êý¾Ý
        foreach (var progress in InitMapDatas()) yield return progress.MapTo(0.7f, 0.77f);

        IsGenerateDone = true;

        //³õÊ¼»¯Â·¾¶Êý¾Ý
        foreach (var progress in InitPath()) yield return progress.MapTo(0.87f, 0.9f);


        yield return new Progress(0.9f);

        // Seeding attempts scale with area: a 300×300 map gives 90000 / 15 = 6000 tries, each at a
        // uniformly random cell with base probability 1. Blocked cells and failed nutrition or
        // biome checks produce nothing, so fewer nodes than tries appear.
        float growCount = mapWidth * mapHeight / 15f;
        ValueModifier defaultModifier = new ValueModifier();
        for (int i = 0; i < growCount; i++)
        {
            int x = Level.I.levelRandom.Next(0, mapWidth);
            int y = Level.I.levelRandom.Next(0, mapHeight);
            GrowResourceNode(points[x, y], 1, defaultModifier, true);
            yield return new Progress(i / growCount, Config_LocalizedText.I.load_SpawnPlant.Text.Text, false).MapTo(0.9f, 0.95f);
        }

        yield return new Progress(0.95f, Config_LocalizedText.I.load_SpawnPlantDone.Text.Text);

        foreach (var progress in SpawnNatureBuildings()) yield return progress.MapTo(0.95f, 0.98f);
        yield return new Progress(0.98f, Config_LocalizedText.I.load_SpawnNaturalBuildingDone.Text.Text);                
            
        foreach (var progress in SpawnNatureResourceNodes()) yield return progress.MapTo(0.98f, 1);
        yield return new Progress(1, Config_LocalizedText.I.load_SpawnNaturalResourceDone.Text.Text);
            
        //¼ÆÊ±ÐÞ¸Ä
        StopWatch.Tick();
        StopWatch.End();
    }

    /// <summary>
    /// Builds runtime structures from mapGenerator.mapPointDatas in this order: one MapPoint per
    /// cell, the grids with their summed statistics, the neighbour sets, and finally the path
    /// graphs. Both Init and DeserializeId run it, so everything it creates is recreated on every
    /// load.
    /// </summary>
    public IEnumerable<Progress> InitMapDatas()
    {
        mapWidth = mapGenerator.MapSize.x;
        mapHeight = mapGenerator.MapSize.y;
        // Replaces any earlier array, so rerunning this method discards the previous points and
        // their state.
        points = new MapPoint[mapWidth, mapHeight];
        for (int x = 0; x < mapWidth; x++)
        {
            for (int y = 0; y < mapHeight; y++)
            {
                var data = mapGenerator.mapPointDatas[x, y];
                points[x, y] = new MapPoint
                {
                    pos = new(x, y),
                    data = data
                };
                points[x, y].Init();
            }

            // Progress per column of cells, rescaled into the first 70% of this method's range.
            yield return new Progress(x / (float)mapGenerator.MapSize.x, Config_LocalizedText.I.load_AddMapGridData.Text.Text, false).MapTo(0,0.7f);
        }

        yield return new Progress(0.7f, Config_LocalizedText.I.load_AddMapGridDataDone.Text.Text);

        //³õÊ¼»¯grid
        int gridSize = Config_Level.I.gridSize;
        // Rounded up so that a partial strip at the edge still gets a grid. Width 100 with
        // gridSize 16 gives ceil(6.25) = 7 grids, and the last one covers cells 96..111, of which
        // 100..111 lie off the map.
        int gridWidth = Mathf.CeilToInt(points.GetLength(0) / (float)gridSize);
        int gridHeight = Mathf.CeilToInt(points.GetLength(1) / (float)gridSize);
        grids = new MapGrid[gridWidth, gridHeight];
        for (int i = 0; i < gridWidth; i++)
        {
            for (int j = 0; j < gridHeight; j++)
            {
                grids[i, j] = new MapGrid
                {
                    gridPos = new(i, j)
                };
                grids[i, j].Init();
                for (int x = 0; x < gridSize; x++)
                {
                    for (int y = 0; y < gridSize; y++)
                    {
                        // GetMapPoint returns null for the off-map part of an edge grid, so those
                        // cells add no biome count and no building capacity.
                        var cell = GetMapPoint(new Vector2Int(i * gridSize + x, j * gridSize + y));
                        if (cell != null)
                        {
                            // Counts how many cells of each biome the grid holds; RefreshBiomeType
                            // runs only after all cells are counted.
                            grids[i, j].mainGridData.biomeDict.Modify(cell.biome, 1);
                            grids[i, j].mainGridData.maxBuildingCount += cell.BuildingCount;


                        }
                    }
                }

                // The summed per-cell BuildingCount is divided by the full square area of the
                // grid: with gridSize 16 the divisor is 256.
                grids[i, j].mainGridData.maxBuildingCount /= gridSize * gridSize;
                grids[i, j].mainGridData.RefreshBiomeType();
                gridList.Add(grids[i, j]);

            }

            yield return new Progress(i / (float)gridWidth, Config_LocalizedText.I.load_AddMapGridData.Text.Text, false).MapTo(0.7f, 0.85f);
        }

        yield return new Progress(0.85f, Config_LocalizedText.I.load_AddMapGridDataDone.Text.Text);
        //³õÊ¼»¯grid¼äÁÚ½ÓÊÇ
        for (int i = 0; i < gridWidth; i++)
        {
            for (int j = 0; j < gridHeight; j++)
            {
                MapGrid mapGrid = grids[i, j];
                // 找出当前 mapGrid 的所有相邻 mapGrid
                int neighborDist = 1;
                // The inner bound shrinks by |dx|, which traces a diamond of Manhattan radius
                // neighborDist. Radius 1 gives the grid itself plus its four edge neighbours (5
                // grids), and radius 2 gives 13. The grid itself (dx = dy = 0) is in both sets,
                // and off-map positions drop out through GetMapGridWithGridPos.
                for (int dx = -neighborDist; dx <= neighborDist; dx++)
                {
                    for (int dy = -neighborDist + Mathf.Abs(dx); dy <= neighborDist - Mathf.Abs(dx); dy++)
                    {
                        var gridPos = new Vector2Int(i + dx, j + dy);
                        var neighborMapGrid = GetMapGridWithGridPos(gridPos);
                        // 将相邻 mapGrid 加入到 near2Grids 中
                        if (neighborMapGrid != null)
                        {
                            mapGrid.near2Grids.Add(neighborMapGrid);
                        }
                    }
                }

                neighborDist = 2;
                for (int dx = -neighborDist; dx <= neighborDist; dx++)
                {
                    for (int dy = -neighborDist + Mathf.Abs(dx); dy <= neighborDist - Mathf.Abs(dx); dy++)
                    {
                        var gridPos = new Vector2Int(i + dx, j + dy);
                        var neighborMapGrid = GetMapGridWithGridPos(gridPos);
                        // 将相邻 mapGrid 加入到 near3Grids 中
                        if (neighborMapGrid != null)
                        {
                            mapGrid.near3Grids.Add(neighborMapGrid);
                        }
                    }
                }

            }

            yield return new Progress(i / (float)gridWidth, Config_LocalizedText.I.load_UpdateMapCellData.Text.Text, false).MapTo(0.85f, 1);
        }

        //ÅÐ¶ÏÊÇ·ñÊÇ¿ÉÒÔ×ß
        ground_Hard = new("Ground_Hard", new(mapWidth, mapHeight),
            (a) =>
            {
                var cell = GetMapPoint(a);
                return cell == null || cell.IsBlock(AstarGraphName.Ground_Hard);
            }, (a) =>
            {
                var cell = GetMapPoint(a);
                return cell != null ? cell.MoveCost : -1;
            });
        water_Hard = new("Water_Hard", new(mapWidth, mapHeight),
            (a) =>
            {
                var cell = GetMapPoint(a);
                return cell == null || cell.IsBlock(AstarGraphName.Water_Hard);
            }, (a) =>
            {
                var cell = GetMapPoint(a);
                return cell != null ? cell.MoveCost : -1;
            });

        // Partitions land by each cell's biome tilemapLayer; the block callback receives its graph
        // name from MultiLandPath.
        multiLandPath = new MultiLandPath(
            new Vector2Int(mapWidth, mapHeight),
            (a) => GetMapPoint(a).biome.tilemapLayer,
            (_pos, _graph) =>
            {
                var cell = GetMapPoint(_pos);
                return cell == null || cell.IsBlock(_graph);
            });

        yield return new Progress(1f, Config_LocalizedText.I.load_UpdateMapGridDataDone.Text.Text);
    }

    /// <summary>
    /// Drives each async initialisation to completion before starting the next, in a fixed order.
    /// First come the portals of both HPA graphs, then their portal paths, then MultiLandPath
    /// lands, land portals and portal connections. One progress frame is yielded per step of each
    /// enumerator.
    /// </summary>
    public IEnumerable<Progress> InitPath()
    {
        var progressValue = 0f;
        // System.Progress<T> invokes its handler through the SynchronizationContext captured at
        // construction. progressValue holds a whole percentage: a report of 0.456 becomes 45.
        var progress = new System.Progress<float>((p) => { progressValue = (int)(p * 100); });


        foreach (var _ in ground_Hard.InitPortalsAsync(progress).AsCoroutine())
            yield return new Progress(progressValue, Config_LocalizedText.I.load_InitMapPortal_GroundHard.Text.Text, false).MapTo(0, 0.1f);
        foreach (var _ in water_Hard.InitPortalsAsync(progress).AsCoroutine())
            yield return new Progress(progressValue, Config_LocalizedText.I.load_InitMapPortal_WaterHard.Text.Text, false).MapTo(0.1f, 0.2f);

        foreach (var _ in ground_Hard.InitPortalPathsAsync(progress).AsCoroutine())
            yield return new Progress(progressValue, Config_LocalizedText.I.load_InitMapPath_GroundHard.Text.Text, false).MapTo(0.3f, 0.6f);
        foreach (var _ in water_Hard.InitPortalPathsAsync(progress).AsCoroutine())
            yield return new Progress(progressValue, Config_LocalizedText.I.load_InitMapPath_WaterHard.Text.Text, false).MapTo(0.6f, 0.9f);

        foreach (var _ in multiLandPath.InitLands(progress).AsCoroutine()) yield return new Progress(progressValue, Config_LocalizedText.I.load_MultiLandPathLoad.Text.Text).MapTo(0.9f, 0.95f);

        var dict = new Dictionary<int, int>();
        foreach (var item in multiLandPath.LandGroups)
        {
            if (!dict.ContainsKey(item.size))
            {
                dict.Add(item.size, 0);
            }

            dict[item.size]++;
        }

        foreach (var _ in multiLandPath.InitLandPortals(progress).AsCoroutine()) yield return new Progress(progressValue, Config_LocalizedText.I.load_MultiLandPathLoad.Text.Text).MapTo(0.95f, 0.98f);

        foreach (var _ in multiLandPath.InitPortalConnects(progress).AsCoroutine()) yield return new Progress(progressValue, Config_LocalizedText.I.load_MultiLandPathLoad.Text.Text).MapTo(0.98f, 1f);

        yield return new Progress(1f, Config_LocalizedText.I.load_MapGeneralDone.Text.Text);
    }

    #region ¼ÆËãµØÁ÷¶ÔÏóºÍ¸öÊýÅÄÁ÷¿éÇÐ»»Ê±¸üÐÂµØÍ¼Êý¾Ý

    /// <summary>
    /// Forwards one cell position to both HPA graphs and to the land partition, so each can record
    /// that cell again.
    /// </summary>
    public void CacheCellCost(Vector2Int _point)
    {
        ground_Hard.CacheCellCost(_point);
        water_Hard.CacheCellCost(_point);

        multiLandPath.CacheLandPoint(_point);
    }

    #endregion

    #region ×·Ñ°Â·¾¶ÏßÉÏ·¢ÏÖÐÂµÄ·¿é

    /// <summary>
    /// Matches the key string against the two graphs; any other key gives null.
    /// </summary>
    public HPAStarAsync GetHPAStar(string _key)
    {
        if (ground_Hard.key == _key) return ground_Hard;
        if (water_Hard.key == _key) return water_Hard;
        return null;
    }

    #endregion

    #region Â·¾¶Çë¿Î

    /// <summary>
    /// Resolves the graph by key, then asks that graph for the request with the given id.
    /// </summary>
    public ABPathResult GetABPathFindRequest(string _key,
        int _id)
    {
        var hpaStar = GetHPAStar(_key);
        return hpaStar.GetPathFindRequest(_id);
    }

    public LandPathResult GetLandPathFindRequest(int _id)
    {
        return multiLandPath.GetPathFindRequest(_id);
    }

    #endregion

    /// <summary>
    /// Each logic tick runs random resource growth, the grid and active-point tickers, and then
    /// path updates. When Game.IsProfile is set, each half runs only while its key is held: F8 for
    /// map updates, F10 for paths.
    /// </summary>
    public void LogicUpdate()
    {
        if (!Game.IsProfile || Input.GetKey(KeyCode.F8))
        {
            var defaultModifier = new ValueModifier();
            // Growth probability for one cell over a whole map update cycle.
            var rate = Config_Level.I.growResourceNodeEachHour * Config_Level.I.mapUpdateCycleHour;

            // The divisor spreads one update cycle over every cell, so the number of random picks
            // grows with elapsed logic hours and map area. The loop runs while i is below
            // tickCount, so a fractional count such as 2.3 gives three picks.
            var tickCount = Level.LogicHour / (Config_Level.I.mapUpdateCycleHour / mapWidth / mapHeight);
            for (int i = 0; i < tickCount; i++)
            {
                int x = Level.I.levelRandom.Next(0, mapWidth);
                int y = Level.I.levelRandom.Next(0, mapHeight);
                var mapPoint = points[x, y];
                GrowResourceNode(mapPoint, rate, defaultModifier, false);
            }


            mapGridUpdateTicker.Tick(gridList, Level.LogicHour, Config_Level.I.mapGridUpdateCycleHour, (a) => { a.CycleUpdate(); });

            activeMapPointUpdateTicker.Tick(activeMapPointList, Level.LogicHour, Config_Level.I.activeMapUpdateCycleHour, (a) => { a.CycleUpdate_Active(); });
        }

        if (!Game.IsProfile || Input.GetKey(KeyCode.F10))
        {
            HPAStarLogicUpdate();
        }
    }

    #region Â·¾¶ÕÒÕÒÕÒ

    public void HPAStarLogicUpdate()
    {
        ground_Hard.LogicUpdate();
        water_Hard.LogicUpdate();

        multiLandPath.LogicUpdate();
    }

    #endregion

    #region È¾É«ÂóÆ¬ÐÞ¸ÄÊ¼ÖÕ²»½»»¥

    /// <summary>
    /// Registers a point whose state must be saved; Serialize writes only the points in this set in
    /// full.
    /// </summary>
    public void MarkMapPointModified(MapPoint _cell)
    {
        modifiedMapPoints.Add(_cell);
    }

    #endregion

    #region »î¶¯µÄ¸ñ×Ó½»»¥ÐÑÐÑ

    /// <summary>
    /// Adds to the hash first, so a point that is already active is not appended to the list a
    /// second time.
    /// </summary>
    public void ActiveMapPoint(MapPoint _cell)
    {
        if (!activeMapPointHash.Add(_cell))
        {
            return;
        }

        activeMapPointList.Add(_cell);
    }

    /// <summary>
    /// Removing a point that is not active leaves both collections unchanged; List.Remove scans the
    /// list linearly.
    /// </summary>
    public void DisactiveMapPoint(MapPoint _cell)
    {
        activeMapPointHash.Remove(_cell);
        activeMapPointList.Remove(_cell);
    }

    #endregion

    #region ÕÒµØÍ¼Êý¾Ý

    /// <summary>
    /// Returns null for any position outside 0..mapWidth-1 by 0..mapHeight-1; callers here treat
    /// null as blocked or off the map.
    /// </summary>
    public MapPoint GetMapPoint(Vector2Int _pos)
    {
        var x = _pos.x;
        var y = _pos.y;
        if (x < 0 || y < 0 || x >= mapWidth || y >= mapHeight)
        {
            return null;
        }

        return points[x, y];
    }


    /// <summary>
    /// Skips the bounds test, so an off-map position throws IndexOutOfRangeException.
    /// </summary>
    public MapPoint GetMapPointWithoutCheck(Vector2Int _pos)
    {
        return points[_pos.x, _pos.y];
    }

    /// <summary>
    /// Collects the existing points at the offsets ForEachInFourDir produces for a (_range, _range)
    /// extent around _pos. Off-map offsets are dropped, so the list is shorter near the edges.
    /// </summary>
    public List<MapPoint> GetMapPointsWithDistance(Vector2Int _pos, int _range)
    {
        var result = new List<MapPoint>();
        Vector2IntExtend.ForEachInFourDir(new Vector2Int(_range, _range), a =>
        {
            var mapPoint = GetMapPoint(_pos + a);
            if (mapPoint != null)
            {
                result.Add(mapPoint);
            }
        });

        return result;
    }

    /// <summary>
    /// Maps a cell to its grid by integer division: with gridSize 16, cell (35, 7) falls in grid
    /// (2, 0). Negative and off-map positions return null before the division, so truncation never
    /// meets a negative value.
    /// </summary>
    public MapGrid GetMapGridWithPos(Vector2Int _pos)
    {
        if (_pos.x < 0 || _pos.y < 0 || _pos.x >= mapWidth || _pos.y >= mapHeight)
        {
            return null;
        }

        var divedPos = _pos / Config_Level.I.gridSize;
        return grids[divedPos.x, divedPos.y];
    }

    public MapGrid GetMapGridWithPosWithoutCheck(Vector2Int _pos)
    {
        var divedPos = _pos / Config_Level.I.gridSize;
        return grids[divedPos.x, divedPos.y];
    }

    /// <summary>
    /// The bounds come from the grids array rather than the map size, so edge grids that reach past
    /// the map are still found.
    /// </summary>
    public MapGrid GetMapGridWithGridPos(Vector2Int _gridPos)
    {
        if (_gridPos.x < 0 || _gridPos.y < 0 || _gridPos.x >= grids.GetLength(0) || _gridPos.y >= grids.GetLength(1))
        {
            return null;
        }

        return grids[_gridPos.x, _gridPos.y];
    }
    
    public MapGrid GetMapGridWithGridPosWithoutCheck(Vector2Int _gridPos)
    {
        return grids[_gridPos.x, _gridPos.y];
    }

    /// <summary>
    /// Converts a cell range into a grid count and adds one, so that grids only partly inside the
    /// range are included: range 20 with gridSize 16 gives (int)(1.25 + 1) = 2. Each offset is
    /// scaled back to cells before GetMapGridWithPos, so the offsets land in distinct grids and
    /// off-map ones are skipped.
    /// </summary>
    public List<MapGrid> GetMapGridsWithDistance(Vector2Int _pos, float _range)
    {
        var result = new List<MapGrid>();
        int dist = (int)(_range / Config_Level.I.gridSize + 1);
        Vector2IntExtend.ForEachInFourDir(new Vector2Int(dist, dist), a =>
        {
            var mapGrid = GetMapGridWithPos(_pos + a * Config_Level.I.gridSize);
            if (mapGrid != null)
            {
                result.Add(mapGrid);
            }
        });


        return result;
    }

    /// <summary>
    /// Same scheme as GetMapGridsWithDistance, with a separate grid count per axis: size (40, 10)
    /// with gridSize 16 gives (3, 1).
    /// </summary>
    public List<MapGrid> GetMapGridsWithSize(Vector2Int _pos, Vector2Int _size)
    {
        var result = new List<MapGrid>();
        int dist1 = _size.x / Config_Level.I.gridSize + 1;
        int dist2 = _size.y / Config_Level.I.gridSize + 1;
        Vector2IntExtend.ForEachInFourDir(new Vector2Int(dist1, dist2), a =>
        {
            var mapGrid = GetMapGridWithPos(_pos + a * Config_Level.I.gridSize);
            if (mapGrid != null)
            {
                result.Add(mapGrid);
            }
        });
        return result;
    }


    /// <summary>
    /// Returns null when _pos is off the map. Counts 2 and 3 return the grid's own near2Grids and
    /// near3Grids objects, so changing the result changes the stored neighbour set. Count 1 and
    /// larger counts build a new set.
    /// </summary>
    public HashSet<MapGrid> GetMapGridsWithCount(Vector2Int _pos, int _gridCount)
    {
        var mainGrid = GetMapGridWithPos(_pos);

        if (mainGrid == null)
        {
            return null;
        }

        switch (_gridCount)
        {
            case 1:
                return new()
                {
                    mainGrid
                };
            case 2:
                return mainGrid.near2Grids;
            case 3:
                return mainGrid.near3Grids;
            default:
                // Larger counts walk a diamond of Manhattan radius _gridCount - 1, measured in
                // grids and stepped from _pos in whole grid widths; count 4 reaches three grids
                // out along each axis.
                var range = _gridCount - 1;
                var gridSize = Config_Level.I.gridSize;
                var allPoses = new HashSet<MapGrid>(1 + 3 * range * (range + 1));
                int pivotX = _pos.x;
                int pivotY = _pos.y;
                for (int x = -range; x <= range; x++)
                {
                    int absX = x < 0 ? -x : x;
                    int y1 = -range + absX;
                    int y2 = range - absX;
                    int _x = x * gridSize;
                    for (int y = y1; y <= y2; y++)
                    {
                        var grid = GetMapGridWithPos(new(pivotX + _x, pivotY + y * gridSize));
                        if (grid != null)
                        {
                            allPoses.Add(grid);
                        }
                    }
                }

                return allPoses;
        }
    }

    /// <summary>
    /// Grows the set by _expand rings. Each round iterates a snapshot of the result, so grids added
    /// in one round spread only in the next. A grid rejected by _filter is never added and so never
    /// spreads. One interior grid, two rounds and FOUR_DIRS give a 13-grid diamond.
    /// </summary>
    public HashSet<MapGrid> GetExpandMapGrids(
        IEnumerable<MapGrid> _grids,
        int _expand, List<Vector2Int> _expandDirs,
        Func<MapGrid, bool> _filter = null)
    {
        var result = new HashSet<MapGrid>(_grids);
        IntExtend.ForEach(_expand, _ =>
        {
            foreach (var grid in result.ToList())
            {
                _expandDirs.ForEach(a =>
                {
                    var newGridPos = a + grid.gridPos;
                    var newGrid = GetMapGridWithGridPos(newGridPos);
                    if (newGrid != null)
                    {
                        if (result.Contains(newGrid)) return;
                        var suc = _filter?.Invoke(newGrid) ?? true;
                        if (suc)
                        {
                            result.Add(newGrid);
                        }
                    }
                });
            }
        });

        return result;
    }

    /// <summary>
    /// Returns the neighbours of the set that lie outside it and pass _filter. The result is a List
    /// with no duplicate check, so a grid bordering several content grids appears once per
    /// bordering grid.
    /// </summary>
    public List<MapGrid> GetOutlineMapGrids(
        IEnumerable<MapGrid> _grids,
        List<Vector2Int> _expandDirs,
        Func<MapGrid, bool> _filter = null)
    {
        var contentGrids = new HashSet<MapGrid>(_grids);
        var outlineGrids = new List<MapGrid>();
        foreach (var grid in contentGrids)
        {
            _expandDirs.ForEach(a =>
            {
                var newGridPos = a + grid.gridPos;
                var newGrid = GetMapGridWithGridPos(newGridPos);
                if (newGrid != null)
                {
                    if (contentGrids.Contains(newGrid)) return;
                    var suc = _filter?.Invoke(newGrid) ?? true;
                    if (suc)
                    {
                        outlineGrids.Add(newGrid);
                    }
                }
            });
        }

        return outlineGrids;
    }
    #endregion

    /// <summary>
    /// Moves a unit's registration from its old position to its new one, and either position may be
    /// null. First, when the pivot grids differ, movable units (Human, Beast, Derivant, Ship) move
    /// between the two grids' unit and type lists for _world. Then, for the main world only, cell
    /// state is updated. Movable units adjust movableUnitCount, while resource nodes, buildings and
    /// rituals clear and stamp occupancy on their footprint cells and call OnCellChange on each.
    /// Any other world returns before this footprint work.
    /// </summary>
    public void ChangePos(Config_World _world, UnitBase _unit, Vector2Int? _beforePos, Vector2Int? _afterPos = null, bool _isDeserialize = false)
    {
        if (_world == null) return;

        // Grids are resolved without bounds checks, so any position that is given must be on the
        // map.
        var beforeMapGrid = _beforePos != null ? GetMapGridWithPosWithoutCheck(_beforePos.Value) : null;
        var afterMapGrid = _afterPos != null ? GetMapGridWithPosWithoutCheck(_afterPos.Value) : null;
        var beforeWorldData = beforeMapGrid?.GetWorldData(_world);
        var afterWorldData = afterMapGrid?.GetWorldData(_world);

        // Comparing the world data objects skips the list moves when the unit stays inside one
        // grid.
        if (beforeWorldData != afterWorldData)
        {
            if (_unit is Human || _unit is Beast || _unit is Derivant || _unit is Ship)
            {
                beforeWorldData?.units.Remove(_unit);
                afterWorldData?.units.Add(_unit);
            }

            switch (_unit)
            {
                case Human human:
                    beforeWorldData?.humans.Remove(human);
                    afterWorldData?.humans.Add(human);
                    break;
                case Beast beast:
                    beforeWorldData?.beasts.Remove(beast);
                    afterWorldData?.beasts.Add(beast);
                    break;
                case Derivant derivant:
                    beforeWorldData?.derivants.Remove(derivant);
                    afterWorldData?.derivants.Add(derivant);
                    break;
                case Ship ship:
                    beforeWorldData?.ships.Remove(ship);
                    afterWorldData?.ships.Add(ship);
                    break;
            }

        }

        switch (_unit)
        {
            case Human _:
            case Beast _:
            case Derivant _:
            case Ship _:
                {
                    // This return leaves the whole method, not only the switch; nothing follows
                    // the switch.
                    if (_world != Config_Level.I.mainWorld) return;

                    if (_beforePos.HasValue)
                    {
                        GetMapPointWithoutCheck(_beforePos.Value).MainWorldData.movableUnitCount--;
                    }

                    if (_afterPos.HasValue)
                    {
                        GetMapPointWithoutCheck(_afterPos.Value).MainWorldData.movableUnitCount++;
                    }

                    break;
                }
            // Resource nodes are listed only in the world data of their pivot grid, and that world
            // data is dereferenced directly whenever the matching position is given.
            case ResourceNode resourceNode:
                {
                    if (_world != Config_Level.I.mainWorld) return;

                    if (_beforePos.HasValue)
                    {
                        beforeWorldData.resourceNodes.Remove(resourceNode);
                        beforeWorldData.units.Remove(resourceNode);

                        foreach (var point in resourceNode.config.GetAllPoses(_beforePos.Value))
                        {
                            var mapPoint = GetMapPoint(point);
                            var mapPointWorld = mapPoint.MainWorldData;
                            // A freed footprint cell loses its stable unit and occupancy before
                            // OnCellChange; _isDeserialize is passed through unchanged.
                            mapPointWorld.stableUnit = null;
                            mapPointWorld.occupyType = OccupyType.None;
                            mapPoint.OnCellChange(_isDeserialize);
                        }
                    }

                    if (_afterPos.HasValue)
                    {
                        afterWorldData.resourceNodes.Add(resourceNode);
                        afterWorldData.units.Add(resourceNode);

                        foreach (var point in resourceNode.config.GetAllPoses(_afterPos.Value))
                        {
                            var mapPoint = GetMapPoint(point);
                            var mapPointWorld = mapPoint.MainWorldData;
                            // Clear resets the cell's main-world data before the node claims the
                            // cell; obstacle configs mark the cell as Rock and all others as Tree.
                            mapPointWorld.Clear();
                            mapPointWorld.stableUnit = resourceNode;
                            mapPointWorld.occupyType = resourceNode.config.isObstacle ? OccupyType.Rock : OccupyType.Tree;
                            mapPoint.OnCellChange(_isDeserialize);
                        }
                    }

                    break;
                }
            // Buildings mark four kinds of cells (content, side, top, bottom) and are listed in
            // every grid their footprint touches, while resource nodes are listed only in their
            // pivot grid.
            case Building building:
                {
                    if (_world != Config_Level.I.mainWorld) return;

                    if (_beforePos.HasValue)
                    {
                        foreach (var p in building.config.GetContentPoses(_beforePos.Value))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.stableUnit = null;
                            mapPointWorld.occupyType = OccupyType.None;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var p in building.config.GetSidePoses(_beforePos.Value))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.stableUnit = null;
                            mapPointWorld.occupyType = OccupyType.None;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var p in building.config.GetTopPoses(_beforePos.Value))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.stableUnit = null;
                            mapPointWorld.occupyType = OccupyType.None;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var p in building.config.GetBottomPoses(_beforePos.Value))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.stableUnit = null;
                            mapPointWorld.occupyType = OccupyType.None;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        // Space-requesting buildings also count toward each touched grid's
                        // currentBuildingCount, so removal must decrement every grid it
                        // incremented.
                        foreach (var mapGrid in building.config.GetAllGrids(_beforePos.Value))
                        {
                            var worldData = mapGrid.GetWorldData(_world);
                            worldData.buildings.Remove(building);
                            worldData.units.Remove(building);
                            if (building.config.isRequestSpaceBuilding)
                            {
                                worldData.currentBuildingCount--;
                            }
                        }

                        building.mapGrids.Clear();
                        // Neutral buildings are tracked only in the pivot grid's world data.
                        if (building.config.IsNeutral)
                        {
                            beforeWorldData.neutralBuildings.Remove(building);
                        }
                        
                        // Fired once after removal and once after placement, so a move raises
                        // OnBuildingChange twice.
                        Level.I.LevelLinker.OnBuildingChange?.Invoke();
                    }

                    if (_afterPos.HasValue)
                    {
                        // Content cells get Clear and the building as their stable unit but keep
                        // the occupancy Clear leaves; the block-matrix pass below sets it.
                        foreach (var p in building.config.GetContentPoses(_afterPos.Value))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.Clear();
                            mapPointWorld.stableUnit = building;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var p in building.config.GetSidePoses(_afterPos.Value))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.Clear();
                            mapPointWorld.stableUnit = building;
                            mapPointWorld.occupyType = OccupyType.Building_Outside_Side;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var p in building.config.GetTopPoses(_afterPos.Value))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.Clear();
                            mapPointWorld.stableUnit = building;
                            mapPointWorld.occupyType = OccupyType.Building_Outside_Top;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var p in building.config.GetBottomPoses(_afterPos.Value))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.Clear();
                            mapPointWorld.stableUnit = building;
                            mapPointWorld.occupyType = OccupyType.Building_Outside_Bottom;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var mapGrid in building.config.GetAllGrids(_afterPos.Value))
                        {
                            var worldData = mapGrid.GetWorldData(_world);
                            worldData.buildings.Add(building);
                            worldData.units.Add(building);
                            building.mapGrids.Add(mapGrid);
                            if (building.config.isRequestSpaceBuilding)
                            {
                                worldData.currentBuildingCount++;
                            }
                        }

                        // Runs last, so it overrides the earlier occupancy of every cell inside
                        // the width×height box starting at _afterPos. A true entry in
                        // blockMatrix.matrix[x].array[y] marks Constructing_Outside and a false
                        // entry marks Building, and OnCellChange is called again on those cells.
                        for (int x = 0; x < building.config.blockMatrix.Width; x++)
                        {
                            for (int y = 0; y < building.config.blockMatrix.Height; y++)
                            {
                                var point = (_afterPos.Value + new Vector2Int(x, y));
                                var mapPoint = GetMapPoint(point);
                                bool isBlock = building.config.blockMatrix.matrix[x].array[y];
                                mapPoint.MainWorldData.occupyType = isBlock ? OccupyType.Constructing_Outside : OccupyType.Building;
                                mapPoint.OnCellChange(_isDeserialize);
                            }
                        }

                        if (building.config.IsNeutral)
                        {
                            afterWorldData.neutralBuildings.Add(building);
                        }
                        
                        Level.I.LevelLinker.OnBuildingChange?.Invoke();
                    }

                    break;
                }
            case Ritual ritual:
                {
                    if (_world != Config_Level.I.mainWorld) return;

                    if (_beforePos.HasValue)
                    {
                        // The ritual footprint is cleared with the same margin argument 1 that
                        // placement uses.
                        foreach (var p in ritual.config.GetAllPoses(_beforePos.Value, 1))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.stableUnit = null;
                            mapPointWorld.occupyType = OccupyType.None;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var mapGrid in ritual.config.GetAllGrids(_beforePos.Value))
                        {
                            var worldData = mapGrid.GetWorldData(_world);
                            worldData.rituals.Remove(ritual);
                            worldData.units.Remove(ritual);
                        }

                        ritual.mapGrids.Clear();
                    }

                    if (_afterPos.HasValue)
                    {
                        // Every cell of the margin-1 footprint is first marked Ritual_Outside; the
                        // loop below then overwrites the size.x × size.y core with
                        // Constructing_Outside.
                        foreach (var p in ritual.config.GetAllPoses(_afterPos.Value, 1))
                        {
                            var mapPoint = GetMapPoint(p);
                            var mapPointWorld = mapPoint.MainWorldData;
                            mapPointWorld.Clear();
                            mapPointWorld.stableUnit = ritual;
                            mapPointWorld.occupyType = OccupyType.Ritual_Outside;
                            mapPoint.OnCellChange(_isDeserialize);
                        }

                        foreach (var mapGrid in ritual.config.GetAllGrids(_afterPos.Value))
                        {
                            var worldData = mapGrid.GetWorldData(_world);
                            worldData.rituals.Add(ritual);
                            worldData.units.Add(ritual);
                            ritual.mapGrids.Add(mapGrid);
                        }

                        for (int _x = 0; _x < ritual.config.size.x; _x++)
                        {
                            for (int _y = 0; _y < ritual.config.size.y; _y++)
                            {
                                var point = (_afterPos.Value + new Vector2Int(_x, _y));
                                var mapPoint = GetMapPoint(point);
                                var isBlock = true;
                                mapPoint.MainWorldData.occupyType = isBlock ? OccupyType.Constructing_Outside : OccupyType.Building;
                                mapPoint.OnCellChange(_isDeserialize);
                            }
                        }
                    }

                    break;
                }
        }
    }

    #region ¸ù¾Ý×ø±ê·¶Î§»ñÈ¡µ¥Î»

    #region ¸ù¾ùÊýÐÞ¸Ä

    /// <summary>
    /// Candidate grids come from GetMapGridsWithDistance, and each human's PivotPos is then tested
    /// against _range with Vector2IntExtend.CrossDistance. ChangePos keeps a human in one grid's
    /// list at a time, so no duplicate set is used.
    /// </summary>
    public List<Human> GetCrossRangeHumans(Config_World _world, Vector2Int _pos, int _range)
    {
        var results = new List<Human>();
        var mapGrids = GetMapGridsWithDistance(_pos, _range);
        foreach (var mapGrid in mapGrids)
        {
            var humans = mapGrid.GetWorldData(_world).humans;
            for (int i = 0; i < humans.Count; i++)
            {
                var human = humans[i];
                if (Vector2IntExtend.CrossDistance(human.PivotPos - _pos) <= _range)
                {
                    results.Add(human);
                }
            }
        }

        return results;
    }

    public List<Beast> GetCrossRangeBeasts(Config_World _world, Vector2Int _pos, int _range)
    {
        var results = new List<Beast>();
        var mapGrids = GetMapGridsWithDistance(_pos, _range);
        foreach (var mapGrid in mapGrids)
        {
            var beasts = mapGrid.GetWorldData(_world).beasts;
            for (int i = 0; i < beasts.Count; i++)
            {
                var beast = beasts[i];
                if (Vector2IntExtend.CrossDistance(beast.PivotPos - _pos) <= _range)
                {
                    results.Add(beast);
                }
            }
        }

        return results;
    }
    
    public List<ResourceNode> GetCrossRangeResourceNodes(Config_World _world, Vector2Int _pos, int _range)
    {
        var results = new List<ResourceNode>();
        var mapGrids = GetMapGridsWithDistance(_pos, _range);
        foreach (var mapGrid in mapGrids)
        {
            var resourceNodes = mapGrid.GetWorldData(_world).resourceNodes;
            for (int i = 0; i < resourceNodes.Count; i++)
            {
                var resourceNode = resourceNodes[i];
                if (Vector2IntExtend.CrossDistance(resourceNode.PivotPos - _pos) <= _range)
                {
                    results.Add(resourceNode);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Buildings sit in every grid they overlap, so a pooled HashSet drops repeats, and distance is
    /// measured from unitLinker.GetCenterPos rather than the pivot. CollectionPool hands out a
    /// cleared set, and once Release returns it to the pool the set must not be used again.
    /// </summary>
    public List<Building> GetCrossRangeBuildings(Config_World _world, Vector2Int _pos, int _range)
    {
        var results = new List<Building>();

        var set = CollectionPool<HashSet<Building>, Building>.Get();
        var mapGrids = GetMapGridsWithDistance(_pos, _range);
        foreach (var mapGrid in mapGrids)
        {
            var buildings = mapGrid.GetWorldData(_world).buildings;
            for (int i = 0; i < buildings.Count; i++)
            {
                var building = buildings[i];
                if (!set.Add(building)) continue;

                if (Vector2IntExtend.CrossDistance(building.unitLinker.GetCenterPos() - _pos) <= _range)
                {
                    results.Add(building);
                }
            }
        }

        CollectionPool<HashSet<Building>, Building>.Release(set);


        return results;
    }

    /// <summary>
    /// Distance is measured from the ritual's center, as for buildings.
    /// </summary>
    public List<Ritual> GetCrossRangeRituals(Config_World _world, Vector2Int _pos, int _range)
    {
        var results = new List<Ritual>();

        var mapGrids = GetMapGridsWithDistance(_pos, _range);
        foreach (var mapGrid in mapGrids)
        {
            var rituals = mapGrid.GetWorldData(_world).rituals;
            for (int i = 0; i < rituals.Count; i++)
            {
                var ritual = rituals[i];
                if (Vector2IntExtend.CrossDistance(ritual.unitLinker.GetCenterPos() - _pos) <= _range)
                {
                    results.Add(ritual);
                }
            }
        }

        return results;
    }
    #endregion

    /// <summary>
    /// ½»²æÅÐ¶¨
    /// </summary>
    public List<UnitBase> GetCrossRangeUnits(UnitSelector _unitSelector, Vector2Int _pos, float _range, Func<UnitBase, bool> _filter = null)
    {
        var results = new List<UnitBase>();
        // Spans every world of the selector. The set drops units returned by more than one world
        // or grid before _filter and SelectUnit run, so each unit is tested once. Each inner call
        // takes its own pooled set, so the nesting does not share state.
        var overlappedUnits = CollectionPool<HashSet<UnitBase>, UnitBase>.Get();
        foreach (var world in _unitSelector.Worlds)
        {
            var candidates = GetCrossRangeUnits(world, _unitSelector.basicType, _pos, _range);
            for (int i = 0; i < candidates.Count; i++)
            {
                var unit = candidates[i];
                if (!overlappedUnits.Add(unit)) continue;
                if ((_filter?.Invoke(unit) ?? true) &&
                                 unit.SelectUnit(_unitSelector))
                {
                    results.Add(unit);
                }
            }
        }

        CollectionPool<HashSet<UnitBase>, UnitBase>.Release(overlappedUnits);


        return results;
    }

    /// <summary>
    /// ½»²æÅÐ¶¨
    /// </summary>
    public List<UnitBase> GetCrossRangeUnits(UnitChecker _unitChecker, Vector2Int _pos, float _range, Func<UnitBase, bool> _filter = null)
    {
        var results = new List<UnitBase>();
        // Same as the UnitSelector overload, but the final test is unitLinker.CheckUnit with the
        // whole checker.
        var overlappedUnits = CollectionPool<HashSet<UnitBase>, UnitBase>.Get();
        foreach (var world in _unitChecker.unitSelector.Worlds)
        {
            var candidates = GetCrossRangeUnits(world, _unitChecker.unitSelector.basicType, _pos, _range);
            for (int i = 0; i < candidates.Count; i++)
            {
                var unit = candidates[i];
                if (!overlappedUnits.Add(unit)) continue;
                if ((_filter?.Invoke(unit) ?? true) &&
                    unit.unitLinker.CheckUnit(_unitChecker))
                {
                    results.Add(unit);
                }
            }
        }

        CollectionPool<HashSet<UnitBase>, UnitBase>.Release(overlappedUnits);


        return results;
    }

    /// <summary>
    /// ½»²æÅÐ¶¨
    /// </summary>
    public List<UnitBase> GetCrossRangeUnits(Config_World _world, Vector2Int _pos, float _range)
    {
        var results = new List<UnitBase>();
        // A unit spanning several grids appears in each grid's list; the pooled set keeps the
        // first occurrence and skips the rest. Distance uses CenterPos.
        var overlappedUnits = CollectionPool<HashSet<UnitBase>, UnitBase>.Get();
        var mapGrids = GetMapGridsWithDistance(_pos, _range);
        foreach (var mapGrid in mapGrids)
        {
            var units = mapGrid.GetWorldData(_world).units;
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (!overlappedUnits.Add(unit)) continue;
                if (Vector2IntExtend.CrossDistance(unit.CenterPos - _pos) <= _range)
                {
                    results.Add(unit);
                }
            }
        }

        CollectionPool<HashSet<UnitBase>, UnitBase>.Release(overlappedUnits);

        return results;
    }

    /// <summary>
    /// ½»²æÅÐ¶¨
    /// </summary>
    public List<UnitBase> GetCrossRangeUnits(Config_World _world, UnitBasicType _basicType, Vector2Int _pos, float _range)
    {
        var results = new List<UnitBase>();
        // Same as the overload above, but it reads only the list for _basicType from each grid's
        // world data.
        var overlappedUnits = CollectionPool<HashSet<UnitBase>, UnitBase>.Get();
        var mapGrids = GetMapGridsWithDistance(_pos, _range);
        foreach (var mapGrid in mapGrids)
        {
            var units = mapGrid.GetWorldData(_world).GetUnits(_basicType);
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (!overlappedUnits.Add(unit)) continue;
                if (Vector2IntExtend.CrossDistance(unit.CenterPos - _pos) <= _range)
                {
                    results.Add(unit);
                }
            }
        }

        CollectionPool<HashSet<UnitBase>, UnitBase>.Release(overlappedUnits);
        return results;
    }

    /// <summary>
    /// ·½¸ñ¹æÔò²éÕÒ
    /// </summary>
    public List<UnitBase> GetGridUnits(Config_World _world, UnitBasicType _basicType, Vector2Int _pos, int _range = 1)
    {
        var results = new List<UnitBase>();
        // There is no distance test: every unit of _basicType in the grids chosen by
        // GetMapGridsWithCount is returned once.
        var overlappedUnits = CollectionPool<HashSet<UnitBase>, UnitBase>.Get();
        var mapGrids = GetMapGridsWithCount(_pos, _range);
        foreach (var mapGrid in mapGrids)
        {
            var units = mapGrid.GetWorldData(_world).GetUnits(_basicType);
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                if (!overlappedUnits.Add(unit)) continue;

                results.Add(unit);
            }
        }

        CollectionPool<HashSet<UnitBase>, UnitBase>.Release(overlappedUnits);

        return results;
    }

    #endregion

    #region mapgrid bfsËÑË÷ÓÅ»¯


    /// <summary>
    /// Number of precomputed BFS offset lists; larger distances passed to the nearest-unit methods
    /// are clamped to this.
    /// </summary>
    public const int MAX_BFS_DISTANCE = 5;


    /// <summary>
    /// bfsOffsets[i] lists grid offsets in breadth-first order from (0, 0), so scanning a list
    /// front to back visits nearer grids first.
    /// </summary>
    public List<Vector2Int>[] bfsOffsets;




    /// <summary>
    /// Ô¤¼ÆËãËùÓÐ¿ÉÄÜµÄ²ãÁ¿Æ«ÒÆ£¨×¥Öú¹¥»÷·½Î§»á¼õÇá¼ÆËãÁ¿£©
    /// </summary>
    public void BuildBfsOffsets()
    {
        // A cell is expanded only while its Manhattan length is below i - 1, so list i holds every
        // offset of length up to i - 1. For i = 3, the origin and the four length-1 offsets expand
        // and expansion stops at length 2, giving 1 + 4 + 8 = 13 offsets. Lists 0 and 1 contain
        // only the origin.
        bfsOffsets = new List<Vector2Int>[MAX_BFS_DISTANCE];

        for (int i = 0; i < MAX_BFS_DISTANCE; i++)
        {
            bfsOffsets[i] = new List<Vector2Int>();
            var visited = new HashSet<Vector2Int>();
            var queue = new Queue<Vector2Int>();

            queue.Enqueue(Vector2Int.zero);
            visited.Add(Vector2Int.zero);

            while (queue.Count > 0)
            {
                var pos = queue.Dequeue();
                bfsOffsets[i].Add(pos);

                if (Mathf.Abs(pos.x) + Mathf.Abs(pos.y) < i - 1)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        var next = pos + FOUR_DIRS[j];
                        if (visited.Add(next))
                        {
                            queue.Enqueue(next);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Calls _action on the humans of each grid's main world data, grid by grid in BFS order, and
    /// stops at the first true return. _maxGridDistance picks the offset list: 3 selects
    /// bfsOffsets[2], values above 5 clamp to bfsOffsets[4], and zero or less gives bfsOffsets[0].
    /// Within a grid the order is list order, so the walk is nearest-first by grid only.
    /// </summary>
    public void ActionOnNearestHumans(
        Vector2Int _pos, int _maxGridDistance,
        Func<Human, bool> _action)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                int count = mapGrid.mainGridData.humans.Count;
                for (int j = 0; j < count; j++)
                {
                    Human human = mapGrid.mainGridData.humans[j];

                    var isEnd = _action.Invoke(human);
                    if (isEnd)
                        return;
                }
            }
        }
    }

    /// <summary>
    /// Same walk over resource nodes; GrowResourceNode passes an action that always returns false,
    /// so every node in range is visited.
    /// </summary>
    public void ActionOnNearestResourceNodes(
        Vector2Int _pos, int _maxGridDistance,
        Func<ResourceNode, bool> _action)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                int count = mapGrid.mainGridData.resourceNodes.Count;
                for (int j = 0; j < count; j++)
                {
                    ResourceNode resourceNode = mapGrid.mainGridData.resourceNodes[j];

                    var isEnd = _action.Invoke(resourceNode);
                    if (isEnd)
                        return;
                }
            }
        }
    }


    /// <summary>
    /// Same walk over the main world data's beasts; a true return from the action ends it.
    /// </summary>
    public void ActionOnNearestBeasts(
        Vector2Int _pos, int _maxGridDistance,
        Func<Beast, bool> _action)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                int count = mapGrid.mainGridData.beasts.Count;
                for (int j = 0; j < count; j++)
                {
                    Beast beast = mapGrid.mainGridData.beasts[j];

                    var isEnd = _action.Invoke(beast);
                    if (isEnd)
                        return;
                }
            }
        }
    }

    /// <summary>
    /// Buildings appear in every grid they overlap, so _action can be called more than once for the
    /// same building.
    /// </summary>
    public void ActionOnNearestBuildings(
        Vector2Int _pos, int _maxGridDistance,
        Func<Building, bool> _action)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                int count = mapGrid.mainGridData.buildings.Count;
                for (int j = 0; j < count; j++)
                {
                    Building building = mapGrid.mainGridData.buildings[j];

                    var isEnd = _action.Invoke(building);
                    if (isEnd)
                        return;
                }
            }
        }
    }

    #region ÕÒ×î½üµÄµ¥Î»

    /// <summary>
    /// Returns the first human passing _filter in BFS grid order, or null once the chosen offset
    /// list is exhausted; _filter is invoked without a null check.
    /// </summary>
    public Human GetNearestHuman(
        Vector2Int _pos, int _maxGridDistance,
        Func<Human, bool> _filter)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                int count = mapGrid.mainGridData.humans.Count;
                for (int j = 0; j < count; j++)
                {
                    Human human = mapGrid.mainGridData.humans[j];

                    var isRight = _filter.Invoke(human);

                    if (isRight)
                    {
                        return human;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same search over the resource nodes of the main world data.
    /// </summary>
    public ResourceNode GetNearestResourceNode(
        Vector2Int _pos, int _maxGridDistance,
        Func<ResourceNode, bool> _filter)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                int count = mapGrid.mainGridData.resourceNodes.Count;
                for (int j = 0; j < count; j++)
                {
                    ResourceNode resourceNode = mapGrid.mainGridData.resourceNodes[j];

                    var isRight = _filter.Invoke(resourceNode);

                    if (isRight)
                    {
                        return resourceNode;
                    }
                }
            }
        }

        return null;
    }

    public Beast GetNearestBeast(Vector2Int _pos, int _maxGridDistance,
        Func<Beast, bool> _filter)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                int count = mapGrid.mainGridData.beasts.Count;
                for (int j = 0; j < count; j++)
                {
                    Beast beast = mapGrid.mainGridData.beasts[j];

                    var isRight = _filter.Invoke(beast);

                    if (isRight)
                    {
                        return beast;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A building spanning several grids can be offered to _filter once per grid it overlaps.
    /// </summary>
    public Building GetNearestBuilding(Vector2Int _pos, int _maxGridDistance,
        Func<Building, bool> _filter)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                int count = mapGrid.mainGridData.buildings.Count;
                for (int j = 0; j < count; j++)
                {
                    Building building = mapGrid.mainGridData.buildings[j];

                    var isRight = _filter.Invoke(building);

                    if (isRight)
                    {
                        return building;
                    }
                }
            }
        }

        return null;
    }




    /// <summary>
    /// Filters whole grids first with _gridFilter, then walks the grid's needBuildRoadPoint set.
    /// HashSet enumeration order is unspecified, so which point wins inside one grid does not
    /// depend on its position.
    /// </summary>
    public MapPoint GetNearestNeedBuildPoint(Vector2Int _pos, int _maxGridDistance, Func<MapGrid, bool> _gridFilter,
        Func<MapPoint, bool> _pointFilter)
    {
        var distIndex = Mathf.Max(0, Mathf.Min(MAX_BFS_DISTANCE, _maxGridDistance) - 1);
        var offsets = bfsOffsets[distIndex];

        int offsetCount = offsets.Count;
        int gridSize = Config_Level.I.gridSize;

        for (int distIndex2 = 0; distIndex2 < offsetCount; distIndex2++)
        {
            Vector2Int offset = offsets[distIndex2];
            var mapGrid = GetMapGridWithPos(_pos + offset * gridSize);

            if (mapGrid != null)
            {
                if ((_gridFilter.Invoke(mapGrid)))
                {
                    var set = mapGrid.mainGridData.needBuildRoadPoint;
                    foreach (var point in set)
                    {
                        var isRight = _pointFilter.Invoke(point);
                        if (isRight)
                        {
                            return point;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// ¼ÆËãÒ»¸öµãÓëÒ»¸öÊµÊýÏàÁÚµÄ±ßÁâ×îÐ¡¾àÀë£¨Æ½·½£©
    /// </summary>
    public float GetPointToRectangleDistanceSquare(Vector2 _pos, Vector2 _leftDownPos, Vector2 _rightUpPos)
    {
        // On each axis the gap is the larger of the distance below the left or bottom edge and the
        // distance above the right or top edge, clamped at zero. Point (5, 5) against rectangle
        // (7, 1)-(9, 3) gives dx = 2 and dy = 2, so the result is 8; any point inside the
        // rectangle gives 0.
        float dx = Math.Max(Math.Max(_leftDownPos.x - _pos.x, 0), (_pos.x - _rightUpPos.x));
        float dy = Math.Max((_leftDownPos.y - _pos.y), 0);
        dy = Math.Max(dy, (_pos.y - _rightUpPos.y));

        return dx * dx + dy * dy;
    }
    
    /// <summary>
    /// ÈÝÒ×±ä±ä¾Í°²È«ÔËÐÐ
    /// </summary>
    public List<UnitBase> GetStraightRangeUnits(List<Config_World> _worlds, Vector2Int _pos, float _range)
    {
        // The grid search radius is widened by √2: range 10 becomes 15 cells. Units from all
        // worlds and grids are merged with Distinct. A unit is kept when the rectangle around its
        // CenterPos, with half size BlockSize / 2 rounded to integers, lies within _range;
        // BlockSize (4, 4) gives half size (2, 2).
        var mapGrids = GetMapGridsWithDistance(_pos, Mathf.CeilToInt(_range * Mathf.Sqrt(2)));
        float rangeSquare = _range * _range;
        return mapGrids.SelectMany(a =>
            {
                List<UnitBase> units = new();
                foreach (var world in _worlds)
                {
                    units.AddRange(a.GetWorldData(world).units);
                }

                return units;
            }).Distinct().Where((a) =>
        {
            var centerPos = a.CenterPos;
            Vector2 targetHalfSize = (Vector2Int.RoundToInt((Vector2)a.BlockSize / 2f));
            var pointDistSquare = GetPointToRectangleDistanceSquare(_pos, centerPos - targetHalfSize, centerPos + targetHalfSize);

            return pointDistSquare <= rangeSquare;
        }).ToList();
    }

    public List<Human> GetStraightRangeHumans(Config_World _world, Vector2Int _pos, float _range)
    {
        // Tests the pivot cell by squared Euclidean distance, so no square root is taken. A human
        // is listed in only one grid, so no Distinct is needed.
        var mapGrids = GetMapGridsWithDistance(_pos, Mathf.CeilToInt(_range * Mathf.Sqrt(2)));
        float rangeSquare = _range * _range;
        return mapGrids.SelectMany(a => a.GetWorldData(_world).humans).Where((a) =>
        {
            return (a.PivotPos - _pos).sqrMagnitude <= rangeSquare;
        }).ToList();
    }
    
    public List<ResourceNode> GetStraightRangeResourceNodes(Config_World _world, Vector2Int _pos, float _range)
    {
        var mapGrids = GetMapGridsWithDistance(_pos, Mathf.CeilToInt(_range * Mathf.Sqrt(2)));
        float rangeSquare = _range * _range;
        return mapGrids.SelectMany(a => a.GetWorldData(_world).resourceNodes).Where((a) =>
        {
            return (a.PivotPos - _pos).sqrMagnitude <= rangeSquare;
        }).ToList();
    }

    #region ¼ÆËã·¶Î§        
    /// <summary>
    /// ¹æÔò·½¸ñ
    /// </summary>
    public List<MapPoint> GetStraightRangeCells(Vector2Int _pos, float _range)
    {
        // Candidate offsets come from RangePosesInEightDir over a (ceil(range), ceil(range))
        // extent and are then kept only inside the circle. Range 2.5 gives extent 3 and limit
        // 6.25, so offset (2, 1) with 5 is kept and (2, 2) with 8 is dropped.
        int cellDist = Mathf.CeilToInt(_range);
        float rangeSquare = _range * _range;

        return Vector2IntExtend.RangePosesInEightDir(new Vector2Int(cellDist, cellDist)).Select((a) =>
               {
                   var cell = GetMapPoint(_pos + a);

                   return cell;
               }).Where((a) =>
               {
                   return a != null && (a.pos - _pos).sqrMagnitude <= rangeSquare;
               }).ToList();
    }

    #endregion



    #endregion

    #endregion

    #region mapgridÍ¬²½

    #region Éú³ÉÖ²Îï

    /// <summary>
    /// Rolls _prob, adjusted by the global and society growth modifiers, to place one resource node
    /// on _mapPoint. On success it picks a node type by weight for the cell's biome and derives the
    /// available nutrition from the cell's fertility. It then subtracts crowding by nearby nodes
    /// and spawns only if the nutrition need, the biome check and the whole footprint pass; any
    /// failure returns silently.
    /// </summary>
    public void GrowResourceNode(MapPoint _mapPoint, float _prob, ValueModifier _nutritionModifier, bool _withoutAnim, OnceEffectCallback _callBack = null)
    {
        var mapGrid = GetMapGridWithPos(_mapPoint.pos);

        var growProbModifier = AbilityControl.AbilityLinker.resourceNodeGrowSpeed;
        if (mapGrid.society != null)
        {
            growProbModifier += mapGrid.society.societyLinker.resourceNodeGrowSpeed;
        }

        _prob = growProbModifier.Modify(_prob);
        if (!_mapPoint.IsResouceNodeBlock && Level.I.levelRandom.Random(_prob))
        {
            var dict = ConfigTables.I.nutritionGrowResourceNodeDict.GetValueOrDefault(_mapPoint.biome);
            if (dict == null) return;

            var node = dict.Choose((a) => a.weight, Level.I.levelRandom);

            // Normalises fertility into the biome's range: a biome range of (20, 80) with
            // fertility 50 gives 0.5. Mathf.Lerp clamps its factor to 0..1, so fertility outside
            // the range yields the nearer end of nutritionRange.
            var fer = (float)(_mapPoint.data.fertility - _mapPoint.biome.fertility.x) / (_mapPoint.biome.fertility.y - _mapPoint.biome.fertility.x);
            var nutrition = Mathf.Lerp(_mapPoint.biome.nutritionRange.x, _mapPoint.biome.nutritionRange.y, fer);

            var nutritionModifier = _nutritionModifier;
            if (mapGrid.society != null)
            {
                nutritionModifier += mapGrid.society.societyLinker.resourceNodeDensity;
            }

            nutrition = nutritionModifier.Modify(nutrition);

            // The search depth is the largest nutrition effect range rounded up to whole grids;
            // the callback returns false so that every node is visited.
            ActionOnNearestResourceNodes(_mapPoint.pos,
                Mathf.CeilToInt((float)ConfigTables.I.maxNutritionEffectRange / Config_Level.I.gridSize),
                (resourceNode) =>
            {
                // Each nearby node removes up to 30% of its needNutrition, falling off with
                // squared distance. A squared distance of 4 against an effect range of 4 gives (1
                // - 4/16) × 0.3 = 0.225; beyond the range the factor is 0.
                float reduce = Mathf.Max(0, 1 - (float)(_mapPoint.pos - resourceNode.PivotPos).sqrMagnitude / (resourceNode.config.nutritionEffectRange * resourceNode.config.nutritionEffectRange)) * 0.3f;
                nutrition -= resourceNode.config.needNutrition * reduce;
                return false;
            });

            // A node type whose needNutrition is 0 or below skips the nutrition test.
            if (node.needNutrition > 0 && node.needNutrition > nutrition) return;


            if (!node.CheckBiome(_mapPoint.pos)) return;

            // Every footprint cell must be on the map and free of resource-node blocking; the
            // first failure cancels the spawn.
            foreach (var pos in node.GetAllPoses(_mapPoint.pos))
            {
                var mapPoint = GetMapPoint(pos);
                if (mapPoint == null) return;
                if (mapPoint.IsResouceNodeBlock) return;
            }

            UnitControl.I.SpawnResourceNode(_mapPoint.pos, node, _withoutAnim, _callBack);
        }
    }

    #endregion

    #region Éú³É½¨Öþ
    private IEnumerable<Progress> SpawnNatureBuildings()
    {
        // Appends a null entry that carries the unused share of probability. Ratios 0.1 and 0.2
        // leave 0.7 for null, and when the ratios sum above 1 the null weight is 0. Each grid
        // draws once through Choose, weighted by ratio. A chosen building tries spawnCount
        // placements inside that grid, and each spot found is built at once with its full build
        // time.
        var buildingSpawnRatios = ConfigTables.I.buildings.Where(a => a.isNatureSpawn).Select(_building => (_building, _building.spawnRatio)).ToList();
        float sum = buildingSpawnRatios.Sum(a => a.Item2);
        buildingSpawnRatios.Add((null, Mathf.Max(0, 1 - sum)));
        for (int i = 0; i < grids.GetLength(0); i++)
        {
            for (int j = 0; j < grids.GetLength(1); j++)
            {
                var mapGrid = grids[i, j];
                var build = buildingSpawnRatios.Choose(a => a.Item2, Level.I.levelRandom);
                if (build.Item1 != null)
                {
                    for (int _ = 0; _ < build.Item1.spawnCount; _++)
                    {
                        var poses = GetNewBuildingPos(new List<MapGrid>() { mapGrid }, build.Item1, null, null);
                        if (poses != null)
                        {
                            UnitControl.I.SpawnNewBuilding(poses.Value, build.Item1).Build(build.Item1.buildTimeCost); //×ÔÈ»·ÅÖÃµÄ½¨Öþ²»ÐèÒªÏû¼õ×ÊÔ´£¬Ö±½ÓÈËÎª½¨Öþ
                        }
                    }
                }
            }

            // Raw 0..1 progress; Init rescales it with MapTo.
            yield return new Progress(i / (float)grids.GetLength(0), Config_LocalizedText.I.load_SpawnNaturalBuilding.Text.Text, false);
        }
    }

    /// <summary>
    /// Éú³É×ÔÈ»×ÊÔ´
    /// </summary>
    private IEnumerable<Progress> SpawnNatureResourceNodes()
    {
        // Same ratio scheme as for buildings. Placement needs only the chosen cell to exist and
        // not be resource-node blocked, and the nodes spawn with the no-animation flag set.
        var resourceNodeSpawnRatios = ConfigTables.I.resourceNodes.Where(a => a.isRandomSpawn).Select(_resourceNode => (_resourceNode, _resourceNode.spawnRatio)).ToList();
        float sum = resourceNodeSpawnRatios.Sum(a => a.Item2);
        resourceNodeSpawnRatios.Add((null, Mathf.Max(0, 1 - sum)));
        for (int i = 0; i < grids.GetLength(0); i++)
        {
            for (int j = 0; j < grids.GetLength(1); j++)
            {
                var mapGrid = grids[i, j];
                var resourceNode = resourceNodeSpawnRatios.Choose(a => a.Item2, Level.I.levelRandom).Item1;
                if (resourceNode != null)
                {
                    for (int _ = 0; _ < resourceNode.spawnCount; _++)
                    {
                        var poses = GetRandomPos(new List<MapGrid>() { mapGrid }, _pos => !(GetMapPoint(_pos)?.IsResouceNodeBlock ?? true));
                        if (poses != null)
                        {
                            UnitControl.I.SpawnResourceNode(poses.Value, resourceNode, true);
                        }
                    }
                }
            }

            yield return new Progress(i / (float)grids.GetLength(0), Config_LocalizedText.I.load_SpawnNaturalResource.Text.Text, false);
        }
    }
    #endregion
    /// <summary>
    /// ÕÒ³öÓÐ¿ÕÏÐ½¨Öþµã
    /// </summary>
    public Building FindUnassignedBuilding(Config_World _world, IEnumerable<MapGrid> _mapGrids, Config_Building _config, Society _society,
        Func<Building, bool> _filter = null)
    {
        // Scans grids in the given order and returns the first building that passes
        // CanAssignedBuilding and then _filter, or null.
        foreach (var mapGrid in _mapGrids)
        {
            var nearBuildings = mapGrid.GetWorldData(_world).buildings;
            foreach (var building in nearBuildings)
            {
                if (!CanAssignedBuilding(building, _config, _society))
                {
                    continue;
                }

                if ((_filter?.Invoke(building) ?? true))
                {
                    return building;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// ÊÇ·ñ¿ÉÒÔÒ»¸ö½¨Öþ¹é×ôµ½Éç»áÀ­£¿
    /// </summary>
    public bool CanAssignedBuilding(Building _building, Config_Building _config, Society _society)
    {
        // Rejects in this order. First, for an occupied config with a society, any grid of the
        // building that lies outside the society's wildGrids. Next, a building that has an owner
        // or a different config. Last, a building whose SocietyOwner is another society. A null
        // _society skips the first and last checks.
        if (_society != null && _config.IsOccupied &&
            _building.mapGrids.Any(_grid => !_society.wildGrids.Contains(_grid)))
        {
            return false;
        }

        if (!_building.WithoutOwner ||
            _building.config != _config)
        {
            return false;
        }
        //¾ö¶¨ÊÇ·ñ¹é×ô
        if (_building.SocietyOwner != null && _society != null && _building.SocietyOwner != _society)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A world is at war while a living society in it is at war; no new invasion starts there then.
    /// </summary>
    public bool IsWarWorld(Config_World _world)
    {
        return SocietyControl.I.societies.Exists(a => a.isAlive && a.World == _world && a.IsWar);
    }

    public bool CanBuild(Config_World _world, Vector2Int _pos, Config_Building _config)
    {
        // The footprint with margin argument 1 must lie fully on the map, and each cell's
        // SpawnBlockLevel must be below the config's spawnBlockLevel; an equal level counts as
        // blocked.
        foreach (var p in _config.GetAllPoses(_pos, 1))
        {
            var mapPoint = GetMapPoint(p);
            if (mapPoint == null)
            {
                return false;
            }

            if (_config.spawnBlockLevel <= mapPoint.SpawnBlockLevel)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs the cheap per-cell tests first, then grid capacity, then a path search, and the
    /// config's own CanWildBuildInPos last.
    /// </summary>
    public bool CanWildBuild(Vector2Int _pos, Config_Building _config, Society _society, Vector2Int? _builderPos = null)
    {
        foreach (var p in _config.GetAllPoses(_pos, 1))
        {
            var mapPoint = GetMapPoint(p);
            if (mapPoint == null)
            {
                return false;
            }

            if (_config.spawnBlockLevel <= mapPoint.SpawnBlockLevel)
            {
                return false;
            }

            // p / 4 * 4 snaps to the 4-cell block holding the cell: (13, 6) becomes (12, 4). Wall
            // configs skip this test.
            if (_society != null && !_config.IsWall &&
                _society.IsWallPos(p / 4 * 4))
            {
                return false;
            }
        }

        foreach (var mapGrid in _config.GetAllGrids(_pos))
        {
            // A space-requesting building needs at least one remaining slot in every grid it
            // touches.
            if (_config.isRequestSpaceBuilding && mapGrid.mainGridData.GetRemainBuildingCount(_society) < 1)
            {
                return false;
            }
        }

        // Applies only when a builder position is given: the builder must be able to reach within
        // BlockSize of the building centre on the ground layer, under IsMovePathBlock's cost
        // budget.
        if (_builderPos != null && IsMovePathBlock(TilemapLayer.Ground, _builderPos.Value, _pos + _config.size / 2, _config.BlockSize))
        {
            return false;
        }

        return _config.CanWildBuildInPos(_society, _pos);
    }

    /// <summary>
    /// A cell passes if it holds a plan-stage building or has SpawnBlockLevel 3 or less. Other
    /// building cells, free cells above 3 and off-map cells reject, and the config's biome check
    /// decides last.
    /// </summary>
    public bool CanWildBuildRitual(Vector2Int _pos, Config_Ritual _config)
    {
        foreach (var p in _config.GetAllPoses(_pos, 1))
        {
            var mapPoint = GetMapPoint(p);
            if (mapPoint == null)
            {
                return false;
            }

            if (mapPoint.IsBuilding)
            {
                if (mapPoint.Building.IsPlanStage)
                {
                    continue;
                }

                if (mapPoint.SpawnBlockLevel <= 3)
                {
                    continue;
                }
                return false;
            }
            else if (mapPoint.SpawnBlockLevel > 3)
            {
                return false;
            }
        }

        return _config.CheckBiome(_pos);
    }

    /// <summary>
    /// Æð¾¢µØµãÑ°ÕÒ
    /// </summary>
    public Vector2Int? GetNewBuildingPos(IEnumerable<MapGrid> _mapGrids, Config_Building _config, Society _society, Func<Vector2Int, bool> _filter = null)
    {
        // Grids are tried in descending order of remaining building capacity; OrderByDescending is
        // stable, so grids with equal capacity keep their input order.
        if (!_config.CanBuild(_society))
        {
            return null;
        }
        return GetRandomPos(_mapGrids.OrderByDescending(a => a.mainGridData.GetRemainBuildingCount(_society)),
            _pos => (CanWildBuild(_pos, _config, _society) && (_filter?.Invoke(_pos) ?? true)));
    }

    public Vector2Int? GetRandomPos(IEnumerable<MapGrid> _mapGrids, Func<Vector2Int, bool> _filter)
    {
        // Samples a sparse lattice rather than every cell: a random start, then every fifth cell
        // on each axis. With gridSize 16 and start (2, 3), the offsets are x in {2, 7, 12} and y
        // in {3, 8, 13}, nine positions. The same shuffled offsets are reused for every grid
        // relative to its PivotPointPos, and the first position passing _filter wins.
        int actionCount = 5;
        var start = Level.I.levelRandom.Range(Vector2Int.zero, Vector2Int.one * actionCount);
        List<Vector2Int> offsets = new();
        for (int x = start.x; x < Config_Level.I.gridSize; x += actionCount)
        {
            for (int y = start.y; y < Config_Level.I.gridSize; y += actionCount)
            {
                offsets.Add(new Vector2Int(x, y));
            }
        }

        offsets = offsets.Shuffle(Level.I.levelRandom);
        foreach (var _mapGrid in _mapGrids)
        {
            foreach (var offset in offsets)
            {
                var _pos = _mapGrid.PivotPointPos + offset;
                var result = (_filter?.Invoke(_pos) ?? true);
                if (result)
                {
                    return _pos;
                }
            }
        }

        return null;
    }

    #endregion

    /// <summary>
    /// Off-map positions count as blocked.
    /// </summary>
    public bool IsMoveHardBlock(Vector2Int _pos, TilemapLayer _tilemapLayer = TilemapLayer.Ground)
    {
        var cell = GetMapPoint(_pos);

        var block = cell == null || cell.IsMoveHardBlock(_tilemapLayer);
        return block;
    }

    /// <summary>
    /// Off-map positions count as blocked; _checker is passed on to the cell's soft-block test.
    /// </summary>
    public bool IsMoveSoftBlock(Vector2Int _pos, TilemapLayer _tilemapLayer, UnitBase _checker = null)
    {
        var cell = GetMapPoint(_pos);

        var block = cell == null || cell.IsMoveSoftBlock(_tilemapLayer, _checker);
        return block;
    }

    #region AÐÇ¼ô×ö

    /// <summary>
    /// Queues a request on the matching graph; masks other than Ground_Hard and Water_Hard return
    /// null.
    /// </summary>
    public ABPathResult RegisterPathRequest(AstarGraphName _mask, Vector2Int _start, Vector2Int _end,
        Vector2Int _size, bool _nearst)
    {
        ABPathResult result = null;
        switch (_mask)
        {
            case AstarGraphName.Ground_Hard:
                result = ground_Hard.RegisterPathRequest(_start, _end, _size, _nearst);
                break;
            case AstarGraphName.Water_Hard:
                result = water_Hard.RegisterPathRequest(_start, _end, _size, _nearst);
                break;
        }

        return result;
    }

    /// <summary>
    /// Runs a search with request id 0 on the matching graph; any other mask returns null.
    /// </summary>
    public ABPathResult FindPath(AstarGraphName _mask, Vector2Int _start, Vector2Int _end,
        Vector2Int _size, bool _nearst)
    {
        ABPathResult result = null;
        switch (_mask)
        {
            case AstarGraphName.Ground_Hard:
                result = ground_Hard.FindPath(0, _start, _end, _size, _nearst);
                break;
            case AstarGraphName.Water_Hard:
                result = water_Hard.FindPath(0, _start, _end, _size, _nearst);
                break;
        }

        return result;
    }

    #endregion

    #region µØÁ÷Çè×ö

    public LandPathResult RegisterPathRequest(Vector2Int _start, Vector2Int _end, UnitBase _holder)
    {
        return multiLandPath.RegisterPathRequest(_start, _end, _holder);
    }

    #endregion

    /// <summary>
    /// Breadth-first search through FindPath. The goal is any cell within _nearDistance of the
    /// target on each axis, and only on-map cells that are not hard-blocked on _tilemapLayer are
    /// expanded.
    /// </summary>
    public List<Vector2Int> FindMovePath(Vector2Int _startPos, Vector2Int _targetPos, Vector2Int _nearDistance,
        List<Vector2Int> _dirs, Vector2Int _size, int _maxCost, TilemapLayer _tilemapLayer)
    {
        return FindPath(
            _startPos,
            (a) => Mathf.Abs(a.x - _targetPos.x) <= _nearDistance.x && Mathf.Abs(a.y - _targetPos.y) <= _nearDistance.y,
            (a) => !(GetMapPoint(a)?.IsMoveHardBlock(_tilemapLayer) ?? true),
            _dirs,
            _size,
            _maxCost);
    }

    /// <summary>
    /// Grid A* with a step cost of 1 plus a penalty of 2 for each change of direction, so
    /// straighter routes win at equal length. The start cell is not tested with _throughFunc. It
    /// returns null when the open set empties or when the node taken next has a gCost above
    /// _maxCost.
    /// </summary>
    public List<Vector2Int> FindPathAStar(
    Vector2Int _start,
    Vector2Int _targetPos,
    Func<Vector2Int, bool> _throughFunc,
    List<Vector2Int> _dirs,
    int _maxCost)
    {
        // 启发式函数（曼哈顿距离）
        int Heuristic(Vector2Int a, Vector2Int b)
        {
            return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
        }

        // 转弯惩罚
        int TurnPenalty(Vector2Int prevDir, Vector2Int newDir)
        {
            if (prevDir == Vector2Int.zero) return 0; // 起点无方向
            return prevDir == newDir ? 0 : 2;        // 转弯惩罚=2
        }

        // 回溯路径
        List<Vector2Int> BuildPath(Node end)
        {
            var path = new List<Vector2Int>();
            var current = end;
            while (current != null)
            {
                path.Add(current.pos);
                current = current.parent;
            }
            path.Reverse();
            return path;
        }

        var openSet = new PriorityQueue<Node>();// 开放列表 (待探索点)
        var closedSet = new HashSet<Vector2Int>();// 关闭列表 (已探索点)
        var nodeMap = new Dictionary<Vector2Int, Node>();// 快速查找节点(用于更新路径)

        // 创建起始节点
        var startNode = new Node(_start, 0, Heuristic(_start, _targetPos), null, Vector2Int.zero);
        nodeMap[_start] = startNode;
        openSet.Enqueue(startNode);

        while (openSet.Count > 0)
        {
            var currentNode = openSet.Dequeue();

            if (currentNode.gCost > _maxCost)
            {
                return null;
            }

            // 找到目标返回路径
            if (currentNode.pos == _targetPos)
                return BuildPath(currentNode);

            closedSet.Add(currentNode.pos);

            // 探索所有可能方向
            foreach (var dir in _dirs)
            {
                var neighborPos = currentNode.pos + dir;
                // Closed cells are skipped, so a node is never reopened once it has been expanded.
                if (!_throughFunc(neighborPos) || closedSet.Contains(neighborPos))
                    continue;

                // 计算新g值
                int turnPenalty = TurnPenalty(currentNode.dir, dir);
                // Moving right twice and then up costs 1 + 1 + (1 + 2) = 5, while going right, up,
                // right costs 1 + 3 + 3 = 7.
                int gCost = currentNode.gCost + 1 + turnPenalty;// 移动消耗1 + 转弯惩罚
                int hCost = Heuristic(neighborPos, _targetPos);// 计算h值

                // 检查是否已在开放列表中
                if (!nodeMap.TryGetValue(neighborPos, out var neighborNode))
                {
                    // 新节点直接加入
                    neighborNode = new Node(neighborPos, gCost, hCost, currentNode, dir);
                    nodeMap[neighborPos] = neighborNode;
                    openSet.Enqueue(neighborNode);
                }
                else if (gCost < neighborNode.gCost)
                {
                    // 更新已存在节点的路径
                    neighborNode.gCost = gCost;
                    // Only a cheaper path reaches here, and a lower gCost can only raise a node's
                    // priority, so Update's sift-up alone restores heap order.
                    neighborNode.parent = currentNode;
                    neighborNode.dir = dir;
                    // 更新优先级队列中的节点位置
                    openSet.Update(neighborNode);
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Searches outward from _pos over the four directions, one cell a step, for the first cell
    /// that satisfies _passFunc.
    /// </summary>
    public List<Vector2Int> FindPath(Vector2Int _pos, Func<Vector2Int, bool> _passFunc)
    {
        // Uses a cost cap of 1000 and no through test, so it expands through any on-map cell.
        return FindPath(_pos, _passFunc, null, FOUR_DIRS, Vector2Int.one, 1000);
    }

    /// <summary>
    /// Breadth-first search: stack serves as a FIFO queue (taken from index 0, added at the end),
    /// and path_UsedPoses queues each position at most once. _passFunc is tested before
    /// _throughFunc, so a goal cell need not be passable and the start itself can be the result. A
    /// cell is expanded only if it passes _throughFunc and its Cost is within _maxCost. Each step
    /// moves dir × _size: up with size (2, 2) jumps two cells and adds 2 to the cost.
    /// </summary>
    public List<Vector2Int> FindPath(Vector2Int _pos,
        Func<Vector2Int, bool> _passFunc, Func<Vector2Int, bool> _throughFunc, List<Vector2Int> _dirs,
        Vector2Int _size, int _maxCost)
    {
        HashSet<Vector2Int> path_UsedPoses = new() { _pos };
        List<AStarSearchPoint> stack = new List<AStarSearchPoint>() { new AStarSearchPoint() { pos = _pos } };



        while (stack.Count > 0)
        {
            var current = stack[0];

            if (_passFunc(current.pos))
            {
                List<Vector2Int> finalList = new();

                current.GetPath(finalList);

                return finalList;
            }

            if ((_throughFunc?.Invoke(current.pos) ?? true) && current.Cost <= _maxCost)
            {
                foreach (var dir in _dirs)
                {
                    var newTurnDir = dir * _size;
                    var newPos = current.pos + newTurnDir;
                    if (path_UsedPoses.Contains(newPos)) continue;
                    // Off-map targets are never queued, so the search stays inside the map.
                    if (GetMapPoint(newPos) == null) continue;
                    var newPoint = new AStarSearchPoint()
                    {
                        pos = newPos,
                        lastPos = current,
                        cost = current.cost + newTurnDir.magnitude,
                    };
                    stack.Add(newPoint);
                    path_UsedPoses.Add(newPos);
                }
            }

            // RemoveAt(0) shifts the whole list, so each dequeue is linear in the queue length.
            stack.RemoveAt(0);
        }

        return null;
    }

    /// <summary>
    /// Searches with the BFS FindPath for the nearest cell that is not soft-blocked on _layer and
    /// not rejected by _extraBlockFunc, and returns the last position of the path found. When
    /// nothing is found within _maxCost it returns _pos unchanged.
    /// </summary>
    public Vector2Int FindNearestStandablePos(TilemapLayer _layer, Vector2Int _pos, Vector2Int? _size = null, int _maxCost = 1000, Func<Vector2Int, bool> _extraBlockFunc = null, UnitBase _checker = null)
    {
        Func<Vector2Int, bool> blockFunc;
        if (_extraBlockFunc == null)
        {
            blockFunc = (a) =>
            {
                var isBlock = IsMoveSoftBlock(a, _layer, _checker);
                return !isBlock;
            };
        }
        else
        {
            blockFunc = (a) =>
            {
                var isBlock = IsMoveSoftBlock(a, _layer, _checker);
                return !isBlock && !_extraBlockFunc.Invoke(a);
            };
        }

        var path = FindPath(_pos, blockFunc, null, FOUR_DIRS, _size ?? Vector2Int.one, _maxCost);
        if (path == null)
        {
            return _pos;
        }

        return path.LastOrDefault();
    }

    /// <summary>
    /// The budget is the cross distance between the two points plus 20. A search that fails within
    /// this budget counts as blocked, so a long detour is reported as blocked too.
    /// </summary>
    public bool IsMovePathBlock(TilemapLayer _tilemapLayer, Vector2Int _startPos, Vector2Int _targetPos, Vector2Int _nearDistance)
    {
        var path = FindMovePath(_startPos, _targetPos, _nearDistance, FOUR_DIRS, Vector2Int.one, (_startPos - _targetPos).CrossDistance() + 20, _tilemapLayer);

        return path == null;

    }

    /// <summary>
    /// Saves to &lt;parent&gt;/Map as one protobuf Data object. Only modifiedMapPoints are stored
    /// in full, and the other points are rebuilt from generator data on load. The tickers are
    /// assigned directly, and the active and plain-build sets are stored as positions.
    /// </summary>
    public IEnumerable<Progress> Serialize(string _parentDirName)
    {
        var dirName = Path.Combine(_parentDirName, "Map");
        var gridJsons = new MapGrid.Data[grids.GetLength(0), grids.GetLength(1)];
        for (int i = 0; i < grids.GetLength(0); i++)
        {
            for (int j = 0; j < grids.GetLength(1); j++)
            {
                gridJsons[i, j] = grids[i, j].Serialize();
            }

            yield return new Progress(i / (float)grids.GetLength(0), Config_LocalizedText.I.load_SerializationMap.Text.Text, false).MapTo(0f, 0.3f);
        }
        yield return new Progress(0.3f, Config_LocalizedText.I.load_SerializationMap.Text.Text);

        Data data = new();

        data.mapGenerator = mapGenerator.Serialize();


        yield return new Progress(0.4f, Config_LocalizedText.I.load_SerializationMap.Text.Text);

        data.modifiedMapPoints = modifiedMapPoints.Select(a => new SerializableKeyValue<Vector2IntExtend.Data, MapPoint.Data>(
            Vector2IntExtend.Serialize(a.pos),
            a.Serialize())).ToList();
        data.grids = new(gridJsons);

        yield return new Progress(0.5f, Config_LocalizedText.I.load_SerializationMap.Text.Text);

        data.mapGridUpdateTicker = mapGridUpdateTicker;
        data.activeMapPointUpdateTicker = activeMapPointUpdateTicker;

        yield return new Progress(0.6f, Config_LocalizedText.I.load_SerializationMap.Text.Text);

        data.ground_Hard = ground_Hard.Serialize();
        data.water_Hard = water_Hard.Serialize();

        yield return new Progress(0.7f, Config_LocalizedText.I.load_SerializationMap.Text.Text);

        data.multiLandPath = multiLandPath.Serialize();

        data.activeMapPointList = activeMapPointList.Select(a => Vector2IntExtend.Serialize(a.pos)).ToList();
        data.needBuildPlainPoints = needBuildPlainPoints.Select(a => Vector2IntExtend.Serialize(a.pos)).ToList();


        yield return new Progress(0.8f, Config_LocalizedText.I.load_SerializationMap.Text.Text);

        ProtoBufTool.SaveFile(dirName, data);

        yield return new Progress(1f, Config_LocalizedText.I.load_SerializationMap.Text.Text);
    }

    /// <summary>
    /// First half of loading: reads the file, restores the generator data and reruns InitMapDatas
    /// to rebuild points, grids and path graphs. Deserialize must run after this, because it writes
    /// into those rebuilt objects.
    /// </summary>
    public IEnumerable<Progress> DeserializeId(string _parentDirName)
    {
        var dirName = Path.Combine(_parentDirName, "Map");
        var data = ProtoBufTool.LoadFile<Data>(dirName);

        foreach (var progress in mapGenerator.Deserialize(data.mapGenerator))
        {
            yield return progress.MapTo(0, 0.5f);
        }
        foreach (var progress in InitMapDatas())
        {
            yield return progress.MapTo(0.5f, 1);
        }
    }

    /// <summary>
    /// Second half of loading: reads the same file again and overlays the saved state on the
    /// objects DeserializeId built. Modified points are added to the existing set, and the active
    /// hash and list are both rebuilt from one saved list, so they stay consistent.
    /// </summary>
    public void Deserialize(string _parentDirName)
    {
        var dirName = Path.Combine(_parentDirName, "Map");
        var data = ProtoBufTool.LoadFile<Data>(dirName);

        for (int i = 0; i < grids.GetLength(0); i++)
        {
            for (int j = 0; j < grids.GetLength(1); j++)
            {
                grids[i, j].Deserialize(data.grids.GetValue(i, j));
            }
        }

        mapGridUpdateTicker = data.mapGridUpdateTicker;
        activeMapPointUpdateTicker = data.activeMapPointUpdateTicker;

        foreach (var a in data.modifiedMapPoints)
        {
            var mapPoint = GetMapPoint(Vector2IntExtend.Deserialize(a.key));
            mapPoint.Deserialize(a.value);
            modifiedMapPoints.Add(mapPoint);
        }

        ground_Hard.Deserialize(data.ground_Hard);
        water_Hard.Deserialize(data.water_Hard);

        multiLandPath.Deserialize(data.multiLandPath);

        activeMapPointHash = data.activeMapPointList.Select(a => GetMapPoint(Vector2IntExtend.Deserialize(a))).ToHashSet();
        activeMapPointList = data.activeMapPointList.Select(a => GetMapPoint(Vector2IntExtend.Deserialize(a))).ToList();
        needBuildPlainPoints = data.needBuildPlainPoints.Select(a => GetMapPoint(Vector2IntExtend.Deserialize(a))).ToHashSet();

        IsGenerateDone = true;
    }

    /// <summary>
    /// Search node for FindPathAStar: parent links let BuildPath walk back from the goal, and dir
    /// feeds the turn penalty.
    /// </summary>
    private class Node : IComparable<Node>
    {
        public Vector2Int pos;
        public int gCost; // 起点到当前节点的实际代价（步数）
        public int hCost; // 启发式估计到终点的代价（曼哈顿距离）
        public int fCost => gCost + hCost; // 综合代价
        public Node parent;
        public Vector2Int dir; // 到达该节点的方向

        public Node(Vector2Int pos, int gCost, int hCost, Node parent, Vector2Int dir)
        {
            this.pos = pos;
            this.gCost = gCost;
            this.hCost = hCost;
            this.parent = parent;
            this.dir = dir;
        }

        // 用于优先级队列排序（比较 f 值）
        public int CompareTo(Node other) => fCost.CompareTo(other.fCost);
    }

    // 优先级队列（最小堆）
    private partial class PriorityQueue<T> where T : IComparable<T>
    {
        /// <summary>
        /// Binary min-heap kept in a list. The children of index i sit at 2i + 1 and 2i + 2 and its
        /// parent at (i - 1) / 2, and list[0] is always the smallest by CompareTo. Items of equal
        /// priority come out in no guaranteed order.
        /// </summary>
        List<T> list = new();

        public int Count => list.Count;

        public void Enqueue(T item)
        {
            list.Add(item);
            Up(list.Count - 1); // 上浮操作
        }

        /// <summary>
        /// Moves the last element to the root and sifts it down; calling this on an empty queue
        /// throws.
        /// </summary>
        public T Dequeue()
        {
            T result = list[0];
            int last = list.Count - 1;
            list[0] = list[last];
            list.RemoveAt(last);
            Down(0); // 下沉操作
            return result;
        }

        public void Update(T item)
        {
            // IndexOf is a linear scan using the element's equality, which for Node is reference
            // equality. Update only sifts up, so it is valid only after the item's priority has
            // decreased.
            int index = list.IndexOf(item);
            if (index >= 0)
            {
                Up(index); // 重新调整位置
            }
        }

        void Up(int i)
        {
            int parent;
            while (i > 0)
            {
                parent = (i - 1) / 2;
                var child = list[i];
                if (child.CompareTo(list[parent]) >= 0) break;
                (list[i], list[parent]) = (list[parent], child); // 使用元组交换简洁写法
                i = parent;
            }
        }

        /// <summary>
        /// Sift-down: swaps with the smaller child while that child is strictly smaller.
        /// </summary>
        void Down(int i)
        {
            int child;
            while ((child = i * 2 + 1) < list.Count)
            {
                if (child + 1 < list.Count && list[child + 1].CompareTo(list[child]) < 0) child++;
                if (list[child].CompareTo(list[i]) >= 0) break;
                (list[i], list[child]) = (list[child], list[i]);
                i = child;
            }
        }


    }

    /// <summary>
    /// ProtoMember numbers are the field tags in saved files. Changing or reusing one makes
    /// existing saves read into the wrong field, while a new field can take any unused number.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public MapGenerator.Data mapGenerator;

        [ProtoMember(2)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, MapPoint.Data>> modifiedMapPoints = new();


        [ProtoMember(3)]
        public SerializableMatrix<MapGrid.Data> grids;

        [ProtoMember(4)]
        public FixListTicker mapGridUpdateTicker;

        [ProtoMember(5)]
        public DynamicListTicker activeMapPointUpdateTicker;

        [ProtoMember(6)]
        public HPAStarAsync.Data ground_Hard;
        [ProtoMember(7)]
        public HPAStarAsync.Data water_Hard;


        [ProtoMember(100)]
        public MultiLandPath.Data multiLandPath;


        [ProtoMember(10)]
        public List<Vector2IntExtend.Data> activeMapPointList = new();

        [ProtoMember(11)]
        public List<Vector2IntExtend.Data> needBuildPlainPoints = new();
    }
}
