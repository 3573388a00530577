using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>God powers and goals in a level started from the world map, as LevelTests starts it.</summary>
public class GodPowersTests : EngineTest
{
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
}
