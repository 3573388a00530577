/*
 * Finds paths on a cost grid split into 16x16 blocks by first searching over border crossing cells
 * and then filling in the cell paths inside blocks. InitPortalsAsync must run before
 * InitPortalPathsAsync: the first fills CellCost, Grids, Portals and PortalDatas, and the second
 * links each block's crossings with precomputed inner paths. FindPath searches at once on the
 * caller's thread. RegisterPathRequest instead queues a request, which LogicUpdate hands to a
 * thread-pool task that holds a slot index, and publishes after a fixed frame delay. CacheCellCost
 * collects cell edits, which UpdatePortalsAndPaths rebuilds in the background and swaps in once no
 * search is running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sirenix.Utilities;
using UnityEngine;

public class HPAStarAsync
{
    /// <summary>
    /// One core is left for the calling thread, and Math.Max keeps the degree at least 1 on a
    /// single-core machine. Example: 8 logical processors give 7 parallel workers, and 1 processor
    /// gives 1.
    /// </summary>
    public static readonly ParallelOptions PARALLEL_OPTIONS = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };
    /// <summary>
    /// A directed link from one crossing to another through the inside of one block. gridPoint is
    /// that block's coordinate, path holds world cells and pathCost their summed cost. Because this
    /// is a struct, entries in a connectPortals list are changed by storing a new value at the
    /// index, never by editing a field in place. Temporary links made during a search carry a null
    /// path and zero cost.
    /// </summary>
    public struct NeighborData
    {
        public PortalData portalData;
        public Vector2Int gridPoint;
        public List<Vector2Int> path;
        public int pathCost;
        public NeighborData(PortalData _portalData, Vector2Int _gridPoint, List<Vector2Int> _path, int _pathCost)
        {
            this.portalData = _portalData;
            this.gridPoint = _gridPoint;
            this.path = _path;
            this.pathCost = _pathCost;
        }

        /// <summary>
        /// Only the target crossing's position is saved, not the object. HPAStarAsync.Deserialize
        /// resolves it through PortalDatas, so every PortalData has to exist before any link is
        /// rebuilt.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class Data
        {
            [ProtoBuf.ProtoMember(1)]
            public Vector2IntExtend.Data portal;
            [ProtoBuf.ProtoMember(2)]
            public Vector2IntExtend.Data gridPoint;
            [ProtoBuf.ProtoMember(4)]
            public int pathCost;

            // 遗留数据使用list, 必须含有默认构造
            [ProtoBuf.ProtoMember(3)]
            public List<Vector2IntExtend.Data> path = new List<Vector2IntExtend.Data>();
        }
        public Data Serialize()
        {
            return new Data
            {
                portal = Vector2IntExtend.Serialize(portalData.pos),
                gridPoint = Vector2IntExtend.Serialize(gridPoint),
                path = Vector2IntExtend.Serialize(path),
                pathCost = pathCost,
            };
        }
    }

    /// <summary>
    /// A crossing cell on a block border. connectPortals holds its stable links, which are built at
    /// init and rebuilt after cost changes. tempPortalDatas holds per-search scratch data, one
    /// entry per slot index.
    /// </summary>
    public class PortalData
    {
        public Vector2Int pos;
        public List<NeighborData> connectPortals = new List<NeighborData>();

        [ProtoBuf.ProtoContract]
        public class Data
        {
            // 遗留数据使用list, 必须含有默认构造
            [ProtoBuf.ProtoMember(1)]
            public List<HPAStarAsync.NeighborData.Data> connectPortals = new List<HPAStarAsync.NeighborData.Data>();
        }

        /// <summary>
        /// Only the links are saved. The crossing's own position is stored as the key next to this
        /// data in HPAStarAsync.Data.
        /// </summary>
        public Data Serialize()
        {
            return new Data
            {
                connectPortals = connectPortals.Select(a => a.Serialize()).ToList(),
            };
        }

        /// <summary>
        /// One scratch entry per slot: 16 wait slots, 16 once slots and slot 0. A search running
        /// with _poolIndex k reads and writes only entry k, so searches on different slots can run
        /// at the same time over the same crossings.
        /// </summary>
        public TempPortalData[] tempPortalDatas = new TempPortalData[WAIT_POOL_COUNT + ONCE_POOL_COUNT + 1];
        public PortalData(Vector2Int _pos)
        {
            this.pos = _pos;

            for (int i = 0; i < tempPortalDatas.Length; i++)
            {
                tempPortalDatas[i] = new TempPortalData();
            }
        }
    }

    /// <summary>
    /// Per-search A* state for one crossing. heapIndex -1 means the crossing is not in the open
    /// heap. isConnectS marks crossings reached from a temporary start node. connectPortals holds
    /// extra links for this search only, such as links to a temporary end node, and is cleared with
    /// the rest when the slot is reset.
    /// </summary>
    public class TempPortalData
    {
        public bool isConnectS;
        public float gCost;
        public float fCost;
        public bool closed;
        public int heapIndex = -1;

        public List<NeighborData> connectPortals = new List<NeighborData>();
    }
    
    /// <summary>
    /// One 16x16 block. point is the block coordinate, a cell coordinate divided by 16. portals
    /// holds the crossing cells on all four borders, so a crossing on a shared border is listed in
    /// both neighbouring blocks.
    /// </summary>
    public class Grid
    {
        public Vector2Int point;
        public HashSet<Vector2Int> portals;
        
        [ProtoBuf.ProtoContract]
        public class Data 
        {
            [ProtoBuf.ProtoMember(1)]
            public Vector2IntExtend.Data point;
            [ProtoBuf.ProtoMember(2)]
            public List<Vector2IntExtend.Data> portals = new List<Vector2IntExtend.Data>();
        }
        
        public Grid(Vector2Int _point)
        {
            point = _point;
            portals = new HashSet<Vector2Int>();
        }

        public Data Serialize()
        {
            return new Data
            {
                point = Vector2IntExtend.Serialize(point),
                portals = Vector2IntExtend.Serialize(portals.ToList()),
            };
        }

        /// <summary>
        /// A null data gives a null grid. Otherwise the block is rebuilt from its coordinate and
        /// its saved crossing cells.
        /// </summary>
        public static Grid Deserialize(Data data)
        {
            if (data == null) return null;

            var grid = new Grid(Vector2IntExtend.Deserialize(data.point));
            grid.portals.AddRange(Vector2IntExtend.Deserialize(data.portals));
            return grid;
        }
    }

    /// <summary>
    /// The sizes of the two slot ranges. Together with slot 0 they set the length of every
    /// tempPortalDatas array, so changing them changes that length too.
    /// </summary>
    public const int WAIT_POOL_COUNT = 16;
    public const int ONCE_POOL_COUNT = 16;
    public const int GRID_SIZE = 16; // 每个网格16
    public const int BLOCK_COST = -1; // 障碍

    public string key;
    public int frameCount;
    public Vector2Int MapSize { get; set; }
    public Grid[,] Grids { get; set; }
    /// <summary>
    /// Integer division counts only full blocks. Example: a map 100 cells wide gives 6 blocks,
    /// which cover cells 0 to 95.
    /// </summary>
    public int GridCountX => MapSize.x / GRID_SIZE;
    public int GridCountY => MapSize.y / GRID_SIZE;

    /// <summary>
    /// Indexed [x, y]. It is written only during init, at the rebuild swap and on Deserialize.
    /// Worker threads read it without locks.
    /// </summary>
    public int[,] CellCost { get; set; } // 每个坐标的代价, -1是阻挡
    public Func<Vector2Int, int> GetCellCost { get; set; } // 获取单元格代价
    public Func<Vector2Int, bool> IsBlock { get; set; } // 是否是阻挡

    /// <summary>
    /// Pending edits, mapping a cell to its new cost, that are not yet in CellCost.
    /// UpdatePortalsAndPaths moves them into tempCostCache when a rebuild starts.
    /// </summary>
    public Dictionary<Vector2Int, int> CellCostCaches { get; } = new Dictionary<Vector2Int, int>();
    public int FirstCacheFrameCount { get; set; }  = 0; // 第一次缓存的帧数

    /// <summary>
    /// Portals and PortalDatas hold the same PortalData objects. The dictionary is used for
    /// iteration and the array for direct lookup by cell, where null means the cell is not a
    /// crossing. Every add or removal has to touch both.
    /// </summary>
    public Dictionary<Vector2Int, PortalData> Portals { get; } = new Dictionary<Vector2Int, PortalData>();
    public PortalData[,] PortalDatas { get; set; }

    /// <summary>
    /// Incremented for each request made by FindPath or RegisterPathRequest, which gives the ids
    /// that GetPathFindRequest looks up. It is saved so ids keep counting up after a load.
    /// </summary>
    public int pathFindRequestIndex;
    /// <summary>
    /// Free wait slots. LogicUpdate takes them from the front and puts them back at the end when a
    /// worker finishes.
    /// </summary>
    public List<int> WaitIndexPool { get; } = new List<int>();
    public List<int> OnceIndexPool { get; } = new List<int>();
    /// <summary>
    /// Shared by the main thread and the worker threads. Each local search gets a finder, runs it,
    /// and releases it right after.
    /// </summary>
    private AStarPool m_pathfinderPool;
    public int StartUpdateFrameCount = 0;
    
    /// <summary>
    /// Save snapshot. The ProtoMember numbers are not in field order, and fields 13 to 15 and 100
    /// sit beside the older ones, so each number must keep its meaning for existing saves.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)]
        public int frameCount;
        [ProtoBuf.ProtoMember(2)]
        public int pathFindRequestIndex;
        [ProtoBuf.ProtoMember(3)]
        public int firstCacheFrameCount;

        [ProtoBuf.ProtoMember(13)]
        public bool isUpdating;
        [ProtoBuf.ProtoMember(14)]
        public int startUpdateFrameCount;
        
        // 遗留数据使用list, 必须含有默认构造
        [ProtoBuf.ProtoMember(4)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, int>> cellCost = new List<SerializableKeyValue<Vector2IntExtend.Data, int>>();
        [ProtoBuf.ProtoMember(5)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, int>> cellCostCaches = new List<SerializableKeyValue<Vector2IntExtend.Data, int>>();
        [ProtoBuf.ProtoMember(6)]
        public List<int> waitIndexPool = new List<int>();
        [ProtoBuf.ProtoMember(100)]
        public List<int> onceIndexPool = new List<int>();
        [ProtoBuf.ProtoMember(7)]
        public List<Grid.Data> grids = new List<Grid.Data>();
        [ProtoBuf.ProtoMember(8)]
        public List<Vector2IntExtend.Data> portalDataPoses = new List<Vector2IntExtend.Data>();
        [ProtoBuf.ProtoMember(9)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, PortalData.Data>> portalDatas = new List<SerializableKeyValue<Vector2IntExtend.Data, PortalData.Data>>();
        [ProtoBuf.ProtoMember(10)]
        public List<Vector2IntExtend.Data> portals = new List<Vector2IntExtend.Data>();
        [ProtoBuf.ProtoMember(11)]
        public List<ABPathResult.Data> pathFindRequests = new List<ABPathResult.Data>();
        [ProtoBuf.ProtoMember(12)]
        public List<PathFindingTask.Data> pathFindingTasks = new List<PathFindingTask.Data>();
        [ProtoBuf.ProtoMember(15)]
        public List<SerializableKeyValue<Vector2IntExtend.Data, int>> tempCostCache = new List<SerializableKeyValue<Vector2IntExtend.Data, int>>();
    }
    
    /// <summary>
    /// Ties a slot index and a request to the worker Task that computes it. taskResultPath stays
    /// null until LogicUpdate collects the worker's output, and Deserialize restarts a task when
    /// that field is still null.
    /// </summary>
    [System.Serializable]
    public class PathFindingTask
    {
        public int index;
        public ABPathResult result;
        
        public Task<(List<Vector2Int> path, int pathCost)> task;
        public List<Vector2Int> taskResultPath;
        public int taskResultCost;
        
        public PathFindingTask(int _index, ABPathResult _result)
        {
            index = _index;
            result = _result;
            task = null;
        }
        
        [ProtoBuf.ProtoContract]
        public class Data
        {
            [ProtoBuf.ProtoMember(1)]
            public int index;
            [ProtoBuf.ProtoMember(2)]
            public ABPathResult.Data result;
            [ProtoBuf.ProtoMember(3)]
            public ListData<Vector2IntExtend.Data> path;
            [ProtoBuf.ProtoMember(4)]
            public int cost;
        }
        /// <summary>
        /// The worker Task itself is not saved, only the result collected from it, together with
        /// the request and the slot index.
        /// </summary>
        public Data Serialize()
        {
            return new Data
            {
                index = index,
                result = result.Serialize(),
                path = (ListData<Vector2IntExtend.Data>)Vector2IntExtend.Serialize(taskResultPath),
                cost = taskResultCost,
            };
        }
        
        public static PathFindingTask Deserialize(Data data)
        {
            if (data == null) return null;
            return new PathFindingTask(data.index, ABPathResult.Deserialize(data.result, true))
            {
                taskResultPath = Vector2IntExtend.Deserialize(data.path.Value),
                taskResultCost = data.cost,
            };
        }
    }
    
    /// <summary>
    /// Tasks that have been dispatched stay here until their request is published as Success or
    /// Failed.
    /// </summary>
    public List<PathFindingTask> PathFindingTasks { get; } = new List<PathFindingTask>();

    /// <summary>
    /// Requests that have not been dispatched yet. HashSet enumeration order is not defined, so
    /// LogicUpdate does not dispatch them in arrival order.
    /// </summary>
    public HashSet<ABPathResult> PathFindRequests { get; } = new HashSet<ABPathResult>();

    private int sleepMillisecond = 5;

    /// <summary>
    /// Reused each frame so LogicUpdate does not allocate new lists. Both are cleared before each
    /// use.
    /// </summary>
    private List<ABPathResult> removeRequest = new List<ABPathResult>();
    private List<int> releaseIndex = new List<int>();

    public int updatePortalsFrameInterval = 30; // 等待多久插件更新(缓存的第几帧后等待)
    public int updatePortalsFrameLimit = 30; // 更新任务的限制时间, 用于分摊耗时(不同大地图)
    /// <summary>
    /// The edits that a running rebuild works from. The worker only reads it, and its values are
    /// written into CellCost when the rebuild is swapped in.
    /// </summary>
    private Dictionary<Vector2Int, int> tempCostCache = new Dictionary<Vector2Int, int>();
    /// <summary>
    /// Volatile because the cost delegate made in StartUpdatePortalsAndPathsTask reads this flag on
    /// worker threads.
    /// </summary>
    public volatile bool isUpdating = false;
    private Task updatePortalsAndPathsTask;
    /// <summary>
    /// Written by the rebuild worker: for each changed block, its new set of crossing cells.
    /// </summary>
    private ConcurrentDictionary<Vector2Int, HashSet<Vector2Int>> updateGridPortals = new ConcurrentDictionary<Vector2Int, HashSet<Vector2Int>>();
    /// <summary>
    /// Written by the rebuild worker and keyed by (from, to) crossing. The value holds the block
    /// the path goes through, the world-cell path and its cost.
    /// </summary>
    private ConcurrentDictionary<ValueTuple<Vector2Int, Vector2Int>, ValueTuple<Vector2Int, List<Vector2Int>, int>> newPortalPaths = new ConcurrentDictionary<ValueTuple<Vector2Int, Vector2Int>, ValueTuple<Vector2Int, List<Vector2Int>, int>>();

    /// <summary>
    /// No grid data is built here. InitPortalsAsync and then InitPortalPathsAsync, or Deserialize,
    /// must run before any search.
    /// </summary>
    public HPAStarAsync(string _key, Vector2Int _mapSize, Func<Vector2Int, bool> _isBlock, Func<Vector2Int, int> _getCellCost)
    {
        key = _key;
        frameCount = 0;
        MapSize = _mapSize;
        IsBlock = _isBlock;
        GetCellCost = _getCellCost;
        m_pathfinderPool = new AStarPool(33, 16);
        // Wait slots are numbered 1-16 and once slots 17-32. Slot 0 stays free for synchronous
        // FindPath calls, and each PortalData holds 33 tempPortalDatas, one per slot.
        for (int i = 0; i < WAIT_POOL_COUNT; i++)
        {
            WaitIndexPool.Add(i + 1);
            OnceIndexPool.Add(i + 1 + WAIT_POOL_COUNT);
        }
    }

    /// <summary>
    /// Searches dispatched tasks first and then waiting requests, comparing the argument with each
    /// request id. It returns null when the id is unknown, or when the request was already
    /// published and dropped from PathFindingTasks.
    /// </summary>
    public ABPathResult GetPathFindRequest(int _index)
    {
        foreach (var task in PathFindingTasks)
        {
            if (_index == task.result.id)
                return task.result;
        }
        foreach (var request in PathFindRequests)
        {
            if (_index == request.id)
                return request;
        }
        return null;
    }

    /// <summary>
    /// The whole build runs on a thread-pool task. progress is reported from worker threads, so the
    /// IProgress implementation decides which thread its callback runs on.
    /// </summary>
    public async Task InitPortalsAsync(IProgress<float> progress = null)
    {
        await Task.Run(() =>
        {
            CellCost = new int[MapSize.x, MapSize.y];

            // The loop variable named y runs over the x axis, so the indices read as [x, y]
            // throughout.
            for (int y = 0; y < MapSize.x; y++)
            {
                for (int x = 0; x < MapSize.y; x++)
                {
                    CellCost[y, x] = GetCellCost(new Vector2Int(y, x));
                    // IsBlock wins over the cost delegate: a blocked cell is stored as -1 whatever
                    // cost it reports.
                    if (IsBlock(new Vector2Int(y, x))) CellCost[y, x] = BLOCK_COST;
                }
            }

            Grids = new Grid[GridCountX, GridCountY];
            PortalDatas = new PortalData[MapSize.x, MapSize.y];

            // Each iteration fills one column of blocks, so no two iterations write the same array
            // element.
            Parallel.For(0, GridCountX, PARALLEL_OPTIONS, x =>
            {
                for (int y = 0; y < GridCountY; y++)
                {
                    Grids[x, y] = new Grid(new Vector2Int(x, y));
                }
            });

            // Only left and up neighbours are visited, so each shared border is scanned once. Each
            // block's right and down borders are covered by the neighbour's pass.
            Vector2Int[] dirs = new Vector2Int[] { Vector2Int.left, Vector2Int.up};

            int total = GridCountX * GridCountY;
            int processed = 0;
            Parallel.For(0, GridCountX, PARALLEL_OPTIONS, x => 
            {
                for (int y = 0; y < GridCountY; y++)
                {
                    var grid = Grids[x, y];

                    foreach (var dir in dirs)
                    {
                        int nx = x + dir.x;
                        int ny = y + dir.y;

                        if (nx >= 0 && nx < GridCountX && ny >= 0 && ny < GridCountY)
                        {
                            Grid neighbor = Grids[nx, ny];
                            var portals = GetPortalsBetween(grid.point, neighbor.point);

                            // Portals is shared by all iterations. A corner cell can come from two
                            // borders of the same block, for example cell (16, 31) lies on both
                            // the left and the top border of block (1, 1), so TryAdd keeps the
                            // first PortalData.
                            lock (Portals)
                            {
                                foreach (var pos in portals)
                                {
                                    Portals.TryAdd(pos, new PortalData(pos));
                                }
                            }
                            
                            // Each block is locked because another iteration can add to the same
                            // block at the same time, when it handles that block as its left or
                            // upper neighbour.
                            lock (grid) 
                            {
                                foreach (var pos in portals)
                                {
                                    grid.portals.Add(pos);
                                }
                            }
                            lock (neighbor) 
                            {
                                foreach (var pos in portals)
                                {
                                    neighbor.portals.Add(pos);
                                }
                            }
                        }
                    }
                    
                    int current = Interlocked.Increment(ref processed);
                    // Progress is only sent every 50 blocks, so on small maps the only report may
                    // be the final 1.
                    if (current % 50 == 0)
                        progress?.Report(current / (float)total);
                }
            });
            // Runs only after every crossing has been added. Keys are unique cells, so the
            // parallel writes never hit the same array element.
            System.Threading.Tasks.Parallel.ForEach(Portals, PARALLEL_OPTIONS, (_portal) => 
            {
                PortalDatas[_portal.Key.x, _portal.Key.y] = _portal.Value;
            });
            progress?.Report(1f);
        });
    }

    /// <summary>
    /// Scans the 16 cell pairs across the border between blocks _a and _b. aPos always lies in the
    /// right-hand block of a vertical border and in the lower block of a horizontal one, so both
    /// blocks describe a shared border with the same cells. Example: block (1, 0) with dir left
    /// gives aPos x = 16 and bPos x = 15.
    /// </summary>
    private HashSet<Vector2Int> GetPortalsBetween(Vector2Int _a, Vector2Int _b)
    {
        HashSet<Vector2Int> portals = new HashSet<Vector2Int>();
        int x = _a.x;
        int y = _a.y;
        var dir = _b - _a;
        bool isVertical = (dir == Vector2Int.up || dir == Vector2Int.down);

        List<Vector2Int> portalPoints = new List<Vector2Int>();
    
        for (int i = 0; i < GRID_SIZE; i++)
        {
            Vector2Int aPos, bPos;

            if (isVertical)
            {
                int px = x * GRID_SIZE + i;
                int py = (dir == Vector2Int.up) ? (y + 1) * GRID_SIZE - 1 : y * GRID_SIZE - 1;
                aPos = new Vector2Int(px, py);
                bPos = new Vector2Int(px, py + 1);
            }
            else
            {
                int px = (dir == Vector2Int.left) ? x * GRID_SIZE : (x + 1) * GRID_SIZE;
                int py = y * GRID_SIZE + i;
                aPos = new Vector2Int(px, py);
                bPos = new Vector2Int(px - 1, py);
            }

            // A run of open border cells is closed by a blocked cell on either side. Each closed
            // run gives one crossing at its cheapest cell.
            if (CellCost[aPos.x, aPos.y] == BLOCK_COST || CellCost[bPos.x, bPos.y] == BLOCK_COST)
            {
                if (portalPoints.Count > 0)
                {
                    portals.Add(GetMinCostPortal(portalPoints, a => CellCost[a.x, a.y]));
                    portalPoints.Clear();
                }
            }
            else
            {
                portalPoints.Add(aPos);
            }
        }
    
        if (portalPoints.Count > 0)
        {
            portals.Add(GetMinCostPortal(portalPoints, a => CellCost[a.x, a.y]));
        }

        return portals;
    }

    /// <summary>
    /// Callers pass only non-empty runs. Only a strictly lower cost replaces the middle cell.
    /// Example: costs [3, 1, 1, 2] start at index 2 with cost 1, index 1 is not lower, so index 2
    /// is returned.
    /// </summary>
    public Vector2Int GetMinCostPortal(List<Vector2Int> _portals, Func<Vector2Int, int> _getCost)
    {
        // The search starts from the middle of the run, so when costs are equal the middle cell
        // wins over the ends.
        Vector2Int best = _portals[_portals.Count / 2];
        int cost = _getCost(best);
        foreach (var pos in _portals)
        {
            int c = _getCost(pos);
            if (c < cost)
            {
                cost = c;
                best = pos;
            }
        }
        return best;
    }
    
    /// <summary>
    /// Needs the crossings from InitPortalsAsync. Each block's paths are computed in parallel, and
    /// the merge into connectPortals is done under one lock, because several blocks can give links
    /// from the same crossing.
    /// </summary>
    public async Task InitPortalPathsAsync(IProgress<float> progress = null)
    {
        int total = Grids.Length;
        int processed = 0;
        object localLock = new object(); 

        await Task.Run(() =>
        {
            Parallel.ForEach(Grids.Cast<Grid>(), PARALLEL_OPTIONS, grid => 
            {
                var portalPaths = GetGridPortalPaths(grid.point, grid.portals, a => CellCost[a.x, a.y]);

                lock (localLock)
                {
                    foreach (var data in portalPaths)
                    {
                        var from = data.Key.Item1;
                        var to = data.Key.Item2;
                        var path = data.Value.Item1;
                        var pathCost = data.Value.Item2;

                        PortalData fromPortal = PortalDatas[from.x, from.y];

                        // Two crossings on the border between the same pair of blocks are listed
                        // in both blocks, so the same (from, to) pair can come from both. The
                        // cheaper path is kept, together with the block it goes through.
                        int existingIndex = -1;
                        for (int i = 0; i < fromPortal.connectPortals.Count; i++)
                        {
                            if (fromPortal.connectPortals[i].portalData.pos == to) {
                                existingIndex = i;
                                break;
                            }
                        }

                        if (existingIndex == -1) {
                            // gridPoint records the block whose inside the path uses.
                            // UpdatePortalsAndPaths later drops links by this value when that
                            // block changes.
                            fromPortal.connectPortals.Add(new NeighborData(PortalDatas[to.x, to.y], grid.point, path, pathCost));
                        } else if (pathCost < fromPortal.connectPortals[existingIndex].pathCost) {
                            fromPortal.connectPortals[existingIndex] = new NeighborData(PortalDatas[to.x, to.y], grid.point, path, pathCost);
                        }
                    }
                }
                
                int current = Interlocked.Increment(ref processed);
                progress?.Report(current / (float)total);
            });
        });
        
        progress?.Report(1f);
    }

    /// <summary>
    /// Returns paths between every pair of a block's crossings, keyed in both directions. Pairs
    /// with no path are left out. Example: 4 crossings give 6 searches and up to 12 entries.
    /// </summary>
    private Dictionary<ValueTuple<Vector2Int, Vector2Int>, ValueTuple<List<Vector2Int>, int>> GetGridPortalPaths(Vector2Int _grid, HashSet<Vector2Int> _portals, Func<Vector2Int, int> _cellCost)
    {
        Dictionary<ValueTuple<Vector2Int, Vector2Int>, ValueTuple<List<Vector2Int>, int>> allPaths = 
            new Dictionary<ValueTuple<Vector2Int, Vector2Int>, ValueTuple<List<Vector2Int>, int>>();

        List<Vector2Int> portalList = _portals.ToList();
        int n = portalList.Count;
        if (n <= 1) return allPaths;

        // The block's costs are copied once into a local 16x16 array, so the search delegates
        // index it directly, without going through _cellCost for every cell visited.
        int[,] cellCost = new int[16, 16];
        int baseX = _grid.x * 16;
        int baseY = _grid.y * 16;
        for (int x = 0; x < 16; x++)
            for (int y = 0; y < 16; y++)
                cellCost[x, y] = _cellCost(new Vector2Int(baseX + x, baseY + y));

        for (int i = 0; i < n; i++)
        {
            Vector2Int from = portalList[i];
            for (int j = i + 1; j < n; j++)
            {
                Vector2Int to = portalList[j];

                if (!allPaths.ContainsKey((from, to)))
                {
                    // Crossings on the left or bottom border of the neighbouring block fall one
                    // cell outside this block. They are moved back in, and the real crossing cell
                    // is added back at the ends below along with its cost.
                    Vector2Int startPos = from - new Vector2Int(baseX, baseY);
                    Vector2Int endPos = to - new Vector2Int(baseX, baseY);
                    if (startPos.x >= GRID_SIZE) startPos += new Vector2Int(-1, 0);
                    else if (startPos.y < 0) startPos += new Vector2Int(0, 1);
                    if (endPos.x >= GRID_SIZE) endPos += new Vector2Int(-1, 0);
                    else if (endPos.y < 0) endPos += new Vector2Int(0, 1);
                    
                    AStarBidirectional pathfinder = m_pathfinderPool.Get();
                    // The search runs in local block coordinates with zero size and nearest off,
                    // and the path is moved back to world cells below.
                    var (partialPath, partialCost, isReach) = pathfinder.FindPath(startPos, endPos, Vector2Int.zero, false, a => cellCost[a.x, a.y] == BLOCK_COST, a => cellCost[a.x, a.y]);
                    m_pathfinderPool.Release(pathfinder);

                    if (partialPath.Count == 0) continue; 

                    List<Vector2Int> path = new List<Vector2Int>();
                    int pathCost = partialCost;

                    foreach (var relativePos in partialPath)
                    {
                        path.Add(relativePos + new Vector2Int(baseX, baseY));
                    }

                    // These checks only add an end when the local path does not already end on the
                    // crossing. That happens only for crossings that were moved back inside the
                    // block.
                    if (path.Count > 0 && path[0] != from)
                    {
                        path.Insert(0, from);
                        pathCost += _cellCost(from);
                    }
                    if (path.Count > 0 && path[path.Count - 1] != to)
                    {
                        path.Add(to);
                        pathCost += _cellCost(to);
                    }
                    
                    if (!allPaths.ContainsKey((from, to)) || pathCost < allPaths[(from, to)].Item2)
                    {
                        allPaths[(from, to)] = (path.ToList(), pathCost);
                    }
                    
                    // Both directions are stored from one search, using the reversed list. Each
                    // unordered pair is searched only once.
                    path.Reverse();
                    if (!allPaths.ContainsKey((to, from)) || pathCost < allPaths[(to, from)].Item2)
                    {
                        allPaths[(to, from)] = (path.ToList(), pathCost);
                    }
                }
            }
        }

        return allPaths;
    }

    /// <summary>
    /// Meant to run once per frame on the main thread. Each pass dispatches waiting requests,
    /// collects finished workers, and publishes results whose delay has passed. Example for the
    /// loop bound: with 10 pending requests, 10 - max(16, 0.5) = -6, so the backlog test always
    /// holds and only isAnyWaiting ends the loop.
    /// </summary>
    public void LogicUpdate()
    {
        frameCount++;
        // The loop keeps dispatching while the request backlog stays above this mark. Example:
        // with 400 pending requests, 400 - max(16, 20) = 380, so the loop ends once 20 requests
        // have left the queue or nothing is waiting.
        float counterMax = PathFindRequests.Count - Mathf.Max(16f, PathFindRequests.Count * 0.05f); // 为了避免请求一直不释放进而阻塞找寻器池, 保证至少有16项可用
        do
        {
            UpdatePortalsAndPaths();
            // canPathFinding is false while a rebuild waits to be swapped in, so no new worker can
            // read grid data that is about to change.
            if (PathFindRequests.Count > 0 && canPathFinding)
            {
                removeRequest.Clear();
                foreach (var request in PathFindRequests)
                {
                    // Dispatch stops when the wait slots run out. Requests left over stay queued
                    // for a later pass.
                    if (WaitIndexPool.Count <= 0)
                        break;
                    int index = WaitIndexPool[0];
                    WaitIndexPool.RemoveAt(0);
                    removeRequest.Add(request);
                    var task = new PathFindingTask(index, request);
                    PathFindingAsync(task);
                    PathFindingTasks.Add(task);
                }

                // Dispatched requests are removed only after the loop, because a HashSet cannot
                // change while it is being enumerated.
                foreach (var request in removeRequest)
                {
                    PathFindRequests.Remove(request);
                }
            }

            releaseIndex.Clear();
            foreach (var task in PathFindingTasks)
            {
                // Reading Result on a faulted task rethrows. The catch below still marks the index
                // as returned and stores an empty path, so the slot is not lost.
                if (task.task == null || task.task.IsCompleted)
                {
                    // isReturnIndex makes sure each slot index goes back to WaitIndexPool only
                    // once per task, even though the task stays listed until its result is
                    // published.
                    if (task.result.isReturnIndex == false)
                    {
                        try
                        {
                            releaseIndex.Add(task.index);
                            task.result.isReturnIndex = true;
                            
                            task.taskResultPath = task.task == null ? new List<Vector2Int>() : task.task.Result.Item1;
                            // A task with no worker (out of bounds or blocked start) gets an empty
                            // path and int.MaxValue cost, so IsReach decides Failed later.
                            task.taskResultCost = task.task == null ? int.MaxValue : task.task.Result.Item2;
                        }
                        catch (Exception e)
                        {
                            task.result.isReturnIndex = true;
                            task.taskResultPath = new List<Vector2Int>();
                            task.taskResultCost = int.MaxValue;
                            Debug.LogException(e);
                        }
                    }
                }
            }

            // Slots go back to the pool as soon as their worker finishes, before the result is
            // published. This lets new requests start while finished ones wait out their delay.
            foreach (var index in releaseIndex)
            {
                WaitIndexPool.Add(index);
            }

            bool isAnyWaiting = false;
            for (int i = PathFindingTasks.Count - 1; i >= 0; i--)
            {
                var task = PathFindingTasks[i];
                var result = task.result;
                // A finished result is only published after searchPathFrameLimit frames from the
                // request's frameCount, so callers see a fixed delay whatever the worker speed.
                if (frameCount - result.frameCount >= searchPathFrameLimit)
                {
                    // isAnyWaiting is set before the publish step, so a task published in this
                    // same pass still keeps the loop going for one more pass.
                    if (result.result == PathResultType.Waiting)
                        isAnyWaiting = true;
                    if (result.result == PathResultType.Waiting && task.taskResultPath != null)
                    {
                        result.path = task.taskResultPath;
                        result.pathCost = task.taskResultCost;
                        result.result = result.IsReach() ? PathResultType.Success : PathResultType.Failed;
                    }
                }
                // Tasks that are still Waiting stay in the list even after their slot index has
                // gone back to the pool. The backwards loop keeps RemoveAt from skipping entries.
                if (result.result != PathResultType.Waiting) PathFindingTasks.RemoveAt(i);
            }

            // The loop repeats only while the backlog is still above counterMax and some task
            // reached its publish frame while still Waiting.
            if (PathFindRequests.Count >= counterMax && isAnyWaiting)
            {
                // The thread sleeps only when every wait slot is busy or the queue is empty, so
                // the next pass has a chance to see finished tasks instead of spinning.
                if (PathFindingTasks.Count == WAIT_POOL_COUNT || PathFindRequests.Count == 0)
                    Thread.Sleep(sleepMillisecond);
            }
            else
            {
                break;
            }
        }
        while (true);
    }

    /// <summary>
    /// Must be called with isUpdating already true, so the cost delegate reads the snapshot. Both
    /// UpdatePortalsAndPaths and Deserialize set the flag first. Blocks next to the map edge skip
    /// the neighbours that fall outside the grid.
    /// </summary>
    public void StartUpdatePortalsAndPathsTask()
    {
        // Changed cells are mapped to their blocks. Each changed block plus its 8 neighbours is
        // recomputed, because a changed border cell affects the crossings on both sides.
        HashSet<Vector2Int> updateGridPoints = new HashSet<Vector2Int>();
        foreach (var pos in tempCostCache)
        {
            updateGridPoints.Add(new Vector2Int(pos.Key.x / GRID_SIZE, pos.Key.y / GRID_SIZE));
        }

        updateGridPortals.Clear();
        newPortalPaths.Clear();

        System.Func<UnityEngine.Vector2Int, int> getCellCost = (a) =>
        {
            // While an update runs, the worker reads the snapshot costs on top of CellCost.
            // CellCost itself is not written until the swap.
            if (isUpdating == false) return CellCost[a.x, a.y];
            return tempCostCache.ContainsKey(a) ? tempCostCache[a] : CellCost[a.x, a.y];
        };
        
        Vector2Int[] dirs = new Vector2Int[] { Vector2Int.left, Vector2Int.up, Vector2Int.right, Vector2Int.down,
            new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, 1), new Vector2Int(-1, -1) };
        // Parallel.ForEach returns only after every iteration ends, so the path phase below sees
        // the complete set of changed blocks.
        updatePortalsAndPathsTask = Task.Run(() =>
        {
            Parallel.ForEach(updateGridPoints, PARALLEL_OPTIONS, grid => {
                // The ContainsKey check and the store are separate steps, so two parallel
                // iterations can compute the same block. Both produce the same set, so the later
                // write is harmless.
                if (updateGridPortals.ContainsKey(grid) == false)
                {
                    var aaa = GetGridPortals(grid, getCellCost);
                    updateGridPortals[grid] = new HashSet<Vector2Int>(aaa);
                }
                
                foreach (var dir in dirs)
                {
                    int nx = grid.x + dir.x;
                    int ny = grid.y + dir.y;
                    if (nx >= 0 && nx < GridCountX && ny >= 0 && ny < GridCountY)
                    {
                        Vector2Int nGrid = grid + dir;
                        if (updateGridPortals.ContainsKey(nGrid) == false)
                        {
                            var abbb = GetGridPortals(nGrid, getCellCost);
                            updateGridPortals[nGrid] = new HashSet<Vector2Int>(abbb);
                        }
                    }
                }
            });

            Parallel.ForEach(updateGridPortals, PARALLEL_OPTIONS, kv => 
            {
                var grid = kv.Key;
                var portals = kv.Value;
                
                // Paths are computed with the snapshot costs, so they match the costs that
                // CellCost will hold after the swap.
                var portalPaths = GetGridPortalPaths(grid, portals, getCellCost);
                
                foreach (var data in portalPaths)
                {
                    // The same key can come from two blocks that share a border crossing. The
                    // cheaper path is kept, though the check and the write are not one atomic
                    // step.
                    if (newPortalPaths.ContainsKey(data.Key) == false || data.Value.Item2 < newPortalPaths[data.Key].Item3)
                    {
                        newPortalPaths[data.Key] = (grid, data.Value.Item1, data.Value.Item2);
                    }
                }
            });
        });
    }
    
    /// <summary>
    /// Called at the start of every LogicUpdate pass. The first branch starts a rebuild, and the
    /// second finishes it on the calling thread.
    /// </summary>
    public void UpdatePortalsAndPaths()
    {
        // A rebuild starts only after the first cached change has aged past
        // updatePortalsFrameInterval frames, and only when multiLandPath is not rebuilding at the
        // same time.
        if (!isUpdating && CellCostCaches.Count > 0 && frameCount - FirstCacheFrameCount > updatePortalsFrameInterval && !Map.I.multiLandPath.isUpdating)
        {
            isUpdating = true;
            StartUpdateFrameCount = frameCount;
            // Pending changes move into tempCostCache and CellCostCaches is emptied. Edits made
            // during the rebuild then build up for the next round, and this snapshot is the only
            // thing the background task reads.
            tempCostCache.Clear();
            foreach(var pos in CellCostCaches) 
            {
                tempCostCache.Add(pos.Key, pos.Value);
            }
            CellCostCaches.Clear();
            
            StartUpdatePortalsAndPathsTask();
        }

        // Once the update window has run out, new dispatches stop. The rebuilt data is swapped in
        // only when no task here or in multiLandPath is still Waiting, because workers read
        // CellCost, Grids and PortalDatas directly without locks.
        if (isUpdating && frameCount - StartUpdateFrameCount >= updatePortalsFrameLimit)
        {
            canPathFinding = false;
            bool isAnyWaiting = false;
            foreach (var item in PathFindingTasks)
            {
                if (item.result.result == PathResultType.Waiting) 
                {
                    isAnyWaiting = true;
                    break;
                }
            }
            if (!isAnyWaiting)
            {
                foreach (var item in Map.I.multiLandPath.PathFindingTasks)
                {
                    if (item.result.result == PathResultType.Waiting) 
                    {
                        isAnyWaiting = true;
                        break;
                    }
                }
            }

            if (!isAnyWaiting)
            {
                if (!updatePortalsAndPathsTask.IsCompleted)
                {
                    updatePortalsAndPathsTask.Wait();
                }
                FirstCacheFrameCount = frameCount;
                
                // removeUpPortal holds the crossings from before the update, and
                // updateGridPortalPoints holds those after it. The two differences give the
                // crossings to drop and to create.
                HashSet<Vector2Int> removeUpPortal = new HashSet<Vector2Int>();
                // This must read Grids before the block crossing sets are replaced further down,
                // or the old crossings would be lost.
                foreach (var kv in updateGridPortals)
                {
                    foreach (var pos in Grids[kv.Key.x, kv.Key.y].portals)
                    {
                        removeUpPortal.Add(pos);
                    }
                }
                
                HashSet<Vector2Int> updateGridPortalPoints = new HashSet<Vector2Int>();
                foreach (var kv in updateGridPortals)
                {
                    foreach (var pos in kv.Value)
                    {
                        updateGridPortalPoints.Add(pos);
                    }
                }
    
                HashSet<Vector2Int> removePortals = new HashSet<Vector2Int>();
                foreach (var pos in removeUpPortal)
                {
                    if (!updateGridPortalPoints.Contains(pos))
                    {
                        removePortals.Add(pos);
                    }
                }
    
                HashSet<Vector2Int> addPortals = new HashSet<Vector2Int>();
                foreach (var pos in updateGridPortalPoints)
                {
                    if (!removeUpPortal.Contains(pos))
                    {
                        addPortals.Add(pos);
                    }
                }
                
                // 2. 更新缓存
                foreach (var kv in tempCostCache) 
                {
                    CellCost[kv.Key.x, kv.Key.y] = kv.Value;
                }
                foreach (var kv in updateGridPortals) 
                {
                    Grids[kv.Key.x, kv.Key.y].portals = kv.Value;
                }
                
                // removePortals and addPortals never share a cell, because they are the two
                // differences of the same pair of sets.
                foreach (var removePos in removePortals)
                {
                    Portals.Remove(removePos);
                    PortalDatas[removePos.x, removePos.y] = null;
                }

                // Collects the crossings of every changed block after the swap. Each one still in
                // PortalDatas has its links to deleted crossings cut below.
                HashSet<Vector2Int> ceshi = new HashSet<Vector2Int>();
                foreach (var a in updateGridPortals.Keys)
                {
                    foreach (var b in Grids[a.x, a.y].portals)
                    {
                        ceshi.Add(b);
                    }
                }
                
                foreach (var pos in ceshi)
                {
                    var closePortal = PortalDatas[pos.x, pos.y];
                    if (closePortal != null) 
                    {
                        // Links into deleted crossings are cut from every crossing of a changed
                        // block, so no surviving crossing points at a removed PortalData.
                        closePortal.connectPortals.RemoveAll(a => removePortals.Contains(a.portalData.pos));
                    }
                }

                // Crossings that exist only after the update get fresh PortalData objects with no
                // links, and are added to both Portals and PortalDatas.
                foreach (var newPos in addPortals)
                {
                    PortalData newPortalData = new PortalData(newPos);
                    Portals.Add(newPos, newPortalData);
                    PortalDatas[newPos.x, newPos.y] = newPortalData;
                }

                // Every link built through a changed block is dropped, since that block's inner
                // paths are rebuilt from newPortalPaths below.
                foreach (var kv in updateGridPortals)
                {
                    foreach (var pos in kv.Value)
                    {
                        // Every cell in a changed block's new set has a PortalData here, because
                        // it was either kept or added just above.
                        var portal = PortalDatas[pos.x, pos.y];
                        portal.connectPortals.RemoveAll(a => a.gridPoint == kv.Key);
                    }
                }
                
                HashSet<ValueTuple<Vector2Int, Vector2Int>> usedPortalPath = new HashSet<ValueTuple<Vector2Int, Vector2Int>>();
                foreach (var kv in newPortalPaths)
                {
                    var from = kv.Key.Item1;
                    var to = kv.Key.Item2;
                    var data = kv.Value;
                    PortalData fromPortalData = PortalDatas[from.x, from.y];

                    int existingIndex = -1;
                    for (int i = 0; i < fromPortalData.connectPortals.Count; i++)
                    {
                        if (fromPortalData.connectPortals[i].portalData.pos == to) {
                            existingIndex = i;
                            break;
                        }
                    }

                    // The first write per pair replaces what is left. Later writes for the same
                    // pair from another block win only when cheaper.
                    if (existingIndex == -1) {
                        fromPortalData.connectPortals.Add(new NeighborData(PortalDatas[to.x, to.y], data.Item1, data.Item2, data.Item3));
                    } else if (!usedPortalPath.Contains((from, to))) {
                        usedPortalPath.Add((from, to));
                        fromPortalData.connectPortals[existingIndex] = new NeighborData(PortalDatas[to.x, to.y], data.Item1, data.Item2, data.Item3);
                    } else if (data.Item3 < fromPortalData.connectPortals[existingIndex].pathCost) {
                        fromPortalData.connectPortals[existingIndex] = new NeighborData(PortalDatas[to.x, to.y], data.Item1, data.Item2, data.Item3);
                    }
                }
                
                // The overrun beyond the update limit is added back to every queued request's
                // frameCount, so the frames spent waiting for the rebuild do not count toward
                // searchPathFrameLimit. Example: started at frame 100, limit 30, finished at frame
                // 140, so updateCost is 10 and each request's frameCount moves 10 frames later.
                int updateCost = (frameCount - StartUpdateFrameCount) - updatePortalsFrameLimit;
                // 将所有请求延迟, 且比判断超过更新限时的判断多个30(因为更新完了后再经过30帧才判断超时, 会有差距, 如果不在后面判断就会造成扣30帧, 如果放在前面进行扣除操作由于寻路一帧内只计算了一次进而会有部分周期时间没寻路允许, 20fps一帧50毫秒害怕还是会产生浪费)时间, 用于还原(差距是30还是参考最开始的语句, 如果其他地方有修改, 需要注意此差距是否合理)
                foreach (var request in PathFindRequests)
                {
                    request.frameCount -= updateCost;
                }
                
                // The flags are cleared last, so new dispatches start only after every grid
                // structure has been swapped.
                isUpdating = false;
                canPathFinding = true;
            }
        }
    }
    
    /// <summary>
    /// Does the same border scan as GetPortalsBetween, but over all four sides of one block and
    /// through a cost delegate, so it can see snapshot costs. A shared border gives the same aPos
    /// cells from both sides. Example: block (1, 0) left and block (0, 0) right both scan x = 16
    /// against x = 15, so both blocks get the same crossings.
    /// </summary>
    private HashSet<Vector2Int> GetGridPortals(Vector2Int _gridPoint, Func<Vector2Int, int> _getCellCost)
    {
        HashSet<Vector2Int> portals = new HashSet<Vector2Int>();

        int x = _gridPoint.x;
        int y = _gridPoint.y;

        Vector2Int[] dirs = new Vector2Int[] { Vector2Int.left, Vector2Int.up, Vector2Int.right, Vector2Int.down };

        foreach (var dir in dirs)
        {
            int nx = x + dir.x;
            int ny = y + dir.y;
            if (nx < 0 || nx >= GridCountX || ny < 0 || ny >= GridCountY)
                continue;

            bool isVertical = (dir == Vector2Int.up || dir == Vector2Int.down);
            List<Vector2Int> portalPoints = new List<Vector2Int>();

            for (int i = 0; i < GRID_SIZE; i++)
            {
                Vector2Int aPos, bPos;

                if (isVertical)
                {
                    int px = x * GRID_SIZE + i;
                    int py = (dir == Vector2Int.up) ? (y + 1) * GRID_SIZE - 1 : y * GRID_SIZE - 1;
                    aPos = new Vector2Int(px, py);
                    bPos = new Vector2Int(px, py + 1);
                }
                else
                {
                    int px = (dir == Vector2Int.left) ? x * GRID_SIZE : (x + 1) * GRID_SIZE;
                    int py = y * GRID_SIZE + i;
                    aPos = new Vector2Int(px, py);
                    bPos = new Vector2Int(px - 1, py);
                }

                if (_getCellCost(aPos) == BLOCK_COST || _getCellCost(bPos) == BLOCK_COST)
                {
                    if (portalPoints.Count > 0)
                    {
                        portals.Add(GetMinCostPortal(portalPoints, _getCellCost));
                        portalPoints.Clear();
                    }
                }
                else
                {
                    portalPoints.Add(aPos);
                }
            }
            if (portalPoints.Count > 0)
            {
                portals.Add(GetMinCostPortal(portalPoints, _getCellCost));
                portalPoints.Clear();
            }
        }

        return portals;
    }
    
    /// <summary>
    /// Returns at once until CellCost exists. An edit is compared with the value the cell will hold
    /// after any running rebuild. Example: during a rebuild a cell holds 5 in tempCostCache and 3
    /// in CellCost, and a new cost of 5 only drops its pending entry.
    /// </summary>
    public void CacheCellCost(Vector2Int _pos)
    {
        if (CellCost == null) return;
        
        var next = GetCellCost(_pos);
        if (IsBlock(_pos)) next = BLOCK_COST; // 使用原值, 这样blcok后改为行走不会失效
        var current = isUpdating && tempCostCache.ContainsKey(_pos) ? tempCostCache[_pos] : CellCost[_pos.x, _pos.y];
        // If a cell returns to its current value, the pending change is dropped, so changing a
        // cell and changing it back starts no rebuild.
        if (next == current) // 先修改后修改回来, 则可以删除缓存
        {
            CellCostCaches.Remove(_pos);
            return;
        }
        // The interval timer starts at the first cached change, not the latest, so constant edits
        // cannot put off a rebuild forever.
        if (CellCostCaches.Count == 0) FirstCacheFrameCount = frameCount;
        CellCostCaches[_pos] = next;
    }

    private bool IsInBounds(int posX, int posY)
    {
        if (posX < 0 || posX >= MapSize.x || posY < 0 || posY >= MapSize.y) return false;

        return true;
    }

    /// <summary>
    /// Runs on the caller's thread with the given slot index. It is not queued, but it still takes
    /// a request id. Only the start is checked for blocking here, and the end is left to the
    /// search. When start and end share a block, the path never leaves that block.
    /// </summary>
    public ABPathResult FindPath(int _poolIndex, Vector2Int _sPoint, Vector2Int _ePoint, Vector2Int _size, bool _nearest)
    {
        ABPathResult request = new ABPathResult(key, pathFindRequestIndex++, frameCount, _sPoint, _ePoint, _size, _nearest);
        if (!IsInBounds(_sPoint.x, _sPoint.y) || !IsInBounds(_ePoint.x, _ePoint.y))
        {
            request.result = PathResultType.Failed;
            Debug.Log($"寻路点异常,起点{_sPoint},终点{_ePoint}");
            return request;
        }
        if (CellCost[_sPoint.x, _sPoint.y] == BLOCK_COST)
        {
            request.result = PathResultType.Failed;
            return request;
        }

        // Blocks are found by dividing cell coordinates by 16. Example: cell (37, 5) lies in block
        // (2, 0).
        Grid sGrid = Grids[request.sPoint.x / GRID_SIZE, request.sPoint.y / GRID_SIZE];
        Grid eGrid = Grids[request.ePoint.x / GRID_SIZE, request.ePoint.y / GRID_SIZE];

        if (sGrid == eGrid)
        {
            int baseX = sGrid.point.x * GRID_SIZE;
            int baseY = sGrid.point.y * GRID_SIZE;

            Vector2Int local_start = new Vector2Int(_sPoint.x - baseX, _sPoint.y - baseY);
            Vector2Int local_end = new Vector2Int(_ePoint.x - baseX, _ePoint.y - baseY);
            AStarBidirectional pathfinder = m_pathfinderPool.Get();
            var (partialPath, partialCost, isReach) = pathfinder.FindPath(local_start, local_end, _size, _nearest, a => CellCost[baseX + a.x, baseY + a.y] == BLOCK_COST, a => CellCost[baseX + a.x, baseY + a.y]);
            m_pathfinderPool.Release(pathfinder);
            List<Vector2Int> path = new List<Vector2Int>();
            foreach (var pos in partialPath)
            {
                path.Add(pos + new Vector2Int(baseX, baseY));
            }
            request.path = path;
            request.pathCost = partialCost;
            request.result = isReach ? PathResultType.Success : PathResultType.Failed;
            return request;
        }

        var (portalPath, portalCost, _) = FindPortalPath(_poolIndex, request.sPoint, request.ePoint, request.size, request.nearst);
        request.path = portalPath;
        request.pathCost = portalCost;
        request.result = request.IsReach() ? PathResultType.Success : PathResultType.Failed;
        return request;
    }

    /// <summary>
    /// The returned object is the caller's handle. LogicUpdate later writes path, pathCost and
    /// result into it once the worker is done and the frame delay has passed.
    /// </summary>
    public ABPathResult RegisterPathRequest(Vector2Int _start, Vector2Int _end, Vector2Int _size, bool _nearst)
    {
        ABPathResult request = new ABPathResult(key, pathFindRequestIndex++, frameCount, _start, _end, _size, _nearst);
        PathFindRequests.Add(request);
        return request;
    }

    /// <summary>
    /// Leaves task null when either point is outside the map or the start is blocked, and
    /// LogicUpdate then gives an empty result. The worker passes the task's slot index as
    /// _poolIndex, so it works only on its own scratch entries.
    /// </summary>
    public void PathFindingAsync(PathFindingTask _task)
    {
        var sPoint = _task.result.sPoint;
        var ePoint = _task.result.ePoint;
        var size = _task.result.size;
        var nearst = _task.result.nearst;
        
        bool isInBounds = IsInBounds(sPoint.x, sPoint.y) && IsInBounds(ePoint.x, ePoint.y);
        if (isInBounds && CellCost[sPoint.x, sPoint.y] != BLOCK_COST)
        {
            _task.task = Task.Run(() => {
                Grid sGrid = Grids[sPoint.x / GRID_SIZE, sPoint.y / GRID_SIZE];
                Grid eGrid = Grids[ePoint.x / GRID_SIZE, ePoint.y / GRID_SIZE];
                
                if (sGrid == eGrid)
                {
                    int baseX = sGrid.point.x * GRID_SIZE;
                    int baseY = sGrid.point.y * GRID_SIZE;

                    Vector2Int local_start = new Vector2Int(sPoint.x - baseX, sPoint.y - baseY);
                    Vector2Int local_end = new Vector2Int(ePoint.x - baseX, ePoint.y - baseY);
                    AStarBidirectional pathfinder = m_pathfinderPool.Get();
                    // The reach flag from the local search is dropped here. LogicUpdate decides
                    // Success or Failed later from IsReach on the published result.
                    var partialPath = pathfinder.FindPath(local_start, local_end, size, nearst, a => CellCost[baseX + a.x, baseY + a.y] == BLOCK_COST, a => CellCost[baseX + a.x, baseY + a.y]);
                    m_pathfinderPool.Release(pathfinder);
                    List<Vector2Int> path = new List<Vector2Int>();
                    foreach (var pos in partialPath.Item1)
                    {
                        path.Add(pos + new Vector2Int(baseX, baseY));
                    }
                    return (path, partialPath.Item2);
                }
                var result = FindPortalPath(_task.index, sPoint, ePoint, size, nearst);
                return (result.Item1, result.Item2);
            });
        }
    }
    
    /// <summary>
    /// The 15-frame delay ties the result timing to the block size constant.
    /// </summary>
    public int searchPathFrameLimit = GRID_SIZE - 1;
    public volatile bool canPathFinding = true;
    /// <summary>
    /// A* over crossings. A temporary start node or end node is added when the start or target is
    /// not a crossing, and local 16x16 searches fill in the cells at both ends. cameFrom stores,
    /// for each crossing, its parent and the cell path of the step that reached it.
    /// </summary>
    private (List<Vector2Int> path, int cost, bool isReach) FindPortalPath(int _poolIndex, Vector2Int _sPortal, Vector2Int _ePortal, Vector2Int _size, bool _nearest)
    {
        void ResetTempPortalData(TempPortalData _data)
        {
            _data.isConnectS = false;
            _data.gCost = float.PositiveInfinity;
            _data.fCost = 0;
            _data.heapIndex = -1;
            _data.closed = false;
            _data.connectPortals.Clear();
        }

        void GetCanSearch(PortalData _portal, List<NeighborData> _outList)
        {
            _outList.Clear();

            for (int i = 0; i < _portal.connectPortals.Count; i++)
            {
                _outList.Add(_portal.connectPortals[i]);
            }
            
            var list = _portal.tempPortalDatas[_poolIndex].connectPortals;
            for (int i = 0; i < list.Count; i++)
            {
                _outList.Add(list[i]);
            }
        }

        // Every scratch access for this search goes through _poolIndex, which keeps it apart from
        // other running searches.
        TempPortalData GetTmpData(PortalData _p) => _p.tempPortalDatas[_poolIndex];

        // A straight-line distance between cells, measured in cells.
        float Heuristic(Vector2Int a, Vector2Int b) => Vector2Int.Distance(a, b);
        
        foreach (var portal in Portals.Values)
        {
            // Every crossing's slot data is reset first, because the slot is reused from earlier
            // searches. This costs O(number of crossings) per search.
            ResetTempPortalData(portal.tempPortalDatas[_poolIndex]);
        }

        // Reused on every pop. GetCanSearch clears it before filling it.
        List<NeighborData> neighbors = new List<NeighborData>();
        // 首先将终点区域都设置进去
        int izq = Mathf.FloorToInt(((_ePortal.x - _size.x) / GRID_SIZE) * 1f);
        int der = Mathf.FloorToInt(((_ePortal.x + _size.x) / GRID_SIZE) * 1f);
        int dow = Mathf.FloorToInt(((_ePortal.y - _size.y) / GRID_SIZE) * 1f);
        int up = Mathf.FloorToInt(((_ePortal.y + _size.y) / GRID_SIZE) * 1f);
        List<Vector2Int> endGridPoints = new List<Vector2Int>();
        for (int x = izq; x <= der; x++)
        for (int y = dow; y <= up; y++)
        {
            endGridPoints.Add(new Vector2Int(x, y));
        }

        // 虚拟一个寻路点，连接起点和目的地寻路点
        PortalData startPortal = PortalDatas[_sPortal.x, _sPortal.y];
        PortalData endPortal = PortalDatas[_ePortal.x, _ePortal.y];

        Grid startGrid = Grids[_sPortal.x / GRID_SIZE, _sPortal.y / GRID_SIZE];
        Grid endGrid = Grids[_ePortal.x / GRID_SIZE, _ePortal.y / GRID_SIZE];
        
        // A start cell that is not a crossing becomes a temporary node linked at zero cost to its
        // block's crossings. Its real inner path is found lazily through isConnectS when each
        // crossing is popped.
        bool noSPortal = false;
        if (startPortal == null)
        {
            noSPortal = true;
            startPortal = new PortalData(_sPortal);
            foreach (var pos in startGrid.portals)
            {
                startPortal.connectPortals.Add(new NeighborData(PortalDatas[pos.x, pos.y], startGrid.point, null, 0));
            }

            ResetTempPortalData(startPortal.tempPortalDatas[_poolIndex]);
        }

        // When the target is not a crossing, a temporary end node is made. It is reached only
        // through the per-slot links added just below.
        if (endPortal == null)
        {
            endPortal = new PortalData(_ePortal);
            ResetTempPortalData(endPortal.tempPortalDatas[_poolIndex]);
        }
        // 设置虚拟的一个寻路点, 更精确的寻路, 不会导致超出实际需求的寻路点再寻路离终点最近的寻路点时, 能正确返回正确的路线
        foreach (Vector2Int pos in endGrid.portals)
        {
            // These links go into the slot's scratch list, not into connectPortals, so other
            // searches never see them. The next search on this slot clears them in its reset loop.
            PortalData portal = PortalDatas[pos.x, pos.y];
            portal.tempPortalDatas[_poolIndex].connectPortals.Add(new NeighborData(endPortal, endGrid.point, null, 0));
        }

        PortalData current = startPortal;
        TempPortalData cTmp = GetTmpData(current);

        // The heap is ordered by fCost. Each crossing's position in the heap is kept in its
        // scratch heapIndex, so Update can move an entry that is already in the heap.
        MinHeap<(PortalData portal, TempPortalData tmp)> openHeap = new MinHeap<(PortalData portal, TempPortalData tmp)>(
            (_a, _b) => _a.tmp.fCost.CompareTo(_b.tmp.fCost),
            _node => _node.tmp.heapIndex,
            (_node, _index) => _node.tmp.heapIndex = _index);

        cTmp.gCost = 0f;
        cTmp.fCost = Heuristic(_sPortal, _ePortal);
        openHeap.Add((current, cTmp));

        Dictionary<Vector2Int, (Vector2Int parent, List<Vector2Int> stepPath, int stepCost)> cameFrom = new Dictionary<Vector2Int, (Vector2Int, List<Vector2Int>, int)>();

        // Starts at the target with the start's distance to it. Only a popped crossing strictly
        // closer to the target replaces it.
        var nearestPos = _ePortal;
        float nearestH = Heuristic(_sPortal, _ePortal);
        while (openHeap.Count > 0)
        {
            (PortalData portal, TempPortalData tmp) pop = openHeap.Pop();
            PortalData pPortal = pop.portal;
            TempPortalData pTmp = pop.tmp;

            if (_nearest)
            {
                float h = Heuristic(pPortal.pos, _ePortal);
                if (h < nearestH) {
                    nearestH = h;
                    nearestPos = pPortal.pos;
                }
            }
            // This succeeds only when the target itself is a crossing or the temporary end node is
            // popped. The cell path comes from cameFrom.
            if (pPortal.pos == _ePortal)
            {
                var (path, cost) = ReconstructPath(pPortal.pos, cameFrom);
                return (path, cost, true);
            }

            // For crossings reached from a temporary start, the real path from the start cell is
            // computed here. If it is unreachable, the crossing is skipped and never closed.
            if (pTmp.isConnectS) {
                int baseX = startGrid.point.x * GRID_SIZE;
                int baseY = startGrid.point.y * GRID_SIZE;

                Vector2Int startLocal = new Vector2Int(_sPortal.x - baseX, _sPortal.y - baseY);
                // A crossing can sit on the outer row or column next to this block. It is moved
                // back by one cell, so the local 16x16 search gets in-range coordinates.
                if (startLocal.x >= GRID_SIZE) startLocal += new Vector2Int(-1, 0);
                else if (startLocal.y < 0) startLocal += new Vector2Int(0, 1);

                Vector2Int endLocal = new Vector2Int(pPortal.pos.x - baseX, pPortal.pos.y - baseY);
                if (endLocal.x >= GRID_SIZE) endLocal += new Vector2Int(-1, 0);
                else if (endLocal.y < 0) endLocal += new Vector2Int(0, 1);

                AStarBidirectional pathfinder2 = m_pathfinderPool.Get();
                var (pathS, costS, isReachS) = pathfinder2.FindPath(startLocal, endLocal, 
                    Vector2Int.zero, false, 
                    a => CellCost[baseX + a.x, baseY + a.y] == BLOCK_COST, 
                    a => CellCost[baseX + a.x, baseY + a.y]);
                m_pathfinderPool.Release(pathfinder2);
                List<Vector2Int> path = new List<Vector2Int>();
                foreach (var pos in pathS)
                {
                    path.Add(pos + new Vector2Int(baseX, baseY));
                }
                // The start leg is stored even when it is empty, so a later ReconstructPath can
                // follow a crossing back to the start cell.
                cameFrom[pPortal.pos] = ( _sPortal, path, costS );
                if (path.Count == 0) {
                    continue;
                }
            }

            // A crossing is closed only after its start leg is confirmed. A crossing skipped above
            // can be reached again later by another route.
            pTmp.closed = true;
            // 每处理一个节点进行优化距离, 可以保证不会覆盖掉临时寻路点的
            GetCanSearch(pPortal, neighbors);
            // Each block of a neighbour is tried once. If one is an end block, the search finishes
            // early with a local path from this crossing to the target.
            HashSet<Vector2Int> ggg = new HashSet<Vector2Int>();
            foreach (var n in neighbors)
            {
                ggg.Add(n.gridPoint);
            }

            // The first end block that gives a non-empty local path returns at once. Other end
            // blocks and cheaper routes are not compared.
            foreach (var gridPoint in ggg)
            {
                if (endGridPoints.Contains(gridPoint))
                {
                    int baseX2 = gridPoint.x * GRID_SIZE;
                    int baseY2 = gridPoint.y * GRID_SIZE;

                    Vector2Int startLocal = new Vector2Int(pPortal.pos.x - baseX2, pPortal.pos.y - baseY2);
                    if (startLocal.x >= GRID_SIZE) startLocal += new Vector2Int(-1, 0);
                    else if (startLocal.y < 0) startLocal += new Vector2Int(0, 1);

                    // The target is not a crossing: with a near distance it may lie several blocks
                    // away, and the local search only measures the distance to it, so it stays put.
                    Vector2Int endLocal = new Vector2Int(_ePortal.x - baseX2, _ePortal.y - baseY2);
                    
    
                    AStarBidirectional pathfinder2 = m_pathfinderPool.Get();
                    var (pathS, costS, isReachS) = pathfinder2.FindPath(startLocal, endLocal, 
                        _size, false, 
                        a => CellCost[baseX2 + a.x, baseY2 + a.y] == BLOCK_COST, 
                        a => CellCost[baseX2 + a.x, baseY2 + a.y]);
                    m_pathfinderPool.Release(pathfinder2);
                    List<Vector2Int> path = new List<Vector2Int>();
                    foreach (var pos in pathS)
                    {
                        path.Add(pos + new Vector2Int(baseX2, baseY2));
                    }
                    if (path.Count > 0)
                    {
                        var last = ReconstructPath(pPortal.pos, cameFrom);
                        var lastPos = last.path;
                        lastPos.AddRange(path);
                        var lastCost = last.cost + costS;
                        return (lastPos, lastCost, true);
                    }
                }
            }

            for (int i = 0; i < neighbors.Count; i++)
            {
                var neighbor = neighbors[i];
                PortalData neighborPortal = neighbor.portalData;
                TempPortalData neighborTmp = GetTmpData(neighborPortal);
                if (neighborTmp.closed)
                    continue;

                // Neighbours of the temporary start keep a gCost of 0. The real cost of the start
                // leg enters only the total that ReconstructPath builds from cameFrom.
                if (pPortal == startPortal && noSPortal)
                {
                    float newGCost = pTmp.gCost;
                    neighborTmp.isConnectS = true;
                    neighborTmp.gCost = newGCost;
                    neighborTmp.fCost = newGCost + Heuristic(neighborPortal.pos, _ePortal);

                    if (neighborTmp.heapIndex == -1)
                        openHeap.Add((neighborPortal, neighborTmp));
                    else
                        openHeap.Update((neighborPortal, neighborTmp));
                    continue;
                }

                List<Vector2Int> bestPath = neighbor.path;
                int bestCost = neighbor.pathCost;

                // The temporary zero-cost links into the end node have no path. A local search
                // from the popped crossing gives the real leg and its cost.
                if (neighborPortal == endPortal)
                {
                    int baseX = endGrid.point.x * GRID_SIZE;
                    int baseY = endGrid.point.y * GRID_SIZE;

                    Vector2Int startLocal = new Vector2Int(pPortal.pos.x - baseX, pPortal.pos.y - baseY);
                    if (startLocal.x >= GRID_SIZE) startLocal += new Vector2Int(-1, 0);
                    else if (startLocal.y < 0) startLocal += new Vector2Int(0, 1);

                    Vector2Int endLocal = new Vector2Int(neighborPortal.pos.x - baseX, neighborPortal.pos.y - baseY);
                    if (endLocal.x >= GRID_SIZE) endLocal += new Vector2Int(-1, 0);
                    else if (endLocal.y < 0) endLocal += new Vector2Int(0, 1);

                    AStarBidirectional pathfinder = m_pathfinderPool.Get();
                    var result = pathfinder.FindPath(startLocal, endLocal,
                        Vector2Int.zero, _nearest,
                        a => CellCost[baseX + a.x, baseY + a.y] == BLOCK_COST,
                        a => CellCost[baseX + a.x, baseY + a.y]
                    );
                    var path = result.Item1;
                    var cost = result.Item2;
                    m_pathfinderPool.Release(pathfinder);

                    List<Vector2Int> pPath = new List<Vector2Int>();
                    foreach (var pos in path)
                    {
                        pPath.Add(pos + new Vector2Int(baseX, baseY));
                    }
                    if (pPath.Count == 0) continue;
                    // A local search in nearest mode may end short of the target. Such a path is
                    // refused, so the end node is only entered with an exact path.
                    if (pPath.Last() != endPortal.pos) continue;
                    
                    bestPath = pPath;
                    bestCost = cost;
                }

                // Links with no path are skipped, so the only way into a crossing is a step with
                // real cells behind it.
                if (bestPath != null && bestPath.Count > 0)
                {
                    float newGCost = pTmp.gCost + bestCost;
                    if (newGCost < neighborTmp.gCost)
                    {
                        cameFrom[neighborPortal.pos] = (pPortal.pos, bestPath.ToList(), bestCost);
                        neighborTmp.gCost = newGCost;
                        neighborTmp.fCost = newGCost + Heuristic(neighborPortal.pos, _ePortal);

                        if (neighborTmp.heapIndex == -1)
                            openHeap.Add((neighborPortal, neighborTmp));
                        else
                            openHeap.Update((neighborPortal, neighborTmp));
                    }
                }
            }
        }

        // If the search fails and nearest is on, the path goes to the crossing closest to the
        // target. When that crossing lies in the end block, the local leg is added, but the result
        // still counts as not reached.
        if (_nearest)
        {
            var (nearestPath, nearestCost) = ReconstructPath(nearestPos, cameFrom);
            if (endGrid.portals.Contains(nearestPos))
            {
                int baseX = endGrid.point.x * GRID_SIZE;
                int baseY = endGrid.point.y * GRID_SIZE;

                Vector2Int startLocal = new Vector2Int(nearestPos.x - baseX, nearestPos.y - baseY);
                if (startLocal.x >= GRID_SIZE) startLocal += new Vector2Int(-1, 0);
                else if (startLocal.y < 0) startLocal += new Vector2Int(0, 1);

                Vector2Int endLocal = new Vector2Int(_ePortal.x - baseX, _ePortal.y - baseY);
                if (endLocal.x >= GRID_SIZE) endLocal += new Vector2Int(-1, 0);
                else if (endLocal.y < 0) endLocal += new Vector2Int(0, 1);

                AStarBidirectional pathfinder = m_pathfinderPool.Get();
                var pathResult = pathfinder.FindPath(startLocal, endLocal,
                    _size, _nearest,
                    a => CellCost[baseX + a.x, baseY + a.y] == BLOCK_COST,
                    a => CellCost[baseX + a.x, baseY + a.y]
                );
                var path = pathResult.Item1;
                var cost = pathResult.Item2;
                m_pathfinderPool.Release(pathfinder);

                List<Vector2Int> pPath = new List<Vector2Int>();
                foreach (var pos in path)
                {
                    pPath.Add(pos + new Vector2Int(baseX, baseY));
                }
                
                nearestPath.AddRange(pPath);
                nearestCost += cost;
            }
            return (nearestPath, nearestCost, false);
        }
        // The search failed with nearest off: an empty path with int.MaxValue cost.
        return (new List<Vector2Int>(), int.MaxValue, false);
    }

    /// <summary>
    /// Walks parent links from meet back to a node with no entry, which is the start, and then
    /// joins the step paths in start-to-meet order. When meet has no entry, the result is an empty
    /// path with cost 0.
    /// </summary>
    private (List<Vector2Int> path, int cost) ReconstructPath(Vector2Int meet, Dictionary<Vector2Int, (Vector2Int parent, List<Vector2Int> stepPath, int stepCost)> cameFromStart)
    {
        List<ValueTuple<List<Vector2Int>, int>> fullList = new List<ValueTuple<List<Vector2Int>, int>>();

        var curr = meet;
        while (cameFromStart.ContainsKey(curr))
        {
            var step = cameFromStart[curr];
            var parentPortal = step.parent;
            var stepPath = step.stepPath;
            var stepCost = step.stepCost;
            fullList.Add(new ValueTuple<List<Vector2Int>, int>(stepPath, stepCost));

            curr = parentPortal;
        }

        fullList.Reverse();

        List<Vector2Int> fullPath = new List<Vector2Int>();
        int fullCost = 0;

        void Append(List<Vector2Int> seg, int _cost)
        {
            // The first cell of a segment is dropped when it repeats the previous segment's last
            // cell, so crossings do not show up twice.
            if (fullPath.Count > 0 && fullPath[fullPath.Count - 1] == seg[0])
            {
                fullPath.AddRange(seg.GetRange(1, seg.Count - 1));
            }
            else
            {
                fullPath.AddRange(seg);
            }
            fullCost += _cost;
        }

        foreach (var data in fullList)
        {
            Append(data.Item1, data.Item2);
        }
        return (fullPath, fullCost);
    }


    /// <summary>
    /// Saves the grid, the crossings, the links, the queues and any rebuild in progress. Worker
    /// Tasks are not saved. Only the results already collected from them are kept, with the request
    /// and the slot.
    /// </summary>
    public Data Serialize()
    {
        List<Grid> grids = new List<Grid>();
        var array = Grids;
        int x1 = array.GetUpperBound(0),
            x2 = array.GetUpperBound(1),
            y1 = array.GetLowerBound(0),
            y2 = array.GetLowerBound(1);
        for (int i = y1; i <= x1; i++)
        {
            for (int j = y2; j <= x2; j++)
            {
                var gg = array[i, j];
                if (gg != null) grids.Add(gg);
            }
        }
        
        List<SerializableKeyValue<Vector2Int, int>> cellCost = new List<SerializableKeyValue<Vector2Int, int>>();
        for (int i = 0; i < MapSize.x; i++)
        {
            for (int j = 0; j < MapSize.y; j++)
            {
                // Zero costs are left out. Deserialize starts from a zeroed array, so they come
                // back without being stored.
                if (CellCost[i, j] != 0) 
                {
                    cellCost.Add(new SerializableKeyValue<Vector2Int, int>(new Vector2Int(i, j), CellCost[i, j]));
                }
            }
        }
        
        List<PortalData> portalDatas = new List<PortalData>();
        var portalArray = PortalDatas;
        x1 = portalArray.GetUpperBound(0);
        x2 = portalArray.GetUpperBound(1);
        y1 = portalArray.GetLowerBound(0);
        y2 = portalArray.GetLowerBound(1);
        for (int i = y1; i <= x1; i++)
        {
            for (int j = y2; j <= x2; j++)
            {
                var gg = portalArray[i, j];
                if (gg != null) portalDatas.Add(gg);
            }
        }
        
        return new Data
        {
            frameCount = frameCount,
            pathFindRequestIndex = pathFindRequestIndex,
            firstCacheFrameCount = FirstCacheFrameCount,

            cellCost = cellCost.Select(a => new SerializableKeyValue<Vector2IntExtend.Data, int>(Vector2IntExtend.Serialize(a.key), a.value)).ToList(),
            cellCostCaches = CellCostCaches.Select(a => new SerializableKeyValue<Vector2IntExtend.Data, int>(Vector2IntExtend.Serialize(a.Key), a.Value)).ToList(),
            waitIndexPool = WaitIndexPool,
            onceIndexPool = OnceIndexPool,
            grids = grids.Select(a => a.Serialize()).ToList(),
            portalDataPoses = Vector2IntExtend.Serialize(portalDatas.Select(a => a.pos).ToList()),
            portalDatas = portalDatas.Select(a => new SerializableKeyValue<Vector2IntExtend.Data, PortalData.Data>(Vector2IntExtend.Serialize(a.pos), a.Serialize())).ToList(),
            portals = Vector2IntExtend.Serialize(Portals.Select(a => a.Key).ToList()),
            pathFindRequests = PathFindRequests.Select(a => a.Serialize()).ToList(),
            pathFindingTasks = PathFindingTasks.Select(a => a.Serialize()).ToList(),
            isUpdating = isUpdating,
            startUpdateFrameCount = StartUpdateFrameCount,
            tempCostCache = tempCostCache?.Select(a => new SerializableKeyValue<Vector2IntExtend.Data, int>(Vector2IntExtend.Serialize(a.Key), a.Value)).ToList(),
        };
    }
    
    /// <summary>
    /// MapSize must already be set, which the constructor does. Portals is filled with Add and is
    /// not cleared first, so this expects a freshly constructed instance. All PortalData objects
    /// are created before any link is rebuilt, because links refer to their targets by position.
    /// </summary>
    public void Deserialize(HPAStarAsync.Data data)
    {
        this.frameCount = data.frameCount;
        this.pathFindRequestIndex = data.pathFindRequestIndex;
        this.FirstCacheFrameCount = data.firstCacheFrameCount;

        // The array starts at zero, and only the non-zero costs saved by Serialize are written
        // back.
        this.CellCost = new int[this.MapSize.x, this.MapSize.y];
        foreach (var pair in data.cellCost)
        {
            this.CellCost[pair.key.x, pair.key.y] = pair.value;
        }
        
        this.CellCostCaches.Clear();
        foreach (var pair in data.cellCostCaches)
        {
            this.CellCostCaches.Add(Vector2IntExtend.Deserialize(pair.key), pair.value);
        }
        
        this.WaitIndexPool.Clear();
        this.WaitIndexPool.AddRange(data.waitIndexPool);
        
        this.OnceIndexPool.Clear();
        this.OnceIndexPool.AddRange(data.onceIndexPool);
        
        this.Grids = new Grid[this.GridCountX, this.GridCountY];
        this.PortalDatas = new PortalData[this.MapSize.x, this.MapSize.y];
        
        foreach (var gridData in data.grids)
        {
            Grid grid = Grid.Deserialize(gridData);
            this.Grids[grid.point.x, grid.point.y] = grid;
        }
        
        foreach (var pos in data.portalDataPoses)
        {
            PortalData portalData = new PortalData(Vector2IntExtend.Deserialize(pos));
            this.PortalDatas[pos.x, pos.y] = portalData;
        }
        
        foreach (var portalDatas in data.portalDatas)
        {
            foreach (var connectPortal in portalDatas.value.connectPortals)
            {
                this.PortalDatas[portalDatas.key.x, portalDatas.key.y].connectPortals.Add(new HPAStarAsync.NeighborData(this.PortalDatas[connectPortal.portal.x, connectPortal.portal.y], Vector2IntExtend.Deserialize(connectPortal.gridPoint), Vector2IntExtend.Deserialize(connectPortal.path), connectPortal.pathCost));
            }
        }
        
        foreach (var position in data.portals)
        {
            this.Portals.Add(Vector2IntExtend.Deserialize(position), this.PortalDatas[position.x, position.y]);
        }
        
        this.PathFindRequests.Clear();
        // Requests are restored into the queue, so LogicUpdate dispatches them again from the next
        // pass.
        this.PathFindRequests.AddRange(data.pathFindRequests.Select(a => ABPathResult.Deserialize(a, true)).ToList());
        
        this.PathFindingTasks.Clear();
        this.PathFindingTasks.AddRange(data.pathFindingTasks.Select(a => PathFindingTask.Deserialize(a)).ToList());
        // Tasks saved before their worker finished have no result, so they are restarted and their
        // slot is taken out of the pool again.
        foreach (var task in PathFindingTasks)
        {
            if (task.taskResultPath == null)
            {
                this.PathFindingAsync(task);
                this.WaitIndexPool.Remove(task.index);
            }
        }
        
        isUpdating = data.isUpdating;
        // An update that was running is restarted from the saved snapshot, and the original start
        // frame is kept so the time window stays the same.
        if (isUpdating)
        {
            StartUpdateFrameCount = data.startUpdateFrameCount;
            tempCostCache = data.tempCostCache.ToDictionary(a => Vector2IntExtend.Deserialize(a.key), a => a.value);
            StartUpdatePortalsAndPathsTask();
        }
    }
}
