using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from a fresh engine, with saves in a temp folder.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        PlayerLoop.Reset();
        Game.forceQuit = false;          // the game's own static, set where the Steam check quits
        Application.persistentDataPath = saveDir;
    }

    protected static void Frames(int _count) => PlayerLoop.RunFrames(_count);

    // The game logs what its balanced coroutines catch; tests read it here.
    protected readonly StringWriter m_log = new StringWriter();

    /// <summary>Boots to the main menu and creates the world map as its Start button does.</summary>
    void BootToWorldMap()
    {
        Console.SetError(m_log);
        Program.SetUpScenes();
        UnityEngine.SceneManagement.SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Game.I.samsaraObj = Object.Instantiate(Game.I.samsaraPrefab);
        Samsara.I.Create();
    }

    static void WaitGenerated()
    {
        for (int i = 0; i < 10000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating); i++) Frames(1);
    }

    /// <summary>Boots to the main menu and starts the tutorial node as the world map's start button does
    /// (Samsara.ProcessNode → Game.LoadLevel), until the level is generated.</summary>
    protected void StartTutorialLevel()
    {
        BootToWorldMap();
        var node = System.Linq.Enumerable.First(ConfigTables.I.samsaraNodes, a => a.isBornUnlock);
        Game.I.LoadLevel(node, new ProcessNodeData(node), new System.Collections.Generic.List<Config_God>(Samsara.I.selectGods.Keys),
            new System.Collections.Generic.List<Config_Supply>(Samsara.I.selectSupplies.Keys));
        WaitGenerated();
    }

    /// <summary>Picks a unit or building on the map as the player does: the pointer over the map, the wheel zooms in,
    /// the cursor on its view, Return.</summary>
    protected static void PickOnMap(UnitBase _unit)
    {
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        Program.Hover(hud.bgEventTrigger.gameObject);
        Input.SetAxis("Mouse ScrollWheel", 0.9f);
        Frames(1);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Frames(60);
        // A human walking over the aimed point is read instead, so the unit is aimed at again until it is read.
        for (int i = 0; i < 20 && hud.infoPanelUI.target != _unit; i++)
        {
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(_unit.unitLinker.unitViewHandler.unitView.transform.position));
            Input.TapKey(KeyCode.Return);
            Frames(2);
        }
    }

    /// <summary>The second speed toggle, at over 40 frames a second so the level's time scale climbs to it.</summary>
    protected static void PlayFast()
    {
        PlayerLoop.frameDuration = 1f / 41f;
        Program.Click(UIManager.Instance.GetView<UI_LevelHud>().speedToggles[2].value.gameObject);
        Frames(10);
    }

    /// <summary>A Random whose first Next() gives the chosen level seed.</summary>
    class SeedSource : System.Random
    {
        readonly int m_seed;
        public SeedSource(int _seed) { m_seed = _seed; }
        public override int Next() => m_seed;
    }

    /// <summary>Starts the named node as Game.LoadLevel's scene switch does, its last step run here with the level
    /// seed drawn as _seed (a fixed seed gives a fixed map), until the level is generated. _tables adds a test's
    /// own data to the loaded config tables first.</summary>
    protected void StartSeededLevel(string _node, int _seed, Action _tables = null)
    {
        BootToWorldMap();
        _tables?.Invoke();
        UnityEngine.SceneManagement.SceneManager.LoadScene("3_Level");
        Frames(1);
        Level.I.processNodeData = new ProcessNodeData(System.Linq.Enumerable.First(ConfigTables.I.samsaraNodes, a => a.name == _node));
        Level.I.gods = new System.Collections.Generic.List<Config_God>(Samsara.I.selectGods.Keys);
        Level.I.supplies = new System.Collections.Generic.List<Config_Supply>();
        Level.I.Create();
        Level.I.levelRandom = new SeedSource(_seed);
        Level.I.LevelGenerate();
        WaitGenerated();
    }

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
        PlayerLoop.frameDuration = 1f / 30f;   // tests that run the level fast shorten it
        if (Directory.Exists(saveDir)) Directory.Delete(saveDir, true);
    }
}
