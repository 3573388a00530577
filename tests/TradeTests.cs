using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Trade between the societies of a level started from the world map.</summary>
public class TradeTests : EngineTest
{
    /// <summary>Two settled tribes on trading terms, each with a good that is cheap at home and dear in the other
    /// tribe: a trader buys one where it is cheap and sells it in the other tribe's market.</summary>
    [Fact]
    public void TraderBuysCheapAtHomeAndSellsInTheOtherTribesMarket()
    {
        // The level's one good, berries, is eaten as soon as it is bought; the test brings goods nobody eats.
        var cloths = new Config_Resource[2];
        StartSeededLevel("Node_Forest", 9, () =>
        {
            for (int g = 0; g < 2; g++)
            {
                var cloth = cloths[g] = Object.Instantiate(ConfigTables.I.resources[0]);
                cloth.name = "Resource_TestCloth" + g;
                cloth.index = ConfigTables.I.resources.Max(a => a.index) + 1;
                cloth.isFood = false;
                cloth.basePrice = 10;
                cloth.normalPriceStock = 100000;
                ConfigTables.I.resources.Add(cloth);
            }
        });
        PlayFast();
        var societies = SocietyControl.I.societies;
        for (int i = 0; i < 3000 && !societies.All(a => a.isSettleDown); i++) Frames(10);
        // Tribe g is the home of cloth g. Either tribe may lose its free hands or its families first, so a trade
        // either way counts.
        var tribes = societies.Take(2).ToArray();
        ResourceMarketData Market(int _tribe, int _cloth) => tribes[_tribe].resourceMarkets[cloths[_cloth].index];
        for (int g = 0; g < 2; g++)
        {
            Market(g, g).PutIn(20000);
            Market(1 - g, g).PutIn(150);
            tribes[g].ModifyMood(tribes[1 - g], -tribes[g].GetMoodToSociety(tribes[1 - g]));
        }
        // The families are kept in money to invest, and the tribes are held as strangers, the intimacy that
        // carries the Trade flag with a normal mood; their meetings would otherwise soon make them close.
        void TradingTerms()
        {
            for (int g = 0; g < 2; g++)
            {
                foreach (var family in tribes[g].families) family.money = Mathf.Max(family.money, 3000);
                var relation = tribes[g].GetRelationshipAndRefresh(tribes[1 - g]);
                relation.cultivateIntimacy -= relation.totalIntimacy;
                relation.totalIntimacy = 0;
            }
        }

        int Sold() => Enumerable.Range(0, 2).FirstOrDefault(g => Market(1 - g, g).existingQuantity > 150, -1);
        for (int i = 0; i < 3000 && Sold() < 0; i++) { TradingTerms(); Frames(10); }
        int sold = Sold();
        Assert.True(sold >= 0);
        Assert.True(Market(sold, sold).existingQuantity < 20000);
        // The market page of the tribe counts its goods.
        UIManager.Instance.GetView<UI_LevelHud>().StartRead(tribes[sold], false);
        Program.Click(Program.Find("UIManager(Clone)/UI_LevelHud(Clone)/infoPanelUI/Tabs/SocietyResources/Toggle"));
        Assert.Contains("societyResourceObj/resourceGroup/count: ", Program.Show());
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>Tribes on two islands that know sailing: a tribe's port builds a boat, and when the tribe goes to war its soldiers ask
    /// for the boat at the shore, board it and are carried over the water to the other tribe's island.</summary>
    [Fact]
    public void PortBoatCarriesSoldiersOverTheWaterToTheOtherIsland()
    {
        // Seed 26 settles the two forest tribes on two islands.
        StartSeededLevel("Node_Forest", 26);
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
        Assert.NotEqual(island, lands.GetLandGroup(home.humans[0].PivotPos));

        home.ModifyIntimacy(other, -100);
        home.ModifyMood(other, -100);
        bool aboard = false;
        float start = Level.I.hourTime;
        while (Level.I.hourTime < start + 96 && !home.GetSoilders().Any(a => lands.GetLandGroup(a.PivotPos) == island))
        {
            if (!aboard && home.GetSoilders().Any(a => a.unitLinker.Container == boat))
            {
                aboard = true;
                // The boat's Ship page lists its passengers.
                UIManager.Instance.GetView<UI_LevelHud>().StartRead(boat, false);
                Program.Click(Program.Find("UIManager(Clone)/UI_LevelHud(Clone)/infoPanelUI/Tabs/Ship/Toggle"));
                Assert.Matches(@"shipTripObj/unit\d/text2: On board", Program.Show());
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
