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
        Program.Click(Map.backButton.gameObject);
        Frames(30);
        Assert.Null(Samsara.I.currentSelectNode);

        // A won level comes back as EndNode: three stars, rewards, the neighbours unlock.
        Samsara.I.EndNode(origin.config, true, 0);
        Frames(60);
        var reward = UIManager.Instance.GetView<UI_RewardPopup>();
        Assert.True(reward.IsOpen);
        Program.Click(reward.btnConfirm.gameObject);
        Frames(120);
        Assert.True(origin.IsFullComplete);
        Assert.True(Node(0, 1).IsUnlock && Samsara.I.RogueNode.IsUnlock && Samsara.I.SandBoxNode.IsUnlock);
        Assert.Equal(4, Samsara.I.MaxGodPoint);
        Assert.Equal(2, Samsara.I.MaxSupplyPoint);
        Assert.Equal(10, Samsara.I.faithCoin);
        Assert.True(Map.toggle_CustomMode.gameObject.activeSelf);
        Assert.True(FileIO.CheckFileExists(Game.I.GetSavePath(Game.SAVE_DATA_SAMSARA)));

        // Back to the menu and start again: a new map object loads the saved state.
        var before = Samsara.I;
        Game.I.BackToMainMenu();
        Frames(120);
        Program.Click(Program.Find("MainMenu/Start"));
        Frames(150);
        Assert.NotSame(before, Samsara.I);
        Assert.True(Node(0, 0).IsFullComplete);
        Assert.True(Node(0, 1).IsUnlock);
        Assert.Equal(10, Samsara.I.faithCoin);
        Assert.Equal(4, Samsara.I.MaxGodPoint);
        Assert.Empty(PlayerLoop.exceptions);
    }
}
