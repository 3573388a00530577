using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The level's other screens (genealogy, ranking and search, rename) and the developer tools, in a level started from the world map.</summary>
public class ScreensTests : EngineTest
{
    readonly System.IO.StringWriter m_log = new System.IO.StringWriter();

    void StartLevel()
    {
        System.Console.SetError(m_log);
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
        Game.I.samsaraObj = Object.Instantiate(Game.I.samsaraPrefab);
        Samsara.I.Create();
        var node = ConfigTables.I.samsaraNodes.First(a => a.isBornUnlock);
        Game.I.LoadLevel(node, new ProcessNodeData(node), Samsara.I.selectGods.Keys.ToList(), Samsara.I.selectSupplies.Keys.ToList());
        for (int i = 0; i < 10000 && (Level.I == null || !Level.I.IsCreated || Level.I.IsGenerating); i++) Frames(1);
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
}
