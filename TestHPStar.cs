/*
 * MonoBehaviour that builds an obstacle grid, either from a ProtoBuf FindPathData file or from
 * Perlin noise, hands it to HPAStarAsync and starts that object's two-stage async setup. Each
 * frame it drives HPAStarAsync.LogicUpdate. On a left click, and only when no save was loaded, it
 * stores the path request result. Gizmos draw 16-cell grid lines, obstacles, the portals of every
 * grid and the stored path.
 */
using System;
using System.IO;
using UnityEngine;

public class TestHPStar : MonoBehaviour
{
    public bool isLoadSave;
    public bool isShowPath;
    public FindPathData data;
    public int width = 64;
    public int height = 64;
    public Vector2Int start;
    public Vector2Int end;
    public Vector2Int size;
    public float noiseScale = 0.1f; // 柏林噪声的缩放因子。值越大，地图越细碎；值越小，地图障碍物分布越均匀。
    public float threshold = 0.5f; // 柏林噪声的阈值。大于该值的区域被视为障碍。

    private HPAStarAsync HPAStarAsync;
    private bool[,] obstacles;
    public ABPathResult finialPath;

    private void Awake()
    {
        if (isLoadSave)
        {
            // The save decides the map: its mapSize replaces the inspector width and height, and
            // only its listed blocks are marked as obstacles while all other cells stay false.
            var texts = File.ReadAllBytes(Application.dataPath + "/FindPathData.txt");
            data = ProtoBufTool.Deserialize<FindPathData>(texts);
            width = data.mapSize.x;
            height = data.mapSize.y;
            var blocks = data.blocks;
            obstacles = new bool[width, height];
            foreach (var block in blocks) obstacles[block.x, block.y] = true;
        }
        else
        {
            obstacles = new bool[width, height];

            for (var x = 0; x < width; x++)
            for (var y = 0; y < height; y++)
            {
                var noise = Mathf.PerlinNoise(x * noiseScale, y * noiseScale);
                obstacles[x, y] = noise > threshold;
            }
        }

        // This call is not awaited, so Awake returns at the first await inside it. By then the
        // HPAStarAsync field is already assigned, because an async method runs synchronously up to
        // its first await. That lets Update call LogicUpdate from the first frame.
        InitHPAStarAsync();
    }

    private async void InitHPAStarAsync()
    {
        // Progress is logged as a whole percentage: p = 0.456 prints 45%.
        var progress = new Progress<float>(p => { Debug.Log($"初始化中... {(int)(p * 100)}%"); });

        HPAStarAsync = new HPAStarAsync("Test", new Vector2Int(width, height), a => obstacles[a.x, a.y], _ => 30);
        // Portals are set up first and portal paths second. The second await starts only after the
        // first completes, and both stages report through the same progress object.
        await HPAStarAsync.InitPortalsAsync(progress);
        await HPAStarAsync.InitPortalPathsAsync(progress);

        Debug.Log("初始化完成");
    }

    // Update is called once per frame
    private void Update()
    {
        HPAStarAsync.LogicUpdate();
        // Clicks are ignored when a save was loaded, so finialPath is not written here in that
        // mode.
        if (Input.GetMouseButtonDown(0) && !isLoadSave)
        {
            finialPath = HPAStarAsync.FindPath(0, start, end, size, false);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.color = Color.blue;
        for (var j = 0; j <= width / 16; j++) Gizmos.DrawLine(new Vector3(j * 16, 0), new Vector3(j * 16, height));
        for (var j = 0; j <= height / 16; j++) Gizmos.DrawLine(new Vector3(0, j * 16), new Vector3(width, j * 16));

        Gizmos.color = Color.blue;
        Gizmos.DrawCube(new Vector3(start.x, start.y) + new Vector3(0.5f, 0.5f), Vector3.one);

        Gizmos.color = Color.blue;
        Gizmos.DrawCube(new Vector3(end.x, end.y) + new Vector3(0.5f, 0.5f), Vector3.one);

        if (obstacles != null)
            for (var y = 0; y < obstacles.GetLength(0); y++)
            for (var x = 0; x < obstacles.GetLength(1); x++)
                if (obstacles[y, x])
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawCube(new Vector3(y, x) + new Vector3(0.5f, 0.5f), Vector3.one);
                }

        if (HPAStarAsync != null)
        {
            Gizmos.color = Color.green;
            var grids = HPAStarAsync.Grids;
            var iBound0 = grids.GetUpperBound(0);
            var iBound1 = grids.GetUpperBound(1);
            // Walks each grid from its lower to its upper bound, inclusive on both dimensions, and
            // draws every portal cell green.
            for (var i = grids.GetLowerBound(0); i <= iBound0; ++i)
            for (var k = grids.GetLowerBound(1); k <= iBound1; ++k)
            foreach (var kv in grids[i, k].portals)
                Gizmos.DrawCube(new Vector3(kv.x, kv.y) + new Vector3(0.5f, 0.5f), Vector3.one);
        }

        if (finialPath != null && isShowPath)
        {
            foreach (var point in finialPath.path)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawCube(new Vector3(point.x, point.y) + new Vector3(0.5f, 0.5f), Vector3.one);
            }

            for (var i = 0; i < finialPath.path.Count - 1; i++)
            {
                var start1 = finialPath.path[i];
                var end1 = finialPath.path[i + 1];
                Gizmos.DrawLine(new Vector3(start1.x, start1.y) + new Vector3(0.5f, 0.5f),
                    new Vector3(end1.x, end1.y) + new Vector3(0.5f, 0.5f));
            }

            // The end markers come from the result's own sPoint and ePoint rather than from the
            // inspector start and end fields.
            Gizmos.color = Color.blue;
            Gizmos.DrawCube(
                new Vector3(finialPath.sPoint.x, finialPath.sPoint.y) + new Vector3(0.5f, 0.5f),
                Vector3.one);
            Gizmos.DrawCube(
                new Vector3(finialPath.ePoint.x, finialPath.ePoint.y) + new Vector3(0.5f, 0.5f),
                Vector3.one);
        }
    }
}
