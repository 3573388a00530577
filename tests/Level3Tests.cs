using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

public class Level3Tests : EngineTest
{
    readonly System.IO.StringWriter m_log = new System.IO.StringWriter();
    readonly ITestOutputHelper m_out;
    public Level3Tests(ITestOutputHelper _out) { m_out = _out; }

    /// <summary>A Random whose first Next() gives the chosen level seed.</summary>
    class SeedSource : System.Random
    {
        readonly int m_seed;
        public SeedSource(int _seed) { m_seed = _seed; }
        public override int Next() => m_seed;
    }

    /// <summary>Boots to the main menu, creates the world map and starts the tutorial node the way its start
    /// button's scene switch does, with the level seed drawn as _seed (a fixed seed gives a fixed map).</summary>
    void StartLevel(int _seed)
    {
        System.Console.SetError(m_log);
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Game.I.samsaraObj = Object.Instantiate(Game.I.samsaraPrefab);
        Samsara.I.Create();
        var node = ConfigTables.I.samsaraNodes.First(a => a.isBornUnlock);
        SceneManager.LoadScene("3_Level");
        Frames(1);
        Level.I.processNodeData = new ProcessNodeData(node);
        Level.I.gods = Samsara.I.selectGods.Keys.ToList();
        Level.I.supplies = new System.Collections.Generic.List<Config_Supply>();
        Level.I.Create();
        Level.I.levelRandom = new SeedSource(_seed);
        Level.I.LevelGenerate();
        for (int i = 0; i < 10000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating); i++) Frames(1);
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    static int SEED => int.Parse(System.Environment.GetEnvironmentVariable("SEED") ?? "1234");

    public override void Dispose()
    {
        PlayerLoop.frameDuration = 1f / 30f;
        base.Dispose();
    }

    [Fact]
    public void Diag()
    {
        StartLevel(SEED);
        PlayerLoop.frameDuration = 1f / 41f;
        UIManager.Instance.GetView<UI_LevelHud>().speedToggles[2].value.isOn = true;
        Level.I.targetTimeScale = 20;
        var sb = new System.Text.StringBuilder();
        int lastDay = -1; int lastHour = -1;
        for (int f = 0; f < 1500; f++)
        {
            Frames(1);
            if ((int)Level.I.hourTime != lastHour && Level.I.dayTime < 3)
            {
                lastHour = (int)Level.I.hourTime;
                var h = UnitControl.I.humanDict.Values.First();
                var w = h.humanBehaviorHandler.workCycleBehavior;
                sb.AppendLine($"   h{lastHour} {h.humanBehaviorHandler.currentStateType} pos {h.PivotPos} tgt {w.resourceNodeTarget?.PivotPos} mbd {h.humanBehaviorHandler.maxBehaviorDistance} occ {h.occupationHandler.CurrentOccupation.name} busy {h.unitLinker.moveBehaviorHandler.busyCounter} path {h.unitLinker.moveBehaviorHandler.path?.Count} ord {string.Join(">", h.animalHandler.orderHandlers.Select(a => a.GetType().Name + ":" + (a is HumanBehaviorHandler || a is MoveBehaviorHandler ? "" : a.Execute().ToString())))} soc {h.humanBehaviorHandler.socialCycleBehavior.socialTarget?.DisplayName}/{h.humanBehaviorHandler.socialCycleBehavior.socialBehavior?.name}");
            }
            if (Level.I.dayTime != lastDay)
            {
                lastDay = Level.I.dayTime;
                var soc = SocietyControl.I.societyDict.Values.FirstOrDefault();
                sb.AppendLine($"day {lastDay} humans {UnitControl.I.humanDict.Count} alive {UnitControl.I.humanDict.Values.Count(a => a.LifeStatus == LifeStatus.Alive)} nodes {UnitControl.I.resourceNodeDict.Count} societies {SocietyControl.I.societyDict.Count} families {soc?.families.Count} settle {soc?.isSettleDown}");
                if (soc != null) sb.AppendLine("  market " + string.Join(",", soc.resourceMarkets.Where(a => a != null).Select(a => a.resource.name + "=" + a.existingQuantity)) + " buildings " + soc.occupyBuildings.Count + " maxocc " + string.Join(",", soc.maxOccupationDict.Select(a => a.Key.name + a.Value)) + " adults " + soc.adults.Count);
                foreach (var h in UnitControl.I.humanDict.Values)
                    sb.AppendLine($"  {h.DisplayName} {h.LifeStatus} age {h.attributeHandler.age} hungry {h.attributeHandler.hungry} occ {h.occupationHandler.CurrentOccupation.name} fam {h.Family?.id} money {h.Family?.money} res {string.Join(",", h.Family?.resourceDict.Select(a => a.Key.name + a.Value) ?? new string[0])} state {h.humanBehaviorHandler.currentStateType} canwork {(h.LifeStatus == LifeStatus.Alive ? HumanCycleBehavior_Work.CanWork(h, null, ConfigTables.I.occupations[1].workBehaviors[0]) : false)} hs {h.unitLinker.GetHourSpeed()} wh {h.humanBehaviorHandler.workHour} pos {h.PivotPos} couple {h.unitLinker.socialBehaviorHandler.coupleRelationships.Count} preg {h.animalHandler.IsPregnancy} tgt {h.humanBehaviorHandler.workCycleBehavior.resourceNodeTarget?.PivotPos}");
            }
        }
        m_out.WriteLine(sb.ToString());
        var log = m_log.ToString();
        m_out.WriteLine(log.Length > 20000 ? log.Substring(0, 20000) : log);
    }
}
