/*
 * Partitions the tile map into connected regions of equal TilemapLayer, pairs ground and water
 * shoreline tiles into portals joined by doors, and finds routes with A* over a portal graph whose
 * in-region edges are precomputed with the HPA graphs Map.I.ground_Hard and Map.I.water_Hard.
 * Setup runs in order: InitLands, then InitLandPortals, then InitPortalConnects. LogicUpdate then
 * starts queued requests as background tasks on index slots shared with the two HPA graphs, and
 * publishes each result once the request is searchPathFrameLimit frames old. Tile changes
 * collected by CacheLandPoint are rebuilt on a copy in the background and swapped in once no
 * search is waiting.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;
using System.Linq;
using System.Collections.Concurrent;
using Sirenix.Utilities;

/// <summary>
/// 多地寻路
/// </summary>
public class MultiLandPath
{
    /// <summary>
    /// Logic frame counter advanced by LogicUpdate and TestUpdate; request ages, the
    /// change-collection delay and the rebuild deadline are all measured against it.
    /// </summary>
    public int frameCount;

    /// <summary>
    /// Frames that must pass after the first cached tile change (FirstCacheFrameCount) before a
    /// rebuild may start; changes made during that wait are batched into the same rebuild.
    /// </summary>
    public int updateLandInterval = 180;

    /// <summary>
    /// 更新地图最大帧数
    /// </summary>
    public int updateLandFrameLimit = 180;

    #region 数据结构
    /// <summary>
    /// One directed edge of the portal graph: the portal it leads to, the tiles walked and their
    /// cost. isDoor marks the two-tile step through a LandDoor into the neighbouring region, which
    /// FindPortalPath builds on the fly; isDiffLand marks an edge inside one region between portals
    /// that face different neighbouring regions.
    /// </summary>
    public class NeighborData {
        /// <summary>
        /// Target portal of the edge; it is saved as its index in Portals, so it must be a member
        /// of that list for a save to resolve it.
        /// </summary>
        public PortalData portalData;

        /// <summary>
        /// 路径
        /// </summary>
        public List<Vector2Int> path;

        /// <summary>
        /// 路径消耗
        /// </summary>
        public int pathCost;

        /// <summary>
        /// 是门
        /// </summary>
        public bool isDoor;

        /// <summary>
        /// 跨地块
        /// </summary>
        public bool isDiffLand;

        /// <summary>
        /// Used by Deserialize, which fills the fields through an object initializer.
        /// </summary>
        public NeighborData() { }

        /// <summary>
        /// The argument order differs from the field order: isDiffLand comes before isDoor.
        /// </summary>
        public NeighborData(PortalData _portalData, List<Vector2Int> _path, int _pathCost, bool _isDiffLand, bool _isDoor) {
            portalData = _portalData;
            path = _path;
            pathCost = _pathCost;
            isDoor = _isDoor;
            isDiffLand = _isDiffLand;
        }

        /// <summary>
        /// Saves the target portal as its index in Map.I.multiLandPath.Portals; a portal missing
        /// from that list gives -1.
        /// </summary>
        public Data Serialize() {
            return new Data {
                portalData = Map.I.multiLandPath.Portals.IndexOf(this.portalData),
                path = this.path.Serialize(),
                pathCost = this.pathCost,
                isDoor = this.isDoor,
                isDiffLand = this.isDiffLand
            };
        }

        /// <summary>
        /// Resolves the saved index back through Portals, so the portal list must already hold
        /// every PortalData; MultiLandPath.Deserialize arranges this by creating all portals before
        /// filling any edges.
        /// </summary>
        public static NeighborData Deserialize(Data data) {
            if (data == null) return null;
            return new NeighborData {
                portalData = Map.I.multiLandPath.Portals[data.portalData],
                path = data.path.Deserialize(),
                pathCost = data.pathCost,
                isDoor = data.isDoor,
                isDiffLand = data.isDiffLand,
            };
        }

        /// <summary>
        /// Protobuf form of NeighborData; the member numbers are the wire keys of saved data.
        /// </summary>
        [ProtoContract]
        public class Data {
            [ProtoMember(1)]
            public int portalData;

            /// <summary>
            /// 路径
            /// </summary>
            [ProtoMember(2)]
            public List<Vector2IntExtend.Data> path;

            /// <summary>
            /// 路径消耗
            /// </summary>
            [ProtoMember(3)]
            public int pathCost;

            /// <summary>
            /// 是门
            /// </summary>
            [ProtoMember(4)]
            public bool isDoor;

            /// <summary>
            /// 跨地块
            /// </summary>
            [ProtoMember(5)]
            public bool isDiffLand;
        }
    }
    #endregion

    #region Data对应字段
    /// <summary>
    /// 可寻路色格子数量
    /// </summary>
    public int minLandCount = 200;

    /// <summary>
    /// Minimum Euclidean distance between portals picked from one shoreline stretch, and also the
    /// stretch length per portal: a stretch of n tiles gets at most n / portalInterval portals, but
    /// never fewer than one.
    /// </summary>
    public int portalInterval = 50;

    /// <summary>
    /// Orthogonal steps used to grow shoreline stretches in GetPortalDatas.
    /// </summary>
    private List<Vector2Int> direction_0 = new List<Vector2Int> {
        new Vector2Int(0,1),
        new Vector2Int(1,0),
        new Vector2Int(0,-1),
        new Vector2Int(-1,0),
    };

    /// <summary>
    /// Diagonal steps for shoreline stretches; GetPortalDatas follows one only when a tile beside
    /// the corner belongs to the ground region.
    /// </summary>
    private List<Vector2Int> direction_1 = new List<Vector2Int> {
        new Vector2Int(1,1),
        new Vector2Int(1,-1),
        new Vector2Int(-1,-1),
        new Vector2Int(-1,1),
    };

    /// <summary>
    /// Filled by GetPortalDatas: ground region, then bordering water region, then the shoreline
    /// data between them. It is cleared at the start of every GetPortalDatas call, including the
    /// one made inside a background rebuild.
    /// </summary>
    public Dictionary<LandGroup, Dictionary<LandGroup, OutlineData>> landOutlineDatas = new();

    /// <summary>
    /// How many nearest other portals each portal is linked to, among the portals of its region
    /// that face the same neighbouring region.
    /// </summary>
    private int m_sameLandConnectCount = 2;
    /// <summary>
    /// Portals taken per neighbouring region when linking portals that face different neighbouring
    /// regions.
    /// </summary>
    private int m_diffLandConnectCount = 3;
    /// <summary>
    /// Link count below which a portal facing a small region (size at most minLandCount) still
    /// receives a cross link to a portal facing a larger region.
    /// </summary>
    private int m_minLandPortalConnectCount = 1;

    /// <summary>
    /// landOutlines maps each ground shoreline tile to the water tile it borders; landOutlineGroup
    /// splits those tiles into connected stretches, each of which receives its own portals.
    /// </summary>
    public class OutlineData {
        public Dictionary<Vector2Int, Vector2Int> landOutlines = new();
        public List<HashSet<Vector2Int>> landOutlineGroup = new();
    }
    #endregion


    /// <summary>
    /// 4-neighbour offsets used by the flood fills and outline tests.
    /// </summary>
    private Vector2Int[] Directions_Four { get; } = new[] { new Vector2Int(0,1), new Vector2Int(0,-1), new Vector2Int(1,0), new Vector2Int(-1,0) };

    /// <summary>
    /// Map size in tiles; every per-tile array here is MapSize.x by MapSize.y and indexed [x, y].
    /// </summary>
    public Vector2Int MapSize { get; set; }
    /// <summary>
    /// Supplies the layer of a tile; regions are formed from neighbouring tiles with equal results.
    /// </summary>
    public Func<Vector2Int, TilemapLayer> GetTilemapLayer { get; set; }


    /// <summary>
    /// 地面障碍点
    /// </summary>
    public bool[,] GroundBlocks { get; set; }

    /// <summary>
    /// 水面障碍点
    /// </summary>
    public bool[,] WaterBlocks { get; set; }
    /// <summary>
    /// Queried per tile for Ground_Hard and Water_Hard; its answers are cached in GroundBlocks and
    /// WaterBlocks and only read again through GetBlocks or CacheLandPoint.
    /// </summary>
    public Func<Vector2Int, AstarGraphName, bool> IsBlock { get; set; }

    /// <summary>
    /// Free background search slots, 1 to WAIT_POOL_COUNT; slot 0 is left to synchronous searches.
    /// A slot selects one entry of every PortalData.tempPortalDatas, so two searches never share
    /// scratch data.
    /// </summary>
    public List<int> WaitIndexPool { get; } = new();

    /// <summary>
    /// Every portal of every region; FindPortalPath resets the scratch data of exactly these
    /// portals, and saves refer to portals by their index here.
    /// </summary>
    public List<PortalData> Portals { get; } = new();
    public List<LandGroup> LandGroups { get; } = new();

    /// <summary>
    /// Region of each tile; after InitLands every tile holds a region, and tiles of one region
    /// always share its object.
    /// </summary>
    public LandGroup[,] LandGroupMap { get; set; }

    /// <summary>
    /// Side length of the square cells by which regions index their tiles; a rebuild only re-floods
    /// the cells that contain changed tiles.
    /// </summary>
    public int LangGroupGridSize => Config_Level.I.gridSize;


    /// <summary>
    /// Fills WaitIndexPool with 1 to WAIT_POOL_COUNT and caches the block arrays; regions and
    /// portals are not built here, so the Init methods must be called afterwards.
    /// </summary>
    public MultiLandPath(Vector2Int _mapSize, Func<Vector2Int, TilemapLayer> _getTilemapLayer, Func<Vector2Int, AstarGraphName, bool> _isBlock)
    {
        MapSize = _mapSize;
        GetTilemapLayer = _getTilemapLayer;
        IsBlock = _isBlock;

        for (int i = 0; i < WAIT_POOL_COUNT; i++)
        {
            WaitIndexPool.Add(i + 1);
        }

        GetBlocks();
    }

    /// <summary>
    /// Rebuilds both block arrays by asking IsBlock once per tile and graph, replacing any earlier
    /// arrays and discarding nothing else.
    /// </summary>
    public void GetBlocks()
    {
        GroundBlocks = new bool[MapSize.x, MapSize.y];
        WaterBlocks = new bool[MapSize.x, MapSize.y];
        for (int x = 0; x < MapSize.x; x++)
        {
            for (int y = 0; y < MapSize.y; y++)
            {
                var pos = new Vector2Int(x,y);
                var ground = IsBlock(pos, AstarGraphName.Ground_Hard);
                GroundBlocks[x, y] = ground;
                var water = IsBlock(pos, AstarGraphName.Water_Hard);
                WaterBlocks[x, y] = water;
            }
        }
    }

    public readonly string key = "multiLandPath";

    /// <summary>
    /// Runs once per logic frame. Each pass of the loop may start or finish a rebuild, starts
    /// queued requests while all three slot pools have a free slot, returns the slots of finished
    /// tasks, and publishes results of requests at least searchPathFrameLimit frames old. The loop
    /// repeats only while such an aged request is still unfinished, so the frame blocks until it is
    /// done, and the frame at which a result appears depends on frame counts alone, not on thread
    /// timing.
    /// </summary>
    public void LogicUpdate() {
        frameCount++;
        while (true) {
            UpdateLandPaths();

            // Dispatch pauses while a rebuild is being swapped in (m_canPathFinding false) or
            // while either HPA graph reports it cannot search.
            if (PathFindRequests.Count > 0
                && m_canPathFinding
                && Map.I.ground_Hard.canPathFinding
                && Map.I.water_Hard.canPathFinding) {
                removeRequest.Clear();
                // A request starts only when a search slot, a ground slot and a water slot are all
                // free; the others stay queued for a later pass or frame.
                foreach (var request in PathFindRequests) {
                    if (WaitIndexPool.Count > 0 &&
                        Map.I.ground_Hard.OnceIndexPool.Count > 0 &&
                        Map.I.water_Hard.OnceIndexPool.Count > 0) {
                        // Slots are taken from the front of each pool and returned at its end, and
                        // the three indices stay with the task until it finishes.
                        var pathIndex = WaitIndexPool[0];
                        WaitIndexPool.RemoveAt(0);
                        var groundIndex = Map.I.ground_Hard.OnceIndexPool[0];
                        Map.I.ground_Hard.OnceIndexPool.RemoveAt(0);
                        var waterIndex = Map.I.water_Hard.OnceIndexPool[0];
                        Map.I.water_Hard.OnceIndexPool.RemoveAt(0);
                        // Removal is deferred to after the loop because a HashSet cannot change
                        // while it is being enumerated.
                        removeRequest.Add(request);
                        var tasks = new List<Vector2Int>();
                        // Ship positions are captured here, on the logic thread; the task later
                        // turns them into the water regions the holder may cross.
                        foreach (var ship in TrafficDispatchSystem.I.GetCanUseShips(request.holder)) {
                            tasks.Add(ship.PivotPos);
                        }
                        PathFindingTask task = new PathFindingTask(pathIndex, groundIndex, waterIndex, request, tasks);
                        PathFindingAsync(task);
                        PathFindingTasks.Add(task);
                    }
                }
                foreach (var request in removeRequest) {
                    PathFindRequests.Remove(request);
                }
            }

            releaseIndex.Clear();
            releaseGroundIndex.Clear();
            releaseWaterIndex.Clear();
            foreach (var info in PathFindingTasks) {
                // A null task means PathFindingAsync found nothing to search and started no work;
                // it counts as finished with an empty path, which later publishes as Failed.
                if (info.task == null || info.task.IsCompleted) {
                    // isReturnIndex makes the slot return happen once per task, although finished
                    // tasks stay in the list until their result is published.
                    if (!info.result.isReturnIndex) {
                        releaseIndex.Add(info.index);
                        releaseGroundIndex.Add(info.groundIndex);
                        releaseWaterIndex.Add(info.waterIndex);
                        info.result.isReturnIndex = true;
                        // The task is complete at this point, so reading Result does not block.
                        info.taskResultPath = info.task == null ? new List<Vector2Int>() : info.task.Result.Item1;
                        info.taskResultDoors = info.task == null ? new List<LandDoor>() : info.task.Result.Item2;
                    }
                }
            }
            foreach (var index in releaseIndex) {
                WaitIndexPool.Add(index);
            }
            foreach (var index in releaseGroundIndex) {
                Map.I.ground_Hard.OnceIndexPool.Add(index);
            }
            foreach (var index in releaseWaterIndex) {
                Map.I.water_Hard.OnceIndexPool.Add(index);
            }

            // Set when a request has reached its age limit but its task has not finished, which
            // forces another pass of the outer loop within this frame.
            var isLoop = false;
            for (int i = PathFindingTasks.Count - 1; i >= 0; i--)
            {
                var info = PathFindingTasks[i];
                var result = info.result;
                // Example: with searchPathFrameLimit 90, a request registered at frame 100 is
                // published no earlier than frame 190, even if its task finished at frame 101.
                if (frameCount - result.frameCount >= searchPathFrameLimit) {
                    if (result.result == PathResultType.Waiting)
                        isLoop = true;

                    if (result.result == PathResultType.Waiting && info.taskResultPath != null) {
                        result.doors = info.taskResultDoors;
                        result.path = info.taskResultPath;
                        // Success needs a non-empty path ending exactly on the requested end
                        // point; a partial path is still handed over, but marked Failed.
                        result.result = result.path.Count > 0 && result.path[result.path.Count - 1] == result.ePoint ? PathResultType.Success : PathResultType.Failed;
                    }
                }
                // A task leaves the list once its result is no longer Waiting; walking backwards
                // keeps the remaining indices valid for RemoveAt.
                if (result.result != PathResultType.Waiting) {
                    PathFindingTasks.RemoveAt(i);
                }
            }

            if (!isLoop) break;

            // Sleeps sleepMillisecond between passes when the task list holds WAIT_POOL_COUNT
            // entries or nothing is queued, rather than spinning at full speed.
            if (PathFindingTasks.Count == WAIT_POOL_COUNT || PathFindRequests.Count == 0) {
                Thread.Sleep(sleepMillisecond);
            }
        }
    }

    /// <summary>
    /// Alternative update that rebuilds regions synchronously through UpdateLands once changes have
    /// waited updateLandInterval frames; it does not set isUpdating, does not rebuild portals or
    /// their edges, and does not apply the pending block values.
    /// </summary>
    public void TestUpdate() {
        frameCount++;
        //更新格子
        if (UpdateLandCaches.Count > 0 && frameCount - FirstCacheFrameCount > updateLandInterval) {
            StartUpdateFrameCount = frameCount;
            // A copy is taken because UpdateLandCaches is cleared on the next line, while
            // UpdateLands reads the batch from tempLandCaches.
            tempLandCaches = new Dictionary<Vector2Int, TilemapLayer>(UpdateLandCaches);
            UpdateLandCaches.Clear();
            UpdateLands();
            Debug.Log("<color=#00ff00>MultiLandPath 开始更新</color>");
        }
    }

    /// <summary>
    /// Labels every tile with its region by flooding 4-neighbours of equal layer from each
    /// unvisited tile, scanning x then y. Each region also records its tile count, its tiles per
    /// grid cell, and its outline: tiles with an in-bounds neighbour of another layer, so the map
    /// edge alone does not make a tile an outline.
    /// </summary>
    public void InitLands() {
        LandGroups.Clear();
        LandGroupMap = new LandGroup[MapSize.x, MapSize.y];
        // Layers are read once into an array so the flood fill does not call GetTilemapLayer again
        // for every neighbour test.
        TilemapLayer[,] tileMapLayers = new TilemapLayer[MapSize.x, MapSize.y];
        for (int x = 0; x < MapSize.x; x++) {
            for (int y = 0; y < MapSize.y; y++) {
                tileMapLayers[x,y] = GetTilemapLayer(new Vector2Int(x,y));
            }
        }

        bool[,] visted = new bool[MapSize.x, MapSize.y];
        int landCount = 0;
        for (int x = 0; x < MapSize.x; x++) {
            for (int y = 0; y < MapSize.y; y++) {
                var pos = new Vector2Int(x,y);
                if (!visted[pos.x, pos.y]){
                    var type = tileMapLayers[pos.x, pos.y];
                    var land = new LandGroup(type);
                    var queue = new Queue<Vector2Int>();
                    queue.Enqueue(pos);
                    // Tiles are marked visited when queued rather than when dequeued, so no tile
                    // is queued twice.
                    visted[pos.x, pos.y] = true;
                    var size = 0;
                    while (queue.Count > 0){
                        var point = queue.Dequeue();
                        LandGroupMap[point.x, point.y] = land;
                        landCount++;
                        var gridPos = GetLandGroupGridPivot(point);
                        if (!land.grids.ContainsKey(gridPos)) {
                            land.grids.Add(gridPos, new LangGroupGrid(gridPos));
                        }
                        land.grids[gridPos].points.Add(point);
                        size++;
                        var isLoop = false;
                        foreach (var direction in Directions_Four){
                            var nextPos = point + direction;
                            if (nextPos.x < 0 || nextPos.x >= MapSize.x || nextPos.y < 0 || nextPos.y >= MapSize.y)
                                continue;
                            // A neighbour of another layer stops the fill in that direction and
                            // makes the current tile an outline tile.
                            if (tileMapLayers[nextPos.x, nextPos.y] != type){
                                isLoop = true;
                                continue;
                            }
                            if (visted[nextPos.x, nextPos.y])
                                continue;
                            visted[nextPos.x, nextPos.y] = true;
                            queue.Enqueue(nextPos);
                        }

                        if (isLoop)
                            land.outlines.Add(point);
                    }
                    land.size = size;
                    LandGroups.Add(land);
                }
            }
        }
    }

    /// <summary>
    /// Same fill as the synchronous overload, but the layers are read on the calling thread and
    /// only the fill runs on a worker thread, so GetTilemapLayer is never called from the worker.
    /// </summary>
    public async Task InitLands(IProgress<float> progress = null) {
        LandGroups.Clear();
        LandGroupMap = new LandGroup[MapSize.x, MapSize.y];
        TilemapLayer[,] tileMapLayers = new TilemapLayer[MapSize.x, MapSize.y];
        for (int x = 0; x < MapSize.x; x++) {
            for (int y = 0; y < MapSize.y; y++) {
                tileMapLayers[x,y] = GetTilemapLayer(new Vector2Int(x,y));
            }
        }

        await Task.Run(()=>{
            bool[,] visted = new bool[MapSize.x, MapSize.y];
            int landCount = 0;
            int totalCount = MapSize.x * MapSize.y;
            for (int x = 0; x < MapSize.x; x++) {
                for (int y = 0; y < MapSize.y; y++) {
                    var pos = new Vector2Int(x,y);
                    if (!visted[pos.x, pos.y]){
                        var type = tileMapLayers[pos.x, pos.y];
                        var land = new LandGroup(type);
                        var queue = new Queue<Vector2Int>();
                        queue.Enqueue(pos);
                        visted[pos.x, pos.y] = true;
                        var size = 0;
                        while (queue.Count > 0){
                            var point = queue.Dequeue();
                            LandGroupMap[point.x, point.y] = land;
                            landCount++;
                            var gridPos = GetLandGroupGridPivot(point);
                            if (!land.grids.ContainsKey(gridPos)) {
                                land.grids.Add(gridPos, new LangGroupGrid(gridPos));
                            }
                            land.grids[gridPos].points.Add(point);
                            size++;
                            var isLoop = false;
                            foreach (var direction in Directions_Four){
                                var nextPos = point + direction;
                                if (nextPos.x < 0 || nextPos.x >= MapSize.x || nextPos.y < 0 || nextPos.y >= MapSize.y)
                                    continue;
                                if (tileMapLayers[nextPos.x, nextPos.y] != type){
                                    isLoop = true;
                                    continue;
                                }
                                if (visted[nextPos.x, nextPos.y])
                                    continue;
                                visted[nextPos.x, nextPos.y] = true;
                                queue.Enqueue(nextPos);
                            }

                            if (isLoop)
                                land.outlines.Add(point);
                        }
                        land.size = size;
                        LandGroups.Add(land);
                        // Progress is checked only after a whole region is filled, so it is
                        // reported only when the running tile total is then a multiple of 500; the
                        // final report of 1 is sent after the fill.
                        if (landCount % 500 == 0) {
                            progress?.Report((float)landCount / totalCount);
                        }
                    }
                }
            }
            progress?.Report(1f);
        });
    }

    /// <summary>
    /// Lower-left corner of the cell holding a tile, by integer division and multiplication.
    /// Example with cell size 8: (13, 5) gives (8, 0). Callers pass in-bounds, non-negative tiles,
    /// so the division rounds down.
    /// </summary>
    private Vector2Int GetLandGroupGridPivot(Vector2Int _pos) {
        return new Vector2Int(_pos.x / LangGroupGridSize * LangGroupGridSize, _pos.y / LangGroupGridSize * LangGroupGridSize);
    }

    /// <summary>
    /// Needs InitLands first; portals are built from the current LandGroupMap and cached block
    /// arrays on a worker thread, then appended to the emptied Portals list.
    /// </summary>
    public async Task InitLandPortals(IProgress<float> progress = null) {
        Portals.Clear();
        await Task.Run(() => {
            var portals = GetPortalDatas(LandGroupMap, LandGroups, (x,y)=> { return GroundBlocks[x,y]; }, (x,y)=> { return WaterBlocks[x,y]; });
            Portals.AddRange(portals);
            progress?.Report(1f);
        });
    }

    /// <summary>
    /// Builds ground-water portal pairs for the given regions and map and returns the new portals.
    /// A ground outline tile that is not ground-blocked and touches a water tile that is not
    /// water-blocked is a shoreline tile; the shoreline tiles of each ground-water pair are split
    /// into stretches, a few tiles per stretch become portals, and each choice creates a portal on
    /// both sides joined by LandDoor entries. Portal maps of all given regions are cleared first.
    /// </summary>
    public List<PortalData> GetPortalDatas(LandGroup[,] _map, List<LandGroup> _landGroups, Func<int, int, bool> _getGroundBlock, Func<int, int, bool> _getWaterBlock)
    {
        var portals = new List<PortalData>();
        landOutlineDatas.Clear();

        // Worker threads only read and append to a concurrent bag; the shared dictionaries are
        // written afterwards on a single thread.
        var results = new ConcurrentBag<(LandGroup a, LandGroup b, Vector2Int pos, Vector2Int toPos)>();
        Parallel.ForEach(_landGroups, landGroup =>
        {
            // Only ground regions start the scan; water-side portals are created later as partners
            // of ground portals.
            if (landGroup.layer != TilemapLayer.Ground)
                return;

            foreach (var point in landGroup.outlines)
            {
                var pX = point.x;
                var pY = point.y;
                if (_getGroundBlock(pX, pY))
                    continue;

                foreach (var direction in Directions_Four)
                {
                    var nX = pX + direction.x;
                    var nY = pY + direction.y;
                    if (!InBounds(nX, nY))
                        continue;

                    var neighbor = _map[nX, nY];
                    if (neighbor.layer != TilemapLayer.Water)
                        continue;

                    if (_getWaterBlock(nX, nY))
                        continue;

                    results.Add((landGroup, neighbor, point, point + direction));
                }
            }
        });

        // 主线程统一写入，确保线程安全
        foreach (var (a, b, pos, toPos) in results)
        {
            if (!landOutlineDatas.TryGetValue(a, out var dict))
            {
                dict = new Dictionary<LandGroup, OutlineData>();
                landOutlineDatas[a] = dict;
            }
            if (!dict.TryGetValue(b, out var data))
            {
                data = new OutlineData();
                dict[b] = data;
            }
            // TryAdd keeps one water tile per ground tile: when a tile touches water on several
            // sides, the first pair read from the bag is kept.
            data.landOutlines.TryAdd(pos, toPos);
        }

        foreach (var landGroup in _landGroups)
        {
            landGroup.portals.Clear();
            landGroup.landGroupPortals.Clear();
        }

        foreach (var landGroup in landOutlineDatas)
        {
            var mainLand = landGroup.Key;
            foreach (var sub in landGroup.Value)
            {
                var landOutlines = sub.Value.landOutlines;

                this.landOutlineDatas[mainLand][sub.Key].landOutlineGroup = new();

                HashSet<Vector2Int> visited = new ();
                Queue<Vector2Int> queue = new Queue<Vector2Int>();
                // Picks any shoreline tile not yet in a stretch and floods its stretch, until
                // every shoreline tile of this pair belongs to one.
                while (visited.Count < landOutlines.Count) {
                    var pos = landOutlines.First(a => !visited.Contains(a.Key)).Key;
                    queue.Clear();
                    queue.Enqueue(pos);
                    visited.Add(pos);
                    var tempSet = new HashSet<Vector2Int>();
                    while (queue.Count > 0) {
                        var point = queue.Dequeue();
                        tempSet.Add(point);
                        foreach (var direction in direction_0)
                        {
                            var nextPos = point + direction;
                            if (visited.Contains(nextPos) || !landOutlines.ContainsKey(nextPos))
                                continue;

                            visited.Add(nextPos);
                            queue.Enqueue(nextPos);
                        }

                        // A diagonal neighbour joins the stretch only if one of the two tiles
                        // beside the corner belongs to the ground region; shoreline tiles that
                        // touch only through water corners stay in separate stretches.
                        foreach (var direction in direction_1) {
                            var nextPos = point + direction;
                            if (visited.Contains(nextPos))
                                continue;

                            var xDirection = new Vector2Int(direction.x, 0);
                            var yDirection = new Vector2Int(0, direction.y);

                            if (landOutlines.ContainsKey(nextPos)) {
                                bool isLoop = false;
                                var pointByY = point + yDirection;
                                var pointByX = point + xDirection;
                                if (_map[pointByY.x, pointByY.y] == mainLand || _map[pointByX.x, pointByX.y] == mainLand) {
                                    isLoop = true;
                                }
                                if (isLoop) {
                                    visited.Add(nextPos);
                                    queue.Enqueue(nextPos);
                                }
                            }
                        }
                    }
                    this.landOutlineDatas[mainLand][sub.Key].landOutlineGroup.Add(tempSet);
                }

                foreach (var set in this.landOutlineDatas[mainLand][sub.Key].landOutlineGroup) {
                    var list = set.ToList();
                    // Example with portalInterval 50: a stretch of 120 tiles gives count 2, so up
                    // to two tiles at least 50 apart are picked; a stretch of 30 gives count 0,
                    // and the loop stops right after the first pick, so each stretch gets at least
                    // one portal.
                    var count = list.Count / portalInterval;
                    var portalPositions = new HashSet<Vector2Int>();

                    for (int i = 0; i < list.Count; i++) {
                        var pos = list[i];
                        bool isPortal = true;

                        // Each candidate is checked by Euclidean distance against all portals
                        // already picked in this stretch; when no tile is far enough away, fewer
                        // than count portals are picked.
                        foreach (var portal in portalPositions) {
                            if (Vector2Int.Distance(pos, portal) < portalInterval) {
                                isPortal = false;
                                break;
                            }
                        }

                        if (isPortal) {
                            portalPositions.Add(pos);

                            if (portalPositions.Count >= count)
                                break;
                        }
                    }

                    foreach (var point in portalPositions)
                    {
                        var curPoint = point;
                        var toPoint = sub.Value.landOutlines[point];

                        // A ground tile may face several water regions, so its PortalData is
                        // created only once and shared; each facing adds its own LandDoor keyed by
                        // the region on the other side.
                        if (!mainLand.portals.ContainsKey(curPoint)) {
                            var landPoint = new PortalData {
                                pos = curPoint,
                            };
                            mainLand.portals.Add(curPoint, landPoint);
                            if (!mainLand.landGroupPortals.ContainsKey(sub.Key)) {
                                mainLand.landGroupPortals.Add(sub.Key, new HashSet<Vector2Int>());
                            }
                            mainLand.landGroupPortals[sub.Key].Add(landPoint.pos);
                            portals.Add(landPoint);
                        }
                        mainLand.portals[curPoint].landDoors.TryAdd(sub.Key, new LandDoor(curPoint, mainLand.layer, toPoint, sub.Key.layer));

                        // The partner water tile gets a portal too, with a door pointing back, so
                        // a route can cross the shoreline in either direction.
                        if (!sub.Key.portals.ContainsKey(toPoint)) {
                            var landPoint = new PortalData {
                                pos = toPoint,
                            };
                            sub.Key.portals.Add(toPoint, landPoint);
                            if (!sub.Key.landGroupPortals.ContainsKey(mainLand)) {
                                sub.Key.landGroupPortals.Add(mainLand, new HashSet<Vector2Int>());
                            }
                            sub.Key.landGroupPortals[mainLand].Add(landPoint.pos);
                            portals.Add(landPoint);
                        }
                        sub.Key.portals[toPoint].landDoors.TryAdd(mainLand, new LandDoor(toPoint, sub.Key.layer, curPoint, mainLand.layer));
                    }
                }
            }
        }
        return portals;
    }

    /// <summary>
    /// Runs GetPortalConnects for the current regions on a worker thread; it needs the portals
    /// built by InitLandPortals.
    /// </summary>
    public async Task InitPortalConnects(IProgress<float> progress = null) {
        await Task.Run(() => {
            GetPortalConnects(LandGroups);
            progress?.Report(1f);
        });
    }

    public void InitPortalConnects() {
        GetPortalConnects(LandGroups);
    }

    /// <summary>
    /// Adds precomputed in-region edges between portals of each ground or water region, found with
    /// that region's HPA graph on slot 0 and stored in both directions with a reversed path and
    /// equal cost. First each portal is linked to its m_sameLandConnectCount nearest unlinked
    /// portals facing the same neighbouring region; then portals facing different neighbouring
    /// regions are linked, handling neighbouring regions from smallest to largest.
    /// </summary>
    public void GetPortalConnects(List<LandGroup> _landGroups)
    {
        var connectPoints = new List<Vector2Int>();

        //同地块
        var diffLandPortals = new Dictionary<LandGroup, List<Vector2Int>>();
        foreach (var landGroup in _landGroups)
        {
            if (landGroup.layer != TilemapLayer.Ground && landGroup.layer != TilemapLayer.Water)
                continue;
            // Regions of other layers were skipped above, so hPAStar is always set when it is used
            // below.
            HPAStarAsync hPAStar = null;
            switch (landGroup.layer) {
                case TilemapLayer.Ground:
                    hPAStar = Map.I.ground_Hard;
                    break;
                case TilemapLayer.Water:
                    hPAStar = Map.I.water_Hard;
                    break;
            }

            foreach (var portal in landGroup.landGroupPortals){
                connectPoints.Clear();
                connectPoints.AddRange(portal.Value);
                for (var i = 0; i < connectPoints.Count; i++){
                    var point = connectPoints[i];
                    for (var j = 0; j < m_sameLandConnectCount; j++){
                        var minDistance = float.MaxValue;
                        Vector2Int? toPoint = null;
                        // Picks the nearest partner by Euclidean distance among portals facing the
                        // same neighbour, skipping itself and portals it is already linked to.
                        for (var k = 0; k < connectPoints.Count; k++){
                            var spoint = connectPoints[k];
                            if (k == i) continue;
                            if (landGroup.portals[point].connects.ContainsKey(spoint))
                                continue;
                            var distance = Vector2Int.Distance(point, spoint);
                            if (distance < minDistance){
                                minDistance = distance;
                                toPoint = spoint;
                            }
                        }

                        if (toPoint.HasValue){
                            var tPoint = toPoint.Value;
                            var toRes = hPAStar.FindPath(0, point, tPoint, default, false);
                            // A failed HPA search adds no edge in either direction.
                            if (toRes.result == PathResultType.Success){
                                var path = new List<Vector2Int>(toRes.path);
                                var fromPath = new List<Vector2Int>(toRes.path);
                                fromPath.Reverse();
                                var cost = toRes.pathCost;
                                landGroup.portals[point].connects.Add(tPoint, new NeighborData(landGroup.portals[tPoint], path, cost, false, false));
                                landGroup.portals[tPoint].connects.Add(point, new NeighborData(landGroup.portals[point], fromPath, cost, false, false));
                            }
                        }
                    }
                }
            }

            diffLandPortals.Clear();
            //跨地块
            foreach (var portal in landGroup.landGroupPortals){
                var mergeLand = portal.Key;
                connectPoints.Clear();
                connectPoints.AddRange(portal.Value);
                if (connectPoints.Count == 0) continue;

                var positions = new List<Vector2Int>();
                // Both branches take the first m_diffLandConnectCount positions in set order, or
                // all of them when there are fewer.
                if (mergeLand.size > minLandCount) {
                    var selectCount = m_diffLandConnectCount > connectPoints.Count ? connectPoints.Count : m_diffLandConnectCount;
                    for (var i = 0; i < selectCount; i++){
                        positions.Add(connectPoints[i]);
                    }
                }
                else {
                    for (int i = 0; i < m_diffLandConnectCount; i++) {
                        if (i >= connectPoints.Count)
                            break;
                        positions.Add(connectPoints[i]);
                    }
                }
                diffLandPortals[mergeLand] = positions;
            }

            // Sorted by neighbour size ascending, so the portals facing each neighbour are only
            // linked to portals facing neighbours listed after it, which are at least as large.
            var datas = diffLandPortals.ToList().OrderBy(a => a.Key.size).ToList();
            for (int i = 0; i < datas.Count; i++){
                var data = datas[i];
                var dst = data.Key;
                var list = data.Value;
                // For a small neighbouring region (size at most minLandCount), a portal with fewer
                // than m_minLandPortalConnectCount edges gets one edge to the nearest portal that
                // faces a later region above minLandCount; with the default count of 1,
                // minDistances holds a single best distance.
                if (dst.size <= minLandCount) {
                    foreach (var portal in list) {
                        // Edges from the first phase count as well, so a portal already joined to
                        // a nearby portal gets no cross link here.
                        if (landGroup.portals[portal].connects.Count < m_minLandPortalConnectCount) {
                            float[] minDistances = new float[m_minLandPortalConnectCount];
                            Array.Fill(minDistances, float.MaxValue);
                            Vector2Int?[] minEnd = new Vector2Int?[m_minLandPortalConnectCount];
                            for (var j = i+1; j < datas.Count; j++) {
                                var laterEntry = datas[j];
                                var laterLand = laterEntry.Key;
                                var laterPortals = laterEntry.Value;
                                if (laterLand.size > minLandCount) {
                                    foreach (var ePoint in laterPortals) {
                                        var distance = Vector2Int.Distance(portal, ePoint);

                                        if (!landGroup.portals[ePoint].connects.ContainsKey(portal)) {
                                            if (laterLand.size > minLandCount || landGroup.portals[ePoint].connects.Count < m_minLandPortalConnectCount) {
                                                // A candidate replaces the first slot it beats; with
                                                // one slot this keeps the overall nearest portal.
                                                for (int k = 0; k < minDistances.Length; k++) {
                                                    if (distance < minDistances[k]) {
                                                        minDistances[k] = distance;
                                                        minEnd[k] = ePoint;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            for (int j = 0; j < minEnd.Length; j++) {
                                if (minEnd[j].HasValue) {
                                    var ePoint = minEnd[j].Value;
                                    var toRes = hPAStar.FindPath(0, portal, ePoint, default, false);
                                    if (toRes.result == PathResultType.Success) {
                                        var path = new List<Vector2Int>(toRes.path);
                                        var fromPath = new List<Vector2Int>(toRes.path);
                                        fromPath.Reverse();
                                        var cost = toRes.pathCost;
                                        landGroup.portals[portal].connects.Add(ePoint, new NeighborData(landGroup.portals[ePoint], path, cost, true, false));
                                        landGroup.portals[ePoint].connects.Add(portal, new NeighborData(landGroup.portals[portal], fromPath, cost, true, false));
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    // For a region above minLandCount, each picked portal is linked to every
                    // picked portal of each later neighbour that it is not yet linked to. Because
                    // the list is sorted ascending, every later neighbour here is also above
                    // minLandCount, so the size test always passes.
                    foreach (var portal in list) {
                        for (var j = i+1; j < datas.Count; j++) {
                            var laterEntry = datas[j];
                            var laterLand = laterEntry.Key;
                            var laterPortals = laterEntry.Value;
                            foreach (var ePoint in laterPortals) {
                                if (landGroup.portals[portal].connects.ContainsKey(ePoint))
                                    continue;
                                if (landGroup.portals[ePoint].connects.ContainsKey(portal))
                                    continue;
                                if (laterLand.size > minLandCount || landGroup.portals[ePoint].connects.Count < m_minLandPortalConnectCount) {
                                    var toRes = hPAStar.FindPath(0, portal, ePoint, default, false);
                                    if (toRes.result == PathResultType.Success) {
                                        var path = new List<Vector2Int>(toRes.path);
                                        var fromPath = new List<Vector2Int>(toRes.path);
                                        fromPath.Reverse();
                                        var cost = toRes.pathCost;
                                        landGroup.portals[portal].connects.Add(ePoint, new NeighborData(landGroup.portals[ePoint], path, cost, true, false));
                                        landGroup.portals[ePoint].connects.Add(portal, new NeighborData(landGroup.portals[portal], fromPath, cost, true, false));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #region 更新
    /// <summary>
    /// Tiles whose layer differs from the layer the map has, or will have once the running rebuild
    /// lands, each with its new layer; it feeds the next rebuild.
    /// </summary>
    public Dictionary<Vector2Int, TilemapLayer> UpdateLandCaches { get; } = new();
    /// <summary>
    /// Pending ground block values keyed by tile; locked on itself because the rebuild thread reads
    /// it, and copied into GroundBlocks when a rebuild is swapped in.
    /// </summary>
    public Dictionary<Vector2Int, bool> UpdateGroundBlock { get; } = new();
    public Dictionary<Vector2Int, bool> UpdateWaterBlock { get; } = new();

    /// <summary>
    /// True from the start of a background rebuild until its result is swapped in; CacheLandPoint
    /// reads it and it is saved.
    /// </summary>
    public volatile bool isUpdating;
    /// <summary>
    /// The batch of layer changes handed to the running rebuild; the rebuild task holds this same
    /// dictionary, and it is cleared only when the next rebuild starts.
    /// </summary>
    private Dictionary<Vector2Int, TilemapLayer> tempLandCaches = new Dictionary<Vector2Int, TilemapLayer>();

    /// <summary>
    /// Frame of the first change cached after UpdateLandCaches was empty; the rebuild delay counts
    /// from here.
    /// </summary>
    public int FirstCacheFrameCount { get; set; }

    /// <summary>
    /// Records a changed tile. A block value is stored only when it differs from the pending value
    /// or, if none, from the cached array. The layer is compared with the baseline the map will
    /// have after any running rebuild, and a tile changed back to its baseline is dropped from the
    /// cache; for example, a ground tile turned into water and back before a rebuild ends up not
    /// cached.
    /// </summary>
    public void CacheLandPoint(Vector2Int _point)
    {
        lock (UpdateGroundBlock) {
            var block = IsBlock(_point, AstarGraphName.Ground_Hard);
            var curBlock = UpdateGroundBlock.ContainsKey(_point) ? UpdateGroundBlock[_point] : GroundBlocks[_point.x, _point.y];
            if (block != curBlock)
            {
                UpdateGroundBlock[_point] = block;
            }
        }
        lock (UpdateWaterBlock) {
            var block = IsBlock(_point, AstarGraphName.Water_Hard);
            var curBlock = UpdateWaterBlock.ContainsKey(_point) ? UpdateWaterBlock[_point] : WaterBlocks[_point.x, _point.y];
            if (block != curBlock)
            {
                UpdateWaterBlock[_point] = block;
            }
        }

        var type = GetTilemapLayer(_point);

        // While a rebuild runs, LandGroupMap still shows the old layers, so a tile in the batch is
        // compared with the layer the batch is about to give it.
        var defaultType = isUpdating && tempLandCaches.ContainsKey(_point) ? tempLandCaches[_point] : LandGroupMap[_point.x, _point.y].layer;
        if (type == defaultType)
        {
            UpdateLandCaches.Remove(_point);
        }
        else
        {
            // The collection delay starts at the first change cached after the cache was empty.
            if (UpdateLandCaches.Count == 0)
            {
                FirstCacheFrameCount = frameCount;
            }
            UpdateLandCaches[_point] = type;
        }
    }

    public int StartUpdateFrameCount { get; set; }
    /// <summary>
    /// Called on every pass of LogicUpdate. It starts a background rebuild once changes have waited
    /// more than updateLandInterval frames and neither HPA graph is updating. After
    /// updateLandFrameLimit frames it finishes the rebuild: dispatch is paused, and once no running
    /// request is still Waiting it waits for the task and swaps in the new map, regions, portals
    /// and block values.
    /// </summary>
    public void UpdateLandPaths()
    {
        //开始更新
        if (!isUpdating && UpdateLandCaches.Count > 0 && frameCount - FirstCacheFrameCount > updateLandInterval 
            && !Map.I.ground_Hard.isUpdating && !Map.I.water_Hard.isUpdating) {
            isUpdating = true;
            StartUpdateFrameCount = frameCount;
            tempLandCaches.Clear();
            foreach (var item in UpdateLandCaches) {
                tempLandCaches.Add(item.Key, item.Value);
            }
            UpdateLandCaches.Clear();
            StartUpdateLandPathsTask();
            Debug.Log("<color=#00ff00>MultiLandPath 开始更新</color>");
        }

        //需要降低寻路
        if (isUpdating && frameCount - StartUpdateFrameCount >= updateLandFrameLimit) {
            m_canPathFinding = false;
            var isLoop = false;
            foreach (var pathResult in PathFindingTasks) {
                if (pathResult.result.result == PathResultType.Waiting) {
                    isLoop = true;
                    break;
                }
            }
            if (!isLoop) {
                //更新寻路
                if (!updateLandPathsTask.IsCompleted) {
                    // Wait blocks the logic thread until the rebuild finishes.
                    updateLandPathsTask.Wait();
                }

                // Restarts the collection delay, so changes cached during the rebuild wait another
                // updateLandInterval frames.
                FirstCacheFrameCount = frameCount;
                var data = updateLandPathsTask.Result;
                foreach (var item in UpdateGroundBlock) {
                    GroundBlocks[item.Key.x, item.Key.y] = item.Value;
                }
                foreach (var item in UpdateWaterBlock) {
                    WaterBlocks[item.Key.x, item.Key.y] = item.Value;
                }
                LandGroupMap = data.Item1;
                LandGroups.Clear();
                LandGroups.AddRange(data.Item2);
                //更新地图PortalData
                Portals.Clear();
                Portals.AddRange(data.Item3);
                isUpdating = false;
                m_canPathFinding = true;
                Debug.Log("<color=#00ff00>MultiLandPath 结束更新</color>");
            }
        }
    }

    /// <summary>
    /// The rebuild works on a copy of the map array and the group list, so the live map keeps
    /// serving searches meanwhile; the copied array holds the same LandGroup objects.
    /// </summary>
    public void StartUpdateLandPathsTask() {
        var mapCopy = (LandGroup[,])LandGroupMap.Clone();
        var groupsCopy = new List<LandGroup>(LandGroups);
        var changes = tempLandCaches;
        updateLandPathsTask = Task.Run(() => UpdateLandPaths(mapCopy, groupsCopy, changes));
    }

    /// <summary>
    /// Synchronous form of the region rebuild, used by TestUpdate: it splits and merges regions for
    /// tempLandCaches and assigns the result to LandGroupMap and LandGroups at once, without
    /// recomputing portals.
    /// </summary>
    public void UpdateLands()
    {
        var map = (LandGroup[,])LandGroupMap.Clone();
        var groups = new List<LandGroup>(LandGroups);
        var changes = tempLandCaches;

        //筛选发生更改的合并地块
        Dictionary<LandGroup, Dictionary<Vector2Int, TilemapLayer>> changeLands = new();
        foreach (var change in changes)
        {
            var pivotPos = change.Key;
            if (!InBounds(pivotPos.x, pivotPos.y)) continue;
            var group = map[pivotPos.x, pivotPos.y];
            if (!changeLands.ContainsKey(group)) {
                changeLands.Add(group, new());
            }
            changeLands[group].Add(pivotPos, changes[pivotPos]);
        }

        var changedGroups = new HashSet<LandGroup>();
        var newGroups = new Dictionary<LandGroup, List<List<Vector2Int>>>();
        foreach (var changeLand in changeLands) {
            changedGroups.Add(changeLand.Key);
            var newLands = SplitLandGroup(map, changeLand.Key, changeLand.Value);
            foreach (var item in newLands) {
                newGroups.Add(item.Key, item.Value);
            }
        }

        var addData = MergeNewLands(map, newGroups);

        var unChangeLands = new List<LandGroup>();
        foreach (var land in groups) {
            if (!changedGroups.Contains(land)) {
                unChangeLands.Add(land);
            }
        }

        var list = MergeUnchangeLands(map, unChangeLands, addData);

        LandGroupMap = map;
        LandGroups.Clear();
        LandGroups.AddRange(list);
    }

    /// <summary>
    /// Background rebuild. Changes are grouped by the region that held each tile, each such region
    /// is split in parallel, touching pieces of equal layer are merged, unchanged regions that
    /// touch them are merged too, and portals and their edges are rebuilt for the final regions.
    /// Block values come from the pending dictionaries first, under their locks, since the logic
    /// thread may add to them meanwhile.
    /// </summary>
    private (LandGroup[,], List<LandGroup>, List<PortalData>) UpdateLandPaths(LandGroup[,] map, List<LandGroup> groups, Dictionary<Vector2Int, TilemapLayer> changes)
    {
        //筛选发生更改的合并地块
        Dictionary<LandGroup, Dictionary<Vector2Int, TilemapLayer>> changeLands = new();
        foreach (var change in changes)
        {
            var pivotPos = change.Key;
            // Changed tiles outside the map are ignored.
            if (!InBounds(pivotPos.x, pivotPos.y)) continue;
            var group = map[pivotPos.x, pivotPos.y];
            if (!changeLands.ContainsKey(group)) {
                changeLands.Add(group, new());
            }
            changeLands[group].Add(pivotPos, changes[pivotPos]);
        }

        var changedGroups = new HashSet<LandGroup>();
        var newGroups = new Dictionary<LandGroup, List<List<Vector2Int>>>();
        ConcurrentBag<(LandGroup, Dictionary<LandGroup, List<List<Vector2Int>>>)> threadResults = new ConcurrentBag<(LandGroup, Dictionary<LandGroup, List<List<Vector2Int>>>)>();
        // Parallel splits write to disjoint tiles of the shared map copy, because each changed
        // region relabels only its own tiles.
        Parallel.ForEach(changeLands, info =>
        {
            var group = info.Key;
            var newLands = SplitLandGroup(map, info.Key, info.Value);
            threadResults.Add((group, newLands));
        });
        foreach (var result in threadResults) {
            changedGroups.Add(result.Item1);
            foreach (var item in result.Item2) {
                if (!newGroups.ContainsKey(item.Key)) {
                    newGroups.Add(item.Key, item.Value);
                }
            }
        }

        var addData = MergeNewLands(map, newGroups);

        var unChangeLands = new List<LandGroup>();
        foreach (var land in groups) {
            if (!changedGroups.Contains(land)) {
                unChangeLands.Add(land);
            }
        }

        var mergeLands = MergeUnchangeLands(map, unChangeLands, addData);

        var portals = GetPortalDatas(map, mergeLands, (x,y)=> {
            var point = new Vector2Int(x,y);
            lock (UpdateGroundBlock) {
                if (!UpdateGroundBlock.ContainsKey(point)) {
                    return GroundBlocks[x,y];
                }
                else {
                    return UpdateGroundBlock[point];
                }
            }
        }, (x,y)=> {
            var point = new Vector2Int(x,y);
            lock (UpdateWaterBlock) {
                if (!UpdateWaterBlock.ContainsKey(point)) {
                    return WaterBlocks[x,y];
                }
                else {
                    return UpdateWaterBlock[point];
                }
            }
        });

        GetPortalConnects(mergeLands);

        return (map, mergeLands, portals);
    }

    /// <summary>
    /// Splits one changed region. Cells without changes are kept whole and joined cell by cell;
    /// tiles in changed cells are flood-filled again by their new layer; then touching pieces of
    /// equal layer are joined. Tiles of each joined set are relabelled in _map to one of its
    /// pieces, whose outline is recomputed, and the result maps that piece to the tile lists of all
    /// its members.
    /// </summary>
    private Dictionary<LandGroup, List<List<Vector2Int>>> SplitLandGroup(LandGroup[,] _map, LandGroup _oldGroup, Dictionary<Vector2Int, TilemapLayer> _changes) {
        //找改变的网格
        HashSet<Vector2Int> changeGridPivots = new();
        var visited = new HashSet<Vector2Int>();
        var queue = new Queue<Vector2Int>();
        foreach (var change in _changes) {
            var gridPivot = GetLandGroupGridPivot(change.Key);
            changeGridPivots.Add(gridPivot);
        }

        // All of the region's tiles inside a changed cell are re-flooded, not only the changed
        // tiles.
        List<Vector2Int> changeTilePivots = new();
        foreach (var pivot in changeGridPivots) {
            foreach (var point in _oldGroup.grids[pivot].points){
                changeTilePivots.Add(point);
            }
        }

        HashSet<Vector2Int> unChangeGridPivots = new();
        foreach (var grid in _oldGroup.grids) {
            if (!changeGridPivots.Contains(grid.Key)) {
                unChangeGridPivots.Add(grid.Key);
            }
        }

        //拆分土地
        {
            visited.Clear();
            var groups = new Dictionary<LandGroup, List<Vector2Int>>();
            var sameGridPivotGroup = new HashSet<Vector2Int>();
            foreach (var gridPivot in unChangeGridPivots) {
                if (visited.Contains(gridPivot)) continue;
                var newGroup = new LandGroup(_oldGroup.layer);
                sameGridPivotGroup.Clear();
                queue.Clear();
                queue.Enqueue(gridPivot);
                visited.Add(gridPivot);
                var allCount = 0;
                while (queue.Count > 0) {
                    var point = queue.Dequeue();
                    sameGridPivotGroup.Add(point);
                    allCount += _oldGroup.grids[point].points.Count;
                    foreach (var direction in Directions_Four) {
                        // Cell neighbours are one cell size apart; two unchanged cells join only
                        // when some tile on their shared edge and the tile across it both belong
                        // to the old region.
                        var next = point + direction * LangGroupGridSize;
                        if (visited.Contains(next) || !unChangeGridPivots.Contains(next)) continue;
                        var isAdd = false;
                        if (direction == Vector2Int.up) {
                            // Example with cell size 8 and a cell at (8, 0): leftTop is (8, 7),
                            // and tiles (8..15, 7) are tested against (8..15, 8).
                            var leftTop = point + new Vector2Int(0, LangGroupGridSize - 1);
                            for (int i = 0; i < LangGroupGridSize; i++) {
                                var sidePos = leftTop + new Vector2Int(i, 0);
                                var otherPos = sidePos + Vector2Int.up;
                                if (_map[sidePos.x, sidePos.y] == _oldGroup) {
                                    if (_map[sidePos.x, sidePos.y] == _map[otherPos.x, otherPos.y]) {
                                        isAdd = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (direction == Vector2Int.down) {
                            var leftBottom = point;
                            for (int i = 0; i < LangGroupGridSize; i++) {
                                var sidePos = leftBottom + new Vector2Int(i, 0);
                                var otherPos = sidePos + Vector2Int.down;
                                if (_map[sidePos.x, sidePos.y] == _oldGroup) {
                                    if (_map[otherPos.x, otherPos.y] == _oldGroup) {
                                        isAdd = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (direction == Vector2Int.right) {
                            var rightBottom = point + new Vector2Int(LangGroupGridSize - 1, 0);
                            for (int i = 0; i < LangGroupGridSize; i++) {
                                var sidePos = rightBottom + new Vector2Int(0, i);
                                var otherPos = sidePos + Vector2Int.right;
                                if (_map[sidePos.x, sidePos.y] == _oldGroup) {
                                    if (_map[otherPos.x, otherPos.y] == _oldGroup) {
                                        isAdd = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (direction == Vector2Int.left) {
                            var leftBottom = point;
                            for (int i = 0; i < LangGroupGridSize; i++) {
                                var sidePos = leftBottom + new Vector2Int(0, i);
                                var otherPos = sidePos + Vector2Int.left;
                                if (_map[sidePos.x, sidePos.y] == _oldGroup) {
                                    if (_map[otherPos.x, otherPos.y] == _oldGroup) {
                                        isAdd = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (isAdd) {
                            visited.Add(next);
                            queue.Enqueue(next);
                        }
                    }
                }
                var sameTilePivots = new List<Vector2Int>(allCount);
                foreach (var grid in sameGridPivotGroup) {
                    foreach (var point in _oldGroup.grids[grid].points) {
                        sameTilePivots.Add(point);
                    }
                    // The new piece reuses the old region's cell objects instead of copying them.
                    newGroup.grids.Add(grid, _oldGroup.grids[grid]);
                }
                groups.Add(newGroup, sameTilePivots);
            }

            visited.Clear();
            var changeGroup = new Dictionary<LandGroup, List<Vector2Int>>();
            foreach (var pivot in changeTilePivots) {
                if (visited.Contains(pivot)) continue;
                // A tile not in the change list keeps the old region's layer.
                var layer = _changes.ContainsKey(pivot) ? _changes[pivot] : _oldGroup.layer;
                var newGroup = new LandGroup(layer);
                var sameTilePivots = new List<Vector2Int>();
                queue.Clear();
                queue.Enqueue(pivot);
                visited.Add(pivot);
                while (queue.Count > 0) {
                    var point = queue.Dequeue();
                    sameTilePivots.Add(point);
                    foreach (var direction in Directions_Four) {
                        var next = point + direction;
                        if (visited.Contains(next) || !changeTilePivots.Contains(next)) continue;
                        if ((_changes.ContainsKey(next) ? _changes[next] : _oldGroup.layer) == layer) {
                            visited.Add(next);
                            queue.Enqueue(next);
                        }
                    }
                }
                changeGroup.Add(newGroup, sameTilePivots);
            }

            Dictionary<LandGroup, HashSet<LandGroup>> sameGroup = new();
            foreach (var item in groups) {
                sameGroup.Add(item.Key, new());
            }
            // A changed piece links to an unchanged piece of equal layer when one of its tiles
            // borders a tile of the old region, outside the piece, whose cell belongs to that
            // unchanged piece.
            foreach (var item in changeGroup) {
                var landGroup = item.Key;
                var tiles = changeGroup[landGroup];
                foreach (var point in tiles) {
                    var x = point.x;
                    var y = point.y;
                    foreach (var direction in Directions_Four){
                        var next = point + direction;
                        var _x = x + direction.x;
                        var _y = y + direction.y;

                        if (!InBounds(_x, _y))
                            continue;
                        if (_map[_x, _y] != _oldGroup)
                            continue;
                        if (tiles.Contains(next))
                            continue;
      
                        var newGridPivot = GetLandGroupGridPivot(next);
                        foreach (var _land in groups.Keys) {
                            if (landGroup.layer != _land.layer)
                                continue;
                            if (sameGroup[_land].Contains(landGroup))
                                continue;
                            if (_land.grids.ContainsKey(newGridPivot)) {
                                sameGroup[_land].Add(landGroup);
                            }
                        }
                    }
                }
            }

            // Reverse index, so the search below can follow each link from either end.
            Dictionary<LandGroup, HashSet<LandGroup>> realSameGroup = new();
            foreach (var item in sameGroup) {
                var main = item.Key;
                foreach (var linkedGroup in item.Value) {
                    var other = linkedGroup;
                    if (!realSameGroup.TryGetValue(other, out var dict)) {
                        dict = new();
                        realSameGroup[other] = dict;
                    }
                    dict.Add(main);
                }
            }

            Dictionary<LandGroup, List<Vector2Int>> allLands = new();
            foreach (var item in groups) {
                allLands.Add(item.Key, item.Value);
            }
            foreach (var item in changeGroup) {
                allLands.Add(item.Key, item.Value);
            }

            List<SameGroup> sameGroups = new List<SameGroup>();
            HashSet<LandGroup> visitedGroups = new HashSet<LandGroup>();
            Queue<LandGroup> groupQueue = new Queue<LandGroup>();
            foreach (var item in allLands.Keys) {
                if (visitedGroups.Contains(item))
                    continue;
                groupQueue.Clear();
                groupQueue.Enqueue(item);
                visitedGroups.Add(item);
                SameGroup connectedGroup = new SameGroup() {
                    layer = item.layer,
                };
                while (groupQueue.Count > 0) {
                    var landGroup = groupQueue.Dequeue();
                    connectedGroup.groups.Add(landGroup);
                    if (sameGroup.TryGetValue(landGroup, out var hashset)) {
                        foreach (var value in hashset) {
                            if (visitedGroups.Add(value)) {
                                groupQueue.Enqueue(value);
                            }
                        }
                    }
                    if (realSameGroup.TryGetValue(landGroup, out var reverseLinks)) {
                        foreach (var value in reverseLinks) {
                            if (visitedGroups.Add(value)) {
                                groupQueue.Enqueue(value);
                            }
                        }
                    }
                }
                sameGroups.Add(connectedGroup);
            }

            Dictionary<LandGroup, List<List<Vector2Int>>> newGroups = new();
            foreach (var connectedGroup in sameGroups) {
                // The first member of each joined set becomes its representative; which member
                // that is follows the HashSet's enumeration order.
                var basic = connectedGroup.groups.First();
                newGroups.Add(basic, new());
                foreach (var memberGroup in connectedGroup.groups) {
                    newGroups[basic].Add(allLands[memberGroup]);
                    foreach (var tile in allLands[memberGroup]) {
                        _map[tile.x, tile.y] = basic;
                    }
                }
            }

            // Outlines are rebuilt against the relabelled map: a tile is an outline when an
            // in-bounds neighbour belongs to another region.
            foreach (var land in newGroups.Keys) {
                land.outlines.Clear();
                foreach (var item in newGroups[land]) {
                    foreach (var tile in item) {
                        var x = tile.x;
                        var y = tile.y;
                        var isLoop = false;
                        foreach (var dir in Directions_Four) {
                            var _x = x + dir.x;
                            var _y = y + dir.y;
                            if (!InBounds(_x, _y))
                                continue;
                            if (_map[_x, _y] != land) {
                                isLoop = true;
                                break;
                            }
                        }
                        if (isLoop) {
                            land.outlines.Add(tile);
                        }
                    }
                }
            }

            return newGroups;
        }
    }

    /// <summary>
    /// Joins pieces from all split regions that touch along their outlines and share a layer,
    /// relabels their tiles to the first member of each set and recomputes that member's outline.
    /// Grids and size of that member are not updated here; MergeUnchangeLands rebuilds them into
    /// new objects.
    /// </summary>
    private Dictionary<LandGroup, List<List<Vector2Int>>> MergeNewLands(LandGroup[,] _map, Dictionary<LandGroup, List<List<Vector2Int>>> _newLands) {
        Dictionary<LandGroup, HashSet<LandGroup>> sameGroup = new();

        foreach (var item in _newLands.Keys) {
            sameGroup[item] = new();
        }

        foreach (var datas in _newLands) {
            var land = datas.Key;
            foreach (var point in land.outlines) {
                var x = point.x;
                var y = point.y;
                foreach (var direction in Directions_Four) {
                    var _x = x + direction.x;
                    var _y = y + direction.y;
                    if (!InBounds(_x, _y))
                        continue;

                    var otherlLand = _map[_x, _y];

                    // Both directions are recorded, so the search below reaches every piece of a
                    // joined set from any start.
                    if (otherlLand != land && _newLands.ContainsKey(otherlLand) && otherlLand.layer == land.layer) {
                        sameGroup[land].Add(otherlLand);
                        sameGroup[otherlLand].Add(land);
                    }
                }
            }
        }

        //合并临地
        var sameGroups = new List<SameGroup>();
        var visited = new HashSet<LandGroup>();
        foreach (var item in sameGroup.Keys) {
            if (visited.Contains(item))
                continue;
            var queue = new Queue<LandGroup>();
            var connectedGroup = new SameGroup();
            connectedGroup.layer = item.layer;
            connectedGroup.groups = new HashSet<LandGroup>();
            queue.Enqueue(item);
            visited.Add(item);
            while (queue.Count > 0) {
                var land = queue.Dequeue();
                connectedGroup.groups.Add(land);
                foreach (var adjacentLand in sameGroup[land]) {
                    if (!visited.Contains(adjacentLand)) {
                        visited.Add(adjacentLand);
                        queue.Enqueue(adjacentLand);
                    }
                }
            }
            sameGroups.Add(connectedGroup);
        }

        var updateDatas = new Dictionary<LandGroup, List<List<Vector2Int>>>();
        foreach (var connectedGroup in sameGroups) {
            var basic = connectedGroup.groups.First();
            updateDatas.Add(basic, new());
            foreach (var memberGroup in connectedGroup.groups) {
                foreach (var tiles in _newLands[memberGroup]) {
                    updateDatas[basic].Add(tiles);
                    foreach (var tile in tiles) {
                        _map[tile.x, tile.y] = basic;
                    }
                }
            }

            basic.outlines.Clear();
            foreach (var tiles in updateDatas[basic]) {
                foreach (var tile in tiles) {
                    var x = tile.x;
                    var y = tile.y;
                    var isLoop = false;
                    foreach (var dir in Directions_Four) {
                        var _x = x + dir.x;
                        var _y = y + dir.y;
                        if (!InBounds(_x, _y))
                            continue;
                        if (_map[_x, _y] != basic) {
                            isLoop = true;
                            break;
                        }
                    }
                    if (isLoop) {
                        basic.outlines.Add(tile);
                    }
                }
            }
        }
        return updateDatas;
    }

    /// <summary>
    /// Produces the final region list. Unchanged regions that touch a merged piece of equal layer
    /// are joined to it, and every joined set, including each untouched region on its own, becomes
    /// a new LandGroup with rebuilt cells, outline and size. Old LandGroup objects are not carried
    /// over, so the result starts with empty portal maps.
    /// </summary>
    private List<LandGroup> MergeUnchangeLands(LandGroup[,] _map, List<LandGroup> _unchangeLands, Dictionary<LandGroup, List<List<Vector2Int>>> _newLands) {
        Dictionary<LandGroup, HashSet<LandGroup>> sameGroup = new();

        foreach (var item in _unchangeLands) {
            sameGroup.Add(item, new());
        }

        foreach (var datas in _newLands) {
            var land = datas.Key;
            foreach (var point in land.outlines) {
                var x = point.x;
                var y = point.y;
                foreach (var direction in Directions_Four) {
                    var _x = x + direction.x;
                    var _y = y + direction.y;
                    if (!InBounds(_x, _y))
                        continue;

                    var otherlLand = _map[_x, _y];

                    // Only links from an unchanged region to a new piece are found here, since the
                    // scan walks the outlines of the new pieces.
                    if (otherlLand != land && otherlLand.layer == land.layer && _unchangeLands.Contains(otherlLand)) {
                        sameGroup[otherlLand].Add(land);
                    }
                }
            }
        }

        Dictionary<LandGroup, HashSet<LandGroup>> realMerge = new();
        foreach (var item in sameGroup) {
            var main = item.Key;
            foreach (var linkedGroup in item.Value) {
                var other = linkedGroup;
                if (!realMerge.TryGetValue(other, out var dict)) {
                    dict = new();
                    realMerge[other] = dict;
                }
                dict.Add(main);
            }
        }

        Dictionary<LandGroup, List<List<Vector2Int>>> allLands = new();
        foreach (var item in _unchangeLands) {
            allLands.Add(item, new());
            foreach (var gridEntry in item.grids) {
                allLands[item].Add(gridEntry.Value.points);
            }
        }
        foreach (var item in _newLands) {
            allLands.Add(item.Key, item.Value);
        }

        List<SameGroup> sameGroups = new List<SameGroup>();
        HashSet<LandGroup> visited = new HashSet<LandGroup>();
        Queue<LandGroup> queue = new Queue<LandGroup>();
        foreach (var item in allLands.Keys) {
            if (visited.Contains(item))
                continue;
            queue.Clear();
            queue.Enqueue(item);
            visited.Add(item);
            SameGroup connectedGroup = new SameGroup() {
                layer = item.layer,
                groups = new HashSet<LandGroup>(),
            };
            while (queue.Count > 0) {
                var landGroup = queue.Dequeue();
                connectedGroup.groups.Add(landGroup);
                if (sameGroup.TryGetValue(landGroup, out var hashset)) {
                    foreach (var value in hashset) {
                        if (visited.Add(value)) {
                            queue.Enqueue(value);
                        }
                    }
                }
                if (realMerge.TryGetValue(landGroup, out var reverseLinks)) {
                    foreach (var value in reverseLinks) {
                        if (visited.Add(value)) {
                            queue.Enqueue(value);
                        }
                    }
                }
            }
            sameGroups.Add(connectedGroup);
        }

        ConcurrentBag<LandGroup> newGridGroups = new();
        // Each joined set is built on its own thread; sets write disjoint tiles of _map, and basic
        // is a new object per set.
        Parallel.ForEach(sameGroups, sameGroup =>
        {
            var basic = new LandGroup(sameGroup.layer);
            var all = 0;
            Dictionary<Vector2Int, LangGroupGrid> grids = new();
            HashSet<Vector2Int> outlines = new();
            foreach (var memberGroup in sameGroup.groups) {
                foreach (var tiles in allLands[memberGroup]) {
                    all += tiles.Count;
                    foreach (var tile in tiles) {
                        _map[tile.x, tile.y] = basic;
                        var pivot = GetLandGroupGridPivot(tile);
                        if (!grids.TryGetValue(pivot, out LangGroupGrid grid)) {
                            grid = new LangGroupGrid(pivot);
                            grids.Add(pivot, grid);
                        }
                        grid.points.Add(tile);
                    }
                }
            }

            //更新边界
            foreach (var memberGroup in sameGroup.groups) {
                foreach (var tiles in allLands[memberGroup]) {
                    foreach (var tile in tiles) {
                        var x = tile.x;
                        var y = tile.y;
                        foreach (var dir in Directions_Four) {
                            var _x = x + dir.x;
                            var _y = y + dir.y;
                            if (!InBounds(_x, _y))
                                continue;
                            // Outlines are tested against the map after this set's tiles were
                            // relabelled above.
                            if (_map[_x, _y] != basic) {
                                outlines.Add(tile);
                                break;
                            }
                        }
                    }
                }
            }

            lock (basic) {
                basic.grids.Clear();
                foreach (var item in grids) {
                    basic.grids.Add(item.Key, item.Value);
                }

                basic.outlines.Clear();
                foreach (var item in outlines) {
                    basic.outlines.Add(item);
                }
            }
            basic.size = all;
            newGridGroups.Add(basic);
        });
        return newGridGroups.ToList();
    }
    #endregion
    #region  Path
    /// <summary>
    /// Cost of stepping through a door into a water region; a door into ground costs 0.
    /// </summary>
    public int LandDoorCost = 3000;

    private bool InBounds(int _x, int _y) {
        return _x >= 0 && _x < MapSize.x && _y >= 0 && _y < MapSize.y;
    }

    /// <summary>
    /// Synchronous search on slot 0 that returns its result at once. Water regions are passable
    /// only when a ship the unit can use sits in them. It tries a direct path when both points
    /// share a region and a portal route from the start to chosen portals of its region, through
    /// the portal graph, to chosen portals of the end region; the cheaper complete route wins, and
    /// a partial route can be returned marked Failed.
    /// </summary>
    public LandPathResult FindPath(Vector2Int _sPoint, Vector2Int _ePoint, UnitBase _unit)
    {
        var path = new LandPathResult(pathFindRequestIndex++, frameCount, _sPoint, _ePoint, _unit);
        if (!InBounds(_sPoint.x, _sPoint.y) || !InBounds(_ePoint.x, _ePoint.y)) {
            path.result = PathResultType.Failed;
            UnityEngine.Debug.Log($"寻路点超出边界,起点{_sPoint},终点{_ePoint}");
            return path;
        }

        // Water regions holding a usable ship; every other water region is treated as impassable
        // for this search.
        HashSet<LandGroup> walkableWaterLands = new();
        foreach (var ship in TrafficDispatchSystem.I.GetCanUseShips(_unit)) {
            walkableWaterLands.Add(LandGroupMap[ship.PivotPos.x, ship.PivotPos.y]);
        }

        var sLand = LandGroupMap[_sPoint.x, _sPoint.y];
        var eLand = LandGroupMap[_ePoint.x, _ePoint.y];

        var blockS = false;
        switch (sLand.layer) {
            case TilemapLayer.Ground:
                blockS = GroundBlocks[_sPoint.x, _sPoint.y];
                break;
            case TilemapLayer.Water:
                // A water start is blocked if its tile is water-blocked or no usable ship is in
                // its region.
                blockS = WaterBlocks[_sPoint.x, _sPoint.y] || !walkableWaterLands.Contains(sLand);
                break;
        }
        var blockE = false;
        switch (eLand.layer) {
            case TilemapLayer.Ground:
                blockE = GroundBlocks[_ePoint.x, _ePoint.y];
                break;
            case TilemapLayer.Water:
                blockE = WaterBlocks[_ePoint.x, _ePoint.y] || !walkableWaterLands.Contains(eLand);
                break;
        }

        // With both points in one region a blocked point may still yield a direct path, so only
        // searches across regions stop here.
        if (sLand != eLand && (blockS || blockE)) {
            path.result = PathResultType.Failed;
            return path;
        }
        
        ABPathResult sameLandResult = null;
        if (sLand == eLand) {
            switch (sLand.layer) {
                case TilemapLayer.Ground:
                    sameLandResult = Map.I.ground_Hard.FindPath(0, _sPoint, _ePoint, default, false);
                    break;
                case TilemapLayer.Water:
                    sameLandResult = Map.I.water_Hard.FindPath(0, _sPoint, _ePoint, default, false);
                    break;
            }
        }

        //确定出生地块的门
        var toPortalResults = new List<ABPathResult>();
        var realSPoints = new List<Vector2Int>();
        // One candidate start portal per neighbouring region: the portal nearest the start point
        // among those facing it.
        foreach (var sPortal in sLand.landGroupPortals) {
            if (sPortal.Key.layer == TilemapLayer.Water && !walkableWaterLands.Contains(sPortal.Key))
                continue;
            // A small neighbouring region (size at most minLandCount) is skipped when every door
            // of every portal in it leads back to the start region or into unusable water, since
            // entering it cannot lead further.
            if (sPortal.Key.size <= minLandCount) {
                bool isEligible = true;
                foreach (var portal in sPortal.Key.portals) {
                    foreach (var door in portal.Value.landDoors) {
                        if (door.Key == sLand)
                            continue;
                        if (door.Key.layer == TilemapLayer.Water && !walkableWaterLands.Contains(door.Key))
                            continue;
                        isEligible = false;
                        break;
                    }
                    if (!isEligible)
                        break;
                }
                if (isEligible)
                    continue;
            }

            var minDistance = float.MaxValue;
            var sPoint = sPortal.Value.First();
            foreach (var spoint in sPortal.Value) {
                var distance = Vector2Int.Distance(spoint, _sPoint);
                if (distance < minDistance) {
                    minDistance = distance;
                    sPoint = spoint;
                }
            }
            realSPoints.Add(sPoint);
        }

        foreach (var sPoint in realSPoints) {
            ABPathResult toPortalRes = null;
            switch (sLand.layer) {
                case TilemapLayer.Ground:
                    toPortalRes = Map.I.ground_Hard.FindPath(0, _sPoint, sPoint, default, false);
                    break;
                case TilemapLayer.Water:
                    toPortalRes = Map.I.water_Hard.FindPath(0, _sPoint, sPoint, default, false);
                    break;
            }
            if (toPortalRes != null && toPortalRes.path.Count > 0)
                toPortalResults.Add(toPortalRes);
        }

        // All returns true on an empty list, so having no reachable portal also falls back to the
        // direct path.
        if (toPortalResults.All(a=>a.result == PathResultType.Failed)) {
            if (sameLandResult != null && sameLandResult.result == PathResultType.Success) {
                path.path = sameLandResult.path;
                path.result = PathResultType.Success;
                return path;
            }
            else {
                path.result = PathResultType.Failed;
                return path;
            }
        }

        // Virtual start node at the start point, not in Portals; its edges are the successful
        // paths to the chosen portals, and FindPortalPath resets its scratch data separately.
        var startPortalData = new PortalData {
            pos = _sPoint,
        };
        foreach (var toPortal in toPortalResults) {
            if (toPortal.result == PathResultType.Success){
                startPortalData.connects.Add(toPortal.ePoint, new NeighborData(sLand.portals[toPortal.ePoint], toPortal.path, toPortal.pathCost, false, false));
            }
        }

        Dictionary<PortalData, ABPathResult> toEndPortalResults = new();
        List<Vector2Int> realEPoints = new List<Vector2Int>();
        // The end side mirrors the start side but searches from each chosen portal to the end
        // point; results are keyed by portal so FindPortalPath can append the last leg.
        foreach (var sPortal in eLand.landGroupPortals) {
            if (sPortal.Key.layer == TilemapLayer.Water && !walkableWaterLands.Contains(sPortal.Key))
                continue;
            if (sPortal.Key.size <= minLandCount) {
                bool isEligible = true;
                foreach (var portal in sPortal.Key.portals) {
                    foreach (var door in portal.Value.landDoors) {
                        if (door.Key == eLand)
                            continue;
                        if (door.Key.layer == TilemapLayer.Water && !walkableWaterLands.Contains(door.Key))
                            continue;
                        isEligible = false;
                        break;
                    }
                    if (!isEligible)
                        break;
                }
                if (isEligible)
                    continue;
            }

            var minDistance = float.MaxValue;
            var sPoint = sPortal.Value.First();
            foreach (var spoint in sPortal.Value) {
                var distance = Vector2Int.Distance(spoint, _ePoint);
                if (distance < minDistance) {
                    minDistance = distance;
                    sPoint = spoint;
                }
            }
            realEPoints.Add(sPoint);
        }

        foreach (var sPoint in realEPoints) {
            ABPathResult toPortalRes = null;
            switch (eLand.layer) {
                case TilemapLayer.Ground:
                    toPortalRes = Map.I.ground_Hard.FindPath(0, sPoint, _ePoint, default, false);
                    break;
                case TilemapLayer.Water:
                    toPortalRes = Map.I.water_Hard.FindPath(0, sPoint, _ePoint, default, false);
                    break;
            }
            if (toPortalRes != null && toPortalRes.path.Count > 0)
                toEndPortalResults.Add(eLand.portals[sPoint], toPortalRes);
        }

        var portalPathRes = FindPortalPath(0, startPortalData, toEndPortalResults, _ePoint, walkableWaterLands);

        List<LandDoor> doors = new List<LandDoor>();
        // A door edge's path starts at the door tile, which identifies the LandDoor on the portal
        // the step leaves from.
        foreach (var item in portalPathRes.Item1) {
            if (item.Item2.isDoor) {
                doors.Add(item.Item1.landDoors.Values.First(a=>a.point == item.Item2.path.First()));
            }
        }

        var points = portalPathRes.Item2;
        var portalCost = portalPathRes.Item3;
        // Fallback when the portal route does not reach the end point: a successful direct path
        // wins; otherwise, when both partial routes exist, the one whose last tile is closer to
        // the end is returned, marked Failed.
        if (points.Count == 0 || points.Last() != _ePoint){
            if (sameLandResult != null && sameLandResult.result == PathResultType.Success) {
                path.path = sameLandResult.path;
                path.result = PathResultType.Success;
                return path;
            }
            else if (points.Count > 0 && sameLandResult != null && sameLandResult.path.Count > 0) {
                var pivotdistance = Vector2Int.Distance(_ePoint, sameLandResult.path.Last());

                var targetPath = sameLandResult.path;
                var targetDoors = new List<LandDoor>();
                if (Vector2Int.Distance(_ePoint, points.Last()) < pivotdistance) {
                    targetDoors = doors;
                    targetPath = points;
                }
                
                path.doors = targetDoors;
                path.path = targetPath;
                path.result = PathResultType.Failed;
                return path;
            }
            else {
                path.result = PathResultType.Failed;
                return path;
            }
        }

        var chosenPath = points;

        var chosenDoors = doors;
        // When both routes reach the end, the lower cost decides, and a direct route carries no
        // doors.
        if (sameLandResult != null) {
            if (sameLandResult.result == PathResultType.Success) {
                if (sameLandResult.pathCost < portalCost) {
                    chosenDoors = new List<LandDoor>();
                    portalCost = sameLandResult.pathCost;
                    chosenPath = sameLandResult.path;
                }
            }
        }
        path.doors = chosenDoors;
        path.path = chosenPath;
        path.result = PathResultType.Success;
        return path;
    }

    /// <summary>
    /// Requests waiting for free slots; LogicUpdate moves them into PathFindingTasks.
    /// </summary>
    public HashSet<LandPathResult> PathFindRequests { get; } = new();
    /// <summary>
    /// Queues a request for LogicUpdate and returns its result object at once; the caller reads it
    /// later directly or by id through GetPathFindRequest.
    /// </summary>
    public LandPathResult RegisterPathRequest(Vector2Int _start, Vector2Int _end, UnitBase _holder)
    {
        var path = new LandPathResult(pathFindRequestIndex++, frameCount, _start, _end, _holder);
        PathFindRequests.Add(path);
        return path;
    }

    public List<PathFindingTask> PathFindingTasks { get; } = new();

    /// <summary>
    /// Background form of FindPath for a dispatched task. The checks run on the calling thread; the
    /// search runs in a Task that uses the task's own slots in both HPA graphs and in the portal
    /// scratch data, so concurrent tasks never share search state. High mountain end points count
    /// as blocked here. When nothing can be searched, _task.task stays null and LogicUpdate later
    /// publishes the request as Failed.
    /// </summary>
    public void PathFindingAsync(PathFindingTask _task) {
        var result = _task.result;
        var sPoint = result.sPoint;
        var ePoint = result.ePoint;

        HashSet<LandGroup> walkableWaterLands = new();
        // Water regions are looked up from the ship positions captured at dispatch.
        foreach (var point in _task.walkableWaterPoints) {
            walkableWaterLands.Add(LandGroupMap[point.x, point.y]);
        }

        var isHasPivot = InBounds(sPoint.x, sPoint.y) && InBounds(ePoint.x, ePoint.y);
        if (!isHasPivot)
            return;
        var sLand = LandGroupMap[sPoint.x, sPoint.y];
        var eLand = LandGroupMap[ePoint.x, ePoint.y];

        var blockS = false;
        switch (sLand.layer) {
            case TilemapLayer.Ground:
                blockS = GroundBlocks[sPoint.x, sPoint.y];
                break;
            case TilemapLayer.Water:
                blockS = WaterBlocks[sPoint.x, sPoint.y] || !walkableWaterLands.Contains(sLand);
                break;
            case TilemapLayer.HighMountain:
                blockS = true;
                break;
        }
        var blockE = false;
        switch (eLand.layer) {
            case TilemapLayer.Ground:
                blockE = GroundBlocks[ePoint.x, ePoint.y];
                break;
            case TilemapLayer.Water:
                blockE = WaterBlocks[ePoint.x, ePoint.y] || !walkableWaterLands.Contains(eLand);
                break;
            case TilemapLayer.HighMountain:
                blockE = true;
                break;
        }

        if (isHasPivot) {
            if (sLand == eLand || (!blockS && !blockE)) {
                _task.task = Task.Run(()=>{
                    ABPathResult sameLandResult = null;
                    if (sLand == eLand) {
                        switch (sLand.layer) {
                            case TilemapLayer.Ground:
                                sameLandResult = Map.I.ground_Hard.FindPath(_task.groundIndex, sPoint, ePoint, default, false);
                                break;
                            case TilemapLayer.Water:
                                sameLandResult = Map.I.water_Hard.FindPath(_task.waterIndex, sPoint, ePoint, default, false);
                                break;
                        }
                    }

                    //确定出生地块的门
                    var toPortalResults = new List<ABPathResult>();
                    var realSPoints = new List<Vector2Int>();
                    foreach (var sPortal in sLand.landGroupPortals) {
                        if (sPortal.Key.layer == TilemapLayer.Water && !walkableWaterLands.Contains(sPortal.Key))
                            continue;
                        if (sPortal.Key.size <= minLandCount) {
                            bool isEligible = true;
                            foreach (var portal in sPortal.Key.portals) {
                                foreach (var door in portal.Value.landDoors) {
                                    if (door.Key == sLand)
                                        continue;
                                    if (door.Key.layer == TilemapLayer.Water && !walkableWaterLands.Contains(door.Key))
                                        continue;
                                    isEligible = false;
                                    break;
                                }
                                if (!isEligible)
                                    break;
                            }
                            if (isEligible)
                                continue;
                        }

                        var minDistance = float.MaxValue;
                        var portalPoint = sPortal.Value.First();
                        foreach (var spoint in sPortal.Value) {
                            var distance = Vector2Int.Distance(spoint, sPoint);
                            if (distance < minDistance) {
                                minDistance = distance;
                                portalPoint = spoint;
                            }
                        }
                        realSPoints.Add(portalPoint);
                    }

                    foreach (var portalPoint in realSPoints) {
                        ABPathResult toPortalRes = null;
                        switch (sLand.layer) {
                            case TilemapLayer.Ground:
                                toPortalRes = Map.I.ground_Hard.FindPath(_task.groundIndex, sPoint, portalPoint, default, false);
                                break;
                            case TilemapLayer.Water:
                                toPortalRes = Map.I.water_Hard.FindPath(_task.waterIndex, sPoint, portalPoint, default, false);
                                break;
                        }
                        if (toPortalRes != null && toPortalRes.path.Count > 0)
                            toPortalResults.Add(toPortalRes);
                    }

                    if (toPortalResults.All(a=>a.result == PathResultType.Failed)) {
                        if (sameLandResult != null && sameLandResult.result == PathResultType.Success) {
                            return (sameLandResult.path, new List<LandDoor>());
                        }
                        else {
                            return (new List<Vector2Int>(), new List<LandDoor>());
                        }
                    }

                    var startPortalData = new PortalData {
                        pos = sPoint,
                    };
                    foreach (var toPortal in toPortalResults) {
                        if (toPortal.result == PathResultType.Success){
                            startPortalData.connects.Add(toPortal.ePoint, new NeighborData(sLand.portals[toPortal.ePoint], toPortal.path, toPortal.pathCost, false, false));
                        }
                    }

                    Dictionary<PortalData, ABPathResult> toEndPortalResults = new();
                    List<Vector2Int> realEPoints = new List<Vector2Int>();
                    foreach (var sPortal in eLand.landGroupPortals) {
                        if (sPortal.Key.layer == TilemapLayer.Water && !walkableWaterLands.Contains(sPortal.Key))
                            continue;
                        if (sPortal.Key.size <= minLandCount) {
                            bool isEligible = true;
                            foreach (var portal in sPortal.Key.portals) {
                                foreach (var door in portal.Value.landDoors) {
                                    if (door.Key == eLand)
                                        continue;
                                    if (door.Key.layer == TilemapLayer.Water && !walkableWaterLands.Contains(door.Key))
                                        continue;
                                    isEligible = false;
                                    break;
                                }
                                if (!isEligible)
                                    break;
                            }
                            if (isEligible)
                                continue;
                        }

                        var minDistance = float.MaxValue;
                        var portalPoint = sPortal.Value.First();
                        foreach (var spoint in sPortal.Value) {
                            var distance = Vector2Int.Distance(spoint, ePoint);
                            if (distance < minDistance) {
                                minDistance = distance;
                                portalPoint = spoint;
                            }
                        }
                        realEPoints.Add(portalPoint);
                    }

                    foreach (var portalPoint in realEPoints) {
                        ABPathResult toPortalRes = null;
                        switch (eLand.layer) {
                            case TilemapLayer.Ground:
                                toPortalRes = Map.I.ground_Hard.FindPath(_task.groundIndex, portalPoint, ePoint, default, false);
                                break;
                            case TilemapLayer.Water:
                                toPortalRes = Map.I.water_Hard.FindPath(_task.waterIndex, portalPoint, ePoint, default, false);
                                break;
                        }
                        if (toPortalRes != null && toPortalRes.path.Count > 0)
                            toEndPortalResults.Add(eLand.portals[portalPoint], toPortalRes);
                    }

                    var portalPathRes = FindPortalPath(_task.index, startPortalData, toEndPortalResults, ePoint, walkableWaterLands);

                    List<LandDoor> doors = new List<LandDoor>();
                    foreach (var item in portalPathRes.Item1) {
                        if (item.Item2.isDoor) {
                            doors.Add(item.Item1.landDoors.Values.First(a=>a.point == item.Item2.path.First()));
                        }
                    }

                    var points = portalPathRes.Item2;
                    var portalCost = portalPathRes.Item3;
                    if (points.Count == 0 || points.Last() != ePoint){
                        if (sameLandResult != null && sameLandResult.result == PathResultType.Success) {
                            return (sameLandResult.path, new List<LandDoor>());
                        }
                        else if (points.Count > 0 && sameLandResult != null && sameLandResult.path.Count > 0) {
                            var pivotdistance = Vector2Int.Distance(ePoint, sameLandResult.path.Last());

                            var targetPath = sameLandResult.path;
                            var targetDoors = new List<LandDoor>();
                            if (Vector2Int.Distance(ePoint, points.Last()) < pivotdistance) {
                                targetDoors = doors;
                                targetPath = points;
                            }
                            
                            return (targetPath, targetDoors);
                        }
                        else {
                            return (new List<Vector2Int>(), new List<LandDoor>());
                        }
                    }

                    var chosenPath = points;

                    var chosenDoors = doors;
                    if (sameLandResult != null) {
                        if (sameLandResult.result == PathResultType.Success) {
                            if (sameLandResult.pathCost < portalCost) {
                                chosenDoors = new List<LandDoor>();
                                portalCost = sameLandResult.pathCost;
                                chosenPath = sameLandResult.path;
                            }
                        }
                    }
                    return (chosenPath, chosenDoors);
                });
                return;
            }
        }
    }


    /// <summary>
    /// Number of background search slots; PortalData keeps one extra scratch entry for slot 0.
    /// </summary>
    public const int WAIT_POOL_COUNT = 16;
    List<LandPathResult> removeRequest = new List<LandPathResult>();
    List<int> releaseIndex = new List<int>();
    List<int> releaseGroundIndex = new List<int>();
    List<int> releaseWaterIndex = new List<int>();

    int sleepMillisecond = 5;
    /// <summary>
    /// Minimum age in frames before LogicUpdate publishes a request's result.
    /// </summary>
    public int searchPathFrameLimit = 90;

    /// <summary>
    /// Next request id, shared by FindPath and RegisterPathRequest and saved with the state.
    /// </summary>
    public int pathFindRequestIndex;
    /// <summary>
    /// Cleared while a rebuild is swapped in so LogicUpdate starts no new request; written by
    /// UpdateLandPaths.
    /// </summary>
    public volatile bool m_canPathFinding = true;

    /// <summary>
    /// A dispatched request with the three slot indices it holds, its running task and, once
    /// finished, the path and doors copied out by LogicUpdate.
    /// </summary>
    [Serializable]
    public class PathFindingTask {
        public LandPathResult result;
        public Task<(List<Vector2Int>, List<LandDoor>)> task;
        public int index;
        public int groundIndex;
        public int waterIndex;
        public List<Vector2Int> taskResultPath;
        public List<LandDoor> taskResultDoors;
        public List<Vector2Int> walkableWaterPoints;

        public PathFindingTask(int _index, int _groundIndex, int _waterIndex, LandPathResult _result, List<Vector2Int> _walkableWaterPoints) {
            result = _result;
            task = null;
            index = _index;
            groundIndex = _groundIndex;
            waterIndex = _waterIndex;
            walkableWaterPoints = _walkableWaterPoints;
        }

        /// <summary>
        /// taskResultPath is saved as null while the task still runs; Deserialize uses that to
        /// restart it.
        /// </summary>
        public Data Serialize() {
            var data = new Data() {
                result = result.Serialize(),
                index = index,
                groundIndex = groundIndex,
                waterIndex = waterIndex,
                path = taskResultPath?.Serialize(),
                doors = taskResultDoors?.Select(a=>a.Serialize()).ToList(),
                walkableWaterPoints = walkableWaterPoints.Serialize(),
            };
            return data;
        }

        public static PathFindingTask Deserialize(Data data) {
            if (data == null) return null;
            return new PathFindingTask(data.index, data.groundIndex, data.waterIndex, LandPathResult.Deserialize(data.result, true), data.walkableWaterPoints.Value.Deserialize()) {
                taskResultPath = data.path.Value.Deserialize(),
                taskResultDoors = data.doors.Value?.Select(a=>LandDoor.Deserialize(a)).ToList(),
            };
        }

        [ProtoContract]
        public class Data {
            [ProtoMember(1)]
            public LandPathResult.Data result;
            [ProtoMember(2)]
            public int index;
            [ProtoMember(3)]
            public int groundIndex;
            [ProtoMember(4)]
            public int waterIndex;
            [ProtoMember(5)]
            public ListData<Vector2IntExtend.Data> path;
            [ProtoMember(6)]
            public ListData<LandDoor.Data> doors;
            [ProtoMember(7)]
            public ListData<Vector2IntExtend.Data> walkableWaterPoints;
        }
    }

    /// <summary>
    /// Per-slot A* scratch state kept on each portal: cost so far, estimated total, heap position
    /// (-1 while not in the open heap) and whether it is closed.
    /// </summary>
    public class TempPortalData {
        public int gCost;
        public int fCost;
        public int heapIndex;
        public bool closed;
    }

    private Task<(LandGroup[,], List<LandGroup>, List<PortalData>)> updateLandPathsTask;

    /// <summary>
    /// A* over the portal graph, run once per end-portal candidate from the same start node, each
    /// time after resetting the slot's scratch data of the start node and of every portal in
    /// Portals. Candidates whose points reach _endPoint after appending the end leg beat those that
    /// do not, and the lower cost decides among equals. Returns the portal steps, the tile path and
    /// its cost.
    /// </summary>
    private (List<(PortalData, NeighborData)>, List<Vector2Int>, int) FindPortalPath(int _poolIndex, PortalData _sPortalData, Dictionary<PortalData, ABPathResult> _ePathResults, Vector2Int _endPoint
    , HashSet<LandGroup> _walkbaleWaterLand) {
        void ResetTempPortalData(TempPortalData _data) {
            // Half of int.MaxValue marks a portal as not yet reached.
            _data.gCost = int.MaxValue / 2;
            _data.fCost = 0;
            _data.heapIndex = -1;
            _data.closed = false;
        }

        // Neighbours are stored edges plus doors; any edge or door ending in a water region
        // without a usable ship is dropped. A door becomes a two-tile edge to the portal on the
        // other side, costing LandDoorCost when that side is water.
        void GetNeighbors(PortalData _portal, List<NeighborData> _outList) {
            _outList.Clear();
            foreach (var portal in _portal.connects) {
                var land = LandGroupMap[portal.Key.x, portal.Key.y];
                if (land.layer == TilemapLayer.Water && !_walkbaleWaterLand.Contains(land))
                    continue;
                _outList.Add(portal.Value);
            }
            foreach (var door in _portal.landDoors) {
                var land = LandGroupMap[door.Value.toLandPoint.x, door.Value.toLandPoint.y];
                if (land.layer == TilemapLayer.Water && !_walkbaleWaterLand.Contains(land))
                    continue;
                _outList.Add(new NeighborData(door.Key.portals[door.Value.toLandPoint], new List<Vector2Int> { door.Value.point, door.Value.toLandPoint }, door.Key.layer == TilemapLayer.Water ? LandDoorCost : 0, false, true));
            }
        }

        List<NeighborData> neighbors = new();

        var pathDatas = new Dictionary<PortalData, (List<(PortalData,NeighborData)>, List<Vector2Int>, int)>();

        var startPoolData = _sPortalData.tempPortalDatas[_poolIndex];

        foreach (var ePathResult in _ePathResults) {
            var bestPath = new List<(PortalData,NeighborData)>();
            var bestPoints = new List<Vector2Int>();
            var bestCost = int.MaxValue;

            ResetTempPortalData(startPoolData);

            foreach (var portal in Portals) {
                ResetTempPortalData(portal.tempPortalDatas[_poolIndex]);
            }

            var ePortal = ePathResult.Key;
            var open = new MinHeap<PortalData>(
                (a, b) => a.tempPortalDatas[_poolIndex].fCost.CompareTo(b.tempPortalDatas[_poolIndex].fCost),
                _node => _node.tempPortalDatas[_poolIndex].heapIndex,
                (_node, _index) => _node.tempPortalDatas[_poolIndex].heapIndex = _index
            );

            startPoolData.gCost = 0;
            // The start node's estimate is its heuristic distance to the current end candidate.
            startPoolData.fCost = GetHeuristic(_sPortalData.pos, ePortal.pos);
            open.Add(_sPortalData);

            var cameFrom = new Dictionary<PortalData, (PortalData prev, NeighborData data)>();

            while (open.Count > 0)
            {
                var currentPortal = open.Pop();
                if (currentPortal == ePortal)
                {
                    (bestPath, bestPoints, bestCost) = ReconstructPath(currentPortal, cameFrom);
                    break;
                }

                currentPortal.tempPortalDatas[_poolIndex].closed = true;

                GetNeighbors(currentPortal, neighbors);
                for (int i = 0; i < neighbors.Count; i++)
                {
                    // 邻居 门(到另一个地块陆地格子） 门传送的长度 
                    var neighborInfo = neighbors[i];
                    var neighborPortal = neighborInfo.portalData;

                    var neighborPoolData = neighborPortal.tempPortalDatas[_poolIndex];
                    if (neighborPoolData.closed)
                        continue;

                    var path = neighborInfo.path;
                    var pathCost = neighborInfo.pathCost;
                    // Edges without a path are never taken.
                    if (path == null || path.Count == 0)
                        continue;

                    // Relaxation: a lower cost replaces the previous parent, and the heap entry is
                    // added or moved using its stored heap index.
                    int tentativeG = currentPortal.tempPortalDatas[_poolIndex].gCost + pathCost;
                    if (tentativeG < neighborPoolData.gCost)
                    {
                        cameFrom[neighborPortal] = (currentPortal, neighborInfo);

                        neighborPoolData.gCost = tentativeG;
                        neighborPoolData.fCost = tentativeG + GetHeuristic(neighborPortal.pos, ePortal.pos);

                        if (neighborPoolData.heapIndex == -1)
                            open.Add(neighborPortal);
                        else
                            open.Update(neighborPortal);
                    }
                }
            }

            pathDatas.Add(ePortal, (bestPath, bestPoints, bestCost));
        }

        var finalPath = new List<(PortalData,NeighborData)>();
        var finalPoints = new List<Vector2Int>();
        var finalCost = int.MaxValue;
        foreach (var item in pathDatas){
            var end = item.Key;
            var path = item.Value.Item1;
            var points = new List<Vector2Int>(item.Value.Item2);
            var cost = item.Value.Item3;

            // The end leg is appended only when the route reached the end portal's tile, and its
            // cost is added with it.
            if (points.Count > 0 && points.Last() == end.pos){
                points.AddRange(_ePathResults[end].path);
                cost += _ePathResults[end].pathCost;
            }

            if (points.Count == 0) continue;
            // Example: if the first candidate stops short and the second ends on _endPoint, the
            // second wins whatever its cost; two candidates that both end there are compared by
            // cost.
            if (finalPoints.Count == 0 || (finalPoints.Last() != _endPoint && points.Last() == _endPoint)){
                finalPath = path;
                finalPoints = points;
                finalCost = cost;
            }
            else if (finalPoints.Last() != _endPoint && points.Last() != _endPoint || (finalPoints.Last() == _endPoint && points.Last() == _endPoint)){
                if (cost < finalCost){
                    finalPath = path;
                    finalCost = cost;
                    finalPoints = points;
                }
            }
        }
        return (finalPath, finalPoints, finalCost);
    }

    /// <summary>
    /// Walks cameFrom back from the reached portal to the start node, which has no entry, and
    /// reverses. The steps pair each portal with the edge leaving it, so the edge out of the start
    /// node is not among them; the tile path joins all edges, dropping a junction tile repeated at
    /// an edge's start. Example: edges [a,b,c] and [c,d] give [a,b,c,d].
    /// </summary>
    private (List<(PortalData, NeighborData)> path, List<Vector2Int> points, int cost) ReconstructPath(
        PortalData meet,
        Dictionary<PortalData, (PortalData prev, NeighborData data)> cameFrom)
    {
        var rawPath = new List<(PortalData portal, NeighborData data)>();
        var path = new List<(PortalData portal, NeighborData data)>();
        var points = new List<Vector2Int>();
        var cost = 0;

        var cur = meet;
        while (cameFrom.TryGetValue(cur, out var pair))
        {
            rawPath.Add((cur, pair.data));
            cur = pair.prev;
        }
        rawPath.Reverse();

        for (int i = 0; i < rawPath.Count - 1; i++)
        {
            var curPortal = rawPath[i].portal;       // A
            var next = rawPath[i + 1].data;               // 离开 A 的那段路

            path.Add((curPortal, next));
        }

        foreach (var node in rawPath)
        {
            var data = node.data;
            var edge = data.path;
            var edgeCost = data.pathCost;
            if (edge != null && edge.Count > 0)
            {
                if (points.Count > 0 && points.Last() == edge[0])
                {
                    points.AddRange(edge.GetRange(1, edge.Count - 1));
                }
                else
                {
                    points.AddRange(edge);
                }
            }
            cost += edgeCost;
        }
        return (path, points, cost);
    }

    /// <summary>
    /// Manhattan distance times 10. Example: (0,0) to (3,4) gives 70. The swapped names x and y do
    /// not change the sum.
    /// </summary>
    private int GetHeuristic(Vector2Int a, Vector2Int b) {
        var y = Mathf.Abs(a.x - b.x);
        var x = Mathf.Abs(a.y - b.y);
        return (x + y) * 10;
    }

    /// <summary>
    /// Looks up a request by id among dispatched tasks first, then among queued requests; a result
    /// already published has left PathFindingTasks and is not found here.
    /// </summary>
    public LandPathResult GetPathFindRequest(int _index) {
        foreach (var info in PathFindingTasks) {
            if (_index == info.result.id) {
                return info.result;
            }
        }
        foreach (var result in PathFindRequests) {
            if (_index == result.id) {
                return result;
            }
        }
        return null;
    }
    #endregion



    /// <summary>
    /// Region holding a tile; the position must lie inside the map.
    /// </summary>
    public LandGroup GetLandGroup(Vector2Int _pos)
    {
        return LandGroupMap[_pos.x, _pos.y];
    }

    #region Save
    /// <summary>
    /// Saves blocks as lists of blocked tiles, groups and portals in list order, and the map as one
    /// region index per tile, so every reference survives as an index into LandGroups or Portals.
    /// </summary>
    public Data Serialize() {
        List<Vector2Int> groundBlocks = new List<Vector2Int>();
        List<Vector2Int> waterBlocks = new List<Vector2Int>();
        for (int x = 0; x < MapSize.x; x++) {
            for (int y = 0; y < MapSize.y; y++) {
                if (GroundBlocks[x,y]) {
                    groundBlocks.Add(new Vector2Int(x,y));
                }
                if (WaterBlocks[x,y]) {
                    waterBlocks.Add(new Vector2Int(x,y));
                }
            }
        }
        var data = new Data {
            frameCount = frameCount,
            pathFindRequestIndex = pathFindRequestIndex,
            firstCacheFrameCount = FirstCacheFrameCount,

            groundBlocks = groundBlocks.Serialize(),
            waterBlocks = waterBlocks.Serialize(),

            updateGroundBlocks = UpdateGroundBlock.Select(a=>new SerializableKeyValue<Vector2IntExtend.Data, bool>(a.Key.Serialize(), a.Value)).ToList(),
            updateWaterBlocks = UpdateWaterBlock.Select(a=>new SerializableKeyValue<Vector2IntExtend.Data, bool>(a.Key.Serialize(), a.Value)).ToList(),
            updateLandCaches = UpdateLandCaches.Select(a=>new SerializableKeyValue<Vector2IntExtend.Data, TilemapLayer>(a.Key.Serialize(), a.Value)).ToList(),
            waitIndexPool = WaitIndexPool,
            landGroups = LandGroups.Select(a=>a.Serialize()).ToList(),
            portals = Portals.Select(a=>a.Serialize()).ToList(),
            landGroupMap = new List<SerializableKeyValue<Vector2IntExtend.Data, int>>(),
            pathFindRequests = PathFindRequests.Select(a=>a.Serialize()).ToList(),
            pathFindingTasks = PathFindingTasks.Select(a=>a.Serialize()).ToList(),
            tempLandCaches = tempLandCaches.Select(a=>new SerializableKeyValue<Vector2IntExtend.Data, TilemapLayer>(a.Key.Serialize(), a.Value)).ToList(),
            isUpdating = isUpdating,
            startUpdateFrameCount = StartUpdateFrameCount,
        };
        for (int i = 0; i < MapSize.x; i++) {
            for (int j = 0; j < MapSize.y; j++) {
                data.landGroupMap.Add(new SerializableKeyValue<Vector2IntExtend.Data, int>(new Vector2Int(i,j).Serialize(), LandGroups.IndexOf(LandGroupMap[i, j])));
            }
        }
        return data;
    }

    /// <summary>
    /// Needs MapSize set by the constructor. Regions and portals are created in two passes: first
    /// each object with its plain fields, then the cross references, looked up by index in the now
    /// complete lists. Unfinished tasks are restarted, and a rebuild that was running is started
    /// again from its saved batch.
    /// </summary>
    public void Deserialize(Data _data) {
        frameCount = _data.frameCount;
        pathFindRequestIndex = _data.pathFindRequestIndex;
        FirstCacheFrameCount = _data.firstCacheFrameCount;

        // Tiles missing from the saved list are unblocked.
        GroundBlocks = new bool[MapSize.x, MapSize.y];
        foreach (var point in _data.groundBlocks) {
            GroundBlocks[point.x, point.y] = true;
        }
        WaterBlocks = new bool[MapSize.x, MapSize.y];
        foreach (var point in _data.waterBlocks) {
            WaterBlocks[point.x, point.y] = true;
        }

        UpdateGroundBlock.Clear();
        foreach (var item in _data.updateGroundBlocks) {
            UpdateGroundBlock.Add(item.key.Deserialize(), item.value);
        }
        UpdateWaterBlock.Clear();
        foreach (var item in _data.updateWaterBlocks) {
            UpdateWaterBlock.Add(item.key.Deserialize(), item.value);
        }
        UpdateLandCaches.Clear();
        foreach (var item in _data.updateLandCaches) {
            UpdateLandCaches.Add(item.key.Deserialize(), item.value);
        }

        WaitIndexPool.Clear();
        WaitIndexPool.AddRange(_data.waitIndexPool);

        LandGroups.Clear();
        foreach (var landData in _data.landGroups) {
            var land = new LandGroup();
            land.DeserializeId(landData);
            LandGroups.Add(land);
        }
        Portals.Clear();
        foreach (var portalData in _data.portals) {
            var portal = new PortalData();
            portal.DeserializeId(portalData);
            Portals.Add(portal);
        }
        for (int i = 0; i < _data.landGroups.Count; i++) {
            LandGroups[i].Deserialize(_data.landGroups[i]);
        }
        for (int i = 0; i < _data.portals.Count; i++) {
            Portals[i].Deserialize(_data.portals[i]);
        }

        LandGroupMap = new LandGroup[MapSize.x, MapSize.y];
        foreach (var item in _data.landGroupMap) {
            var pos = item.key.Deserialize();
            LandGroupMap[pos.x, pos.y] = LandGroups[item.value];
        }

        PathFindRequests.Clear();
        PathFindRequests.AddRange(_data.pathFindRequests.Select(a=>LandPathResult.Deserialize(a, true)).ToList());

        PathFindingTasks.Clear();
        PathFindingTasks.AddRange(_data.pathFindingTasks.Select(a=>PathFindingTask.Deserialize(a)).ToList());
        // Removing the task's indices from the pools keeps them from being handed to another
        // request while the restarted task runs; List.Remove leaves a pool unchanged when the
        // index is already absent.
        foreach (var task in PathFindingTasks) {
            if (task.taskResultPath == null) {
                WaitIndexPool.Remove(task.index);
                Map.I.ground_Hard.OnceIndexPool.Remove(task.groundIndex);
                Map.I.water_Hard.OnceIndexPool.Remove(task.waterIndex);
                PathFindingAsync(task);
            }
        }

        isUpdating = _data.isUpdating;
        // StartUpdateLandPathsTask copies LandGroupMap, which has been restored above.
        if (isUpdating) {
            StartUpdateFrameCount = _data.startUpdateFrameCount;
            tempLandCaches = _data.tempLandCaches.ToDictionary(a=>a.key.Deserialize(), a=>a.value);
            StartUpdateLandPathsTask();
        }
    }

    /// <summary>
    /// Protobuf save of the whole state; the member numbers are the wire keys.
    /// </summary>
    [ProtoContract]
    public class Data {
        [ProtoMember(1)]
        public int frameCount;
        [ProtoMember(2)]
        public int pathFindRequestIndex;
        [ProtoMember(3)]
        public int firstCacheFrameCount;
        [ProtoMember(4)]
        public List<Vector2IntExtend.Data> groundBlocks = new List<Vector2IntExtend.Data>();
        [ProtoMember(5)]
        public List<Vector2IntExtend.Data> waterBlocks = new List<Vector2IntExtend.Data>();
        [ProtoMember(6)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, bool>> updateGroundBlocks = new List<SerializableKeyValue<Vector2IntExtend.Data, bool>>();
        [ProtoMember(7)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, bool>> updateWaterBlocks = new List<SerializableKeyValue<Vector2IntExtend.Data, bool>>();
        [ProtoMember(8)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, TilemapLayer>> updateLandCaches = new List<SerializableKeyValue<Vector2IntExtend.Data, TilemapLayer>>();
        [ProtoMember(9)]
        public List<int> waitIndexPool = new List<int>();
        [ProtoMember(10)]
        public List<LandGroup.Data> landGroups = new List<LandGroup.Data>();
        [ProtoMember(11)]
        public List<PortalData.Data> portals = new List<PortalData.Data>();
        [ProtoMember(12)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, int>> landGroupMap = new List<SerializableKeyValue<Vector2IntExtend.Data, int>>();
        [ProtoMember(13)]
        public List<LandPathResult.Data> pathFindRequests = new List<LandPathResult.Data>();
        [ProtoMember(14)]
        public List<PathFindingTask.Data> pathFindingTasks = new List<PathFindingTask.Data>();
        [ProtoMember(15)]
        public bool isUpdating;
        [ProtoMember(16)]
        public int startUpdateFrameCount;
        [ProtoMember(17)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, TilemapLayer>> tempLandCaches = new List<SerializableKeyValue<Vector2IntExtend.Data, TilemapLayer>>();
    }

    /// <summary>
    /// A connected set of tiles of one layer. grids indexes its tiles by cell pivot, portals holds
    /// its portals by tile, and landGroupPortals lists, for each neighbouring region, the tiles of
    /// this region's portals that face it.
    /// </summary>
    public class LandGroup
    {
        public TilemapLayer layer;
        public HashSet<Vector2Int> outlines = new HashSet<Vector2Int>();
        public int size;
        public bool isSetColor = false;
        public Color color;

        public Dictionary<Vector2Int, LangGroupGrid> grids = new Dictionary<Vector2Int, LangGroupGrid>();
        public Dictionary<Vector2Int, PortalData> portals = new Dictionary<Vector2Int, PortalData>();
        public Dictionary<LandGroup, HashSet<Vector2Int>> landGroupPortals = new();

        public LandGroup() { }
        public LandGroup(TilemapLayer _layer)
        {
            layer = _layer;
        }

        /// <summary>
        /// Portals and neighbouring regions are saved as indices into the lists of the
        /// MultiLandPath reached through Map.I.multiLandPath.
        /// </summary>
        public Data Serialize() {
            return new Data() {
                layer = layer,
                size = size,
                outlines = outlines.ToList().Serialize(),
                grids = grids.ToList().Select(a => new SerializableKeyValue<Vector2IntExtend.Data, LangGroupGrid.Data>(a.Key.Serialize(), a.Value.Serialize())).ToList(),
                portals = portals.ToList().Select(a => new SerializableKeyValue<Vector2IntExtend.Data, int>(a.Key.Serialize(), Map.I.multiLandPath.Portals.IndexOf(a.Value))).ToList(),
                landGroupPortals = landGroupPortals.ToList().Select(a => new SerializableKeyValue<int, List<Vector2IntExtend.Data>>(Map.I.multiLandPath.LandGroups.IndexOf(a.Key), a.Value.ToList().Serialize())).ToList(),
            };
        }

        /// <summary>
        /// First pass: restores the fields that need no other object, so every region exists before
        /// references are resolved.
        /// </summary>
        public void DeserializeId(Data data) {
            if (data == null) return;
            layer = data.layer;
            size = data.size;
            outlines = new HashSet<Vector2Int>(data.outlines.Value.Deserialize());
            grids = data.grids.Value.ToDictionary(a=>a.key.Deserialize(), a=>LangGroupGrid.Deserialize(a.value));
        }

        /// <summary>
        /// Second pass: resolves portal and neighbour indices, which needs every region and portal
        /// created beforehand.
        /// </summary>
        public void Deserialize(Data data) {
            if (data == null) return;

            portals = data.portals.Value.ToDictionary(a=>a.key.Deserialize(), a=>Map.I.multiLandPath.Portals[a.value]);
            landGroupPortals = data.landGroupPortals.Value.ToDictionary(a=>Map.I.multiLandPath.LandGroups[a.key], a=>new HashSet<Vector2Int>(a.value.Deserialize()));
        }

        [ProtoContract]
        public class Data {
            [ProtoMember(1)]
            public TilemapLayer layer;
            [ProtoMember(2)]
            public int size;
            [ProtoMember(3)]
            public ListData<Vector2IntExtend.Data> outlines;
            [ProtoMember(4)]
            public ListData<SerializableKeyValue<Vector2IntExtend.Data, LangGroupGrid.Data>> grids;
            [ProtoMember(5)]
            public ListData<SerializableKeyValue<Vector2IntExtend.Data, int>> portals;
            [ProtoMember(6)]
            public ListData<SerializableKeyValue<int, List<Vector2IntExtend.Data>>> landGroupPortals;
        }
    }

    /// <summary>
    /// A portal tile with its doors to neighbouring regions, keyed by region, and its stored
    /// in-region edges, keyed by target tile.
    /// </summary>
    public class PortalData {
        public Vector2Int pos;
        public Dictionary<LandGroup, LandDoor> landDoors = new ();
        public Dictionary<Vector2Int, NeighborData> connects = new ();

        /// <summary>
        /// One scratch entry per search slot: index 0 for synchronous searches and 1 to
        /// WAIT_POOL_COUNT for background tasks.
        /// </summary>
        public TempPortalData[] tempPortalDatas = new TempPortalData[WAIT_POOL_COUNT + 1];

        public PortalData() {
            for (int i = 0; i < tempPortalDatas.Length; i++)
            {
                tempPortalDatas[i] = new TempPortalData();
            }
        }
        public PortalData(Vector2Int _point) {
            pos = _point;
            for (int i = 0; i < tempPortalDatas.Length; i++)
            {
                tempPortalDatas[i] = new TempPortalData();
            }
        }

        public Data Serialize() {
            return new Data() {
                pos = pos.Serialize(),
                landDoors = landDoors.ToList().Select(a=>new SerializableKeyValue<int, LandDoor.Data>(Map.I.multiLandPath.LandGroups.IndexOf(a.Key), a.Value.Serialize())).ToList(),
                connects = connects.ToList().Select(a=>new SerializableKeyValue<Vector2IntExtend.Data, NeighborData.Data>(a.Key.Serialize(), a.Value.Serialize())).ToList(),
            };
        }

        public void DeserializeId(Data data) {
            if (data == null) return;
            pos = data.pos.Deserialize();
        }

        public void Deserialize(Data data) {
            if (data == null) return;

            landDoors = data.landDoors.Value.ToDictionary(a=>Map.I.multiLandPath.LandGroups[a.key], a=>LandDoor.Deserialize(a.value));
            connects = data.connects.Value.ToDictionary(a=>a.key.Deserialize(), a=>NeighborData.Deserialize(a.value));
        }

        [ProtoContract]
        public class Data {
            [ProtoMember(1)]
            public Vector2IntExtend.Data pos;
            [ProtoMember(2)]
            public ListData<SerializableKeyValue<int, LandDoor.Data>> landDoors;
            [ProtoMember(3)]
            public ListData<SerializableKeyValue<Vector2IntExtend.Data, NeighborData.Data>> connects;
        }
    }
    #endregion

    
    /// <summary>
    /// A set of region pieces joined by the merge searches, together with their common layer.
    /// </summary>
    class SameGroup {
        public TilemapLayer layer;
        public HashSet<LandGroup> groups = new();
    }
}
