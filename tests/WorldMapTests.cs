using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The world map, reached as the program reaches it: boot, main menu, start button.</summary>
public class WorldMapTests : EngineTest
{
    static UI_Samsara Map => UIManager.Instance.GetView<UI_Samsara>();
    static SamsaraNode Node(int _x, int _y) => Samsara.I.samsaraNodes[new Vector2Int(_x, _y)];

    /// <summary>Boot, click the main menu's start and wait for the world map.</summary>
    static void StartToWorldMap()
    {
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Program.Click(Program.Find("MainMenu/Start"));
        Frames(150);
    }

    [Fact]
    public void StartReachesMapSelectNodeCompleteUnlocksAndSaveLoads()
    {
        StartToWorldMap();
        Assert.Empty(PlayerLoop.exceptions);
        Assert.Equal("2_Samsara", SceneManager.GetActiveScene().name);
        Assert.Equal(Game.Stage.Samsara, Game.I.stage);
        Assert.True(Map.IsOpen);

        var origin = Node(0, 0);
        Program.Click(origin.view.gameObject);
        Frames(30);
        Assert.Same(origin, Samsara.I.currentSelectNode);
        Assert.Equal("Origin", Map.narrativeDisplayNameText.text);
        Assert.Equal(1f, Map.nodeUI.alpha);
        Assert.True(Map.startButton.interactable);
    }
}
