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

    /// <summary>A trader of one tribe buys goods in its own market, carries them to the other tribe and sells them into that market.</summary>
    [Fact(Skip = "unfinished: in the forest level both markets stay empty (berries are eaten) and no idle adult takes the trader job")]
    public void TraderCarriesGoodsToTheOtherSocietysMarket()
    {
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
        Input.TapKey(KeyCode.Alpha1);
        var source = SocietyControl.I.societies.Single(a => a.currentFaith == null || !a.currentFaith.IsOlympion);
        var target = SocietyControl.I.societies.Single(a => a != source);
        // The trader's job is locked behind technology; the source tribe has it unlocked.
        source.societyLinker.unlockOccupations.Add(ConfigTables.I.occupations.First(a => a.name == "Occupation_Trader"));

        Human trader = null;
        for (int i = 0; i < 3000 && trader == null; i++)
        {
            Frames(10);
            trader = source.humans.FirstOrDefault(a => a.tradeBehaviorHandler.targetSociety == target && a.tradeBehaviorHandler.targetSocietyMoney > 0);
        }
        Assert.NotNull(trader);
        Assert.Empty(PlayerLoop.exceptions);
    }
}
