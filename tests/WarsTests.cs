using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Wars between societies in a level started from the world map.</summary>
public class WarsTests : EngineTest
{

    /// <summary>A god's crusade cast on the believers' city sends its soldiers, gathered under their captains, against the pagan tribe: they fight, and one side or the other falls.</summary>
    [Fact]
    public void CrusadeSendsSoldiersToFightAndKillTheOtherSociety()
    {
        // The forest node settles a pagan tribe and a tribe of believers apart from it; seed 9 puts them on one land.
        Society believers = null, pagans = null;
        // The crusade is aimed at a grid of the believers that the pagans' ground does not overlap.
        MapGrid Aim() => believers.ViewGrids.FirstOrDefault(a => a.society == believers && !pagans.ViewGrids.Contains(a));
        // Either side may fall: a kill by a unit is counted on both.
        int led = 0, killed = 0;
        // A forest is played again when its war can't show both: children are born with no faith, and in about a third of
        // forests they outnumber the believers, whose tribe then leaves the sun, before it hires its second soldier; in
        // others its families drift apart until it breaks up (a broken tribe keeps its faith, but the game no longer counts
        // it among the Olympian societies); and a captain recruits only soldiers within 2 cells of him, so two soldiers that
        // never meet may fight it out unled.
        for (int attempt = 0; attempt < 10 && (led == 0 || killed == 0); attempt++)
        {
            PlayerLoop.Reset();
            StartSeededLevel("Node_Forest", 9);
            Input.TapKey(KeyCode.Alpha1);
            believers = SocietyControl.I.societies.Single(a => a.currentFaith != null && a.currentFaith.IsOlympion);
            pagans = SocietyControl.I.societies.Single(a => a != believers);
            for (int i = 0; i < 20000 && SocietyControl.I.OlympionSocieties.Contains(believers) && (believers.GetSoilders().Count < 2 || Aim() == null); i++) Frames(10);
            if (!SocietyControl.I.OlympionSocieties.Contains(believers))
                continue;
            var soldiers = believers.GetSoilders();
            Assert.True(soldiers.Count >= 2);
            var victims = pagans.humans.ToList();

            PlayerControl.I.ActiveGodAbility(ConfigTables.I.godAbilities.First(a => a.name == "GodAbility_SunCrusade"));
            Frames(2);
            var hud = UIManager.Instance.GetView<UI_LevelHud>();
            var grid = Aim().CenterPointPos;
            Input.SetMousePosition(PlayerControl.I.mainCamera.WorldToScreenPoint(new Vector3(grid.x, 0, grid.y)));
            ((UnityEngine.EventSystems.IPointerEnterHandler)hud.bgEventTrigger).OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            Program.Click(hud.godAbilitiesBoxs.SelectMany(a => a.godAbilities).First(a => a.gameObject.activeInHierarchy && a.godAbility?.config.name == "GodAbility_SunCrusade").eventTrigger.gameObject);
            Frames(2);
            Input.TapKey(KeyCode.Return);
            Frames(2);
            Assert.All(soldiers, a => Assert.Equal(WarTask.WarAttack, a.warBehaviorHandler.Task));
            Assert.All(soldiers, a => Assert.Same(pagans, a.warBehaviorHandler.CommanderTargetSociety));

            led = killed = 0;
            foreach (var unit in soldiers.Concat(victims))
                unit.unitLinker.AddListener<UnitBase>(UnitEventType.DeadByUnit, _ => killed++);
            for (int i = 0; i < 20000 && soldiers.Any(a => a.warBehaviorHandler.Task != WarTask.None) && (killed == 0 || led == 0); i++)
            {
                var lead = soldiers.FirstOrDefault(a => a.warBehaviorHandler.leadUnits.Count > 0);
                if (led == 0 && lead != null)
                {
                    // The leader's Army page lists the soldiers it leads.
                    hud.StartRead(lead, false);
                    Program.Click(Program.Find("UIManager(Clone)/UI_LevelHud(Clone)/infoPanelUI/Tabs/Army/Toggle"));
                    Assert.Contains("Pages/Army/armyGroup/count: ", Program.Show());
                }
                led = System.Math.Max(led, soldiers.Max(a => a.warBehaviorHandler.leadUnits.Count));
                Frames(10);
            }
        }
        Assert.True(led > 0);
        Assert.True(killed > 0);
        Assert.Empty(PlayerLoop.exceptions);
    }
    /// <summary>A society sends soldiers against another only when its intimacy and its mood toward it both allow war:
    /// cross but hostile tribes stay home, angry and hostile ones march.</summary>
    [Fact]
    public void SocietiesInvadeOnlyWhenHostileAndAngry()
    {
        StartSeededLevel("Node_Forest", 2);
        PlayFast();
        var believers = SocietyControl.I.societies.Single(a => a.currentFaith != null && a.currentFaith.IsOlympion);
        var pagans = SocietyControl.I.societies.Single(a => a != believers);
        // Soldiers march only on a society that holds land.
        for (int i = 0; i < 20000 && (believers.GetSoilders().Count < 1 || pagans.occupyGrids.Count == 0); i++) Frames(10);
        Assert.Equal("Intimacy_Hostile", believers.GetIntimacyConfigToSociety(pagans).name);

        // Cross (a normal mood): no soldier leaves.
        believers.ModifyMood(pagans, -10);
        float start = Level.I.hourTime;
        while (Level.I.hourTime < start + 3) Frames(10);
        Assert.DoesNotContain(believers.GetSoilders(), a => a.warBehaviorHandler.Task == WarTask.WarAttack);

        // Angry as well: soldiers are sent against the pagans.
        believers.ModifyMood(pagans, -30);
        start = Level.I.hourTime;
        while (Level.I.hourTime < start + 3) Frames(10);
        Assert.Contains(believers.GetSoilders(), a => a.warBehaviorHandler.Task == WarTask.WarAttack && a.warBehaviorHandler.CommanderTargetSociety == pagans);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>A soldier who marries into the other family of his tribe leaves it one family, and it falls: he ends in a
    /// family with no society and is no soldier any more, so he no longer searches the fallen tribe's guards.</summary>
    [Fact]
    public void ASoldierWhoseTribeFallsAsHeMarriesStopsGuarding()
    {
        StartSeededLevel("Node_Forest", 2);
        PlayFast();
        Human Soldier() => SocietyControl.I.societies.SelectMany(a => a.GetSoilders()).FirstOrDefault(a => a.Family.GetUnits().Count == 1);
        for (int i = 0; i < 20000 && Soldier() == null; i++) Frames(10);
        var soldier = Soldier();
        var tribe = soldier.Society;
        var bride = tribe.families.First(a => a != soldier.Family).FamilyHead;
        // The tribe's other families leave it first, so that the marriage leaves it one.
        foreach (var family in tribe.families.Where(a => a != soldier.Family && a != bride.Family).ToList()) tribe.RemoveFamily(family);
        bride.unitLinker.socialBehaviorHandler.Social(soldier, Config_Level.I.marryBehavior);
        Assert.False(tribe.isAlive);
        Assert.Null(soldier.Society);
        Assert.True(soldier.occupationHandler.CurrentOccupation.IsEmpty);
        float start = Level.I.hourTime;
        while (Level.I.hourTime < start + 24) Frames(10);
        Assert.DoesNotContain("NullReferenceException", m_log.ToString());
    }
}
