using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A level living on: food, work, families and buildings.</summary>
public class Level3Tests : EngineTest
{

    void StartLevel(int _seed)
    {
        StartSeededLevel("Node_Tutorial", _seed);
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    [Fact]
    public void HumansGatherFoodWorkForPayAndEat()
    {
        StartLevel(1234);
        PlayFast();
        int eaten = 0;
        foreach (var human in UnitControl.I.humanDict.Values)
            human.unitLinker.AddListener<Config_Resource>(UnitEventType.Eat, _food => eaten++);
        var society = SocietyControl.I.societyDict.Values.Single();
        var berry = ConfigTables.I.foodResources.Single();
        Frames(1500);
        Assert.True(Level.I.dayTime >= 2);
        Assert.Contains(society.humans, a => a.occupationHandler.CurrentOccupation.workBehaviors.Any(b => b.behaviorType == OccupationBehaviorType.CollectResource));
        Assert.True(society.resourceMarkets[berry.index].isFound);   // gathered berries went to the market
        Assert.Contains(society.families, a => a.money > 0);
        Assert.True(eaten > 0);
        // A hit or a shown buff opens the unit's world panel.
        var viewHandler = society.humans.First().unitLinker.unitViewHandler;
        viewHandler.TryOpenUnitPanel();
        Frames(2);
        Assert.NotNull(viewHandler.unitPanel);
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    [Fact]
    public void FamiliesPlaceAHouseBuildersFinishItAndItsPanelOpens()
    {
        StartLevel(1234);
        PlayFast();
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        var society = SocietyControl.I.societyDict.Values.Single();
        // A family places an unbuilt wild house; the society's builder walks to it and builds it up.
        Building house = null;
        bool builderOnIt = false;
        for (int i = 0; i < 3000 && (house == null || !house.isBuildComplete); i++)
        {
            Frames(1);
            // A family that is given a planned residence leaves its wild house, built or not; the test then follows another.
            if (house != null && !house.isBuildComplete && !society.families.Any(a => a.wildHouse == house))
                (house, builderOnIt) = (null, false);
            // A family may also move into a house another family left, already built.
            house ??= society.families.Select(a => a.wildHouse).FirstOrDefault(a => a != null && !a.isBuildComplete);
            builderOnIt |= house != null && !house.isBuildComplete && society.humans.Any(a => a.humanBehaviorHandler.workCycleBehavior.buildingTarget == house);
        }
        Assert.True(builderOnIt);
        Assert.True(house.isBuildComplete);
        Assert.Contains(house, society.occupyBuildings);
        // Time stops while the panels are read: as it runs, families leave their wild houses for the society's planned residences.
        Program.Click(hud.speedToggles[0].value.gameObject);
        // The HUD's human counter reads a member of the owning family, its family label opens the family, its house label the house.
        var family = society.families.Single(a => a.House == house);
        for (int i = 0; i < 6 && (PlayerControl.I.CurrentReadable as Human)?.unitLinker.GetFamily() != family; i++)
        {
            Program.Click(hud.humanUI.EventTrigger.gameObject);
            Frames(30);
        }
        var tabs = hud.infoPanelUI.tabPageGroup.pageDatas;
        Program.Click(tabs.First(a => a.type == TabPageType.Human).tabToggle.gameObject);
        Frames(30);
        Program.Click(hud.infoPanelUI.familyLabel.EventTrigger.gameObject);
        Frames(30);
        Assert.Same(family, hud.infoPanelUI.target);
        Program.Click(tabs.First(a => a.type == TabPageType.Family).tabToggle.gameObject);
        Frames(30);
        Program.Click(hud.infoPanelUI.houseLabel.EventTrigger.gameObject);
        Frames(30);
        Assert.Same(house, hud.infoPanelUI.target);
        Program.Click(tabs.First(a => a.type == TabPageType.Building).tabToggle.gameObject);
        Frames(30);
        string shown = Program.Show();
        Assert.Contains("infoPanelUI/nameText: " + house.unitLinker.GetFullName(), shown);
        Assert.Contains($"infoPanelUI/healthText: Healthy ({house.attributeHandler.Health}/", shown);
        Assert.Contains("infoPanelUI/Pages/Building/buildingLabel/text2: " + family.DisplayName, shown);
        Assert.DoesNotContain("LocalizeText", shown);   // interpolated names show their text
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    /// <summary>A feast started from the panel of a blessed society's house, picked on the map, calls the society's humans near it;
    /// after its 24 hours it ends and each one there earns 5 faith (the feast's reward), while the house shows its gathering panel.</summary>
    [Fact]
    public void GatheringAtAHouseCallsHumansRunsItsHoursAndRewardsThem()
    {
        StartLevel(1234);
        PlayFast();
        var society = SocietyControl.I.societyDict.Values.Single();
        GodPowersTests.BlessSettlers(4);
        Building house = null;
        for (int i = 0; i < 30000 && house == null; i++)
        {
            Frames(1);
            house = society.families.Select(a => a.buildingArea?.building).FirstOrDefault(a => a != null && a.isBuildComplete);
        }
        Assert.True(house.IsCanGathering);
        int rewarded = -1;
        Level.I.LevelLinker.OnHoldGatheringComplete += _units => rewarded = _units.Count;
        int faith = Level.I.olympianFaithPoint;
        // The house is picked on the map; its Gathering tab starts the feast.
        var panel = UIManager.Instance.GetView<UI_LevelHud>().infoPanelUI;
        PickOnMap(house);
        Frames(2);
        Assert.Same(house, panel.target);
        Program.Click(panel.tabPageGroup.pageDatas.First(a => a.type == TabPageType.Gathering).tabToggle.gameObject);
        Frames(2);
        Assert.False(panel.gatheringCdText.gameObject.activeInHierarchy);   // ready: no cool-down shows
        Assert.True(panel.startGatheringButton.gameObject.activeInHierarchy);
        Program.Click(panel.startGatheringButton.gameObject);
        Assert.True(house.isGathering);
        float start = house.gatheringStartTime;
        int called = 0;
        bool panelShown = false;
        for (int i = 0; i < 20000 && house.isGathering; i++)
        {
            called = System.Math.Max(called, house.gatheringData.unitDatas.Count);
            panelShown |= house.unitLinker.unitViewHandler.gatheringPanel != null;
            Frames(10);
        }
        Assert.False(house.isGathering);
        Assert.True(Level.I.hourTime - start >= house.config.gathering.duration);
        Assert.True(called > 0);
        Assert.InRange(rewarded, 1, called);
        Assert.Empty(house.gatheringData.unitDatas);
        Frames(30);
        Assert.Equal(faith + 5 * rewarded, Level.I.olympianFaithPoint);
        Assert.True(panelShown);
        Assert.False(house.IsGatheringReady);   // the hold interval runs from its end
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    /// <summary>A settled society whose families outgrow their wild houses plans a residence area; its families take
    /// lots there, their houses placed on them count among the society's buildings; the builder builds a house and
    /// its family rests in it.</summary>
    [Fact]
    public void SocietyPlansAResidenceAreaWhoseHousesAreBuiltAndRestedIn()
    {
        StartLevel(1234);
        PlayFast();
        var society = SocietyControl.I.societyDict.Values.Single();
        BuildingArea lot = null;
        for (int i = 0; i < 300 && lot == null; i++)
        {
            Frames(10);
            lot = society.planningAreas.Where(a => a.config.specialFlag.HasFlag(Config_SocietyPlanningArea.SpecialFlag.Residence))
                .SelectMany(a => a.buildingAreas).FirstOrDefault(a => a.building != null && a.familyOwner != null && society.occupyBuildings.Contains(a.building));
        }
        Assert.NotNull(lot);
        Assert.True(society.isSettleDown);
        Assert.Contains(lot.familyOwner, society.families);
        Assert.Same(lot.building, lot.familyOwner.House);
        // The society's builder builds the house, and a family living there rests in it.
        var house = lot.building;
        UnitBase rester = null;
        house.unitLinker.AddListener<UnitBase>(UnitEventType.RestInThis, _human => rester = _human);
        for (int i = 0; i < 600 && rester == null; i++)
            Frames(10);
        Assert.True(house.isBuildComplete);
        Assert.Same(house, rester.unitLinker.GetFamily().House);   // the family living there (a marriage may merge families)
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }
}
