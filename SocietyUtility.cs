using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Grid-set checks for city planning. Grids count as neighbours across an edge (Map.FOUR_DIRS).
/// </summary>
public static class SocietyUtility
{
    /// <summary>
    /// Removes the grids a city can no longer stand on (no grid, or its centre is no longer
    /// ground) and tells whether none is left.
    /// </summary>
    public static bool CheckGridsAllRemove(HashSet<MapGrid> _grids)
    {
        _grids.RemoveWhere(a => a == null || a.CenterLandGroup.layer != TilemapLayer.Ground);
        return _grids.Count == 0;
    }

    /// <summary>
    /// Keeps only the largest connected part of the set; the first part found wins a tie.
    /// </summary>
    public static void CheckGridsConnected(HashSet<MapGrid> _grids)
    {
        HashSet<MapGrid> largest = new HashSet<MapGrid>();
        HashSet<MapGrid> visited = new HashSet<MapGrid>();
        foreach (var grid in _grids)
        {
            if (!visited.Add(grid))
                continue;
            HashSet<MapGrid> part = new HashSet<MapGrid> { grid };
            Queue<MapGrid> queue = new Queue<MapGrid>();
            queue.Enqueue(grid);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                foreach (var dir in Map.FOUR_DIRS)
                {
                    var next = Map.I.GetMapGridWithGridPos(current.gridPos + dir);
                    if (next != null && _grids.Contains(next) && visited.Add(next))
                    {
                        part.Add(next);
                        queue.Enqueue(next);
                    }
                }
            }
            if (part.Count > largest.Count)
                largest = part;
        }
        _grids.IntersectWith(largest);
    }

    /// <summary>
    /// True when the set encloses no hole: every grid outside it, within its bounding box, can
    /// reach the box edge through other grids outside the set.
    /// </summary>
    public static bool CheckGridsHoles(HashSet<MapGrid> _grids)
    {
        if (_grids.Count == 0)
            return true;
        HashSet<Vector2Int> inside = _grids.Select(a => a.gridPos).ToHashSet();
        // The box is grown by one, so its border ring is all outside and connected.
        Vector2Int min = new Vector2Int(inside.Min(a => a.x) - 1, inside.Min(a => a.y) - 1);
        Vector2Int max = new Vector2Int(inside.Max(a => a.x) + 1, inside.Max(a => a.y) + 1);
        HashSet<Vector2Int> outside = new HashSet<Vector2Int> { min };
        Queue<Vector2Int> queue = new Queue<Vector2Int>();
        queue.Enqueue(min);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            foreach (var dir in Map.FOUR_DIRS)
            {
                var next = current + dir;
                if (next.x < min.x || next.y < min.y || next.x > max.x || next.y > max.y || inside.Contains(next))
                    continue;
                if (outside.Add(next))
                    queue.Enqueue(next);
            }
        }
        return inside.Count + outside.Count == (max.x - min.x + 1) * (max.y - min.y + 1);
    }

    /// <summary>
    /// Checks every city wall ring of every society for gaps: each wall point needs at least two
    /// wall points of its own city among its eight lattice neighbours. Gaps are logged.
    /// </summary>
    public static void CheckCityWallHoles()
    {
        foreach (var society in SocietyControl.GetSocieties(null))
        {
            foreach (var cityData in society.cityDatas)
            {
                foreach (var wallPos in cityData.wallPoses)
                {
                    int count = Map.EIGHT_DIRS.Count(a => cityData.wallPoses.Contains(wallPos + a * CityData.WALL_SIZE));
                    if (count < 2)
                    {
                        Debug.LogWarning($"城墙缺口: society {society.id} city {cityData.level} pos {wallPos}");
                    }
                }
            }
        }
    }
}
