/*
 * Drives one level through the host's frame loop and checks it as a player would meet it. Each
 * test starts the tutorial node or a seeded node through StartLevel or StartSeededLevel, runs
 * frames with Frames, and asserts on values read through Level.I, Map.I, UnitControl.I and
 * SocietyControl.I, and on the text that Program.Show dumps. MapAndUnits and UnitIds turn a level
 * into strings, so two runs, or a level before saving and after loading, compare with one
 * Assert.Equal. BackToMenuAndStart waits on the level's saving, loading and created flags, each
 * loop capped by a frame limit, instead of waiting fixed frame counts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A level living on: its seed, time running, inspecting, save and resume.</summary>
public class Level2Tests : EngineTest
{

    /// <summary>Starts the tutorial node as the world map's start button does, or with the given level seed.</summary>
    void StartLevel(int? _seed = null)
    {
        // With no seed, the tutorial is started as the start button starts it and picks its own
        // seed. With a seed, the same "Node_Tutorial" node is started, so only the seed differs
        // between the two paths.
        if (_seed == null)
            StartTutorialLevel();
        else
            StartSeededLevel("Node_Tutorial", _seed.Value);
        // Any frame exception or logged "Exception:" fails the test here, so a later assertion is
        // never blamed for a broken start.
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    /// <summary>
    /// Builds a comparison key: the biome index of every map point, x outer and y inner, then each
    /// human's pivot position and each beast's config name plus pivot, joined by ';'. Biome indices
    /// are appended with no separator, so indices 1,12 and 11,2 both give "112". The key only
    /// serves for equality and is never parsed back.
    /// </summary>
    static string MapAndUnits()
    {
        var b = Map.I.BoundsInt;
        var biomes = new System.Text.StringBuilder();
        for (int x = b.xMin; x < b.xMax; x++)
            for (int y = b.yMin; y < b.yMax; y++)
                biomes.Append(Map.I.GetMapPoint(new Vector2Int(x, y)).biome.index);
        // Units are listed in the order the two collections enumerate them, so two runs must also
        // create their units in the same order to give equal strings.
        var units = UnitControl.I.humanDict.Values.Select(a => a.unitLinker.GetPivotPos().ToString())
            .Concat(UnitControl.I.beastDict.Values.Select(a => a.config.name + a.unitLinker.GetPivotPos()));
        return biomes + string.Join(";", units);
    }

    [Fact]
    public void SameSeedGivesSameMapAndBeastsArePlaced()
    {
        StartLevel();
        // The tutorial's own seed is read back, so the second start repeats a seed that the level
        // actually used.
        int seed = Level.I.levelSeed;
        string first = MapAndUnits();
        // Without a beast the units part would only check humans, so at least one beast must have
        // been placed.
        Assert.NotEmpty(UnitControl.I.beastDict);
        // Clears the engine between the two starts so the second start is not built on top of the
        // first level.
        PlayerLoop.Reset();
        StartLevel(seed);
        Assert.Equal(seed, Level.I.levelSeed);
        Assert.Equal(first, MapAndUnits());
    }

    /// <summary>
    /// Keys of both collections are merged and sorted, so unlike MapAndUnits this comparison
    /// ignores the order the units were stored in.
    /// </summary>
    static string UnitIds() => string.Join(",", UnitControl.I.humanDict.Keys.Concat(UnitControl.I.beastDict.Keys).OrderBy(a => a));

    /// <summary>Back to the main menu (it saves the level), then its Start button. Gives the unit ids as the save
    /// began and as the load ended: the level runs on while the screen fades out and after the load (units are born
    /// and die), but not while it saves or loads.</summary>
    (string saved, string loaded) BackToMenuAndStart(System.Action _betweenMenuAndStart = null)
    {
        Game.I.BackToMainMenu();
        // Waits up to 300 frames for saving to begin and takes the ids at that moment. If saving
        // never starts in that time, the ids are taken anyway and a later assertion shows the
        // difference.
        for (int i = 0; i < 300 && !Level.I.IsSaveDataSavingOrLoading; i++) Frames(1);
        string ids = UnitIds();
        // The save runs over frames; a bigger map (more plants) takes longer.
        for (int i = 0; i < 3000 && SceneManager.GetActiveScene().name != "1_MainMenu"; i++) Frames(1);
        // Gives the main menu 30 more frames to finish opening before the hook and the click.
        Frames(30);
        Assert.Equal("1_MainMenu", SceneManager.GetActiveScene().name);
        // Runs while the game sits in the main menu, between saving and loading: the tests use it
        // to check the save folder or to corrupt a file in it.
        _betweenMenuAndStart?.Invoke();
        Program.Click(GameObject.Find("MainMenu/Start"));
        // Waits until a level exists, is neither saving nor loading, and is created, for at most
        // 3000 frames. When a load fails and the game goes elsewhere, Level.I stays null, the loop
        // runs out, and loaded is null.
        for (int i = 0; i < 3000 && (Level.I == null || Level.I.IsSaveDataSavingOrLoading || !Level.I.IsCreated); i++) Frames(1);
        string loaded = Level.I == null ? null : UnitIds();
        // The level runs another 60 frames before the caller asserts, so the checks also cover a
        // level that keeps running after the load.
        Frames(60);
        return (ids, loaded);
    }

    [Fact]
    public void BackToMainMenuSavesAndStartResumesWithTheSameUnits()
    {
        StartLevel();
        // Toggle 0 pauses (see the speed test below), so turning on toggle 1 makes the next 300
        // frames advance logicTime before the save.
        UIManager.Instance.GetView<UI_LevelHud>().speedToggles[1].value.isOn = true;
        Frames(300);
        int logic = Level.I.logicTime;
        // The Level folder must already exist while the menu is open, so the save was written
        // before Start loads it.
        var ids = BackToMenuAndStart(() => Assert.True(FileIO.CheckFileExists(Game.I.GetSavePath(Game.SAVE_DATA_LEVEL) + "/Level")));
        Assert.Equal("3_Level", SceneManager.GetActiveScene().name);
        // Equal ids show that no unit was born or died between the moment the save began and the
        // end of the load.
        Assert.Equal(ids.saved, ids.loaded);
        Assert.Single(SocietyControl.I.societyDict);
        // A resumed level keeps its saved time, so logicTime cannot fall back below the value it
        // had before the save.
        Assert.True(Level.I.logicTime >= logic);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ASaveThatFailsToLoadIsMovedAsideWithItsPopup()
    {
        StartLevel();
        string dir = Game.I.GetSavePath(Game.SAVE_DATA_LEVEL);
        // Three 0xff bytes overwrite the saved UnitControl file, so loading that part of the level
        // fails.
        BackToMenuAndStart(() => FileIO.SaveBytes(dir + "/Level/UnitControl", new byte[] { 0xff, 0xff, 0xff }));
        Assert.Equal("2_Samsara", SceneManager.GetActiveScene().name);
        // The level's save folder is gone and the error folder exists, so the data was moved
        // rather than only deleted.
        Assert.False(FileIO.CheckDirectoryExists(dir));
        Assert.True(FileIO.CheckDirectoryExists(Game.I.GetSavePath("Error_LastLevelSaveData")));
        var popup = UIManager.Instance.GetView<UI_Popup>();
        Assert.True(popup.IsOpen);
        Assert.Equal(Config_LocalizedText.I.uiLoadDataFail.Text.Text, popup.content.text);
    }

    [Fact]
    public void MapViewsSwitchAndCountersOpenTheInfoPanel()
    {
        StartLevel();
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        // A new level opens in the society view. The first click on the belief toggle switches to
        // the belief view, and the second click turns every view off (None) instead of going back
        // to Society.
        Assert.Equal(MapViewType.Society, Level.I.CurMapViewType);
        Program.Click(hud.beliefViewToggle.gameObject);
        Frames(5);
        Assert.Equal(MapViewType.Belief, Level.I.CurMapViewType);
        Program.Click(hud.beliefViewToggle.gameObject);
        Frames(5);
        Assert.Equal(MapViewType.None, Level.I.CurMapViewType);

        // Clicking the human counter makes a human the current readable, and that same human
        // becomes the target of the info panel.
        Program.Click(hud.humanUI.EventTrigger.gameObject);
        Frames(30);
        var human = Assert.IsType<Human>(PlayerControl.I.CurrentReadable);
        Assert.Same(human, hud.infoPanelUI.target);
        string shown = Program.Show();
        Assert.Contains("infoPanelUI/nameText: " + human.unitLinker.GetFullName(), shown);
        // Only the start of the health line is checked, "Healthy (" with the current health and a
        // slash, so the maximum shown after the slash is not compared.
        Assert.Contains($"infoPanelUI/healthText: Healthy ({human.attributeHandler.Health}/", shown);

        Program.Click(hud.societyUI.EventTrigger.gameObject);
        Frames(30);
        var society = Assert.IsType<Society>(hud.infoPanelUI.target);
        // The society's health line shows its population as the count of its humans, written as
        // "Population(n)".
        Assert.Contains($"infoPanelUI/healthText: Population({society.humans.Count})", Program.Show());
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }


    /// <summary>The forest's tribe, named from the city-state names, read from its tip on the map, lists its occupations,
    /// its building types and the other tribe on their pages; each tab shows its own page alone.</summary>
    [Fact]
    public void ForestTribePagesListItsOccupationsBuildingsAndTheOtherTribe()
    {
        // Seed 9 of the forest node is started directly, not through StartLevel, so its start is
        // checked only at the end.
        StartSeededLevel("Node_Forest", 9);
        PlayFast();
        var societies = SocietyControl.I.societies;
        // At most 3000 rounds of 10 frames; the loop ends as soon as every society reports
        // isSettleDown.
        for (int i = 0; i < 3000 && !societies.All(a => a.isSettleDown); i++) Frames(10);
        const string panel = "UIManager(Clone)/UI_LevelHud(Clone)/infoPanelUI/";
        // The first society tip may belong to either tribe. The test then finds "the other" with
        // Single(a != society), which throws unless there are exactly two societies.
        Program.Click(Program.Find("UIManager(Clone)/UI_LevelHud(Clone)/worldTipsObj/societyTip0"));
        var society = Assert.IsType<Society>(UIManager.Instance.GetView<UI_LevelHud>().infoPanelUI.target);
        // Each society takes a city-state name of its own.
        Assert.Contains(society.cityStateName, ConfigTables.I.cityStateNames);
        Assert.Equal(society.cityStateName.DisplayName.Text, society.DisplayName);
        Assert.NotEqual(society.cityStateName, societies.Single(a => a != society).cityStateName);
        // Clicks the tab's toggle, waits 15 frames, and asserts that exactly one page is active
        // and that its name equals the tab name before returning the dumped text.
        string Page(string _tab)
        {
            Program.Click(Program.Find(panel + "Tabs/" + _tab + "/Toggle"));
            Frames(15);
            Assert.Equal(_tab, Assert.Single(UIManager.Instance.GetView<UI_LevelHud>().infoPanelUI.tabPageGroup.pageDatas, a => a.page.activeSelf).page.name);
            return Program.Show();
        }
        string shown = Page("SocietyOccupation");
        // Every "/title: " line must be an occupation title, so no other page's titles may be
        // visible; that is what the DoesNotContain check below backs up.
        Assert.Equal(society.uiOccupations.Count, shown.Split('\n').Count(a => a.Contains("/title: ")));
        Assert.All(society.uiOccupations, a => Assert.Contains("/title: " + a.DisplayName.Text, shown));
        Assert.DoesNotContain("Pages/SocietyBasic/", shown);
        shown = Page("SocietyBuilding");
        // Each building title is expected under buildingGroup plus its position in uiBuildings.
        // IndexOf gives the first match, so a repeated building would be looked for under the
        // first group only.
        Assert.All(society.uiBuildings, a => Assert.Contains("societyBuildingObj/buildingGroup" + society.uiBuildings.IndexOf(a) + "/title: " + a.DisplayName.Text, shown));
        Assert.DoesNotContain("Pages/SocietyOccupation/", shown);
        shown = Page("SocietyRelationship");
        // The relationship page lists the other tribe first, as society0, under its display name.
        Assert.Contains("societyRelationshipObj/society0/name: " + societies.Single(a => a != society).DisplayName, shown);
        Assert.DoesNotContain("Pages/SocietyBuilding/", shown);
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    [Fact]
    public void SpeedButtonsRunTimeHumansAgeAndHungerAndPauseStopsIt()
    {
        StartLevel();
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        // Over 40 frames a second the level lets its time scale climb to the chosen speed.
        PlayerLoop.frameDuration = 1f / 41f;
        // Toggle 2 is the double speed that targetTimeScale reports as 2 below.
        Program.Click(hud.speedToggles[2].value.gameObject);
        var human = UnitControl.I.humanDict.Values.First();
        int age = human.attributeHandler.age, day = Level.I.dayTime;
        // At 1/41 s a frame, 600 frames are about 14.6 seconds: 600 / 41 ≈ 14.63.
        Frames(600);
        Assert.Equal(2, Level.I.targetTimeScale);
        Assert.True(Level.I.dayTime > day);
        Assert.True(human.attributeHandler.age > age);
        Assert.True(human.attributeHandler.hungry < human.attributeHandler.GetAttributeMaxValue(AttributeType.Hungry));
        // The HUD shows dayTime plus one, so day 0 of the level is shown as "1".
        Assert.Equal((Level.I.dayTime + 1).ToString(), hud.timeText.text);
        // The counter counts only the humans of the main world, not every human in humanDict.
        Assert.Equal(UnitControl.I.worldHumans[Config_Level.I.mainWorld].Count.ToString(), hud.humanUI.countText.text);

        Program.Click(hud.speedToggles[0].value.gameObject);
        // Two frames let the pause take effect before logicTime is sampled, so the 60 frames that
        // follow must leave it unchanged.
        Frames(2);
        int logic = Level.I.logicTime;
        Frames(60);
        Assert.Equal(logic, Level.I.logicTime);
    }

    /// <summary>Humans who have grown close marry by their daily social behaviour: the two families become one
    /// and each spouse counts the other as a couple.</summary>
    [Fact]
    public void HumansMeetAndMarryIntoOneFamily()
    {
        // A fixed seed makes the same humans meet on every run.
        StartLevel(1234);
        PlayFast();
        var society = SocietyControl.I.societyDict.Values.Single();
        int families = society.families.Count;
        (Human self, UnitBase spouse) married = default;
        foreach (var human in society.humans)
            human.unitLinker.AddListener<UnitBase>(UnitEventType.Marry, _spouse => married = (human, _spouse));
        // At most 1200 rounds of 10 frames, that is 12000 frames; the loop stops in the first
        // round in which a marriage is seen.
        for (int i = 0; i < 1200 && married.self == null; i++) Frames(10);
        Assert.NotNull(married.self);
        Assert.Same(married.self.unitLinker.GetFamily(), married.spouse.unitLinker.GetFamily());
        Assert.Contains(married.spouse, married.self.Couples);
        Assert.Equal(MarriageType.Married, married.self.unitLinker.socialBehaviorHandler.MarriageType);
        // Joining two families into one leaves fewer families than at the start, though births or
        // deaths could also change the count.
        Assert.True(society.families.Count < families);
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }
}
