using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>God powers and goals in a level started from the world map, as LevelTests starts it.</summary>
public class GodPowersTests : EngineTest
{
    void StartLevel()
    {
        StartTutorialLevel();
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    /// <summary>A level opens paused; the speed-one key lets time run.</summary>
    static void Play()
    {
        Input.TapKey(KeyCode.Alpha1);
        Frames(10);
    }


    /// <summary>Points the mouse at a world position over the map, as the player hovers it.</summary>
    static void PointAt(Vector3 _world)
    {
        Input.SetMousePosition(PlayerControl.I.mainCamera.WorldToScreenPoint(_world));
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        ((UnityEngine.EventSystems.IPointerEnterHandler)hud.bgEventTrigger).OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }

    static UIPart_AbilityButton AbilityButton(string _ability) =>
        UIManager.Instance.GetView<UI_LevelHud>().godAbilitiesBoxs.SelectMany(a => a.godAbilities).First(a => a.gameObject.activeInHierarchy && a.godAbility?.config.name == _ability);

    /// <summary>Casts the sun's blessing where the cursor counts the most settlers in its range, aiming again as time
    /// runs until it counts at least _least.</summary>
    internal static void BlessSettlers(int _least)
    {
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        Program.Click(AbilityButton("GodAbility_SunBlessing").eventTrigger.gameObject);
        int Count(Vector3 _at) { PointAt(_at); Frames(2); return int.Parse(hud.useCountText.text); }
        for (int i = 0; i < 100 && Count(UnitControl.I.humanDict.Values.Select(a => a.unitLinker.GetCenterViewPos()).ToList().OrderByDescending(Count).First()) < _least; i++) Frames(20);
        Input.TapKey(KeyCode.Return);
        Frames(60);
    }

    /// <summary>
    /// The society's task offer, accepted from the HUD's task popup and fulfilled by a blessing, then rewarded
    /// in the task list: the reward is an artifact choice, whose page the list opens.
    /// </summary>
    UI_GodTask CompleteATask()
    {
        StartLevel();
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        var society = SocietyControl.I.societies.First();
        PlayFast();
        // Blessed, most settlers turn Olympian and so their society; settled, it offers a task taskCdHour (42) hours on.
        BlessSettlers(UnitControl.I.humanDict.Count / 2 + 1);
        for (int i = 0; i < 3000 && !PlayerControl.I.TaskNewTip; i++) Frames(10);
        Assert.True(society.isSettleDown);
        Assert.True(PlayerControl.I.TaskNewTip);
        Program.Click(hud.godTaskBtn.button.gameObject);
        Frames(2);
        var popup = UIManager.Instance.GetView<UI_GodTaskPopup>();
        Assert.True(UIManager.Instance.IsStackView<UI_GodTaskPopup>());
        Assert.Equal("GodTask_Bless", popup.CurGodTask.config.name);
        Assert.Contains(society.DisplayName, popup.title.text);
        Program.Click(popup.btnAccept.gameObject);
        Frames(2);
        Assert.False(UIManager.Instance.IsStackView<UI_GodTaskPopup>());
        var task = Assert.Single(TaskControl.I.godTasks);
        Assert.Equal(GodTaskStage.Running, task.stage);
        Assert.False(PlayerControl.I.TaskNewTip);
        // Blessed by a god ability, each settler counts toward the task's three, once the sun has the power again.
        for (int i = 0; i < 3000 && AbilityButton("GodAbility_SunBlessing").powerLackSign.activeSelf; i++) Frames(10);
        BlessSettlers(3);
        Assert.Equal(GodTaskStage.Reached, task.stage);
        Assert.True(PlayerControl.I.TaskCompletedTip);
        Program.Click(hud.godTaskBtn.button.gameObject);
        Frames(2);
        var view = UIManager.Instance.GetView<UI_GodTask>();
        Assert.True(UIManager.Instance.IsStackView<UI_GodTask>());
        var item = Assert.Single(view.godTaskViews, a => a.gameObject.activeSelf);
        Program.Click(item.completeButton.gameObject);
        Frames(2);
        Assert.Equal(GodTaskStage.Completed, task.stage);
        Assert.Equal(1, TaskControl.I.CompleteTaskCount);
        return view;
    }

    [Fact]
    public void AGodTaskIsOfferedAcceptedTrackedAndRewarded()
    {
        var view = CompleteATask();
        Assert.Equal(1, PlayerControl.I.remainArtifctSelectTimes);
        Assert.True(view.choosePage.activeSelf);
        Assert.Single(view.chooseArtifctUIs, a => a.gameObject.activeSelf && a.nameText.text == "Crown");
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void AChosenArtifactActs()
    {
        var view = CompleteATask();
        var sun = ConfigTables.I.gods.First(a => a.name == "God_Sun");
        float max = PlayerControl.I.GetGodPowerMax(sun);
        Program.Click(view.chooseArtifctUIs.First(a => a.gameObject.activeSelf).gameObject);
        Frames(15);
        Assert.Equal("Artifact_Crown", Assert.Single(PlayerControl.I.currentArtifacts).config.name);
        Assert.Equal(0, PlayerControl.I.remainArtifctSelectTimes);
        Assert.True(view.basePage.activeSelf);
        // The crown raises every god's power limit by 5 for each society.
        Assert.Equal(max + 5 * SocietyControl.I.societies.Count, PlayerControl.I.GetGodPowerMax(sun));
        Assert.Single(UIManager.Instance.GetView<UI_LevelHud>().artifactItems, a => a.gameObject.activeSelf);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>The sandbox's tag after its faiths lists the artifacts, a button each; the tags are one choice, so a
    /// faith's tag then lists that faith's abilities again.</summary>
    [Fact]
    public void TheSandBoxArtifactTagListsTheArtifactsAndAFaithTagTakesItsPlace()
    {
        StartSeededLevel("Node_SandBox", 1);
        // The sandbox places its units while its loading bar shows, and its tags take no clicks until then.
        for (int i = 0; i < 10000 && Level.I.IsLoading; i++) Frames(1);
        Frames(60);
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        // A locked artifact's tip tells how to unlock it.
        string unlockWay = Config_LocalizedText.I.uiArtifactUnlockWay.Text.Text;
        string FirstButtonTip()
        {
            Program.Hover(hud.sandBoxAbilityGroup.GetComponentsInChildren<UIPart_AbilityButton>().First().EventTrigger.gameObject);
            Frames(2);
            return Program.Show();
        }
        Program.Click(hud.sandBoxToggles[hud.sandBoxFaiths.Count].gameObject);
        Frames(2);
        Assert.True(hud.isSelectArtifactTag);
        Assert.Equal(ConfigTables.I.artifacts.Count, hud.sandBoxAbilityGroup.GetComponentsInChildren<UIPart_AbilityButton>().Length);
        Assert.Contains(unlockWay, FirstButtonTip());
        var faith = hud.sandBoxFaiths.Last();
        Program.Click(hud.sandBoxToggles[hud.sandBoxFaiths.Count - 1].gameObject);
        Frames(2);
        Assert.False(hud.isSelectArtifactTag);
        Assert.False(hud.sandBoxToggles[hud.sandBoxFaiths.Count].isOn);
        Assert.Same(faith, hud.curSandBoxSelectFaith);
        Assert.DoesNotContain(unlockWay, FirstButtonTip());
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void AbilityFromHudActsOnHumansAndSpendsPowerThenRefusesForWantOfPower()
    {
        StartLevel();
        var sun = ConfigTables.I.gods.First(a => a.name == "God_Sun");
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        Play();
        var target = UnitControl.I.humanDict.Values.First();
        PointAt(target.unitLinker.GetCenterViewPos());
        var button = AbilityButton("GodAbility_SunBlessing");
        Program.Click(button.eventTrigger.gameObject);
        Frames(2);
        Assert.Equal("GodAbility_SunBlessing", hud.usingGodAbility.config.name);
        int targets = int.Parse(hud.useCountText.text);
        Input.TapKey(KeyCode.Return);
        Frames(90);
        Assert.Null(hud.usingGodAbility);
        Assert.Equal(10 - 6, PlayerControl.I.godPowers[sun], 1);
        Assert.Same(ConfigTables.I.faiths.First(a => a.IsOlympion), target.AttributeHandler.currentFaith);
        Assert.Equal(5 * targets, Level.I.olympianFaithPoint);
        // Ready again but short of power: the button shows its lack sign and a click starts nothing.
        for (int i = 0; i < 900 && !button.godAbility.CanUse; i++) Frames(1);
        Frames(1);
        Assert.True(button.powerLackSign.activeSelf);
        Program.Click(button.eventTrigger.gameObject);
        Frames(2);
        Assert.Null(hud.usingGodAbility);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void TutorialGuideTipsFollowTheirRules()
    {
        StartLevel();
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        string Shown() => string.Join(",", hud.guideTips.Where(a => a.gameObject.activeSelf)
            .Select(a => ConfigTables.I.guides.First(g => g.DisplayName.Text == a.text.text).guideType + (a.check.activeSelf ? "+" : "")));
        Play();
        Assert.Equal("Play+,GodInspire", Shown());
        // The blessing turns pagans (done) but inspires none of them, so the turn tip, which waits on the inspire tip, stays hidden.
        PointAt(UnitControl.I.humanDict.Values.First().unitLinker.GetCenterViewPos());
        Program.Click(AbilityButton("GodAbility_SunBlessing").eventTrigger.gameObject);
        Frames(2);
        Input.TapKey(KeyCode.Return);
        Frames(30);
        Assert.True(Level.I.CheckGuide(GuideType.TurnFaithHuman));
        Assert.Equal("Play+,GodInspire", Shown());
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ChoosingANewAbilityAddsIt()
    {
        StartLevel();
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        Assert.True(PlayerControl.I.AbilityNewTip);
        // The sun and sea gods both have abilities left: the view offers the gods first, then the chosen god's abilities.
        Program.Click(hud.godAbilityBtn.button.gameObject);
        Frames(2);
        var view = UIManager.Instance.GetView<UI_GodAbility>();
        Assert.True(view.chooseGodPage.activeSelf);
        Assert.Equal(2, view.chooseGodUIs.Count(a => a.gameObject.activeSelf));
        Program.Click(view.chooseGodUIs[view.curRefreshGods.FindIndex(a => a.name == "God_Sea")].gameObject);
        Frames(2);
        Assert.True(view.chooseAbilityPage.activeSelf);
        string tide = ConfigTables.I.godAbilities.First(a => a.name == "GodAbility_SeaTide").DisplayName.Text;
        var item = Assert.Single(view.chooseAbilityUIs, a => a.gameObject.activeSelf && a.nameText.text == tide);
        Program.Click(item.gameObject);
        Frames(15);
        Assert.Contains(PlayerControl.I.currentGodAbilities, a => a.config.name == "GodAbility_SeaTide");
        Assert.Equal(0, PlayerControl.I.remainAbilitySelectTimes);
        Assert.False(PlayerControl.I.AbilityNewTip);
        Assert.True(view.basicPage.activeSelf);
        // The choose page's header (its god and its refreshes) is not shown over the owned abilities.
        Assert.False(view.chooseRefreshBtn.gameObject.activeInHierarchy);
        Assert.False(view.chooseGodText.gameObject.activeInHierarchy);
        Program.Click(view.btnClose.gameObject);
        Frames(2);
        Assert.NotNull(AbilityButton("GodAbility_SeaTide"));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ChoosingTheSunGodsAbilitiesAndRefreshingShowTexts()
    {
        StartLevel();
        Program.Click(UIManager.Instance.GetView<UI_LevelHud>().godAbilityBtn.button.gameObject);
        Frames(2);
        var view = UIManager.Instance.GetView<UI_GodAbility>();
        var sun = view.curRefreshGods.Find(a => a.name == "God_Sun");
        Program.Click(view.chooseGodUIs[view.curRefreshGods.IndexOf(sun)].gameObject);
        Frames(2);
        // The refresh plays a script line other than the last one, so the god needs two.
        Program.Click(view.chooseRefreshBtn.gameObject);
        Frames(2);
        Assert.Equal(0, PlayerControl.I.remainAbilityRefreshTimes);
        Assert.StartsWith(sun.DisplayName.Text + "：", view.chooseGodText.text);
        var labels = view.GetComponentsInChildren<TMPro.TMP_Text>().Select(a => a.text).ToList();
        Assert.Contains(labels, a => a.Contains(sun.DisplayName.Text));
        // No term shape (e.g. "Text/uiRefresh_text") is shown.
        Assert.DoesNotContain(labels, a => System.Text.RegularExpressions.Regex.IsMatch(a, @"\w+/\w+_\w+"));
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>Adds faith points with the level's developer tool (LevelTest, under the scene's inactive Debug object).</summary>
    static void AddFaithPoints(string _faith, int _points)
    {
        var debug = Object.FindObjectsOfType<Transform>().Single(a => a.parent == null && a.Find("Debug") != null).Find("Debug");
        debug.GetComponent<LevelTest>().ModifyFaithPoint(ConfigTables.I.faiths.First(a => a.name == _faith), _points);
        Frames(5);
    }

    [Fact]
    public void ALevelEndsWhenThePaganFaithWinsAndPlayGoesOnAfterIt()
    {
        StartLevel();
        Play();
        AddFaithPoints("Faith_Pagan", Level.I.processNodeData.duration.TotalPaganFaith - 1);
        Assert.False(Level.I.IsGameOver);
        AddFaithPoints("Faith_Pagan", 1);
        Assert.True(Level.I.isFailed);
        Assert.False(Level.I.isVictory);
        var view = UIManager.Instance.GetView<UI_LevelOver>();
        Assert.True(UIManager.Instance.IsStackView<UI_LevelOver>());
        Assert.True(view.failedObj.activeSelf);
        Assert.False(view.victoryObj.activeSelf);
        Assert.Equal(Level.I.processNodeData.duration.faithRequests.Count, view.olympionStageSigns.Count(a => a.gameObject.activeSelf));
        Assert.Equal("6", view.maxHumanText.text);
        Assert.Equal(0, Level.currentTimeScale);
        // Continue closes the view and lets the over level run on; no more points are counted.
        Program.Click(view.continueButton.gameObject);
        Frames(30);
        Assert.False(UIManager.Instance.IsStackView<UI_LevelOver>());
        Assert.True(Level.currentTimeScale > 0);
        AddFaithPoints("Faith_Olympus", 1000);
        Assert.Equal(0, Level.I.olympianFaithPoint);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void AWonLevelReturnsToTheWorldMapWithItsReward()
    {
        StartLevel();
        Play();
        int coins = Samsara.I.faithCoin;
        var node = Samsara.I.samsaraNodes.Values.First(a => a.config.isBornUnlock);
        AddFaithPoints("Faith_Olympus", Level.I.processNodeData.duration.TotalFaith + 5);
        Assert.True(Level.I.isVictory);
        Assert.True(Samsara.I.isSuccessNode);
        var view = UIManager.Instance.GetView<UI_LevelOver>();
        Assert.True(view.victoryObj.activeSelf);
        Frames(70);
        // The faith bar fills over two seconds and marks every stage it passes finished.
        Assert.Equal(1, view.faithSlider.fillAmount, 3);
        Assert.All(view.olympionStageSigns.Where(a => a.gameObject.activeSelf), a => Assert.True(a.transform.Find("Finish").gameObject.activeSelf));
        Program.Click(view.backButton.gameObject);
        for (int i = 0; i < 600 && !UIManager.Instance.IsStackView<UI_RewardPopup>(); i++) Frames(1);
        Assert.Equal(Game.Stage.Samsara, Game.I.stage);
        var popup = UIManager.Instance.GetView<UI_RewardPopup>();
        Assert.True(UIManager.Instance.IsStackView<UI_RewardPopup>());
        Assert.Equal(node.config.GetRewardDes().Text, popup.title.text);
        Program.Click(popup.btnConfirm.gameObject);
        Frames(30);
        Assert.False(UIManager.Instance.IsStackView<UI_RewardPopup>());
        // The node is complete with three stars (no pagan stage was reached); its gains are the world map's.
        Assert.True(node.IsComplete);
        Assert.Equal(3, node.completeStar);
        Assert.Equal(coins + node.config.addFaithCoin + 2, Samsara.I.faithCoin);   // and a coin for each of its two faith stages
        Assert.All(node.config.unlockGods, a => Assert.True(Samsara.I.gods.ContainsKey(a)));
        Assert.Empty(PlayerLoop.exceptions);
    }
}
