/*
 * Keeps a thread-safe bag of pathfinding solvers, each GridSize by GridSize, so searches reuse
 * node arrays. Get takes a solver or builds one when empty, and Release returns it once its search
 * is done.
 */
using System.Collections.Concurrent;
using UnityEngine;

public class AStarPool
{
    private readonly ConcurrentBag<AStarBidirectional> pool = new();
    private int GridSize { get; set; }

    // 기본 생성자에서 Pool을 채움 (초기 N개)
    public AStarPool(int _poolCount, int _GridSize)
    {
        GridSize = _GridSize;
        for( int i = 0; i < _poolCount; i++)
        {
            pool.Add(new AStarBidirectional(GridSize, GridSize));
        }
    }

    public AStarBidirectional Get()
    {
        if (pool.TryTake(out var instance))
        {
            return instance;
        }
        // 풀이 비어 있으면 새로 생성 (선택적으로 확장 Pool)
        return new AStarBidirectional(GridSize, GridSize);
    }

    public void Release(AStarBidirectional _aStar)
    {
        if (_aStar == null) return;
        pool.Add(_aStar);
    }
}
