/*
 * Finds grid paths on a fixed width-by-height array of reused nodes. Moves go in four directions
 * only, and each step costs 10 plus the entered cell's cost plus a turn penalty. FindPath reloads
 * every node's walkability, cost, g/h values, heap indices and parents from the caller's
 * callbacks. It then runs either a one-way A* that accepts any tile within a size box of the
 * target (with an optional nearest-tile fallback) or a search grown from both ends at once. Both
 * searches rebuild the route from parent links, total the cell costs and pass the route to
 * SmoothPath, which keeps only the turning points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AStarBidirectional
{
    private int width;
    private int height;
    /// <summary>
    /// Nodes are allocated once and reused by every search, so each search rewrites their fields
    /// and an instance can serve only one search at a time.
    /// </summary>
    private Node[,] grid;
    private static readonly Vector2Int[] Directions =
    {
        new Vector2Int(1, 0),
        new Vector2Int(-1, 0),
        new Vector2Int(0, 1),
        new Vector2Int(0, -1),
    };
    /// <summary>
    /// Added to a step's g cost when the step's direction differs from the direction stored on the
    /// node being left, so straighter routes cost less.
    /// </summary>
    public const int TurnPenalty = 1;
    public AStarBidirectional(int width, int height)
    {
        this.width = width;
        this.height = height;
        grid = new Node[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                grid[x, y] = new Node(new Vector2Int(x, y));
            }
        }
    }

    /// <summary>
    /// Returns the route, the sum of cell costs along the unsmoothed route, and whether the target
    /// was reached; failure gives an empty list with int.MaxValue. _isBlock and _getCost are called
    /// once per cell on every call, so the whole grid is rescanned each time.
    /// </summary>
    public (List<Vector2Int>, int, bool) FindPath(Vector2Int startPos, Vector2Int endPos, Vector2Int _size, bool _nearest, Func<Vector2Int, bool> _isBlock, Func<Vector2Int, int> _getCost)
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                grid[x, y].walkable = !_isBlock(new Vector2Int(x, y)); // 걸을 수 있는지 여부
                // 경로 비용 초기화
                grid[x, y].gCostFromS = int.MaxValue / 2; 
                grid[x, y].gCostFromE = int.MaxValue / 2;
                // 휴리스틱 초기화
                grid[x, y].hCostFromS = 0;
                grid[x, y].hCostFromE = 0;
                // 힙 인덱스 초기화
                grid[x, y].heapIndexS = -1;
                grid[x, y].heapIndexE = -1;
                
                grid[x, y].cost = _getCost(new Vector2Int(x, y));
                // 부모 노드 초기화 (경로 추적용)
                grid[x, y].parentFromS = null;  
                // Clearing parentFromE also matters for the one-way search: BuildPath follows it,
                // and with it null only the forward chain is returned.
                grid[x, y].parentFromE = null;  
            }
        }
        // Only the start is checked here; the end's bounds are checked later by the two-sided
        // search.
        if (!IsInBounds(startPos.x, startPos.y) || !grid[startPos.x, startPos.y].walkable)
        {
            return (new List<Vector2Int>(), int.MaxValue, false);
        }
        // (한쪽이로만) 무게가 있는 대상 또는 무게 없는대상은 클릭으로 찾은 대상이다.
        if(_size != Vector2Int.zero || _nearest)
        {
            // A nonzero size or nearest mode needs the one-way search. With a zero size and
            // nearest set, it still requires the exact tile but can fall back to the closest one
            // reached.
            return FindPathOneWayWithNearest(startPos, endPos, _size, _nearest);
        }
        
        // Exact-target queries with no size and no nearest mode use the two-sided search.
        return FindPathBidirectional(startPos, endPos); // 즉시 경로 탐색 실행
    }
    #region 기존 경로 찾기
    /// <summary>
    /// Plain A* from sPos using only the S-side fields and heap index. A popped node ends the
    /// search when it lies within _size of ePos on both axes; with _size (1,1) and ePos (5,5), a
    /// node at (4,6) is accepted. Until then, the popped node with the smallest heuristic is
    /// remembered as the fallback.
    /// </summary>
    private (List<Vector2Int>, int, bool) FindPathOneWayWithNearest(Vector2Int sPos, Vector2Int ePos, Vector2Int _size, bool _nearst)
    {
        Node startNode = grid[sPos.x, sPos.y];
        // ✅ 정렬 지원 힙 사용
        MinHeap<Node> openList = new MinHeap<Node>(
            (a, b) => a.CompareToS(b),   // 비교 함수
            _node => _node.heapIndexS,          // getIndex 함수
            (_node, _index) => _node.heapIndexS = _index // setIndex 함수
        );
        // Closed nodes are never re-expanded, because neighbors found here are skipped.
        HashSet<Node> closedList = new HashSet<Node>();

        startNode.gCostFromS = 0;
        startNode.hCostFromS = GetHeuristic(sPos, ePos);
        openList.Add(startNode);
        // 목표에 가장 가까운 노드
        Node closest = startNode;
        // 시작지점으로 부터 목표지점의 거리
        int closestH = GetHeuristic(startNode.position, ePos);
        // 최적 경로를 찾을 때까지 반복
        while (openList.Count > 0)
        {
            Node current = openList.Pop();
            
            // 도착 지점 도달
            if (Mathf.Abs(current.position.x - ePos.x) <= _size.x && Mathf.Abs(current.position.y - ePos.y) <= _size.y)
            {
                // BuildPath follows parentFromS back to the start, so the total includes the start
                // cell's own cost.
                var CurPath = BuildPath(current);
                // 경로 총 코스트 계산
                int totalCost = 0;
                foreach (var pos in CurPath)
                    totalCost += grid[pos.x, pos.y].cost;
                return (SmoothPath(CurPath), totalCost, true);
            }
            else
            {
                int toTarget = GetHeuristic(current.position, ePos);
                // The comparison is strictly smaller, so among ties the earliest popped node stays
                // the fallback.
                if (toTarget < closestH)
                {
                    closestH = toTarget;
                    closest = current;
                }
            }

            closedList.Add(current);

            foreach ( var dir in Directions) 
            {
                var neighborPos = current.position + dir;
                if (!IsInBounds(neighborPos.x, neighborPos.y)) continue;
                Node neighbor = grid[neighborPos.x, neighborPos.y];
                if (!neighbor.walkable || closedList.Contains(neighbor)) continue;

                // With only four unit directions, GetDistance gives 10 plus the neighbor's cost;
                // entering a cell of cost 3 adds 13.
                int tentativeGCost = current.gCostFromS + GetDistance(current, neighbor);
                if (dir != current.dirFromS) 
                    tentativeGCost += TurnPenalty; // 방향 전환 비용 추가

                // Only a strictly cheaper g rewrites the neighbor; a node already queued goes to
                // Update instead of being added twice.
                if (tentativeGCost < neighbor.gCostFromS)
                {
                    neighbor.gCostFromS = tentativeGCost;
                    neighbor.hCostFromS = GetHeuristic(neighborPos, ePos);
                    neighbor.parentFromS = current;
                    neighbor.dirFromS = (neighborPos - current.position); // ✨ 방향도 저장
                    // check OpenList Exist?
                    if (!openList.Contains(neighbor))
                    {
                        openList.Add(neighbor);
                    }
                    else
                    {
                        openList.Update(neighbor);
                    }
                }
            }
        }
        // 널값 대신 빈 리스트 반환
        if (_nearst)
        {
            // The route to the remembered closest node is returned, but the flag stays false
            // because the target box was never reached.
            var path = BuildPath(closest);
            int totalCost = 0;
            foreach (var pos in path)
                totalCost += grid[pos.x, pos.y].cost;
            return (SmoothPath(path), totalCost, false);
        }
        return (new List<Vector2Int>(), int.MaxValue, false);    // 큰 값 0으로 주의 overflow
    }

    /// <summary>
    /// Grows one A* frontier from sPos on the S-side fields and one from ePos on the E-side fields,
    /// popping one node from each per iteration. Any node closed by both sides is a meeting
    /// candidate scored by gCostFromS + gCostFromE, and the cheapest is kept. The loop runs until
    /// either heap empties rather than stopping at the first meeting, so all meeting nodes get
    /// compared.
    /// </summary>
    private (List<Vector2Int>,int,bool) FindPathBidirectional(Vector2Int sPos, Vector2Int ePos)
    {
        // The end node is indexed directly below, so its bounds are checked here too, though its
        // walkability is not.
        if (!IsInBounds(sPos.x, sPos.y) || !IsInBounds(ePos.x, ePos.y))
        {
            return (new List<Vector2Int>(), int.MaxValue, false); // 빈 경로와 MaxValue 비용 반환
        }

        Node sNode = grid[sPos.x, sPos.y];
        Node eNode = grid[ePos.x, ePos.y];
        // ✅ 정렬 지원 힙 사용
        MinHeap<Node> openListS = new MinHeap<Node>(
            (a, b) => a.CompareToS(b),   // 비교 함수
            _node => _node.heapIndexS,          // getIndex 함수
            (_node, _index) => _node.heapIndexS = _index // setIndex 함수
        );
        MinHeap<Node> openListE = new MinHeap<Node>(
            (a, b) => a.CompareToE(b),   // 비교 함수
            _node => _node.heapIndexE,          // getIndex 함수
            (_node, _index) => _node.heapIndexE = _index // setIndex 함수
        );
        HashSet<Node> closedListS = new HashSet<Node>();
        HashSet<Node> closedListE = new HashSet<Node>();

        sNode.gCostFromS = 0;
        eNode.gCostFromE = 0;

        openListS.Add(sNode);
        openListE.Add(eNode);


        Node meet = null;
        int bestCost = int.MaxValue;

        // 최적 경로를 찾을 때까지 반복
        while (openListS.Count > 0 && openListE.Count > 0)
        {
            Node curS = openListS.Pop();
            closedListS.Add(curS);

            

            // The check runs after curS is closed, so a node already closed by the E side is
            // scored as soon as the S side reaches it.
            if (closedListE.Contains(curS))
            {
                int total = curS.gCostFromS + curS.gCostFromE;
                if (total < bestCost)
                {
                    bestCost = total;
                    meet = curS;
                }
            }

            foreach (var dir in Directions)
            {
                var neighborPos = curS.position + dir;
                if (!IsInBounds(neighborPos.x, neighborPos.y)) continue;
                Node neighbor = grid[neighborPos.x, neighborPos.y];
                if (!neighbor.walkable || closedListS.Contains(neighbor)) continue;
                // This guard keeps the unreached sentinel from being extended into neighbors.
                if (curS.gCostFromS == int.MaxValue / 2) continue; // 처리 불가능한 값임으로 제외

                int tentativeGCost = curS.gCostFromS + GetDistance(curS, neighbor);
                if (dir != curS.dirFromS)
                    tentativeGCost += TurnPenalty; // 방향 전환 비용 추가

                if (tentativeGCost < neighbor.gCostFromS)
                {
                    neighbor.gCostFromS = tentativeGCost;
                    neighbor.hCostFromS = GetHeuristic(neighborPos, ePos);
                    neighbor.parentFromS = curS;
                    neighbor.dirFromS = (neighborPos - curS.position); // ✨ 방향도 저장
                    // check OpenList Exist?
                    if (!openListS.Contains(neighbor))
                    {
                        openListS.Add(neighbor);
                    }
                    else
                    {
                        openListS.Update(neighbor);
                    }
                }
            }


            // The E side mirrors the S side, with its turn penalty measured against dirFromE and
            // its heuristic aimed at sPos.
            Node curE = openListE.Pop();
            closedListE.Add(curE);

            if (closedListS.Contains(curE))
            {
                int total = curE.gCostFromS + curE.gCostFromE;
                if (total < bestCost)
                {
                    bestCost = total;
                    meet = curE;
                }
            }

            foreach (var dir in Directions)
            {
                var neighborPos = curE.position + dir;
                if (!IsInBounds(neighborPos.x, neighborPos.y)) continue;
                Node neighbor = grid[neighborPos.x, neighborPos.y];
                if (!neighbor.walkable || closedListE.Contains(neighbor)) continue;
                if (curE.gCostFromE == int.MaxValue / 2) continue; // 처리 불가능한 값임으로 제외

                int tentativeGCost = curE.gCostFromE + GetDistance(curE, neighbor);
                if (dir != curE.dirFromE)
                    tentativeGCost += TurnPenalty; // 방향 전환 비용 추가

                if (tentativeGCost < neighbor.gCostFromE)
                {
                    neighbor.gCostFromE = tentativeGCost;
                    neighbor.hCostFromE = GetHeuristic(neighborPos, sPos);
                    neighbor.parentFromE = curE;
                    neighbor.dirFromE = (neighborPos - curE.position); // ✨ 방향도 저장
                    // check OpenList Exist?
                    if (!openListE.Contains(neighbor))
                    {
                        openListE.Add(neighbor);
                    }
                    else
                    {
                        openListE.Update(neighbor);
                    }
                }
            }
        }
        if (meet != null)
        {
            // The result runs from sPos through meet toward ePos: the forward chain ends at meet
            // and the parentFromE chain continues past it.
            var path = BuildPath(meet);
            // BuildPath already starts from the start node through parentFromS, so sPos is added
            // only when it is missing from the front.
            if (path.Count == 0 || path[0] != sPos)
                path.Insert(0, sPos);
            int totalCost = 0;
            foreach (var pos in path)
                totalCost += grid[pos.x, pos.y].cost;
            return (SmoothPath(path), totalCost, true);
        }

        return (new List<Vector2Int>(), int.MaxValue, false); // 빈 경로와 MaxValue 비용 반환

    }
    #endregion
    private bool IsInBounds(int posX, int posY)
    {
        return posX >= 0 && posX < width && posY >= 0 && posY < height;
    }

    private int GetHeuristic(Vector2Int a, Vector2Int b)
    {
        // Manhattan distance scaled by 10 to match the base step cost; from (0,0) to (3,4) it
        // gives 70.
        int dx = Mathf.Abs(a.x - b.x);
        int dy = Mathf.Abs(a.y - b.y);
        return (dx + dy)*10;
    }

    private int GetDistance(Node a, Node b)
    {
        int dx = Mathf.Abs(a.position.x - b.position.x);
        int dy = Mathf.Abs(a.position.y - b.position.y);
        // Charges 14 per diagonal unit and 10 per straight unit, then adds the destination cell's
        // cost. With the four directions used here, dx + dy is 1, so the result is 10 + b.cost.
        return (dx > dy ? 14 * dy + 10 * (dx - dy) : 14 * dx + 10 * (dy - dx)) + b.cost;
    }

    /// <summary>
    /// Walks parentFromS from meet back to the start and reverses that list, then appends the
    /// parentFromE chain starting after meet so meet appears once.
    /// </summary>
    private List<Vector2Int> BuildPath(Node meet)
    {
        List<Vector2Int> fowardPath = new List<Vector2Int>();
        // meet에서 시작노드까지 거슬러 올라가기
        Node cur = meet;
        while (cur != null)
        {
            fowardPath.Add(cur.position);
            cur = cur.parentFromS;
        }
        fowardPath.Reverse();

        List<Vector2Int> backPath = new List<Vector2Int>();
        cur = meet.parentFromE;
        while (cur != null)
        {
            backPath.Add(cur.position);
            cur = cur.parentFromE;
        }
        fowardPath.AddRange(backPath);

        return fowardPath;
    }


    /// <summary>
    /// Keeps the first point, each point where the step direction changes, and the last point; null
    /// or lists of two or fewer points come back unchanged. For (0,0),(1,0),(2,0),(2,1) it yields
    /// (0,0),(2,0),(2,1).
    /// </summary>
    public List<Vector2Int> SmoothPath(List<Vector2Int> _path)
    {
        if (_path == null || _path.Count <= 2)
            return _path;

        var result = new List<Vector2Int>();
        result.Add(_path[0]);

        Vector2Int lastDir = _path[1] - _path[0];

        for (int i = 1; i < _path.Count; i++)
        {
            var currentDir = _path[i] - _path[i - 1];
            if (currentDir != lastDir)
            {
                result.Add(_path[i - 1]); // 방향 바뀌는 지점만 저장
                lastDir = currentDir;
            }
        }
        // The final segment never triggers a direction change, so the endpoint is appended here
        // unless it is already last.
        if (result[result.Count - 1] != _path[_path.Count - 1])
        {
            result.Add(_path[_path.Count - 1]);
        }

        return result;
    }
    /// <summary>
    /// Per-cell search state with separate S and E copies of each field, so both frontiers can
    /// share one node.
    /// </summary>
    public class Node
    {
        public Vector2Int position;
        public bool walkable;

        public int gCostFromS; // 시작에서 현재을 통해 도달할때까지의 비용
        public int gCostFromE; // 끝지점에서 현재을 통해 도달할때까지의 비용

        public int hCostFromS; // 현재 지점에서 시작점까지들 도달할때까지의 휴리스틱 비용
        public int hCostFromE; // 현재지점에서 끝지점까지들 도달할때까지의 휴리스틱 비용

        public int FCostFromS => gCostFromS + hCostFromS; // 시작노드에서부터 시작에서 현재을 통해 끝지점들 도달할때까지의 비용
        public int FCostFromE => gCostFromE + hCostFromE; // 끝부터 끝지점에서 현재을 통해 시작노드들 도달할때까지의 비용
        public int cost; // 현재 노드의 이동 비용

        public Node parentFromS; // 정방향 진행시 이전 노드
        public Node parentFromE; // Reverse 진행시 이전 노드

        public int heapIndexS = -1; // MinHeap 내부 인덱스(정방향)
        public int heapIndexE = -1; // MinHeap 내부 인덱스(끝에서 부터)

        public Vector2Int dirFromS = Vector2Int.zero; // 직전 이동 방향 (S기준)
        public Vector2Int dirFromE = Vector2Int.zero; // 직전 이동 방향 (E기준)
        public Node(Vector2Int pos)
        {
            position = pos;
        }
        /// <summary>
        /// Orders the S-side heap by f cost and breaks ties with the smaller heuristic, so nodes
        /// nearer the target come first.
        /// </summary>
        public int CompareToS(Node other)
        {
            int FCompare = FCostFromS.CompareTo(other.FCostFromS);
            if (FCompare != 0)
                return FCompare;
            return hCostFromS.CompareTo(other.hCostFromS);
        }

        public int CompareToE(Node other)
        {
            int FCompare = FCostFromE.CompareTo(other.FCostFromE);
            if (FCompare != 0)
                return FCompare;
            return hCostFromE.CompareTo(other.hCostFromE);
        }
    }
}
