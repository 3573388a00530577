using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Trade between the two tribes of a level started from the world map.</summary>
public class TradeTests : EngineTest
{
    /// <summary>A Random whose first Next() gives the chosen level seed.</summary>
    class SeedSource : System.Random
    {
        readonly int m_seed;
        public SeedSource(int _seed) { m_seed = _seed; }
        public override int Next() => m_seed;
    }

    public override void Dispose()
    {
        PlayerLoop.frameDuration = 1f / 30f;
        base.Dispose();
    }

    /// <summary>A trader of one tribe buys wood in its own market, carries it to the other tribe, where wood is
    /// dearer, and sells it into that market.</summary>
    [Fact(Skip = "needs a good nobody eats held above 100 in both markets with prices apart by tradePriceRatio; no such data is in the tree. Tried: trees in a Forest-only warm biome (a Temperature setting only Node_Forest uses); it made wood in the Forest only, but merely listing the new biome in ConfigTables.biomes changed the tutorial run (Level3Tests gathering test failed), and trade was still not reliable: runs are not repeatable; with seed 2 both tribes settle by the forest and hold wood alike; with seed 3 the trader's path request fails and HumanCycleBehavior_Work keeps landPathResult Failed, so that trader never asks again; a tribe often falls in war; a trader whose family has no money ends the trade at once")]
    public void TraderCarriesGoodsToTheOtherSocietysMarket()
    {
        System.Console.SetError(m_log);
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Game.I.samsaraObj = Object.Instantiate(Game.I.samsaraPrefab);
        Samsara.I.Create();
        SceneManager.LoadScene("3_Level");
        Frames(1);
        Level.I.processNodeData = new ProcessNodeData(ConfigTables.I.samsaraNodes.First(a => a.name == "Node_Forest"));
        Level.I.gods = Samsara.I.selectGods.Keys.ToList();
        Level.I.supplies = new System.Collections.Generic.List<Config_Supply>();
        Level.I.Create();
        Level.I.levelRandom = new SeedSource(2);
        Level.I.LevelGenerate();
        for (int i = 0; i < 10000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating); i++) Frames(1);
        PlayerLoop.frameDuration = 1f / 41f;
        Program.Click(UIManager.Instance.GetView<UI_LevelHud>().speedToggles[2].value.gameObject);

        // Wood is gathered in both tribes; the tribe holding more of it sells it where it is dearer. A trader is
        // caught once it has sold in the other tribe's market (money earned there) and before it is home again.
        Human trader = null;
        for (int i = 0; i < 200 && trader == null; i++)
        {
            Frames(100);
            trader = SocietyControl.I.societies.SelectMany(a => a.humans).FirstOrDefault(a =>
                a.tradeBehaviorHandler.stage != TradeStage.None && a.tradeBehaviorHandler.targetSocietyMoney > 0);
        }
        Assert.NotNull(trader);
        var handler = trader.tradeBehaviorHandler;
        Assert.Equal("Occupation_Trader", trader.occupationHandler.CurrentOccupation.name);
        Assert.Same(trader.Society, handler.sourceSociety);
        Assert.NotSame(handler.sourceSociety, handler.targetSociety);
        Assert.True(handler.targetSociety.resourceMarkets.Single(a => a.resource.name == "Resource_Wood").isFound);
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }
}
