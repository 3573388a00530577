/*
 * Drives the mod editor scene and the boot scene through clicks and frame steps. It checks the
 * artifact JSON files written under the temp save folder, and how the Steam-facing calls quit. The
 * constructor points the game's data path into the save folder, so every artifact file the tests
 * create or read sits in ArtifactsDir. Click and StartScene pair each action with frame steps, so
 * later asserts see the UI after its update has run. Most tests end on PlayerLoop.exceptions or
 * the quit flags, so errors raised inside frame updates fail the test.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The mod editor scene (its artifact files beside the game), and the Steam paths behind the ownership check.</summary>
public class ModAndSteamTests : EngineTest
{
    /// <summary>
    /// Path prefix of the artifact panel under the mod HUD; each popup path below is this plus a
    /// relative name.
    /// </summary>
    const string Popup = "UIManager(Clone)/UI_ModHud(Clone)/Artifact/";

    /// <summary>
    /// Sits under the game root set in the constructor; tests count saved files here and also drop
    /// a broken file into it.
    /// </summary>
    string ArtifactsDir => Path.Combine(saveDir, "Mods", "Artifacts");

    public ModAndSteamTests()
    {
        // The game root (the parent of the data folder) is the temp folder, so Mods/ lands there.
        Application.dataPath = Path.Combine(saveDir, "Game_Data");
        // xUnit makes a new instance per test, so each test gets the scene table set up anew.
        Program.SetUpScenes();
    }

    /// <summary>
    /// Clicks the object at a full hierarchy path, then steps one frame so the next Find sees what
    /// the click changed.
    /// </summary>
    static void Click(string _path)
    {
        Program.Click(Program.Find(_path));
        Frames(1);
    }

    /// <summary>
    /// Loads a scene, then steps the given number of frames; these tests use 10 for the Mod scene
    /// and 120 for the boot scene.
    /// </summary>
    void StartScene(string _scene, int _frames)
    {
        SceneManager.LoadScene(_scene);
        Frames(_frames);
    }

    [Fact]
    public void ModHudCreatesEditsSavesAndLoadsBackAnArtifact()
    {
        StartScene("Mod", 10);
        Assert.True(UIManager.Instance.GetView<UI_ModHud>().IsOpen);
        Click("UIManager(Clone)/UI_ModHud(Clone)/Menu/Artifact");
        Click(Popup + "Create");
        var title = Program.Find(Popup + "Items/Item/Title").GetComponent<TMP_InputField>();
        // Text is set between Activate and Deactivate so the value is committed through an edit
        // session, as a typed entry would be.
        title.ActivateInputField();
        title.text = "Sword";
        title.DeactivateInputField();
        // Dropdown value 2 is later shown as the name of gods[1], so the options are offset by one
        // from the gods table.
        Program.Find(Popup + "Items/Item/SpecifyGod").GetComponent<TMP_Dropdown>().value = 2;
        Click(Popup + "Items/Item/Save");

        // Leaving and reopening the list reloads it from the files.
        Click(Popup + "Back");
        Click("UIManager(Clone)/UI_ModHud(Clone)/Menu/Artifact");
        // The first created artifact is saved as exactly one file whose name carries id 0.
        Assert.Single(Directory.GetFiles(ArtifactsDir, "Artifact_0_*.json"));
        var shown = Program.Show();
        Assert.Contains("Items/Item/Title: Sword", shown);
        Assert.Contains("Items/Item/SpecifyGod: " + ConfigTables.I.gods[1].displayName, shown);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ANewPassiveAbilityShowsItsTriggersChanceWhichIsSavedWithTheArtifact()
    {
        StartScene("Mod", 10);
        Click("UIManager(Clone)/UI_ModHud(Clone)/Menu/Artifact");
        Click(Popup + "Create");
        // Builds one passive ability with a trigger effect, using only default choices apart from
        // the chance.
        Click(Popup + "Items/Item/EditEffect");
        Click(Popup + "Passive/New");
        Click(Popup + "Passive/List/Item/TriggerEffectToggle");
        // The first trigger, on setup, takes a chance: its panel shows before the dropdown is touched.
        var chance = Program.Find(Popup + "Passive/List/Item/TriggerEffect/Prob/Value").GetComponent<TMP_InputField>();
        chance.ActivateInputField();
        chance.text = "0.25";
        chance.DeactivateInputField();
        Click(Popup + "Passive/Back");
        Click(Popup + "Items/Item/Save");
        // LoadAllArtifacts reads the files back, so these asserts check what was written, not the
        // editor's memory.
        var entry = ModManager.Instance.LoadAllArtifacts().Single().config.passiveAbilities.Single().passiveTriggerEntry.Entry;
        Assert.Equal(PassiveTriggerType.Setup, entry.Type);
        // The text 0.25 arrives as the float 0.25f in the only parameter of the trigger.
        Assert.Equal(0.25f, entry.parameters.Single().prob.prob);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ModManagerSkipsAnUnreadableArtifactFile()
    {
        StartScene("Mod", 10);
        // Starts empty, so the single result below can only be what this test writes.
        Assert.Empty(ModManager.Instance.LoadAllArtifacts());
        var item = new ArtifactModItem(3);
        ModManager.Instance.SaveArtifact(item.Key, item.Serialize());
        File.WriteAllText(Path.Combine(ArtifactsDir, "broken.json"), "not an artifact");
        // Loading yields only the good artifact, id 3, instead of failing on broken.json.
        Assert.Equal(3, ModManager.Instance.LoadAllArtifacts().Single().id);
    }

    [Fact]
    public void AchievementGoesThroughTheOwnershipCheckWhichQuits()
    {
        StartScene(Program.BootScene, 120);
        // An empty key never reaches Steam.
        SteamManager.UnlockAchievement("");
        Frames(1);
        Assert.False(Application.hasQuit);
        // A non-empty key goes through the ownership check, which quits at once, without the
        // confirm popup a plain Application.Quit opens.
        SteamManager.UnlockAchievement("ACH_TEST");
        Frames(1);
        Assert.True(Application.hasQuit);
        Assert.False(UIManager.Instance.GetView<UI_Popup>().IsOpen);
    }

    [Fact]
    public void WishlistOnTheWorldMapOpensItsNodeIsSavedAndTheCheckQuits()
    {
        StartScene(Program.BootScene, 120);
        Click("MainMenu/Start");
        // 150 more frames let the world map come up after Start.
        Frames(150);
        var map = UIManager.Instance.GetView<UI_Samsara>();
        // The node at (0, -1) must be a wishlist node, or the rest of the test follows the wrong
        // path.
        var node = Samsara.I.samsaraNodes[new Vector2Int(0, -1)];
        Assert.Contains(node.config, Config_Samsara.I.wishlistNodes);
        Program.Click(node.view.gameObject);
        Frames(30);
        // Selecting a wishlist node disables the start button until the wishlist is added.
        Assert.False(map.startButton.interactable);
        Click("UIManager(Clone)/UI_Samsara(Clone)/OptionUI/AddWishlist");
        Assert.True(Game.I.isWishlist);
        Assert.True(Application.hasQuit);
        Assert.False(map.wishlistNodeTip.activeSelf);
        Assert.True(map.startButton.interactable);
        // Without Steam the store page goes to the browser.
        Assert.NotNull(Application.openedURL);
        // Save, clear the flag in memory, then reload from the game save file: the flag comes back
        // only if it was written.
        Game.I.SaveGameData();
        Game.I.isWishlist = false;
        Game.I.Load(FileIO.Load(Game.SAVE_DATA_GAME));
        Assert.True(Game.I.isWishlist);
    }
}
