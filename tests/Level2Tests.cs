using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A level living on: its seed, time running, inspecting, save and resume.</summary>
public class Level2Tests : EngineTest
{
    readonly System.IO.StringWriter m_log = new System.IO.StringWriter();

    /// <summary>A Random whose first Next() gives the chosen level seed.</summary>
    class SeedSource : System.Random
    {
        readonly int m_seed;
        public SeedSource(int _seed) { m_seed = _seed; }
        public override int Next() => m_seed;
    }

    /// <summary>Boots to the main menu, creates the world map and starts the tutorial node as its start
    /// button does; with a seed, the scene switch's last step is run here with that seed drawn.</summary>
    void StartLevel(int? _seed = null)
    {
        System.Console.SetError(m_log);
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Game.I.samsaraObj = Object.Instantiate(Game.I.samsaraPrefab);
        Samsara.I.Create();
        var node = ConfigTables.I.samsaraNodes.First(a => a.isBornUnlock);
        if (_seed == null)
        {
            Game.I.LoadLevel(node, new ProcessNodeData(node), Samsara.I.selectGods.Keys.ToList(), Samsara.I.selectSupplies.Keys.ToList());
        }
        else
        {
            SceneManager.LoadScene("3_Level");
            Frames(1);
            Level.I.processNodeData = new ProcessNodeData(node);
            Level.I.gods = Samsara.I.selectGods.Keys.ToList();
            Level.I.supplies = new System.Collections.Generic.List<Config_Supply>();
            Level.I.Create();
            Level.I.levelRandom = new SeedSource(_seed.Value);
            Level.I.LevelGenerate();
        }
        WaitGenerated();
    }

    void WaitGenerated()
    {
        for (int i = 0; i < 10000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating); i++) Frames(1);
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    static string MapAndUnits()
    {
        var b = Map.I.BoundsInt;
        var biomes = new System.Text.StringBuilder();
        for (int x = b.xMin; x < b.xMax; x++)
            for (int y = b.yMin; y < b.yMax; y++)
                biomes.Append(Map.I.GetMapPoint(new Vector2Int(x, y)).biome.index);
        var units = UnitControl.I.humanDict.Values.Select(a => a.unitLinker.GetPivotPos().ToString())
            .Concat(UnitControl.I.beastDict.Values.Select(a => a.config.name + a.unitLinker.GetPivotPos()));
        return biomes + string.Join(";", units);
    }

    [Fact]
    public void SameSeedGivesSameMapAndBeastsArePlaced()
    {
        StartLevel();
        int seed = Level.I.levelSeed;
        string first = MapAndUnits();
        Assert.NotEmpty(UnitControl.I.beastDict);
        PlayerLoop.Reset();
        StartLevel(seed);
        Assert.Equal(seed, Level.I.levelSeed);
        Assert.Equal(first, MapAndUnits());
    }
}
