/*
 * Runs one level: it builds the simulation controllers, generates or loads a world, advances game
 * time, and tracks both sides' faith toward victory or defeat. Create makes fresh controllers and
 * random generators. After that, either LevelGenerate runs the Generate coroutine (map, cities,
 * settler groups, beasts) or Load restores everything from protobuf files. Both paths end in
 * OnLevelLoadCompleted. Each frame Update adapts a shared time scale and runs a fixed-step
 * LogicUpdate, which ticks every controller, fires hour and day events and calls UpdateFaithPoint
 * to check stages and the end of the game. Faith enters through the two ModifyFaithPoint
 * overloads, and GameOver writes rewards and achievements to Samsara before showing the end
 * screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DG.Tweening;
using GameModules.SoundModule;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using ProtoBuf;
using Random = System.Random;

public class Level : MonoBehaviour
{
    public static Level I { get; set; }
    /// <summary>
    /// Create leaves this field alone, so supply settings made before Create survive it. Load
    /// replaces it with a new instance and fills it from the save. Generate reads the extra
    /// starting human counts and god abilities from it.
    /// </summary>
    public SupplyControl supplyControl = new SupplyControl();
    /// <summary>
    /// Event hub for the level. Shown code raises OnPassHour, OnPassDay,
    /// OnCompleteOlympionFaithStage, OnCompletePaganismFaithStage and OnGameOver on it. Create does
    /// not replace it, so subscribers stay attached across Create.
    /// </summary>
    public LevelLinker levelLinker = new LevelLinker();

    /// <summary>
    /// Must be set before LevelGenerate. It supplies the map size, the initial human groups, the
    /// faith stage thresholds and the rogue, sandbox and tutorial flags. Load deserializes it
    /// before calling Create.
    /// </summary>
    public ProcessNodeData processNodeData;
    public List<Config_Supply> supplies;
    public List<Config_God> gods;
    public Map map;
    public UnitControl unitControl;
    public SocietyControl societyControl;

    public Dictionary<Vector2Int, MapSign> currentBeliefSigns = new Dictionary<Vector2Int, MapSign>();
    public AbilityControl abilityControl;

    public TaskControl taskControl;

    public PlayerControl playerControl;
    public NaturalDisasterControl naturalDisasterControl;

    public PaganInvadeControl paganInvadeControl;
    public CollectivePrayControl collectivePrayControl;
    public InvokeActionControl invokeActionControl;
    public TrafficDispatchSystem trafficDispatchSystem;
    public LightControl lightControl;

    public GameObject beliefSignPrefab;
    /// <summary>
    /// 当前奥林匹斯神眷阶段的信仰点数.
    /// </summary>
    public int olympianFaithPoint = 0;

    /// <summary>
    /// 当前异教死亡阶段的信仰点数.
    /// </summary>
    public int paganismFaithPoint = 0;

    /// <summary>
    /// Per-faith total of points after modifiers, added to by ModifyFaithPoint(Config_Faith, ...).
    /// Generate zeroes the two side totals at its end but leaves this dictionary as it is. It is
    /// saved keyed by each faith's serialized name.
    /// </summary>
    public Dictionary<Config_Faith, int> faithPoints = new Dictionary<Config_Faith, int>();

    /// <summary>
    /// Reused on every frame and cleared at the start of each use in Update.
    /// </summary>
    private readonly List<FaithPoint> m_faithPointsRemoveBuffer = new List<FaithPoint>();

    /// <summary>
    /// 当前奥林匹斯神眷阶段下标.
    /// </summary>
    public int olympionStageIndex = 0;

    /// <summary>
    /// 当前异教死亡阶段下标.
    /// </summary>
    public int paganismStageIndex = 0;

    /// <summary>
    /// 自动赢取游戏.
    /// </summary>
    public bool isVictory;
    /// <summary>
    /// 自动输掉游戏.
    /// </summary>
    public bool isFailed;

    /// <summary>
    /// Given to playerControl in Create.
    /// </summary>
    public AudioListener audioListener;

    /// <summary>
    /// Switched on or off by OnGraphicsQualityChange.
    /// </summary>
    public GameObject postObj;
    /// <summary>
    /// Profiling switch (Game.IsProfile): each update group then runs only while its F key is held.
    /// </summary>
    public bool administrator;

    /// <summary>
    /// These debug switches are read only by OnDrawGizmos, which draws nothing outside play mode.
    /// NonSerialized keeps Unity from storing them with the component.
    /// </summary>
    [NonSerialized] public bool isShowGridConnect;

    [NonSerialized] public bool isShowGroundHardMap;

    [NonSerialized] public bool isShowWaterHardMap;
    [NonSerialized] public bool isShowLandGroup;

    [NonSerialized] public bool IsShowLandOutlines;

    [NonSerialized] public bool IsShowLandPortals;
    [NonSerialized] public bool IsShowLandPortalPaths;

    /// <summary>
    /// Guide types currently shown in the tutorial HUD. GuideUpdate adds to it and never removes
    /// from it. It is saved as a list and restored as a set, so its order is not kept.
    /// </summary>
    public HashSet<GuideType> recordGuides = new HashSet<GuideType>();

    /// <summary>
    /// Completion flag per guide config. InitGuide fills it with false, CompleteGuide sets entries
    /// to true, and GuideUpdate reads it as prerequisites. When it is empty, guide completion calls
    /// do nothing.
    /// </summary>
    public Dictionary<Config_Guide, bool> guideList = new Dictionary<Config_Guide, bool>();
    /// <summary>
    /// Player-set names per readable object. On save, only keys whose IsValid returns true are
    /// written, so names of objects that are no longer valid are dropped.
    /// </summary>
    public Dictionary<IReadable, string> customNameDict = new Dictionary<IReadable, string>();

    /// <summary>
    /// Saved as the society id, with 0 when null, and resolved back through
    /// SocietyControl.IdToSociety on load.
    /// </summary>
    public Society techTreeSociety = null;

    public MapViewType mapViewType;
    public UnitViewType unitViewType;
    /// <summary>
    /// LevelGenerate draws this from the unseeded levelRandom that Create makes, then reseeds
    /// levelRandom with it. Load restores the number, but the Random instances after loading are
    /// the unseeded ones from Create.
    /// </summary>
    public int levelSeed;

    /// <summary>
    /// The fixed seeds only hold until Create, which replaces all three with unseeded generators.
    /// levelRandom drives world generation and resource animation offsets, rogueRandom splits
    /// flying faith points, and playerRandom is not drawn from in this class.
    /// </summary>
    public Random levelRandom = new Random(0);
    public Random rogueRandom = new Random(1);
    public Random playerRandom = new Random(2);

    /// <summary>
    /// Four orthogonal offsets, four diagonal offsets and zero. IsBelongGrid adds each to a grid
    /// position, so it checks the 3x3 block made of the grid and its eight neighbors.
    /// </summary>
    private static readonly Vector2Int[] MostLivableNeighborOffsetsIncludingSelf =
        new[]
        {
            Vector2Int.up, Vector2Int.left, Vector2Int.down, Vector2Int.right,
            new Vector2Int(1, 1), new Vector2Int(-1, 1), new Vector2Int(1, -1), new Vector2Int(-1, -1),
            Vector2Int.zero
        };

    /// <summary>
    /// Once true, both ModifyFaithPoint overloads ignore further points and UpdateFaithPoint
    /// returns at once, so the final totals freeze.
    /// </summary>
    public bool IsGameOver => isVictory || isFailed;
    /// <summary>
    /// The tutorial is recognised only by the process node sitting at position (0, 0).
    /// </summary>
    public bool IsGuide => processNodeData.nodePos == Vector2Int.zero;
    public bool IsRogue => processNodeData.isRogue;
    public bool IsSandBox => processNodeData.isSandBox;

    /// <summary>
    /// Update clamps currentTimeScale between min(targetTimeScale, minTimeScale) and the smaller of
    /// targetTimeScale and the current fps.
    /// </summary>
    public float targetTimeScale = 1;
    public float minTimeScale = 0.5f;

    /// <summary>
    /// Cached result of CalculateFaithPointModifier(false). ModifyFaithPoint reads this cache, so
    /// changes to abilities, societies or buildings only count after RefreshFaithPointModifiers
    /// runs again.
    /// </summary>
    public (ValueModifier value, List<SerializableData<ValueModifier, LocalizeText, bool>> sources) olympionGetFaithPointModifier = new (new ValueModifier(), new List<SerializableData<ValueModifier, LocalizeText, bool>>());
    public (ValueModifier value, List<SerializableData<ValueModifier, LocalizeText, bool>> sources) paganGetFaithPointModifier = new (new ValueModifier(), new List<SerializableData<ValueModifier, LocalizeText, bool>>());


    /// <summary>
    /// Always returns the linker of Level.I, not of this instance.
    /// </summary>
    public LevelLinker LevelLinker => Level.I.levelLinker;

    /// <summary>
    /// Light counts as on while sunlight intensity is at or below the configured threshold, so
    /// night means low intensity.
    /// </summary>
    public bool IsLightOn => I.lightControl.SunlightIntensity <= Config_Level.I.lightOnIntensity;

    public Dictionary<string, int> olympionFaithPointSourceDict = new Dictionary<string, int>();

    public Dictionary<string, int> paganismFaithPointSourceDict = new Dictionary<string, int>();

    /// <summary>
    /// Builds a new list sorted by value, highest first, on every read, so callers should not read
    /// it in a tight loop expecting a cached result.
    /// </summary>
    public List<SerializableKeyValue<string, int>> OlympionFaithPointSourceDict => olympionFaithPointSourceDict.OrderByDescending(a => a.Value).Select(a => new SerializableKeyValue<string, int>(a.Key, a.Value)).ToList();
    public List<SerializableKeyValue<string, int>> PaganismFaithPointSourceDict => paganismFaithPointSourceDict.OrderByDescending(a => a.Value).Select(a => new SerializableKeyValue<string, int>(a.Key, a.Value)).ToList();

    /// <summary>
    /// Create sets IsCreated. IsGenerating covers the generation coroutine. Update and LateUpdate
    /// do nothing until the level is created and while either loading flag is set.
    /// </summary>
    public bool IsCreated { get; set; }
    public bool IsGenerating { get; set; }
    public bool IsSaveDataSavingOrLoading { get; set; }
    public bool IsLoading => IsGenerating || IsSaveDataSavingOrLoading;

    /// <summary>
    /// Static and copied from Config_Level in Create.
    /// </summary>
    public static float LogicHour;

    /// <summary>
    /// Both are static, so they keep their values from one Level instance to the next until the
    /// first Update of the new level recomputes them. deltaTime is the frame time multiplied by
    /// currentTimeScale.
    /// </summary>
    public static float currentTimeScale;
    public static float deltaTime;

    /// <summary>
    /// The setter only acts on a real change and then hides the belief map tip, so setting the same
    /// view again leaves the tip alone.
    /// </summary>
    public MapViewType CurMapViewType
    {
        get => mapViewType;
        set
        {
            var value1 = mapViewType;
            var value2 = value;
            if (value2 == value1) return;
            mapViewType = value2;
            UIManager.Instance.GetView<UI_LevelHud>().ShowBeliefMapTip(false, Vector3.zero, 0,0);
        }
    }

    /// <summary>
    /// On a real change, unit views are refreshed through unitControl, so this setter needs Create
    /// to have run first.
    /// </summary>
    public UnitViewType CurUnitViewType
    {
        get => unitViewType;
        set
        {
            var value1 = unitViewType;
            var value2 = value;
            if (value2 == value1) return;
            unitViewType = value2;
            unitControl.RefreshUnitViewType();
        }
    }

    /// <summary>
    /// Sets the singleton, then clears two shared static collections before this level adds to
    /// them, then applies the post-processing setting.
    /// </summary>
    private void Awake()
    {
        I = this;
        UnitViewHandler.animalBodys.Clear();
        ManualFX.fxs.Clear();
        OnGraphicsQualityChange();
    }

    /// <summary>
    /// The post-processing object is active only when the current graphics quality enables it.
    /// </summary>
    public void OnGraphicsQualityChange()
    {
        postObj.gameObject.SetActive(Game.I.graphicsQuality.withPostProcess);
    }

    /// <summary>
    /// Names come from localized text, so every unit category, every society and every family
    /// rebuilds its display names. The HUD faith modifier panel is redrawn last because its source
    /// labels are localized as well.
    /// </summary>
    public void OnLanguageChange()
    {
        foreach (var unitHandler in unitControl.humanDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var unitHandler in unitControl.beastDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var unitHandler in unitControl.derivantDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var unitHandler in unitControl.buildingDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var unitHandler in unitControl.resourceNodeDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var unitHandler in unitControl.shipDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var unitHandler in unitControl.ritualDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var society in societyControl.societyDict.Values)
        {
            society.RefreshNames();
        }

        foreach (var family in societyControl.familyDict.Values)
        {
            family.RefreshName();
        }

        UIManager.Instance.GetView<UI_LevelHud>().RefreshFaithModifty(true);
    }

    /// <summary>
    /// A narrower refresh than OnLanguageChange. Only humans, derivants, societies and families
    /// rebuild their names, and the faith modifier panel is left as it is.
    /// </summary>
    public void OnNameStyleChange()
    {
        foreach (var unitHandler in unitControl.humanDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var unitHandler in unitControl.derivantDict.Values.Select(a => a.unitHandler))
        {
            unitHandler.RefreshNames();
        }

        foreach (var society in societyControl.societyDict.Values)
        {
            society.RefreshNames();
        }

        foreach (var family in societyControl.familyDict.Values)
        {
            family.RefreshName();
        }
    }

    /// <summary>
    /// Starts a level from scratch and is also called by Load. It replaces all three random
    /// generators with unseeded ones and makes a new instance of every controller. All controllers
    /// are constructed before any Create call, so every field already holds its new instance when
    /// the first Create runs.
    /// </summary>
    public void Create()
    {
        IsCreated = true;
        LogicHour = Config_Level.I.LogicHour;
        levelRandom = new Random();
        rogueRandom = new Random();
        playerRandom = new Random();
        map = new Map();
        unitControl = new UnitControl();
        societyControl = new SocietyControl();
        abilityControl = new AbilityControl();
        taskControl = new TaskControl();
        playerControl = new PlayerControl();
        naturalDisasterControl = new NaturalDisasterControl();
        paganInvadeControl = new PaganInvadeControl();
        collectivePrayControl = new CollectivePrayControl();
        invokeActionControl = new InvokeActionControl();
        trafficDispatchSystem = new TrafficDispatchSystem();
        map.Create();
        unitControl.Create();
        societyControl.Create();
        abilityControl.Create();
        taskControl.Create();
        playerControl.Create();
        naturalDisasterControl.Create();
        paganInvadeControl.Create();
        collectivePrayControl.Create();
        invokeActionControl.Create();
        trafficDispatchSystem.Create();
        // The handler is attached to the PlayerControl made just above, so each Create adds
        // exactly one handler. It only refreshes the ability bar while the level HUD is on the
        // view stack.
        playerControl.audioListener = audioListener;
        playerControl.onAbilityChange += () =>
        {
            if (UIManager.Instance.IsStackView<UI_LevelHud>())
            {
                UIManager.Instance.GetView<UI_LevelHud>().RefreshAbilities();
            }
        };
        // Resets the god ability view's choose toggle so it starts off in the new level.
        UIManager.Instance.GetView<UI_GodAbility>().chooseToggle.isOn = false;
        levelPlayTime = 0;
    }

    /// <summary>
    /// Needs Create first. The seed chain runs in two steps: the unseeded levelRandom draws
    /// levelSeed, then levelRandom is rebuilt from that seed, so every later generation draw
    /// follows from levelSeed. Example: with levelBeginHour 6 and logicToHour 10, the clock starts
    /// at logic step 60.
    /// </summary>
    public void LevelGenerate()
    {
        levelSeed = levelRandom.Next();
        levelRandom = new Random(levelSeed);
        logicTime = Config_Level.I.levelBeginHour * Config_Level.I.logicToHour;
        CalculateTime();
        // The HUD is stacked before generation starts, because the progress callback below writes
        // into its sliders and texts.
        UIManager.Instance.StackView<UI_LevelHud>(new UIRequest_LevelHud());
        UIManager.Instance.GetView<UI_TechTree>().selectSociety = null;

        // Both sides must be non-zero, since CountTrailingZeros below never ends on 0.
        int MapSizeX = processNodeData.mapSize.mapSize.x;
        int MapSizeY = processNodeData.mapSize.mapSize.y;
        // Loops forever when n is 0, because no bit is ever set. Map sizes must be non-zero.
        int CountTrailingZeros(int n)
        {
            int count = 0;
            while((n & 1) == 0)
            {
                n >>= 1;
                count++;
            }
            return count;
        }
        // The grid cell is the largest power of two that divides both map sides. Example: 96x64
        // has trailing-zero counts 5 and 6, giving cell size 32 and a cell count of 3x2.
        int exX = CountTrailingZeros(MapSizeX);
        int exY = CountTrailingZeros(MapSizeY);
        int minExponent = Math.Min(exX, exY);
        int maxGridCellSize = 1 << minExponent;
        map.mapGenerator.initalCellSize = maxGridCellSize;
        map.mapGenerator.initalCellCount = processNodeData.mapSize.mapSize / maxGridCellSize;

        var uiView = UIManager.Instance.GetView<UI_LevelHud>();
        // While this is true, Update and LateUpdate skip all level work. The completion callback
        // of BalancedExecute clears it.
        IsGenerating = true;
        // BalancedExecute runs Generate in slices over several frames and reports each Progress to
        // the callback. Outside sandbox, the faith and pain sliders are reused as a loading bar
        // that drains: progress 0.25 gives a fill of 0.75 and a percent text with one decimal.
        StartCoroutine(Progress.BalancedExecute(Generate(), (a, _stepCount) =>
        {
            if (IsSandBox)
            {
                uiView.sandBoxLoadSlider.fillAmount = 1 - a.progress;
                uiView.sandBoxLoadText.text = a.description + " " + a.progress.ToString("P1");
            }
            else
            {
                uiView.faithSlider.fillAmount = uiView.painSlider.fillAmount = 1 - a.progress;
                uiView.faithText.text = a.description;
                uiView.painText.text = a.progress.ToString("P1");
                uiView.UpdateStageSigns();
            }
            // Reports achieved logic steps per second relative to real logic time, for display
            // while generating.
            FPSDisplay.timeScale = _stepCount * Config_Level.I.RealTimeToLogic / Time.deltaTime;
        }, null, () =>
        {
            // Clearing the flag here lets Update start the clock and logic steps on the next
            // frame.
            IsGenerating = false;
        }));
    }

    /// <summary>
    /// Builds the world in a fixed order, with each stage relying on the one before. The map is
    /// built in the 0 to 0.9 progress range, units are initialised, cities take 0.92 to 0.95,
    /// settler groups are spawned, and beasts take 0.95 to 1. Each yield hands control back to the
    /// caller.
    /// </summary>
    private IEnumerable<Progress> Generate()
    {
        // PlayerControl prepares before the map exists.
        OnLevelGenerateStart();
        foreach (var p in map.Init())
        {
            yield return p.MapTo(0, 0.9f);
        }

        // Units are initialised only after the map is built, because spawning below places them on
        // map cells.
        unitControl.Init();
        yield return new Progress(0.92f, Config_LocalizedText.I.load_GodManSpawnDone.Text.Text);

        // Shared by every SpawnHumansWithGrid call, so cells taken by earlier groups stay blocked
        // for later groups too.
        var usePosHash = new HashSet<Vector2Int>();
        // The Olympian faith is picked at random once here and shared by all grid-spawned humans.
        // Each city calls GenerateCity_CreateHumans, which picks its own faith.
        var olympionFaith = ConfigTables.I.faiths.Where(a => a.IsOlympion).Random(levelRandom);
        void SpawnHumansWithGrid(MapGrid _grid, int _humanCount, Action<Human> _onCreateHuman, Action<List<Human>> _onCreateHumans)
        {
            // Humans are placed one after another along short path searches from a random point
            // near the grid center. usePosHash prevents two settlers from taking the same path end
            // cell.
            if (_humanCount <= 0) return;
            // Used both as the path search size (6x6) and as the scatter around each path end, so
            // a human lands within about 3 cells of the cell it reserved.
            const int SETTLE_INITIAL_SIZE = 6;
            var humans = new List<Human>();
            // The search starts from a random offset around the grid center, within half a grid
            // size either way. Example: a grid size of 16 allows offsets from -8 to 8 on each
            // axis.
            var point = levelRandom.Range(-Vector2Int.one * Config_Level.I.gridSize / 2,
                    Vector2Int.one * Config_Level.I.gridSize / 2) +
                _grid.CenterPointPos;

            for (int i = 0; i < _humanCount; i++)
            {
                // The eight directions are reshuffled with levelRandom for every human, so
                // successive paths take different shapes while staying tied to the level seed.
                var path = Map.I.FindPath(point, a => !Map.I.IsMoveSoftBlock(a, TilemapLayer.Ground) && !usePosHash.Contains(a), null,
                    Map.EIGHT_DIRS.GetNewShuffleList(levelRandom), Vector2Int.one * SETTLE_INITIAL_SIZE, 1000);

                // A failed path search skips that human, so fewer than _humanCount humans may be
                // spawned. The co-created callbacks still run, even on an empty list.
                if (path is not null)
                {
                    // The next search starts from this end cell, so a group spreads outward in a
                    // chain rather than piling on the start point.
                    point = path.Last();
                    usePosHash.Add(point);
                    var human = UnitControl.I.SpawnNewHuman();
                    human.unitLinker.SpawnInMainWorld(
                        point + levelRandom.Range(-Vector2Int.one * SETTLE_INITIAL_SIZE / 2,
                            Vector2Int.one * SETTLE_INITIAL_SIZE / 2), true);
                    humans.Add(human);
                    _onCreateHuman?.Invoke(human);
                    // Statuses are healed after the per-human callback, so faith changes made
                    // there come before the heal.
                    human.unitLinker.HealAllStatus();
                }
            }
            // The whole group is reported at once, after all its members exist.
            UnitControl.I.OnHumanCoCreated(humans);
            _onCreateHumans?.Invoke(humans);
        }

        // Each entry pairs the group's InitalHumanData (value1) with the faith that the
        // non-Olympian rolls use (value2). City entries are also included in the settler loop
        // below, so a city-born entry yields a city and a separate settler group.
        var initalHumans = processNodeData.GetInitalHumans();
        var cityContexts = initalHumans
            .Where(_initalHuman => _initalHuman.value1.initalHuman.isCityBorn)
            .Select(_initalHuman => new CityGenContext { config = _initalHuman })
            .ToList();

        // City generation has three phases. All humans and societies are created first, then
        // cities are built in an interleaved way, then the surroundings are cleared. Each phase
        // must finish for every city before the next begins.
        if (cityContexts.Count > 0)
        {
            // Step weight per city is its human count divided by the smallest city's count, using
            // integer division. Example: cities of 40 and 100 get 1 and 2 steps per round, so
            // larger cities advance proportionally faster.
            var minHumanCount = cityContexts.Min(a => a.config.value1.initalHuman.cityHumanCount);

            // The create-humans phase runs one city at a time, so each later city's grid choice
            // already sees the societies that earlier cities created.
            foreach (var ctx in cityContexts)
            {
                // Mapping to 0.92..0.92 holds the visible bar still during this phase while still
                // yielding per human.
                foreach (var progress in GenerateCity_CreateHumans(ctx).Select(p => p.MapTo(0.92f, 0.92f)))
                {
                    yield return progress;
                }
            }

            // Each city gets its own enumerator. The smallest city gets one step per round, and
            // larger cities get their integer multiple of it.
            var buildCityTask = cityContexts
                .Select(ctx => (
                    iterator: GenerateCity_BuildCity(ctx).Select(p => p.MapTo(0.92f, 0.94f)).GetEnumerator(),
                    stepCount: ctx.config.value1.initalHuman.cityHumanCount / minHumanCount
                ))
                .ToList();
            // Interleaving means no city finishes building before the others are under way, so
            // cities grow side by side on the shared map.
            foreach (var progress in RunParallel(buildCityTask))
            {
                yield return progress;
            }

            // Clearing starts only after every city has finished building, so each city's occupied
            // grids are final when its area is cleared.
            var clearTask = cityContexts
                .Select(ctx => (
                    iterator: GenerateCity_ClearArea(ctx).Select(p => p.MapTo(0.94f, 0.95f)).GetEnumerator(),
                    stepCount: ctx.config.value1.initalHuman.cityHumanCount / minHumanCount
                ))
                .ToList();
            foreach (var progress in RunParallel(clearTask))
            {
                yield return progress;
            }
        }

        // 地貌障碍物生成.
        foreach (var mapPoint in Map.I.needBuildPlainPoints.ToArray())
        {
            // The loop runs over a snapshot taken by ToArray, so changes that BuildPlain makes to
            // needBuildPlainPoints do not disturb the iteration.
            mapPoint.BuildPlain();
        }

        foreach (var initialHuman in initalHumans)
        {
            // The grid is chosen before spawning, and GetMostLivableGrid excludes grids near other
            // settled societies. Each initial group therefore tends to land apart from cities
            // already built.
            SpawnHumansWithGrid(GetMostLivableGrid(Map.I.multiLandPath.LandGroups, null, null),
                initialHuman.value1.initalHuman.initalHumanCount,
                human =>
                {
                    // Each faithHumans entry is rolled on its own: value1 is the chance, value2
                    // picks the shared Olympian faith or the entry's own faith, and value3 is the
                    // devotion amount. Example: entries (0.3, Olympian, 50) and (0.2, own, 40) can
                    // both hit the same human.
                    foreach (var data in initialHuman.value1.initalHuman.faithHumans)
                    {
                        if (levelRandom.Random(data.value1))
                        {
                            if (data.value2)
                            {
                                human.attributeHandler.ModifyFaithDevotion(olympionFaith, data.value3, true);
                            }
                            else
                            {
                                human.attributeHandler.ModifyFaithDevotion(initialHuman.value2, data.value3, true);
                            }
                        }
                    }
                }, humans =>
                {
                    // Every initial entry becomes its own society, built from the families of the
                    // humans that actually spawned.
                    SocietyControl.CreateSociety(humans.Select(a => a.unitLinker.GetFamily()).ToList());
                });
        }

        // One grid is chosen for both extra groups, so the plain and the devout settlers start
        // next to each other.
        var livableGrid = GetMostLivableGrid(Map.I.multiLandPath.LandGroups, null, null);
        var spawnedHumans = new List<Human>();
        // Both extra groups share one grid and are merged into a single society below. The counts
        // grow with completed and fully completed samsara nodes, rounded down.
        SpawnHumansWithGrid(livableGrid, supplyControl.initalHuman + Mathf.FloorToInt(supplyControl.initalHumanEachCompleteNode * Samsara.I.samsaraNodes.Count(a => a.Value.IsComplete)),
            null, humans =>
            {
                spawnedHumans.AddRange(humans);
            });
        // Example count: initalFaithHuman 2, initalFaithHumanEachFullCompleteNode 0.5 and three
        // fully completed nodes give 2 + floor(1.5) = 3 devout humans.
        SpawnHumansWithGrid(livableGrid, supplyControl.initalFaithHuman + Mathf.FloorToInt(supplyControl.initalFaithHumanEachFullCompleteNode * Samsara.I.samsaraNodes.Count(a => a.Value.IsFullComplete)),
            human =>
            {
                // These humans get the top of the devotion range for the shared Olympian faith.
                human.attributeHandler.ModifyFaithDevotion(olympionFaith, ConfigTables.I.faithDevotionRange.y, true);
            }, humans =>
            {
                spawnedHumans.AddRange(humans);
            });
        // The society is only created when at least one human spawned, because CreateSociety gets
        // the family list.
        if (spawnedHumans.Count > 0)
        {

            var society = SocietyControl.CreateSociety(spawnedHumans.Select(a => a.unitLinker.GetFamily()).ToList());
            foreach (var human in spawnedHumans)
            {
                // Each family's money is raised by a random amount in the configured range, once
                // for every member of that family.
                human.societyHandler.family.money += levelRandom.Range(Config_Level.I.initalHumanInitalMoneyRange.x,
                    Config_Level.I.initalHumanInitalMoneyRange.y);
                // This runs inside the human loop, so the society receives the initial resources
                // once per human, not once in total.
                society.GetResources(Config_Level.I.initalHumanInitalResources);
            }
        }

        //野兽初始化.
        var beastGridCount = map.grids.GetLength(0) * map.grids.GetLength(1);
        // The number of draws equals the number of grids, but each draw picks a random grid. Some
        // grids can be chosen several times and others not at all. Example: an 8x8 grid array
        // gives 64 draws.
        for (int i = 0; i < beastGridCount; i++)
        {
            var grid = map.grids[levelRandom.Next(0, map.grids.GetLength(0)), levelRandom.Next(0, map.grids.GetLength(1))];
            var mapPoint = Map.I.GetMapPoint(grid.CenterPointPos);
            // Grids whose center has no map point are skipped, but they still count as one of the
            // draws.
            if (mapPoint == null) continue;
            // A biome with no beast list gets an empty list, so only the null choice remains and
            // nothing spawns.
            var beasts = ConfigTables.I.biomeBeastDict.GetValueOrDefault(mapPoint.biome, new List<Config_Beast>());

            // A beast type can only spawn while its current count is below half its max. The
            // leftover probability, 1 minus the sum of ratios, goes to a null choice that spawns
            // nothing. If the ratios sum above 1, the null weight is 0.
            var chooses = beasts.Select(_beast => (_beast, UnitControl.I.GetBeastCount(_beast) < UnitControl.I.beastMaxCountDict[_beast] / 2f ? _beast.spawnRatio : 0)).ToList();
            // Example: two eligible beasts with ratios 0.3 and 0.2 sum to 0.5, so the null choice
            // weighs 0.5 and nothing spawns half the time.
            var sum = chooses.Sum(a => a.Item2);
            chooses.Add((null!, Mathf.Max(0, 1 - sum)));
            var chooseBeast = chooses.Choose(a => a.Item2, levelRandom).Item1;
            if (chooseBeast != null)
            {
                // Each of the spawnCount beasts gets its own random free cell in the same grid.
                // When no cell is found, that beast is skipped.
                for (var j = 0; j < chooseBeast.spawnCount; j++)
                {
                    var pos = Map.I.GetRandomPos(new List<MapGrid> { grid },
                        a => !Map.I.IsMoveSoftBlock(a, TilemapLayer.Ground));
                    if (pos == null) continue;
                    var beast = UnitControl.I.SpawnNewBeast(chooseBeast);
                    beast.unitLinker.SpawnInMainWorld(pos.Value, true);
                    beast.unitLinker.HealAllStatus();
                }
            }

            // Beast progress is spread over the last 5 percent of the bar.
            yield return new Progress((float)i / beastGridCount, Config_LocalizedText.I.load_SpawnBeast.Text.Text).MapTo(0.95f, 1);
        }

        yield return new Progress(1f, Config_LocalizedText.I.load_BeastSpawnDone.Text.Text);

        // Faith points added by setup callbacks are discarded, so the level always starts at zero
        // on both sides.
        olympianFaithPoint = 0;
        paganismFaithPoint = 0;
        // Unit views and the belief map are refreshed once, after every unit exists.
        unitControl.RefreshUnitViewType();
        societyControl.RefreshBeliefMap();
        UIManager.Instance.GetView<UI_LevelHud>().ShowTip(Config_LocalizedText.I.levelLoadCompleteTip.Text.Text);
        // Only runs when Generate is enumerated to its end, so the completion hooks run last.
        OnLevelGenerateCompleted();
    }

    /// <summary>
    /// Forwards to PlayerControl before any map or unit is built.
    /// </summary>
    public void OnLevelGenerateStart()
    {
        PlayerControl.I.OnLevelGenerateStart();
    }

    public void OnLevelGenerateCompleted()
    {
        // Runs only after fresh generation. On load, Load calls OnLevelLoadCompleted directly, so
        // abilities and guides come from the save instead.
        PaganInvadeControl.I.RoundStart();
        // Starting god abilities from supplies are activated, then every configured simulate
        // ability is added.
        foreach (var godAbility in supplyControl.godAbilities)
        {
            PlayerControl.I.ActiveGodAbility(godAbility);
        }

        foreach (var simulateAbility in ConfigTables.I.simulateAbilities)
        {
            AbilityControl.I.AddSimulateAbility(simulateAbility);
        }

        // Guides start only in the tutorial, and every guide starts uncompleted.
        if (IsGuide)
        {
            InitGuide();
        }

        OnLevelLoadCompleted();
    }

    /// <summary>
    /// Shared last step of both generation and loading. Modifiers are computed first, so
    /// PlayerControl and the HUD see current faith modifiers.
    /// </summary>
    public void OnLevelLoadCompleted()
    {
        RefreshFaithPointModifiers();
        PlayerControl.I.OnLevelLoadCompleted();
        UIManager.Instance.GetView<UI_LevelHud>().OnLevelLoadCompleted();
    }

    /// <summary>
    /// Round-robin runner. Each pass gives every task up to stepCount steps. A task that finishes
    /// is removed mid-pass, which is why the loop walks backward. The loop ends when every iterator
    /// is exhausted.
    /// </summary>
    private IEnumerable<Progress> RunParallel(List<(IEnumerator<Progress> iterator, int stepCount)> _tasks)
    {
        while (_tasks.Count > 0)
        {
            // stepCount: 运行步数.
            for (var i = _tasks.Count - 1; i >= 0; i--)
            {
                // Example: tasks [A with 1 step, B with 2 steps] run B, B, A in each pass, because
                // the index walks backward. A pass can yield fewer steps once tasks end.
                var task = _tasks[i];
                for (var j = 0; j < task.stepCount; j++)
                {
                    if (task.iterator.MoveNext())
                    {
                        yield return task.iterator.Current;
                    }
                    else
                    {
                        // After removal, the break leaves this task's inner loop. Iterating
                        // backward keeps the remaining lower indices valid.
                        _tasks.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-city state passed between the three generation phases. humans and society are set by
    /// GenerateCity_CreateHumans and read by the later phases.
    /// </summary>
    private class CityGenContext
    {
        /// <summary>
        /// value1 holds the city's InitalHumanData and resourceAdditions, and value2 is the faith
        /// used for non-Olympian rolls.
        /// </summary>
        public SerializableData<InitalHumanData, Config_Faith> config;
        public List<Human> humans;
        public Society society;
    }

    /// <summary>
    /// First city phase. It picks a grid, spawns the whole city population there with money and
    /// faith rolls, creates their society and grants its starting resources. The humans and society
    /// it stores in ctx are what the other two phases use.
    /// </summary>
    private IEnumerable<Progress> GenerateCity_CreateHumans(CityGenContext ctx)
    {
        var initalHuman = ctx.config;
        // Each city draws its own Olympian faith, so different cities can end up with different
        // Olympian gods.
        var olympionFaith = ConfigTables.I.faiths.Where(a => a.IsOlympion).Random(levelRandom);
        var paganFaith = ctx.config.value2;
        // No own society is passed, so every settled society counts against a candidate grid.
        var border = GetMostLivableGrid(Map.I.multiLandPath.LandGroups, null, null);
        var settlePos = Map.I.FindNearestStandablePos(TilemapLayer.Ground, border.CenterPointPos, Vector2Int.one);
        var humans = new List<Human>();
        // All city humans spawn on the same standable cell. Homes and positions are spread out
        // later by BuildCity.
        for (int i = 0; i < initalHuman.value1.initalHuman.cityHumanCount; i++)
        {
            var human = UnitControl.I.SpawnNewHuman();
            human.unitLinker.SpawnInMainWorld(settlePos, false);
            human.societyHandler.family.money += levelRandom.Range(initalHuman.value1.initalHuman.humanInitalMoneyRange.x, initalHuman.value1.initalHuman.humanInitalMoneyRange.y);
            foreach (var data in initalHuman.value1.initalHuman.faithHumans)
            {
                if (levelRandom.Random(data.value1))
                {
                    if (data.value2)
                    {
                        human.attributeHandler.ModifyFaithDevotion(olympionFaith, data.value3, true);
                    }
                    else
                    {
                        human.attributeHandler.ModifyFaithDevotion(paganFaith, data.value3, true);
                    }
                }
            }
            human.unitLinker.HealAllStatus();
            humans.Add(human);
            // This progress is relative to the city phase, and the caller's mapping pins it to
            // 0.92 on the bar.
            yield return new Progress((float)i / initalHuman.value1.initalHuman.cityHumanCount, Config_LocalizedText.I.load_CreateHuman.Text.Text).MapTo(0, 0.2f);
        }
        // The society is built from the families of all city humans at once.
        var society = SocietyControl.CreateSociety(humans.Select(a => a.societyHandler.family).ToList());
        // Starting stock scales with city size and is worth 1.5x more per resource level above the
        // resource's tech level. Example: a resource level 3 against tech level 1 multiplies the
        // stock by 2.25.
        society.GetResources(processNodeData.GetCityBornInitalResources(society).Select(a =>
            new SerializableKeyValue<Config_Resource, int>(a,
                Mathf.RoundToInt(a.GetNormalPriceStock(initalHuman.value1.initalHuman.cityHumanCount) *
                                 Mathf.Pow(1.5f,
                                     initalHuman.value1.initalHuman.resourceLevel - a.TechLevel)))).ToList());
        // Configured additions are granted on top of the scaled starting stock.
        society.GetResources(ctx.config.value1.resourceAdditions);
        ctx.humans = humans;
        ctx.society = society;
        yield return new Progress(0.2f, Config_LocalizedText.I.load_CreateHuman.Text.Text);
    }

    private IEnumerable<Progress> GenerateCity_BuildCity(CityGenContext ctx)
    {
        // Example for eachSimulateHour: simulateHour 300 with 50 humans gives 300 / 50 / 3 * 10 =
        // 20 hours per tick. The 150 turns hold 15 ticks, 20 * 15 = 300 hours in total.
        var society = ctx.society;
        var humans = ctx.humans;
        // Simulated hours per society tick. Ticks happen every 10 of humanCount*3 iterations, so
        // the total simulateHour is spread over about humanCount*3/10 ticks. Integer or float
        // division depends on the type of simulateHour.
        float eachSimulateHour = ctx.config.value1.initalHuman.simulateHour / humans.Count / 3 * 10;
        // Only grids whose central land group is ground are used as fallback positions for
        // homeless, jobless humans.
        var standableGrids = society.buildableGrids.Where(a => a.CenterLandGroup.layer == TilemapLayer.Ground);

        // Places each human one cell below a door: their family's house first, then their
        // workplace, and otherwise near a random point of a random standable grid. If no such grid
        // exists, the human stays where they are.
        void ResetPosForHomes()
        {
            for (int i = 0; i < humans.Count; i++)
            {
                var human = humans[i];
                var family = human.unitLinker.GetFamily();
                if (family.House != null)
                {
                    human.unitLinker.SetDetailPos(family.House.DoorPos + Vector2Int.down);
                }
                else if (human.occupationHandler.workHouse != null)
                {
                    human.unitLinker.SetDetailPos(human.occupationHandler.workHouse.DoorPos + Vector2Int.down);
                }
                else
                {
                    // standableGrids is a lazy query, so it re-reads buildableGrids each time it
                    // is enumerated.
                    var grid = standableGrids.Random(levelRandom);
                    if (grid != null)
                    {
                        human.unitLinker.SetDetailPos(Map.I.FindNearestStandablePos(human.unitLinker.unitConfig.moveTilemapLayer, grid.GetRandomPointPos(), Vector2Int.one));
                    }
                }
            }
        }

        float SimulateTechProgress = 0;
        const int maxNeighborCount = 3;
        const int choosRange = 10;
        // Three neighbor slots, refilled for every turn. A slot may repeat a human or hold the
        // acting human.
        var simulateHouses = new Human[maxNeighborCount];
        ResetPosForHomes();
        var humanCount = humans.Count;
        // Each human gets three turns. On each turn it socialises with up to 10 random picks from
        // 3 random neighbors, and choosing itself is skipped.
        for (var humanCreateProgress = 0; humanCreateProgress < humanCount * 3; humanCreateProgress++)
        {
            // Turns cycle through the humans in list order, so each human acts on turns i, i +
            // count and i + 2 * count.
            var human = humans[humanCreateProgress % humanCount];
            for (int i = 0; i < maxNeighborCount; i++)
            {
                simulateHouses[i] = humans.Random(levelRandom);
            }

            for (int j = 0; j < choosRange; j++)
            {
                // Ten picks from the three slots, so the same neighbor can be chosen several times
                // in one turn.
                var choose = simulateHouses.Random(levelRandom);
                if (choose != human)
                {
                    var dailyPassSocialBehavior = human.unitLinker.socialBehaviorHandler.GetRandomDailyPassSocialBehavior(choose);
                    if (dailyPassSocialBehavior != null)
                    {
                        human.unitLinker.socialBehaviorHandler.Social(choose, dailyPassSocialBehavior);
                    }
                }
            }
            // Each turn updates the acting family's building area, even between the society ticks.
            human.unitLinker.GetFamily().UpdateBuildingArea();
            // The heavy society update runs every 10 turns, starting at turn 0. The order matters:
            // positions and references are refreshed before prices, area, faith and tech, and
            // planning runs before occupations are assigned, which the crafting below relies on.
            if (humanCreateProgress % 10 == 0)
            {
                ResetPosForHomes();
                society.UpdateRefs();
                society.UpdatePrices();
                society.RefreshSocietyArea();
                standableGrids = society.buildableGrids.Where(a => a.CenterLandGroup.layer == TilemapLayer.Ground);
                society.UpdateFaith();
                // AddTechProgress returns a leftover, which is carried into the next tick's hours.
                SimulateTechProgress = society.AddTechProgress((eachSimulateHour + SimulateTechProgress));
                society.PlanPublicBuildings();
                society.UpdatePlanningAreas(true);
                society.TryPlanCityArea();
                society.TryBuildCityWalls(true);
                society.PlanRoads();
                society.UpdateOccupations();
                foreach (var building in society.presetBuildings)
                {
                    if (building.IsBuildCompleteOrUpgradeFromBase)
                    {
                        // Example: two crafters with workTime 8, eachSimulateHour 20 and hourToDay
                        // 24 add 8 * 20 / 24 each, about 13.3 together. An autoCraftSpeed of 1
                        // adds 20 more, for a total near 33.3.
                        var crafterSkill =
                            building.employes.Where(a => a.occupationHandler.CurrentOccupation.workBehaviors.Any(b => b.behaviorType == OccupationBehaviorType.Craft || b.behaviorType == OccupationBehaviorType.PerformCraft)).Sum(a => a.humanBehaviorHandler.curAgeStateTime.workTime * eachSimulateHour / Config_Level.I.hourToDay) +
                            building.config.autoCraftSpeed * eachSimulateHour;
                        // Crafting effort is split evenly between goods and ships.
                        building.craftHandler.Craft(crafterSkill / 2);
                        building.craftHandler.CraftShip(crafterSkill / 2);
                    }
                }
            }
            // The divisor is humans.Count while the loop runs to three times that, so this
            // progress exceeds 1 before MapTo.
            yield return new Progress((float)humanCreateProgress / humans.Count, Config_LocalizedText.I.load_BuildHouse.Text.Text).MapTo(0.2f, 0.8f);
        }

        // Roads are built once, after the whole simulation. Bridge positions are refreshed after
        // the roads exist.
        society.BuildRoads();
        foreach (var building in society.presetBuildings)
        {
            building.RefreshBridgePoses();
        }
        yield return new Progress(0.8f, Config_LocalizedText.I.load_BuildHouse.Text.Text);
    }

    private IEnumerable<Progress> GenerateCity_ClearArea(CityGenContext ctx)
    {
        // Inside the city area, each beast is killed with 70% chance and otherwise moved to a
        // standable cell. Forests and mineral nodes are removed with 70% chance. Copies are
        // iterated because killing removes units from these lists.
        foreach (var grid in ctx.society.occupyGrids)
        {
            // Beasts are read from each occupied grid's main data.
            foreach (var beast in grid.mainGridData.beasts.ToArray())
            {
                if (levelRandom.Random(0.7f))
                {
                    beast.unitLinker.TryDead(DamageSourceType.Rule, true);
                }
                else
                {
                    // A surviving beast is moved to the standable cell nearest its pivot on its
                    // own movement layer.
                    beast.unitLinker.SetDetailPos(Map.I.FindNearestStandablePos(beast.unitLinker.unitConfig.moveTilemapLayer, beast.PivotPos, Vector2Int.one));
                }
            }

            foreach (var resourceNode in grid.mainGridData.resourceNodes.ToArray())
            {
                var type = resourceNode.config.resourceNodeType;
                // Only forest and mineral nodes can be removed. Other resource node types always
                // stay.
                if (type == ResourceNodeType.Forest || type == ResourceNodeType.Mineral)
                {
                    if (levelRandom.Random(0.7f))
                    {
                        resourceNode.unitLinker.TryDead(DamageSourceType.Rule, true);
                    }
                }
            }
        }
        // Reports the city phase as finished.
        yield return new Progress(1f, Config_LocalizedText.I.load_WorldSimulationCompleted.Text.Text);
    }

    /// <summary>
    /// Per-frame driver. It runs play time, sound speed and the belief map first, then (once
    /// created and not loading) the guides, the adaptive time scale, view updates, effects, flying
    /// faith points, and finally as many fixed logic steps as the scaled time allows.
    /// </summary>
    private void Update()
    {
        var rawDeltaTime = Time.deltaTime;
        // Play time counts unscaled seconds and grows even while loading or before Create.
        levelPlayTime += rawDeltaTime;
        // The sound speed uses the scale from the previous frame, since the new scale is computed
        // further down.
        SoundManager.Instance.SetGameSpeed(currentTimeScale);

        // Runs before the created and loading guards, so it is called every frame even before the
        // level exists.
        BeliefMapUpdate();

        if (!IsCreated) return;
        if (IsLoading) return;

        if (IsGuide)
        {
            GuideUpdate();
        }

        // Adaptive time scale. A high frame rate speeds time up, and a frame rate under 10 stops
        // it. Example: targetTimeScale 4, minTimeScale 0.5, 50 fps gives minS 0.5 and maxS 4, and
        // the scale grows by 0.2 per frame up to 4.
        var curFps = 1f / Mathf.Max(rawDeltaTime, 1e-6f);
        var minS = Mathf.Min(targetTimeScale, minTimeScale);
        // The upper bound is capped at the current fps, so the scale can never exceed the frames
        // per second. minS is the lower of the target and the minimum, so a target under 0.5 is
        // still reachable.
        var maxS = Mathf.Max(Mathf.Min(targetTimeScale, curFps), minS);
        // Between 30 and 40 fps the scale stays the same. Examples: scale 2 at 150 fps becomes 3,
        // and scale 4 at 20 fps becomes 2. At 20 fps a scale of 1.5 becomes 0.5. Under 10 fps the
        // value is set to 0 and the clamp then raises it to minS, 0.5 with default settings and a
        // target of at least 0.5.
        if (curFps > 120) currentTimeScale += Mathf.Max(currentTimeScale / 2, 0.5f);
        else if (curFps > 60) currentTimeScale += 0.5f;
        else if (curFps > 40) currentTimeScale += 0.2f;
        else if (curFps < 10) currentTimeScale = 0;
        else if (curFps < 30) currentTimeScale -= Mathf.Max(currentTimeScale / 2, 1f);
        // The clamp runs after every branch, so the scale never leaves the minS to maxS range.
        currentTimeScale = Mathf.Clamp(currentTimeScale, minS, maxS);
        // This local holds the real seconds per logic step and shadows the field logicTime, which
        // counts steps.
        var logicTime = Config_Level.I.RealTimeToLogic;
        deltaTime = rawDeltaTime * currentTimeScale;
        // Unit and disaster views do not update while scaled time is zero.
        if (deltaTime > 0)
        {
            unitControl.ViewUpdate();
            naturalDisasterControl.ViewUpdate();
        }

        // Computed once per frame and passed to every effect.
        var flag = !playerControl.IsDistance_0_2;
        var mainCamera = Camera.main;
        {
            var items = ManualFX.fxs;
            // Walking backward keeps the loop valid if an effect removes itself from ManualFX.fxs
            // during its update.
            for (var i = items.Count - 1; i >= 0; i--)
            {
                items[i].ManualUpdate(currentTimeScale, deltaTime, flag, mainCamera);
            }
        }
        {
            // Finished faith points are collected in a buffer first, because releasing them to the
            // pool while iterating FaithPoint.faithPoints would change that collection during the
            // foreach.
            m_faithPointsRemoveBuffer.Clear();
            foreach (var faithPoint in FaithPoint.faithPoints)
            {
                // Flying faith points tick with unscaled time, so they move at the same speed
                // whatever the game speed.
                if (faithPoint.Tick(rawDeltaTime))
                    m_faithPointsRemoveBuffer.Add(faithPoint);
            }

            bool hasOlympionFaithPointRelease = false;
            bool hasPaganismFaithPointRelease = false;
            var levelView = UIManager.Instance.GetView<UI_LevelHud>();
            // Each side's stage marker shakes at most once per frame, however many points land in
            // that frame.
            foreach (var faithPoint in m_faithPointsRemoveBuffer)
            {
                if (faithPoint.isPaganism && hasPaganismFaithPointRelease == false)
                {
                    hasPaganismFaithPointRelease = true;
                    levelView.ShakePaganismFaithStagePoint();
                }

                if (faithPoint.isPaganism == false && hasOlympionFaithPointRelease == false)
                {
                    hasOlympionFaithPointRelease = true;
                    levelView.ShakeOlympianFaithStagePoint();
                }

                // Finished points go back to the object pool after the shake checks.
                ObjectPoolManager.Instance.Release<FaithPoint>(faithPoint);
            }
        }

        // Example: with RealTimeToLogic 0.1, scale 2 and a 0.06 s frame, 0.12 is added, one logic
        // step runs, and 0.02 carries over.
        logicTimer += deltaTime;
        // Fixed-step logic. Scaled real time accumulates in logicTimer and runs one LogicUpdate
        // per RealTimeToLogic seconds, carrying the remainder over. A slow frame can run several
        // logic steps in a row.
        while (logicTimer >= logicTime)
        {
            logicTimer -= logicTime;
            LogicUpdate();
        }
    }

    /// <summary>
    /// Effects get their late update only in frames where scaled time moved, with the same created
    /// and loading guards as Update.
    /// </summary>
    private void LateUpdate()
    {
        if (!IsCreated) return;
        if (IsLoading) return;
        if (deltaTime > 0)
        {
            var flag = !playerControl.IsDistance_0_2;
            var items = ManualFX.fxs;
            for (var i = items.Count - 1; i >= 0; i--)
            {
                items[i].ManualLateUpdate(flag);
            }
        }
    }

    /// <summary>
    /// One fixed step. The controllers update in a fixed order: map, societies, units, abilities,
    /// tasks, disasters, invasions, player, prayers, invoked actions and traffic. Hour and day work
    /// follows, then tweens, then the faith stage check.
    /// </summary>
    private void LogicUpdate()
    {
        // Time advances before the subsystems update, so they see the new tick.
        logicTime++;
        CalculateTime();
        map.LogicUpdate();
        societyControl.LogicUpdate();
        unitControl.LogicUpdate();
        abilityControl.LogicUpdate();
        taskControl.LogicUpdate();
        naturalDisasterControl.LogicUpdate();
        paganInvadeControl.LogicUpdate();
        playerControl.LogicUpdate();
        collectivePrayControl.LogicUpdate();
        invokeActionControl.LogicUpdate();
        trafficDispatchSystem.LogicUpdate();
        // Every logic hour, the pagan side gains its fixed hourly faith. This goes through the
        // bool overload, so modifiers do not apply.
        if (logicTime % Config_Level.I.logicToHour == 0)
        {
            // Example: with logicToHour 10, this runs on every tenth step, and the label for the
            // pagan gain is the duration's display name.
            LevelLinker.OnPassHour?.Invoke();
            ModifyFaithPoint(true, processNodeData.duration.PaganFaithPointEachHour, processNodeData.duration.DisplayName);
        }
        if (logicTime % Config_Level.I.LogicToDay == 0)
        {
            // Day updates for societies, units and tasks run before subscribers hear OnPassDay.
            societyControl.DayUpdate();
            unitControl.DayUpdate();
            taskControl.DayUpdate();
            LevelLinker.OnPassDay?.Invoke();
            // Compares against request minus 1 because dayTime counts from 0 at level start.
            if (dayTime >= Config_Achievement.I.saveDataDayRequest - 1)
            {
                SteamManager.UnlockAchievement(Config_Achievement.I.saveDataDayAchievementKey);
            }
        }

        // DOTween advances once per logic step, so tweens follow game speed and stop when time is
        // stopped.
        DOTween.ManualUpdate(Config_Level.I.RealTimeToLogic, Config_Level.I.RealTimeToLogic);
        // Checked after every controller has run, so gains made during this step can complete
        // stages or end the game in the same step.
        UpdateFaithPoint();
    }

    /// <summary>
    /// Real seconds not yet used by a logic step.
    /// </summary>
    public float logicTimer;
    /// <summary>
    /// Logic step counter. CalculateTime derives hourTime, dayTime and hourInDay from it, and all
    /// four are saved.
    /// </summary>
    public int logicTime;
    public float hourTime;
    public int dayTime;
    public float hourInDay;
    /// <summary>
    /// Unscaled seconds since Create, saved and restored with the level.
    /// </summary>
    public float levelPlayTime;

    /// <summary>
    /// Example: logicToHour 10, LogicToDay 240, hourToDay 24 and logicTime 605 give hourTime 60.5,
    /// dayTime 2 and hourInDay 12.5.
    /// </summary>
    private void CalculateTime()
    {
        // hourInDay is shifted into the range 0 to hourToDay, because % keeps the sign of a
        // negative hourTime.
        hourTime = (float)I.logicTime / Config_Level.I.logicToHour;
        dayTime = logicTime / Config_Level.I.LogicToDay;
        hourInDay = hourTime % Config_Level.I.hourToDay;
        if (hourInDay < 0)
        {
            hourInDay += Config_Level.I.hourToDay;
        }
    }

    /// <summary>
    /// Called every frame in the tutorial. The cases are checked in each config's order, and a case
    /// whose when-guard fails matches nothing, so that guide waits for a later frame.
    /// </summary>
    public void GuideUpdate()
    {
        // Each guide becomes visible by joining recordGuides once its prerequisite guide is
        // completed in guideList or its game-state condition holds. Once added, a guide is never
        // removed here.
        var keys = guideList.Select(a => a.Key).OrderBy(a => a.order).ToList();
        foreach (var guide in keys)
        {
            switch (guide.guideType)
            {
                // Play, CreateHuman and GodInspire have no condition and are shown on the first
                // update.
                case GuideType.Play:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.CreateHuman:
                case GuideType.GodInspire:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                // The guideList lookup throws if the prerequisite guide config is missing from
                // guideList, so guideList must hold every config; InitGuide makes it so.
                case GuideType.TurnFaithHuman when guideList[ConfigTables.I.guides.Find(a => a.guideType == GuideType.GodInspire)] && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.CheckPaganAbility when guideList[ConfigTables.I.guides.Find(a => a.guideType == GuideType.TurnFaithHuman)] && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.CheckPaganEvent when guideList[ConfigTables.I.guides.Find(a => a.guideType == GuideType.CheckPaganAbility)] && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.AchieveBeliefStageOne when guideList[ConfigTables.I.guides.Find(a => a.guideType == GuideType.GodInspire)] && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.CreateSociety when guideList[ConfigTables.I.guides.Find(a => a.guideType == GuideType.CreateHuman)] && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.CheckSociety when guideList[ConfigTables.I.guides.Find(a => a.guideType == GuideType.CreateSociety)] && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                // Shown once the first Olympian stage is complete.
                case GuideType.ChooseNewAbility when olympionStageIndex >= 1 && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.ReceiveTask when PlayerControl.I.TaskNewTip && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.CompleteTask when TaskControl.I.OrderGodTasks.Count > 0 && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.ChooseArtifact when PlayerControl.I.TaskCompletedTip && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                // Shown only after KillPaganism, ChooseArtifact and ChooseTechNode are all
                // completed.
                case GuideType.WinGame:
                    var config = ConfigTables.I.guides.Find(a => a.guideType == GuideType.KillPaganism);
                    var config1 = ConfigTables.I.guides.Find(a => a.guideType == GuideType.ChooseArtifact);
                    var config2 = ConfigTables.I.guides.Find(a => a.guideType == GuideType.ChooseTechNode);
                    if (guideList[config] && guideList[config1] && guideList[config2] &&
                        recordGuides.Contains(guide.guideType) == false)
                    {
                        if (recordGuides.Contains(guide.guideType) == false)
                        {
                            recordGuides.Add(guide.guideType);
                        }
                    }
                    break;
                // Needs a living Olympian society that can currently pick a tech node.
                case GuideType.ChooseTechNode when societyControl.societies.Exists(a => a.isAlive && a.currentFaith != null && a.currentFaith.IsOlympion && a.isCanSelectTechNode) &&
                    recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                // Needs a living society whose faith is missing or is not Olympian.
                case GuideType.ChangeSocietyFaith when societyControl.societies.Exists(a => a.isAlive && (a.currentFaith == null || !a.currentFaith.IsOlympion)) && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
                case GuideType.KillPaganism when societyControl.societies.Exists(a => a.isAlive && a.currentFaith != null && a.currentFaith.IsPaganism) && recordGuides.Contains(guide.guideType) == false:
                    if (recordGuides.Contains(guide.guideType) == false)
                    {
                        recordGuides.Add(guide.guideType);
                    }
                    break;
            }
        }
        // The HUD is given the full list of shown guides on every call.
        UIManager.Instance.GetView<UI_LevelHud>().ShowGuideTip(GetShowGuides());
    }

    /// <summary>
    /// Maps each recorded type back to its config. HashSet enumeration order is not specified, so
    /// the result is not sorted by guide order.
    /// </summary>
    private List<Config_Guide> GetShowGuides()
    {
        var results = new List<Config_Guide>();
        foreach (var type in recordGuides)
        {
            // Throws if a recorded type has no entry in guideList, for example when a save's
            // recordGuides and guideList disagree.
            results.Add(guideList.First(a => a.Key.guideType == type).Key);
        }
        return results;
    }

    /// <summary>
    /// Finds the config by a linear search over a copy of the keys. Outside the tutorial guideList
    /// is normally empty, so the call does nothing.
    /// </summary>
    public void CompleteGuide(GuideType _type)
    {
        var config = guideList.Keys.ToList().Find(a => a.guideType == _type);
        // Completing a guide is idempotent. A second call plays no sound.
        if (config == null || guideList[config]) return;

        guideList[config] = true;
        // The completion sound plays only when one is assigned.
        if (Art_Level.I.uiCompletedTip != null)
            SoundManager.Instance.PlaySoundEffect(Art_Level.I.uiCompletedTip);
    }

    /// <summary>
    /// Returns false for a guide type that is not in guideList, as well as for uncompleted guides.
    /// </summary>
    public bool CheckGuide(GuideType _type)
    {
        var config = guideList.Keys.ToList().Find(a => a.guideType == _type);
        if (config == null) return false;
        return guideList[config];
    }

    /// <summary>
    /// Replaces the whole dictionary but leaves recordGuides untouched.
    /// </summary>
    public void InitGuide()
    {
        // Every guide starts uncompleted. The keys are sorted by type, but the dictionary itself
        // does not promise that order.
        guideList = ConfigTables.I.guides.OrderBy(a => a.guideType).ToDictionary(a => a, _ => false);
    }

    /// <summary>
    /// Sandbox levels never complete stages or end through faith. Example: if GetTotalFaith returns
    /// 100 for index 0 and 250 for index 1, a jump from 90 to 260 clears both stages in one call
    /// and grants two ability selections.
    /// </summary>
    public void UpdateFaithPoint()
    {
        if (IsGameOver || IsSandBox)
            return;

        // Stage loop: the index bound is checked after GetTotalFaith(olympionStageIndex) is
        // evaluated, so GetTotalFaith must accept an index equal to faithRequests.Count. One large
        // gain can clear several stages in one call, and each cleared stage grants one ability
        // selection.
        while (olympianFaithPoint >= processNodeData.duration.GetTotalFaith(olympionStageIndex) &&
            olympionStageIndex < processNodeData.duration.faithRequests.Count)
        {
            PlayerControl.I.remainAbilitySelectTimes++;
            PlayerControl.I.RefreshNewAbilityTip();
            // The tip shows a stage number counting from 1, taken before the index advances.
            UIManager.Instance.GetView<UI_LevelHud>().ShowTip(string.Format(Config_LocalizedText.I.olympionStageCompleteTip.Text.Text, (olympionStageIndex + 1)));
            LevelLinker.OnCompleteOlympionFaithStage?.Invoke();
            olympionStageIndex++;
            if (olympionStageIndex >= 1)
            {
                CompleteGuide(GuideType.AchieveBeliefStageOne);
            }
        }
        // Same pattern for the pagan stages. Several stages can complete in one call, and
        // GetTotalPaganFaith is evaluated before the index bound is checked.
        while (paganismFaithPoint >= processNodeData.duration.GetTotalPaganFaith(paganismStageIndex) &&
               paganismStageIndex < processNodeData.duration.PaganFaithStageCount)
        {
            // Pagan stages only raise the linker event. Nothing else here reacts to them.
            LevelLinker.OnCompletePaganismFaithStage?.Invoke();

            paganismStageIndex++;
        }

        // Victory is checked before defeat and returns early, so if both totals are reached in the
        // same update the player wins.
        if (olympianFaithPoint >= processNodeData.duration.TotalFaith)
        {
            //成功了, 游戏暂停, 奥林匹斯胜利页面出现.
            isVictory = true;
            GameOver();
            return;
        }

        if (paganismFaithPoint >= processNodeData.duration.TotalPaganFaith)
        {
            //失败了, 游戏暂停, 异教胜利页面出现.
            isFailed = true;
            GameOver();
        }
    }

    /// <summary>
    /// Fires OnGameOver, records victory data and achievements, computes the faith coin reward,
    /// releases society tasks, saves Samsara and then pauses the HUD and opens the end screen. Tech
    /// node selection is switched off for every society at the end.
    /// </summary>
    private void GameOver()
    {
        levelLinker.OnGameOver?.Invoke();
        if (isVictory)
        {
            // The WinGame guide only exists in the tutorial. Elsewhere CompleteGuide finds no
            // config and returns.
            CompleteGuide(GuideType.WinGame);
            // Samsara records the success and the pagan stage reached at the moment of victory.
            Samsara.I.isSuccessNode = true;
            Samsara.I.paganismStageIndex = paganismStageIndex;
            SteamManager.UnlockAchievement(processNodeData.achievenmentNodeKey);
            // One achievement for the process node and one for each god in play.
            foreach (var config in gods)
            {
                SteamManager.UnlockAchievement(config.godAchievenmentKey);
            }

            foreach (var artifact in PlayerControl.I.currentArtifacts)
            {
                Samsara.I.unlockArtifacts.Add(artifact.config);
            }
            // Checked after this run's artifacts are added, so the run that crosses the threshold
            // unlocks it.
            if (Samsara.I.unlockArtifacts.Count >= Config_Achievement.I.artifactUnlockCountRequest)
            {
                SteamManager.UnlockAchievement(Config_Achievement.I.artifactUnlockAchievementKey);
            }
        }

        // The reward is reset first, then rogue victory sets it and normal levels add one coin per
        // configured stage reached.
        Samsara.I.faithCoinAdditionReward = 0;
        if (processNodeData.isRogue)
        {
            // The rogue config is handed to Samsara whether the run was won or lost.
            Samsara.I.rogueConfig = processNodeData.RogueConfig;
            if (isVictory)
            {
                Samsara.I.faithCoinAdditionReward = processNodeData.RogueFaithCoinReward;

                // The challenge achievement needs an exact match of duration, pagan count and
                // invasion intensity.
                if (processNodeData.duration == Config_Achievement.I.rogueChallengeDuration &&
                    processNodeData.paganCount == Config_Achievement.I.rogueChallengePaganCount &&
                    processNodeData.invadeIntensity == Config_Achievement.I.rogueChallengeInvadeIntensity)
                {
                    SteamManager.UnlockAchievement(Config_Achievement.I.rogueChallengeAchievementKey);
                }
            }
        }

        if (processNodeData.IsNormalLevel)
        {
            // Example: getCoinFaithStages of 1, 3 and 5 with olympionStageIndex 3 gives 2 coins.
            foreach (var faithStage in Config_Samsara.I.getCoinFaithStages)
            {
                if (faithStage <= olympionStageIndex)
                {
                    Samsara.I.faithCoinAdditionReward++;
                }
            }
        }

        // Society tasks are released before Samsara is saved.
        taskControl.ReleaseSocietyTasks();
        // Samsara is saved before the end screen opens, so rewards are kept even if the game
        // closes on that screen.
        Samsara.I.Save();

        SoundManager.Instance.PauseMusic();
        // The HUD is paused under the key "LevelOver", and the end screen's OnClose resumes it
        // with the same key and restarts the music.
        UIManager.Instance.GetView<UI_LevelHud>().Pause("LevelOver");
        UIManager.Instance.StackView<UI_LevelOver>(new UIRequest_LevelOver()
        {
            OnClose = () =>
            {
                SoundManager.Instance.ResumeMusic();
                UIManager.Instance.GetView<UI_LevelHud>().Resume("LevelOver");
            }
        });
        foreach (var society in SocietyControl.I.societies)
        {
            society.isCanSelectTechNode = false;
        }
    }

    /// <summary>
    /// Every completed building of the given config in the main world holds a gathering.
    /// </summary>
    public void HoldGathering(Config_Building _buildingConfig)
    {
        var list = unitControl.GetAllBuildings(new (){ Config_Level.I.mainWorld },
            a => a.config == _buildingConfig && a.IsBuildCompleteOrUpgradeFromBase);
        list.ForEach(a => { a.HoldGathering(); });
    }

    /// <summary>
    /// Makes eligible humans in range pray toward the spot as a god inspiration, then plays the
    /// miracle effect. Humans with a pagan faith, a running stopBeGodInspireCounter, or a place in
    /// _excludeUnits are left out. The effect plays even when no human qualified.
    /// </summary>
    public void TriggerMiracle(Vector2Int _pos, float _range, List<UnitBase> _excludeUnits,
        LocalizeText _logName)
    {
        foreach (var human in Map.I.GetStraightRangeHumans(Config_Level.I.mainWorld, _pos, _range))
        {
            if (!human.unitLinker.attributeHandler.currentFaith.IsPaganism && human.unitLinker.stopBeGodInspireCounter <= 0)
            {
                if (_excludeUnits == null || !_excludeUnits.Contains(human))
                {
                    // The prayer uses the first Olympian faith in the config table, after a 0.2
                    // delay, and faces the miracle position.
                    human.unitLinker.ExecutePersonalBehavior(new PersonalBehaviorData
                    {
                        behavior = Config_Level.I.prayBehavior,
                        faith = ConfigTables.I.faiths.Find(a => a.IsOlympion),
                        isInspire = true,
                        facePos = _pos,
                        delay = 0.2f,
                        logName = _logName
                    });
                    human.unitLinker.Invoke(UnitEventType.GodInspire);
                    // Called once per affected human. CompleteGuide ignores every call after the
                    // first.
                    CompleteGuide(GuideType.GodInspire);
                }
            }
        }

        // The effect is placed on the ground plane at the miracle cell and scaled to the range.
        ObjectPoolManager.Instance.Get<ManualFX>(Art_Level.I.miraclePfx).OnEnable(a =>
        {
            a.transform.position = new Vector3(_pos.x, 0, _pos.y);
            a.SetSize(_range);
        }).StartUpImmediately();
    }

    /// <summary>
    /// Nothing happens when no prefab is given. The pooled animation is placed at the given world
    /// position.
    /// </summary>
    public void SpawnAnim(GameObject _animPrefab, Vector3 _pos)
    {
        if (_animPrefab != null)
        {
            ObjectPoolManager.Instance.Get<Anim>(_animPrefab).OnEnable(a =>
            {
                a.transform.position = _pos;
            });
        }
    }

    /// <summary>
    /// The prefab needs an icon renderer at child(0).child(0) and a text one level below it. The
    /// offset is drawn from levelRandom, so each call takes a draw from the generation random.
    /// </summary>
    public void SpawnGetResourceAnim(Vector3 _pos, SerializableKeyValue<Config_Resource, int> _resource)
    {
        ObjectPoolManager.Instance.Get<Anim>(Art_Level.I.getResourceAnimPrefab).OnEnable(a =>
        {
            a.transform.position = _pos + I.levelRandom.NextOffset(0.5f);
            a.transform.GetChild(0).GetChild(0).GetComponent<MaterialHelper>().SmartSetSprite(_resource.key.icon);
            a.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshPro>().text = _resource.value.ToString();
        });
    }

    /// <summary>
    /// Same layout and offset as the gain animation, with the amount shown with a leading minus
    /// sign.
    /// </summary>
    public void SpawnLostResourceAnim(Vector3 _pos, SerializableKeyValue<Config_Resource, int> _resource)
    {
        ObjectPoolManager.Instance.Get<Anim>(Art_Level.I.lostResourceAnimPrefab).OnEnable(a =>
        {
            a.transform.position = _pos + I.levelRandom.NextOffset(0.5f);
            a.transform.GetChild(0).GetChild(0).GetComponent<MaterialHelper>().SmartSetSprite(_resource.key.icon);
            a.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshPro>().text = "-" + _resource.value.ToString();
        });
    }

    /// <summary>
    /// Example with hourToDay 24: 50 gives day 2, hour 2 in the day-and-hour format, and 48 gives
    /// the day-only format with day 2.
    /// </summary>
    public string HourToTimeString(int _hour)
    {
        int day = _hour / Config_Level.I.hourToDay;
        int hour = _hour % Config_Level.I.hourToDay;
        if (hour == 0)
        {
            return string.Format(Config_LocalizedText.I.uiDay.Text.Text, day);
        }

        return string.Format(Config_LocalizedText.I.uiDayHour.Text.Text, day, hour);
    }

    /// <summary>
    /// Under one day, the hour count is set into the hour text's sub text under the key "0".
    /// Example with hourToDay 24: 30 gives the remaining-time format with 1 day and 6 hours.
    /// </summary>
    public string HourToCountDownString(int _hour)
    {
        int day = _hour / Config_Level.I.hourToDay;
        int hour = _hour % Config_Level.I.hourToDay;
        if (day == 0)
        {
            var s = Config_LocalizedText.I.uiHour.Text;
            s.AddSubText("0", hour.ToString());
            return s.Text;
        }

        return string.Format(Config_LocalizedText.I.uiRemainDayHour.Text.Text, day, hour);
    }

    /// <summary>
    /// Recomputes both sides' cached modifiers, then redraws the HUD panel that lists their
    /// sources.
    /// </summary>
    public void RefreshFaithPointModifiers()
    {
        olympionGetFaithPointModifier = CalculateFaithPointModifier(false);
        paganGetFaithPointModifier = CalculateFaithPointModifier(true);
        UIManager.Instance.GetView<UI_LevelHud>().RefreshFaithModifty(true);
    }

    /// <summary>
    /// Modifiers flagged as extra faith (value4) and failed buildings are listed as sources but not
    /// applied. Only buildings of the matching side count.
    /// </summary>
    private (ValueModifier value, List<SerializableData<ValueModifier, LocalizeText, bool>> sources) CalculateFaithPointModifier(bool _isPaganism)
    {
        var modifier = new ValueModifier();
        var sources = new List<SerializableData<ValueModifier, LocalizeText, bool>>();
        if (_isPaganism)
        {
            // Pagan abilities feed only the pagan result, and Olympian abilities only the Olympian
            // one.
            foreach (var data in AbilityControl.AbilityLinker.paganGetFaithPoint)
            {
                // 额外信仰点不需要信仰加成
                if (data.value4 == false)
                    modifier += data.value2;
                sources.Add(new SerializableData<ValueModifier, LocalizeText, bool>(data.value2, data.value3, data.value4));
            }
        }
        else
        {
            foreach (var data in AbilityControl.AbilityLinker.olympionGetFaithPoint)
            {
                // 额外信仰点不需要信仰加成
                if (data.value4 == false)
                    modifier += data.value2;
                sources.Add(new SerializableData<ValueModifier, LocalizeText, bool>(data.value2, data.value3, data.value4));
            }
        }

        // Only living societies count. Their society-wide getFaithPoint entries are added to both
        // sides' results, while buildings are filtered by faith below.
        foreach (var society in SocietyControl.GetSocieties(a => a.isAlive))
        {
            foreach (var data in society.societyLinker.getFaithPoint)
            {
                // 额外信仰点不需要信仰加成
                if (data.value4 == false)
                    modifier += data.value2;
                sources.Add(new SerializableData<ValueModifier, LocalizeText, bool>(data.value2, data.value3, data.value4));
            }

            foreach (var building in society.societyLinker.getFaithPointBuildings)
            {
                // Buildings with no faith are neither applied nor listed.
                if (building.attributeHandler.IsEmptyFaith == false && building.attributeHandler.currentFaith.IsPaganism == _isPaganism)
                {
                    if (!building.isFailureActive)
                        modifier += building.config.getFaithPointModifier;
                    sources.Add(new SerializableData<ValueModifier, LocalizeText, bool>(building.config.getFaithPointModifier, building.GetDisplayNameWithSociety(society), building.isFailureActive));
                }
            }
        }
        return (modifier, sources);
    }

    /// <summary>
    /// Returns the cached value without recomputing it.
    /// </summary>
    public (ValueModifier value, List<SerializableData<ValueModifier, LocalizeText, bool>> sources) GetFaithPointModifier(bool _isPaganism)
    {
        if (_isPaganism) return paganGetFaithPointModifier;
        return olympionGetFaithPointModifier;
    }

    /// <summary>
    /// Gains for a given faith. The cached side modifier, combined with the unit's own modifier
    /// when a unit is given, is applied first. The result goes to the per-faith total and the side
    /// total, and is reported to the unit. When the position is on screen, flying points and a
    /// sound are spawned.
    /// </summary>
    public void ModifyFaithPoint(Config_Faith _faith, int _faithPoint, Vector3? _effectPos = null, UnitBase _unit = null, LocalizeText logName = null)
    {
        // No faith is gained after the game ends, so totals freeze at the final values.
        if (IsGameOver) return;
        // Null or empty faiths are ignored, so neither total changes.
        if (_faith == null || _faith.isEmpty) return;
        {
            var modifier = GetFaithPointModifier(_faith.isPaganism).value;
            if (_unit is not null)
            {
                modifier += _unit.unitLinker.getFaithPoint;
            }
            // The global side modifier plus the unit's own modifier is applied before recording,
            // so faithPoints stores the modified amount.
            _faithPoint = modifier.Modify(_faithPoint);
        }
        // The per-faith entry is adjusted by the modified amount.
        faithPoints.Modify(_faith, _faithPoint);
        // The side total is raised through the raw overload, so the modifier is not applied twice.
        ModifyFaithPoint(_faith.isPaganism, _faithPoint, logName);
        if (_unit is not null)
            _unit.unitLinker.Invoke(UnitEventType.GetFaithPoint, _faithPoint);
        if (_effectPos.HasValue && PlayerControl.I.IsInCamera(_effectPos.Value))
        {
            // The gain is split into random chunks of at most faithPointViewMaxCount, with one
            // flying point per chunk. This only happens on screen. The range upper bound may be
            // exclusive, which matters when _faithPoint is 1. A negative gain spawns nothing.
            while (_faithPoint > 0)
            {
                // Uses rogueRandom, so visual randomness does not consume levelRandom draws.
                int randomFaith = rogueRandom.Range(1, Mathf.Min(Config_Level.I.faithPointViewMaxCount, _faithPoint));
                // Example: with a view cap of 5 and a gain of 12, chunks such as 4, 5 and 3 spawn
                // three flying points.
                ObjectPoolManager.Instance.Get<FaithPoint>(Art_Level.I.faithPointPrefab).OnEnable(a =>
                {
                    a.FlyFrom(_faith, randomFaith, _effectPos.Value);
                });
                _faithPoint -= randomFaith;
            }

            // The sound is placed on the ground plane at the effect position, once per call.
            if (Art_Level.I.energyBallSound != null)
            {
                SoundManager.Instance.PlaySoundEffect(Art_Level.I.energyBallSound).OnEnable(a =>
                {
                    a.transform.position = new Vector3(_effectPos.Value.x, 0, _effectPos.Value.y);
                });
            }
        }
    }

    /// <summary>
    /// Adds raw points with no modifier. Stage and victory checks wait until the next
    /// UpdateFaithPoint in LogicUpdate.
    /// </summary>
    public void ModifyFaithPoint(bool _isPaganism, int _faithPoint, LocalizeText _displayName = null)
    {
        // Points added after the end are dropped.
        if (IsGameOver) return;
        if (_isPaganism)
        {
            paganismFaithPoint += _faithPoint;
        }
        else
        {
            olympianFaithPoint += _faithPoint;
        }
    }

    public void BeliefMapUpdate()
    {
    }

    /// <summary>
    /// Example: A 3, B 1 and Max 5 give a total of 4, alpha 0.6 * 0.8 = 0.48, and a color 75
    /// percent of the way from colorB to colorA.
    /// </summary>
    private Color MixColorsByValues(int A, int B, Color colorA, Color colorB, int Max = 5)
    {
        float totalWeight = A + B;
        // Alpha grows with total weight up to 0.6 at Max. A weight of 0 gives a fully transparent
        // color.
        float alpha = 0.6f * Mathf.Clamp01(totalWeight / Max);
        if (totalWeight < Mathf.Epsilon)
            return new Color(0f, 0f, 0f, 0f);

        float weight = A / totalWeight;

        float r = Mathf.Lerp(colorB.r, colorA.r, weight);
        float g = Mathf.Lerp(colorB.g, colorA.g, weight);
        float b = Mathf.Lerp(colorB.b, colorA.b, weight);
        return new Color(r, g, b, alpha);
    }

    /// <summary>
    /// Example: units at cross distance 1 and 2 weigh 1 and 0.25, so the nearer one is chosen 80
    /// percent of the time.
    /// </summary>
    public T RandomSelect<T>(Vector2Int _pos, IEnumerable<T> _units) where T : UnitBase
    {
        // Weight is the inverse square of cross distance. A unit at distance 0 gets infinite
        // weight.
        return _units.Choose(a => Mathf.Pow(1f / (a.CenterPos - _pos).CrossDistance(), 2), levelRandom);
    }

    /// <summary>
    /// Example: a unit at distance 2 with one attacker is weighed as distance 6, giving 1/36, while
    /// an untargeted unit at 3 gives 1/9.
    /// </summary>
    public T RandomSelectWithAttackSourceCount<T>(Vector2Int _pos, IEnumerable<T> _units) where T : UnitBase
    {
        // Each attacker already on a unit adds 4 to its distance, spreading attacks across
        // targets.
        return _units.Choose(a => Mathf.Pow(1f / ((a.CenterPos - _pos).CrossDistance() + a.unitLinker.attackSources.Count * 4), 2), levelRandom);
    }
    /// <summary>
    /// Three tries. First, other settled societies' guard grids are avoided. Second, only their
    /// occupied grids are avoided. Last, any ground grid is picked at random.
    /// </summary>
    public MapGrid GetMostLivableGrid(List<MultiLandPath.LandGroup> _lands, Society _selfSociety, Vector2Int? _pos = null)
    {
        // Settled societies other than _selfSociety. With no own society, every settled society is
        // included.
        var socities = SocietyControl.GetSocieties(a => a.isSettleDown && _selfSociety != a).ToList();
        var excluded = new HashSet<MapGrid>();
        foreach (var society in socities)
        {
            foreach (var guardGrid in society.guardGrids)
            {
                excluded.Add(guardGrid);
            }
        }
        // First try, avoiding other societies' guard grids.
        var result = GetGrid();
        if (result is not null) return result;
        excluded.Clear();
        foreach (var society in socities)
        {
            foreach (var occupyGrid in society.occupyGrids)
            {
                excluded.Add(occupyGrid);
            }
        }
        result = GetGrid();
        if (result is not null) return result;

        // Last resort: any grid whose central land group is ground, ignoring humans and societies.
        return Map.I.gridList.Where(a => a.CenterLandGroup.layer == TilemapLayer.Ground).Random(levelRandom);

        // Gathers, for each ground land group with more than 30 grids, the grids free of other
        // societies' humans nearby. Land groups with no such grid are dropped. The rest are ranked
        // by size against population, and one free grid is chosen weighted by nutrition.
        MapGrid GetGrid()
        {
            bool IsBelongGrid(MapGrid _grid)
            {
                // A grid is livable only if it and its 8 neighbors contain no human of another
                // society.
                if (excluded.Contains(_grid)) return false;
                var score = 0;
                foreach (var offset in MostLivableNeighborOffsetsIncludingSelf)
                {
                    var mapGrid = Map.I.GetMapGridWithGridPos(_grid.gridPos + offset);
                    if (mapGrid != null)
                    {
                        foreach (var human in mapGrid.mainGridData.humans)
                        {
                            if (human.Society != null && human.Society != _selfSociety)
                            {
                                score++;
                            }
                        }
                    }
                }

                return score <= 0;
            }

            var chooses = new List<(List<MapGrid> grids, int score)>();
            for (var index = 0; index < _lands.Count; index++)
            {
                var landGroup = _lands[index];
                // 大陆大小要超过30才会考虑.
                if (landGroup.layer == TilemapLayer.Ground && landGroup.grids.Count > 30)
                {
                    // Map positions are turned into grids, and only grids whose central land group
                    // is this one are kept, so a grid touching two lands belongs to one of them
                    // only.
                    var grids = (from a in landGroup.grids
                                 select Map.I.GetMapGridWithPosWithoutCheck(a.Key)
                                     into t
                                 where t.CenterLandGroup == landGroup
                                 select t).ToList();

                    // Each society counts once even if it covers many grids. Example: one society
                    // of 40 on five grids and another of 10 on one grid give 50.
                    static int totalLandHumanCount(List<MapGrid> _grids)
                    {
                        var mainSociety = new HashSet<Society>();
                        int count = 0;
                        for (int i = 0; i < _grids.Count; i++)
                        {
                            var society = _grids[i].society;
                            if (society != null && mainSociety.Add(society))
                            {
                                count += society.humans.Count;
                            }
                        }

                        return count;
                    }
                    var grids1 = new List<MapGrid>();
                    for (int i = 0; i < grids.Count; i++)
                    {
                        var mapGrid = grids[i];
                        if (IsBelongGrid(mapGrid))
                        {
                            grids1.Add(mapGrid);
                        }
                    }

                    if (grids1.Count > 0)
                    {
                        // The score counts people on the whole land, not only on its free grids.
                        chooses.Add((grids1, totalLandHumanCount(grids)));
                    }
                }
            }

            if (chooses.Count == 0)
            {
                return null;
            }

            // Prefers large lands with few people. Example: 200 free grids and 100 people scores
            // 1.0, while 150 grids and 0 people scores 1.5.
            var chooseResult = chooses.MaxOf(a => a.grids.Count / (a.score + 100f));
            // Each free grid on the winning land is weighted by its nutrition. Example with a
            // position: a grid at distance 3 has its nutrition divided by 10.
            return chooseResult.Item1.Item1.Choose(a =>
            {
                float nutrition = a.mainGridData.Nutrition;
                if (_pos is { } pos)
                {
                    var dis = Mathf.Pow(Vector2Int.Distance(a.gridPos, pos), 2);
                    // With a position given, nutrition is divided by squared distance plus 1,
                    // favoring nearby grids.
                    nutrition /= dis + 1;
                }
                return nutrition;
            }, levelRandom);
        }
    }

    /// <summary>
    /// Activates every configured god ability whose lastLevelAbility is not set.
    /// </summary>
    private void AddAbilites()
    {
        ConfigTables.I.godAbilities.ForEach(a =>
        {
            if (a.lastLevelAbility == null)
            {
                PlayerControl.I.ActiveGodAbility(a);
            }
        });
    }

    /// <summary>
    /// Activates each ability in the given list, in list order.
    /// </summary>
    private void AddAbilites(List<Config_GodAbility> _abilities)
    {
        _abilities.ForEach(a =>
        {
            PlayerControl.I.ActiveGodAbility(a);
        });
    }

    /// <summary>
    /// Removes the level HUD from the view stack.
    /// </summary>
    public void OnExit()
    {
        UIManager.Instance.UnstackView<UI_LevelHud>();
    }

    /// <summary>
    /// Small summary saved next to the level as "Thumb", so a save list can show the node, the day
    /// and the size without loading the level. saveDate is in Unix seconds, and saveDataSize is the
    /// size of the save directory.
    /// </summary>
    [ProtoContract]
    public class ThumbData
    {
        [ProtoMember(1)]
        public string levelSaveDataVersion;
        [ProtoMember(2)]
        public long saveDate;
        [ProtoMember(3)]
        public ProcessNodeData.Data processNodeData;
        [ProtoMember(4)]
        public int dayTime;
        [ProtoMember(5)]
        public long saveDataSize;
    }

    [ProtoContract]
    public class Data
    {
        /// <summary>
        /// Map, units and societies are not in this class. Their own Serialize calls write them
        /// into the same Level directory.
        /// </summary>
        [ProtoMember(1)]
        public ProcessNodeData.Data processNodeData;
        [ProtoMember(2)]
        public List<string> supplies = new List<string>();
        [ProtoMember(3)]
        public SupplyControl.Data supplyControl;
        [ProtoMember(4)]
        public List<string> gods = new List<string>();

        [ProtoMember(5)]
        public float logicTimer;
        [ProtoMember(6)]
        public int logicTime;
        [ProtoMember(7)]
        public float hourTime;
        [ProtoMember(8)]
        public int dayTime;
        [ProtoMember(9)]
        public float hourInDay;
        [ProtoMember(11)]
        public float levelPlayTime;
        [ProtoMember(12)]
        public int levelSeed;
        [ProtoMember(13)]
        public AbilityControl.Data abilityControl;
        [ProtoMember(14)]
        public TaskControl.Data taskControl;
        [ProtoMember(15)]
        public PlayerControl.Data playerControl;
        [ProtoMember(16)]
        public NaturalDisasterControl.Data naturalDisasterControl;
        [ProtoMember(17)]
        public PaganInvadeControl.Data paganInvadeControl;
        [ProtoMember(18)]
        public CollectivePrayControl.Data collectivePrayControl;
        [ProtoMember(19)]
        public InvokeActionControl.Data invokeActionControl;
        [ProtoMember(20)]
        public TrafficDispatchSystem.Data trafficDispatchSystem;
        /// <summary>
        /// Protobuf member numbers identify the fields in saved files. Keep existing numbers; 10 is
        /// unused.
        /// </summary>
        [ProtoMember(21)] public List<SerializableKeyValue<string, int>> faithPoints = new List<SerializableKeyValue<string, int>>();
        [ProtoMember(22)]
        public int olympianFaithPoint;
        [ProtoMember(23)]
        public int paganismFaithPoint;
        [ProtoMember(24)]
        public int olympionStageIndex;
        [ProtoMember(25)]
        public int paganismStageIndex;
        [ProtoMember(26)]
        public bool isVictory;
        [ProtoMember(27)]
        public bool isFailed;
        /// <summary>
        /// Society id, with 0 meaning no tech tree society.
        /// </summary>
        [ProtoMember(28)]
        public int techTreeSociety;
        [ProtoMember(29)] public List<GuideType> recordGuides = new List<GuideType>();
        [ProtoMember(30)] public List<SerializableKeyValue<string, bool>> guideList = new List<SerializableKeyValue<string, bool>>();
        /// <summary>
        /// Keys are stored as IReadable.Data and rebuilt with IReadable.Deserialize on load.
        /// </summary>
        [ProtoMember(31)] public List<SerializableKeyValue<IReadable.Data, string>> customNameDict = new List<SerializableKeyValue<IReadable.Data, string>>();
    }

    /// <summary>
    /// Writes the level into a "Level" path under the given directory while yielding progress: the
    /// map from 0.01 to 0.1, units from 0.1 to 0.98, then the controllers, faith and guides, and
    /// the main data file last. The thumbnail follows.
    /// </summary>
    public IEnumerable<Progress> Save(string _parentDirName)
    {
        yield return new Progress(0.01f, Config_LocalizedText.I.load_SerializationMap.Text.Text);
        string dirName = Path.Combine(_parentDirName, "Level");
        var data = new Data();
        // Configs are stored by their serialized names, not as full objects.
        data.processNodeData = processNodeData.Serialize();
        data.supplies = supplies.Select(a => a.Serialize()).ToList();
        data.supplyControl = supplyControl.Serialize();
        data.gods = gods.Select(a => a.Serialize()).ToList();
        data.logicTimer = logicTimer;
        data.logicTime = logicTime;
        data.hourTime = hourTime;
        data.dayTime = dayTime;
        data.hourInDay = hourInDay;
        data.levelPlayTime = levelPlayTime;
        foreach (var progress in map.Serialize(dirName))
        {
            yield return progress.MapTo(0.01f, 0.1f);
        }
        yield return new Progress(0.1f, Config_LocalizedText.I.load_SerializationMap.Text.Text);
        foreach (var progress in unitControl.Serialize(dirName))
        {
            yield return progress.MapTo(0.1f, 0.98f);
        }
        yield return new Progress(0.98f, Config_LocalizedText.I.load_SerializationUnit.Text.Text);

        // Map and units are written before the controls and faith, within the same Level file
        // directory.
        data.levelSeed = levelSeed;
        // Societies write their own file here without reporting progress.
        societyControl.Serialize(dirName);
        data.abilityControl = abilityControl.Serialize();
        data.taskControl = taskControl.Serialize();
        data.playerControl = playerControl.Serialize();
        data.naturalDisasterControl = naturalDisasterControl.Serialize();
        data.paganInvadeControl = paganInvadeControl.Serialize();
        data.collectivePrayControl = collectivePrayControl.Serialize();
        data.invokeActionControl = invokeActionControl.Serialize();
        data.trafficDispatchSystem = trafficDispatchSystem.Serialize();
        data.guideList = guideList.Select(a => new SerializableKeyValue<string, bool>(a.Key.Serialize(), a.Value)).ToList();
        // Names of objects that are no longer valid are skipped.
        data.customNameDict = customNameDict.Where(a => a.Key.IsValid()).Select(a => new SerializableKeyValue<IReadable.Data, string>(IReadable.Serialize(a.Key), a.Value)).ToList();
        yield return new Progress(0.99f, Config_LocalizedText.I.load_SerializationOther.Text.Text);
        data.faithPoints = faithPoints.Select(a => new SerializableKeyValue<string, int>(a.Key.Serialize(), a.Value)).ToList();
        data.olympianFaithPoint = olympianFaithPoint;
        data.paganismFaithPoint = paganismFaithPoint;
        data.olympionStageIndex = olympionStageIndex;
        data.paganismStageIndex = paganismStageIndex;
        data.isVictory = isVictory;
        data.isFailed = isFailed;
        // No tech tree society is stored as id 0.
        data.techTreeSociety = techTreeSociety?.id??0;
        data.recordGuides = recordGuides.ToList();
        // The main data file is written after the map, units and societies.
        ProtoBufTool.SaveFile(dirName, data);
        yield return new Progress(1f, Config_LocalizedText.I.load_LevelSaveDone.Text.Text);
        // The thumbnail is written after the level data, so its recorded size includes the level
        // files.
        SaveThumbSaveData(_parentDirName);
    }

    /// <summary>
    /// Restores a saved level in stages: basic data, then ids for every part, then full
    /// deserialization of the map, societies, units and controllers, then faith, guides and names.
    /// Progress mirrors Save, and the shared completion step runs last.
    /// </summary>
    public IEnumerable<Progress> Load(string _parentDirName)
    {
        string dirName = Path.Combine(_parentDirName, "Level");
        // The whole data file is read before anything is rebuilt.
        var data = ProtoBufTool.LoadFile<Data>(dirName);
        // Create runs after processNodeData is restored, replacing all controls and random
        // generators. Saved data fills them in afterwards.
        supplyControl = new SupplyControl();

        processNodeData = new ProcessNodeData();
        processNodeData.Deserialize(data.processNodeData);
        // Create makes fresh controllers and unseeded randoms, and everything below fills those
        // new controllers from the save.
        Create();
        UIManager.Instance.StackView<UI_LevelHud>(new UIRequest_LevelHud());
        // Tells the god ability view to refresh its script line once the load finishes.
        UIManager.Instance.GetView<UI_GodAbility>().isRefreshGodScriptLine = true;
        yield return new Progress(0.08f, Config_LocalizedText.I.load_ReadJson.Text.Text);
        supplies = data.supplies.Select(a => a.Deserialize<Config_Supply>()).ToList();
        supplyControl.Deserialize(data.supplyControl);
        gods = data.gods.Select(a => a.Deserialize<Config_God>()).ToList();
        yield return new Progress(0.1f, Config_LocalizedText.I.load_DeserializedGod.Text.Text);
        logicTimer = data.logicTimer;
        logicTime = data.logicTime;
        hourTime = data.hourTime;
        dayTime = data.dayTime;
        hourInDay = data.hourInDay;
        levelPlayTime = data.levelPlayTime;
        // Only the number is restored. The random generators stay the unseeded ones from Create.
        levelSeed = data.levelSeed;
        // Ids are restored for every part before any full deserialize, so cross references between
        // map, units and societies resolve.
        foreach (var progress in map.DeserializeId(dirName))
        {
            yield return progress.MapTo(0.1f, 0.25f);
        }
        yield return new Progress(0.25f, Config_LocalizedText.I.load_DeserializedMapID.Text.Text);
        foreach (var progress in unitControl.DeserializeId(dirName))
        {
            yield return progress.MapTo(0.25f, 0.3f);
        }
        yield return new Progress(0.3f, Config_LocalizedText.I.load_DeserializedUnitID.Text.Text);
        // The control ids are restored from the same data object that later feeds their full
        // deserialize.
        societyControl.DeserializeId(dirName);
        collectivePrayControl.DeserializeId(data.collectivePrayControl);
        abilityControl.DeserializeId(data.abilityControl);
        naturalDisasterControl.DeserializeId(data.naturalDisasterControl);
        paganInvadeControl.DeserializeId(data.paganInvadeControl);
        trafficDispatchSystem.DeserializeId(data.trafficDispatchSystem);
        // The map is fully restored only after every id exists.
        map.Deserialize(dirName);
        yield return new Progress(0.4f, Config_LocalizedText.I.load_DeserializedMap.Text.Text);
        // Societies are restored before units.
        societyControl.Deserialize(dirName);
        yield return new Progress(0.41f, Config_LocalizedText.I.load_DeserializedMap.Text.Text);
        foreach (var progress in unitControl.Deserialize(dirName))
        {
            yield return progress.MapTo(0.41f, 0.97f);
        }
        yield return new Progress(0.97f, Config_LocalizedText.I.load_DeserializedUnit.Text.Text);
        abilityControl.Deserialize(data.abilityControl);
        taskControl.Deserialize(data.taskControl);
        playerControl.Deserialize(data.playerControl);
        naturalDisasterControl.Deserialize(data.naturalDisasterControl);
        paganInvadeControl.Deserialize(data.paganInvadeControl);
        collectivePrayControl.Deserialize(data.collectivePrayControl);
        invokeActionControl.Deserialize(data.invokeActionControl);
        trafficDispatchSystem.Deserialize(data.trafficDispatchSystem);
        // Runs after units and controls, because societies are linked back to objects restored
        // above.
        societyControl.AfterDeserilize();
        // ToDictionary throws on duplicate keys, so each faith and guide must appear only once in
        // the save.
        faithPoints = data.faithPoints.ToDictionary(a => a.key.Deserialize<Config_Faith>(), a => a.value);
        olympianFaithPoint = data.olympianFaithPoint;
        paganismFaithPoint = data.paganismFaithPoint;
        olympionStageIndex = data.olympionStageIndex;
        paganismStageIndex = data.paganismStageIndex;
        isVictory = data.isVictory;
        isFailed = data.isFailed;
        techTreeSociety = SocietyControl.IdToSociety(data.techTreeSociety);
        // The saved list becomes the shown-guide set again. Duplicates collapse.
        recordGuides = data.recordGuides.ToHashSet();
        // guideList comes from the save, and InitGuide is not called on load.
        guideList = data.guideList.ToDictionary(a => a.key.Deserialize<Config_Guide>(), a => a.value);
        unitControl.RefreshUnitViewType();
        // ToDictionary throws if two saved keys deserialize to the same object.
        customNameDict = data.customNameDict.ToDictionary(a => IReadable.Deserialize(a.key), a => a.value);
        yield return new Progress(1f, Config_LocalizedText.I.load_LoadSaveDone.Text.Text);
        // Same completion step as generation, without starting guides or abilities again.
        OnLevelLoadCompleted();
    }

    /// <summary>
    /// The size is measured after the level files are written but before the thumbnail file itself.
    /// A size at or above the configured amount unlocks an achievement.
    /// </summary>
    public void SaveThumbSaveData(string _parentDirName)
    {
        string thumbPath = Path.Combine(_parentDirName, "Thumb");
        var data = new ThumbData();
        data.levelSaveDataVersion = "v1.0";
        data.saveDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        data.processNodeData = processNodeData.Serialize();
        data.dayTime = dayTime;
        data.saveDataSize = FileIO.GetDirectorySize(_parentDirName);
        ProtoBufTool.SaveFile(thumbPath, data);
        if (data.saveDataSize >= Config_Achievement.I.saveDataSizeRequest)
        {
            SteamManager.UnlockAchievement(Config_Achievement.I.saveDataSizeAchievementKey);
        }
    }

    /// <summary>
    /// Reads only the thumbnail file, without touching level state.
    /// </summary>
    public static ThumbData LoadThumbSaveData(string _parentDirName)
    {
        string thumbPath = Path.Combine(_parentDirName, "Thumb");
        var data = ProtoBufTool.LoadFile<ThumbData>(thumbPath);
        return data;
    }

    /// <summary>
    /// 保存一个寻路请求的数据
    /// </summary>
    public void SaveGroundHardMap(Vector2Int _sPoint, Vector2Int _ePoint, bool _needNearest)
    {
        // 1. 填充数据
        FindPathData data = new FindPathData();
        data.sPoint = _sPoint;
        data.ePoint = _ePoint;
        data.needNearest = _needNearest;
        data.mapSize = Map.I.ground_Hard.MapSize;

        // 记录障碍物信息，方便排查为什么走不通
        data.blocks = new List<Vector2Int>();
        // Scans the whole map column by column, so the list grows with map area.
        for (int x = 0; x < data.mapSize.x; x++)
        {
            for (int y = 0; y < data.mapSize.y; y++)
            {
                if (Map.I.ground_Hard.CellCost[x, y] == -1) // -1 代表基础障碍/无法站立
                {
                    data.blocks.Add(new Vector2Int(x, y));
                }
            }
        }

        // 2. 序列化并写入文件
        string filePath = Application.dataPath + "/FindPathData.txt";

        // 使用 JsonUtility
        string json = JsonUtility.ToJson(data, true); // true 表示漂亮打印（换行缩进）
        // Writes into the project data folder, overwriting the file on every call.
        File.WriteAllText(filePath, json);

        Debug.Log($"FindPathData saved to: {filePath}");
    }

    /// <summary>
    /// Debug drawing in the Scene view, only in play mode and only for the switches that are on.
    /// The blocked-cell and portal views read the ground and water hard maps, and the land views
    /// read multiLandPath.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!Application.isPlaying) return;
        // 定义颜色
        if (isShowGroundHardMap || isShowWaterHardMap)
        {
            Gizmos.color = new Color(1, 1, 1, 0.5f);
            int w = Map.I.mapWidth;
            int h = Map.I.mapHeight;
            Vector3 origin = new Vector3(-0.5f, 0, -0.5f);
        }
        if (isShowGroundHardMap)
        {
            int w = Map.I.mapWidth;
            int h = Map.I.mapHeight;

            // 1. 绘制障碍物 (Cell == -1)
            Gizmos.color = Color.red;
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    if (Map.I.ground_Hard.CellCost[x, y] == -1)
                    {
                        // 绘制实心立方体
                        Gizmos.DrawCube(new Vector3(x, 0, y), Vector3.one);
                    }
                }
            }

            // 2. 绘制 Portals (HPA* 节点)
            Gizmos.color = Color.green;
            // Each ground portal is drawn as a cube, and each of its stored link paths is drawn
            // segment by segment.
            foreach (var kvp in Map.I.ground_Hard.Portals)
            {
                var data = kvp.Value;

                Gizmos.DrawCube(new Vector3(kvp.Key.x, 0, kvp.Key.y), Vector3.one);

                // 遍历所有连接的邻居
                foreach (var link in data.connectPortals)
                {
                    // 检查路径点是否足够构成线段
                    if (link.path.Count >= 2)
                    {
                        for (int i = 0; i < link.path.Count - 1; i++)
                        {
                            Vector2Int p1 = link.path[i];
                            Vector2Int p2 = link.path[i + 1];

                            // 绘制连接点之间的路线
                            Gizmos.DrawLine(
                                new Vector3(p1.x, 0, p1.y),
                                new Vector3(p2.x, 0, p2.y)
                            );
                        }
                    }
                }
            }
        }

        // 3. 绘制 Water Map Portals
        if (isShowWaterHardMap)
        {
            int w = Map.I.mapWidth;
            int h = Map.I.mapHeight;
            Gizmos.color = Color.green;
            // Water portals are drawn as cubes, without their links.
            foreach (var kvp in Map.I.water_Hard.Portals)
            {
                var data = kvp.Value;

                Gizmos.DrawCube(new Vector3(kvp.Key.x, 0, kvp.Key.y), Vector3.one);
            }
        }

        if (isShowLandGroup)
        {
            foreach (var landGroup in Map.I.multiLandPath.LandGroups)
            {
                // Each land group gets one random color, kept through isSetColor, from
                // UnityEngine.Random so the level generators are not drawn from. The outline and
                // portal views share the same color.
                if (!landGroup.isSetColor)
                {
                    landGroup.isSetColor = true;
                    landGroup.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                }
                Gizmos.color = landGroup.color;
                foreach (var grid in landGroup.grids)
                {
                    foreach (var point in grid.Value.points)
                    {
                        Gizmos.DrawSphere(new Vector3(point.x, 0, point.y), 0.5f);
                    }
                }
            }
        }

        if (IsShowLandOutlines)
        {
            foreach (var landGroup in Map.I.multiLandPath.LandGroups)
            {
                if (!landGroup.isSetColor)
                {
                    landGroup.isSetColor = true;
                    landGroup.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                }
                Gizmos.color = landGroup.color;
                foreach (var point in landGroup.outlines)
                {
                    Gizmos.DrawSphere(new Vector3(point.x, 0, point.y), 0.5f);
                }
            }
        }

        if (IsShowLandPortals)
        {
            foreach (var landGroup in Map.I.multiLandPath.LandGroups)
            {
                if (!landGroup.isSetColor)
                {
                    landGroup.isSetColor = true;
                    landGroup.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                }
                Gizmos.color = landGroup.color;
                foreach (var point in landGroup.portals.Keys)
                {
                    Gizmos.DrawSphere(new Vector3(point.x, 0, point.y), 0.5f);
                }
            }
        }

        if (IsShowLandPortalPaths)
        {
            foreach (var landGroup in Map.I.multiLandPath.LandGroups)
            {
                foreach (var portal in landGroup.portals.Values)
                {
                    foreach (var connect in portal.connects)
                    {
                        // Links that lead to a different land are blue, and the others are faint
                        // white.
                        Gizmos.color = connect.Value.isDiffLand ? Color.blue : new Color(1, 1, 1, 0.25f);
                        for (int i = 0; i < connect.Value.path.Count - 1; i++)
                        {
                            var point1 = connect.Value.path[i];
                            var point2 = connect.Value.path[i + 1];
                            Gizmos.DrawLine(new Vector3(point1.x, 0, point1.y), new Vector3(point2.x, 0, point2.y));
                        }
                    }
                }
            }
        }

        #region 测试
        // Start in green, end in blue, and the path as green lines.
        if (testFindPathResult != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(new Vector3(testFindPathResult.sPoint.x, 0, testFindPathResult.sPoint.y), 1f);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(new Vector3(testFindPathResult.ePoint.x, 0, testFindPathResult.ePoint.y), 1f);
            Gizmos.color = Color.green;
            for (var i = 0; i < testFindPathResult.path.Count - 1; i++)
            {
                var point1 = testFindPathResult.path[i];
                var point2 = testFindPathResult.path[i + 1];
                Gizmos.DrawLine(new Vector3(point1.x, 0, point1.y), new Vector3(point2.x, 0, point2.y));
            }
        }

        if (testABPathResult != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(new Vector3(testABPathResult.sPoint.x, 0, testABPathResult.sPoint.y), 1f);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(new Vector3(testABPathResult.ePoint.x, 0, testABPathResult.ePoint.y), 1f);
            Gizmos.color = Color.green;
            for (var i = 0; i < testABPathResult.path.Count - 1; i++)
            {
                var point1 = testABPathResult.path[i];
                var point2 = testABPathResult.path[i + 1];
                Gizmos.DrawLine(new Vector3(point1.x, 0, point1.y), new Vector3(point2.x, 0, point2.y));
            }
        }
        #endregion
    }

    #region 测试
    /// <summary>
    /// Editor and debug fields and helpers. The properties return null outside play mode.
    /// </summary>
    public int landOutlinesIndex = 0;
    public float lastChangelandOutlinesIndexTime = 0;
    public Vector2Int showPortalPathPointStart;
    public Vector2Int showPortalPathPointEnd;

    public LandPathResult testFindPathResult;
    public ABPathResult testABPathResult;

    /// <summary>
    /// Stores a land path result for the gizmo view and logs each door's point and its target land
    /// point.
    /// </summary>
    private void TestFindLandPath(Vector2Int _s, Vector2Int _e)
    {
        testFindPathResult = Map.I.multiLandPath.FindPath(_s, _e, Map.I.GetNearestHuman(_s, 100, _ => true));
        foreach (var door in testFindPathResult.doors)
        {
            Debug.Log(door.point + " " + door.toLandPoint);
        }
    }

    /// <summary>
    /// Stores a ground hard-map path result for the gizmo view, using the given agent size and
    /// nearest flag.
    /// </summary>
    private void TestFindPath(Vector2Int _s, Vector2Int _e, Vector2Int _size, bool _isNearest)
    {
        testABPathResult = Map.I.ground_Hard.FindPath(0, _s, _e, _size, _isNearest);
    }

    /// <summary>
    /// Living beasts in the main world, counted per config.
    /// </summary>
    private List<(Config_Beast _beast, int count)> KeyValues
    {
        get
        {
            if (Application.isPlaying)
            {
                return UnitControl.I.worldBeasts[Config_Level.I.mainWorld].GroupBy(a => a.config).Select(a => (a.Key, a.Count())).ToList();
            }
            return null;
        }
    }

    /// <summary>
    /// Beasts in the dead world, grouped by config and then by the damage source that killed them.
    /// </summary>
    private Dictionary<Config_Beast, Dictionary<DamageSourceType, int>> DeadBeastDict
    {
        get
        {
            if (Application.isPlaying)
            {
                return UnitControl.I.worldBeasts[Config_Level.I.deadWorld].GroupBy(a => a.config).ToDictionary(a => a.Key, a => a.GroupBy(b => b.unitHandler.damageSourceType).ToDictionary(c => c.Key, d => d.Count()));
            }
            return null;
        }
    }

    /// <summary>
    /// Dead humans grouped by the occupation of their last career, or the default occupation when
    /// they had none, then by damage source.
    /// </summary>
    private Dictionary<Config_Occupation, Dictionary<DamageSourceType, int>> DeadHumanDict
    {
        get
        {
            if (Application.isPlaying)
            {
                return UnitControl.I.worldHumans[Config_Level.I.deadWorld].GroupBy(a => a.unitLinker.occupationHandler.occupationCareers.LastOrDefault()?.occupation ?? Config_Level.I.defaultOccupation).ToDictionary(a => a.Key, a => a.GroupBy(b => b.unitHandler.damageSourceType).ToDictionary(c => c.Key, d => d.Count()));
            }
            return null;
        }
    }

    /// <summary>
    /// Counts every entry of beastDict per config, in any world.
    /// </summary>
    private Dictionary<Config_Beast, int> TotalBeastDict
    {
        get
        {
            if (Application.isPlaying)
            {
                return UnitControl.I.beastDict.GroupBy(a => a.Value.config).ToDictionary(a => a.Key, a => a.Count());
            }
            return null;
        }
    }
    #endregion
}
