using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The world map, reached as the program reaches it: boot, main menu, start button.</summary>
public class WorldMapTests : EngineTest
{
    // The game logs what its balanced coroutines catch; a level test fails on any of it.
    static readonly System.IO.StringWriter log = new System.IO.StringWriter();
    public WorldMapTests() { log.GetStringBuilder().Clear(); System.Console.SetError(log); }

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

    /// <summary>Runs frames until the started level is generated or loaded.</summary>
    static void WaitLevel()
    {
        for (int i = 0; i < 10000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating || Level.I.IsSaveDataSavingOrLoading); i++) Frames(1);
        Frames(30);
        Assert.DoesNotContain("Exception:", log.ToString());
        Assert.Equal("3_Level", SceneManager.GetActiveScene().name);
        Assert.Equal(Game.Stage.Level, Game.I.stage);
    }

    static T Config<T>(string _path) where T : Object => Resources.Load<T>("Configs/" + _path);

    /// <summary>A won level comes back to the map as OnEnter applies it; the first reward popup is confirmed.</summary>
    static void Complete(int _x, int _y)
    {
        Samsara.I.EndNode(Node(_x, _y).config, true, 0);
        Samsara.I.RefreshNodeSettingUnlock();
        Frames(60);
        Program.Click(UIManager.Instance.GetView<UI_RewardPopup>().btnConfirm.gameObject);
        Frames(120);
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
        Assert.True(Node(0, 1).IsUnlock && Samsara.I.SandBoxNode.IsUnlock);
        Assert.False(Samsara.I.RogueNode.IsUnlock);   // it opens with the forest, whose pagan faith it draws
        Program.Click(Node(0, 1).view.gameObject);
        Frames(30);
        Assert.True(Map.startButton.interactable);
        Assert.Equal("Not completed", Map.statusText.text);
        Program.Click(Map.backButton.gameObject);
        Frames(30);
        // The three-star node shows its own status, not the one of the node viewed before it.
        Program.Click(origin.view.gameObject);
        Frames(30);
        Assert.Equal("Completed", Map.statusText.text);
        Program.Click(Map.backButton.gameObject);
        Frames(30);
        Assert.True(Samsara.I.gods[Resources.Load<Config_God>("Configs/God/God_Moon")]);
        Assert.Equal(2, Samsara.I.supplies.Count);
        Assert.Equal(10, Samsara.I.faithCoin);
        Assert.False(Map.toggle_CustomMode.gameObject.activeSelf);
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
        Assert.True(Samsara.I.gods[Resources.Load<Config_God>("Configs/God/God_Moon")]);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void GodsAndSuppliesChosenWithinPointsAndRefusedStartShowsItsTip()
    {
        StartToWorldMap();
        Complete(0, 0);
        Program.Click(Node(0, 0).view.gameObject);
        Frames(30);
        var sun = Config<Config_God>("God/God_Sun");
        var moon = Config<Config_God>("God/God_Moon");
        Assert.Equal(Samsara.I.MaxGodPoint, Map.selectGodUIs.Count(a => a.gameObject.activeSelf));
        Assert.Equal(0, Samsara.I.selectGods[sun]);

        // Free the sun's slot, open the god window from it and take the moon.
        Program.Click(Map.selectGodUIs[0].gameObject);
        Assert.False(Samsara.I.selectGods.ContainsKey(sun));
        Program.Click(Map.selectGodUIs[0].gameObject);
        Assert.True(Map.godToggleWindow.activeSelf);
        Program.Click(Map.godUIs.First(a => a.config == moon).gameObject);
        Assert.Equal(0, Samsara.I.selectGods[moon]);
        Assert.Equal(0, Samsara.I.RemainGodPoint);
        Assert.False(Map.godToggleWindow.activeSelf);

        // The one supply point is taken by the seeds: the tools are refused until the seeds go.
        var tools = Map.supplyUIs.First(a => a.config == Config<Config_Supply>("Supply/Supply_Tools"));
        Program.Click(tools.gameObject);
        Assert.False(tools.toggle.isOn);
        Assert.False(Samsara.I.selectSupplies.ContainsKey(tools.config));
        Program.Click(Map.supplyUIs.First(a => a.config.name == "Supply_Seeds").gameObject);
        Program.Click(tools.gameObject);
        Assert.True(Samsara.I.selectSupplies.ContainsKey(tools.config));

        // A wishlist node may not start before the wishlist: the start is refused and the tip shows.
        Program.Click(Map.backButton.gameObject);
        Frames(30);
        Program.Click(Node(0, -1).view.gameObject);
        Frames(30);
        Assert.True(Map.wishlistNodeTip.activeSelf);
        Program.Click(Map.startButton.gameObject);
        Frames(30);
        Assert.Null(Samsara.I.processNode);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void FaithShopUpgradesSupplySpendsFaithAndRefusesWhenShort()
    {
        StartToWorldMap();
        Complete(0, 0);
        Assert.True(Map.btn_Shop.gameObject.activeSelf);
        Program.Click(Map.btn_Shop.gameObject);
        var shop = UIManager.Instance.GetView<UI_FaithShop>();
        Assert.True(shop.IsOpen);

        Program.Click(shop.shopSupplyUIs.First(a => a.config.name == "Supply_Seeds").gameObject);
        Assert.True(shop.btnShopUpgrade.gameObject.activeSelf);
        Program.Click(shop.btnShopUpgrade.gameObject);
        Assert.Equal(0, Samsara.I.faithCoin);
        Assert.Contains(Config<Config_Supply>("Supply/Supply_Seeds2"), Samsara.I.supplies.Keys);
        Assert.DoesNotContain(Config<Config_Supply>("Supply/Supply_Seeds"), Samsara.I.supplies.Keys);

        // The next level costs 20 and no faith is left.
        Program.Click(shop.shopSupplyUIs.First(a => a.config.name == "Supply_Seeds2").gameObject);
        Assert.False(shop.btnShopUpgrade.gameObject.activeSelf);
        Assert.Equal(Color.red, shop.costShopUpgrade.color);
        Program.Click(shop.btnShopClose.gameObject);
        Assert.False(shop.IsOpen);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void RogueSetupChoicesGoToTheStartedNodeAndItsWinCountsOnce()
    {
        StartToWorldMap();
        Complete(0, 0);
        Complete(0, 1);
        Program.Click(Map.toggle_CustomMode.gameObject);
        Frames(30);
        Assert.Same(Samsara.I.RogueNode, Samsara.I.currentSelectNode);
        Assert.Equal(2, Map.rogueFaithStageCount.options.Count);

        Map.rogueFaithStageCount.value = 1;
        Assert.Same(Config<Config_NodeSetting_Duration>("NodeSetting/Duration_Long"), Samsara.I.RogueDuration);
        Assert.EndsWith("+5", Map.rogueRewardText.text);
        Program.Click(Map.startButton.gameObject);
        Frames(5);
        Assert.Same(Samsara.I.RogueNode.config, Samsara.I.processNode);
        WaitLevel();
        var data = Level.I.processNodeData;
        Assert.True(data.isRogue);
        Assert.Same(Samsara.I.RogueDuration, data.duration);
        Assert.Same(Samsara.I.RoguePaganCount, data.paganCount);
        Assert.Same(Samsara.I.RogueInvadeIntensity, data.invadeIntensity);
        Assert.Same(Samsara.I.RogueEnvironment, data.environment);
        Assert.Equal(data.paganCount.paganCount, data.paganFaiths.Count);
        Assert.Contains(data.mapSize, Samsara.I.UnlockMapSizes);
        Assert.NotEmpty(UnitControl.I.humanDict);

        // Won and back on the map, the streak is 1; it stays 1 when the game is started again (the result is applied once).
        Input.TapKey(KeyCode.Alpha1);
        Frames(10);
        Level.I.ModifyFaithPoint(ConfigTables.I.faiths.First(a => a.name == "Faith_Olympus"), data.duration.TotalFaith);
        Frames(5);
        Assert.True(Level.I.isVictory);
        Program.Click(UIManager.Instance.GetView<UI_LevelOver>().backButton.gameObject);
        for (int i = 0; i < 600 && Game.I.stage != Game.Stage.Samsara; i++) Frames(1);
        Frames(120);
        Assert.Equal("1", Map.winningStreakText.text);
        PlayerLoop.Reset();
        Application.persistentDataPath = saveDir;
        StartToWorldMap();
        Program.Click(Map.toggle_CustomMode.gameObject);
        Frames(30);
        Assert.Equal("1", Map.winningStreakText.text);
        Assert.Null(Samsara.I.processNode);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>The seeds, chosen by default, give the level one more settler for each level completed.</summary>
    [Fact]
    public void SeedsSupplyAddsSettlersForEachCompletedLevel()
    {
        StartToWorldMap();
        Complete(0, 0);
        Assert.Contains(Config<Config_Supply>("Supply/Supply_Seeds"), Samsara.I.selectSupplies.Keys);
        Program.Click(Node(0, 1).view.gameObject);
        Frames(30);
        Program.Click(Map.startButton.gameObject);
        WaitLevel();
        // The forest's two groups of six, and the seeds' one settler (one level completed) in a group of his own.
        Assert.Equal(13, UnitControl.I.humanDict.Count);
        Assert.Equal(3, SocietyControl.I.societies.Count);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SandBoxWorldCreatedListedRenamedAndDeleted()
    {
        StartToWorldMap();
        Complete(0, 0);
        Program.Click(Map.toggle_SandBoxMode.gameObject);
        Frames(30);
        Assert.Same(Samsara.I.SandBoxNode, Samsara.I.currentSelectNode);
        Assert.False(Map.sandBoxStartButton.interactable);

        var popup = UIManager.Instance.GetView<UI_Popup>();
        Program.Click(Map.sandBoxNewSaveDataBtn.gameObject);
        Program.Click(popup.btnConfirm.gameObject);
        var world = Assert.Single(Samsara.I.sandBoxWorlds);
        Assert.Same(world, Samsara.I.currentSandBoxWorld);
        var row = Map.sandBoxWorldUIs[0];
        Assert.Equal(world.displayName, row.nameText.text);
        Assert.True(row.toggle.isOn);
        Assert.True(Map.sandBoxStartButton.interactable);
        Assert.True(Map.sandBoxMapSize.interactable);

        Program.Click(row.renameBtn.gameObject);
        var edit = UIManager.Instance.GetView<UI_NameEdit>();
        edit.inputField.text = "Gaia";
        Program.Click(edit.btnConfirm.gameObject);
        Assert.Equal("Gaia", row.nameText.text);

        Program.Click(row.deleteBtn.gameObject);
        Program.Click(popup.btnConfirm.gameObject);
        Assert.Empty(Samsara.I.sandBoxWorlds);
        Assert.Null(Samsara.I.currentSandBoxWorld);
        Assert.False(row.gameObject.activeSelf);
        Assert.False(Map.sandBoxStartButton.interactable);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>A new world starts a sandbox level; the pause menu saves it and leaves it for the map
    /// (Game.BackToSamsara); started again, the world's saved level is loaded (Game.LoadWorld).</summary>
    [Fact]
    public void SandBoxWorldEnteredSavedLeftForTheMapAndLoaded()
    {
        StartToWorldMap();
        Complete(0, 0);
        Program.Click(Map.toggle_SandBoxMode.gameObject);
        Frames(30);
        Program.Click(Map.sandBoxNewSaveDataBtn.gameObject);
        Program.Click(UIManager.Instance.GetView<UI_Popup>().btnConfirm.gameObject);
        var world = Samsara.I.currentSandBoxWorld;
        Program.Click(Map.sandBoxStartButton.gameObject);
        WaitLevel();
        Assert.True(Level.I.IsSandBox);
        Assert.Empty(Level.I.gods);
        var ids = string.Join(",", UnitControl.I.humanDict.Keys.OrderBy(a => a));
        int seed = Level.I.levelSeed;

        Input.TapKey(KeyCode.Escape);
        Frames(30);
        var pause = UIManager.Instance.GetView<UI_PauseMenu>();
        Assert.True(pause.IsOpen && pause.sandBoxLeaveButton.gameObject.activeSelf);
        Program.Click(pause.sandBoxSaveButton.gameObject);
        // The save runs behind the loading screen, one unit a step: it lasts as long as the map has units.
        for (int i = 0; i < 10000 && SceneLoader.I.IsLoading; i++) Frames(1);
        Assert.NotNull(world.LoadThumbData());
        Program.Click(pause.sandBoxLeaveButton.gameObject);
        Program.Click(UIManager.Instance.GetView<UI_Popup>().btnConfirm.gameObject);
        Frames(120);
        Assert.Equal("2_Samsara", SceneManager.GetActiveScene().name);
        Assert.Equal(Game.Stage.Samsara, Game.I.stage);
        Assert.True(Map.IsOpen);

        // The map comes back with the sandbox node selected (EndNode) and its world list shown.
        Assert.Same(Samsara.I.SandBoxNode, Samsara.I.currentSelectNode);
        Assert.Same(world, Samsara.I.currentSandBoxWorld);
        Assert.True(Map.sandBoxWorldUIs[0].toggle.isOn);
        Program.Click(Map.sandBoxStartButton.gameObject);
        WaitLevel();
        Assert.True(Level.I.IsSandBox);
        Assert.Equal(seed, Level.I.levelSeed);
        Assert.Equal(ids, string.Join(",", UnitControl.I.humanDict.Keys.OrderBy(a => a)));
        Assert.Empty(PlayerLoop.exceptions);
    }
}
