using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The level's other screens (genealogy, ranking and search, rename) and the developer tools, in a level started from the world map.</summary>
public class ScreensTests : EngineTest
{
    void StartLevel()
    {
        StartTutorialLevel();
    }

    void NoErrors()
    {
        Assert.Empty(PlayerLoop.exceptions);
        Assert.DoesNotContain("Exception:", m_log.ToString());
    }

    const string Hud = "UIManager(Clone)/UI_LevelHud(Clone)/";

    static string Text(string _path) => Program.Find(_path).GetComponent<TMPro.TMP_Text>().text;

    /// <summary>Reads a unit or society in the HUD's info panel, as a left click on it does.</summary>
    static void Read(IReadable _readable)
    {
        UIManager.Instance.GetView<UI_LevelHud>().StartRead(_readable, false, false);
        Frames(30);
    }

    [Fact]
    public void RenameShowsTheNewNameOfAUnitAndASociety()
    {
        StartLevel();
        var human = UnitControl.I.humanDict.Values.First();
        var society = human.Society;
        foreach (var (readable, name) in new (IReadable, string)[] { (human, "Kora"), (society, "Delos") })
        {
            Read(readable);
            Program.Click(Program.Find(Hud + "infoPanelUI/btnEditName"));
            Frames(30);
            Assert.True(UIManager.Instance.IsStackView<UI_NameEdit>());
            var input = Program.Find("UIManager(Clone)/UI_NameEdit(Clone)/Input").GetComponent<TMPro.TMP_InputField>();
            input.text = name + " !";                   // the field keeps letters, digits, CJK and ._-
            Program.Click(Program.Find("UIManager(Clone)/UI_NameEdit(Clone)/Confirm"));
            Frames(30);
            Assert.False(UIManager.Instance.IsStackView<UI_NameEdit>());
            Assert.Equal(name, readable.DisplayName);
            Assert.Equal(name, Text(Hud + "infoPanelUI/nameText"));
        }
        NoErrors();
    }

    [Fact]
    public void GenealogyShowsAHumansFamilyTree()
    {
        StartLevel();
        // The father is picked on the map; a settler under a tree's crown is not, and the next is taken.
        var hud = UIManager.Instance.GetView<UI_LevelHud>();
        var humans = UnitControl.I.humanDict.Values.ToList();
        Human father = humans.First(a => { PickOnMap(a); return hud.infoPanelUI.target == a; });
        humans.Remove(father);
        Human mother = humans[0], child = humans[1];
        // The level's first humans have no kin yet: a couple and their child are linked as marriage and birth link them.
        father.unitLinker.AddSpecialRelationship(mother, SpecialRelationship.Couple);
        mother.unitLinker.AddSpecialRelationship(father, SpecialRelationship.Couple);
        foreach (var parent in new[] { father, mother })
        {
            child.unitLinker.AddSpecialRelationship(parent, SpecialRelationship.Parent);
            parent.unitLinker.AddSpecialRelationship(child, SpecialRelationship.Child);
        }
        Frames(30);
        Assert.Same(father, hud.infoPanelUI.target);
        Program.Click(Program.Find(Hud + "infoPanelUI/Tabs/UnitRelationship/Toggle"));
        Program.Click(Program.Find(Hud + "infoPanelUI/Pages/UnitRelationship/btnGenealogy"));
        Frames(30);
        var view = UIManager.Instance.GetView<UI_Genealogy>();
        Assert.True(UIManager.Instance.IsStackView<UI_Genealogy>());
        string Role(Human _human) => view.genealogyUIs.Single(a => a.Key.human == _human).Value.roleName.text;
        Vector2Int Point(Human _human) => view.genealogyNodes.Values.Single(a => a.human == _human).point;
        Assert.Equal(3, view.genealogyUIs.Count);
        Assert.Equal(father.DisplayName + "\n(Self)", Role(father));
        Assert.Equal(mother.DisplayName, Role(mother));
        Assert.Equal(new Vector2Int(1, 0), Point(mother));          // the partner on the right
        Assert.Equal(new Vector2Int(1, -1), Point(child));          // their child below
        Assert.Equal(2, view.genealogyLineUIs.Count(a => a.gameObject.activeSelf));

        // A click on the child's portrait centres the tree on the child, with both parents above, and reads the child.
        Program.Click(view.genealogyUIs.Single(a => a.Key.human == child).Value.gameObject);
        Frames(30);
        Assert.Equal(child.DisplayName + "\n(Self)", Role(child));
        Assert.Equal(new[] { 1, 1 }, new[] { Point(father).y, Point(mother).y });
        Assert.Same(child, PlayerControl.I.CurrentReadable);
        // Back in the history, then close: the HUD resumes.
        Program.Click(Program.Find("UIManager(Clone)/UI_Genealogy(Clone)/lastButton"));
        Assert.Same(father, view.CurHuman);
        Program.Click(Program.Find("UIManager(Clone)/UI_Genealogy(Clone)/btnClose"));
        Frames(30);
        Assert.False(UIManager.Instance.IsStackView<UI_Genealogy>());
        Assert.False(UIManager.Instance.GetView<UI_LevelHud>().isPause);
        NoErrors();
    }

    [Fact]
    public void RankingListsAndFindsUnitsByTheirFigures()
    {
        StartLevel();
        const string View = "UIManager(Clone)/UI_SearchRanking(Clone)/";
        string[] Row(int _i) => new[] { "rank", "name", "value" }.Select(a => Text(View + $"items/item{_i}/" + a)).ToArray();
        Program.Click(Program.Find(Hud + "btnRanking"));
        Assert.True(UIManager.Instance.IsStackView<UI_SearchRanking>());
        // Units by fight power, strongest first.
        var strongest = UnitControl.I.GetAllUnits(new System.Collections.Generic.List<Config_World> { Config_Level.I.mainWorld }, a => a is Human || a is Beast || a is Derivant).Max(a => a.unitLinker.BattlePower);
        Assert.Equal(new[] { "1", strongest.ToString("0.#") }, new[] { Row(0)[0], Row(0)[2] });
        Assert.StartsWith("1/", Text(View + "pageText"));
        var humans = UnitControl.I.humanDict.Values.ToList();
        // Humans by strength, weakest first.
        Program.Click(Program.Find(View + "types/Human"));
        Program.Click(Program.Find(View + "tags/Strength/toggle"));
        Program.Click(Program.Find(View + "order/ascending"));
        var weakest = humans.Min(a => a.unitLinker.attributeHandler.Strength);
        Assert.Equal(weakest.ToString(), Row(0)[2]);
        Assert.Throws<System.ArgumentException>(() => Program.Find(View + "tags/Population/toggle"));   // a society's tag is hidden
        // Societies by population: the one society of six.
        Program.Click(Program.Find(View + "types/Society"));
        Program.Click(Program.Find(View + "tags/Population/toggle"));
        var society = SocietyControl.I.societyDict.Values.Single();
        Assert.Equal(new[] { "1", society.DisplayName, "6" }, Row(0));
        Assert.False(Program.Find(View + "items").transform.Find("item1").gameObject.activeSelf);
        // A click on an entry reads it.
        Program.Click(Program.Find(View + "items/item0"));
        Assert.Same(society, PlayerControl.I.CurrentReadable);
        Program.Click(Program.Find(View + "btnClose"));
        Frames(30);
        Assert.False(UIManager.Instance.IsStackView<UI_SearchRanking>());
        NoErrors();
    }

    [Fact]
    public void LevelDebugToolsDoWhatTheySay()
    {
        StartLevel();
        var debug = Object.FindObjectsOfType<Transform>().Single(a => a.parent == null && a.Find("Debug") != null).Find("Debug").gameObject;
        Assert.False(debug.activeSelf);                       // off unless a developer turns it on
        debug.SetActive(true);
        Frames(1);
        // LevelTest finds the humans and reads them one after another; it ages the read one and jumps the clock.
        var tool = debug.GetComponent<LevelTest>();
        tool.FindUnit();
        Assert.All(tool.units, a => Assert.IsType<Human>(a));
        Assert.Same(tool.units[0], PlayerControl.I.CurrentReadable);
        tool.SelectNext();
        var human = (Human)tool.units[1];
        Assert.Same(human, PlayerControl.I.CurrentReadable);
        int age = human.unitLinker.attributeHandler.Age;
        tool.AddAge(5);
        Assert.Equal(age + 5, human.unitLinker.attributeHandler.Age);
        var time = Level.I.logicTime;
        tool.AddLogicTime(100);
        Assert.Equal(time + 100, Level.I.logicTime);
        // TestCanvas speeds the level up; FPSDisplay shows frame time, rate and the time scales.
        debug.GetComponent<TestCanvas>().AddTimeScale(2);
        Assert.Equal(2, Level.I.targetTimeScale);
        Frames(1);
        Assert.Matches(@"^\d+\.\d ms \(\d+ fps\) \d+\.\d/ 2\.0 $", GUI.lastLabel);
        debug.GetComponent<TestCanvas>().AddTimeScale(-2);
        // Test sets its text's term; DebugUtil logs each field's protobuf size.
        debug.GetComponent<Test>().TestButton("Text/relationSelf_text");
        Assert.Equal("Self", debug.GetComponent<TMPro.TMP_Text>().text);
        DebugUtil.PrintJsonFieldCharLength(new Test.Data { d = { "a", "bc" } });
        Assert.Contains("=== Field JSON Char Length (Data) Total: 7 chars ===", m_log.ToString());
        // TimelapseCapture saves a screenshot at once, then one every ten real seconds, until stopped.
        var capture = debug.GetComponent<TimelapseCapture>();
        capture.StartCapture();
        Frames(310);
        capture.StopCapture();
        Frames(310);
        var shots = System.IO.Directory.GetFiles(System.IO.Path.Combine(saveDir, "TimelapseCapture")).Select(System.IO.Path.GetFileName);
        Assert.Equal(new[] { "frame_00001.png", "frame_00002.png" }, shots.OrderBy(a => a));
        NoErrors();
    }

    [Fact]
    public void FKeysHideTheUIAndGateTheLevelsUpdates()
    {
        StartLevel();
        var ui = UIManager.Instance.GetComponent<CanvasGroup>();
        Input.TapKey(KeyCode.F9);
        Frames(2);
        Assert.Equal(0, ui.alpha);
        Input.TapKey(KeyCode.F9);
        Frames(2);
        Assert.Equal(1, ui.alpha);
        // With the level's administrator switch on, each group of updates runs only while its key is held: F6 the societies.
        Level.I.administrator = true;
        Program.Click(Program.Find(Hud + "speedToggleGroup/Speed1"));
        var ticker = SocietyControl.I.societyUpdateTicker;
        float count = ticker.needUpdateCount;
        Frames(60);
        Assert.Equal(count, ticker.needUpdateCount);
        Input.SetKey(KeyCode.F6, true);
        Frames(40);
        Assert.NotEqual(count, ticker.needUpdateCount);
        NoErrors();
    }

    /// <summary>A tooltip's reference list holds each detail once, through cycles, and never the hovered one.</summary>
    [Fact]
    public void RefDetailsListEachReferenceOnceAndNeverTheOrigin()
    {
        var origin = ScriptableObject.CreateInstance<Config_Detail>();
        var other = ScriptableObject.CreateInstance<Config_Detail>();
        var last = ScriptableObject.CreateInstance<Config_Detail>();
        origin.refDetails = new() { other };
        other.refDetails = new() { other, origin, last };
        last.refDetails = new();
        var details = new System.Collections.Generic.List<Config_Detail>();
        origin.GetRefDetails(origin, ref details);
        Assert.Equal(new[] { other, last }, details);
    }

    /// <summary>The Perlin map tool finds a tile for every cell when it sums several noise layers.</summary>
    [Fact]
    public void PerlinMapGeneratorFillsEveryCellWithLayeredNoise()
    {
        var generator = new GameObject("Perlin").AddComponent<MapGenerator_Perlin>();
        generator.tilemap = generator.gameObject.AddComponent<UnityEngine.Tilemaps.Tilemap>();
        var tile = ScriptableObject.CreateInstance<RuleTile>();
        generator.tileGenDatas = new() { new TileGenData { ratio = 1, tile = tile } };
        generator.size = 16;
        generator.frequence = 3;
        generator.perlinCount = 3;
        generator.Gen();
        Assert.Same(tile, generator.tilemap.GetTile(new Vector3Int(15, 15)));
    }

    [Fact]
    public void PathTestToolsFindPathsOnClick()
    {
        StartLevel();
        var debug = Object.FindObjectsOfType<Transform>().Single(a => a.parent == null && a.Find("Debug") != null).Find("Debug");
        debug.gameObject.SetActive(true);
        foreach (var tool in new[] { "TestAStar", "TestHPStar", "TestMultiLand" }) debug.Find(tool).gameObject.SetActive(true);
        for (int i = 0; i < 300 && System.Text.RegularExpressions.Regex.Matches(m_log.ToString(), "初始化完成").Count < 2; i++) Frames(1);  // HPA* builds its portals asynchronously
        // A left click searches from start to end on each noise map.
        Input.TapKey(KeyCode.Mouse0);
        Frames(2);
        var aStar = debug.GetComponentInChildren<TestAStar>();
        var aPath = (System.Collections.Generic.List<Vector2Int>)typeof(TestAStar).GetField("finialPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(aStar);
        Assert.Equal(aStar.start, aPath[0]);
        Assert.True((aPath[^1] - aStar.end).sqrMagnitude <= 2);
        var hpStar = debug.GetComponentInChildren<TestHPStar>();
        for (int i = 0; i < 300 && hpStar.finialPath.result != PathResultType.Success; i++)
        {
            if (hpStar.finialPath.result == PathResultType.Failed) Input.TapKey(KeyCode.Mouse0);   // clicked before its portals were ready
            Frames(1);
        }
        var hpPath = hpStar.finialPath;
        Assert.Equal(PathResultType.Success, hpPath.result);
        Assert.NotEmpty(hpPath.path);
        // TestMultiLand turns a block of water into land; its lands are updated some frames later.
        debug.GetComponentInChildren<TestMultiLand>().ChangeLayer();
        Frames(200);
        Assert.Contains("MultiLandPath 开始更新", m_log.ToString());
        NoErrors();
    }
}
