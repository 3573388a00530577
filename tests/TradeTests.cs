using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Trade between the societies of a level started from the world map.</summary>
public class TradeTests : EngineTest
{
    /// <summary>The forest's two tribes gather wood, which nobody eats: once one tribe's market holds more than its
    /// people ask for and the other's less, a trader of the first buys wood cheap at home and sells it in the other's market.</summary>
    [Fact]
    public void TraderBuysCheapAtHomeAndSellsInTheOtherTribesMarket()
    {
        // A trader's takings in the other market are set only by a sale there.
        Human Trader() => SocietyControl.I.societies.SelectMany(a => a.humans).FirstOrDefault(a => a.unitLinker.tradeBehaviorHandler.targetSocietyMoney > 0);
        // Not every forest comes to trade in its first 30 days (a tribe may fall, the two may keep their different faiths,
        // or no one with money to invest is free to trade), so forests are played until one does.
        Human trader = null;
        foreach (int seed in new[] { 8, 9, 10, 5, 12, 1, 4, 2 }.TakeWhile(_ => trader == null))
        {
            PlayerLoop.Reset();
            StartSeededLevel("Node_Forest", seed);
            PlayFast();
            while (Level.I.hourTime < 30 * 24 && (trader = Trader()) == null) Frames(10);
        }
        Assert.NotNull(trader);
        var trade = trader.unitLinker.tradeBehaviorHandler;
        // His log tells both bargains: wood bought from his own tribe and sold to the other.
        string Partner(Config_Text _bargain) => trader.unitLinker.animalHandler.eventLogs.eventLogList.SelectMany(a => a.value)
            .Last(a => a.value.content == _bargain.Text.content).value.localizeStrings.Single(a => a.key == "3").value;
        Assert.Equal(trade.sourceSociety.DisplayName, Partner(Config_LocalizedText.I.logBuyGoods));
        Assert.Equal(trade.targetSociety.DisplayName, Partner(Config_LocalizedText.I.logSellGoods));
        // A trader's read has the Merchants tab, whose page names the tribe he trades with.
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        hud.StartRead(trader, false);
        Program.Click(Program.Find("UIManager(Clone)/UI_LevelHud(Clone)/infoPanelUI/Tabs/Merchants/Toggle"));
        Assert.Contains("merchantsTargetText/text2: " + trade.targetSociety.DisplayName, Program.Show());
        // The market page of the tribe that bought counts its goods.
        hud.StartRead(trade.targetSociety, false);
        Program.Click(Program.Find("UIManager(Clone)/UI_LevelHud(Clone)/infoPanelUI/Tabs/SocietyResources/Toggle"));
        Assert.Contains("societyResourceObj/resourceGroup/count: ", Program.Show());
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>Tribes on two islands that know sailing: a tribe's port builds a boat, and when the tribe goes to war its soldiers ask
    /// for the boat at the shore, board it and are carried over the water to the other tribe's island.</summary>
    [Fact]
    public void PortBoatCarriesSoldiersOverTheWaterToTheOtherIsland()
    {
        // Seed 11 settles the two forest tribes on two islands.
        StartSeededLevel("Node_Forest", 11);
        PlayFast();
        // Sailing, whose ability unlocks the port, is given as the level's own tech unlock gives it.
        foreach (var node in SocietyControl.I.societies.SelectMany(a => a.techNodes).Where(a => a.config.name == "TechNode_Sail")) node.Active();
        var lands = Map.I.multiLandPath;
        Ship Boat() => TrafficDispatchSystem.I.AllShip.FirstOrDefault(a => a.port != null);
        while (Level.I.hourTime < 480 && Boat() == null) Frames(10);
        var boat = Boat();
        var home = boat.port.Society;
        var other = SocietyControl.I.societies.Single(a => a != home);
        var island = lands.GetLandGroup(other.humans[0].PivotPos);
        // A land group is too deep for an assertion message, so the check is a plain condition.
        Assert.True(island != lands.GetLandGroup(home.humans[0].PivotPos), "the tribes share an island");

        home.ModifyIntimacy(other, -100);
        home.ModifyMood(other, -100);
        bool aboard = false;
        float start = Level.I.hourTime;
        while (Level.I.hourTime < start + 480 && !home.GetSoilders().Any(a => lands.GetLandGroup(a.PivotPos) == island))
        {
            if (!aboard && home.GetSoilders().Any(a => a.unitLinker.Container == boat))
            {
                aboard = true;
                // The boat's Ship page lists its passengers.
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(boat, false);
                Program.Click(Program.Find("UIManager(Clone)/UI_LevelHud(Clone)/infoPanelUI/Tabs/Ship/Toggle"));
                Assert.Matches(@"shipTripObj/unit\d+/text2: On board", Program.Show());
            }
            Frames(10);
        }
        Assert.True(aboard);
        Assert.Contains(home.GetSoilders(), a => lands.GetLandGroup(a.PivotPos) == island);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>The trader's walk to the other tribe: a block search asked to end near a point (here within 16 cells)
    /// ends within that distance, also when the point lies blocks away from the nearest block it reaches.</summary>
    [Fact]
    public void BlockSearchWithANearDistanceEndsWithinIt()
    {
        var search = new HPAStarAsync("Open", new Vector2Int(128, 64), _ => false, _ => 30);
        search.InitPortalsAsync(new System.Progress<float>()).Wait();
        search.InitPortalPathsAsync(new System.Progress<float>()).Wait();
        var result = search.FindPath(0, new Vector2Int(40, 24), new Vector2Int(88, 24), new Vector2Int(16, 16), false);
        Assert.Equal(PathResultType.Success, result.result);
        Assert.InRange(result.path[^1].x, 72, 104);
    }
}
