using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Rituals and collective prayer, natural disasters and wars in a level started from the world map.</summary>
public class SystemsATests : EngineTest
{
    /// <summary>Boots to the main menu, starts the tutorial node as the world map's start button does, and lets time run.</summary>
    void StartLevel()
    {
        StartTutorialLevel();
        Input.TapKey(KeyCode.Alpha1);
        Frames(10);
    }

    /// <summary>No exception was thrown or logged from the named classes (faults elsewhere belong to other jobs).</summary>
    void AssertNoFaultIn(params string[] _classes)
    {
        string faults = string.Join("\n", PlayerLoop.exceptions) + m_log;
        Assert.All(_classes, a => Assert.DoesNotContain("at " + a + ".", faults));
    }

    /// <summary>Gains the ability (as the ability choice does) and casts it from its HUD button on the map position.</summary>
    static void CastAt(string _ability, Vector3 _world)
    {
        PlayerControl.I.ActiveGodAbility(ConfigTables.I.godAbilities.First(a => a.name == _ability));
        Frames(2);
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        Input.SetMousePosition(PlayerControl.I.mainCamera.WorldToScreenPoint(_world));
        ((UnityEngine.EventSystems.IPointerEnterHandler)hud.bgEventTrigger).OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        var button = hud.godAbilitiesBoxs.SelectMany(a => a.godAbilities).First(a => a.gameObject.activeInHierarchy && a.godAbility?.config.name == _ability);
        Program.Click(button.eventTrigger.gameObject);
        Frames(2);
        Assert.Equal(_ability, hud.usingGodAbility.config.name);
        Input.TapKey(KeyCode.Return);
        Frames(2);
        Assert.Null(hud.usingGodAbility);
    }

    /// <summary>A storm cast on the humans strikes those in its range each hour, then blows over after its duration.</summary>
    [Fact]
    public void StormFromGodAbilityHarmsHumansInRangeThenEnds()
    {
        StartLevel();
        var target = UnitControl.I.humanDict.Values.First();
        Vector2 center = target.PivotPos;
        CastAt("GodAbility_SeaStorm", target.unitLinker.GetCenterViewPos());
        var storm = Assert.Single(NaturalDisasterControl.I.naturalDisasters);
        Assert.Equal("NaturalDisaster_Storm", storm.config.name);
        Assert.True((storm.currentPos - center).magnitude < 2);
        float start = Level.I.hourTime;
        // Humans walk on meanwhile (fast); the one it was cast on is held in place, as a unit busy with a skill.
        target.unitLinker.moveBehaviorHandler.busyCounter++;
        for (int i = 0; i < 20000 && !storm.isOver; i++) Frames(10);
        Assert.True(storm.isOver);
        Assert.Empty(NaturalDisasterControl.I.naturalDisasters);
        Assert.True(Level.I.hourTime - start >= storm.config.hourDuration);
        Assert.True(target.LifeStatus != LifeStatus.Alive || target.AttributeHandler.Health < target.AttributeHandler.HealthMax);
        AssertNoFaultIn("NaturalDisaster");
    }

    /// <summary>A rite cast beside the tribe calls its humans to pray around it; once their prayer hours fill it, it ends and rewards each one praying.</summary>
    [Fact]
    public void RitualFromGodAbilityGathersPrayersAndRewardsThemOnCompletion()
    {
        StartLevel();
        int humans = UnitControl.I.humanDict.Count;
        CastAt("GodAbility_SunRitual", UnitControl.I.humanDict.Values.First().unitLinker.GetCenterViewPos() + new Vector3(3, 0, 0));
        var ritual = Assert.Single(UnitControl.I.ritualDict.Values);
        Assert.NotNull(ritual.unitLinker.unitViewHandler.unitView as RitualView);
        int called = 0;
        for (int i = 0; i < 20000 && ritual.LifeStatus == LifeStatus.Alive; i++)
        {
            called = System.Math.Max(called, ritual.unitDatas.Count);
            Frames(10);
        }
        Assert.Equal(humans, called);
        Assert.True(ritual.IsComplete);
        Assert.Empty(UnitControl.I.worldRituals[Config_Level.I.mainWorld]);
        Assert.Empty(ritual.unitDatas);
        // Each one standing at their place when it completes earns 5 faith (the rite's reward).
        Frames(30);
        Assert.InRange(Level.I.olympianFaithPoint, 5, 5 * humans);
        Assert.Equal(0, Level.I.olympianFaithPoint % 5);
        AssertNoFaultIn("Ritual", "RitualView", "PersonalBehaviorHandler");
    }
}
