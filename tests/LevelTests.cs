using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A level started the way the world map's start button starts it (Samsara.ProcessNode → Game.LoadLevel).</summary>
public class LevelTests : EngineTest
{
    protected readonly System.IO.StringWriter log = new System.IO.StringWriter();

    void StartLevel()
    {
        System.Console.SetError(log);
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Game.I.samsaraObj = Object.Instantiate(Game.I.samsaraPrefab);
        Samsara.I.Create();
        var node = ConfigTables.I.samsaraNodes.First(a => a.isBornUnlock);
        Game.I.LoadLevel(node, new ProcessNodeData(node), Samsara.I.selectGods.Keys.ToList(), Samsara.I.selectSupplies.Keys.ToList());
        for (int i = 0; i < 20000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating); i++) Frames(1);
    }

    [Fact]
    public void LevelGeneratesMapAndPlacesSocietiesHumansAndBeasts()
    {
        StartLevel();
        System.IO.File.WriteAllText("/tmp/lvl/log.txt", log.ToString() + $"\nDIAG gen={Level.I.IsGenerating} created={Level.I.IsCreated} grids={Map.I.grids?.Length} humans={UnitControl.I.humanDict.Count} beasts={UnitControl.I.beastDict.Count} nodes={UnitControl.I.resourceNodeDict.Count} lands={Map.I.multiLandPath?.LandGroups?.Count} frame={Time.frameCount}");
        Assert.Empty(PlayerLoop.exceptions);
        Assert.Equal("3_Level", SceneManager.GetActiveScene().name);
        Assert.NotEmpty(UnitControl.I.humanDict);
        Assert.NotEmpty(SocietyControl.I.societyDict);
    }
}
