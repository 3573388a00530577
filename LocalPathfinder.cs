/*
 * Finds a grid path with A*, and falls back to a path toward the closest reachable cell when the
 * goal cannot be reached. Coordinates from a walkability dictionary are packed into a dense bool
 * array shifted by the minimum corner. The search runs on array indices, and the offset is added
 * back when the path is rebuilt from parent links. A binary heap orders open nodes by f, then by
 * h.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LocalPathfinder
{
    /// <summary>
    /// Sentinel parent for cells with no recorded predecessor; ReconstructPathGrid stops walking
    /// back on it. The start cell's g of 0 is never improved on, so it never gets a parent and
    /// always ends the chain.
    /// </summary>
    private static readonly Vector2Int NoParent = new Vector2Int(-1, -1);

    /// <summary>
    /// 将字典转为最小且恰好包含所有非空格子的二维数组
    /// </summary>
    /// <param name="dict">坐标 -> 是否可行走</param>
    /// <returns>二维bool数组，索引经过偏移</returns>
    public static (bool[,] grid, Vector2Int offset) DictToGrid(Dictionary<Vector2Int, bool> dict)
    {
        if (dict == null || dict.Count == 0)
        {
            throw new System.ArgumentException("dict不能为空");
        }

        // Bounding box of all keys: keys (2,5) and (4,3) give min (2,3) and max (4,5), so the
        // array is 3x3 and (2,5) maps to index (0,2).
        int minX = dict.Keys.Min(p => p.x);
        int minY = dict.Keys.Min(p => p.y);
        int maxX = dict.Keys.Max(p => p.x);
        int maxY = dict.Keys.Max(p => p.y);

        int w = maxX - minX + 1; // 列数（宽度）
        int h = maxY - minY + 1; // 行数（高度）

        // 创建数组，默认 false
        bool[,] grid = new bool[w, h];
        // Cells inside the box that have no dictionary key stay false, so the search treats them
        // as blocked.
        for (int x = 0; x < w; x++)
        {
            for (int y = 0; y < h; y++)
            {
                grid[x, y] = false;
            }
        }

        // 填充数据，索引 = 坐标 - (minX, minY)
        foreach (var kv in dict)
        {
            int x = kv.Key.x - minX;
            int y = kv.Key.y - minY;
            grid[x, y] = kv.Value;
        }

        // The offset is the minimum corner; subtracting it from a coordinate gives its array
        // index.
        return (grid, new Vector2Int(minX, minY));
    }

    public static List<Vector2Int> FindPathSmallGrid(Vector2Int start, Vector2Int end, Dictionary<Vector2Int, bool> walkable)
    {
        // Start and end are mapped through this offset, so both must lie inside the dictionary's
        // bounding box or the array indexing throws.
        var (grid, offset) = DictToGrid(walkable);
        return FindPathSmallGridWithGrid(start, end, grid, offset);
    }

    // 带 offset 参数的寻路（offset 表示将源坐标减去 offset 后映射到数组索引）
    public static List<Vector2Int> FindPathSmallGridWithGrid(Vector2Int start, Vector2Int end, bool[,] walkableGrid, Vector2Int offset)
    {
        // Dimension 0 is x and dimension 1 is y, matching the layout DictToGrid builds.
        int width = walkableGrid.GetLength(0);
        int height = walkableGrid.GetLength(1);

        var openSet = new MinHeapX<Node>();
        var closedSet = new bool[width, height];
        var inOpen = new bool[width, height];
        var gScore = new int[width, height];
        var cameFrom = new Vector2Int[width, height];

        // 初始化 gScore 为最大，cameFrom 为无父节点
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                gScore[x, y] = int.MaxValue;
                cameFrom[x, y] = NoParent;
            }
        }

        // Indices must fall inside the array, since startIdx is used for indexing before any
        // bounds check.
        Vector2Int startIdx = new Vector2Int(start.x - offset.x, start.y - offset.y);
        Vector2Int endIdx = new Vector2Int(end.x - offset.x, end.y - offset.y);

        // The start cell is queued without consulting walkableGrid; only neighbors are tested for
        // walkability.
        openSet.Push(new Node(startIdx, 0, Heuristic(startIdx, endIdx)));
        inOpen[startIdx.x, startIdx.y] = true;
        gScore[startIdx.x, startIdx.y] = 0;

        // ---------- 追踪最佳近似路径 ----------
        Vector2Int bestPos = startIdx;          // 最佳终点
        // Together with bestPos, these track the reached cell closest to the goal by Manhattan
        // distance, preferring the lower g on ties; that cell becomes the fallback target.
        int bestH = Heuristic(startIdx, endIdx); // 最小曼哈顿距离
        int bestG = 0;                           // 最小曼哈顿距离对应的 g

        void TryUpdateBest(Vector2Int pos, int v)
        {
            int hCur = Heuristic(pos, endIdx);
            // With a best of h=3 and g=5, a cell at h=3 and g=4 replaces it, while a cell at h=4
            // and g=1 does not.
            if (hCur < bestH || (hCur == bestH && v < bestG))
            {
                bestH = hCur;
                bestG = v;
                bestPos = pos;
            }
        }

        TryUpdateBest(startIdx, 0); // 把起点也纳入比较

        while (openSet.Count > 0)
        {
            Node current = openSet.Pop();
            inOpen[current.Pos.x, current.Pos.y] = false;

            // The goal test runs when a node is popped, not when it is pushed, so the path follows
            // the parent links recorded up to that point.
            if (current.Pos == endIdx)
            {
                return ReconstructPathGrid(cameFrom, current.Pos, offset);
            }

            closedSet[current.Pos.x, current.Pos.y] = true;
            TryUpdateBest(current.Pos, current.G); // 更新近似解

            // Every offset in Map.EIGHT_DIRS is tried from the current cell, and each accepted
            // step costs exactly 1.
            foreach (var dir in Map.EIGHT_DIRS)
            {
                var neighbor = current.Pos + dir;

                if (neighbor.x < 0 || neighbor.x >= width ||
                    neighbor.y < 0 || neighbor.y >= height)
                    continue;

                if (!walkableGrid[neighbor.x, neighbor.y])
                    continue;
                if (closedSet[neighbor.x, neighbor.y])
                    continue;

                int tentativeG = gScore[current.Pos.x, current.Pos.y] + 1;

                // Only a strict improvement relinks the parent, so on equal cost the first parent
                // found is kept.
                if (tentativeG < gScore[neighbor.x, neighbor.y])
                {
                    cameFrom[neighbor.x, neighbor.y] = current.Pos;
                    gScore[neighbor.x, neighbor.y] = tentativeG;
                    TryUpdateBest(neighbor, tentativeG);

                    if (!inOpen[neighbor.x, neighbor.y])
                    {
                        openSet.Push(new Node(neighbor, tentativeG, Heuristic(neighbor, endIdx)));
                        inOpen[neighbor.x, neighbor.y] = true;
                    }
                    else
                    {
                        // 由于 openSet 中可能存在旧节点（优先级高），这里推入新节点
                        // 新节点会因 gScore 更小而优先弹出，旧节点出堆后被忽略
                        openSet.Push(new Node(neighbor, tentativeG, Heuristic(neighbor, endIdx)));
                    }
                }
            }
        }

        // 找不到精确路径，返回近似路径
        if (bestPos == startIdx || cameFrom[bestPos.x, bestPos.y] == NoParent)
        {
            // Empty means no reached cell beats the start. When start equals end, the exact branch
            // above still returns a one-element list.
            return new List<Vector2Int>();  // 空列表
        }
        else
        {
            // The partial path runs from start to the reached cell nearest the goal. For example,
            // if the goal is walled off and the nearest reached cell is 2 away, the path ends
            // there.
            return ReconstructPathGrid(cameFrom, bestPos, offset);
        }
    }

    /// <summary>
    /// Heap entry ordered by F and then by smaller H, so among equal F the node nearer the goal
    /// pops first.
    /// </summary>
    private struct Node : IComparable<Node>
    {
        public Vector2Int Pos;
        public int G;
        public int H;
        public int F => G + H;

        public Node(Vector2Int pos, int g, int h)
        {
            Pos = pos;
            G = g;
            H = h;
        }

        public int CompareTo(Node other)
        {
            int cmp = F.CompareTo(other.F);
            if (cmp == 0)
                cmp = H.CompareTo(other.H);
            return cmp;
        }
    }

    // 曼哈顿距离
    private static int Heuristic(Vector2Int a, Vector2Int b)
    {
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
    }

    // 输出时加回 offset
    private static List<Vector2Int> ReconstructPathGrid(Vector2Int[,] cameFrom, Vector2Int current, Vector2Int offset)
    {
        // Follows parent links back from the given cell, adding the offset to each. It then
        // reverses the list so it runs from start to that cell, both ends included.
        var path = new List<Vector2Int> { current + offset };
        while (cameFrom[current.x, current.y] != NoParent)
        {
            current = cameFrom[current.x, current.y];
            path.Add(current + offset);
        }
        path.Reverse();
        return path;
    }
}
