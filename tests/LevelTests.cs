/*
 * Starts the tutorial level once and checks the state the first frames leave: the level scene and
 * stage, a finished map with ground land, six humans and a single society that holds all of them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A level started the way the world map's start button starts it (Samsara.ProcessNode → Game.LoadLevel).</summary>
public class LevelTests : EngineTest
{
    void StartLevel()
    {
        StartTutorialLevel();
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
        // The tutorial start is expected to give exactly six humans, and every one of them must
        // belong to the one society.
        Assert.Equal(6, UnitControl.I.humanDict.Count);
        var society = Assert.Single(SocietyControl.I.societyDict.Values);
        Assert.All(UnitControl.I.humanDict.Values, a => Assert.Same(society, a.Society));
    }
}
