/*
 * Builds a terrain grid of per-cell temperature, fertility and altitude values and turns it into
 * renderers. Generation starts from a coarse grid of large cells with random values. It then
 * repeatedly halves the cell size, copying each cell into its four quadrants; after each halving
 * it runs any configured steps for that level (biome scattering, neighbour mixing, blurring,
 * outline edits, Perlin noise) and redraws a one-pixel-per-cell thumbnail texture. All stages
 * share mapPointDatas, a full-resolution array in which only positions at multiples of
 * currentCellSize are read as cells. After the last halving the thumbnail is cut into chunk
 * textures and per-biome tilemaps are filled, and loading a save reuses those rendering stages
 * without generating. The stages return IEnumerable of Progress so a caller can spread the work
 * over frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Sirenix.Utilities;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Tilemaps;

public class MapGenerator : MonoBehaviour
{
    /// <summary>
    /// Edge length, in fine cells, of one starting cell. Generate halves it log2 times, so a power
    /// of two lets the zoom loop end at a size of 1.
    /// </summary>
    public int initalCellSize = 128;
    /// <summary>
    /// Number of starting cells along x and y. Multiplied by initalCellSize it gives MapSize, the
    /// dimensions of mapPointDatas.
    /// </summary>
    public Vector2Int initalCellCount;
    /// <summary>
    /// Edge length in pixels of each chunk texture made by SplitRenderer. RefreshTile maps a cell
    /// to its chunk by integer division and to a pixel inside it by remainder.
    /// </summary>
    public int childFarRendererSize = 64;
    /// <summary>
    /// 完整的贴图
    /// </summary>
    public MaterialHelper farMaterialHelper;
    /// <summary>
    /// 完整贴图被裁切后的贴图
    /// </summary>
    public Dictionary<Vector2Int, (Texture2D, MaterialHelper)> farRenderers = new Dictionary<Vector2Int, (Texture2D, MaterialHelper)>();
    /// <summary>
    /// 完整贴图的父节点
    /// </summary>
    public Transform farMaterialHelperParent;
    /// <summary>
    /// 裁切贴图的父节点
    /// </summary>
    public Transform detailMaterialHelperParent;
    public MaterialHelper farMaterialHelperPrefab;
    public GameObject tilemapPrefab;
    /// <summary>
    /// Read through the Level singleton on each access, so it follows the current process node's
    /// map size settings.
    /// </summary>
    public Config_MapGenerator Config => Level.I.processNodeData.mapSize.generator;
    /// <summary>
    /// Thumbnail with one pixel per current cell. RefreshThumbRenderer creates it once and rescales
    /// it as the cell count grows.
    /// </summary>
    public Texture2D texture;
    /// <summary>
    /// Current cell edge length and cell count. Their product stays equal to MapSize while Zoom
    /// halves the one and doubles the other.
    /// </summary>
    public int currentCellSize;
    public Vector2Int currentCellCount;
    /// <summary>
    /// Once true, RefreshTile writes into the chunk textures in farRenderers instead of texture.
    /// </summary>
    public bool IsSplitDown { get; set; }
    /// <summary>
    /// Arrays indexed by Config_Biome.index. Indices that no biome uses stay null.
    /// </summary>
    public Tilemap[] detailTilemaps;
    public TilemapRenderer[] detailTilemapRenderers;
    public Tilemap[] detailBorderTilemaps;
    public TilemapRenderer[] detailBorderTilemapRenderers;
    /// <summary>
    /// Indexed by fine x and y. Cell (i, j) of the current level lives at (i, j) * currentCellSize,
    /// and entries between those origins are not read at that level.
    /// </summary>
    public MapPointData[,] mapPointDatas;
    private const float NEAR_WATER_BLACK_RATIO = 0.03f;

    /// <summary>
    /// Example: a size of 128 and a count of (5, 4) give (640, 512).
    /// </summary>
    public Vector2Int MapSize => initalCellSize * initalCellCount;

    /// <summary>
    /// Creates two tilemaps per biome under detailMaterialHelperParent, one for fill tiles and one
    /// for borders. They are stored by biome index in arrays sized to the largest index plus one.
    /// </summary>
    private void Awake()
    {
        //点
        var biomeMaxIndex = ConfigTables.I.biomes.Select(a => a.index).Max() + 1;
        detailTilemaps = new Tilemap[biomeMaxIndex];
        detailTilemapRenderers = new TilemapRenderer[biomeMaxIndex];
        foreach (Config_Biome biome in ConfigTables.I.biomes)
        {
            var newTilemap = Instantiate(tilemapPrefab, detailMaterialHelperParent);
            newTilemap.name = biome.name;
            // Rotating 90 degrees about x lays the tilemap flat on the XZ plane, where the far
            // renderers sit with y at 0.
            newTilemap.transform.localRotation = Quaternion.Euler(90, 0, 0);
            newTilemap.GetComponent<MaterialHelper>().sortingOrder = biome.sortingOrder;
            detailTilemapRenderers[biome.index] = newTilemap.GetComponent<TilemapRenderer>();
            // Renderers start disabled, and RefreshDetailTiles fills the tiles without enabling
            // them.
            detailTilemapRenderers[biome.index].enabled = false;
            detailTilemaps[biome.index] = newTilemap.GetComponent<Tilemap>();
        }
        //线
        detailBorderTilemaps = new Tilemap[biomeMaxIndex];
        detailBorderTilemapRenderers = new TilemapRenderer[biomeMaxIndex];
        foreach (Config_Biome biome in ConfigTables.I.biomes)
        {
            var newTilemap = Instantiate(tilemapPrefab, detailMaterialHelperParent);
            newTilemap.name = biome.name;
            newTilemap.transform.localRotation = Quaternion.Euler(90, 0, 0);
            // One below the fill tilemap's sorting order, so a biome's border draws underneath its
            // own fill tiles.
            newTilemap.GetComponent<MaterialHelper>().sortingOrder = biome.sortingOrder - 1;
            detailBorderTilemapRenderers[biome.index] = newTilemap.GetComponent<TilemapRenderer>();
            detailBorderTilemapRenderers[biome.index].enabled = false;
            detailBorderTilemaps[biome.index] = newTilemap.GetComponent<Tilemap>();
        }
    }
    /// <summary>
    /// Runs the full pipeline and reports progress from 0 to 1: Init takes 0 to 0.1, the zoom
    /// levels share 0.8, and RefreshDetailTiles takes the rest. The stages do their work between
    /// yields, so the caller must enumerate this to the end.
    /// </summary>
    public IEnumerable<Progress> Generate()
    {
        var progress = 0f;
        IsSplitDown = false;
        foreach (var item in Init())
        {
            yield return item.MapTo(progress, progress + 0.1f);
        }
        progress += 0.1f;
        // Groups configured processes by the zoom level after which they run, where key r means
        // after the r-th halving. For CellSize, 128 / 32 = 4 gives log2 4 = 2. For MinCellCount, a
        // count of 40 over a smaller side of 5 gives 8, and log2 8 = 3. Both divisions are integer
        // divisions, and results below 1 become 1.
        Dictionary<int, List<MapGenerateStep>> stepDatas = Config.processes.GroupBy(a =>
        {
            var r = 0;
            switch (a.index.type)
            {
                case MapGenerateProcess.ProcessType.CellSize:
                    r = Mathf.CeilToInt(Mathf.Log(initalCellSize / a.index.cellSize, 2));
                    break;
                case MapGenerateProcess.ProcessType.MinCellCount:
                    r = Mathf.CeilToInt(Mathf.Log(a.index.cellCount / Mathf.Min(initalCellCount.x, initalCellCount.y), 2));
                    break;
                default:
                    // Any other process type stops generation with this exception.
                    throw new NotImplementedException();
            }
            return Mathf.Max(1, r);
        }).ToDictionary(a => a.Key, a => a.SelectMany(b => b.steps).ToList());

        // Example: a cell size of 128 gives 7 zoom levels.
        float zoomCount = Mathf.Log(initalCellSize, 2);
        // Makes the per-level shares add up to 0.8. With 7 levels this is 0.8 / (2 - 1/64), about
        // 0.403. The last level gets that, each earlier one half of the next, and the geometric
        // sum of all seven is 0.8.
        var finalValue = 0.8f / (2f - 1 / Mathf.Pow(2f, zoomCount- 1));
        for (int i = 0; i < zoomCount; i++)
        {
            // Level i gets finalValue / 2^(zoomCount - i - 1), so the last level gets finalValue
            // and each earlier one half of the next.
            var processProgress = finalValue / Mathf.Pow(2, zoomCount - i - 1);
            // Steps keyed i + 1 run right after this level's Zoom, once the cell size is
            // initalCellSize / 2^(i + 1).
            var steps = stepDatas.GetValueOrDefault(i + 1);
            foreach (var item in Zoom())
            {
                // Each level's share is split: 10% for the zoom, 60% for its steps (divided evenly
                // among them) and 30% for the thumbnail refresh.
                yield return item.MapTo(progress, progress + processProgress * 0.1f);
            }
            progress += processProgress * 0.1f;
            if (steps != null)
            {
                var stepProgress = processProgress * 0.6f / steps.Count;
                for (int j = 0; j < steps.Count; j++)
                {
                    foreach (var item in Step(steps[j]))
                    {
                        yield return item.MapTo(progress, progress + stepProgress);
                    }
                    progress += stepProgress;
                }
            }
            else
            {
                // With no steps for this level the step share is skipped over, so later stages
                // keep their place in the bar.
                progress += processProgress * 0.6f;
            }
            foreach (var item in RefreshThumbRenderer())
            {
                yield return item.MapTo(progress, progress + processProgress * 0.3f);
            }
            progress += processProgress * 0.3f;
        }
        // SplitRenderer reads the texture up to MapSize as one pixel per fine cell, so it runs
        // once the zoom loop has brought currentCellSize to 1.
        foreach (var item in SplitRenderer())
        {
            // Mapping to a zero-width range holds the bar still during the split.
            yield return item.MapTo(progress, progress);
        }
        // Set after the split so that later RefreshTile calls draw into the chunk textures.
        IsSplitDown = true;
        // Finishes any halvings the loop above left, so RefreshDetailTiles sees cells of size 1.
        // Progress is passed through unmapped here.
        while (currentCellSize > 1)
        {
            foreach (var item in Zoom())
            {
                yield return item;
            }
        }
        foreach (var item in RefreshDetailTiles())
        {
            yield return item.MapTo(progress, 1);
        }
    }
    /// <summary>
    /// Resets the grid to the starting level and fills each starting cell with random temperature
    /// and fertility from the current process node's ranges, scaled by 144 and lowered by 1;
    /// altitude is not set here. mapPointDatas is allocated here at full resolution, so this must
    /// run before any other stage.
    /// </summary>
    public IEnumerable<Progress> Init()
    {
        mapPointDatas = new MapPointData[initalCellSize * initalCellCount.x, initalCellSize * initalCellCount.y];
        currentCellSize = initalCellSize;
        currentCellCount = initalCellCount;
        var temperatureRange = Level.I.processNodeData.temperatureAmplitude.temperatureRange;
        var fertilityRange = Level.I.processNodeData.fertilityAmplitude.fertilityRange;
        for (int x = 0; x < currentCellCount.x; x++)
        {
            for (int y = 0; y < currentCellCount.y; y++)
            {
                MapPointData data = new MapPointData();
                // Example: a random value of 0.5 becomes 0.5 * 144 - 1 = 71.
                data.SetTemperature(Level.I.levelRandom.Range(temperatureRange.x, temperatureRange.y) * 144 - 1);
                data.SetFertility(Level.I.levelRandom.Range(fertilityRange.x, fertilityRange.y) * 144 - 1);
                SetTile_Internal(new Vector2Int(x, y) * currentCellSize, data);
            }
            // One progress report per column of starting cells.
            yield return new Progress((float)x / currentCellCount.x, Config_LocalizedText.I.load_Init.Text.Text);
        }
    }
    /// <summary>
    /// Runs one configured step by delegating to the matching stage and passing its progress
    /// through unchanged. A step type not listed yields only the final completion report.
    /// </summary>
    public IEnumerable<Progress> Step(MapGenerateStep _step)
    {
        Debug.Log(_step.stepType);
        switch (_step.stepType)
        {
            case StepType.AddTile:
                foreach (var item in AddTile(_step.squeezeUnit, _step.addRatio, _step.addFromTileConfig, _step.addTileConfig))
                {
                    yield return item;
                }
                break;
            case StepType.MixAllTile:
                foreach (var item in MixAllTiles(_step.mixTimes))
                {
                    yield return item;
                }
                break;
            case StepType.BlurAllTile:
                foreach (var item in BlurAllTiles(_step.blurTimes))
                {
                    yield return item;
                }
                break;
            case StepType.OutlineModify:
                foreach (var item in OutlineModify(_step.outlineInnerTileConfigs, _step.outlineOutterTileConfigs, _step.outlineUnit, _step.temperature, _step.fertility, _step.altitude))
                {
                    yield return item;
                }
                break;
            case StepType.ThreePerlin:
                var nodeData = Level.I.processNodeData;
                // Perlin ranges and frequencies come from the process node, not from the step.
                // Frequencies are divided by 1000 before sampling.
                foreach (var item in ThreePerlin(_step.perlinFromTileConfigs.ToHashSet(), nodeData.temperatureAmplitude.temperatureRange, nodeData.fertilityAmplitude.fertilityRange, nodeData.altitudeAmplitude.altitudeRange, nodeData.temperatureFrequency.frequency / 1000f, nodeData.fertilityFrequency.frequency / 1000f, nodeData.altitudeFrequency.frequency / 1000f, _step.threePerlinTimes))
                {
                    yield return item;
                }
                break;
            case StepType.CalculateNearWater:
                foreach (var item in CalculateNearWater(_step.calculateFromTileConfigs.ToHashSet(), _step.calculateTileConfigs.ToHashSet(), _step.calculateUnit))
                {
                    yield return item;
                }
                break;
        }
        yield return new Progress(1f, Config_LocalizedText.I.load_StepDone.Text.Text,true);
    }
    /// <summary>
    /// Collects the cells whose biome is in _fromTiles and grows outward from them up to _unit
    /// rings, taking into target only neighbouring cells whose biome is in _tiles.
    /// </summary>
    public IEnumerable<Progress> CalculateNearWater(HashSet<Config_Biome> _fromTiles, HashSet<Config_Biome> _tiles, int _unit)
    {
        var target = new HashSet<Vector2Int>();
        var tileInner = GetTilePoses(_fromTiles);
        foreach (var item in GetOutterOutlinePoses(tileInner, _tile => _tiles.Contains(_tile),
                     _unit, target))
        {
            yield return item;
        }
    }
    /// <summary>
    /// Copies each current cell's data to the origins of its other three quadrants, then halves the
    /// cell size and doubles the count, so every quadrant starts as a copy of its parent. Example:
    /// with size 8, the cell at (16, 8) is copied to (20, 8), (16, 12) and (20, 12). Afterwards it
    /// is four cells of size 4.
    /// </summary>
    public IEnumerable<Progress> Zoom()
    {
        for (int i = 0; i < currentCellCount.x; i++)
        {
            for (int j = 0; j < currentCellCount.y; j++)
            {
                Vector2Int startPos = new Vector2Int(i, j) * currentCellSize;
                // The origin lies inside the array because count times size equals MapSize, so
                // Value is not taken from null.
                var getData = GetMapPointData(startPos).Value;
                SetTile_Internal(startPos + currentCellSize / 2 * new Vector2Int(1, 0), getData);
                SetTile_Internal(startPos + currentCellSize / 2 * new Vector2Int(0, 1), getData);
                SetTile_Internal(startPos + currentCellSize / 2 * new Vector2Int(1, 1), getData);
            }
            yield return new Progress((float)i / currentCellCount.x, Config_LocalizedText.I.load_Zoom.Text.Text);
        }
        currentCellSize /= 2;
        currentCellCount *= 2;
    }
    /// <summary>
    /// 撒点随机生成
    /// </summary>
    public IEnumerable<Progress> AddTile(int _squeezeUnit, float _addRatio, Config_Biome _addFromTile, Config_Biome _addTile)
    {
        // Candidates are the cells of _addFromTile. Each remaining one becomes _addTile with
        // probability _addRatio and takes fresh random values from that biome's settings via
        // SetTile_Internal. Progress uses 0 to 0.4 for the border pass and 0.4 to 1 for placement.
        var tilePoses = GetTilePoses(new HashSet<Config_Biome> { _addFromTile });
        // With a positive _squeezeUnit, cells within that many rings of a different biome are
        // dropped first. An out-of-map neighbour gives a null biome, which the predicate counts as
        // different, so cells along the map edge are dropped too.
        if (_squeezeUnit > 0)
        {
            var removePoses = new HashSet<Vector2Int>();
            foreach (var item in GetInnerOutlinePoses(tilePoses, _squeezeUnit, s => s != _addFromTile && s != _addTile, removePoses))
            {
                yield return item.MapTo(0f, 0.4f);
            }
            foreach (var item in removePoses)
            {
                tilePoses.Remove(item);
                yield return new Progress(0.4f, Config_LocalizedText.I.load_RemoveBorderPoint.Text.Text) ;
            }
        }
        int indexj = 0;
        foreach (var item in tilePoses)
        {
            // Each candidate draws from levelRandom once, in the HashSet's enumeration order, so
            // the outcome depends on that order as well as on the seed.
            if (Level.I.levelRandom.Random(_addRatio))
            {
                SetTile_Internal(item, _addTile);
                yield return new Progress((float)indexj / tilePoses.Count, Config_LocalizedText.I.load_AddTile.Text.Text).MapTo(.4f, 1f);
            }
            indexj++;
        }
    }
    /// <summary>
    /// Recomputes each cell from its neighbours with MixParallelJob, using per-cell random values,
    /// the configured mix rules and the eight directions in an order shuffled once per call. Each
    /// pass copies the grid into a flat NativeArray, runs one job per column over the rows, and
    /// writes results back only after the jobs finish. Each pass takes 0.3 / _mixTimes of progress
    /// for the copy and 0.7 / _mixTimes for the jobs.
    /// </summary>
    public IEnumerable<Progress> MixAllTiles(int _mixTimes = 1)
    {
        var progress = 0f;
        var mixSize = currentCellCount;
        // Persistent allocation lets these arrays live across the frames over which this
        // enumerator may be spread. The three shared arrays are disposed after the last pass.
        var offsets = new NativeArray<Vector2Int>(Map.EIGHT_DIRS.Count, Allocator.Persistent);
        var randomOffset = Map.EIGHT_DIRS.GetNewShuffleList(Level.I.levelRandom);
        for (int i = 0; i < randomOffset.Count; i++)
        {
            offsets[i] = new Vector2Int(randomOffset[i].x, randomOffset[i].y);
        }

        var mixRules = new NativeArray<MapGenerateRule>(Config.mixRules.Count, Allocator.Persistent);
        for (int i = 0; i < Config.mixRules.Count; i++)
        {
            mixRules[i] = Config.mixRules[i];
        }


        var mapDatas = new NativeArray<MapPointData>(currentCellCount.x * currentCellCount.y, Allocator.Persistent);
        for (int times = 0; times < _mixTimes; times++)
        {
            var randomValueList = new List<NativeArray<float>>();
            var resultList = new List<NativeArray<MapPointData>>();
            for (int i = 0; i < currentCellCount.x; i++)
            {
                for (int j = 0; j < currentCellCount.y; j++)
                {
                    var getData = GetMapPointData(new Vector2Int(i, j) * currentCellSize);
                    // Flattened by x: cell (i, j) is at i * count.y + j. With 10 rows, for
                    // example, cell (2, 3) is at 23.
                    mapDatas[i * currentCellCount.y + j] = getData.Value;
                }

                yield return new Progress((float)i / currentCellCount.x, Config_LocalizedText.I.load_MixTileWrite.Text.Text)
                    .MapTo(progress, progress + 0.3f / _mixTimes);
            }

            progress += 0.3f / _mixTimes;

            var jobHandles = new List<JobHandle>();
            for (int i = 0; i < mixSize.x; i++)
            {
                var array = new NativeArray<float>(mixSize.y, Allocator.Persistent);
                for (var j = 0; j < mixSize.y; j++)
                {
                    // Random values are drawn on the main thread in column order before
                    // scheduling, so the sequence taken from levelRandom does not depend on job
                    // timing.
                    array[j] = Level.I.levelRandom.Range(0f, 1f);
                }

                randomValueList.Add(array);
                var resultData = new NativeArray<MapPointData>(mixSize.y, Allocator.Persistent);
                resultList.Add(resultData);
                var mixParallelJob = new MixParallelJob()
                {
                    randomValues = array,
                    xIndex = i,
                    offsets = offsets,
                    mapSize = new Vector2Int(currentCellCount.x, currentCellCount.y),
                    mixRules = mixRules,
                    mapDatas = mapDatas,
                    result = resultData
                };
                // Each column's job depends on the previous column's, so the columns run one after
                // another. Within a column, rows are processed in batches of 32.
                var jobHandle =
                    mixParallelJob.Schedule(mixSize.y, 32,
                        i == 0 ? default : jobHandles[i - 1]); //i==0?默认:jobHandle.[i-1]
                jobHandles.Add(jobHandle);
            }

            for (int i = 0; i < mixSize.x; i++)
            {
                // Polls until this column's job is done, yielding progress each time instead of
                // blocking the frame. Complete then makes the result readable on the main thread.
                while (!jobHandles[i].IsCompleted)
                {
                    yield return new Progress((float)i / mixSize.x, Config_LocalizedText.I.load_MixTileProcess.Text.Text, true).MapTo(progress,
                        progress + 0.7f / _mixTimes);
                }

                jobHandles[i].Complete();

                for (var j = 0; j < mixSize.y; j++)
                {
                    var data = resultList[i][j];
                    // Writing into mapPointDatas does not touch the mapDatas copy, so jobs still
                    // running see the same input as the ones already done.
                    SetTile_Internal(new Vector2Int(i, j) * currentCellSize, data);
                }
            }

            progress += 0.7f / _mixTimes;

            // Per-pass arrays are freed here, and the next pass allocates new ones.
            for (int i = 0; i < mixSize.x; i++)
            {
                randomValueList[i].Dispose();
                resultList[i].Dispose();
            }
        }

        offsets.Dispose();
        mapDatas.Dispose();
        mixRules.Dispose();
    }
    /// <summary>
    /// Uses the same copy, chained per-column jobs and write-back scheme as MixAllTiles. Here each
    /// cell is recomputed by BlurParallelJob from its neighbours in a shuffled eight-direction
    /// order, with no random values or rules.
    /// </summary>
    public IEnumerable<Progress> BlurAllTiles(int _blurTimes =1)
    {
        var progress = 0f;
        var blurSize = currentCellCount;
        var offsets = new NativeArray<Vector2Int>(Map.EIGHT_DIRS.Count, Allocator.Persistent);
        var randomOffset = Map.EIGHT_DIRS.GetNewShuffleList(Level.I.levelRandom);
        for (int i = 0; i < randomOffset.Count; i++)
        {
            offsets[i] = new Vector2Int(randomOffset[i].x, randomOffset[i].y);
        }

        var mapDatas = new NativeArray<MapPointData>(currentCellCount.x * currentCellCount.y, Allocator.Persistent);
        for (int times = 0; times < _blurTimes; times++)
        {
            var resultList = new List<NativeArray<MapPointData>>();
            for (int i = 0; i < currentCellCount.x; i++)
            {
                for (int j = 0; j < currentCellCount.y; j++)
                {
                    var getData = GetMapPointData(new Vector2Int(i, j) * currentCellSize);
                    mapDatas[i * currentCellCount.y + j] = getData.Value;
                }

                yield return new Progress((float)i / currentCellCount.x, Config_LocalizedText.I.load_VagueTileWrite.Text.Text).MapTo(progress,
                    progress + 0.3f / _blurTimes);
            }

            progress += 0.3f / _blurTimes;

            var jobHandles = new List<JobHandle>();
            for (int i = 0; i < blurSize.x; i++)
            {
                var resultData = new NativeArray<MapPointData>(blurSize.y, Allocator.Persistent);
                resultList.Add(resultData);
                var blurParallelJob = new BlurParallelJob()
                {
                    xIndex = i,
                    offsets = offsets,
                    mapSize = new Vector2Int(currentCellCount.x, currentCellCount.y),
                    mapDatas = mapDatas,
                    result = resultData
                };
                var jobHandle =
                    blurParallelJob.Schedule(blurSize.y, 32,
                        i == 0 ? default : jobHandles[i - 1]); //i==0?默认:jobHandle.[i-1]
                jobHandles.Add(jobHandle);
            }

            for (int i = 0; i < blurSize.x; i++)
            {
                while (!jobHandles[i].IsCompleted)
                {
                    yield return new Progress((float)i / blurSize.x, Config_LocalizedText.I.load_VagueTileProcess.Text.Text).MapTo(progress,
                        progress + 0.7f / _blurTimes);
                }

                jobHandles[i].Complete();
                for (var j = 0; j < blurSize.y; j++)
                {
                    var data = resultList[i][j];
                    SetTile_Internal(new Vector2Int(i, j) * currentCellSize, data);
                }
            }

            progress += 0.7f / _blurTimes;
            for (int i = 0; i < blurSize.x; i++)
            {
                resultList[i].Dispose();
            }
        }

        offsets.Dispose();
        mapDatas.Dispose();
    }
    /// <summary>
    /// Grows outward from the cells of _outlineInnerTiles, up to _outlineUnit rings, through
    /// neighbours whose biome is in _outlineOutterTiles. It then shifts the temperature, fertility
    /// and altitude of every ring cell by the given amounts. An out-of-map neighbour has a null
    /// biome, which is not taken unless the list holds null.
    /// </summary>
    public IEnumerable<Progress> OutlineModify(List<Config_Biome> _outlineInnerTiles, List<Config_Biome> _outlineOutterTiles, int _outlineUnit,  int _temperatureModify, int _fertilityModify, int _altitudeModify)
    {
        var innerPoses = GetTilePoses(_outlineInnerTiles.ToHashSet());
        var outlinePoses = new HashSet<Vector2Int>();
        foreach (var item in GetOutterOutlinePoses(innerPoses, _tile => _outlineOutterTiles.Contains(_tile), _outlineUnit, outlinePoses))
        {
            yield return item;
        }

        foreach (var outlinePos in outlinePoses)
        {
            // MapPointData is a struct, so this is a copy. SetTile_Internal stores the changed
            // copy back; without it the edits would be lost.
            var mapPointData = mapPointDatas[outlinePos.x, outlinePos.y];
            mapPointData.SetTemperature(mapPointData.temperature + _temperatureModify);
            mapPointData.SetFertility(mapPointData.fertility + _fertilityModify);
            mapPointData.SetAltitude(mapPointData.altitude + _altitudeModify);
            SetTile_Internal(outlinePos, mapPointData);
        }
    }
    /// <summary>
    /// 柏林噪声随机生成
    /// </summary>
    public IEnumerable<Progress> ThreePerlin(HashSet<Config_Biome> _perlinFromTiles, Vector2 _temperatureRange,Vector2 _fertilityRange, Vector2 _altitudeRange, float _temperatureFrequence, float _fertilityFrequence,float _altitudeFrequence, int _perlinTimes)
    {
        // Sums _perlinTimes octaves of Perlin noise per channel, each at twice the frequency and
        // 0.65 times the amplitude of the one before, with its own random offset per channel. The
        // result goes into temperature, fertility and altitude of every cell of _perlinFromTiles,
        // sampled at the cell's fine-grid origin.
        float[] amplitudes;
        float[] frequencies;
        float maxNoise;
        float getPerlinValue(Vector2 _pos, float _baseFreq, List<Vector2> _offsets)
        {
            float noise = 0;
            for (var i = 0; i < _perlinTimes; i++)
            {
                // Each octave has its own offset into the noise plane, drawn from 0 to 1000 on
                // each axis, so octaves and channels do not sample the same pattern.
                var position = _pos * _baseFreq * frequencies[i] + _offsets[i];  
                // A sample of about 0 to 1 becomes about -1.5 to 1.5.
                noise += amplitudes[i] * (Mathf.PerlinNoise(position.x, position.y) * 3f - 1.5f);    // 叠加噪波
                
            }
            // Normalizes by the amplitude sum, centres on 0.5 and clamps. With one octave, a
            // sample of 0.5 gives 0 and then 0.5. A sample of 0.8 gives 0.9 and then 0.95. A
            // sample of 0.9 gives 1.2, then 1.1, which is clamped to 1.
            return Mathf.Clamp01(noise / maxNoise * 0.5f + 0.5f);
        }
        var posSet = GetTilePoses(_perlinFromTiles);
        var tempOffsets = new List<Vector2>();
        var fertilityOffsets = new List<Vector2>();
        var altitudeOffsets = new List<Vector2>();
        
        amplitudes = new float[_perlinTimes];
        frequencies = new float[_perlinTimes];
        maxNoise = 0;
        for (int i = 0; i < _perlinTimes; i++)
        {
            // Example with three octaves: amplitudes 1, 0.65 and 0.4225 give a maxNoise of 2.0725,
            // at frequencies 1, 2 and 4.
            amplitudes[i] = Mathf.Pow(0.65f, i);
            frequencies[i] = Mathf.Pow(2, i);   // 频率翻倍
            maxNoise += amplitudes[i];
            tempOffsets.Add(Level.I.levelRandom.NextVector2(Vector2.zero, Vector2.one * 1000));
            fertilityOffsets.Add(Level.I.levelRandom.NextVector2(Vector2.zero, Vector2.one * 1000));
            altitudeOffsets.Add(Level.I.levelRandom.NextVector2(Vector2.zero, Vector2.one * 1000));
        }
        
        var index = 0;
        foreach (var posj in posSet)
        {
            var pos = (Vector2)posj;
            var temperatureLerp = getPerlinValue(pos, _temperatureFrequence, tempOffsets);
            var fertilityLerp = getPerlinValue(pos, _fertilityFrequence, fertilityOffsets);
            var altitudeLerp = getPerlinValue(pos, _altitudeFrequence, altitudeOffsets);
                    
            // Writes the fields directly, without the Set methods used elsewhere. A range of (0.2,
            // 0.8) and a lerp of 0.5 give 0.5 * 143 = 71.5, stored as 71.
            mapPointDatas[posj.x, posj.y].temperature = (byte)(Mathf.Lerp(_temperatureRange.x, _temperatureRange.y, temperatureLerp) * 143);
            mapPointDatas[posj.x, posj.y].fertility = (byte)(Mathf.Lerp(_fertilityRange.x, _fertilityRange.y, fertilityLerp) * 143);
            mapPointDatas[posj.x, posj.y].altitude = (byte)(Mathf.Lerp(_altitudeRange.x, _altitudeRange.y, altitudeLerp) * 143);
            
            index++;
            if (index % 1000 == 0)
            {
                yield return new Progress((float)index / posSet.Count, Config_LocalizedText.I.load_Perlin.Text.Text);
            }
        }
        
    }
    /// <summary>
    /// Returns null for any position outside the full-resolution array, and callers turn that into
    /// a null biome with ?.
    /// </summary>
    public MapPointData? GetMapPointData(Vector2Int _pos)
    {
        if (_pos.x < 0 || _pos.y < 0 || _pos.x >= mapPointDatas.GetLength(0) || _pos.y >= mapPointDatas.GetLength(1))
        {
            return null;
        }
        return mapPointDatas[_pos.x, _pos.y];
    }

    /// <summary>
    /// Scans every current cell and returns the fine-grid origins of those whose biome is in
    /// _tiles. These are multiples of currentCellSize, matching the step the outline helpers use.
    /// </summary>
    HashSet<Vector2Int> GetTilePoses(HashSet<Config_Biome> _tiles)
    {
        var poses = new HashSet<Vector2Int>();
        for (var i = 0; i < currentCellCount.x; i++)
        {
            for (var j = 0; j < currentCellCount.y; j++)
            {
                var pos = new Vector2Int(i, j) * currentCellSize;
                if (_tiles.Contains(GetMapPointData(pos)?.GetBiome()))
                {
                    poses.Add(pos);
                }
            }
        }
        return poses;
    }
    /// <summary>
    /// Peels rings inward. Each pass adds to _result every inner cell with a four-direction
    /// neighbour, one cell away, that is an outer biome or already in _result. _result grows only
    /// after a pass, so each pass reaches exactly one ring deeper. With 2 units, a strip 5 cells
    /// wide between outer biomes loses two cells on each side and keeps the middle one. _innerPoses
    /// is left unchanged.
    /// </summary>
    IEnumerable<Progress> GetInnerOutlinePoses(HashSet<Vector2Int> _innerPoses, int _outlineUnit, Func<Config_Biome, bool> _isOutterTileFunc, HashSet<Vector2Int> _result)
    {
        for (var i = 0; i < _outlineUnit; i++)
        {
            var removePos = new HashSet<Vector2Int>();
            foreach (var pos in _innerPoses)
            {
                if (Map.FOUR_DIRS.Any(_offset => _isOutterTileFunc(GetMapPointData(pos + _offset * currentCellSize)?.GetBiome()) || _result.Contains(pos + _offset * currentCellSize)))
                {
                    removePos.Add(pos);
                }
            }
            _result.AddRange(removePos);
            yield return new Progress((float)i / _outlineUnit, Config_LocalizedText.I.load_GetInAreaBorder.Text.Text);
        }
    }
    /// <summary>
    /// Grows outward breadth-first from _innerPoses. Each pass looks at the four neighbours of the
    /// last frontier and adds those that the predicate accepts and _result lacks; the new cells
    /// become the next frontier. After n passes, _result holds cells reachable in up to n steps
    /// through accepted biomes. _innerPoses itself is not changed, since the frontier is replaced
    /// by a new set.
    /// </summary>
    IEnumerable<Progress> GetOutterOutlinePoses(HashSet<Vector2Int> _innerPoses, Func<Config_Biome, bool> _isOutterTileFunc, int _outlineUnit, HashSet<Vector2Int> _result)
    {
        var innerPoses = _innerPoses;
        var innerBackupPoses = new HashSet<Vector2Int>();
        for (var i = 0; i < _outlineUnit; i++)
        {
            foreach (var pos in innerPoses)
            {
                Map.FOUR_DIRS.ForEach(_offset =>
                {
                    var nextPos = pos + _offset * currentCellSize;
                    if (_isOutterTileFunc(GetMapPointData(nextPos)?.GetBiome()) && !_result.Contains(nextPos))
                    {
                        innerBackupPoses.Add(nextPos);
                    }
                });
            }
            _result.AddRange(innerBackupPoses);
            innerPoses = innerBackupPoses;
            innerBackupPoses = new HashSet<Vector2Int>();
            yield return new Progress((float)i / _outlineUnit, Config_LocalizedText.I.load_GetOutAreaBorder.Text.Text);
        }
    }

    /// <summary>
    /// Picks one of the biome's settings at random and draws each value from its range times 8. A
    /// temperature range of (3, 5), for example, draws from 24 to 40 before the byte cast.
    /// </summary>
    void SetTile_Internal(Vector2Int _pos, Config_Biome _biome)
    {
        var setting = _biome.settings.Random(Level.I.levelRandom);
        mapPointDatas[_pos.x, _pos.y] = new MapPointData()
        {
            temperature = (byte)Level.I.levelRandom.Range(setting.temperature.x * 8, setting.temperature.y * 8),
            fertility = (byte)Level.I.levelRandom.Range(setting.fertility.x * 8, setting.fertility.y * 8),
            altitude = (byte)Level.I.levelRandom.Range(setting.altitude.x * 8, setting.altitude.y * 8),
        };
    }

    /// <summary>
    /// Writes a whole data value at a fine-grid position without a bounds check. Callers pass cell
    /// origins.
    /// </summary>
    void SetTile_Internal(Vector2Int _pos, MapPointData _data)
    {
        mapPointDatas[_pos.x, _pos.y] = _data;
    }

    /// <summary>
    /// Brings texture to one pixel per current cell, redraws every pixel, and shows it on
    /// farMaterialHelper with pixels per unit equal to the cell size. On the first call the texture
    /// is filled with the water biome's color. On later calls the old image is scaled up into a
    /// render texture and read back, so it stays visible in columns not yet redrawn.
    /// </summary>
    IEnumerable<Progress> RefreshThumbRenderer()
    {
        if (texture == null)
        {
            texture = new Texture2D(currentCellCount.x,currentCellCount.y, TextureFormat.ARGB32 , false);
            texture.filterMode = FilterMode.Point;
            
            var colors = new Color[currentCellCount.x * currentCellCount.y];
            var color = Config_Level.I.waterBiome.generalColor;
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = color;
            }
            texture.SetPixels(colors);
            texture.Apply();
        }
        else
        {
            // Blit stretches the old, smaller texture to the new size. ReadPixels copies from the
            // active render texture, so the render texture is made active before reading and
            // cleared afterwards.
            var renderTexture = new RenderTexture(currentCellCount.x,currentCellCount.y, 0);
            Graphics.Blit(texture,renderTexture);
            texture.Reinitialize(currentCellCount.x,currentCellCount.y);
            RenderTexture.active = renderTexture;
            texture.ReadPixels(new Rect(0, 0, currentCellCount.x, currentCellCount.y), 0, 0);
            renderTexture.Release();
            RenderTexture.active = null;
            texture.Apply();
        }

        var sprite = Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)), Vector2.zero,
            currentCellSize);
        farMaterialHelper.SetSprite(sprite);
        farMaterialHelper.transform.position = new Vector3((MapSize.x - 1) / 2f, 0f, - 0.5f);
        farMaterialHelper.transform.localScale = new Vector3(MapSize.x, MapSize.y, 1f);
        
        
        for (int i = 0; i < currentCellCount.x; i++)
        {
            for (int j = 0; j < currentCellCount.y; j++)
            {
                Vector2Int cellPos = new Vector2Int(i, j);
                RefreshTile(cellPos, GetMapPointData);
            }
            yield return new Progress((float)i / currentCellCount.x, Config_LocalizedText.I.load_UpdateCell.Text.Text).MapTo(0, 1);
            // Uploads after each column, so the partly updated thumbnail shows while the
            // enumerator is spread over frames.
            texture.Apply();
        }
        
        yield return new Progress(1f,Config_LocalizedText.I.load_UpdateCellDone.Text.Text,true);
    }

    /// <summary>
    /// Cuts texture into square chunk textures of childFarRendererSize, each with its own renderer
    /// under farMaterialHelperParent, keyed by chunk index in farRenderers. Pixels are read up to
    /// MapSize, so texture must already be at full resolution. A map of 640 by 512 with chunks of
    /// 64 gives 10 by 8 chunks, and any remainder past a whole chunk is not copied.
    /// </summary>
    IEnumerable<Progress> SplitRenderer()
    {
        var horizentalEnd = MapSize.x / childFarRendererSize;
        var verticalEnd = MapSize.y / childFarRendererSize;
        for (int i = 0; i < horizentalEnd; i++)
        {
            for (int j = 0; j < verticalEnd; j++)
            {
                var pos = new Vector2Int(i, j);
                var childTexture = new Texture2D(childFarRendererSize, childFarRendererSize, TextureFormat.ARGB32, false);
                childTexture.filterMode = FilterMode.Point;
                
                var colors = texture.GetPixels(i * childFarRendererSize, j * childFarRendererSize, childFarRendererSize, childFarRendererSize);
                childTexture.SetPixels(colors);
                childTexture.Apply();
                
                var materialHelper = Instantiate(farMaterialHelperPrefab, farMaterialHelperParent);
                var sprite = Sprite.Create(childTexture, new Rect(Vector2.zero, new Vector2(childTexture.width, childTexture.height)), Vector2.zero,
                    childFarRendererSize);
                materialHelper.SetSprite(sprite);
                materialHelper.pos = new Vector3(childFarRendererSize / 2 + i * childFarRendererSize, 0f, j * (float)childFarRendererSize);
                materialHelper.transform.localScale = new Vector3(childFarRendererSize, childFarRendererSize, 1f);
                // Dictionary.Add throws on a key already present, so farRenderers must hold no
                // chunks from an earlier split.
                farRenderers.Add(pos, (childTexture, materialHelper));
            }
        }
        yield return new Progress(1f, Config_LocalizedText.I.load_UpdateCellSegmentation.Text.Text,true);
        // Runs only once the caller moves past the last yield, hiding the whole-map renderer now
        // that the chunks cover it.
        farMaterialHelper.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears all tilemaps, then groups every current cell by biome (0 to 0.5 of progress). It then
    /// writes each biome's cells into that biome's fill and border tilemaps (0.5 to 1, shared
    /// evenly among biomes). Tiles go at the cells' fine-grid origins, which at cell size 1 is one
    /// tile per map point.
    /// </summary>
    IEnumerable<Progress> RefreshDetailTiles()
    {
        detailTilemaps.ForEach(a => a?.ClearAllTiles());
        detailBorderTilemaps.ForEach(a => a?.ClearAllTiles());
        
        var tileDataDict = new Dictionary<Config_Biome, List<KeyValuePair<Vector3Int, MapPointData>>>();
        for (int i = 0; i < currentCellCount.x; i++)
        {
            for (int j = 0; j < currentCellCount.y; j++)
            {
                Vector3Int fromTilePos = new Vector2Int(i, j) * currentCellSize;
                var mapPointData = mapPointDatas[fromTilePos.x, fromTilePos.y];
                var biome = mapPointData.GetBiome();
                tileDataDict.AddItem(biome, new KeyValuePair<Vector3Int, MapPointData>(fromTilePos, mapPointData));
            }

            yield return new Progress((float)i / currentCellCount.x, Config_LocalizedText.I.load_StatisticalCellDetails.Text.Text).MapTo(0, 0.5f);
        }
        
        yield return new Progress(0.5f,Config_LocalizedText.I.load_StatisticalCellDetailsDone.Text.Text,true);
        
        var tileDataList = tileDataDict.ToList();
        float progress = 0.5f;
        float progressStep = 0.5f / tileDataList.Count;
        for (int index = 0; index < tileDataList.Count; index++)
        {
            var (biome, tileList) = tileDataList[index];
            // biome.index picks the tilemaps created for that biome in Awake.
            var tilemap = detailTilemaps[biome.index];
            var borderTilemap = detailBorderTilemaps[biome.index];
            var totalCount = tileList.Count;
            // Tiles go in batches of 20 per SetTiles call, with a progress report after each
            // batch. For example, 45 cells go in as 20, 20 and 5.
            for (int i = 0; i < totalCount; i += 20)
            {
                var count = Mathf.Min(20, totalCount - i);
                var positionArray = new Vector3Int[count];
                var tileArray = new TileBase[count];
                var tileBorderArray = new TileBase[count];
                for (int j = 0; j < count; j++)
                {
                    var item = tileList[i + j];
                    positionArray[j] = item.Key;
                    tileArray[j] = item.Value.GetBiome().detailTile;
                    tileBorderArray[j] = item.Value.GetBiome().detailBorderTile;
                }
                tilemap.SetTiles(positionArray, tileArray);
                borderTilemap.SetTiles(positionArray, tileBorderArray);

                yield return new Progress((float)(i + count) / totalCount, Config_LocalizedText.I.load_UpdateCellDetails.Text.Text).MapTo(progress, progress + progressStep);
            }
            progress += progressStep;
        }
        
        yield return new Progress(1f, Config_LocalizedText.I.load_UpdateCellDetailDone.Text.Text,true);
    }

    /// <summary>
    /// Colors one thumbnail pixel with the cell's biome color. If a four-direction neighbour has a
    /// lower biome height, the first such one in FOUR_DIRS order darkens the color, moving it 30%
    /// toward the mean of itself, that neighbour's color and black. A white cell next to a black
    /// one becomes 1 + (1/3 - 1) * 0.3 = 0.8 per channel.
    /// </summary>
    public void RefreshTile(Vector2Int _cellPos, Func<Vector2Int, MapPointData?> _getMapPointDataFunc)
    {
        var blurPointData = _getMapPointDataFunc?.Invoke(_cellPos * currentCellSize);
        if(blurPointData == null) return;
        var config = blurPointData.Value.GetBiome();
        var color = config.generalColor;
        var height = config.height;
        var tilePos = _cellPos * currentCellSize;
        // A zero result means no neighbour matched, so the color stays unchanged.
        var findOffset = Map.FOUR_DIRS.Find(a =>
        {
            var myBoime = _getMapPointDataFunc(tilePos + a * currentCellSize)?.GetBiome();
            return myBoime != null && height > myBoime.height;
        });
        
        if (findOffset != Vector2Int.zero)
        {
            var otherPointData = _getMapPointDataFunc(tilePos + findOffset * currentCellSize);
            // If the neighbour's lookup yields no color, black is used in its place.
            var otherColor = otherPointData?.GetBiome()?.generalColor ?? Color.black;
            color = Color.Lerp(color, (color + otherColor + Color.black) / 3f, 0.3f);
        }

        if (!IsSplitDown)
        {
            texture.SetPixel(_cellPos.x, _cellPos.y, color);
        }
        else
        {
            // After the split the pixel goes to its chunk. With chunks of 64, cell (130, 70) goes
            // to chunk (2, 1) at pixel (2, 6). Cells whose chunk was never created are skipped,
            // and the chunk texture still needs Apply for the change to show.
            var parentKey = new Vector2Int(_cellPos.x / childFarRendererSize,
                _cellPos.y / childFarRendererSize);
            if (farRenderers.ContainsKey(parentKey))
            {
                var thumbPos = new Vector2Int(_cellPos.x % childFarRendererSize,
                    _cellPos.y % childFarRendererSize);
                farRenderers[parentKey].Item1.SetPixel(thumbPos.x, thumbPos.y, color);
            }
        }
    }
    /// <summary>
    /// Save format for the grid. The protobuf field numbers identify the fields in saved data, so
    /// they must stay stable for saves to be read back.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int initalCellSize;
        [ProtoMember(2)]
        public Vector2IntExtend.Data initalCellCount;
        [ProtoMember(3)]
        public SerializableMatrix<MapPointData> mapPointDatas;
    }
    /// <summary>
    /// Stores the starting size and count plus the full mapPointDatas array. The current level is
    /// not saved, because Deserialize treats the grid as cell size 1.
    /// </summary>
    public Data Serialize() => new Data()
    {
        initalCellSize = initalCellSize,
        initalCellCount = initalCellCount.Serialize(),
        mapPointDatas = new SerializableMatrix<MapPointData>(mapPointDatas),
    };
    /// <summary>
    /// Restores the grid and treats it as fully zoomed, with the cell count equal to the saved
    /// matrix dimensions and a cell size of 1. It then rebuilds the renderers through
    /// ApplySaveData.
    /// </summary>
    public IEnumerable<Progress> Deserialize(Data data)
    {
        initalCellSize = data.initalCellSize;
        initalCellCount = Vector2IntExtend.Deserialize(data.initalCellCount);
        mapPointDatas = data.mapPointDatas.GetValues();

        currentCellCount = new Vector2Int(data.mapPointDatas.Width, data.mapPointDatas.Height);
        currentCellSize = 1;
        
        foreach (var item in ApplySaveData())
        {
            yield return item;
        }
    }
    /// <summary>
    /// Rebuilds the thumbnail (0 to 0.5) and splits it into chunks while holding progress at 0.5.
    /// It then switches RefreshTile output to the chunks and fills the detail tilemaps (0.5 to 1).
    /// </summary>
    public IEnumerable<Progress> ApplySaveData()
    {
        foreach (var item in RefreshThumbRenderer())
        {
            yield return item.MapTo(0, 0.5f);
        }
        foreach (var item in SplitRenderer())
        {
            yield return item.MapTo(0.5f, 0.5f);
        }
        IsSplitDown = true;
        foreach (var item in RefreshDetailTiles())
        {
            yield return item.MapTo(0.5f, 1f);
        }
    }
    /// <summary>
    /// Runs one step and a thumbnail refresh synchronously by draining both enumerators within one
    /// call.
    /// </summary>
    public void Test_Step(MapGenerateStep _data)
    {
        foreach (var item in Step(_data))
        {
        }
        foreach (var item in RefreshThumbRenderer())
        {
        }
    }
    /// <summary>
    /// Performs one halving synchronously by draining Zoom.
    /// </summary>
    public void Test_Zoom()
    {
        foreach (var item in Zoom())
        {
        }
    }
}
