using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The level's systems: tech tree, rituals and prayer, disasters, pagans, wars, gatherings, trade.</summary>
public class SystemsTests : EngineTest
{

    /// <summary>Boots to the main menu and starts the tutorial node as the world map's start button does.</summary>
    void StartLevel()
    {
        StartTutorialLevel();
    }

    static SamsaraNode Node(int _x, int _y) => Samsara.I.samsaraNodes[new Vector2Int(_x, _y)];

    /// <summary>Boots to the world map, wins the first two nodes and starts a custom (rogue) run from its panel.</summary>
    void StartRogueLevel()
    {
        System.Console.SetError(m_log);
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Program.Click(Program.Find("MainMenu/Start"));
        Frames(150);
        foreach (var pos in new[] { new Vector2Int(0, 0), new Vector2Int(0, 1) })
        {
            Samsara.I.EndNode(Samsara.I.samsaraNodes[pos].config, true, 0);
            Samsara.I.RefreshNodeSettingUnlock();
            Frames(60);
            Program.Click(UIManager.Instance.GetView<UI_RewardPopup>().btnConfirm.gameObject);
            Frames(120);
        }
        var map = UIManager.Instance.GetView<UI_Samsara>();
        Program.Click(map.toggle_CustomMode.gameObject);
        Frames(30);
        Program.Click(map.startButton.gameObject);
        for (int i = 0; i < 10000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating); i++) Frames(1);
    }

    /// <summary>A custom run's invasion: each round sets its pagan ability and event dial; the event lands raiders by ship; the next round follows.</summary>
    [Fact]
    public void PaganInvasionRoundsBringAbilitiesAndARaidByShip()
    {
        StartRogueLevel();
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        var invade = PaganInvadeControl.I;
        var pagan = Level.I.processNodeData.paganFaiths.First();
        Assert.Equal(0, invade.roundIndex);
        Assert.Equal(Config_Samsara.I.rogueInvadeIntensities[0].duration, invade.roundInvadeData.duration);
        var ability = Assert.Single(invade.paganAbilities);
        Assert.Same(ability, hud.paganismAbilities[0].paganAbility);
        var raid = Assert.Single(invade.roundInvadeData.events);
        Assert.Equal(invade.roundInvadeData.duration / 2, raid.key);
        Assert.True(hud.invadeStageSigns[0].gameObject.activeSelf);
        // The player hovers the dial's mark to read the coming event.
        Program.Hover(hud.invadeStageSigns[0].GetComponentInChildren<UIPart_EventTrigger>().gameObject);
        Frames(2);
        Assert.Equal(raid.value.config.GetMainDetail(pagan).title, UIManager.Instance.GetView<UI_Detail>().mainDetailUI.titleText.text);
        Program.Hover(hud.bgEventTrigger.gameObject);
        int humans = UnitControl.I.humanDict.Count;

        hud.speedToggles[2].value.isOn = true;
        for (int i = 0; i < 20000 && invade.eventIndex == 0; i++) Frames(10);
        Assert.True(Level.I.hourTime >= raid.key * Config_Level.I.hourToDay);
        var ship = Assert.Single(invade.paganShips);
        var raiders = UnitControl.I.humanDict.Values.Where(a => a.unitLinker.Container == ship).ToList();
        Assert.True(UnitControl.I.humanDict.Count >= humans + 4);   // births in the houses may add more
        Assert.Equal(4 * SocietyControl.I.societies.Count, raiders.Count);   // four for each society (the seeds' settlers make one)
        Assert.All(raiders, a => Assert.Same(pagan, a.AttributeHandler.currentFaith));
        Assert.True(hud.invadeSlider.fillAmount >= 0.5f);

        for (int i = 0; i < 20000 && invade.roundIndex == 0; i++) Frames(10);
        Assert.Equal(1, invade.roundIndex);
        // The ship sailed to the landing door, put the raiders ashore and went back off the map.
        Assert.All(raiders, a => Assert.NotSame(ship, a.unitLinker.Container));   // ashore (some may rest in a hut)
        Assert.All(raiders.Where(a => a.LifeStatus == LifeStatus.Alive), a => Assert.Equal(TilemapLayer.Ground, Map.I.multiLandPath.GetLandGroup(a.PivotPos).layer));
        Assert.Empty(invade.paganShips);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>A blessed, settled society researches on its own until its first pick opens; the node chosen in the tree gets
    /// a head start, and research finishes it after its prerequisite, which gives its ability.</summary>
    [Fact]
    public void ChosenTechNodeIsResearchedAfterItsPrerequisiteAndGivesItsAbility()
    {
        StartLevel();
        var society = SocietyControl.I.societies.Single();
        PlayFast();
        GodPowersTests.BlessSettlers(UnitControl.I.humanDict.Count / 2 + 1);   // most turn Olympian, and so their society
        for (int i = 0; i < 3000 && !society.isCanSelectTechNode; i++) Frames(10);
        Assert.True(society.isSettleDown);
        Program.Click(UIManager.Instance.GetView<UI_LevelHud>().techTreeBtn.button.gameObject);
        Frames(5);
        var tree = UIManager.Instance.GetView<UI_TechTree>();
        Assert.Same(society, tree.selectSociety);
        var gather = society.techNodes.Single(a => a.config.name == "TechNode_Gather");
        var writing = society.techNodes.Single(a => a.config.name == "TechNode_Writing");
        Assert.False(writing.isActive);
        Program.Click(tree.techNodeUIs.First(a => a.TechNode == writing).gameObject);
        Frames(2);
        Program.Click(UIManager.Instance.GetView<UI_Popup>().btnConfirm.gameObject);
        Frames(2);
        Assert.False(society.isCanSelectTechNode);
        Assert.Equal(11, writing.weight);
        Assert.True(writing.currentProgress >= 6f);   // half its 12 hours
        Assert.Equal(1f, society.societyLinker.techResearchSpeed.Modify(1f));
        Program.Click(tree.btnClose.gameObject);   // the open tree holds time still
        for (int i = 0; i < 3000 && !writing.isActive; i++) Frames(10);
        Assert.True(gather.isActive);
        Assert.True(writing.isActive);
        Assert.Equal(1.5f, society.societyLinker.techResearchSpeed.Modify(1f));
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }
}
