/*
 * MonoBehaviour that fills a Perlin-noise obstacle grid in Awake, runs AStarBidirectional.FindPath
 * from start to end on each left click, and draws the grid, obstacles and last path as gizmos. The
 * obstacle array is shared state: Awake fills it and the search reads it through the blocked-cell
 * callback, so Awake must run before any search.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TestAStar : MonoBehaviour
{
    public bool isShowPath;
    public int width = 64;
    public int height = 64;
    public Vector2Int start;
    public Vector2Int end;
    public Vector2Int size;
    public float noiseScale = 0.1f; // 柏林噪声的缩放因子。值越大，地图越细碎；值越小，地图障碍物分布越均匀。
    public float threshold = 0.5f; // 柏林噪声的阈值。大于该值的区域被视为障碍。

    private bool[,] obstacles;
    private AStarBidirectional aStar;
    private List<Vector2Int> finialPath;

    void Awake()
    {
        aStar = new AStarBidirectional(width, height);
        obstacles = new bool[width, height];

        for (var x = 0; x < width; x++)
        for (var y = 0; y < height; y++)
        {
            // The noise is sampled at x * noiseScale, so with 0.1 the cell (10, 20) reads the
            // noise at (1.0, 2.0). A cell is blocked only when the value is strictly above
            // threshold, so raising threshold blocks fewer cells.
            var noise = Mathf.PerlinNoise(x * noiseScale, y * noiseScale);
            obstacles[x, y] = noise > threshold;
        }
    }


    // Update is called once per frame
    void Update()
    {
        // Only the path (Item1) of the returned tuple is kept. The callback indexes obstacles
        // directly, so any cell it is asked about must lie inside width by height, and every cell
        // costs the same 10.
        if (Input.GetMouseButtonDown(0))
            finialPath = aStar.FindPath(start, end, size, false,
                a => obstacles[a.x, a.y],
                _ => 10).Item1;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.color = Color.blue;
        // Grid lines are drawn every 16 cells: with width 64, j runs 0 to 4 and draws at x = 0,
        // 16, 32, 48 and 64.
        for (var j = 0; j <= width / 16; j++) Gizmos.DrawLine(new Vector3(j * 16, 0), new Vector3(j * 16, height));
        for (var j = 0; j <= height / 16; j++) Gizmos.DrawLine(new Vector3(0, j * 16), new Vector3(width, j * 16));

        Gizmos.color = Color.green;
        Gizmos.DrawCube(new Vector3(start.x, start.y) + new Vector3(0.5f, 0.5f), Vector3.one);

        Gizmos.color = Color.green;
        Gizmos.DrawCube(new Vector3(end.x, end.y) + new Vector3(0.5f, 0.5f), Vector3.one);

        // The first array dimension is x although the loop calls it y, so each cube lands at (x,
        // y); the 0.5 offset centres the unit cube in its cell.
        if (obstacles != null)
            for (var y = 0; y < obstacles.GetLength(0); y++)
            for (var x = 0; x < obstacles.GetLength(1); x++)
                if (obstacles[y, x])
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawCube(new Vector3(y, x) + new Vector3(0.5f, 0.5f), Vector3.one);
                }

        if (finialPath != null && finialPath.Count > 0 && isShowPath)
        {
            foreach (var point in finialPath)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawCube(new Vector3(point.x, point.y) + new Vector3(0.5f, 0.5f), Vector3.one);
            }

            for (var i = 0; i < finialPath.Count - 1; i++)
            {
                var start1 = finialPath[i];
                var end1 = finialPath[i + 1];
                Gizmos.DrawLine(new Vector3(start1.x, start1.y) + new Vector3(0.5f, 0.5f),
                    new Vector3(end1.x, end1.y) + new Vector3(0.5f, 0.5f));
            }

            Gizmos.color = Color.blue;
            Gizmos.DrawCube(new Vector3(finialPath.First().x, finialPath.First().y) + new Vector3(0.5f, 0.5f),
                Vector3.one);
            Gizmos.DrawCube(new Vector3(finialPath.Last().x, finialPath.Last().y) + new Vector3(0.5f, 0.5f),
                Vector3.one);
        }
    }
}
