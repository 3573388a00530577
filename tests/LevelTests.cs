using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A level started the way the world map's start button starts it (Samsara.ProcessNode → Game.LoadLevel).</summary>
public class LevelTests : EngineTest
{
    // The game logs what its balanced coroutines catch; a test fails on any of it.
    readonly System.IO.StringWriter m_log = new System.IO.StringWriter();

    void StartLevel()
    {
        System.Console.SetError(m_log);
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Game.I.samsaraObj = Object.Instantiate(Game.I.samsaraPrefab);
        Samsara.I.Create();
        var node = ConfigTables.I.samsaraNodes.First(a => a.isBornUnlock);
        Game.I.LoadLevel(node, new ProcessNodeData(node), Samsara.I.selectGods.Keys.ToList(), Samsara.I.selectSupplies.Keys.ToList());
        for (int i = 0; i < 10000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating); i++) Frames(1);
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    [Fact]
    public void LevelGeneratesMapAndSettlesHumansInASociety()
    {
        StartLevel();
        Assert.Equal("3_Level", SceneManager.GetActiveScene().name);
        Assert.Equal(Game.Stage.Level, Game.I.stage);
        Assert.False(Level.I.IsGenerating);
        Assert.True(UIManager.Instance.IsStackView<UI_LevelHud>());
        Assert.Contains(Map.I.multiLandPath.LandGroups, a => a.layer == TilemapLayer.Ground);
        Assert.Equal(6, UnitControl.I.humanDict.Count);
        var society = Assert.Single(SocietyControl.I.societyDict.Values);
        Assert.All(UnitControl.I.humanDict.Values, a => Assert.Same(society, a.Society));
    }
}
