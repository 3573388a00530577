using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Trade between the societies of a level started from the world map.</summary>
public class TradeTests : EngineTest
{
    /// <summary>Two settled tribes on trading terms: a trader buys a good where it is cheap at home and sells it in
    /// the other tribe's market, where it is dear.</summary>
    [Fact]
    public void TraderBuysCheapAtHomeAndSellsInTheOtherTribesMarket()
    {
        // The level's one good, berries, is eaten as soon as it is bought; the test brings a good nobody eats.
        Config_Resource cloth = null;
        StartSeededLevel("Node_Forest", 2, () =>
        {
            cloth = Object.Instantiate(ConfigTables.I.resources[0]);
            cloth.name = "Resource_TestCloth";
            cloth.index = ConfigTables.I.resources.Max(a => a.index) + 1;
            cloth.isFood = false;
            cloth.basePrice = 10;
            cloth.normalPriceStock = 100000;
            ConfigTables.I.resources.Add(cloth);
        });
        PlayFast();
        var societies = SocietyControl.I.societies;
        for (int i = 0; i < 3000 && !societies.All(a => a.isSettleDown); i++) Frames(10);
        var home = societies[0];
        var partner = societies[1];
        home.resourceMarkets[cloth.index].PutIn(20000);
        partner.resourceMarkets[cloth.index].PutIn(150);
        foreach (var family in home.families) family.money += 3000;
        foreach (var (a, b) in new[] { (home, partner), (partner, home) })
        {
            a.ModifyIntimacy(b, -a.GetIntimacyToSociety(b));
            a.ModifyMood(b, -a.GetMoodToSociety(b));
        }

        for (int i = 0; i < 3000 && partner.resourceMarkets[cloth.index].existingQuantity <= 150; i++) Frames(10);
        Assert.True(partner.resourceMarkets[cloth.index].existingQuantity > 150);
        Assert.True(home.resourceMarkets[cloth.index].existingQuantity < 20000);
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
